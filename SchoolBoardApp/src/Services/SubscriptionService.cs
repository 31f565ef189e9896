using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using DataAccess;
using DataAccess.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SchoolBoardApp.Models;
using WebPush;

namespace SchoolBoardApp.Services
{
    /// <summary>
    /// Sends Web Push notifications to the stored subscriptions, signed with the VAPID keys from
    /// configuration. Callers do not wait for the sending, so the subscriptions are read before the
    /// first await, while the request's context is still alive.
    /// </summary>
    public class SubscriptionService
    {
        private static readonly WebPushClient client = new WebPushClient();
        private readonly AppDbContext context;
        private readonly IConfiguration configuration;
        private readonly ILogger<SubscriptionService> logger;

        public SubscriptionService(AppDbContext context, IConfiguration configuration, ILogger<SubscriptionService> logger)
        {
            this.context = context;
            this.configuration = configuration;
            this.logger = logger;
        }

        public async Task SendNotificationsAsync(PushNotificationData data)
        {
            var subscriptions = context.Subscriptions.ToList();
            foreach (var subscription in subscriptions)
                await SendAsync(subscription, data);
        }

        public Task SendNewTestNotification(string endpoint, PushNotificationData data)
        {
            var subscription = context.Subscriptions.First(it => it.PushEndPoint == endpoint);
            return SendAsync(subscription, data);
        }

        private async Task SendAsync(AppSubscription subscription, PushNotificationData data)
        {
            var vapid = new VapidDetails(configuration["Vapid:Subject"], configuration["Vapid:PublicKey"], configuration["Vapid:PrivateKey"]);
            try
            {
                var pushSubscription = new PushSubscription(subscription.PushEndPoint, subscription.PushP256DH, subscription.PushAuth);
                await client.SendNotificationAsync(pushSubscription, JsonSerializer.Serialize(data), vapid);
            }
            catch (Exception ex)
            {
                // One failed subscription must not stop the others.
                logger.LogWarning(ex, "Push to {Endpoint} failed", subscription.PushEndPoint);
            }
        }
    }
}
