namespace ElreDor.Task
{
    public partial class TaskReports
    {
        protected global::System.Web.UI.WebControls.ListBox ddlAssigneeFilter;
        protected global::System.Web.UI.WebControls.ListBox ddlClientFilter;
        protected global::System.Web.UI.WebControls.ListBox ddlCategoryFilter;
        protected global::System.Web.UI.WebControls.ListBox ddlStatusFilter;
        protected global::System.Web.UI.WebControls.TextBox txtFromDate;
        protected global::System.Web.UI.WebControls.TextBox txtToDate;
        protected global::System.Web.UI.WebControls.Button btnApplyFilters;
        protected global::System.Web.UI.WebControls.Button btnResetFilters;
        protected global::System.Web.UI.WebControls.Literal litTotalTasks;
        protected global::System.Web.UI.WebControls.Literal litOverdue;
        protected global::System.Web.UI.WebControls.Literal litDue7;
        protected global::System.Web.UI.WebControls.Literal litDue30;
        protected global::System.Web.UI.WebControls.Literal litLater;
        protected global::System.Web.UI.WebControls.Literal litInProgress;
        protected global::System.Web.UI.WebControls.GridView gvTaskReport;
        protected global::System.Web.UI.WebControls.Literal litChartPayload;
        protected global::System.Web.UI.WebControls.HiddenField hfExportFormat;
        protected global::System.Web.UI.WebControls.Button btnExportServer;
    }
}
