namespace ElreDor.Settings
{
    public partial class AuditLogViewer
    {
        protected global::System.Web.UI.WebControls.ListBox lstTableNames;
        protected global::System.Web.UI.WebControls.ListBox lstFieldNames;
        protected global::System.Web.UI.WebControls.ListBox lstActionTypes;
        protected global::System.Web.UI.WebControls.ListBox lstActionBy;
        protected global::System.Web.UI.WebControls.TextBox txtSearch;
        protected global::System.Web.UI.WebControls.Button btnClearFilters;
        protected global::System.Web.UI.WebControls.Button btnApplyFilters;
        protected global::System.Web.UI.WebControls.Repeater rptAuditLogs;
    }
}
