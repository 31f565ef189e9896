/*
 * Replaces five of Identity's password error messages with Czech text. It keeps the standard error
 * codes through nameof, and every other message stays as the base class gives it. Program
 * registers it with AddErrorDescriber.
 */
using Microsoft.AspNetCore.Identity;

namespace SchoolBoardApp.Helpers
{
    /// <summary>
    /// Czech texts of the password rules that the new user form shows.
    /// </summary>
    public class CzechIdentityErrorDescriber : IdentityErrorDescriber
    {
        /// <summary>
        /// length is the configured minimum, so a minimum of 6 puts 6 into the message.
        /// </summary>
        public override IdentityError PasswordTooShort(int length) =>
            new IdentityError { Code = nameof(PasswordTooShort), Description = $"Heslo musí mít alespoň {length} znaků." };
        public override IdentityError PasswordRequiresNonAlphanumeric() =>
            new IdentityError { Code = nameof(PasswordRequiresNonAlphanumeric), Description = "Heslo musí obsahovat alespoň jeden speciální znak." };
        public override IdentityError PasswordRequiresDigit() =>
            new IdentityError { Code = nameof(PasswordRequiresDigit), Description = "Heslo musí obsahovat alespoň jednu číslici." };
        public override IdentityError PasswordRequiresUpper() =>
            new IdentityError { Code = nameof(PasswordRequiresUpper), Description = "Heslo musí obsahovat alespoň jedno velké písmeno." };
        public override IdentityError PasswordRequiresLower() =>
            new IdentityError { Code = nameof(PasswordRequiresLower), Description = "Heslo musí obsahovat alespoň jedno malé písmeno." };
    }
}
