namespace ElreDor.Timesheet
{
    public partial class ManageTimeOutRequest
    {
        protected global::System.Web.UI.WebControls.Button btn_ApproveAll;

        protected global::System.Web.UI.WebControls.CheckBox chkAll;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.WebControls.HiddenField IdUser;

        protected global::System.Web.UI.WebControls.HiddenField hdnDateRange;

        protected global::System.Web.UI.WebControls.HiddenField EmailEmployee;

        protected global::System.Web.UI.WebControls.HiddenField Reasonreject;

        protected global::System.Web.UI.WebControls.HiddenField hdnUserName;

        protected global::System.Web.UI.WebControls.Button btnHiddenPostback;

        protected global::System.Web.UI.WebControls.HiddenField hfEditLeaveId;

        protected global::System.Web.UI.WebControls.HiddenField hfOldApplied;

        protected global::System.Web.UI.WebControls.Button btnSaveEditLeave;
    }
}
