namespace ElreDor
{
    public partial class ManageEmailNotifications
    {
        protected global::System.Web.UI.WebControls.Label lblMessage;

        protected global::System.Web.UI.WebControls.LinkButton btnBulkEnable;

        protected global::System.Web.UI.WebControls.LinkButton btnBulkDisable;

        protected global::System.Web.UI.WebControls.GridView gvEmailNotifications;

        protected global::System.Web.UI.WebControls.DropDownList ddlBulkDeliveryMode;

        protected global::System.Web.UI.WebControls.TextBox txtBulkTime;

        protected global::System.Web.UI.WebControls.DropDownList ddlBulkDay;

        protected global::System.Web.UI.WebControls.Button btnApplyBulkUpdate;

        protected global::System.Web.UI.WebControls.HiddenField hfNotificationTypeId;

        protected global::System.Web.UI.WebControls.DropDownList ddlDeliveryMode;

        protected global::System.Web.UI.WebControls.TextBox txtDeliveryTime;

        protected global::System.Web.UI.WebControls.DropDownList ddlDeliveryDay;

        protected global::System.Web.UI.WebControls.TextBox txtDeliveryDateTimeTime;

        protected global::System.Web.UI.WebControls.Button btnSaveDeliveryMode;
    }
}
