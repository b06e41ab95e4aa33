namespace ElreDor.Settings
{
    public partial class MenuRoleManager
    {
        protected global::System.Web.UI.WebControls.HiddenField hfEditingMenuId;

        protected global::System.Web.UI.WebControls.TextBox txtMenuId;

        protected global::System.Web.UI.WebControls.DropDownList ddlParentMenu;

        protected global::System.Web.UI.WebControls.TextBox txtMenuTitle;

        protected global::System.Web.UI.WebControls.TextBox txtMenuUrl;

        protected global::System.Web.UI.WebControls.TextBox txtIconClass;

        protected global::System.Web.UI.WebControls.TextBox txtCssClass;

        protected global::System.Web.UI.WebControls.TextBox txtSortOrder;

        protected global::System.Web.UI.WebControls.CheckBox chkIsActive;

        protected global::System.Web.UI.WebControls.CheckBox chkOpenInNewTab;

        protected global::System.Web.UI.WebControls.CheckBox chkRequiresPermission;

        protected global::System.Web.UI.WebControls.Button btnClearMenu;

        protected global::System.Web.UI.WebControls.Button btnSaveMenu;

        protected global::System.Web.UI.WebControls.DropDownList ddlAssignMenu;

        protected global::System.Web.UI.WebControls.CheckBoxList cblRoles;

        protected global::System.Web.UI.WebControls.Button btnSaveRoleAccess;

        protected global::System.Web.UI.WebControls.Repeater rptMenus;
    }
}
