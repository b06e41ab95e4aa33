namespace ElreDor
{

    public partial class UserProjects
    {
        protected global::System.Web.UI.WebControls.CheckBox chkAll;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::System.Web.UI.WebControls.Label lblProjectLead;
        protected global::System.Web.UI.WebControls.DropDownList ddlProjectLead;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvProjectLead;
        protected global::System.Web.UI.WebControls.Label lblLeadDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtLeadDeadline;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Label lblProjectCoLead;
        protected global::System.Web.UI.WebControls.DropDownList ddlProjectCoLead;
        protected global::System.Web.UI.WebControls.Label lblcoLeadDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtcoLeadDeadline;
        protected global::System.Web.UI.WebControls.Button btnBulkUpdate;
        protected global::System.Web.UI.WebControls.Label lblNewTask;
        protected global::System.Web.UI.WebControls.DropDownList ddlNewTask;
        protected global::System.Web.UI.WebControls.Label lblUser;
        protected global::System.Web.UI.WebControls.DropDownList ddlTaskUser;
        protected global::System.Web.UI.WebControls.Label lblDeadline;
        protected global::System.Web.UI.WebControls.TextBox ddlTaskDeadline;
        protected global::System.Web.UI.WebControls.Button btnAssignBulkTask;
        protected global::System.Web.UI.WebControls.Label lblTier1;
        protected global::System.Web.UI.WebControls.DropDownList ddlTier1User;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvddlTier1User;
        protected global::System.Web.UI.WebControls.Label lblTier1Deadline;
        protected global::System.Web.UI.WebControls.TextBox txtTier1Deadline;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvTier1Deadline;
        protected global::System.Web.UI.WebControls.Label lblTier2;
        protected global::System.Web.UI.WebControls.DropDownList ddlTier2User;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvddlTier2User;
        protected global::System.Web.UI.WebControls.Label lblTier2Deadline;
        protected global::System.Web.UI.WebControls.TextBox txtTier2Deadline;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvTier2Deadline;
        protected global::System.Web.UI.WebControls.Label lblTier3;
        protected global::System.Web.UI.WebControls.DropDownList ddlTier3User;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvddlTier3User;
        protected global::System.Web.UI.WebControls.Label lblTier3Deadline;
        protected global::System.Web.UI.WebControls.TextBox txtTier3Deadline;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvTier3Deadline;
        protected global::System.Web.UI.WebControls.Button btnTierUpdate;
        protected global::System.Web.UI.WebControls.Button btn_substantially;
        protected global::System.Web.UI.WebControls.Button btn_approved;
        protected global::System.Web.UI.WebControls.Button btn_Pause;
        protected global::System.Web.UI.WebControls.Button btn_Suspend;
        protected global::System.Web.UI.WebControls.Button btn_Active;
        protected global::System.Web.UI.WebControls.HiddenField hiddenCommandArgument;
        protected global::System.Web.UI.WebControls.HiddenField hdnId;
        protected global::System.Web.UI.WebControls.HiddenField hdnProjectId;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedIds;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedServices;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedServiceSingle;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedClients;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedEntities;
    }
}
