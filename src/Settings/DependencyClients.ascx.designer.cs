namespace ElreDor.Settings
{
    public partial class DependencyClients
    {
        protected global::System.Web.UI.WebControls.HiddenField hfDependencyID;
        protected global::System.Web.UI.WebControls.TextBox txtCompanyBucket;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.GridView gvDependencyClients;
    }
}
