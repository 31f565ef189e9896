/*
 * New user form: first and last name, an email that must have a valid address format, and a
 * password typed twice, all required and none empty.
 */
using System.ComponentModel.DataAnnotations;

namespace SchoolBoardApp.Models
{
    public class RegisterViewModel
    {
        [Required(AllowEmptyStrings = false, ErrorMessage = "Jméno musí být vyplněno")]
        public string FirstName { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Příjmení musí být vyplněno")]
        public string LastName { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Email musí být vyplněn")]
        [EmailAddress(ErrorMessage = "Email nemá platný tvar")]
        public string Email { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Heslo musí být vyplněno")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
        /// <summary>
        /// Only presence is required here; this model does not itself compare it with Password.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Heslo musí být zadáno znovu")]
        [DataType(DataType.Password)]
        public string ConfirmPassword { get; set; }
    }
}
