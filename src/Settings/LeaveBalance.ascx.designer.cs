namespace ElreDor.Settings
{
    public partial class LeaveBalance
    {
        protected global::System.Web.UI.WebControls.GridView gvLeaveBalance;
    }
}
