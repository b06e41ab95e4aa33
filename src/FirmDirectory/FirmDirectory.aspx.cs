/*
 * Drives a single add-or-edit form for a firm user: a non-blank User_Id in the query string
 * switches the page into edit mode. On first load it turns away sessions without a role and fills
 * the job title, location, employment type and manager lists. It then either clears the form or
 * copies the stored user's values into it; the lists must be filled first because those values are
 * applied by finding items in them. Saving inserts a new user after a duplicate-email check, or
 * updates the record and its two flags, then stores the manager list and reports the outcome
 * through a toastr script. A second handler resets a user's security state and sends a login
 * email.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using ElreDor.Classes;

namespace ElreDor.FirmDirectory
{
    public partial class FirmDirectory : System.Web.UI.Page
    {
        /// <summary>
        /// These helper instances are created for each request, because WebForms builds a new page
        /// object for every request.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        UserClass _UserClass = new UserClass();
        Common _CommonClass = new Common();

        /// <summary>
        /// Edit mode is decided from the raw query string each time it is read, so any non-blank
        /// text counts, whether or not it parses as a number.
        /// </summary>
        private bool IsEditMode => !string.IsNullOrWhiteSpace(Request.QueryString["User_Id"]);

        protected void Page_Load(object sender, EventArgs e)
        {
            // A visitor without a logged-in user carrying a non-empty role is sent to the login
            // page; passing true ends the response, so nothing below runs for them.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            if (!IsPostBack)
            {
                // hfUserId always holds the logged-in user's id, not the id of the user being
                // edited, and it is set again on postbacks.
                hfUserId.Value = SessionState._User.UserId.ToString();
                // The lists are filled before ConfigureFormMode and GetFirmUsers because those
                // then clear or select items in them; in the other order there would be nothing to
                // match.
                FirstPos();

                ConfigureFormMode();
                if (IsEditMode)
                {
                    GetFirmUsers();
                }

                // The client-side initManagerSelect2 call is queued to run after the page renders,
                // and only on first load.
                ScriptManager.RegisterStartupScript(this, GetType(), "initSelect2", "initManagerSelect2();", true);
            }
            else
            {
                hfUserId.Value = SessionState._User.UserId.ToString();
            }
        }

        private void FirstPos()
        {
            // The managers are filled before LoadUserManagers marks the user's current ones as
            // selected.
            FillProjectLead();
            FillPosition();
            FillLocation();
            if (IsEditMode)
            {
                LoadUserManagers();
            }
            FillEmploymentType();
        }

        private void ConfigureFormMode()
        {
            // The box bound to User_Name can be typed into only when adding; in edit mode it shows
            // the stored value without allowing changes.
            txtPrefered.Enabled = !IsEditMode;

            if (!IsEditMode)
            {
                txtPrefered.Text = string.Empty;
                txtFullName.Text = string.Empty;
                txtEmail.Text = string.Empty;
                txtBusinessContact.Text = string.Empty;
                txtMobileContact.Text = string.Empty;
                txtWorkingHours.Text = string.Empty;
                txtFullTimeHireDate.Text = string.Empty;
                txtLastPromotionDate.Text = string.Empty;
                chkExceptionalReimbursement.Checked = false;
                chkEvaluator.Checked = false;
                ddlManager.ClearSelection();
            }
        }

        private void FillLocation()
        {
            // Each Fill method takes the first table of the returned DataSet, shows its Name
            // column and keeps Id as the item value.
            DataTable dtLocation = _CommonClass.GetLocation().Tables[0];
            _FillControls.FillDropDownList(ddlLocation, dtLocation, "Name", "Id", "Select", "0", "0");
        }

        private void FillProjectLead()
        {
            DataTable dtProjectLead = _CommonClass.GetManagerUsersDDL().Tables[0];
            _FillControls.FillListBoxMulti(ddlManager, dtProjectLead, "Name", "Id");
        }

        private void FillCountry()
        {
            DataTable dtCountry = _CommonClass.GetCountry().Tables[0];
        }


        private void FillPosition()
        {
            DataTable dtPosition = _CommonClass.GetPosition().Tables[0];
            _FillControls.FillDropDownList(ddlJobTitle, dtPosition, "Name", "Id", "Select", "0", "0");
        }

        private void FillEmploymentType()
        {
            DataTable dtEmploymentTypes = _CommonClass.GetEmploymentType().Tables[0];
            _FillControls.FillDropDownList(ddlEmploymentType, dtEmploymentTypes, "Name", "Id", "Select", "0", "0");
        }

        private void GetFirmUsers()
        {
            if (!IsEditMode)
            {
                return;
            }

            // Convert.ToInt32 throws a FormatException when the query-string text is not a whole
            // number.
            int userId = Convert.ToInt32(Request.QueryString["User_Id"]); // Get user ID from query string

            DataSet ds = _UserClass.GetFirmUsersById(userId); // Fetch user details by ID

            // Only the first row is used; when no row comes back, the form is left unfilled.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow row = ds.Tables[0].Rows[0];
                // Preferred_name goes into txtFullName and User_Name into txtPrefered;
                // btnSave_Click relies on this same pairing when it reads the boxes back.
                txtFullName.Text = row["Preferred_name"].ToString();
                txtPrefered.Text = row["User_Name"].ToString();
                txtEmail.Text = row["Email_Id"].ToString();
                txtBusinessContact.Text = row["BusinessContact"].ToString();
                txtMobileContact.Text = row["MobileContact"].ToString();
                txtWorkingHours.Text = row["MinHrs"].ToString();
                // Dates are shown as two-digit month, two-digit day and four-digit year; a null
                // column gives an empty box instead of a conversion error.
                txtFullTimeHireDate.Text = row["HiringDate"] != DBNull.Value ? Convert.ToDateTime(row["HiringDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty;
                txtLastPromotionDate.Text = row["lastPromotionDate"] != DBNull.Value ? Convert.ToDateTime(row["lastPromotionDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty;

                // Employment type is matched by item value, while location and job title below are
                // matched by display text, because the row holds text for those two. A stored
                // value with no matching item leaves the current selection unchanged.
                string empType = row["UserType"].ToString();
                if (!string.IsNullOrEmpty(empType))
                {
                    var item = ddlEmploymentType.Items.FindByValue(empType);
                    if (item != null)
                    {
                        ddlEmploymentType.ClearSelection();
                        item.Selected = true;
                    }
                }
                string empLocation = row["BusinessAddress"].ToString();
                if (!string.IsNullOrEmpty(empLocation))
                {
                    var item = ddlLocation.Items.FindByText(empLocation);
                    if (item != null)
                    {
                        ddlLocation.ClearSelection();
                        item.Selected = true;
                    }
                }

                string jobTitle = row["JobTitle"].ToString();
                if (!string.IsNullOrEmpty(jobTitle))
                {
                    var item = ddlJobTitle.Items.FindByText(jobTitle);
                    if (item != null)
                    {
                        ddlJobTitle.ClearSelection();
                        item.Selected = true;
                    }
                }

                // These flag columns may be absent from the result, and then the checkboxes keep
                // their state; a null value reads as unchecked.
                if (row.Table.Columns.Contains("Exception_Granted"))
                {
                    chkExceptionalReimbursement.Checked = row["Exception_Granted"] != DBNull.Value && Convert.ToBoolean(row["Exception_Granted"]);
                }

                if (row.Table.Columns.Contains("IsEvaluator"))
                {
                    chkEvaluator.Checked = row["IsEvaluator"] != DBNull.Value && Convert.ToBoolean(row["IsEvaluator"]);
                }
            }
        }


        private void LoadUserManagers()
        {
            if (!IsEditMode)
            {
                return;
            }

            int userId = Convert.ToInt32(Request.QueryString["User_Id"]);
            // Clearing first makes the stored managers the only selected items.
            ddlManager.ClearSelection();

            // Get managers associated with the user from the database using the GetManagersByUserId method
            DataTable dtUserManagers = _CommonClass.GetManagersByUserId(userId).Tables[0];

            // Loop through the retrieved managers and select them in the ListBox based on ManagerId
            var selectedManagerIds = new System.Collections.Generic.List<string>();
            // ManagerId values are compared as strings with each item value, so a stored 7 selects
            // the item whose value is "7". Several items can end up selected in the multi-select
            // list.
            foreach (DataRow row in dtUserManagers.Rows)
            {
                selectedManagerIds.Add(row["ManagerId"].ToString()); // Collect the ManagerId
            }

            // Loop through the ListBox items and select the ones that match the retrieved ManagerId
            foreach (System.Web.UI.WebControls.ListItem item in ddlManager.Items)
            {
                if (selectedManagerIds.Contains(item.Value)) // Match based on ManagerId
                {
                    item.Selected = true; // Mark this item as selected in the ListBox
                }
            }
        }
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Job title and location are saved as the display text of the selected items,
                // which is how GetFirmUsers finds them again.
                string JobTitle = ddlJobTitle.SelectedItem.Text;
                string BusinessContact = txtBusinessContact.Text;
                string MobileContact = txtMobileContact.Text;
                string BusinessAddress = ddlLocation.SelectedItem.Text;
                string MobileCountry = "";
                string BusinessCountry = "";
                string Preferedname = txtPrefered.Text.Trim();
                string FirstName = txtFullName.Text.Trim();
                string Email = txtEmail.Text;
                string hiringDate = txtFullTimeHireDate.Text;
                // Working hours may be entered as a decimal but are stored as a whole number.
                // Convert.ToInt32 rounds halves to the even neighbour, so "7.5" becomes 8 and
                // "8.5" becomes 8; non-numeric text throws and lands in the catch block.
                int? minHour = null;
                if (!string.IsNullOrEmpty(txtWorkingHours.Text))
                {
                    minHour = Convert.ToInt32(Convert.ToDecimal(txtWorkingHours.Text));
                }

                int? employmentType = null;
                // Any non-empty selected value is parsed as an integer; only an empty value leaves
                // employmentType null.
                if (!string.IsNullOrEmpty(ddlEmploymentType.SelectedValue))
                {
                    employmentType = Convert.ToInt32(ddlEmploymentType.SelectedValue);
                }
                string lastPromotionDate = txtLastPromotionDate.Text; // New field
                    UserClass _UserClass = new UserClass();

                // Get Selected ddlManager (assume multiple select in dropdown)
                var selectedManagerId = ddlManager.Items.Cast<System.Web.UI.WebControls.ListItem>().Where(i => i.Selected).Select(i => i.Value).ToList();
                // The selected manager values are joined with commas, so items 3, 7 and 12 give
                // "3,7,12"; with none selected the string is empty.
                string managerIds = string.Join(",", selectedManagerId);


                int Id;

                if (!IsEditMode)
                {
                    // This exception is caught below, logged, and shown to the user only as the
                    // generic error toast.
                    if (string.IsNullOrWhiteSpace(Preferedname))
                    {
                        throw new InvalidOperationException("Full name is required.");
                    }

                    // Check if the email already exists
                    if (_UserClass.IsEmailExists(Email))
                    {
                        // If email exists, show an error message
                        string script = "toastr.error('Email already exists. Please use a different email address.');";
                        // A duplicate email stops the save before anything is written; this check
                        // is made only when adding.
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "duplicateEmail", script, true);
                        return;  // Exit the method to prevent further processing
                    }

                    // InsertFirmUser returns the new user's Id, which SaveUserManagers needs
                    // below.
                    Id = _UserClass.InsertFirmUser(Preferedname, FirstName, Email, JobTitle, BusinessContact, MobileContact, BusinessAddress, MobileCountry, BusinessCountry, minHour, employmentType, hiringDate, lastPromotionDate, chkExceptionalReimbursement.Checked, chkEvaluator.Checked);
                }
                else
                {
                    // When editing, the id comes from the query string, and the two checkbox flags
                    // are saved by separate calls after the main update, whereas the insert takes
                    // them as arguments.
                    Id = Convert.ToInt32(Request.QueryString["User_Id"]);
                    // Update existing user
                    _UserClass.UpdateZALREVIA_FirmUsers(
                        Id,
                        JobTitle,
                        BusinessContact,
                        MobileContact,
                        BusinessAddress,
                        MobileCountry,
                        BusinessCountry,
                        null, // -- @FirstName - null, preserves the current value if not provided
                        null, // -- @LastName
                        Email, // -- @Email_id
                        null, // -- @Active
                        minHour, // -- @MinHrs
                        employmentType, // -- @hourType
                        FirstName, // -- @Middlename
                        hiringDate, // -- @HiringDate
                        lastPromotionDate // -- @lastPromotionDate
                    );
                    _UserClass.UpdateUserExceptionGranted(Id, chkExceptionalReimbursement.Checked);
                    _UserClass.UpdateUserEvaluator(Id, chkEvaluator.Checked);
                }

                // Save manager assignments via helper
                _UserClass.SaveUserManagers(Id, managerIds);

                // The success script hides the loader, shows the toast, and sends the browser to
                // the directory list after 2000 ms.
                string message = IsEditMode ? "User updated successfully." : "User created successfully.";
                string script2 = $@"
            hidePageLoader(); 
            toastr.success('{message}');
            setTimeout(function() {{
                window.location.href = '/FirmDirectory/FirmDirectoryDetail.aspx ';
            }}, 2000);";

                ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script2, true);
            }
            catch (Exception ex)
            {
                // Any failure while reading, validating or saving is logged and shown as one
                // generic message; this method does not undo steps that finished before the
                // failure.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnResetSecurityAccess_Click(object sender, EventArgs e)
        {
            try
            {
                int userId;
                // TryParse rejects missing or non-numeric ids, and zero or negative ids are
                // refused as well.
                if (!int.TryParse(Request.QueryString["User_Id"], out userId) || userId <= 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "ResetSecurityInvalidUser", "toastr.error('Invalid user id.');", true);
                    return;
                }

                DataSet dsUser = _UserClass.GetFirmUsersById(userId);
                if (dsUser == null || dsUser.Tables.Count == 0 || dsUser.Tables[0].Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "ResetSecurityUserMissing", "toastr.error('User not found.');", true);
                    return;
                }

                DataRow row = dsUser.Tables[0].Rows[0];
                // The address falls back to the User_Name value when Email_Id is blank; when both
                // are blank, nothing is reset.
                string toEmail = Convert.ToString(row["Email_Id"]);
                if (string.IsNullOrWhiteSpace(toEmail))
                {
                    toEmail = Convert.ToString(row["User_Name"]);
                }

                if (string.IsNullOrWhiteSpace(toEmail))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "ResetSecurityEmailMissing", "toastr.error('User email or username is missing.');", true);
                    return;
                }

                // The reset runs before the email is sent. The email goes out only when the first
                // row reports UserExists as true; a missing table, row or column, or a null value,
                // all count as not existing.
                DataTable dtReset = _UserClass.ResetUserSecurityStateForSecureLogin(userId);
                if (dtReset == null || dtReset.Rows.Count == 0 || !dtReset.Columns.Contains("UserExists") || dtReset.Rows[0]["UserExists"] == DBNull.Value || !Convert.ToBoolean(dtReset.Rows[0]["UserExists"]))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "ResetSecurityUserNotExists", "toastr.error('User does not exist.');", true);
                    return;
                }

                string username = Convert.ToString(row["User_Name"]);
                _UserClass.SendSecureLoginEmail(username, toEmail, rememberMe: false);

                ScriptManager.RegisterStartupScript(this, GetType(), "ResetSecuritySuccess", "toastr.success('User security access reset and login email sent successfully.');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "ResetSecurityError", script, true);
            }
        }

        }
}
