/*
 * Admin and editor pages that list every stored push subscription and delete one by id. Index
 * loads the whole table with no paging. Delete always redirects back to Index and reports the
 * outcome as a toast.
 */
using DataAccess;
using DataAccess.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using NToastNotify;

namespace SchoolBoardApp.Areas.Admin.Controllers
{
    [Area("Admin")]
    [Authorize(Roles = "Admin,Editor")]
    public class SubscriptionController : Controller
    {
        private readonly AppDbContext context;
        private readonly IConfiguration configuration;

        private readonly IToastNotification toastr;

        public SubscriptionController(AppDbContext context, IConfiguration configuration, IToastNotification toastr)
        {
            this.context = context;
            this.configuration = configuration;
            this.toastr = toastr;
        }

        [HttpGet]
        public IActionResult Index()
        {
            return View(context.Subscriptions.ToList());
        }

        [HttpPost, ValidateAntiForgeryToken]
        public IActionResult Delete(int subId)
        {
            try
            {
                // An unknown subId gives null from Find, and Remove then throws. That case ends as
                // an error toast, not a 404.
                AppSubscription sub = context.Subscriptions.Find(subId);
                context.Remove(sub);
                context.SaveChanges();
                toastr.AddInfoToastMessage("Odběr byl smazán");
            }
            catch (Exception ex) 
            {
                toastr.AddErrorToastMessage(ex.ToString());
            }
            return RedirectToAction("Index");
        }
    }
}
