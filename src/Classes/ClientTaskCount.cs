namespace ElreDor.Classes
{
    /// <summary>
    /// One bar of the user dashboard's tasks-per-client chart.
    /// </summary>
    public class ClientTaskCount
    {
        public string ClientName { get; set; }
        public int TaskCount { get; set; }
    }
}
