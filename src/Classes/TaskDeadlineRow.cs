namespace ElreDor.Classes
{
    /// <summary>
    /// One in-progress task of the aging report.
    /// </summary>
    public class TaskDeadlineRow
    {
        public long Id { get; set; }
        public long TaskID { get; set; }
        public string Client { get; set; }
        public string Entity { get; set; }
        public string TaskDescription { get; set; }
        public string TaskCategory { get; set; }
        public string UserName { get; set; }
        public string InternalStatus { get; set; }
        public string Deadline { get; set; }
        public int DaysRemaining { get; set; }
    }
}
