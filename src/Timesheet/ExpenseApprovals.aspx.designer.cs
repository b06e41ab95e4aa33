namespace ElreDor.Timesheet
{
    public partial class ExpenseApprovals
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlTeam;
    }
}
