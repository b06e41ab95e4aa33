/*
 * Shows one task, chosen by the TaskID query value, and lets the user change its internal and
 * external status and notes, post and manage comments, and add, edit or delete sub tasks. On first
 * load the status dropdowns are filled before the task row is bound, because binding selects the
 * task's status IDs in them. Postback handlers read TaskID from the query string again each time.
 * Only ClientID is kept in ViewState, for the client modal. Status saves email the project lead
 * and co-lead, and new sub tasks email the assignee; mail errors are logged and swallowed so the
 * save still stands. Comment edit and delete go through static page methods that return JSON-style
 * objects and treat zero affected rows as the user not owning the comment.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Linq;
namespace ElreDor
{
    public partial class AddTaskNote : System.Web.UI.Page
    {
        #region Contruct
        /// <summary>
        /// Helpers are created with each page instance, that is once per request, and every handler
        /// in that request shares them.
        /// </summary>
        FillControls _FillControls = new FillControls();
        TaskClass _TaskClass = new TaskClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        SendMail _SendMail = new SendMail();
        UserClass _UserClass = new UserClass();
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            {
                try
                {
                    // Setup runs only on the first request. On postbacks the controls keep their
                    // values through view state, so rebinding here would reset the dropdowns and
                    // notes before the click handlers read them.
                    if (!this.Page.IsPostBack)
                    {
                        SetBackLink();
                        // BindSubTasks reads TaskID on its own; a missing value converts to 0
                        // instead of throwing.
                        BindSubTasks();
                        // The status lists must hold their items before GetTaskByTaskID sets
                        // SelectedValue on them.
                        FirstPos();
                        // Get TaskID from query string
                        string taskId = Request.QueryString["TaskID"];
                        // Without TaskID the task details and comments stay unbound; a non-numeric
                        // value makes Convert.ToInt32 throw, which ends in the catch below.
                        if (!string.IsNullOrEmpty(taskId))
                        {
                            GetTaskByTaskID(Convert.ToInt32(taskId)); // Bind task details
                            BindComments(Convert.ToInt32(taskId)); // Bind previous comments
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // The failure is logged and only a generic toastr message is sent to the
                    // browser as a startup script, so the page still renders.
                    _ErrorLog.InsertErrorlog(ex1);
                    string msg = "Something went wrong. Please try again.";
                    string script = "toastr.error('" + msg + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                }
            }
        }

        /// <summary>
        /// Points the back link at the referring page only when that page is one of the three task
        /// lists; an absent or other referrer keeps AssignedTasks.aspx. Example: a referrer path of
        /// /Task/TaskMonitor.aspx lowercases to /task/taskmonitor.aspx, matches, and is used with
        /// its original casing.
        /// </summary>
        private void SetBackLink()
        {
            // Default back link
            string defaultBackUrl = "AssignedTasks.aspx";

            string finalBackUrl = defaultBackUrl;

            // Read previous page from Referrer
            if (Request.UrlReferrer != null)
            {
                // AbsolutePath holds no query string, so the back link drops any query the
                // previous page had.
                string referrer = Request.UrlReferrer.AbsolutePath ?? "";
                // Comparing the lowercased copy makes the allow-list check case-insensitive.
                string refLower = referrer.ToLowerInvariant();

                // Allow ONLY these three pages
                if (
                    refLower.EndsWith("/task/teamtasks.aspx") ||
                    refLower.EndsWith("/task/taskmonitor.aspx") ||
                    refLower.EndsWith("/task/assignedtasks.aspx")
                )
                {
                    // The original path is kept, not the lowercased copy used for matching.
                    finalBackUrl = referrer; // Allowed referrer
                }
            }

            // Apply final back link
            if (lnkBack != null)
            {
                lnkBack.NavigateUrl = finalBackUrl;
            }
        }

        #region Task Details
        /// <summary>
        /// Fills the task panel from the first row of the first table; if there are no rows, the
        /// labels keep their markup values.
        /// </summary>
        private void GetTaskByTaskID(int TaskID)
        {
            DataSet ds = _TaskClass.GetTaskByTaskID(TaskID);
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow _dr = ds.Tables[0].Rows[0];
                lblTaskDes.Text = _dr["TaskDescription"].ToString();
                txtExternalNote.Value = _dr["ExternalStatusNote"].ToString();
                txtInternalNote.Value = _dr["InternalStatusNote"].ToString();
                lblClient.Text = _dr["Client"].ToString();
                lblEntity.Text = _dr["Entity"].ToString();
                lblAssignTo.Text = _dr["AssignUser"].ToString();
                // The direct cast needs a non-null deadline; a DBNull value throws
                // InvalidCastException and stops the rest of the binding.
                DateTime deadline = (DateTime)_dr["deadline"];
                // Month comes first, and in a custom format the '/' is replaced by the current
                // culture's date separator.
                lblDeadline.Text = deadline.ToString("MM/dd/yyyy"); // US format
                // Selecting by ID works only because FirstPos has already filled both lists with
                // Id values.
                ddlExternalstatus.SelectedValue = _dr["ExternalStatusID"].ToString();
                ddlInternalstatus.SelectedValue = _dr["InternalStatusID"].ToString();
                Label1.Text = _dr["Service"].ToString();
                lblPrjectName.Text = _dr["projectname"].ToString();
                lblProjectOwner.Text = _dr["ProjectOwner"].ToString();
                lblProjectLead.Text = _dr["ProjectLead"].ToString();
                lblLocation.Text = _dr["Location"].ToString();
                // These two deadlines use the value's default ToString, not the MM/dd/yyyy format
                // used above, and DBNull shows as empty.
                lblExternalDeadline.Text = _dr["ExternalDeadline"].ToString();
                lblInternalDeadline.Text = _dr["InternalDeadline"].ToString();

                // Get ClientID from the task data
                int clientId = Convert.ToInt32(_dr["clientid"].ToString());

                // Load client data using same approach
                Classes.ClientClass _clientclass = new Classes.ClientClass();
                System.Data.DataSet dsclient = _clientclass.GetClientOrEntityById(clientId);
                System.Data.DataSet dscontact = _clientclass.GetContactsById(clientId);

                // Store ClientID for modal use
                ViewState["ClientID"] = clientId;
            }
        }
        #endregion

        /// <summary>
        /// Postbacks do not rerun the task query, so the modal is rebuilt from the ClientID kept in
        /// ViewState; if none was stored, Convert.ToInt32(null) gives 0 and client 0 is looked up.
        /// </summary>
        protected void lnkClient_Click(object sender, EventArgs e)
        {
            // Get client ID from ViewState
            int clientId = Convert.ToInt32(ViewState["ClientID"]);

            // Bind client data to modal
            BindClientModal(clientId);

            // Show modal
            string script = @"
    document.addEventListener('DOMContentLoaded', function () {
        var modalEl = document.getElementById('clientModal');
        if (modalEl) {
            var myModal = new bootstrap.Modal(modalEl);
            myModal.show();
            
            // Call phone masking after modal shows
            setTimeout(applyPhoneMask, 200);
        }
    });
";
            // The script waits for DOMContentLoaded so the modal element and bootstrap exist when
            // it runs, and it delays applyPhoneMask by 200 ms so the contact rows are already
            // shown when they are masked.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ShowClientModal", script, true);
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ShowclientModal", script, true);
        }

        /// <summary>
        /// Fills the modal labels from the client or entity row and binds its contacts; if there is
        /// no client row, every modal control keeps its previous state.
        /// </summary>
        private void BindClientModal(int clientId)
        {
            Classes.ClientClass _clientclass = new Classes.ClientClass();

            // Get client data
            System.Data.DataSet dsclient = _clientclass.GetClientOrEntityById(clientId);
            System.Data.DataSet dscontact = _clientclass.GetContactsById(clientId);

            // Checks for a table and a row before indexing, so an empty result returns without
            // throwing.
            if (dsclient != null && dsclient.Tables.Count > 0 && dsclient.Tables[0].Rows.Count > 0)
            {
                // A DBNull BusinessName falls back to first and last name; string.Format shows
                // DBNull parts as empty, so a row with only a first name gives that name plus a
                // trailing space, and an empty-string BusinessName is shown as blank with no
                // fallback.
                DataRow _dr = dsclient.Tables[0].Rows[0];

                // Client details
                lblName.Text = _dr["BusinessName"] != DBNull.Value ?
                    _dr["BusinessName"].ToString() :
                    string.Format("{0} {1}", _dr["FirstName"], _dr["LastName"]);

                // A DataRow returns DBNull, never null, for missing values, so the
                // null-conditional has no effect and DBNull becomes an empty string.
                lblStatus.Text = _dr["Status"]?.ToString();
                lblType.Text = _dr["Type"]?.ToString();
                lblDifficultyType.Text = _dr["DifficultyType"]?.ToString();
                // Only DBNull shows as N/A; an empty string is shown as blank.
                lblTaxYearEnd.Text = _dr["TaxYearEnd"] != DBNull.Value ?
                    _dr["TaxYearEnd"].ToString() : "N/A";

                // Format address
                lblAddress.Text = GetFormattedAddress(_dr);

                // Bind contacts
                if (dscontact != null && dscontact.Tables.Count > 0 && dscontact.Tables[0].Rows.Count > 0)
                {
                    rptContacts.DataSource = dscontact.Tables[0];
                    rptContacts.DataBind();
                    lblNoContacts.Visible = false;
                }
                else
                {
                    // With no contacts the repeater is hidden and the placeholder label is shown
                    // instead.
                    rptContacts.Visible = false;
                    lblNoContacts.Visible = true;
                }
            }
        }

        /// <summary>
        /// Joins the non-empty address lines, then city, state and zip, all with ", ". Example:
        /// Address1 A, Address2 DBNull, city C, state S, zip Z gives "A, C, S, Z". If every field
        /// is empty the result is "No address provided".
        /// </summary>
        private string GetFormattedAddress(DataRow dr)
        {
            var addressParts = new System.Collections.Generic.List<string>();

            // DBNull and empty strings are skipped; whitespace-only values pass IsNullOrEmpty and
            // are kept.
            if (dr["MailingAddress1"] != DBNull.Value && !string.IsNullOrEmpty(dr["MailingAddress1"].ToString()))
                addressParts.Add(dr["MailingAddress1"].ToString());

            if (dr["MailingAddress2"] != DBNull.Value && !string.IsNullOrEmpty(dr["MailingAddress2"].ToString()))
                addressParts.Add(dr["MailingAddress2"].ToString());

            // Build combined city, state, zip string if any are present
            var cityStateZipParts = new System.Collections.Generic.List<string>();

            if (dr["MailingCity"] != DBNull.Value && !string.IsNullOrEmpty(dr["MailingCity"].ToString()))
                cityStateZipParts.Add(dr["MailingCity"].ToString());

            if (dr["MailingState"] != DBNull.Value && !string.IsNullOrEmpty(dr["MailingState"].ToString()))
                cityStateZipParts.Add(dr["MailingState"].ToString());

            if (dr["MailingZip"] != DBNull.Value && !string.IsNullOrEmpty(dr["MailingZip"].ToString()))
                cityStateZipParts.Add(dr["MailingZip"].ToString());

            // Add the combined city/state/zip string as a single item
            if (cityStateZipParts.Count > 0)
            {
                // The group uses the same separator as the outer list, so grouping changes nothing
                // in the output except that city, state and zip come last.
                addressParts.Add(string.Join(", ", cityStateZipParts));
            }

            return addressParts.Count > 0 ? string.Join(", ", addressParts) : "No address provided";
        }
        /// <summary>
        /// Fills the internal status list first, then the external one; both must be filled before
        /// a task row is bound.
        /// </summary>
        private void FirstPos()
        {
            GetTaskStatus();
            GetExternalStatus();
        }

        #region ExternalStatus && Task Assign
        /// <summary>
        /// Name is the display text and Id is the value, matching the ExternalStatusID that
        /// GetTaskByTaskID selects.
        /// </summary>
        private void GetExternalStatus()
        {
            // Reads Tables[0] directly, so the status query must return at least one table.
            DataTable dt = _CommonClass.GetExternalStatus().Tables[0];
            _FillControls.FillDropDownList(ddlExternalstatus, dt, "Name", "Id", "", "", "");
        }
        #endregion
        #region Comments

        /// <summary>
        /// Page_Load passes an int, which widens to long here.
        /// </summary>
        private void BindComments(long taskId)
        {
            DataTable comments = _TaskClass.GetTaskComments(taskId);
            rptComments.DataSource = comments;
            rptComments.DataBind();
        }
        /// <summary>
        /// Returns true only when a logged-in user's ID equals the comment creator's ID. It takes
        /// an object so a raw column value, including DBNull, can be passed in. Example: creator 42
        /// and session user 42 give true; a DBNull creator gives false.
        /// </summary>
        protected bool CanEditComment(object createdByUserIdObj)
        {
            // If session is null, no user is logged in
            if (SessionState._User == null || SessionState._User.UserId <= 0 || createdByUserIdObj == null || createdByUserIdObj == DBNull.Value)
                return false;

            // A non-numeric creator value throws here rather than returning false.
            long createdByUserId = Convert.ToInt64(createdByUserIdObj);
            long currentUserId = SessionState._User.UserId;

            return createdByUserId == currentUserId;
        }

        #endregion
        #region TaskUpdate
        /// <summary>
        /// Binds the internal status list, using Name as text and Id as value, which matches
        /// InternalStatusID.
        /// </summary>
        private void GetTaskStatus()
        {
            DataTable dt = _CommonClass.GetTaskStatus().Tables[0];
            _FillControls.FillDropDownList(ddlInternalstatus, dt, "Name", "Id", "", "", "");
        }

        /// <summary>
        /// Saves both statuses and notes from the current form values, then notifies the lead and
        /// co-lead. The notification catches its own errors, so only a failed update reaches this
        /// catch and shows the error toast.
        /// </summary>
        protected void btnSaveAction_Click(object sender, EventArgs e)
        {
            try
            {
                // TaskID is read from the query string again because postbacks keep no copy of it.
                long taskId = Convert.ToInt64(Request.QueryString["TaskID"]);
                // An empty SelectedValue makes Convert.ToInt64 throw FormatException, which ends
                // in the catch below.
                long externalStatusId = Convert.ToInt64(ddlExternalstatus.SelectedValue);
                long internalStatusId = Convert.ToInt64(ddlInternalstatus.SelectedValue);
                // The status texts are passed along with their IDs; if a list has no selected
                // item, SelectedItem is null and the NullReferenceException lands in the catch.
                string internalStatus = ddlInternalstatus.SelectedItem.Text;  // Get selected text
                string ExternalStatus = ddlExternalstatus.SelectedItem.Text;  // Get selected text
                string externalStatusNote = txtExternalNote.Value;
                string internalStatusNote = txtInternalNote.Value;

                // The update runs before the notification, so mail is sent only after a successful
                // save.
                _TaskClass.UpdateTaskAction(taskId, externalStatusId, internalStatusId, internalStatus, ExternalStatus, externalStatusNote, internalStatusNote);
                NotifyLeadCoLeadOnInternalStatus(taskId, internalStatus, internalStatusNote);
                // hidePageLoader clears the loader on success; the error path hides #Contentloader
                // directly.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", "hidePageLoader(); toastr.success('Task updated successfully!');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');$('#Contentloader').hide();";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        #endregion

        #region Helpers - Lead / Co-Lead Email Notification

        /// <summary>
        /// Reads the task row again after the update, builds a comma-separated list of distinct
        /// lead and co-lead IDs, resolves their emails, and sends a status mail that links back to
        /// this page. It runs on every save, whether or not the internal status changed. If any
        /// piece is missing it returns quietly; exceptions are logged and not rethrown.
        /// </summary>
        private void NotifyLeadCoLeadOnInternalStatus(long taskId, string internalStatus, string internalStatusNote)
        {
            try
            {
                // 1) Get Task details
                DataSet ds = _TaskClass.GetTaskByTaskID(Convert.ToInt32(taskId));
                // No task row means there is nobody to notify.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return;

                DataRow _dr = ds.Tables[0].Rows[0];

                // 2) Read UI labels (already selected on this page)
                // NOTE: Label controls like Label1/lblClient/etc are already loaded earlier
                string clientName = lblClient.Text;
                // Labels are not rebound on postback; their text comes from view state set during
                // the first load, so no second client lookup is needed.
                string entityName = lblEntity.Text;
                string serviceName = Label1.Text;

                string taskDescription = _dr["TaskDescription"].ToString();

                // 3) Get Lead / Co-Lead IDs safely (handles DBNull properly)
                long? leadId = _dr.Table.Columns.Contains("ProjectLeadID") && _dr["ProjectLeadID"] != DBNull.Value
                    ? (long?)Convert.ToInt64(_dr["ProjectLeadID"])
                    : null;

                // Columns.Contains lets the row lack these columns; a missing column or a DBNull
                // value gives null.
                long? colLeadId = _dr.Table.Columns.Contains("ProjectCoLeadID") && _dr["ProjectCoLeadID"] != DBNull.Value
                    ? (long?)Convert.ToInt64(_dr["ProjectCoLeadID"])
                    : null;

                // With neither a lead nor a co-lead there are no recipients, so the mail lookup is
                // skipped.
                if (leadId == null && colLeadId == null)
                    return;

                // 4) Build recipients list (Lead and/or Co-Lead)
                string recipients = string.Join(",", new[] { leadId, colLeadId }
                    .Where(x => x.HasValue)
                    .Select(x => x.Value.ToString())
                    .Distinct());

                // The ID string is "15,22" for lead 15 and co-lead 22, and just "15" when both are
                // 15, because Distinct drops the repeat.
                List<string> toEmails = _UserClass.GetUserEmailsById(recipients);
                // An unresolved or empty email list ends the notification without sending.
                if (toEmails == null || toEmails.Count == 0) return;


                // 5) Build task link
                string appUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                                HttpContext.Current.Request.Url.Authority + "/";
                // Authority keeps any non-default port, and TrimEnd removes the slash that was
                // just added, so the format below puts exactly one slash before Task.
                appUrl = appUrl.TrimEnd('/');

                string taskLink = string.Format(
                    "{0}/Task/AddTaskNote.aspx?TaskID={1}",
                    appUrl,
                    taskId
                );

                // 6) Send Mail
                _SendMail.TaskStatusUpdate(
                    "Lead/Co-Lead",
                    string.IsNullOrWhiteSpace(clientName) ? "N/A" : clientName,
                    string.IsNullOrWhiteSpace(entityName) ? "N/A" : entityName,
                    string.IsNullOrWhiteSpace(serviceName) ? "N/A" : serviceName,
                    string.IsNullOrWhiteSpace(taskDescription) ? "N/A" : taskDescription,
                    internalStatus,
                    string.IsNullOrWhiteSpace(internalStatusNote) ? "N/A" : internalStatusNote,
                    "Task Status Update",
                    toEmails,
                    Server.MapPath("~/Template/"),
                    "Task Status Updated",
                    taskLink
                );
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so btnSaveAction_Click still reports success.
                _ErrorLog.InsertErrorlog(ex);
                // swallow: don't break save if mail fails
            }
        }

        #endregion

        #region Comments

        /// <summary>
        /// Saves the trimmed comment as the session user, then clears the editor and rebinds the
        /// list; input that is only whitespace trims to empty and gets the error toast.
        /// </summary>
        protected void SubmitBtn_Click(object sender, EventArgs e)
        {
            try
            {
                string commentText = editor.Text.Trim();
                string timestamp = DateTime.Now.ToString("g");
                if (!string.IsNullOrEmpty(commentText))
                {
                    // A missing TaskID converts to 0, so the comment would be saved against task
                    // 0.
                    long TaskID = Convert.ToInt64(Request.QueryString["TaskID"]);
                    // With no session user this dereference throws, and the catch reports it as a
                    // generic error.
                    long createdByUserId = SessionState._User.UserId;
                    string createdByName = SessionState._User.UserName;
                    string taskComment = commentText;
                    // Save comment to database
                    _TaskClass.SaveTaskComment(TaskID, createdByUserId, createdByName, taskComment);
                    // Clear editor and refresh comments
                    editor.Text = "";
                    // Rebinding right after the save shows the new comment in the same response.
                    BindComments(TaskID);
                }
                else
                {
                    // Show error message if comment is empty
                    string msg = "Comment cannot be empty.";
                    string script = "toastr.error('" + msg + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Rebinds only the comments list, so newer comments appear without the task details being
        /// reloaded.
        /// </summary>
        protected void btnRefreshComments_Click(object sender, EventArgs e)
        {
            string taskId = Request.QueryString["TaskID"];
            if (!string.IsNullOrEmpty(taskId))
            {
                BindComments(Convert.ToInt32(taskId));
            }
        }
        #endregion

        #region SubTask Methods

        /// <summary>
        /// Shows the form without touching hiddenSubTaskId, so whether it adds or updates depends
        /// on the field's current value.
        /// </summary>
        protected void ShowAddSubTaskPanel_Click(object sender, EventArgs e)
        {
            pnlAddSubTask.Visible = true;
        }
        /// <summary>
        /// One handler serves both add and edit: an empty hiddenSubTaskId means an INSERT with a
        /// null ID, and otherwise it UPDATEs the ID that EditSubTask_Click stored. createdDate is
        /// always passed as an empty string.
        /// </summary>
        protected void AddSubTask_Click(object sender, EventArgs e)
        {
            try
            {
                long taskId = Convert.ToInt64(Request.QueryString["TaskID"]);
                string subTaskDescription = txtSubTaskDescription.Text;
                string createdDate = "";

                // Only inserts send the assignee notification; updates do not.
                if (string.IsNullOrEmpty(hiddenSubTaskId.Value))
                {
                    // Add new SubTask
                    _TaskClass.UpsertSubTask(null, taskId, subTaskDescription, createdDate, "INSERT");

                    // Notify assigned user on sub task creation
                    NotifySubTaskCreated(taskId, subTaskDescription);
                }
                else
                {
                    // Update existing SubTask
                    long subTaskId = Convert.ToInt64(hiddenSubTaskId.Value);
                    // A non-numeric hidden value makes Convert.ToInt64 throw before the update,
                    // and the catch reports it.
                    _TaskClass.UpsertSubTask(subTaskId, taskId, subTaskDescription, createdDate, "UPDATE");
                }

                // Clear form and refresh bindings
                txtSubTaskDescription.Text = "";
                // Clearing the hidden ID puts the form back in add mode; otherwise the next save
                // would update the same sub task again.
                hiddenSubTaskId.Value = "";
                pnlAddSubTask.Visible = false;
                // Rebinding after the save hides the sub task panel when the list comes back
                // empty.
                BindSubTasks();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Mails the task's assignee about a new sub task, unless the assignee is the user who
        /// created it. Any missing piece returns quietly, and exceptions are logged so the sub task
        /// save is not undone.
        /// </summary>
        private void NotifySubTaskCreated(long taskId, string subTaskDescription)
        {
            try
            {
                // 1) Get Task details
                DataSet ds = _TaskClass.GetTaskByTaskID(Convert.ToInt32(taskId));
                // No task row means there is no assignee to look up.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                    return;

                DataRow _dr = ds.Tables[0].Rows[0];

                // 2) Read UI labels (already loaded on this page)
                string clientName = lblClient.Text;
                // As with status mail, the names come from labels restored from view state.
                string entityName = lblEntity.Text;
                string serviceName = Label1.Text;

                string taskDescription = _dr["TaskDescription"].ToString();

                // 3) Get Assigned User safely
                long? assignUserId = GetNullableId(_dr, "AssignUserID", "AssignedToID", "AssignToID");
                // Three possible column names are tried in order; for example, AssignUserID
                // absent, AssignedToID DBNull and AssignToID 31 give 31, and if none has a
                // positive ID no mail is sent.
                if (assignUserId == null)
                    return;

                // Do not notify the person who created the sub task
                if (SessionState._User != null && assignUserId.Value == SessionState._User.UserId)
                    return;

                // 4) Recipients: Assigned User
                List<string> toEmails = _UserClass.GetUserEmailsById(assignUserId.Value.ToString());
                // No email for the assignee means nothing is sent.
                if (toEmails == null || toEmails.Count == 0)
                    return;
                // 5) Build task link
                string appUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                                HttpContext.Current.Request.Url.Authority + "/";
                // Removes the trailing slash again so the link has exactly one slash before Task.
                appUrl = appUrl.TrimEnd('/');

                string taskLink = string.Format(
                    "{0}/Task/AddTaskNote.aspx?TaskID={1}",
                    appUrl,
                    taskId
                );

                // 6) Who created the subtask
                string createdBy = string.IsNullOrWhiteSpace(SessionState._User?.UserName) ? "N/A" : SessionState._User.UserName;

                // 7) Send email
                _SendMail.SubTaskCreated(
                    "User",
                    createdBy,
                    string.IsNullOrWhiteSpace(clientName) ? "N/A" : clientName,
                    string.IsNullOrWhiteSpace(entityName) ? "N/A" : entityName,
                    string.IsNullOrWhiteSpace(serviceName) ? "N/A" : serviceName,
                    string.IsNullOrWhiteSpace(taskDescription) ? "N/A" : taskDescription,
                    string.IsNullOrWhiteSpace(subTaskDescription) ? "N/A" : subTaskDescription,
                    "Sub Task Created",
                    toEmails,
                    Server.MapPath("~/Template/"),
                    "Sub Task Created",
                    taskLink
                );
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the sub task stays saved and the form still resets.
                _ErrorLog.InsertErrorlog(ex);
                // Do not break subtask save if email fails
            }
        }
        /// <summary>
        /// Returns the first column, in the order given, that exists, is not DBNull, parses as a
        /// long and is positive. Example: A = "0" fails the val &gt; 0 check, so B = "12" gives 12;
        /// text such as "12.0" fails TryParse and is skipped.
        /// </summary>
        private long? GetNullableId(DataRow dr, params string[] columnNames)
        {
            foreach (var c in columnNames)
            {
                if (dr.Table.Columns.Contains(c) && dr[c] != DBNull.Value)
                {
                    long val;
                    if (long.TryParse(dr[c].ToString(), out val) && val > 0)
                        return val;
                }
            }
            // No usable column gives null, which callers treat as "no one to notify".
            return null;
        }

        /// <summary>
        /// Clears the description and hides the form without saving anything.
        /// </summary>
        protected void CancelSubTask_Click(object sender, EventArgs e)
        {
            txtSubTaskDescription.Text = "";
            pnlAddSubTask.Visible = false;
        }

        /// <summary>
        /// Binds the sub tasks for the current TaskID; a null or empty result hides the whole panel
        /// instead of binding an empty list.
        /// </summary>
        private void BindSubTasks()
        {
            // A missing TaskID converts to 0 rather than throwing.
            long taskId = Convert.ToInt64(Request.QueryString["TaskID"]);
            DataTable dtSubTasks = _TaskClass.GetSubTasksByTaskID(taskId);

            if (dtSubTasks != null && dtSubTasks.Rows.Count > 0)
            {
                rptSubTasks.DataSource = dtSubTasks;
                rptSubTasks.DataBind();
                panelSubTasksRepeater.Visible = true;
            }
            else
            {
                panelSubTasksRepeater.Visible = false;
            }
        }

        /// <summary>
        /// Puts the form into edit mode: it copies the ID from the clicked button's CommandArgument
        /// into the hidden field that AddSubTask_Click checks, and loads the description. There is
        /// no try/catch here, so a lookup failure is not turned into a toast.
        /// </summary>
        protected void EditSubTask_Click(object sender, EventArgs e)
        {
            long subTaskId = Convert.ToInt64((sender as Button).CommandArgument);
            // A null row (sub task not found) leaves the form unchanged.
            DataRow drSubTask = _TaskClass.GetSubTasksBySubTaskID(subTaskId);

            if (drSubTask != null)
            {
                hiddenSubTaskId.Value = drSubTask["SubTaskID"].ToString();
                txtSubTaskDescription.Text = drSubTask["SubTaskDescription"].ToString();
                pnlAddSubTask.Visible = true;
            }
        }

        /// <summary>
        /// Deletes the sub task named by the clicked button's CommandArgument, then rebinds so it
        /// disappears from the list.
        /// </summary>
        protected void DeleteSubTask_Click(object sender, EventArgs e)
        {
            try
            {
                long subTaskId = Convert.ToInt64((sender as Button).CommandArgument);
                _TaskClass.DeleteSubTask(subTaskId);
                BindSubTasks();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        #endregion
        #region Comment Edit Delete

        /// <summary>
        /// A static page method called from client script with session access. It returns an
        /// anonymous object with success and message that is serialized as JSON. Whether the user
        /// may edit is decided by the affected row count: any zero count, including a comment ID
        /// that no longer exists, is reported as not being the owner.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public static object EditComment(long commentId, string commentText)
        {
            // Check session
            if (SessionState._User == null || SessionState._User.UserId <= 0)
            {
                return new { success = false, message = "Session expired. Please log in again." };
            }

            // Non-positive IDs and blank or whitespace-only text are rejected before any database
            // call.
            if (commentId <= 0 || string.IsNullOrWhiteSpace(commentText))
            {
                return new { success = false, message = "Invalid comment data." };
            }

            // Converting the long user ID to int throws OverflowException above Int32.MaxValue,
            // and nothing here catches it.
            int loggedInUserId = Convert.ToInt32(SessionState._User.UserId);
            TaskClass taskClass = new TaskClass();
            // The text is trimmed before it is stored, matching how SubmitBtn_Click saves new
            // comments.
            int rowsAffected = taskClass.UpdateTaskComment(commentId, commentText.Trim(), loggedInUserId);

            if (rowsAffected > 0)
            {
                return new { success = true, message = "Comment updated successfully." };
            }
            else
            {
                return new { success = false, message = "You can only edit your own comment." };
            }
        }

        /// <summary>
        /// Works like EditComment: a session check, then an ID check, then a delete filtered by the
        /// user, where zero affected rows is reported as not being the owner.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public static object DeleteComment(long commentId)
        {
            // Check session
            if (SessionState._User == null || SessionState._User.UserId <= 0)
            {
                return new { success = false, message = "Session expired. Please log in again." };
            }

            // Non-positive IDs are rejected without a database call.
            if (commentId <= 0)
            {
                return new { success = false, message = "Invalid comment." };
            }

            // Throws OverflowException for user IDs above Int32.MaxValue.
            int loggedInUserId = Convert.ToInt32(SessionState._User.UserId);
            TaskClass taskClass = new TaskClass();
            // The user ID goes to the delete so TaskClass can limit it to the user's own comment;
            // the count it returns decides the reply.
            int rowsAffected = taskClass.DeleteTaskComment(commentId, loggedInUserId);

            if (rowsAffected > 0)
            {
                return new { success = true, message = "Comment deleted successfully." };
            }
            else
            {
                return new { success = false, message = "You can only delete your own comment." };
            }
        }

        #endregion
    }
}
