/*
 * Link between a user and a post they marked; Detail matches it by the post's Id.
 */
namespace DataAccess.Models
{
    public class Favourite
    {
        public int Id { get; set; }
        public virtual AppUser User { get; set; }
        public virtual Post Post { get; set; }
    }
}
