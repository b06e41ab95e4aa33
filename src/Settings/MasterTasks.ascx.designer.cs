namespace ElreDor.Settings
{
    public partial class MasterTasks
    {
        protected global::System.Web.UI.WebControls.HiddenField hfOriginalTaskID;

        protected global::System.Web.UI.WebControls.TextBox txtTaskID;

        protected global::System.Web.UI.WebControls.DropDownList ddlClient;

        protected global::System.Web.UI.WebControls.DropDownList ddlTaskCategory;

        protected global::System.Web.UI.WebControls.TextBox txtTaskDescription;

        protected global::System.Web.UI.WebControls.CheckBox chkIsActive;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.GridView gvTasks;
    }
}
