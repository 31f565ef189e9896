/*
 * Login form fields; both must be non-empty before a sign-in is attempted.
 */
using System.ComponentModel.DataAnnotations;

namespace SchoolBoardApp.Models
{
    public class LoginViewModel
    {
        [Required(AllowEmptyStrings = false, ErrorMessage = "Email musí být vyplněn")]
        public string Email { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Heslo musí být vyplněno")]
        [DataType(DataType.Password)]
        public string Password { get; set; }
    }
}
