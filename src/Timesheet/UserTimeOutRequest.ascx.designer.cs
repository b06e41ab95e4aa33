namespace ElreDor.Timesheet
{
    public partial class UserTimeOutRequest
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlEmployee;
        protected global::System.Web.UI.WebControls.HiddenField hdnTotalHours;
        protected global::System.Web.UI.WebControls.HiddenField hdnAvailableBalance;
        protected global::System.Web.UI.WebControls.HiddenField hdnNewBalance;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::System.Web.UI.UpdatePanel upModal;
        protected global::System.Web.UI.WebControls.ListBox lstTo;
        protected global::System.Web.UI.WebControls.TextBox txtSubject;
        protected global::System.Web.UI.WebControls.DropDownList ddlCategory;
        protected global::System.Web.UI.WebControls.DropDownList ddlShowTime;
        protected global::System.Web.UI.WebControls.CheckBox chk_IsFullDay;
        protected global::System.Web.UI.WebControls.HiddenField hdnUserId;
        protected global::System.Web.UI.WebControls.HiddenField hdn_leavecategoryid;
        protected global::System.Web.UI.WebControls.Label lblAllotted;
        protected global::System.Web.UI.WebControls.Label lblBalance;
        protected global::System.Web.UI.WebControls.Label lblVacationLeaveEntitlement;
        protected global::System.Web.UI.WebControls.Label lblEmployeeVacationLeaveBalance;
        protected global::System.Web.UI.WebControls.Label lblBereavementLeaveEntitlement;
        protected global::System.Web.UI.WebControls.Label lblEmployeeBereavementLeaveBalance;
        protected global::System.Web.UI.WebControls.Label lbljurydutyLeaveEntitlement;
        protected global::System.Web.UI.WebControls.Label lblEmployeejurydutyLeaveBalance;
        protected global::System.Web.UI.WebControls.Label lblsickoffLeaveEntitlement;
        protected global::System.Web.UI.WebControls.Label lblEmployeesickoffLeaveBalance;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblEmployeeUnpaidLeaveBalance;
        protected global::System.Web.UI.WebControls.TextBox txtStartDate;
        protected global::System.Web.UI.WebControls.TextBox txtEnd;
        protected global::System.Web.UI.WebControls.TextBox txtStartTime;
        protected global::System.Web.UI.WebControls.TextBox txtEndTime;
        protected global::System.Web.UI.WebControls.Label lblTotalHours;
        protected global::System.Web.UI.WebControls.Label ActualLeaveBalance;
        protected global::System.Web.UI.WebControls.Label NewLeaveBalance;
        protected global::System.Web.UI.WebControls.TextBox txtdescription;
        protected global::System.Web.UI.WebControls.Button btnSend;
    }
}
