namespace ElreDor
{
    public partial class AddTaskNote
    {
        protected global::System.Web.UI.WebControls.HyperLink lnkBack;
        protected global::System.Web.UI.WebControls.Label lblTaskDes;
        protected global::System.Web.UI.WebControls.Button btnShowAddSubTaskPanel;
        protected global::System.Web.UI.WebControls.Label lblPrjectName;
        protected global::System.Web.UI.WebControls.Label lblProjectOwner;
        protected global::System.Web.UI.WebControls.Label lblProjectLead;
        protected global::System.Web.UI.WebControls.Label lblLocation;
        protected global::System.Web.UI.WebControls.Label lblExternalDeadline;
        protected global::System.Web.UI.WebControls.Label lblInternalDeadline;
        protected global::System.Web.UI.WebControls.LinkButton lblClient;
        protected global::System.Web.UI.WebControls.Label lblEntity;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblDeadline;
        protected global::System.Web.UI.WebControls.Label lblAssignTo;
        protected global::System.Web.UI.WebControls.Panel pnlAddSubTask;
        protected global::System.Web.UI.WebControls.HiddenField hiddenSubTaskId;
        protected global::System.Web.UI.WebControls.TextBox txtSubTaskDescription;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvSubTaskDescription;
        protected global::System.Web.UI.WebControls.Button btnAddSubTask;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Panel panelSubTasksRepeater;
        protected global::System.Web.UI.WebControls.Repeater rptSubTasks;
        protected global::System.Web.UI.WebControls.TextBox editor;
        protected global::System.Web.UI.WebControls.TextBox simpleTextarea;
        protected global::System.Web.UI.WebControls.Button submitBtn;
        protected global::System.Web.UI.UpdatePanel upComments;
        protected global::System.Web.UI.WebControls.Repeater rptComments;
        protected global::System.Web.UI.WebControls.LinkButton btnRefreshComments;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.DropDownList ddlExternalstatus;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvExternalStatus;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea txtExternalNote;
        protected global::System.Web.UI.WebControls.DropDownList ddlInternalstatus;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvInternalStatus;
        protected global::System.Web.UI.HtmlControls.HtmlTextArea txtInternalNote;
        protected global::System.Web.UI.WebControls.Button btnSaveAction;
        protected global::System.Web.UI.WebControls.Label lblName;
        protected global::System.Web.UI.WebControls.Label lblStatus;
        protected global::System.Web.UI.WebControls.Label lblType;
        protected global::System.Web.UI.WebControls.Label lblDifficultyType;
        protected global::System.Web.UI.WebControls.Label lblTaxYearEnd;
        protected global::System.Web.UI.WebControls.Label lblAddress;
        protected global::System.Web.UI.WebControls.Repeater rptContacts;
        protected global::System.Web.UI.WebControls.Label lblNoContacts;
    }
}
