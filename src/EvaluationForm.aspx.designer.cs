namespace ElreDor
{
    public partial class EvaluationForm
    {
        protected global::System.Web.UI.WebControls.Label lblProjectLead;

        protected global::System.Web.UI.WebControls.DropDownList ddlEmployee;

        protected global::System.Web.UI.WebControls.Label lblStart;

        protected global::System.Web.UI.WebControls.TextBox txtStartDate;

        protected global::System.Web.UI.WebControls.Label lblEnd;

        protected global::System.Web.UI.WebControls.TextBox txtEndDate;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
