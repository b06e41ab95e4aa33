using System;

namespace ElreDor.Classes
{
    /// <summary>
    /// One notification; NotificationType holds the site-relative link.
    /// </summary>
    public class NotificationModel
    {
        public int ID { get; set; }
        public string Notification { get; set; }
        public string NotificationType { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
