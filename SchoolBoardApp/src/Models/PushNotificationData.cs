namespace SchoolBoardApp.Models
{
    /// <summary>
    /// What a push notification carries; the service worker shows Title and Message and opens Url.
    /// </summary>
    public class PushNotificationData
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }
    }
}
