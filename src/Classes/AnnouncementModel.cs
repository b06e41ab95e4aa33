using System;

namespace ElreDor.Classes
{
    /// <summary>
    /// One announcement; IsRead is per user in the ForUser lists.
    /// </summary>
    public class AnnouncementModel
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsHighPriority { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsRead { get; set; }
    }
}
