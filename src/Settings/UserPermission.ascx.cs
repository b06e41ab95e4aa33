/*
 * Lets the page's user change each firm user's role from a dropdown in a repeater row. On first
 * load the user list is bound, and as each row binds, its dropdown is refilled with the fixed role
 * list and set to the stored role. A change posts back to the dropdown handler, which reads the
 * user ID and email from hidden fields in the same row. It saves a real role or a removal and
 * mails the user, while the placeholder clears the role without sending mail.
 */
using ElreDor.Classes;
using ElreDor.Classes.Settings;
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Settings
{
    public partial class UserPermission : System.Web.UI.UserControl
    {
        #region "Instance Methods"

        private FillControls _FillControls = new FillControls();
        private ErrorLog _ErrorLog = new ErrorLog();
        private UserClass _UserClass = new UserClass();

        #endregion

        #region "Events"

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                // Binding only on first load lets the dropdowns keep their view state, so
                // SelectedIndexChanged can compare the old and new values on postback.
                this.BindRepeater();
            }
        }

        #endregion

        #region "Methods"

        private void BindRepeater()
        {
            try
            {
                // GetFirmUsers must return at least one table; otherwise Tables[0] throws into the
                // catch.
                DataSet ds = _UserClass.GetFirmUsers();
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);

                
                // The containing page is passed here because this is a user control, and the
                // loader is hidden only after the fill succeeds.
                PageLoaderHelper.HidePageLoader(this.Page);
            }
            catch (Exception)
            {
                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                // The fixed key registers only one such error script per request, even if several
                // failures occur.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Handles the SelectedIndexChanged event of the ddlUserRole control.
        /// This method is triggered when a user selects a new role from the dropdown.
        /// It updates the user's role and sends appropriate notification emails.
        /// </summary>
        /// <param name="sender">The source of the event (the dropdown).</param>
        /// <param name="e">The event arguments.</param>
        protected void ddlUserRole_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any failure below, including an empty or non-numeric hidden user ID that
            // Convert.ToInt32 cannot read, ends in the catch.
            try
            {
                // Get the reference to the dropdown that triggered the event
                DropDownList ddl = (DropDownList)sender;

                // Cast the container as a RepeaterItem to get row-level controls
                // This lets us extract other user-related data in the same row (e.g., email, user ID)
                RepeaterItem item = (RepeaterItem)ddl.NamingContainer;

                // Get the userId from a hidden field inside the Repeater item
                int userId = Convert.ToInt32(((HiddenField)item.FindControl("hfUserId")).Value);

                // Capture the selected role from the dropdown
                string selectedRole = ddl.SelectedValue;                // e.g., "Admin" or "User"
                string selectedText = ddl.SelectedItem.Text;            // e.g., "Admin"

                // Check if the user is being assigned a valid role
                if (selectedRole == "Admin" || selectedRole == "User" || selectedRole == "Hr" || selectedRole == "Accountant" || selectedRole == "Manager")
                {
                    // Update the user's role in the database
                    _UserClass.UpdateUserRole(userId, selectedRole);

                    // Notify the user by email that their role was updated
                    string email = ((HiddenField)item.FindControl("hfUserEmail")).Value;
                    // Server.MapPath turns the app-relative template folder into the physical path
                    // that the mail class receives.
                    string templatesFolderPath = Server.MapPath("~/Template/");
                    SendMail _SendMail = new SendMail();
                    // The role is saved before the mail is sent, so a mail failure still leaves
                    // the new role in place while the catch shows the error toast.
                    _SendMail.SendUserRoleUpdatedMail(email, templatesFolderPath);

                }
                else if (selectedRole == "Removed")
                {
                    // Update the user's role in the database
                    _UserClass.UpdateUserRole(userId, selectedRole);

                    // Notify the user by email that their role was removed
                    string email = ((HiddenField)item.FindControl("hfUserEmail")).Value;
                    string templatesFolderPath = Server.MapPath("~/Template/");
                    SendMail _SendMail = new SendMail();
                    // A removal stores the literal role "Removed" and sends the removal mail
                    // instead of the update mail.
                    _SendMail.SendUserRoleRemovedMail(email, templatesFolderPath);
                }

                else if (selectedRole == "0")
                {
                    // Update the user's role in the database
                    _UserClass.UpdateUserRole(userId, "");
                }
            }
            catch (Exception ex)
            {
                // Delegate exception handling to the _ErrorLog class
                _ErrorLog.InsertErrorlog(ex);

                // Show a user-friendly error message on the page using toastr.js
                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }



        /// <summary>
        /// Handles the ItemDataBound event of the Repeater.
        /// This method is triggered when each item is bound to the Repeater control.
        /// It fills each row's role dropdown and selects the user's current role.
        /// </summary>
        /// <param name="sender">The source of the event, typically the Repeater.</param>
        /// <param name="e">The event arguments containing the current RepeaterItem.</param>
        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows have no dropdown, so only Item and AlternatingItem
            // rows are handled.
            try
            {
                // Check if the item being bound is either a regular row (Item) or an alternating row (AlternatingItem)
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    // Get the reference to the dropdown list named "ddlUserRole" in the current row
                    DropDownList ddl = (DropDownList)e.Item.FindControl("ddlUserRole");

                    // Clear any existing items to avoid duplication or stale data
                    ddl.Items.Clear();

                    // Add default role options to the dropdown
                    ddl.Items.Add(new ListItem("-- No Role Assigned --", "0")); // Default placeholder
                    // Option values must match the strings the change handler tests. Admin,
                    // Manager, User, Hr and Accountant count as roles, Removed triggers the
                    // removal mail, and "0" clears the role.
                    ddl.Items.Add(new ListItem("Admin", "Admin"));
                    ddl.Items.Add(new ListItem("Manager", "Manager"));
                    ddl.Items.Add(new ListItem("User", "User"));
                    ddl.Items.Add(new ListItem("Hr", "Hr"));
                    ddl.Items.Add(new ListItem("Accountant", "Accountant"));
                    ddl.Items.Add(new ListItem("Removed", "Removed")); // For inactive or deleted users

                    // Get the user's current role from the bound data
                    string currentRole = DataBinder.Eval(e.Item.DataItem, "Role").ToString();

                    // If the user has a role assigned, set the dropdown to show that role
                    if (!string.IsNullOrEmpty(currentRole))
                    {
                        // A stored role that matches no option makes the SelectedValue setter
                        // throw ArgumentOutOfRangeException; the catch logs it and the placeholder
                        // stays selected. A DBNull role becomes an empty string through ToString,
                        // so the placeholder, as the first item, remains the default.
                        ddl.SelectedValue = currentRole;
                    }
                    
                }
            }

            // if  exception occurs while binding the row:
            catch (Exception ex)
            {
                // Log the exception using the _ErrorLog class
                _ErrorLog.InsertErrorlog(ex);

                
                // Display a friendly error message using toastr.js
                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                // Every row uses the same script key, so a run of failing rows registers a single
                // toast.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        #endregion
    }
}
