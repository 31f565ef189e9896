/*
 * Starts the web app. It registers the SQLite-backed context, Identity and MVC. Before serving
 * requests it creates the database, the three roles and a first admin account from configuration.
 * Finally it sets up static files for the web root and the image folder, authentication, and the
 * two routes.
 */
using System.IO;
using DataAccess;
using DataAccess.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using NToastNotify;
using SchoolBoardApp.Helpers;
using SchoolBoardApp.Services;

var builder = WebApplication.CreateBuilder(args);
// Lazy loading proxies let virtual navigations such as Post.Category and AppUser.Favourites load
// on first access; the controllers rely on this instead of Include.
builder.Services.AddDbContext<AppDbContext>(options => options.UseLazyLoadingProxies()
    .UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddIdentity<AppUser, AppRole>().AddEntityFrameworkStores<AppDbContext>()
    .AddErrorDescriber<CzechIdentityErrorDescriber>();
builder.Services.AddControllersWithViews();
builder.Services.AddScoped<SubscriptionService>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<IToastNotification, ToastNotification>();
var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema only when the database is missing and does not change an
    // existing one.
    scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();
    var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<AppRole>>();
    // Each role is created only if absent, so restarts change nothing.
    foreach (var role in new[] { "Admin", "Editor", "Member" })
        if (!await roleManager.RoleExistsAsync(role))
            await roleManager.CreateAsync(new AppRole { Name = role });

    var userManager = scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>();
    var account = app.Configuration.GetSection("AdminAccount");
    // The account is made only when no user has the configured email. UserName is set to that
    // email so that Login, which signs in by email, finds it.
    if (await userManager.FindByEmailAsync(account["Email"]) == null)
    {
        var admin = new AppUser { UserName = account["Email"], Email = account["Email"], FirstName = account["FirstName"], LastName = account["LastName"] };
        await userManager.CreateAsync(admin, account["Password"]);
        await userManager.AddToRoleAsync(admin, "Admin");
    }
}

// The image folder's name holds a backslash on Linux; it is served at /content/images.
var imageFolder = Path.Combine(app.Environment.WebRootPath, AppConstants.Image_Folder);
// The folder must exist before PhysicalFileProvider is built on it; CreateDirectory does nothing
// if it is already there.
Directory.CreateDirectory(imageFolder);
app.UseStaticFiles();
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(imageFolder), RequestPath = "/content/images" });
app.UseRouting();
// Authentication runs before authorization so the role checks see the signed-in user.
app.UseAuthentication();
app.UseAuthorization();
// The area route is mapped first so that /Admin URLs reach area controllers; everything else falls
// to Post/GetPosts.
app.MapControllerRoute("areas", "{area:exists}/{controller=Dashboard}/{action=Index}/{id?}");
app.MapControllerRoute("default", "{controller=Post}/{action=GetPosts}/{id?}");
app.Run();
