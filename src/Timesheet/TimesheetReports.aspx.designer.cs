namespace ElreDor.Timesheet
{
    public partial class TimesheetReports
    {
        protected global::System.Web.UI.WebControls.ListBox ddlEmployeeFilterNew;

        protected global::System.Web.UI.WebControls.ListBox ddlClientFilter;

        protected global::System.Web.UI.WebControls.ListBox ddlTaskFilterNew;

        protected global::System.Web.UI.WebControls.ListBox ddlLocationFilter;

        protected global::System.Web.UI.WebControls.TextBox txtFromDate;

        protected global::System.Web.UI.WebControls.TextBox txtToDate;

        protected global::System.Web.UI.WebControls.Button btnApplyFilters;

        protected global::System.Web.UI.WebControls.Button btnResetFilters;

        protected global::System.Web.UI.WebControls.Literal litTotalHours;

        protected global::System.Web.UI.WebControls.Literal litTotalEntries;

        protected global::System.Web.UI.WebControls.Literal litChargeableHours;

        protected global::System.Web.UI.WebControls.Literal litNonChargeableHours;

        protected global::System.Web.UI.WebControls.Literal litApprovedEntries;

        protected global::System.Web.UI.WebControls.Literal litPendingEntries;

        protected global::System.Web.UI.WebControls.GridView gvTimesheetReport;

        protected global::System.Web.UI.WebControls.HiddenField hfExportFormat;

        protected global::System.Web.UI.WebControls.Button btnExportServer;

        protected global::System.Web.UI.WebControls.Literal litChartPayload;
    }
}
