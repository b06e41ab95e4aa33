/*
 * Lists the tasks where the signed-in user is lead or co-lead and lets them reassign or revert
 * selected tasks in bulk. The selection lives in the browser: hfSelectedIds holds a
 * comma-separated id list, and other hidden fields hold the selected clients, entities, services
 * and tasks. The update button passes the ids, the chosen assignee and the deadline to
 * BulkAssigneeUpdate, then mails the new assignee. A client postback with event source
 * BulkRevertTask reaches HandleBulkRevertTask, which reads the mail data, reverts, and mails each
 * row's previous user. Both paths rebind the repeater and show a toast.
 */
using System;
using System.Data;
using ElreDor.Classes;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace ElreDor.Task
{
    public partial class TeamTasks : Page
    {
        private ProjectClass _ProjectClass = new ProjectClass();
        private FillControls _FillControls = new FillControls();
        private TaskClass _TaskClass = new TaskClass();
        private ErrorLog _ErrorLog = new ErrorLog();
        private Common _CommonClass = new Common();
        private readonly UserClass _userClass = new UserClass();
        private readonly SendMail _SendMail = new SendMail();
        private const string ContactsSessionKey = "Contacts";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a user or a role the request goes to login, and endResponse true ends it
            // here.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // The loader is shown on every request, and only a successful BindRepeater hides it.
            PageLoaderHelper.ShowPageLoader(this);

            if (!IsPostBack)
            {
                // The assignee list is filled only on the first load, so postbacks rely on the
                // list kept from that load.
                FirstPos();
                BindRepeater();
            }
            {
                // This block runs on every request, including the first load. The event target
                // comes from the form field named by the page's postEventSourceID, which a client
                // __doPostBack call sets.
                string eventSource = Request[postEventSourceID];

                if (eventSource == "BulkRevertTask")
                {
                    // Get HF value BEFORE reverting
                    string ids = Request.Form[hfSelectedIds.UniqueID] ?? Request["hfSelectedIds"];
                    // Because this is handled inside Page_Load, the revert and the rebind happen
                    // before any control event of the same postback.
                    HandleBulkRevertTask();
                }
            }
        }
        #region Bind      
        private void BindRepeater()
        {
            try
            {
                // The current user id is passed for both the lead and the co-lead arguments, and
                // only the first table of the result is bound.
                DataSet ds = _TaskClass.GetTaskByLeadCoLeadID(SessionState._User.UserId, SessionState._User.UserId);
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(),
                    "showErrorMessage", script, true);
            }

        }
        #endregion
        #region Function
        private void FirstPos()
        {
            FillddlAsignToUser();

        }
        #endregion


        private void FillddlAsignToUser()
        {
            // The first table from GetUsersDDL must have Name and Id columns. The trailing
            // arguments pass a Select caption and "0" values, and btnTaskUpdate_Click reads "0" as
            // no assignee.
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];

            _FillControls.FillDropDownList(
                ddlAsignFromUser,
                dt,
                "Name",   // DataTextField
                "Id",     // DataValueField
                "Select",
                "0",
                "0"
            );
        }

        private void HandleBulkRevertTask()
        {
            try
            {
                // The raw hidden-field text goes unchanged to both calls. An empty value skips the
                // revert and the mails, but the success toast and the rebind still run.
                string idParam = hfSelectedIds.Value;

                if (!string.IsNullOrEmpty(idParam))
                {
                    // Fetched before RevertTaskUser, so the rows reflect the tasks as they stood
                    // before the revert.
                    DataTable revertEmailData = _TaskClass.GetRevertTaskEmailData(idParam);

                    _ProjectClass.RevertTaskUser(idParam);

                    if (revertEmailData != null && revertEmailData.Rows.Count > 0)
                    {
                        // Scheme, "://", authority and a slash are joined and then the slash is
                        // trimmed, giving a base without a trailing slash, so the page path is
                        // joined with exactly one slash.
                        string appBaseUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                                            HttpContext.Current.Request.Url.Authority + "/";
                        appBaseUrl = appBaseUrl.TrimEnd('/');

                        string appRedirectUrl = appBaseUrl + "/Task/AssignedTasks.aspx";

                        foreach (DataRow row in revertEmailData.Rows)
                        {
                            // Rows without a FromUserID send no mail. Every other row sends one
                            // mail to all the addresses found for that user.
                            if (row["FromUserID"] != DBNull.Value)
                            {
                                int fromUserId = Convert.ToInt32(row["FromUserID"]);

                                List<string> fromUserEmails = _userClass.GetUserEmailsById(fromUserId.ToString());

                                // The null-conditional and ?? turn missing values into empty
                                // strings, and a DBNull also converts to an empty string.
                                string clientName = row["Client"]?.ToString() ?? string.Empty;
                                string entityName = row["Entity"]?.ToString() ?? string.Empty;
                                string taskName = row["Service"]?.ToString() ?? string.Empty;
                                string taskDescription = row["TaskDescription"]?.ToString() ?? string.Empty;
                                // Formatted as the full month name, a two-digit day and a
                                // four-digit year. A null deadline leaves the text empty.
                                string deadline = row["Deadline"] != DBNull.Value
                                    ? Convert.ToDateTime(row["Deadline"]).ToString("MMMM dd, yyyy")
                                    : string.Empty;

                                // A blank entity is sent as N/A. The Service column fills the
                                // task-name slot and TaskDescription fills the description slot.
                                _SendMail.AssignTask(
                                    "User",
                                    clientName,
                                    string.IsNullOrWhiteSpace(entityName) ? "N/A" : entityName,
                                    "Task Assign Notification",
                                    fromUserEmails,
                                    Server.MapPath("~/Template/"),
                                    "You’ve Been Assigned a New Task",
                                    appRedirectUrl,
                                    deadline,
                                    taskName,
                                    taskDescription
                                );
                            }
                        }
                    }
                }

                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "revertSuccess",
                    "toastr.success('Tasks reverted successfully.');",
                    true);

                BindRepeater();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(),
                    "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Writes only the row's hfSN value to the debug output and changes no page state. A row
        /// without hfSN is ignored.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;

            // The checkbox sits inside a repeater item, and its naming container gives access to
            // that row's hfSN.
            RepeaterItem item = (RepeaterItem)chk.NamingContainer;

            HiddenField hfSN = (HiddenField)item.FindControl("hfSN");
            if (hfSN == null)
            {
                return;
            }

            string sn = hfSN.Value;

            if (chk.Checked)
            {
                System.Diagnostics.Debug.WriteLine("Checked SN: " + sn);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Unchecked SN: " + sn);
            }
        }

        protected void btnTaskUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                List<long> taskIds = GetSelectedTaskIds();

                // With nothing selected, the click stops here with an error toast and no database
                // call.
                if (taskIds == null || taskIds.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        this.GetType(),
                        "taskNoChanges",
                        "toastr.error('Please select at least one Task field to update.');",
                        true
                    );
                    return;
                }

                // The Select entry with value "0" becomes null. Any other value must parse as
                // Int64, or the exception reaches the catch.
                long? assigneeId = ddlAsignFromUser.SelectedValue != "0"
                    ? (long?)Convert.ToInt64(ddlAsignFromUser.SelectedValue)
                    : null;

          
                // A blank field keeps the deadline null. Other text is parsed with the current
                // culture, and unreadable text throws into the catch.
                DateTime? deadline = string.IsNullOrWhiteSpace(txtassigneeDeadline.Text)
                    ? (DateTime?)null
                    : Convert.ToDateTime(txtassigneeDeadline.Text);

            

                // The selected item's text goes along as the assignee name, which is the Select
                // caption when no assignee is chosen.
                _ProjectClass.BulkAssigneeUpdate(
                    taskIds,
                    assigneeId,
                    ddlAsignFromUser.SelectedItem.Text,
                    deadline

           
                );

                // Only a chosen assignee gets a mail, so an update that changes only the deadline
                // sends none.
                if (assigneeId.HasValue)
                {
                    // These hidden-field values are set in the browser for the selected rows and
                    // are passed on as plain text.
                    string clientName = hfSelectedClients.Value;
                    string entityName = hfSelectedEntities.Value;
                    string serviceName = hfSelectedServices.Value;
                    string taskName = hfSelectedTasks.Value;
                    string formattedDeadline = deadline.HasValue ? deadline.Value.ToString("MMMM dd, yyyy") : string.Empty;

                    List<string> recipientEmails = _userClass.GetUserEmailsById(assigneeId.Value.ToString());

                    string appBaseUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                                        HttpContext.Current.Request.Url.Authority + "/";
                    appBaseUrl = appBaseUrl.TrimEnd('/');
                    string appRedirectUrl = appBaseUrl + "/Task/AssignedTasks.aspx";

                    // One mail covers all the selected tasks. serviceName sits where the revert
                    // path passes the Service column, and taskName sits where it passes the
                    // description.
                    _SendMail.AssignTask(
                        "User",
                        clientName,
                        string.IsNullOrWhiteSpace(entityName) ? "N/A" : entityName,
                        "Task Assign Notification",
                        recipientEmails,
                        Server.MapPath("~/Template/"),
                        "You’ve Been Assigned a New Task",
                        appRedirectUrl,
                        formattedDeadline,
                        serviceName,
                        taskName
                    );
                }

                // Rebinding and clearing the server-side selection keep a later postback from
                // reusing the ids just updated.
                BindRepeater();   // rebind grid
                chkAll.Checked = false;
                hfSelectedIds.Value = string.Empty;

                // The client script also hides the modal and clears the checkboxes and the hidden
                // id list in the browser.
                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "bulkUpdated",
                    "toastr.success('Assignee updated successfully.');" +
                    "$('#AssigneeUpdateModal').modal('hide');" +
                    "$('#chkAll').prop('checked', false);" +
                    "$('.chkItem input[type=checkbox]').prop('checked', false);" +
                    "$('#hfSelectedIds').val('');",
                    true
                );
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "bulkError",
                    "toastr.error('" + message + "');",
                    true
                );
            }
        }

        /// <summary>
        /// Example: "12, 7,,x,30" gives [12, 7, 30]. Blank or non-numeric entries are skipped, and
        /// duplicates are kept in their order.
        /// </summary>
        private List<long> GetSelectedTaskIds()
        {
            List<long> ids = new List<long>();

            string selectedIds = hfSelectedIds.Value;

            if (string.IsNullOrWhiteSpace(selectedIds))
                return ids;

            string[] idArray = selectedIds.Split(',');

            foreach (string idText in idArray)
            {
                long id;
                if (long.TryParse(idText.Trim(), out id))
                {
                    ids.Add(id);
                }
            }

            return ids;
        }
    }
}
