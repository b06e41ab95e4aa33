namespace ElreDor.Timesheet
{
    public partial class ExpenseClaimDetail
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlEmployee;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.WebControls.HiddenField IdExpense;

        protected global::System.Web.UI.WebControls.HiddenField Reasonreject;
    }
}
