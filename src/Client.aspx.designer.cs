namespace ElreDor
{
    public partial class Client
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl dvDuplicate;

        protected global::System.Web.UI.WebControls.Label lblDuplicate;

        protected global::System.Web.UI.WebControls.LinkButton lnkExportExcel;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fileUploadModal;

        protected global::System.Web.UI.WebControls.Label lblClientName;

        protected global::System.Web.UI.WebControls.FileUpload fileUpload;

        protected global::System.Web.UI.WebControls.Button btnUpload;

        protected global::System.Web.UI.WebControls.Button btnConfirmDelete;

        protected global::System.Web.UI.WebControls.HiddenField hfSelectedID;
    }
}
