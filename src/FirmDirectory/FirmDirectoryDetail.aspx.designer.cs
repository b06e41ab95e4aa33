namespace ElreDor.FirmDirectory
{
    public partial class FirmDirectoryDetail
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::System.Web.UI.WebControls.HiddenField hfUserId;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedUser;
        protected global::System.Web.UI.WebControls.HiddenField hfLockStatus;
        protected global::System.Web.UI.WebControls.HiddenField hfResetUserId;
        protected global::System.Web.UI.WebControls.HiddenField hfResetUserEmail;
        protected global::System.Web.UI.WebControls.HiddenField hfResetUserName;
        protected global::System.Web.UI.WebControls.Button btnToggleLock;
        protected global::System.Web.UI.WebControls.Button btnResetSecurityAccess;
    }
}
