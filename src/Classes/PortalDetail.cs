namespace ElreDor.Classes
{
    /// <summary>
    /// A portal login of a client or entity, kept in session while a page edits it.
    /// </summary>
    public class PortalDetail
    {
        public int ID { get; set; }
        public string PortalName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string PortalLink { get; set; }
        public bool IsActive { get; set; }
    }
}
