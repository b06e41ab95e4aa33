/*
 * Plain data holders for expense analytics. The filter selects employees, projects, categories and
 * currencies within an optional date range. The dashboard result combines a summary of entry
 * counts and the total amount, chart breakdowns by status, project and currency, a daily trend
 * whose points list per-employee amounts, and a raw detail table.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ElreDor.Classes
{
    public class ExpenseReportFilter
    {
        public List<int> EmployeeIds { get; set; }
        public List<string> Projects { get; set; }
        public List<string> Categories { get; set; }
        public List<string> Currencies { get; set; }
        /// <summary>
        /// Either date bound may be null.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
    }

    public class ExpenseDashboardData
    {
        public ExpenseDashboardSummary Summary { get; set; }
        public List<ExpenseChartItem> StatusBreakdown { get; set; }
        public List<ExpenseChartItem> ProjectBreakdown { get; set; }
        public List<ExpenseChartItem> CurrencyBreakdown { get; set; }
        public List<ExpenseTrendPoint> DailyTrend { get; set; }
        public DataTable DetailTable { get; set; }
    }

    public class ExpenseDashboardSummary
    {
        public int TotalEntries { get; set; }
        public decimal TotalAmount { get; set; }
        public int ApprovedEntries { get; set; }
        public int PendingEntries { get; set; }
        public int RejectedEntries { get; set; }
    }

    public class ExpenseChartItem
    {
        public string Label { get; set; }
        /// <summary>
        /// Each chart item carries both an entry count and a decimal amount, so one item can feed a
        /// count chart or a value chart.
        /// </summary>
        public int Count { get; set; }
        public decimal Value { get; set; }
    }

    public class ExpenseTrendPoint
    {
        public string Label { get; set; }
        public decimal Value { get; set; }
        /// <summary>
        /// A name and amount for each employee at this trend point.
        /// </summary>
        public List<ExpenseTrendEmployee> Employees { get; set; }
    }

    public class ExpenseTrendEmployee
    {
        public string Name { get; set; }
        public decimal Amount { get; set; }
    }
}
