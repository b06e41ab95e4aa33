namespace ElreDor
{
    public partial class TaskDetail
    {
        protected global::System.Web.UI.WebControls.DropDownList ddProjectName;

        protected global::System.Web.UI.WebControls.DropDownList ddlClient;

        protected global::System.Web.UI.WebControls.LinkButton btn_reset;

        protected global::System.Web.UI.WebControls.LinkButton btn_submit;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
