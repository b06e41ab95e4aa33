namespace ElreDor.Timesheet
{
    public partial class Timesheet
    {
        protected global::System.Web.UI.UpdatePanel updPanel;
        protected global::System.Web.UI.WebControls.Label lblStatus;
        protected global::System.Web.UI.WebControls.DropDownList ddlEmployee;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl form1;
        protected global::System.Web.UI.WebControls.HiddenField hfDeleteIds;
        protected global::System.Web.UI.WebControls.HiddenField hfUserId;
        protected global::System.Web.UI.WebControls.HiddenField hfFromDate;
        protected global::System.Web.UI.WebControls.HiddenField hfToDate;
        protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy1;
        protected global::System.Web.UI.UpdatePanel upStopwatch;
        protected global::System.Web.UI.WebControls.DropDownList ddlClient1;
        protected global::System.Web.UI.WebControls.DropDownList ddlTask1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl stopwatchDisplay;
        protected global::System.Web.UI.WebControls.HiddenField hfStopwatchValue;
        protected global::System.Web.UI.WebControls.Button SaveRecord;
        protected global::System.Web.UI.WebControls.Button btnStartStopwatch;
        protected global::System.Web.UI.WebControls.Label lbServerTime;
        protected global::System.Web.UI.WebControls.TextBox StartDate;
        protected global::System.Web.UI.WebControls.TextBox EndDate;
        protected global::System.Web.UI.WebControls.TextBox Client;
        protected global::System.Web.UI.WebControls.TextBox Task;
        protected global::System.Web.UI.WebControls.TextBox EntryDate;
        protected global::System.Web.UI.WebControls.TextBox EntryValue;
        protected global::System.Web.UI.WebControls.TextBox EntryDescription;
        protected global::System.Web.UI.ScriptManagerProxy ScriptManagerProxy2;
        protected global::System.Web.UI.UpdatePanel upTimeSheet;
        protected global::System.Web.UI.WebControls.CheckBox WorkingDays;
        protected global::System.Web.UI.WebControls.Button WorkDays;
        protected global::System.Web.UI.WebControls.CheckBox chkTodayEntry;
        protected global::System.Web.UI.WebControls.Button TodayEntry;
        protected global::System.Web.UI.WebControls.Button btnCurrentPeriod;
        protected global::System.Web.UI.WebControls.LinkButton lnkExportXls;
        protected global::System.Web.UI.WebControls.LinkButton lnkExportXlsx;
        protected global::System.Web.UI.WebControls.Panel pnlExport;
        protected global::System.Web.UI.WebControls.GridView gvExport;
        protected global::System.Web.UI.WebControls.Button btnPrevious;
        protected global::System.Web.UI.WebControls.Label lblDateRange;
        protected global::System.Web.UI.WebControls.Label lblDateRangeActual;
        protected global::System.Web.UI.WebControls.Button btnNext;
        protected global::System.Web.UI.WebControls.PlaceHolder phTimesheet;
        protected global::System.Web.UI.WebControls.Button btnAddRow;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnDelete;
        protected global::System.Web.UI.WebControls.Button btnCopyTimeSheet;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Button btnWithdraw;
        protected global::System.Web.UI.WebControls.Button btnDeleteAll;
        protected global::System.Web.UI.WebControls.Label EmployeeID;
        protected global::System.Web.UI.WebControls.Label MinHrs;
        protected global::System.Web.UI.WebControls.Label CalculatedDate;
        protected global::System.Web.UI.WebControls.Button btnSaveDesc;
        protected global::System.Web.UI.WebControls.Button btnConfirmDelete;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Label lblErrorMessage;
    }
}
