/*
 * A post as stored in the database and as bound from the admin form.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.AspNetCore.Http;

namespace DataAccess.Models
{
    public class Post
    {
        public int Id { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Název musí být vyplněn")]
        public string Title { get; set; }
        public string IntroContent { get; set; }
        public string ExtraContent { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Upload only, never stored. The controller saves the file and keeps just its name in
        /// Image.
        /// </summary>
        [NotMapped]
        public IFormFile ImageFile { get; set; }
        public DateTime CreationDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Null means uncategorized, which the admin list selects with category 0.
        /// </summary>
        public int? CategoryId { get; set; }
        public virtual Category Category { get; set; }
        public virtual AppUser Author { get; set; }
    }
}
