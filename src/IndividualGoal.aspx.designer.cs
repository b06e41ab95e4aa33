namespace ElreDor
{
    public partial class IndividualGoal
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
