/*
 * Admin-area controller for staff accounts. It lists users with a name search, a role filter, a
 * sort order and paging, creates an account with one role, and edits names and role. Account and
 * role changes go through the Identity UserManager, while lookups and the name update use the
 * database context directly. Feedback is sent as toast messages. Each form action rebuilds the
 * Admin/Editor role dictionary before it renders its view again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataAccess;
using DataAccess.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using NToastNotify;
using SchoolBoardApp.Areas.Admin.Models;
using SchoolBoardApp.Helpers;

namespace SchoolBoardApp.Areas.Admin.Controllers
{
    /// <summary>
    /// Routes under the Admin area and admits only users in the Admin role.
    /// </summary>
    [Area("Admin")]
    [Authorize(Roles = "Admin")]
    public class UserController : Controller
    {
        private readonly AppDbContext context;
        private readonly IWebHostEnvironment hostingEnvironment;
        private readonly UserManager<AppUser> userManager;
        private readonly IToastNotification toastr;
        private readonly SignInManager<AppUser> signInManager;

        public UserController(AppDbContext context, IWebHostEnvironment hostEnvironment, UserManager<AppUser> userManager, IToastNotification toastr, SignInManager<AppUser> signInManager)
        {
            this.context = context;
            hostingEnvironment = hostEnvironment;
            this.userManager = userManager;
            this.toastr = toastr;
            this.signInManager = signInManager;
        }
        /// <summary>
        /// With no role or "all", the list starts from the database query. Any other role loads
        /// that role's users into a list first, so the later search, sort and paging run in memory
        /// rather than against the database.
        /// </summary>
        [HttpGet]
        public IActionResult Index(string search, string role, string order, int? page)
        {
            ViewData["searchTerm"] = search;
            ViewData["order"] = order;
            ViewData["role"] = role;
            IQueryable<AppUser> users;
            if (string.IsNullOrEmpty(role) || role == "all")
                users = context.Users;
            else
                users = userManager.GetUsersInRoleAsync(role).Result.AsQueryable();
            // Both sides are lower-cased, so the match ignores case and looks for the term
            // anywhere in the first or last name.
            if (!string.IsNullOrEmpty(search))
                users = users.Where(it =>
                    it.FirstName.ToLower().Contains(search.ToLower()) ||
                    it.LastName.ToLower().Contains(search.ToLower()));

            // These values feed the sort links, which toggle. With no order the name link offers
            // "name_desc". Any other order, including "name_desc", makes it offer "name", which
            // falls to the default ascending sort. The count link offers "count" only after
            // "count_desc" and offers "count_desc" otherwise.
            ViewData["NameParam"] = string.IsNullOrEmpty(order) ? "name_desc" : "name";
            ViewData["CountParam"] = order == "count_desc" ? "count" : "count_desc";

            // A null or unknown order, including "name", sorts by first name ascending.
            switch (order)
            {
                case "name_desc":
                    users = users.OrderByDescending(it=>it.FirstName);
                    break;
                case "count_desc":
                    users = users.OrderByDescending(it => it.Posts.Count());
                    break;
                case "count":
                    users = users.OrderBy(it => it.Posts.Count());
                    break;
                default:
                    users = users.OrderBy(it=>it.FirstName);
                    break;
            }

            // The role filter offers only Admin and Editor, the staff roles this controller
            // assigns.
            ViewBag.Roles = context.Roles.Where(it => it.Name == "Admin" || it.Name == "Editor").ToList();
            // A missing page number means page 1, and the page size is a shared constant.
            return View(PagedList<AppUser>.Create(users,page ?? 1,AppConstants.Results_On_Admin_Page));
        }
        [HttpGet]
        public IActionResult NewUser()
        {
            // Maps role id to name for the role picker. EditorRoleId is the key of the Editor
            // entry, or 0 (the default pair's key) when no Editor role exists.
            Dictionary<int, string>  roles = context.Roles.Where(it => it.Name == "Admin" || it.Name == "Editor").ToDictionary(it=>it.Id,it=>it.Name);
            ViewBag.CMSRoles = roles;
            ViewBag.EditorRoleId = roles.FirstOrDefault(it => it.Value == "Editor").Key;
            return View();
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create(UserViewModel model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // An existing email stops creation with a warning, and the form is shown again
                    // with the entered values.
                    AppUser foundUserByMail = await userManager.FindByEmailAsync(model.Email);
                    if (foundUserByMail != null)
                    {
                        toastr.AddWarningToastMessage("Uživatel s touto emailovou adresou již existuje.");
                    }
                    if (foundUserByMail == null)
                    {
                        if (model.Password != model.ConfirmPassword)
                        {
                            toastr.AddWarningToastMessage("Zadaná hesla se liší.");
                        }
                        else
                        {
                            AppUser user = new AppUser()
                            {
                                UserName = model.Email,
                                Email = model.Email,
                                FirstName = model.FirstName,
                                LastName = model.LastName
                            };
                            // The password is checked against Identity's rules here, and a failure
                            // produces errors instead of an exception.
                            var result = await userManager.CreateAsync(user, model.Password);
                            if (result.Succeeded)
                            {
                                // The role is named from the posted RoleId and assigned only after
                                // the account has been created.
                                var role = context.Roles.Find(model.RoleId).Name;
                                await userManager.AddToRoleAsync(user, role);
                                toastr.AddSuccessToastMessage("Uživatel " + user.FullName + " byl úspěšně vytvořen");
                                return RedirectToAction("Index", "User");
                            }

                            // Identity errors such as password-rule failures are added under an
                            // empty key, so they belong to the model as a whole rather than one
                            // field. Control then falls through to show the form again.
                            foreach (var err in result.Errors)
                            {
                                ModelState.AddModelError("", err.Description);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception becomes an error toast carrying its message, and the form is
                    // shown again.
                    toastr.AddErrorToastMessage(ex.Message);
                }
            }

            // ViewBag does not carry over between requests, so the role list and the Editor
            // default are rebuilt before the posted model is shown again.
            Dictionary<int, string> roles = context.Roles.Where(it => it.Name == "Admin" || it.Name == "Editor").ToDictionary(it => it.Id, it => it.Name);
            ViewBag.CMSRoles = roles;
            ViewBag.EditorRoleId = roles.FirstOrDefault(it => it.Value == "Editor").Key;
            return View("NewUser", model);
        }

        [HttpGet]
        public async Task<IActionResult> Edit(int? id)
        {
            // A request without an id is answered with 404.
            if (id == null) return NotFound();
            AppUser user = context.Users.Find(id);

            // Accounts in the Member role are not staff and are reported as not found here. The
            // role shown comes from the user's first role row only, if there is one.
            if (user == null || await userManager.IsInRoleAsync(user, "Member")) return NotFound();
            // PostsCount counts posts whose Author is this user. RoleId is 0 when the user has no
            // role row.
            EditUserViewModel model = new EditUserViewModel()
            {

                FirstName = user.FirstName,
                LastName = user.LastName,
                Email = user.Email,
                RoleId = context.UserRoles.FirstOrDefault(it=>it.UserId == user.Id)?.RoleId ?? 0,
                PostsCount = context.Posts.Count(it=>it.Author == user),
                Id = user.Id
            };
            Dictionary<int, string> roles = context.Roles.Where(it => it.Name == "Admin" || it.Name == "Editor").ToDictionary(it => it.Id, it => it.Name);
            ViewBag.CMSRoles = roles;
            ViewBag.EditorRoleId = roles.FirstOrDefault(it => it.Value == "Editor").Key;
            // A user without a role row is shown with the form's default role, Editor.
            if (model.RoleId == 0) model.RoleId = ViewBag.EditorRoleId;
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateUser(EditUserViewModel model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // Looks the account up by the id posted with the form.
                    AppUser user = context.Users.Find(model.Id);
                    if (user == null)
                    {
                        toastr.AddErrorToastMessage("Uživatel nebyl nalezen");
                        return View("Edit", model);
                    }
                    IdentityUserRole<int> userRole = context.UserRoles.FirstOrDefault(it=>it.UserId == user.Id);
                    // The role changes only when the posted RoleId differs from the first role
                    // row. With no row, userRole?.RoleId is null, so for example 2 != null is true
                    // and the role is always assigned.
                    if (model.RoleId != userRole?.RoleId)
                    {
                        AppRole newRole = context.Roles.Find(model.RoleId);
                        // oldRole stays null when the user had no role, so the removal below is
                        // skipped and counted as a success.
                        AppRole oldRole = userRole == null ? null : context.Roles.Find(userRole.RoleId);
                    
                        // The old role, if any, is removed before the new one is added, so the user
                        // ends up with a single staff role. The results are checked only after both calls.
                        IdentityResult removeResult = oldRole == null ? IdentityResult.Success : await userManager.RemoveFromRoleAsync(user, oldRole.Name);
                        IdentityResult addToRoleResult = await userManager.AddToRoleAsync(user, newRole.Name);
                        if (!removeResult.Succeeded || !addToRoleResult.Succeeded)
                            toastr.AddErrorToastMessage("Při změně uživatelské role došlo k chybě");
                        else
                            toastr.AddInfoToastMessage("Role uživatele byla změněna");
                    }

                    // The names are saved whether or not the role change succeeded. The email is
                    // not changed here.
                    user.FirstName = model.FirstName;
                    user.LastName = model.LastName;

                    context.Update(user);
                    context.SaveChanges();
                    toastr.AddSuccessToastMessage("Údaje uživatele byly změněny.");
                    // Redirects to the Edit GET so that it reloads the saved values and the role.
                    return RedirectToAction("Edit", "User", new{id = user.Id});
                }
                catch (Exception ex)
                {
                    // An exception keeps the user on the form with its message shown as a toast.
                    toastr.AddErrorToastMessage(ex.Message);
                }
            }
            
            // Rebuilds the role picker data that the Edit view needs when validation or saving
            // fails.
            Dictionary<int, string> roles = context.Roles.Where(it => it.Name == "Admin" || it.Name == "Editor").ToDictionary(it => it.Id, it => it.Name);
            ViewBag.CMSRoles = roles;
            ViewBag.EditorRoleId = roles.FirstOrDefault(it => it.Value == "Editor").Key;
            return View("Edit", model);
        }
    }
}
