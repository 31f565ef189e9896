/*
 * Accepts a browser push subscription posted by the page, stores it and sends it one test
 * notification.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using DataAccess;
using DataAccess.Models;
using SchoolBoardApp.Services;
using Microsoft.Extensions.Configuration;
using SchoolBoardApp.Models;

namespace SchoolBoardApp.Controllers
{
    public class SubscriptionController : Controller
    {
        private readonly AppDbContext context;
        private readonly SubscriptionService subscriptionService;

        public SubscriptionController(AppDbContext context, SubscriptionService subscriptionService)
        {
            this.context = context;
            this.subscriptionService = subscriptionService;
        }

        [HttpPost]
        public IActionResult Register(AppSubscription sub)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    // The row is saved first, so a failed save throws before any notification is
                    // attempted.
                    context.Subscriptions.Add(sub);
                    context.SaveChanges();

                    var data = new PushNotificationData()
                    {
                        Title = "Zkušební notifikace z webu Školní Kurýr",
                        Message = "Pokud čtete tento text, zasílání notifikací funguje.",
                        Url = "/"
                    };

                    // The test message goes only to the new endpoint, not to other subscribers.
                    // The action then answers with the JSON string Success.
                    subscriptionService.SendNewTestNotification(sub.PushEndPoint, data);

                    return Json("Success");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            // Invalid model state answers 404 rather than returning validation errors.
            return NotFound();
        }
    }
}
