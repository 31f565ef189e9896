/*
 * Identity user with an int key, a display name, and lazily loaded posts and favourites.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;

namespace DataAccess.Models
{
    public class AppUser : IdentityUser<int>
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// The parts are joined with one space even when one is null, e.g. FirstName A with no last
        /// name gives "A ".
        /// </summary>
        public string FullName => FirstName + " " + LastName;

        public virtual ICollection<Post> Posts { get; set; }
        public virtual ICollection<Favourite> Favourites { get; set; }
    }
}
