/*
 * Runs a logged-in user's own profile page. On the first load it checks that the User_Id query
 * value matches the session user, fills the lookup lists, and then loads the user's record,
 * managers and security questions into the controls. The lists must be filled first, because the
 * later steps pick items by value or text. Saving checks the id again, may validate and store up
 * to three security answers against question ids held in hidden fields, updates the profile row,
 * rebuilds the session user if the full name changed, and sends a toast with a redirect chosen by
 * role. A static page method lets client script check the current user's password through a stored
 * procedure.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.UserProfile
{
    public partial class UserProfile : System.Web.UI.Page
    {
        /// <summary>
        /// Helper objects are created fresh for each request. _UserClass serves the reads, while
        /// the save path creates its own UserClass instances for the writes.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        UserClass _UserClass = new UserClass();
        Common _CommonClass = new Common();

        /// <summary>
        /// All setup runs only on the first request. Postbacks rely on view state to keep the
        /// filled lists, the labels and the hidden-field values that btnSave reads.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // With no session user the page goes to login, and the return keeps the
                    // remaining setup from touching a null user.
                    if (SessionState._User == null)
                    {
                        Response.Redirect("~/Login.aspx");
                        return;
                    }

                    // This is a one-shot flag set by btnSave. The as bool? cast gives null for a
                    // missing or non-bool value, so only a stored true shows the toast. Removing
                    // the flag first means a refresh will not show the toast again.
                    if (Session["UserProfileSecurityQuestionSaved"] as bool? == true)
                    {
                        Session.Remove("UserProfileSecurityQuestionSaved");
                        ScriptManager.RegisterStartupScript(
                            this,
                            this.GetType(),
                            "UserProfileSecurityQuestionSavedToast",
                            "toastr.success('Security answers saved successfully.');",
                            true);
                    }

                    // Convert.ToInt64 turns a missing User_Id into 0, which fails this check, and
                    // a non-numeric value throws into the catch below. On a mismatch the page
                    // shows an error and leaves every control empty.
                    if (Convert.ToInt64(Request.QueryString["User_Id"]) != SessionState._User.UserId)
                    {
                        GenericHelper.ShowToastrMessage(this, "Something went wrong. Please try again.", "error");
                        return;
                    }

                    // This first value comes from the session, and LoadUserSecurityQuestions
                    // replaces it with what the database returns.
                    hfHasSecurityAnswer.Value = SessionState._User.HasSecurityAnswer ? "1" : "0";

                    // FirstPos must come before GetFirmUsers, because GetFirmUsers selects
                    // employment type, location and job title by looking up items already in those
                    // lists.
                    FirstPos();
                    GetFirmUsers();
                    LoadUserSecurityQuestions();
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "initSelect2", "initManagerSelect2();", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                GenericHelper.ShowToastrMessage(this, errorMessage, "error");
            }
        }
        /// <summary>
        /// FillProjectLead must run before LoadUserManagers, which turns manager ids into display
        /// names by finding them among ddlManager's items.
        /// </summary>
        private void FirstPos()
        {
            FillProjectLead();
            FillPosition();
            FillLocation();
            LoadUserManagers();
            FillEmploymentType();
        }

        private void FillEmploymentType()
        {
            DataSet ds = _CommonClass.GetEmploymentType();
            DataTable dt = ds.Tables[0];
            _FillControls.FillDropDownList(ddlEmploymentType, dt, "Name", "Id", "Select", "0", "0");
        }
        private void FillLocation()
        {
            DataSet ds = _CommonClass.GetLocation();
            DataTable dt = ds.Tables[0];
            _FillControls.FillDropDownList(ddlLocation, dt, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// ddlManager is a multi-select ListBox whose item values are manager ids. LoadUserManagers
        /// matches against these values, and hfManagerIds carries the chosen ids as a comma list.
        /// </summary>
        private void FillProjectLead()
        {
            DataSet ds = _CommonClass.GetManagerUsersDDL();
            DataTable dt = ds.Tables[0];
            _FillControls.FillListBoxMulti(ddlManager, dt, "Name", "Id", true);
        }
        private void FillPosition()
        {
            DataSet ds = _CommonClass.GetPosition();
            DataTable dt = ds.Tables[0];
            _FillControls.FillDropDownList(ddlJobTitle, dt, "Name", "Id", "Select", "0", "0");
        }
        /// <summary>
        /// The page builds two outputs from the same rows. All non-blank ManagerId values go to
        /// hfManagerIds, and only ids found in ddlManager add their text to the label. For example,
        /// rows "4", "" and "9", where only 4 is in the list with text X, give hfManagerIds "4,9"
        /// and the label "X".
        /// </summary>
        private void LoadUserManagers()
        {
            int userId = Convert.ToInt32(Request.QueryString["User_Id"]);
            DataSet ds = _CommonClass.GetManagersByUserId(userId);
            DataTable dt = ds.Tables[0];

            hfManagerIds.Value = string.Join(",", dt.AsEnumerable()
                .Select(row => Convert.ToString(row["ManagerId"]))
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToArray());

            List<string> managerNames = new List<string>();
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    string managerId = Convert.ToString(row["ManagerId"]);
                    if (!string.IsNullOrWhiteSpace(managerId))
                    {
                        ListItem selectedManager = ddlManager.Items.FindByValue(managerId);
                        if (selectedManager != null)
                            managerNames.Add(selectedManager.Text);
                    }
                }
            }

            // The names are HTML-encoded because Label.Text is written to the page as raw markup.
            // With no matching names the label reads "Not configured".
            lblManagerDisplay.Text = managerNames.Count > 0
                ? HttpUtility.HtmlEncode(string.Join(", ", managerNames))
                : "Not configured";
        }
        /// <summary>
        /// Only the first row of the first table is used. With no row, every control keeps its
        /// empty or default state, and no error is shown.
        /// </summary>
        private void GetFirmUsers()
        {
            int userId = Convert.ToInt32(Request.QueryString["User_Id"]);
            DataSet ds = _UserClass.GetFirmUsersById(userId);

            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow row = ds.Tables[0].Rows[0];

                txtFullName.Text = row["User_Name"].ToString();
                txtPreferredName.Text = row["Preferred_name"].ToString();
                // The preferred name is also stored in session, so other pages can read it without
                // another query.
                Session["PreferredName"] = txtPreferredName.Text;
                txtEmail.Text = row["Email_Id"].ToString();
                txtBusinessContact.Text = row["BusinessContact"].ToString();
                txtMobileContact.Text = row["MobileContact"].ToString();

                // Hire date, promotion date and working hours are shown read-only. Their Text is
                // set after view state tracking begins, so on postback btnSave gets back the
                // loaded values, not user input.
                txtFullTimeHireDate.Enabled = false;
                txtLastPromotionDate.Enabled = false;
                // Both dates are parsed from their string form and shown as MM/dd/yyyy. A DBNull
                // value gives an empty box.
                txtFullTimeHireDate.Text = row["HiringDate"] != DBNull.Value
                    ? Convert.ToDateTime(row["HiringDate"].ToString()).ToString("MM/dd/yyyy")
                    : string.Empty;

                txtLastPromotionDate.Text = row["lastPromotionDate"] != DBNull.Value
                    ? Convert.ToDateTime(row["lastPromotionDate"].ToString()).ToString("MM/dd/yyyy")
                    : string.Empty;

                txtWorkingHours.Text = row["MinHrs"].ToString();
                txtWorkingHours.Enabled = false;

                // Employment type is matched by item value, because the row holds an id. Location
                // and job title below are matched by display text, because the row holds their
                // names. If no item matches, the placeholder stays selected.
                string employmentType = row["UserType"].ToString();
                if (!string.IsNullOrEmpty(employmentType))
                {
                    ListItem selectedItem = ddlEmploymentType.Items.FindByValue(employmentType);
                    if (selectedItem != null)
                    {
                        // ClearSelection comes first because a DropDownList throws at render time
                        // when more than one item is marked Selected.
                        ddlEmploymentType.ClearSelection();
                        selectedItem.Selected = true;
                    }
                }

                string location = row["BusinessAddress"].ToString();
                if (!string.IsNullOrEmpty(location))
                {
                    ListItem selectedItem = ddlLocation.Items.FindByText(location);
                    if (selectedItem != null)
                    {
                        ddlLocation.ClearSelection();
                        selectedItem.Selected = true;
                    }
                }

                string position = row["JobTitle"].ToString();
                if (!string.IsNullOrEmpty(position))
                {
                    ListItem selectedItem = ddlJobTitle.Items.FindByText(position);
                    if (selectedItem != null)
                    {
                        ddlJobTitle.ClearSelection();
                        selectedItem.Selected = true;
                    }
                }
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The same ownership check as Page_Load is repeated here, because postbacks skip
                // the first-load block.
                int userId = Convert.ToInt32(Request.QueryString["User_Id"]);
                if (userId != SessionState._User.UserId)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
                    return;
                }
                string securityAnswer1 = txtSecurityAnswer1.Text.Trim();
                string securityAnswer2 = txtSecurityAnswer2.Text.Trim();
                string securityAnswer3 = txtSecurityAnswer3.Text.Trim();
                // If all three answer boxes are blank, the security block is skipped and only the
                // profile is updated. Within the block, a blank answer leaves the stored answer
                // for that question as it is.
                bool hasAnyAnswer = !string.IsNullOrWhiteSpace(securityAnswer1)
                    || !string.IsNullOrWhiteSpace(securityAnswer2)
                    || !string.IsNullOrWhiteSpace(securityAnswer3);

                // Save security question answers only when at least one answer is provided.
                if (hasAnyAnswer)
                {
                    // The question ids come from the hidden fields set by
                    // ApplySecurityQuestionSelection. All three must be present even when only one
                    // answer is typed.
                    string savedQuestionId1 = hfSecurityQuestion1.Value;
                    string savedQuestionId2 = hfSecurityQuestion2.Value;
                    string savedQuestionId3 = hfSecurityQuestion3.Value;

                    if (string.IsNullOrWhiteSpace(savedQuestionId1) || string.IsNullOrWhiteSpace(savedQuestionId2) || string.IsNullOrWhiteSpace(savedQuestionId3))
                    {
                        ScriptManager.RegisterStartupScript(
                            this,
                            this.GetType(),
                            "SecurityQuestionMissing",
                            "toastr.error('Saved security questions were not found for this user.');",
                            true);
                        return;
                    }

                    // The database must also still hold at least three question rows for the user
                    // before any answer is written.
                    DataTable existingSecurityQuestions = _UserClass.GetUserSecurityQuestionsByUserId(SessionState._User.UserId);
                    if (existingSecurityQuestions == null || existingSecurityQuestions.Rows.Count < 3)
                    {
                        ScriptManager.RegisterStartupScript(
                            this,
                            this.GetType(),
                            "SecurityQuestionMissing",
                            "toastr.error('Saved security questions were not found for this user.');",
                            true);
                        return;
                    }

                    // Length is measured after Trim, so " abc " becomes "abc" with length 3 and is
                    // rejected. Blank answers are exempt.
                    if ((!string.IsNullOrWhiteSpace(securityAnswer1) && securityAnswer1.Length < 4)
                        || (!string.IsNullOrWhiteSpace(securityAnswer2) && securityAnswer2.Length < 4)
                        || (!string.IsNullOrWhiteSpace(securityAnswer3) && securityAnswer3.Length < 4))
                    {
                        ScriptManager.RegisterStartupScript(
                            this,
                            this.GetType(),
                            "SecurityQuestionAnswerLength",
                            "toastr.error('Each security answer must be at least 4 characters long.');",
                            true);
                        return;
                    }

                    // The comparison ignores case, so "Blue" and "blue" count as the same answer.
                    // A blank answer is never compared with the others.
                    if ((!string.IsNullOrWhiteSpace(securityAnswer1) && !string.IsNullOrWhiteSpace(securityAnswer2) && string.Equals(securityAnswer1, securityAnswer2, StringComparison.OrdinalIgnoreCase))
                        || (!string.IsNullOrWhiteSpace(securityAnswer1) && !string.IsNullOrWhiteSpace(securityAnswer3) && string.Equals(securityAnswer1, securityAnswer3, StringComparison.OrdinalIgnoreCase))
                        || (!string.IsNullOrWhiteSpace(securityAnswer2) && !string.IsNullOrWhiteSpace(securityAnswer3) && string.Equals(securityAnswer2, securityAnswer3, StringComparison.OrdinalIgnoreCase)))
                    {
                        ScriptManager.RegisterStartupScript(
                            this,
                            this.GetType(),
                            "SecurityQuestionDuplicateAnswers",
                            "toastr.error('Security answers cannot be the same. Please use 3 different answers.');",
                            true);
                        return;
                    }

                    // Each non-blank answer is upserted against its slot's question id.
                    // Convert.ToInt32 throws for a non-numeric hidden value, and any answers
                    // already written before that point stay saved.
                    UserClass userClass = new UserClass();
                    if (!string.IsNullOrWhiteSpace(securityAnswer1))
                    {
                        userClass.UpsertUserSecurityQuestionAnswer(
                            SessionState._User.UserId,
                            Convert.ToInt32(savedQuestionId1),
                            securityAnswer1);
                    }

                    if (!string.IsNullOrWhiteSpace(securityAnswer2))
                    {
                        userClass.UpsertUserSecurityQuestionAnswer(
                            SessionState._User.UserId,
                            Convert.ToInt32(savedQuestionId2),
                            securityAnswer2);
                    }

                    if (!string.IsNullOrWhiteSpace(securityAnswer3))
                    {
                        userClass.UpsertUserSecurityQuestionAnswer(
                            SessionState._User.UserId,
                            Convert.ToInt32(savedQuestionId3),
                            securityAnswer3);
                    }

                    // After saving, the answer boxes are cleared so the answers are not rendered
                    // back. Both the session user and the hidden field are marked as having
                    // answers, and the one-shot toast flag is set for the next first load.
                    txtSecurityAnswer1.Text = string.Empty;
                    txtSecurityAnswer2.Text = string.Empty;
                    txtSecurityAnswer3.Text = string.Empty;
                    SessionState._User.HasSecurityAnswer = true;
                    hfHasSecurityAnswer.Value = "1";
                    Session["UserProfileSecurityQuestionSaved"] = true;
                }

                // Job title and location are sent as display text, not ids, which matches how
                // GetFirmUsers selects them by text. SelectedItem is the placeholder when nothing
                // else is chosen.
                string position = ddlJobTitle.SelectedItem.Text;
                string businessContact = txtBusinessContact.Text;
                string mobileContact = txtMobileContact.Text;
                string location = ddlLocation.SelectedItem.Text;
                string hiringDate = "";
                string lastPromotionDate = "";
                string user_Name = txtFullName.Text;

                // Empty working hours are sent as null. Text that cannot be parsed as an integer
                // throws into the catch.
                int? minHrs = null;
                if (!string.IsNullOrEmpty(txtWorkingHours.Text))
                    minHrs = Convert.ToInt32(txtWorkingHours.Text);

                int? employmentTypeId = null;
                // Only an empty SelectedValue becomes null. Any other value, including the
                // placeholder's, is converted as is.
                if (!string.IsNullOrEmpty(ddlEmploymentType.SelectedValue))
                {
                    employmentTypeId = Convert.ToInt32(ddlEmploymentType.SelectedValue);
                }

                string preferredName = txtPreferredName.Text;
                string emailId = txtEmail.Text;
                string joiningDate = txtFullTimeHireDate.Text;
                string lastPromoDate = txtLastPromotionDate.Text;

                UserClass userClass2 = new UserClass();
                // This is a positional call. Slots passed null are not supplied by this page, and
                // the two dates are sent as the MM/dd/yyyy text shown in the read-only boxes.
                userClass2.UpdateZALREVIA_FirmUsers(
                    userId, position, businessContact, mobileContact, location, null, null,
                    null, user_Name, emailId, null, minHrs, employmentTypeId, preferredName, joiningDate, lastPromoDate
                );

                // If the full name changed, the session user is rebuilt from the LogSecureUser
                // lookup by the new name, but only when RetParam is true. Otherwise the session
                // keeps the old object.
                if (SessionState._User.UserName.ToString() != txtFullName.Text)
                {
                    DataTable dtLogin = _UserClass.LogSecureUser(user_Name);
                    if (dtLogin.Rows.Count > 0 && Convert.ToBoolean(dtLogin.Rows[0]["RetParam"]) == true)
                    {
                        SessionState._User = new User
                        {
                            UserId = Convert.ToInt64(dtLogin.Rows[0]["UserId"]),
                            UserName = Convert.ToString(dtLogin.Rows[0]["UserName"]),
                            Email = Convert.ToString(dtLogin.Rows[0]["Email"]),
                            role = Convert.ToString(dtLogin.Rows[0]["role"]),
                            Position = Convert.ToString(dtLogin.Rows[0]["JobTitle"]),
                            ManagerId = Convert.ToString(dtLogin.Rows[0]["ManagerId"]),
                            Manager = Convert.ToString(dtLogin.Rows[0]["Manager"]),
                            Preferred_name = Convert.ToString(dtLogin.Rows[0]["Preferred_name"]),
                            HiringDate = dtLogin.Rows[0]["HiringDate"] != DBNull.Value
                                ? Convert.ToDateTime(dtLogin.Rows[0]["HiringDate"].ToString()).ToString("MM/dd/yyyy")
                                : string.Empty,
                            lastPromotionDate = dtLogin.Rows[0]["lastPromotionDate"] != DBNull.Value
                                ? Convert.ToDateTime(dtLogin.Rows[0]["lastPromotionDate"].ToString()).ToString("MM/dd/yyyy")
                                : string.Empty,
                            Location = Convert.ToString(dtLogin.Rows[0]["Location"])
                        };
                    }
                }

                // successMessage is always one of these two literals, and neither contains a
                // quote, so it fits inside the single-quoted JavaScript string built below.
                string successMessage = hasAnyAnswer ? "User profile and security answers saved successfully." : "User updated successfully.";
                string redirectUrl = "";

                // Determine redirect URL based on user role
                if (SessionState._User.role == "Admin")
                {
                    redirectUrl = ResolveUrl("~/Dashboard/Dashboard.aspx");
                }
                else
                {
                    redirectUrl = ResolveUrl("~/Dashboard/UserDashboard.aspx");
                }

                // The script hides the loader, shows the toast, and waits 2000 ms before
                // navigating, so the toast stays visible before the page changes.
                string successScript = $@"
    $('#loader').hide(); 
    toastr.success('{successMessage}');
    setTimeout(function() {{
        window.location.href = '{redirectUrl}';
    }}, 2000); // Redirect after 2 seconds
";

                ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", successScript, true);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", successScript, true);
            }
            catch (Exception ex)
            {
                // Failures anywhere in the save end here with a generic toast. Writes that
                // finished before the failure, such as upserted answers, are not undone.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorScript, true);
            }
        }

        /// <summary>
        /// Cancel saves nothing and sends the user to the same role-based dashboard as a successful
        /// save.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            string redirectUrl = SessionState._User.role == "Admin"
                ? ResolveUrl("~/Dashboard/Dashboard.aspx")
                : ResolveUrl("~/Dashboard/UserDashboard.aspx");
            Response.Redirect(redirectUrl);
        }

        /// <summary>
        /// With no rows the page marks the user as having no answers and shows "Not configured" in
        /// all three slots. Otherwise rows 0 to 2 fill slots 1 to 3 in row order.
        /// </summary>
        private void LoadUserSecurityQuestions()
        {
            if (SessionState._User == null)
                return;

            DataTable data = _UserClass.GetUserSecurityQuestionsByUserId(SessionState._User.UserId);
            if (data == null || data.Rows.Count == 0)
            {
                hfHasSecurityAnswer.Value = "0";
                lblSecurityQuestion1.Text = "Not configured";
                lblSecurityQuestion2.Text = "Not configured";
                lblSecurityQuestion3.Text = "Not configured";
                return;
            }

            hfHasSecurityAnswer.Value = "1";
            // If fewer than three rows come back, the later slots are skipped, which leaves their
            // hidden fields empty. btnSave then refuses any answer until all three ids exist.
            ApplySecurityQuestionSelection(lblSecurityQuestion1, data, 0, hfSecurityQuestion1);
            ApplySecurityQuestionSelection(lblSecurityQuestion2, data, 1, hfSecurityQuestion2);
            ApplySecurityQuestionSelection(lblSecurityQuestion3, data, 2, hfSecurityQuestion3);
        }

        /// <summary>
        /// The method does nothing when the label or table is missing or rowIndex is past the last
        /// row. Otherwise it stores the question id for btnSave and shows the HTML-encoded question
        /// text, or "Not configured" if the text is blank.
        /// </summary>
        private void ApplySecurityQuestionSelection(Label lbl, DataTable data, int rowIndex, HiddenField hiddenField)
        {
            if (lbl == null || data == null || data.Rows.Count <= rowIndex)
                return;

            DataRow row = data.Rows[rowIndex];
            string questionId = Convert.ToString(row["SecurityQuestionId"]);
            string questionText = Convert.ToString(row["Question"]);

            hiddenField.Value = questionId;
            lbl.Text = string.IsNullOrWhiteSpace(questionText) ? "Not configured" : HttpUtility.HtmlEncode(questionText);
        }

        /// <summary>
        /// This static page method is callable from client script and reads the user directly from
        /// Session["_User"]. It returns the IsValid column of the first result row. A missing
        /// session user, no row, or any exception all return false, so a caller cannot tell a wrong
        /// password apart from a failure.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static bool VerifyUserPassword(string password)
        {
            try
            {
                ElreDor.Classes.User currentUser = System.Web.HttpContext.Current.Session["_User"] as ElreDor.Classes.User;
                if (currentUser == null)
                    return false;

                // The using blocks close the connection, command and reader on every exit path,
                // including the early return from inside the reader loop.
                using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
                using (SqlCommand cmd = new SqlCommand("VerifyUserPassword", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", currentUser.UserId);
                    cmd.Parameters.AddWithValue("@Role", currentUser.role);
                    cmd.Parameters.AddWithValue("@Password", password);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                            return Convert.ToBoolean(reader["IsValid"]);
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
