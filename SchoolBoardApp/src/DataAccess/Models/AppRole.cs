/*
 * Identity role with an int key; Program seeds Admin, Editor and Member.
 */
using Microsoft.AspNetCore.Identity;

namespace DataAccess.Models
{
    public class AppRole : IdentityRole<int> { }
}
