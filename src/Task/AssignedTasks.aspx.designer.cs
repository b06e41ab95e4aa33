namespace ElreDor.Task
{
    public partial class AssignedTasks
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
