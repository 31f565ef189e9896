/*
 * Carries a user's editable data for the admin edit form; the Required attributes reject blank
 * first and last names, while Email, PostsCount and Id carry no validation.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using DataAccess.Models;

namespace SchoolBoardApp.Areas.Admin.Models
{
    public class EditUserViewModel
    {
        public EditUserViewModel() { }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Jméno musí být vyplněno")]
        public string FirstName { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Příjmení musí být vyplněno")]
        public string LastName { get; set; }
        public string Email { get; set; }
        [Required(ErrorMessage = "Toto pole je povinné")]
        public int RoleId { get; set; }

        public int PostsCount { get; set; }

        /// <summary>
        /// String concatenation treats null as empty, so a missing first name gives a leading
        /// space, as in " Novak".
        /// </summary>
        public string FullName => FirstName + " " + LastName;
        public int Id { get; set; }
    }
}
