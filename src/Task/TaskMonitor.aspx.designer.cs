namespace ElreDor.Task
{
    public partial class TaskMonitor
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
