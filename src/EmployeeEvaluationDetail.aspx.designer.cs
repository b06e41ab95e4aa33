namespace ElreDor
{
    public partial class EmployeeEvaluationDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
