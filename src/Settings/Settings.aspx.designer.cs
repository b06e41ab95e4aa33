namespace ElreDor.Settings
{
    public partial class Settings
    {
        protected global::System.Web.UI.WebControls.HiddenField hfScrollPosition;

        protected global::System.Web.UI.WebControls.HiddenField hfActiveTab;

        protected UserPermission UserPermission1;

        protected MasterTasks MasterTasks1;

        protected DependencyClients DependencyClients1;

        protected TaskCategories TaskCategories1;

        protected LeaveBalance LeaveBalances1;

        protected ApprovalEmailPreferences ApprovalEmailPreferences1;
    }
}
