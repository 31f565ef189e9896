/*
 * A post category that may sit under one parent category through ParentId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DataAccess.Models
{
    public class Category
    {
        public int Id { get; set; }
        [Required(AllowEmptyStrings = false, ErrorMessage = "Název musí být vyplněn")]
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Defaults to the local time at the moment the object is constructed.
        /// </summary>
        public DateTime CreationDate { get; set; } = DateTime.Now;

        /// <summary>
        /// Null for top-level categories. The admin tests show that deleting a parent leaves its
        /// children with ParentId null.
        /// </summary>
        public int? ParentId { get; set; }
        public virtual Category Parent { get; set; }
        public virtual ICollection<Post> Posts { get; set; }
        public virtual AppUser Author { get; set; }
    }
}
