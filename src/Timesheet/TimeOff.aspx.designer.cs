namespace ElreDor.Timesheet
{
    public partial class TimeOff
    {
        protected global::System.Web.UI.WebControls.HiddenField hfActiveTab;

        protected global::ElreDor.Timesheet.UserLeaveCalendar UserLeaveCalendar;

        protected global::ElreDor.Timesheet.UserLeaveBalancesummary UserLeaveBalancesummary;

        protected global::ElreDor.Timesheet.UserTimeOutRequest UserTimeOutRequest;
    }
}
