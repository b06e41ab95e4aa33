namespace ElreDor.Task
{
    public partial class TeamTasks
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.CheckBox chkAll;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::System.Web.UI.WebControls.Label lblAsignToUser;
        protected global::System.Web.UI.WebControls.DropDownList ddlAsignFromUser;
        protected global::System.Web.UI.WebControls.Label lblassigneeDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtassigneeDeadline;
        protected global::System.Web.UI.WebControls.Button btnBulkUpdate;
        protected global::System.Web.UI.WebControls.HiddenField hdnId;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedIds;
        protected global::System.Web.UI.WebControls.HiddenField hdnRevertTaskId;
        protected global::System.Web.UI.WebControls.HiddenField hdnRevertTaskIds;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedClients;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedEntities;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedServices;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedTasks;
    }
}
