namespace ElreDor.Document
{
    public partial class OfficialDocuments
    {
        protected global::System.Web.UI.WebControls.Label lblProject;
        protected global::System.Web.UI.WebControls.DropDownList ddlFolders;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.DropDownList ddlSubFolders;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::ElreDor.Stubs.MultiFileUpload fileUploader;
        protected global::System.Web.UI.WebControls.Button btnUpload;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.CheckBox chkAll;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::System.Web.UI.WebControls.TextBox txtNewFolderName;
        protected global::System.Web.UI.WebControls.Button btnCreateFolder;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.DropDownList ddlSubFolders_Sub;
        protected global::System.Web.UI.WebControls.TextBox txtNewSubFolderName;
        protected global::System.Web.UI.WebControls.Button btnCreateSubFolder;
        protected global::System.Web.UI.WebControls.TextBox txtRenameFolderName;
        protected global::System.Web.UI.WebControls.Button btnRenameFolder;
        protected global::System.Web.UI.WebControls.DropDownList ddlBulkTargetFolder;
        protected global::System.Web.UI.WebControls.Button btnBulkApply;
        protected global::System.Web.UI.WebControls.Button btnConfirmDelete;
        protected global::System.Web.UI.WebControls.Button btnBulkRemove;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedID;
        protected global::System.Web.UI.WebControls.HiddenField hfFilePath;
        protected global::System.Web.UI.WebControls.HiddenField hfFolderToRename;
        protected global::System.Web.UI.WebControls.HiddenField hfBulkSelectedIds;
        protected global::System.Web.UI.WebControls.HiddenField hfBulkAction;
    }
}
