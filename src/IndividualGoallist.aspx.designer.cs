namespace ElreDor
{
    public partial class IndividualGoallist
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
