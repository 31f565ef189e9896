/*
 * EF Core context holding the Identity tables keyed by int, plus posts, categories and push
 * subscriptions. Favourites have no set here and are reached through AppUser.Favourites.
 */
using DataAccess.Models;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace DataAccess
{
    public class AppDbContext : IdentityDbContext<AppUser, AppRole, int>
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

        public DbSet<Post> Posts { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<AppSubscription> Subscriptions { get; set; }
    }
}
