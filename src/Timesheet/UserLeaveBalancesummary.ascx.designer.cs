namespace ElreDor.Timesheet
{
    public partial class UserLeaveBalancesummary
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlYear1;

        protected global::System.Web.UI.WebControls.LinkButton btnRefresh1;

        protected global::System.Web.UI.WebControls.Literal litTableHtml1;
    }
}
