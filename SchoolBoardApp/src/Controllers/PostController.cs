/*
 * Public listing, announcement and detail pages for posts. Posts are split by their category's
 * parent: those under a category titled Oznámení are announcements, and everything else is a
 * regular post. GetPosts and GetNotifications each build a filtered, ordered query and pass it to
 * PagedList with the front-page size. With it they send the category choices and the four order
 * options the views offer. Detail loads one post and, for signed-in users, whether it is already
 * among their favourites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.EntityFrameworkCore;
using SchoolBoardApp.Helpers;
using DataAccess;
using DataAccess.Models;

namespace SchoolBoardApp.Controllers
{
    public class PostController : Controller
    {
        private readonly AppDbContext context;
        private readonly UserManager<AppUser> userManager;

        public PostController(AppDbContext context, UserManager<AppUser> userManager)
        {
            this.context = context;
            this.userManager = userManager;
        }

        [HttpGet]
        public async Task<IActionResult> GetPosts(string search, int? category, string order, int? page)
        {
            ViewData["searchTerm"] = search;
            ViewData["category"] = category;
            // An empty order shows as date_desc, matching the switch default. An unknown value is
            // passed on as given but also sorts newest first.
            ViewData["order"] = string.IsNullOrEmpty(order) ? "date_desc" : order;
            ViewData["page"] = page;

            // Only the parent's title is tested. A post placed directly in the top-level Oznámení
            // category has a null parent, so it lists here and not among announcements.
            var posts = context.Posts.Where(it => it.Category.Parent == null || it.Category.Parent.Title != "Oznámení");

            if (!string.IsNullOrEmpty(search))
                posts = posts.Where(it => it.Title.Contains(search));

            // Unlike the admin list, 0 has no special meaning: category=0 keeps only posts whose
            // category id is 0.
            if (category.HasValue)
                posts = posts.Where(it => it.Category.Id == category);

            switch (order)
            {
                case "name_desc":
                    posts = posts.OrderByDescending(it => it.Title);
                    break;
                case "date":
                    posts = posts.OrderBy(it => it.CreationDate);
                    break;

                case "name":
                    posts = posts.OrderBy(it => it.Title);
                    break;

                default:
                    posts = posts.OrderByDescending(it => it.CreationDate);
                    break;
            }

            ViewBag.StandardCategories = GetStandardCategories();
            ViewBag.OrderOps = GetOrderOptions();
            return View(PagedList<Post>.Create(posts, page ?? 1, AppConstants.Results_On_Front_Page));
        }

        [HttpGet]
        public IActionResult GetNotifications(int? subcategory, string order, int? page)
        {
            ViewData["category"] = subcategory;
            ViewData["order"] = string.IsNullOrEmpty(order) ? "date_desc" : order;
            ViewData["page"] = page;

            // This is the logical complement of the GetPosts base filter, so no post appears in
            // both lists.
            var announcements = context.Posts.Where(it => it.Category.Parent != null && it.Category.Parent.Title == "Oznámení");

            // subcategory is matched against the post's own category id, not its parent.
            if (subcategory.HasValue)
            {
                announcements = announcements.Where(it => it.Category.Id == subcategory);
            }

            switch (order)
            {
                case "name_desc":
                    announcements = announcements.OrderByDescending(it => it.Title);
                    break;
                case "date":
                    announcements = announcements.OrderBy(it => it.CreationDate);
                    break;

                case "name":
                    announcements = announcements.OrderBy(it => it.Title);
                    break;

                default:
                    announcements = announcements.OrderByDescending(it => it.CreationDate);
                    break;
            }

            ViewBag.AnnouncementCategories = GetAnnouncementCategories();
            ViewBag.OrderOps = GetOrderOptions();
            return View(PagedList<Post>.Create(announcements, page ?? 1, AppConstants.Results_On_Front_Page));
        }

        [HttpGet]
        public async Task<IActionResult> Detail(int? id)
        {
            if (!id.HasValue)
                return NotFound();

            // Find loads the post without includes. Category, Parent and the user's Favourites
            // below come from lazy loading, which Program enables.
            var post = context.Posts.Find(id);

            if (post == null)
                return NotFound();

            if (User.Identity.IsAuthenticated)
            {
                var currentUser = await userManager.GetUserAsync(User);
                // Each favourite's Post is loaded to compare its Id. For anonymous visitors
                // IsAlreadyFavourite is left unset.
                ViewBag.IsAlreadyFavourite = currentUser.Favourites.Any(it => it.Post.Id == id);
            }

            // The null-conditional covers posts with no category, which count as regular posts.
            ViewBag.IsAnnouncement = post.Category?.Parent != null && post.Category.Parent.Title == "Oznámení";

            return View(post);
        }

        /// <summary>
        /// The keys are the order values both list actions understand; the values are the labels
        /// shown.
        /// </summary>
        private IDictionary<string, string> GetOrderOptions()
        {
            IDictionary<string, string> orderOps = new Dictionary<string, string>();

            orderOps.Add("name", "Názvu (A-Z)");
            orderOps.Add("name_desc", "Názvu (Z-A)");
            orderOps.Add("date", "Nejstarší");
            orderOps.Add("date_desc", "Nejnovější");

            return orderOps;
        }

        private IDictionary<int, string> GetStandardCategories()
        {
            // Top-level categories except Oznámení itself, keyed by id.
            return context.Categories.Where(it => it.Parent == null && it.Title != "Oznámení")
                .ToDictionary(it => it.Id, it => it.Title);
        }

        private IDictionary<int, string> GetAnnouncementCategories()
        {
            // Only direct children of a category titled Oznámení; deeper descendants are not
            // included.
            return context.Categories.Where(it => it.Parent != null && it.Parent.Title == "Oznámení")
                .ToDictionary(it => it.Id, it => it.Title);
        }

    }
}
