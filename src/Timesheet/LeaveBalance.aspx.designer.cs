namespace ElreDor.Timesheet
{
    public partial class LeaveBalance
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlYear1;

        protected global::System.Web.UI.WebControls.Literal litTableHtml1;
    }
}
