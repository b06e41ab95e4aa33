namespace ElreDor.Timesheet
{
    public partial class UserLeaveCalendar
    {
        protected global::System.Web.UI.WebControls.ListBox ddlProjectLead;

        protected global::System.Web.UI.WebControls.ListBox ddlLocation;
    }
}
