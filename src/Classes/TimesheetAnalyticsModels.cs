/*
 * Plain data types for timesheet reporting. A filter of optional criteria goes in, and a dashboard
 * bundle comes out: summary totals, labelled chart breakdowns, a daily trend whose points each
 * list per-employee hours, and the raw detail rows as a DataTable. None of these types contain
 * logic.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ElreDor.Classes
{
    /// <summary>
    /// No list or date here is initialised, so any criterion may arrive as null.
    /// </summary>
    public class TimeSheetReportFilter
    {
        public List<int> EmployeeIds { get; set; }
        public List<int> ClientIds { get; set; }
        public List<int> TaskIds { get; set; }
        public List<string> Locations { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }

    public class TimeSheetDashboardData
    {
        public TimeSheetDashboardSummary Summary { get; set; }
        public List<TimeSheetChartItem> StatusBreakdown { get; set; }
        public List<TimeSheetChartItem> ClientBreakdown { get; set; }
        public List<TimeSheetChartItem> TaskBreakdown { get; set; }
        public List<TimeSheetTrendPoint> DailyTrend { get; set; }
        public DataTable DetailTable { get; set; }
    }

    public class TimeSheetDashboardSummary
    {
        public int TotalEntries { get; set; }
        public decimal TotalHours { get; set; }
        /// <summary>
        /// Chargeable and non-chargeable hours are separate fields, and nothing here forces them to
        /// add up to TotalHours.
        /// </summary>
        public decimal ChargeableHours { get; set; }
        public decimal NonChargeableHours { get; set; }
        public int ApprovedEntries { get; set; }
        public int PendingEntries { get; set; }
    }

    public class TimeSheetChartItem
    {
        public string Label { get; set; }
        /// <summary>
        /// Count and Value sit side by side, so one item can carry both an entry count and a
        /// decimal total.
        /// </summary>
        public int Count { get; set; }
        public decimal Value { get; set; }
    }

    public class TimeSheetTrendPoint
    {
        public string Label { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// Stays null until a caller assigns a list.
        /// </summary>
        public List<TimeSheetTrendEmployee> Employees { get; set; }
    }

    public class TimeSheetTrendEmployee
    {
        public string Name { get; set; }
        public decimal Hours { get; set; }
    }
}
