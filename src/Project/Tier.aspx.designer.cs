namespace ElreDor.Project
{
    public partial class Tier
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label lblProjectName;
        protected global::System.Web.UI.WebControls.Button btnAddTier;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.Label Client;
        protected global::System.Web.UI.WebControls.Label lblClientName;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblEntityName;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.Label lbltaskCategory;
        protected global::System.Web.UI.WebControls.HiddenField hdnClientID;
        protected global::System.Web.UI.WebControls.HiddenField hdnEntityID;
        protected global::System.Web.UI.WebControls.HiddenField hdnLocationID;
        protected global::System.Web.UI.WebControls.Repeater TierRepeater;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button Button1;
    }
}
