namespace ElreDor.Settings
{
    public partial class RemovedUsers
    {
        /// <summary>
        /// Repeater1 control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
