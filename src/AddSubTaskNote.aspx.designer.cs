namespace ElreDor
{
    public partial class AddSubTaskNote
    {
        protected global::System.Web.UI.WebControls.Button btnTaskNote;
        protected global::System.Web.UI.WebControls.Label lblClient;
        protected global::System.Web.UI.WebControls.Label lblEntity;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblDeadline;
        protected global::System.Web.UI.WebControls.Label lblAssignTo;
        protected global::System.Web.UI.WebControls.Label lblPrjectName;
        protected global::System.Web.UI.WebControls.Label lblProjectOwner;
        protected global::System.Web.UI.WebControls.Label lblProjectLead;
        protected global::System.Web.UI.WebControls.Label lblLocation;
        protected global::System.Web.UI.WebControls.Label lblExternalDeadline;
        protected global::System.Web.UI.WebControls.Label lblInternalDeadline;
        protected global::System.Web.UI.WebControls.Label lblTaskDes;
        protected global::System.Web.UI.WebControls.DropDownList ddlInternalstatus;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea txtInternalNote;
        protected global::System.Web.UI.WebControls.Repeater rptComments;
        protected global::System.Web.UI.WebControls.TextBox editor;
    }
}
