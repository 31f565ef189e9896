/*
 * Manages categories in the Admin area, for the Admin role only: a list with search, level filter,
 * sorting and paging, plus create, edit and delete. Each form action rebuilds the parent-category
 * dropdown in ViewBag, both on GET and when a POST redisplays the form, because ViewBag does not
 * carry over between requests. Results are reported through toast messages. Successful writes
 * redirect to the Edit page or to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataAccess;
using DataAccess.Models;
using SchoolBoardApp.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using NToastNotify;

namespace SchoolBoardApp.Areas.Admin.Controllers 
{
    [Area("Admin")]
    [Authorize(Roles = "Admin")]
    public class CategoryController : Controller
    {
        /// <summary>
        /// All reads and writes go through this context, and changes are committed only by
        /// SaveChanges.
        /// </summary>
        private readonly AppDbContext context;
        private readonly IWebHostEnvironment hostingEnvironment;
        private readonly UserManager<AppUser> userManager;
        private readonly IToastNotification toastr;

        public CategoryController(AppDbContext context, IWebHostEnvironment hostEnvironment, UserManager<AppUser> userManager, IToastNotification toastr)
        {
            this.context = context;
            hostingEnvironment = hostEnvironment;
            this.userManager = userManager;
            this.toastr = toastr;
        }

        [HttpGet]
        public IActionResult Index(string search, int? categoryLevel, string order, int? page)
        {
            // These values go back to the view so its controls keep the current search, level and
            // order. A missing level becomes 0, which is the "all categories" option.
            ViewData["searchTerm"] = search;
            ViewData["level"] = categoryLevel ?? 0;
            ViewData["order"] = order;
            var categories = context.Categories.AsQueryable();

            // A null or empty search skips filtering, so every category is listed.
            if (!string.IsNullOrEmpty(search))
                categories = categories.Where(it => it.Title.Contains(search));

            if (categoryLevel.HasValue)
            {
                // The cases match the keys of LevelSelectList. A level of 0, or any other
                // unmatched value, applies no filter.
                switch (categoryLevel.Value)
                {
                    case 10: // Child Only
                        categories = categories.Where(it => it.Parent != null);
                        break;
                    case 20: // Parent Only
                        categories = categories.Where(it => it.Parent == null);
                        break;
                }
            }

            // Each header link gets the order it should send next, so clicking it toggles the
            // current sort. With no order, the title link sends "name_desc". With order "posts",
            // the count link sends "posts_desc", and otherwise it sends "posts". The title link
            // sends "" whenever any order is set, which falls back to ascending title.
            ViewData["TitleParam"] = string.IsNullOrEmpty(order) ? "name_desc" : "";
            ViewData["CountParam"] = order == "posts" ? "posts_desc" : "posts";
            ViewData["DateParam"] = order == "date" ? "date_desc" : "date";
            // An unknown or missing order uses the default ascending title sort.
            switch (order)
            {
                case "name_desc":
                    categories = categories.OrderByDescending(it => it.Title);
                    break;
                case "posts":
                    categories = categories.OrderBy(it => it.Posts.Count);
                    break;
                case "posts_desc":
                    categories = categories.OrderByDescending(it => it.Posts.Count);
                    break;
                case "date":
                    categories = categories.OrderBy(it => it.CreationDate);
                    break;
                case "date_desc":
                    categories = categories.OrderByDescending(it => it.CreationDate);
                    break;
                default:
                    categories = categories.OrderBy(it => it.Title);
                    break;
            }

            ViewBag.LevelSelectList = new Dictionary<int, string>
            {
                { 0, "Všechny kategorie" },
                { 10, "Pouze podřazené kategorie" },
                { 20, "Pouze hlavní kategorie" }
            };

            // A missing page number means the first page.
            return View(PagedList<Category>.Create(categories, page ?? 1, AppConstants.Results_On_Admin_Page));
        }

        [HttpGet]
        public IActionResult Create()
        {
            // Only top-level categories are offered as parents, keyed by Id for the dropdown.
            ViewBag.ParentCategories = context.Categories.Where(it => it.ParentId == null)
                .OrderBy(it => it.Title).ToDictionary(it => it.Id, it => it.Title);

            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(Category model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // The author is the signed-in user, not a value taken from the posted form.
                    model.Author = await userManager.GetUserAsync(User);

                    context.Categories.Add(model);
                    context.SaveChanges();

                    toastr.AddSuccessToastMessage($"Kategorie { model.Title } byla úspěšně vytvořena.");

                    // model.Id is read after SaveChanges, which fills in the key of the newly
                    // added row.
                    return RedirectToAction("Edit", new { model.Id });
                }
                catch (Exception ex)
                {
                    // On error the message is shown as a toast, and the form is shown again with
                    // the entered values.
                    toastr.AddErrorToastMessage(ex.Message);
                }
            }

            ViewBag.ParentCategories = context.Categories.Where(it => it.ParentId == null)
                .OrderBy(it => it.Title).ToDictionary(it => it.Id, it => it.Title);

            return View(model);
        }

        [HttpGet]
        public IActionResult Edit(int? id)
        {
            if (!id.HasValue)
                return NotFound();

            var category = context.Categories.Find(id);

            if (category == null)
                return NotFound();

            // The category itself is left out so it cannot be picked as its own parent.
            ViewBag.ParentCategories = context.Categories.Where(it => it.ParentId == null && it.Id != category.Id)
                .OrderBy(it => it.Title).ToDictionary(it => it.Id, it => it.Title);

            return View(category);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public IActionResult Edit(Category model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // Only Title, Description and ParentId are copied onto the stored entity.
                    // Other stored values, such as the author, stay as they were.
                    var category = context.Categories.Find(model.Id);
                    category.Title = model.Title;
                    category.Description = model.Description;
                    category.ParentId = model.ParentId;
                    // The Parent navigation is set to match ParentId, so both agree when saved.
                    category.Parent = !model.ParentId.HasValue ? null : context.Categories.Find(model.ParentId);

                    context.Update(category);
                    context.SaveChanges();

                    toastr.AddSuccessToastMessage("Kategorie byla úspěšně změněna.");

                    return RedirectToAction("Edit", new { model.Id });
                }
                catch (Exception ex)
                {
                    toastr.AddErrorToastMessage(ex.Message);
                }
            }

            // The dropdown is rebuilt for the redisplayed form, again leaving out the edited
            // category.
            ViewBag.ParentCategories = context.Categories.Where(it => it.ParentId == null && it.Id != model.Id)
                .OrderBy(it => it.Title).ToDictionary(it => it.Id, it => it.Title);

            return View("Edit", model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public IActionResult Delete(int? id)
        {
            if (!id.HasValue)
                return NotFound();

            var category = context.Categories.Find(id);

            if (category == null)
                return NotFound();

            try
            {
                // Child categories are moved to top level first. This is saved in the same
                // SaveChanges as the removal, so no category is left pointing at the deleted one.
                var childCategories = context.Categories.Where(it => it.ParentId == id).ToList();
                if (childCategories.Any())
                {
                    foreach (var childCategory in childCategories)
                        childCategory.ParentId = null;
                }

                // The title is captured before removal for use in the success message.
                var title = category.Title;
                context.Remove(category);

                context.SaveChanges();

                toastr.AddSuccessToastMessage($"Kategorie {title} byla úspěšně smazána.");

                return RedirectToAction("Index", "Category");
            }
            catch (Exception ex)
            {
                toastr.AddErrorToastMessage(ex.Message);
            }

            // After a failure the user returns to the category's Edit page, where the error toast
            // is shown.
            return RedirectToAction("Edit", new { id });
        }
    }
}
