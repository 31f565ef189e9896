/*
 * Cookie sign-in and sign-out for the admin area, through ASP.NET Core Identity's SignInManager.
 * The GET Login keeps returnUrl in ViewData so it can be posted back with the form, and the POST
 * checks it again before following it.
 */
using System.Threading.Tasks;
using DataAccess.Models;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using SchoolBoardApp.Models;

namespace SchoolBoardApp.Controllers
{
    public class AccountController : Controller
    {
        private readonly SignInManager<AppUser> signInManager;

        public AccountController(SignInManager<AppUser> signInManager)
        {
            this.signInManager = signInManager;
        }

        [HttpGet]
        public IActionResult Login(string returnUrl)
        {
            ViewData["returnUrl"] = returnUrl;
            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginViewModel model, string returnUrl)
        {
            ViewData["returnUrl"] = returnUrl;
            if (ModelState.IsValid)
            {
                // The email is passed as the user name. This matches accounts whose UserName
                // equals their Email, as the seeded admin's does. The session is not persistent,
                // and failed attempts do not lock the account.
                var result = await signInManager.PasswordSignInAsync(model.Email, model.Password, false, false);
                if (result.Succeeded)
                {
                    // Only a local URL is followed; any other returnUrl, or none, goes to the
                    // admin dashboard.
                    if (Url.IsLocalUrl(returnUrl))
                        return Redirect(returnUrl);
                    return RedirectToAction("Index", "Dashboard", new { area = "Admin" });
                }
                // One generic message covers both an unknown email and a wrong password.
                ModelState.AddModelError("", "Neplatný email nebo heslo.");
            }
            return View(model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public async Task<IActionResult> Logout()
        {
            await signInManager.SignOutAsync();
            return RedirectToAction("GetPosts", "Post");
        }

        [HttpGet]
        public IActionResult AccessDenied()
        {
            return View();
        }
    }
}
