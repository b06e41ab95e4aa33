namespace ElreDor.Settings
{
    public partial class TaskCategories
    {
        protected global::System.Web.UI.WebControls.HiddenField hfOriginalCategoryID;

        protected global::System.Web.UI.WebControls.TextBox txtCategoryID;

        protected global::System.Web.UI.WebControls.TextBox txtCategoryName;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.GridView gvTaskCategories;
    }
}
