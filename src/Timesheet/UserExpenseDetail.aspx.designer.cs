namespace ElreDor.Timesheet
{
    public partial class UserExpenseDetail
    {
        protected global::System.Web.UI.WebControls.Label lblStatus;
        protected global::System.Web.UI.WebControls.Label lblEmployeeID;
        protected global::System.Web.UI.WebControls.Label lblDateRange;
        protected global::System.Web.UI.WebControls.HiddenField hfEmailID;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedExpenseIds;
        protected global::System.Web.UI.WebControls.LinkButton btnApproveTimesheet;
        protected global::System.Web.UI.WebControls.LinkButton btnRejectTimesheet;
        protected global::System.Web.UI.WebControls.LinkButton btnExportExcel;
        protected global::System.Web.UI.WebControls.LinkButton btnExportPdf;
        protected global::System.Web.UI.WebControls.LinkButton btnExportZip;
        protected global::System.Web.UI.WebControls.Label lblTotalExpenseClaim;
        protected global::System.Web.UI.WebControls.Repeater rptTasks;
        protected global::System.Web.UI.WebControls.HiddenField IdExpense;
        protected global::System.Web.UI.WebControls.HiddenField Reasonreject;
        protected global::System.Web.UI.WebControls.Button btnHiddenPostback;
    }
}
