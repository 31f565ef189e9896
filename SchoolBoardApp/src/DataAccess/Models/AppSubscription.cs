/*
 * A stored Web Push subscription: the push service endpoint and the subscriber's P-256 and auth
 * keys.
 */
namespace DataAccess.Models
{
    public class AppSubscription
    {
        public int Id { get; set; }
        public string PushEndPoint { get; set; }
        public string PushP256DH { get; set; }
        public string PushAuth { get; set; }
    }
}
