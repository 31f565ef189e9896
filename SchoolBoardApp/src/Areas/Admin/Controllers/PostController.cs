/*
 * Admin and editor pages for listing, creating, editing and deleting posts. Index builds one query
 * from the optional search, category, author and order parameters and passes it to PagedList,
 * which runs it one page at a time. Create and Update handle uploads the same way. An image is
 * accepted only as JPEG or PNG and is passed to ImageHelper.CheckAndSave. The file name that comes
 * back is stored in Post.Image, while the file itself sits under the web root's image folder.
 * Delete removes the database row first and the file after it.
 */
using DataAccess;
using DataAccess.Models;
using SchoolBoardApp.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using NToastNotify;
using Microsoft.AspNetCore.Mvc.Rendering;
using SchoolBoardApp.Services;
using SchoolBoardApp.Models;

namespace SchoolBoardApp.Areas.Admin.Controllers
{
    /// <summary>
    /// Both roles pass the class-level check, so every action here is open to editors as well as
    /// admins.
    /// </summary>
    [Area("Admin")]
    [Authorize(Roles = "Admin,Editor")]
    public class PostController : Controller
    {
        private readonly AppDbContext context;
        /// <summary>
        /// Supplies WebRootPath, under which AppConstants.Image_Folder holds the uploaded images
        /// that Update and Delete remove.
        /// </summary>
        private readonly IWebHostEnvironment hostingEnvironment;
        private readonly UserManager<AppUser> userManager;
        private readonly IToastNotification toastr;
        private readonly SubscriptionService subscriptionService;

        public PostController(
            AppDbContext context,
            IWebHostEnvironment hostEnvironment,
            UserManager<AppUser> userManager,
            IToastNotification toastr,
            SubscriptionService subscriptionService)
        {
            this.context = context;
            hostingEnvironment = hostEnvironment;
            this.userManager = userManager;
            this.toastr = toastr;
            this.subscriptionService = subscriptionService;
        }

        [HttpGet]
        public async Task<IActionResult> Index(string search, int? category, int? user, string order, int? page)
        {
            // The raw inputs are echoed to the view unchanged, before any filtering is applied.
            ViewData["searchTerm"] = search;
            ViewData["category"] = category;
            ViewData["user"] = user;

            var posts = context.Posts.AsQueryable();
            if (!String.IsNullOrEmpty(search)) posts = posts.Where(it => it.Title.Contains(search));
            if (category != null)
            {
                // Category 0 selects posts with no category. Any other value matches the category
                // with that id, e.g. category=3 keeps posts whose Category.Id is 3.
                if (category == 0) posts = posts.Where(it => it.Category == null);
                else posts = posts.Where(it => it.Category.Id == category);
            }
            if (user != null)
                posts = posts.Where(it => it.Author.Id == user);
            // TitleParam and DateParam are the order values the column links send next. With no
            // order (title A to Z) the title link asks for name_desc, and any other order sends it
            // back to the default. Date toggles: order=date gives date_desc, and every other order
            // gives date.
            ViewData["TitleParam"] = String.IsNullOrEmpty(order) ? "name_desc" : "";
            ViewData["DateParam"] = order == "date" ? "date_desc" : "date";
            ViewData["OrderParam"] = order;
            // Empty or unknown order values fall to title ascending.
            switch (order)
            {
                case "name_desc":
                    posts = posts.OrderByDescending(it => it.Title);
                    break;
                case "date":
                    posts = posts.OrderBy(it => it.CreationDate);
                    break;
                case "date_desc":
                    posts = posts.OrderByDescending(it => it.CreationDate);
                    break;
                default:
                    posts = posts.OrderBy(it => it.Title);
                    break;
            }

            // Concat does not merge the two lists, so a user in both roles appears once per role.
            var cmsAdmins = await userManager.GetUsersInRoleAsync("Admin");
            var cmsEditors = await userManager.GetUsersInRoleAsync("Editor");
            ViewBag.CMSUsers = cmsAdmins.Concat(cmsEditors);

            ViewBag.Categories = new CategoryList(context).GetSelectList();
            // A missing page means page 1. The filtered query runs only when PagedList counts and
            // slices it.
            return View(PagedList<Post>.Create(posts, page ?? 1, AppConstants.Results_On_Admin_Page));
        }

