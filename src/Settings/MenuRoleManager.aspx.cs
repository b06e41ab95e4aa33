/*
 * Maintains sidebar menu items and the roles allowed to see each one. BindPageData reads the menu
 * table once and feeds it to the parent-menu list, the role-assignment menu list and the repeater,
 * then rebuilds the role checklist and ticks the selected menu's roles. The page holds two forms:
 * the edit form, where the hidden field and the locked Menu Id box mark an existing menu, and the
 * role form, keyed by the assign-menu list. Each action that changes data rebinds everything first
 * and then restores the selection, because rebinding clears the lists that LoadMenuForEdit and
 * LoadRoleAssignments select from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class MenuRoleManager : System.Web.UI.Page
    {
        private readonly SidebarMenuManagementClass _menuClass = new SidebarMenuManagementClass();
        private readonly ErrorLog _errorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                BindPageData();
            }
        }

        /// <summary>
        /// selectedMenuId is left out of the parent list and preselected in the assign list. The
        /// checklist is rebuilt before LoadRoleAssignments runs, so no ticks remain from an earlier
        /// menu.
        /// </summary>
        private void BindPageData(string selectedMenuId = null)
        {
            DataTable menuTable = _menuClass.GetSidebarMenus();
            BindParentMenuDropdown(menuTable, selectedMenuId);
            BindAssignMenuDropdown(menuTable, selectedMenuId);
            BindRoleChecklist();
            BindMenuGrid(menuTable);

            if (!string.IsNullOrWhiteSpace(selectedMenuId))
            {
                LoadRoleAssignments(selectedMenuId);
            }
        }

        private void BindMenuGrid(DataTable menuTable)
        {
            rptMenus.DataSource = menuTable;
            rptMenus.DataBind();
        }

        /// <summary>
        /// Each item reads "Title (Id)", for example "Reports (RPT)", with the id as its value.
        /// When no parent is chosen, the root placeholder's empty value is what btnSaveMenu_Click
        /// passes as the parent.
        /// </summary>
        private void BindParentMenuDropdown(DataTable menuTable, string selectedMenuId)
        {
            ddlParentMenu.Items.Clear();
            ddlParentMenu.Items.Add(new ListItem("-- Root Menu --", string.Empty));

            foreach (DataRow row in menuTable.Rows)
            {
                string menuId = Convert.ToString(row["MenuId"]);

                // Avoid pointing a menu to itself when editing
                if (!string.IsNullOrWhiteSpace(selectedMenuId)
                    && string.Equals(menuId, selectedMenuId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string menuTitle = Convert.ToString(row["MenuTitle"]);
                ddlParentMenu.Items.Add(new ListItem(menuTitle + " (" + menuId + ")", menuId));
            }
        }

        private void BindAssignMenuDropdown(DataTable menuTable, string selectedMenuId)
        {
            ddlAssignMenu.Items.Clear();
            ddlAssignMenu.Items.Add(new ListItem("-- Select Menu --", string.Empty));

            foreach (DataRow row in menuTable.Rows)
            {
                string menuId = Convert.ToString(row["MenuId"]);
                string menuTitle = Convert.ToString(row["MenuTitle"]);
                ddlAssignMenu.Items.Add(new ListItem(menuTitle + " (" + menuId + ")", menuId));
            }

            // The selection is applied only when the id is in the rebuilt list; otherwise the
            // placeholder stays selected.
            if (!string.IsNullOrWhiteSpace(selectedMenuId)
                && ddlAssignMenu.Items.FindByValue(selectedMenuId) != null)
            {
                ddlAssignMenu.SelectedValue = selectedMenuId;
            }
        }

        private void BindRoleChecklist()
        {
            DataTable roleTable = _menuClass.GetAvailableRoles();
            // Value and text are both the role name, which LoadRoleAssignments matches against and
            // btnSaveRoleAccess_Click saves. Clearing the list drops all ticks.
            cblRoles.Items.Clear();

            foreach (DataRow row in roleTable.Rows)
            {
                string roleName = Convert.ToString(row["RoleName"]);
                cblRoles.Items.Add(new ListItem(roleName, roleName));
            }
        }

        private void LoadMenuForEdit(string menuId)
        {
            DataTable dt = _menuClass.GetSidebarMenuById(menuId);

            // A missing menu leaves the form as it was.
            if (dt.Rows.Count == 0)
            {
                return;
            }

            DataRow row = dt.Rows[0];

            hfEditingMenuId.Value = Convert.ToString(row["MenuId"]);
            txtMenuId.Text = Convert.ToString(row["MenuId"]);
            // The id box is locked while editing, so a save sends the loaded id.
            txtMenuId.Enabled = false;
            txtMenuTitle.Text = Convert.ToString(row["MenuTitle"]);
            txtMenuUrl.Text = Convert.ToString(row["MenuUrl"]);
            txtIconClass.Text = Convert.ToString(row["IconClass"]);
            txtCssClass.Text = Convert.ToString(row["CssClass"]);
            txtSortOrder.Text = Convert.ToString(row["SortOrder"]);
            // Null flags read as unchecked for IsActive and OpenInNewTab, but as checked for
            // RequiresPermission.
            chkIsActive.Checked = row["IsActive"] != DBNull.Value && Convert.ToBoolean(row["IsActive"]);
            chkOpenInNewTab.Checked = row["OpenInNewTab"] != DBNull.Value && Convert.ToBoolean(row["OpenInNewTab"]);
            chkRequiresPermission.Checked = row["RequiresPermission"] == DBNull.Value || Convert.ToBoolean(row["RequiresPermission"]);

            // A null ParentMenuId converts to an empty string, which matches the root placeholder.
            // An id no longer in the list also falls back to the root at index 0.
            string parentMenuId = Convert.ToString(row["ParentMenuId"]);

            if (ddlParentMenu.Items.FindByValue(parentMenuId) != null)
            {
                ddlParentMenu.SelectedValue = parentMenuId;
            }
            else
            {
                ddlParentMenu.SelectedIndex = 0;
            }

            if (ddlAssignMenu.Items.FindByValue(menuId) != null)
            {
                ddlAssignMenu.SelectedValue = menuId;
            }

            LoadRoleAssignments(menuId);
        }

        private void LoadRoleAssignments(string menuId)
        {
            List<string> assignedRoles = _menuClass.GetSidebarMenuRoles(menuId);

            foreach (ListItem item in cblRoles.Items)
            {
                // Matching ignores case, so an assigned "admin" ticks a listed "Admin". Roles that
                // are assigned but missing from the checklist are not shown.
                item.Selected = assignedRoles.Contains(item.Value, StringComparer.OrdinalIgnoreCase);
            }
        }

        protected void btnSaveMenu_Click(object sender, EventArgs e)
        {
            try
            {
                string menuId = txtMenuId.Text.Trim();
                string parentMenuId = ddlParentMenu.SelectedValue;
                string menuTitle = txtMenuTitle.Text.Trim();

                if (string.IsNullOrWhiteSpace(menuId) || string.IsNullOrWhiteSpace(menuTitle))
                {
                    ShowToast("error", "Menu Id and Menu Title are required.");
                    return;
                }

                // The self-parent check ignores case, so "Home" with parent "HOME" is rejected.
                if (string.Equals(menuId, parentMenuId, StringComparison.OrdinalIgnoreCase))
                {
                    ShowToast("error", "A menu item cannot be its own parent.");
                    return;
                }

                int sortOrder;
                // A blank or non-numeric sort order such as "abc" is saved as 0.
                if (!int.TryParse(txtSortOrder.Text, out sortOrder))
                {
                    sortOrder = 0;
                }

                // Only the menu id identifies the row; no new-or-existing flag is passed.
                _menuClass.SaveSidebarMenu(
                    menuId,
                    parentMenuId,
                    menuTitle,
                    txtMenuUrl.Text.Trim(),
                    txtIconClass.Text.Trim(),
                    txtCssClass.Text.Trim(),
                    sortOrder,
                    chkIsActive.Checked,
                    chkOpenInNewTab.Checked,
                    chkRequiresPermission.Checked);

                // After a save the form switches to edit mode for this id, so pressing save again
                // sends the same id.
                txtMenuId.Enabled = false;
                hfEditingMenuId.Value = menuId;

                // Rebinding first refreshes the grid and lists with the saved values, and
                // LoadMenuForEdit then selects from the fresh lists.
                BindPageData(menuId);
                LoadMenuForEdit(menuId);

                ShowToast("success", "Menu item saved successfully.");
            }
            catch (Exception ex)
            {
                _errorLog.InsertErrorlog(ex);
                ShowToast("error", "Something went wrong. Please try again.");
            }
        }

        protected void btnClearMenu_Click(object sender, EventArgs e)
        {
            // ClearMenuForm returns the form to its new-menu defaults. BindPageData with no id
            // then rebuilds every list with nothing selected and the checklist unticked.
            ClearMenuForm();
            BindPageData();
        }

        protected void ddlAssignMenu_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The checklist is rebuilt so that ticks from the previously chosen menu are cleared.
            // Choosing the placeholder leaves every role unticked.
            BindRoleChecklist();

            if (!string.IsNullOrWhiteSpace(ddlAssignMenu.SelectedValue))
            {
                LoadRoleAssignments(ddlAssignMenu.SelectedValue);
            }
        }

        protected void btnSaveRoleAccess_Click(object sender, EventArgs e)
        {
            try
            {
                string menuId = ddlAssignMenu.SelectedValue;

                if (string.IsNullOrWhiteSpace(menuId))
                {
                    ShowToast("error", "Please select a menu item first.");
                    return;
                }

                // An empty list is passed when no role is ticked.
                List<string> selectedRoles = cblRoles.Items.Cast<ListItem>()
                    .Where(item => item.Selected)
                    .Select(item => item.Value)
                    .ToList();

                _menuClass.SaveSidebarMenuRoleAccess(menuId, selectedRoles);

                // The parent list follows the menu in the edit form, not the one in the assign list.
                string parentMenuId = ddlParentMenu.SelectedValue;
                // Example: the edit form holds menu A with parent B while roles are assigned to B.
                // BindPageData("B") drops B from the parent list, so the list is rebuilt with A
                // left out instead, and B is reselected from the saved value. This rebinding does
                // not touch the text fields of the edit form.
                BindPageData(menuId);
                BindParentMenuDropdown(_menuClass.GetSidebarMenus(), hfEditingMenuId.Value);
                if (ddlParentMenu.Items.FindByValue(parentMenuId) != null)
                {
                    ddlParentMenu.SelectedValue = parentMenuId;
                }

                ShowToast("success", "Role access updated successfully.");
            }
            catch (Exception ex)
            {
                _errorLog.InsertErrorlog(ex);
                ShowToast("error", "Something went wrong. Please try again.");
            }
        }

        protected void rptMenus_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // The command name is compared without regard to case; any other command is ignored.
            if (!string.Equals(e.CommandName, "EditMenu", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The argument is the menu id itself, not a row index.
            string menuId = Convert.ToString(e.CommandArgument);
            BindPageData(menuId);
            LoadMenuForEdit(menuId);
        }

        private void ClearMenuForm()
        {
            hfEditingMenuId.Value = string.Empty;
            txtMenuId.Enabled = true;
            txtMenuId.Text = string.Empty;
            txtMenuTitle.Text = string.Empty;
            txtMenuUrl.Text = string.Empty;
            txtIconClass.Text = string.Empty;
            txtCssClass.Text = string.Empty;
            // New-menu defaults: sort order 0, active, same tab, permission required.
            txtSortOrder.Text = "0";
            ddlParentMenu.SelectedIndex = 0;
            chkIsActive.Checked = true;
            chkOpenInNewTab.Checked = false;
            chkRequiresPermission.Checked = true;
        }

        private void ShowToast(string type, string message)
        {
            // Apostrophes are escaped so the message stays inside one single-quoted script string;
            // for example, Can't becomes Can\'t. The type becomes the toastr function name, such
            // as "success" or "error".
            string safeMessage = (message ?? string.Empty).Replace("'", "\\'");
            string script = "toastr." + type + "('" + safeMessage + "');";
            // Each call uses a new GUID as its key, so two toasts in one response are both
            // registered. A repeated type-and-key pair would be registered only once.
            ScriptManager.RegisterStartupScript(this, GetType(), Guid.NewGuid().ToString("N"), script, true);
        }
    }
}
