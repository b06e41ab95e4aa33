namespace ElreDor.Task
{
    public partial class TaskFeedback
    {
        protected global::System.Web.UI.WebControls.Label lblTaskDes;
        protected global::System.Web.UI.WebControls.Label lblClient;
        protected global::System.Web.UI.WebControls.Label lblEntity;
        protected global::System.Web.UI.WebControls.Label lblDeadline;
        protected global::System.Web.UI.WebControls.Label lblRating;
        protected global::System.Web.UI.WebControls.DropDownList ddlRating1;
        protected global::System.Web.UI.WebControls.Label lblTeamEffort;
        protected global::System.Web.UI.WebControls.DropDownList ddlRating2;
        protected global::System.Web.UI.WebControls.Label lblSupport;
        protected global::System.Web.UI.WebControls.DropDownList ddlRating3;
        protected global::System.Web.UI.WebControls.Label lblNote;
        protected global::System.Web.UI.WebControls.TextBox txtNote;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
    }
}
