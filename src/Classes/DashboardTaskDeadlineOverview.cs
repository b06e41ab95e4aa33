using System.Collections.Generic;

namespace ElreDor.Classes
{
    /// <summary>
    /// The admin dashboard's aging report: counts by due window and the nearest tasks.
    /// </summary>
    public class DashboardTaskDeadlineOverview
    {
        public string AsOfDate { get; set; }
        public int OverdueCount { get; set; }
        public int DueIn7DaysCount { get; set; }
        public int DueIn30DaysCount { get; set; }
        public int FutureCount { get; set; }
        public List<TaskDeadlineRow> Items { get; set; }
    }
}