        [HttpGet]
        public IActionResult Create()
        {
            ViewBag.Categories = new CategoryList(context).GetSelectList();
            return View();
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(Post post)
        {
            // The select list is loaded first, so every return of the Create view, including the
            // failure paths, has its categories.
            ViewBag.Categories = new CategoryList(context).GetSelectList();
            try
            {
                if (ModelState.IsValid)
                {
                    // Stays null when no file is uploaded, which leaves Post.Image empty.
                    string fileName = null;
                    if (post.ImageFile != null)
                    {
                        // Only these three declared content types reach the helper. Anything else,
                        // such as image/gif, returns to the form with an error toast and no post
                        // is saved, as the admin tests check.
                        if (post.ImageFile.ContentType == "image/jpeg" ||
                            post.ImageFile.ContentType == "image/jpg"  ||
                            post.ImageFile.ContentType == "image/png")
                        {
                            var imageHelper = new ImageHelper(hostingEnvironment);
                            // CheckAndSave reports by string. TooSmall stops the save; per the
                            // warning it means narrower than 400px, and the tests show 399 refused
                            // and 400 accepted. SaveSuccess stores the returned file name. Any
                            // other result leaves Post.Image unset, and the post is still saved.
                            switch (imageHelper.CheckAndSave(post.ImageFile, out fileName)) 
                            {
                                case "TooSmall":
                                    post.ImageFile = null;
                                    toastr.AddWarningToastMessage("Obrázek je příliš malý, nahrajte obrázek o šířce alespoň 400px.");
                                    return View("Create", post);
                                case "SaveSuccess":
                                    post.Image = fileName;
                                    toastr.AddInfoToastMessage("Obrázek byl nahrán a zpracován");
                                    break;
                            }

                        } else
                        {
                            toastr.AddErrorToastMessage("Tento typ souboru není podporován: " + post.ImageFile.ContentType);
                            post.ImageFile = null;
                            return View("Create", post);
                        }
                    }
                    // The author is always the signed-in user, whatever the form posted.
                    post.Author = await userManager.GetUserAsync(HttpContext.User);
                    // An unknown id finds no row, and the next line then clears CategoryId. So
                    // CategoryId 99 with no such category is saved as uncategorized.
                    post.Category = context.Categories.Find(post.CategoryId);
                    post.CategoryId = post.Category?.Id;
                    context.Posts.Add(post);
                    // SaveChanges assigns post.Id, which the notification URL and the redirect
                    // below both need.
                    context.SaveChanges();
                    toastr.AddSuccessToastMessage("Příspěvek byl úspěšně vytvořen. Nyní lze příspěvek editovat.");

                    // Generate notification data
                    var pushData = new PushNotificationData()
                    {
                        Title = "Nový článek na webu",
                        Message = post.Title,
                        Url = $"/post/detail/{post.Id}"
                    };

                    // Generate notifications
                    subscriptionService.SendNotificationsAsync(pushData);
                    
                    return RedirectToAction("Edit", new { id = post.Id });
                }
            } catch (Exception ex)
            {
                // Any exception, from the upload or the save, is shown in full as a toast, and the
                // form is redisplayed below.
                toastr.AddErrorToastMessage(ex.ToString());
            }
            return View("Create", post);
        }

        [HttpGet]
        public IActionResult Edit(int? id)
        {
            if (id == null) return NotFound();
            Post post = context.Posts.Find(id);
            if (post == null) return NotFound();
            // CategoryId is refreshed from the lazily loaded Category, so the select list shows
            // the stored category.
            if (post.Category != null) post.CategoryId = post.Category.Id;
            ViewBag.Categories = new CategoryList(context).GetSelectList();
            return View(post);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Update(Post updatedPost)
        {
            if (updatedPost == null) return NotFound();
            ViewBag.Categories = new CategoryList(context).GetSelectList();
            // The tracked row is loaded by the posted Id and edited field by field. Values the
            // form does not carry, such as CreationDate, keep their stored values.
            var post = context.Posts.Find(updatedPost.Id);
            if (post == null) return NotFound();
            // The stored author is copied onto the bound model, so every Edit view returned below
            // carries it.
            updatedPost.Author = post.Author;
            if (ModelState.IsValid)
            {
                try
                {
                    string fileName = null;
                    if (updatedPost.ImageFile != null)
                    {
                        if (updatedPost.ImageFile.ContentType == "image/jpeg" ||
                            updatedPost.ImageFile.ContentType == "image/jpg" ||
                            updatedPost.ImageFile.ContentType == "image/png")
                        {
                            var imageHelper = new ImageHelper(hostingEnvironment);
                            switch (imageHelper.CheckAndSave(updatedPost.ImageFile, out fileName))
                            {
                                case "TooSmall":
                                    updatedPost.ImageFile = null;
                                    toastr.AddWarningToastMessage("Obrázek je příliš malý, nahrajte obrázek o šířce alespoň 400px.");
                                    return View("Edit", updatedPost);
                                case "SaveSuccess":
                                    // The old file is deleted only once the new one is saved, so a
                                    // rejected upload leaves the existing image in place.
                                    // Replacing one image with another removes the first file from
                                    // the image folder, as the update test checks.
                                    if (!String.IsNullOrEmpty(post.Image))
                                    {
                                        string path = Path.Combine(hostingEnvironment.WebRootPath, AppConstants.Image_Folder, post.Image);
                                        System.IO.File.Delete(path);
                                    }
                                    post.Image = fileName;
                                    toastr.AddInfoToastMessage("Obrázek byl nahrán a zpracován");
                                    break;
                            }

                        } else
                        {
                            toastr.AddErrorToastMessage("Tento typ souboru není podporován: " + updatedPost.ImageFile.ContentType);
                            updatedPost.ImageFile = null;
                            return View("Edit", updatedPost);
                        }
                    }
                    // Only the title, both content fields, the category and, above, the image are
                    // copied; the author stays as stored.
                    post.Title = updatedPost.Title;
                    post.IntroContent = updatedPost.IntroContent;
                    post.ExtraContent = updatedPost.ExtraContent;
                    post.Category = context.Categories.Find(updatedPost.CategoryId);
                    post.CategoryId = updatedPost.CategoryId;
                    context.Update(post);
                    context.SaveChanges();
                    toastr.AddSuccessToastMessage("Příspěvek byl úspěšně změněn.");
                    return RedirectToAction("Edit", new { id = post.Id });
                } catch(Exception ex)
                {
                    toastr.AddErrorToastMessage(ex.ToString());
                }
            }
            // Reached on invalid model state or after an exception. The view gets the posted
            // values, not the stored ones.
            return View("Edit", updatedPost);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult Delete(int? id)
        {
            if (id == null) return NotFound();
            Post post = context.Posts.Find(id);
            if (post == null) return NotFound();
            var title = post.Title;
            var image = post.Image;
            string filePath = null;
            // The path is built before the row is removed, while the entity still holds the image
            // name.
            if (!String.IsNullOrEmpty(image)) filePath = Path.Combine(hostingEnvironment.WebRootPath, AppConstants.Image_Folder, image);
            try
            {
                context.Remove(post);
                context.SaveChanges();
                toastr.AddSuccessToastMessage("Příspěvek " + title + " byl úspěšně smazán.");
                // The file is removed only after SaveChanges succeeds, so a failed delete keeps
                // both the row and the image.
                if (!String.IsNullOrEmpty(filePath))
                {
                    System.IO.File.Delete(filePath);
                    toastr.AddInfoToastMessage("Obrázek k příspěvku " + title + " byl smazán");    
                }
                return RedirectToAction("Index", "Post");
            }
            catch (Exception ex) {
                toastr.AddErrorToastMessage(ex.Message);
                // On failure the user goes back to the post's edit page and sees only the
                // exception message.
                return RedirectToAction("Edit", new { id });
            }

        }
    }
}
