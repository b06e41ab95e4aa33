namespace ElreDor
{
    public partial class EmployeeGoalsDetail
    {
        protected global::System.Web.UI.WebControls.Label lblProjectLead;

        protected global::System.Web.UI.WebControls.DropDownList ddlEmployee;

        protected global::System.Web.UI.WebControls.Label lblStart;

        protected global::System.Web.UI.WebControls.TextBox txtStartDate;

        protected global::System.Web.UI.WebControls.Label lblEnd;

        protected global::System.Web.UI.WebControls.TextBox txtEndDate;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.WebControls.HiddenField hfAssignEmployeeId;

        protected global::System.Web.UI.WebControls.HiddenField hfAssignYear;

        protected global::System.Web.UI.WebControls.Label lblAssignEvaluator;

        protected global::System.Web.UI.WebControls.ListBox lstAssignEvaluator;

        protected global::System.Web.UI.WebControls.Button btnAssignEvaluatorSubmit;
    }
}
