namespace ElreDor.Timesheet
{
    public partial class ExpenseDetails
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl actionsDropdownWrapper;
        protected global::System.Web.UI.WebControls.LinkButton btnMarkPending;
        protected global::System.Web.UI.WebControls.LinkButton btnMarkApproved;
        protected global::System.Web.UI.WebControls.LinkButton btnExportExcel;
        protected global::System.Web.UI.WebControls.LinkButton btnExportPdf;
        protected global::System.Web.UI.WebControls.LinkButton btnExportZip;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor tabPending;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor tabUnsubmitted;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor tabArchive;
        protected global::System.Web.UI.WebControls.DropDownList ddlDateRange;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvDateRange;
        protected global::System.Web.UI.WebControls.Button btnFilter;
        protected global::System.Web.UI.WebControls.Button btn_ApproveAll;
        protected global::System.Web.UI.WebControls.HiddenField hfActiveTab;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedEmployeeIds;
        protected global::System.Web.UI.WebControls.CheckBox chkAll;
        protected global::System.Web.UI.WebControls.Repeater RepeaterPending;
        protected global::System.Web.UI.WebControls.CheckBox chkAllUnsubmitted;
        protected global::System.Web.UI.WebControls.Repeater RepeaterUnsubmitted;
        protected global::System.Web.UI.WebControls.CheckBox chkAllArchive;
        protected global::System.Web.UI.WebControls.Repeater RepeaterArchive;
        protected global::System.Web.UI.WebControls.HiddenField IdEmployee;
        protected global::System.Web.UI.WebControls.HiddenField EmailEmployee;
        protected global::System.Web.UI.WebControls.HiddenField Reasonreject;
        protected global::System.Web.UI.WebControls.HiddenField UserName;
        protected global::System.Web.UI.WebControls.Button btnHiddenPostback;
    }
}
