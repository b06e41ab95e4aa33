/*
 * Plain data holders for a task dashboard: a summary of task counts by due window, three
 * label-and-value lists for charts and a DataTable of detail rows, with no logic of their own.
 */
using System.Collections.Generic;
using System.Data;

namespace ElreDor.Classes
{
    public class TaskDashboardData
    {
        public TaskDashboardSummary Summary { get; set; }
        public List<TaskChartItem> TopClientsOverdue { get; set; }
        public List<TaskChartItem> TopClientsOnTime { get; set; }
        public List<TaskChartItem> WorkloadByAssignee { get; set; }
        public DataTable DetailTable { get; set; }
    }

    public class TaskDashboardSummary
    {
        public int TotalTasks { get; set; }
        public int Overdue { get; set; }
        public int DueIn7Days { get; set; }
        public int DueIn30Days { get; set; }
        public int Later { get; set; }
        public int InProgress { get; set; }
    }

    /// <summary>
    /// One chart entry: a text label paired with an integer value.
    /// </summary>
    public class TaskChartItem
    {
        public string Label { get; set; }
        public int Value { get; set; }
    }
}
