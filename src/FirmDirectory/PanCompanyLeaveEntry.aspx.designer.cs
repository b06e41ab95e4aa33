namespace ElreDor.FirmDirectory
{
    public partial class PanCompanyLeaveEntry
    {
        protected global::System.Web.UI.WebControls.TextBox txtDisconnectDate;
        protected global::System.Web.UI.WebControls.TextBox txtToDate;
        protected global::System.Web.UI.WebControls.TextBox txtDescription;
        protected global::System.Web.UI.WebControls.Button btnProceed;
    }
}
