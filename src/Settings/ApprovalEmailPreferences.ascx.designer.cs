namespace ElreDor.Settings
{
    public partial class ApprovalEmailPreferences
    {
        protected global::System.Web.UI.WebControls.RadioButtonList rblTimesheetMode;
        protected global::System.Web.UI.WebControls.RadioButtonList rblExpensesMode;
        protected global::System.Web.UI.WebControls.Button btnSavePreferences;
    }
}
