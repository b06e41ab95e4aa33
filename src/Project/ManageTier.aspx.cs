/*
 * Drives a page that lists the task assignments for one project and service. From it the user can
 * add one-off or recurring assignments, edit a row's assignee and deadline in place, and delete
 * assignments or their recurrence. Each postback handler changes data through _TierClass, calls
 * BindRepeater to reload the grid from the projectid, service and ServiceId query values, and then
 * queues client script (toasts, loader, modal and table calls) through ScriptManager.
 * ShowInsertRow is kept in view state and decides whether BindRepeater stores the project details
 * for the add flow or writes them into the header labels. The insert handlers read the chosen
 * task, user and deadline from hidden fields and e-mail the assignee after saving.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ElreDor.Project
{
    public partial class ManageTier : System.Web.UI.Page
    {
        /// <summary>
        /// A new page object is built for each request, so these helpers are created afresh every
        /// time and carry no state between postbacks.
        /// </summary>
        FillControls _FillControls = new FillControls();
        TierClass _TierClass = new TierClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        readonly UserClass _userClass = new UserClass();
        SendMail _SendMail = new SendMail();

        /// <summary>
        /// Kept in view state so it survives postbacks, and the getter returns false when the key
        /// was never set. btnAddNewRow_Click sets it to true, and both insert handlers set it back
        /// to false before rebinding.
        /// </summary>
        protected bool ShowInsertRow
        {
            get { return ViewState["ShowInsertRow"] != null && (bool)ViewState["ShowInsertRow"]; }
            set { ViewState["ShowInsertRow"] = value; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first GET binds the grid. On postbacks the repeater rebuilds its items from
            // view state, and each event handler rebinds after it changes data.
            if (!IsPostBack)
            {
                // Removes every localStorage entry whose key contains the DataTables save key for
                // this table on this page. Sort, paging or search state saved on an earlier visit
                // therefore does not carry into a fresh load.
                string script = @"
            Object.keys(localStorage).forEach(function(key) {
                if (key.includes('DataTables_myRepeaterTable_/Project/ManageTier.aspx')) {
                    localStorage.removeItem(key);
                }
            });
        ";
                ScriptManager.RegisterStartupScript(this, GetType(), "clearDataTableState", script, true);

                BindRepeater();
            }
        }

        /// <summary>
        /// Reloads the assignment rows and the project header from the query string. A missing
        /// projectid becomes 0, because Convert.ToInt32 on a null string returns 0. A missing
        /// service or ServiceId throws on ToString and ends in the catch block, which logs the
        /// error and shows a toast instead of rethrowing.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                // Assignments are looked up by projectid and the service text, while the project
                // header is looked up by projectid and the numeric ServiceId.
                DataTable dt = _TierClass.GetTaskAssignmentsByProjectAndTaskId(Convert.ToInt32(Request.QueryString["projectid"]), Request.QueryString["service"].ToString());
                DataTable project = _TierClass.GetProjectDetails(Convert.ToInt32(Request.QueryString["projectid"]), Convert.ToInt32(Request.QueryString["ServiceId"].ToString()));

                // In add mode the project fields go into view state, where
                // btnRecurringSubmit_Click later reads TaskCategory back; otherwise they go into
                // the labels. An empty project table also takes the else branch, where Rows[0]
                // throws and the catch block reports the error.
                if (ShowInsertRow && project.Rows.Count > 0)
                {
                    ViewState["ProjectName"] = project.Rows[0]["ProjectName"].ToString();
                    ViewState["Client"] = project.Rows[0]["Client"].ToString();
                    // A DBNull column is not null, so ?. does not stop it. Its ToString is empty,
                    // however, and IsNullOrWhiteSpace turns that into N/A.
                    ViewState["Entity"] = string.IsNullOrWhiteSpace(project.Rows[0]["Entity"]?.ToString()) ? "N/A" : project.Rows[0]["Entity"].ToString();
                    ViewState["TaskCategory"] = Request.QueryString["service"].ToString();
                    hfStatus.Value = project.Rows[0]["ServiceStatus"]?.ToString() ?? "";
                }
                else
                {
                    lblProjectName.Text = project.Rows[0]["ProjectName"].ToString();
                    lblClient.Text = project.Rows[0]["Client"].ToString();
                    lblEntity.Text = string.IsNullOrWhiteSpace(project.Rows[0]["Entity"]?.ToString()) ? "N/A" : project.Rows[0]["Entity"].ToString();
                    // A blank or DBNull deadline shows N/A. Any other value is shown as a
                    // two-digit month and day with a four-digit year, the same format the edit and
                    // insert handlers parse back with ParseExact.
                    lblDeadline.Text = string.IsNullOrWhiteSpace(project.Rows[0]["DeadlineDate"]?.ToString()) ? "N/A" : Convert.ToDateTime(project.Rows[0]["DeadlineDate"]).ToString("MM/dd/yyyy");
                    // The service name comes straight from the query string, so it is HTML-encoded
                    // before it is shown.
                    lblService.Text = Server.HtmlEncode(Request.QueryString["service"]);
                    hfStatus.Value = project.Rows[0]["ServiceStatus"]?.ToString() ?? "";
                }

                _FillControls.FillRepeater(Repeater1, dt);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                // The fixed message has no quotes, so it can sit inside the single-quoted
                // JavaScript string. Every handler uses the key showErrorMessage, and
                // ScriptManager ignores a second script registered under the same type and key, so
                // one response shows at most one such toast.
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Turns on add mode and rebinds. It then fills the last child control of Repeater1, which
        /// is the footer item when the repeater has a footer template, with a user list, a task
        /// list and a date picker.
        /// </summary>
        protected void btnAddNewRow_Click(object sender, EventArgs e)
        {
            try
            {
                ShowInsertRow = true;
                BindRepeater();

                if (ShowInsertRow)
                {
                    if (Repeater1.Controls.Count > 0)
                    {
                        RepeaterItem item = Repeater1.Controls[Repeater1.Controls.Count - 1] as RepeaterItem;

                        if (item != null)
                        {
                            // The footer's controls are looked up by ID, and each list is filled
                            // only when it exists in that item.
                            DropDownList ddlUser = (DropDownList)item.FindControl("ddlNewUser");
                            if (ddlUser != null)
                            {
                                // Users come from GetUsersDDLTier for the current project, and
                                // only the first table of the returned set is used. A set with no
                                // tables throws on Tables[0] and lands in the catch block.
                                DataSet ds = _CommonClass.GetUsersDDLTier(Convert.ToInt32(Request.QueryString["projectid"].ToString()));
                                DataTable dtUsers = ds.Tables[0];

                                ddlUser.DataSource = dtUsers;
                                ddlUser.DataTextField = "Name";
                                ddlUser.DataValueField = "Id";
                                ddlUser.DataBind();

                                // DataBind has already created one ListItem per row, so each
                                // admin-team user (IsAdminTeam equal to 1 as text) is found by Id
                                // and styled. ListItem attributes are not kept in view state, so
                                // this styling exists only in the response that bound the list.
                                foreach (DataRow row in dtUsers.Rows)
                                {
                                    string userId = row["Id"].ToString();
                                    bool isAdminTeam = row["IsAdminTeam"].ToString() == "1";
                                    var item2 = ddlUser.Items.FindByValue(userId);
                                    if (item2 != null && isAdminTeam)
                                    {
                                        item2.Attributes.Add("style", "color: #2DB98C; font-weight: bold;");
                                    }
                                }
                                // The placeholder is inserted after DataBind because binding
                                // replaces the whole item list. It is given the value 0 and is
                                // selected by default.
                                ddlUser.Items.Insert(0, new ListItem("-- Select User --", "0") { Selected = true });
                            }

                            DropDownList ddlTask = (DropDownList)item.FindControl("ddlNewTask");
                            if (ddlTask != null)
                            {
                                DataSet ds = _CommonClass.GetTaskByCategory(Request.QueryString["service"].ToString());
                                // When no task rows come back, the list is cleared, leaving only
                                // the placeholder added below.
                                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                                {
                                    ddlTask.DataSource = ds.Tables[0];
                                    ddlTask.DataTextField = "Name";
                                    ddlTask.DataValueField = "Id";
                                    ddlTask.DataBind();
                                }
                                else
                                { ddlTask.Items.Clear(); }

                                ListItem defaultItem = new ListItem("-- Select Task --", "0");
                                defaultItem.Selected = true;
                                // The disabled attribute is rendered on the option. The browser
                                // shows the placeholder first but will not let it be picked again
                                // once another task is chosen.
                                defaultItem.Attributes["disabled"] = "true";

                                ddlTask.Items.Insert(0, defaultItem);
                            }

                            // The footer must contain txtNewDeadline, because its ClientID is used
                            // without a null check. The script is registered with that ClientID as
                            // its key, so each date box gets its own registration.
                            TextBox txtNewDeadline = (TextBox)item.FindControl("txtNewDeadline");
                            var fn = @"
                    $(document).ready(function() {
                        $('#" + txtNewDeadline.ClientID + @"').datepicker({
                           dateFormat: 'mm/dd/yy',startDate: new Date() 
                        });
                    });";
                            ScriptManager.RegisterStartupScript(this, this.GetType(), txtNewDeadline.ClientID, fn, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $" toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Runs once per data row while Repeater1 binds, so GetUsersDDLTier is called once for
        /// every assignment shown. Header and footer items are skipped because they carry no row
        /// data.
        /// </summary>
        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DropDownList ddlUser = (DropDownList)e.Item.FindControl("ddlUser");

                    if (ddlUser != null)
                    {
                        DataSet ds = _CommonClass.GetUsersDDLTier(Convert.ToInt32(Request.QueryString["projectid"].ToString()));
                        DataTable dtUsers = ds.Tables[0];

                        ddlUser.DataSource = dtUsers;
                        ddlUser.DataTextField = "Name";
                        ddlUser.DataValueField = "Id";
                        ddlUser.DataBind();

                        foreach (DataRow row in dtUsers.Rows)
                        {
                            string userId = row["Id"].ToString();
                            bool isAdminTeam = row["IsAdminTeam"].ToString() == "1";

                            var item = ddlUser.Items.FindByValue(userId);
                            if (item != null && isAdminTeam)
                            {
                                item.Attributes.Add("style", "color: green; font-weight: bold;");
                            }
                        }

                        // Set selected value
                        object userIdObj = DataBinder.Eval(e.Item.DataItem, "USERID");
                        // The row's USERID picks the assignee. Setting SelectedValue after binding
                        // to an Id that is not in the list throws, and the catch block logs and
                        // reports it.
                        if (userIdObj != null)
                        {
                            ddlUser.SelectedValue = userIdObj.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $" toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Handles the row buttons by their CommandName: Edit, Update, Delete and Cancel. Every
        /// postback first queues the client function initializeDataTable to run once the page
        /// loads, whichever branch follows.
        /// </summary>
        protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            try
            {
                var fn = @"$(document).ready(function() { initializeDataTable(); });";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "initializeDataTable", fn, true);

                // Only button controls carry CommandName and CommandArgument; any other command
                // source falls through without action.
                if (e.CommandSource is IButtonControl btn)
                {
                    string commandName = btn.CommandName;
                    string commandArgument = btn.CommandArgument.ToString();

                    if (commandName == "Edit")
                    {

                        // Convert.ToInt32 throws on a non-numeric argument, which sends Edit to
                        // the outer catch before any row changes.
                        int taskId = Convert.ToInt32(commandArgument);

                        // Every row is locked first: its user list and deadline box are disabled,
                        // Update and Cancel are hidden, and the labelview class is added once.
                        // After this, at most one row is editable. Each item must contain all four
                        // controls, since the cast results are used without null checks.
                        foreach (RepeaterItem item in Repeater1.Items)
                        {
                            DropDownList ddlUserRow = (DropDownList)item.FindControl("ddlUser");
                            TextBox txtDeadlineRow = (TextBox)item.FindControl("txtDeadline");
                            LinkButton btnUpdateRow = (LinkButton)item.FindControl("btnUpdate");
                            LinkButton btnCancelRow = (LinkButton)item.FindControl("btnCancel");

                            ddlUserRow.Enabled = false;
                            txtDeadlineRow.Enabled = false;
                            btnUpdateRow.Visible = false;
                            btnCancelRow.Visible = false;
                            if (!ddlUserRow.CssClass.Contains("labelview"))
                                ddlUserRow.CssClass += " labelview";
                            if (!txtDeadlineRow.CssClass.Contains("labelview"))
                                txtDeadlineRow.CssClass += " labelview";
                        }

                        DropDownList ddlUser = (DropDownList)e.Item.FindControl("ddlUser");
                        TextBox txtDeadline = (TextBox)e.Item.FindControl("txtDeadline");
                        LinkButton btnUpdate = (LinkButton)e.Item.FindControl("btnUpdate");
                        LinkButton btnCancel = (LinkButton)e.Item.FindControl("btnCancel");

                        ddlUser.Enabled = true;
                        txtDeadline.Enabled = true;
                        btnUpdate.Visible = true;
                        btnCancel.Visible = true;
                        // Replace removes every labelview substring and Trim drops the space left
                        // at the end. For example, a class of "form-control labelview" becomes
                        // "form-control".
                        ddlUser.CssClass = ddlUser.CssClass.Replace("labelview", "").Trim();
                        txtDeadline.CssClass = txtDeadline.CssClass.Replace("labelview", "").Trim();

                        // The date picker is attached only to the clicked row's box, keyed by its
                        // ClientID.
                        var fn1 = @"
                        $(document).ready(function() {
                            $('#" + txtDeadline.ClientID + @"').datepicker({
                               dateFormat: 'mm/dd/yy' 
                            });
                        });";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), txtDeadline.ClientID, fn1, true);

                        string script = $"openlastParent();";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "OpenLastParent", script, true);
                    }
                    else if (commandName == "Update")
                    {
                        try
                        {
                            // Both showPageLoader and hidePageLoader are queued in this response
                            // and run in registration order once the page loads, so the client
                            // sees the loader shown and then hidden.
                            int taskId = Convert.ToInt32(commandArgument);
                            DropDownList ddlUser = (DropDownList)e.Item.FindControl("ddlUser");
                            TextBox txtDeadline = (TextBox)e.Item.FindControl("txtDeadline");

                            ScriptManager.RegisterStartupScript(this, this.GetType(), "showLoader", "showPageLoader();", true);
                            var fn1 = @"
                            $(document).ready(function() {
                                $('#" + txtDeadline.ClientID + @"').datepicker({
                                   dateFormat: 'mm/dd/yy' 
                                });
                            });";
                            ScriptManager.RegisterStartupScript(this, this.GetType(), txtDeadline.ClientID, fn1, true);

                            // An empty or whitespace deadline stops here with an error toast, the
                            // loader hidden and nothing saved.
                            if (txtDeadline == null || string.IsNullOrWhiteSpace(txtDeadline.Text))
                            {
                                string message1 = $"Please enter a valid Deadline.";
                                string script1 = $"toastr.error('{message1}');";
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script1, true);
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "hideLoader", "hidePageLoader();", true);
                                return;
                            }

                            // The deadline must match MM/dd/yyyy exactly, with a two-digit month
                            // and day. A single-digit month or a different separator throws
                            // FormatException, and the inner catch shows a generic error.
                            int _user = Convert.ToInt32(ddlUser.SelectedValue);
                            DateTime _deadline = DateTime.ParseExact(txtDeadline.Text, "MM/dd/yyyy", CultureInfo.InvariantCulture);

                            ScriptManager.RegisterStartupScript(this, this.GetType(), "hideLoader", "hidePageLoader();", true);
                            // The row is saved before the grid reloads, so the rebound rows show
                            // the new assignee and deadline.
                            _TierClass.UpdateTaskAssignment(taskId, _user, _deadline);
                            BindRepeater();
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "reinitDataTable",
                                "$(document).ready(function(){ initializeDataTable(); });", true);
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.InsertErrorlog(ex);
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "hideLoader", "hidePageLoader();", true);
                            string errorMessage = "Something went wrong. Please try again.";
                            string script = $"toastr.error('{errorMessage}');";
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                        }
                    }
                    else if (commandName == "Delete")
                    {
                        try
                        {
                            // DeleteTaskAssignment reports by code. As the toasts state, 1 means
                            // it refused because recurring tasks have already started, 0 means the
                            // assignment was deleted, and any other value is treated as an error.
                            // Only the 0 case rebinds, so after a refusal the grid keeps its
                            // rendered rows.
                            int id = Convert.ToInt32(commandArgument);
                            int result = _TierClass.DeleteTaskAssignment(id);

                            if (result == 1)
                            {
                                ScriptManager.RegisterStartupScript(this, GetType(), "warnMsg",
                                    "toastr.error('Cannot delete: Some recurring tasks have already started.');", true);
                            }
                            else if (result == 0)
                            {
                                ScriptManager.RegisterStartupScript(this, GetType(), "successMsg",
                                    "toastr.success('Task deleted successfully.');", true);
                                BindRepeater();
                            }
                            else
                            {
                                ScriptManager.RegisterStartupScript(this, GetType(), "errorMsg",
                                    "toastr.error('Unexpected error while deleting task.');", true);
                            }
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.InsertErrorlog(ex);
                            ScriptManager.RegisterStartupScript(this, GetType(), "error", "toastr.error('Delete failed.');", true);
                        }
                    }
                    else if (commandName == "Cancel")
                    {
                        // Only the row whose hdnTaskID matches the argument is locked again and
                        // gets its Edit button back; other rows keep their current state. The
                        // values typed into that row are not restored, because no rebind happens.
                        int taskId = Convert.ToInt32(commandArgument);
                        foreach (RepeaterItem item in Repeater1.Items)
                        {
                            var btnEdit = item.FindControl("btnEdit") as LinkButton;
                            var btnUpdate = item.FindControl("btnUpdate") as LinkButton;
                            var btnCancel = item.FindControl("btnCancel") as LinkButton;
                            DropDownList ddlUserRow = (DropDownList)item.FindControl("ddlUser");
                            TextBox txtDeadlineRow = (TextBox)item.FindControl("txtDeadline");
                            HiddenField hdnTaskID = (HiddenField)item.FindControl("hdnTaskID");
                            if (hdnTaskID != null && hdnTaskID.Value == taskId.ToString())
                            {
                                ddlUserRow.Enabled = false;
                                txtDeadlineRow.Enabled = false;
                                if (btnEdit != null) btnEdit.Visible = true;
                                if (btnUpdate != null) btnUpdate.Visible = false;
                                if (btnCancel != null) btnCancel.Visible = false;
                                if (!ddlUserRow.CssClass.Contains("labelview"))
                                    ddlUserRow.CssClass += " labelview";
                                if (!txtDeadlineRow.CssClass.Contains("labelview"))
                                    txtDeadlineRow.CssClass += " labelview";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $" toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Saves the recurrence settings from the first recurring modal. A numeric hdnTaskPrimaryId
        /// above zero updates that task's recurrence. An empty value, or a number of zero or less,
        /// inserts a new recurring assignment built from the add row's hidden fields. Any other
        /// text is rejected with a toast.
        /// </summary>
        protected void btnRecurringSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // When no radio button is checked, the chain falls through to Yearly.
                string recurrence = rdoMonthly.Checked ? "Monthly" :
                    rdoQuarterly.Checked ? "Quarterly" :
                    rdoHalfYearly.Checked ? "Half-Yearly" : "Yearly";

                int dayOfOccurrence = 0;
                // Only the box that matches the chosen recurrence is read. An empty box leaves the
                // day at 0, and non-numeric text throws and reaches the catch block.
                if (recurrence == "Monthly" && !string.IsNullOrEmpty(txtDayMonthly.Text)) dayOfOccurrence = Convert.ToInt32(txtDayMonthly.Text);
                else if (recurrence == "Quarterly" && !string.IsNullOrEmpty(txtDayQuarterly.Text)) dayOfOccurrence = Convert.ToInt32(txtDayQuarterly.Text);
                else if (recurrence == "Half-Yearly" && !string.IsNullOrEmpty(txtDayHalfYearly.Text)) dayOfOccurrence = Convert.ToInt32(txtDayHalfYearly.Text);
                else if (recurrence == "Yearly" && !string.IsNullOrEmpty(txtDayYearly.Text)) dayOfOccurrence = Convert.ToInt32(txtDayYearly.Text);

                // Start and end dates use DateTime.Parse with the current thread culture, unlike
                // the deadline, which is parsed exactly as MM/dd/yyyy. Blank text gives null.
                DateTime? startD = string.IsNullOrWhiteSpace(startDate.Text) ? (DateTime?)null : DateTime.Parse(startDate.Text);
                DateTime? endD = string.IsNullOrWhiteSpace(endDate.Text) ? (DateTime?)null : DateTime.Parse(endDate.Text);

                int taskPrimaryId = 0;
                // For empty text, the && skips TryParse and taskPrimaryId stays 0, which selects
                // the insert path below. Text that fails TryParse stops here.
                if (!string.IsNullOrWhiteSpace(hdnTaskPrimaryId.Value) && !int.TryParse(hdnTaskPrimaryId.Value, out taskPrimaryId))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "recInvalidTask",
                        "toastr.error('Invalid task selection for recurring.');", true);
                    return;
                }

                if (taskPrimaryId > 0)
                {
                    _TierClass.UpdateTaskRecurring(taskPrimaryId, recurrence, dayOfOccurrence, startD, endD);
                    BindRepeater();

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "hideRecurringModal", "hidePageLoader(); $('#RecurringModal').modal('hide');", true);
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "successMsg", "toastr.success('Recurring task saved successfully');", true);
                }
                else
                {
                    // The insert path reads the task, user, deadline and task text from hidden
                    // fields, and hdnDeadline must be exactly MM/dd/yyyy. The category comes from
                    // the view state entry that BindRepeater writes in add mode, and it is null if
                    // that entry was never written.
                    int projectId = Convert.ToInt32(Request.QueryString["projectid"]);
                    int taskId = Convert.ToInt32(hdnTaskId.Value);
                    int userId = Convert.ToInt32(hdnUserId.Value);
                    DateTime deadline = DateTime.ParseExact(hdnDeadline.Value, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                    string category = ViewState["TaskCategory"]?.ToString();

                    // Client and Entity come from the label text carried in view state from an
                    // earlier render, since BindRepeater fills the labels only outside add mode.
                    string Client = lblClient.Text;
                    string Entity = lblEntity.Text;
                    string Text = hdnTaskText.Value;
                    // Add mode is turned off before inserting, so the BindRepeater call below
                    // fills the header labels again. If the insert throws, the flag has already
                    // been cleared.
                    ShowInsertRow = false;
                    // Passing true with the recurrence values marks this as a recurring
                    // assignment, whereas btnInsertTask_Click passes false and nulls.
                    _TierClass.InsertTaskAssignment(projectId, userId, taskId, Text, category, deadline, true, recurrence, dayOfOccurrence, startD, endD);

                    // The e-mail goes out after the insert. A mail failure therefore leaves the
                    // assignment saved, skips the rebind and success toast, and shows the error
                    // toast instead.
                    List<string> recipientEmails = _userClass.GetUserEmailsById(userId.ToString());
                    string Scheme = HttpContext.Current.Request.Url.Scheme;
                    string Authority = HttpContext.Current.Request.Url.Authority;
                    string baseUrl = Scheme + "://" + Authority + "/";
                    baseUrl = baseUrl.TrimEnd('/');
                    string Task_Url = baseUrl + "/Task/AssignedTasks.aspx";
                    // The deadline is written with the full month name, and a blank Entity label
                    // is sent as N/A.
                    _SendMail.AssignTask("User", Client, string.IsNullOrWhiteSpace(Entity) ? "N/A" : Entity,
                                 "Task Assign Notification", recipientEmails, Server.MapPath("~/Template/"),
                                 "You’ve Been Assigned a New Task", Task_Url, deadline.ToString("MMMM dd, yyyy"), category, Text);

                    BindRepeater();
                    // hidePageLoader and the modal close run together in one script, after the
                    // grid has been rebound.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "hideRecurringModal", "hidePageLoader(); $('#RecurringModal').modal('hide');", true);
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "successMsg", "toastr.success('Recurring task saved successfully');", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(),"hideLoaderRecurringErr", "hidePageLoader();", true);
                ScriptManager.RegisterStartupScript(this, GetType(), "errorMsg", "toastr.error('Error saving recurring task');", true);
            }
        }



        /// <summary>
        /// Saves a one-off assignment from the add row. It uses the same hidden-field inputs, mail
        /// and rebind as the insert path of btnRecurringSubmit_Click, but without recurrence data.
        /// </summary>
        protected void btnInsertTask_Click(object sender, EventArgs e)
        {
            try
            {
                int projectId = Convert.ToInt32(Request.QueryString["projectid"]);
                int taskId = Convert.ToInt32(hdnTaskId.Value);
                int userId = Convert.ToInt32(hdnUserId.Value);
                DateTime deadline = DateTime.ParseExact(hdnDeadline.Value, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                string category = ViewState["TaskCategory"]?.ToString();

                string Client = lblClient.Text;
                string Entity = lblEntity.Text;
                string Text = hdnTaskText.Value;

                _TierClass.InsertTaskAssignment(projectId, userId, taskId, Text, category, deadline, false, null, null, null, null);

                List<string> recipientEmails = _userClass.GetUserEmailsById(userId.ToString());
                string Scheme = HttpContext.Current.Request.Url.Scheme;
                string Authority = HttpContext.Current.Request.Url.Authority;
                string baseUrl = Scheme + "://" + Authority + "/";
                baseUrl = baseUrl.TrimEnd('/');
                string Task_Url = baseUrl + "/Task/AssignedTasks.aspx";
                _SendMail.AssignTask("User", Client, string.IsNullOrWhiteSpace(Entity) ? "N/A" : Entity,
                             "Task Assign Notification", recipientEmails, Server.MapPath("~/Template/"),
                             "You’ve Been Assigned a New Task", Task_Url, deadline.ToString("MMMM dd, yyyy"), category, Text);

                // Add mode is turned off only after the insert and the mail succeed, so after a
                // failure ShowInsertRow is still true for the next postback.
                ShowInsertRow = false;
                BindRepeater();
                ScriptManager.RegisterStartupScript(this, GetType(), "successMsg", "toastr.success('Task saved successfully');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", $"toastr.error('{errorMessage}');", true);
            }
        }



        /// <summary>
        /// Updates the recurrence of an existing assignment from the second modal's controls, whose
        /// names end in 2. Unlike btnRecurringSubmit_Click, an empty hdnTaskPrimaryId is rejected
        /// here, because TryParse runs on it directly.
        /// </summary>
        protected void btnRecurringUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                int projectId = Convert.ToInt32(Request.QueryString["projectid"]);
                int taskPrimaryId;
                if (!int.TryParse(hdnTaskPrimaryId.Value, out taskPrimaryId))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "recInvalidTaskUpdate",
                        "toastr.error('Invalid task selection for recurring.');", true);
                    return;
                }

                // The same fallback to Yearly and the same default of 0 for an empty day box apply
                // here as in btnRecurringSubmit_Click.
                string recurrence = rdoMonthly2.Checked ? "Monthly" :
                    rdoQuarterly2.Checked ? "Quarterly" :
                    rdoHalfYearly2.Checked ? "Half-Yearly" : "Yearly";

                int dayOfOccurrence = 0;
                if (recurrence == "Monthly" && !string.IsNullOrEmpty(txtDayMonthly2.Text)) dayOfOccurrence = Convert.ToInt32(txtDayMonthly2.Text);
                else if (recurrence == "Quarterly" && !string.IsNullOrEmpty(txtDayQuarterly2.Text)) dayOfOccurrence = Convert.ToInt32(txtDayQuarterly2.Text);
                else if (recurrence == "Half-Yearly" && !string.IsNullOrEmpty(txtDayHalfYearly2.Text)) dayOfOccurrence = Convert.ToInt32(txtDayHalfYearly2.Text);
                else if (recurrence == "Yearly" && !string.IsNullOrEmpty(txtDayYearly2.Text)) dayOfOccurrence = Convert.ToInt32(txtDayYearly2.Text);

                DateTime? startD = string.IsNullOrWhiteSpace(startDate2.Text) ? (DateTime?)null : DateTime.Parse(startDate2.Text);
                DateTime? endD = string.IsNullOrWhiteSpace(endDate2.Text) ? (DateTime?)null : DateTime.Parse(endDate2.Text);

                // The recurrence is saved before rebinding, and the modal close and success toast
                // are queued only if both steps succeed.
                _TierClass.UpdateTaskRecurring(taskPrimaryId, recurrence, dayOfOccurrence, startD, endD);
                BindRepeater();

                ScriptManager.RegisterStartupScript(this, GetType(), "hideUserRecurringModal", "hidePageLoader(); $('#UserRecurringModal').modal('hide');", true);
                ScriptManager.RegisterStartupScript(this, GetType(), "successMsg", "toastr.success('Recurring task update successfully');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(),"hideLoaderUserRecurringErr","hidePageLoader();", true);
                ScriptManager.RegisterStartupScript(this, GetType(), "errorMsg", "toastr.error('Error saving recurring task');", true);
            }
        }

        /// <summary>
        /// Removes the recurrence of the task in hdnTaskPrimaryId. A non-numeric id does nothing
        /// and shows no message.
        /// </summary>
        protected void btnRecurringDelete_Click(object sender, EventArgs e)
        {
            try
            {
                int taskPrimaryId;
                if (int.TryParse(hdnTaskPrimaryId.Value, out taskPrimaryId))
                {
                    // The grid is rebound whatever code comes back. A result of 0 reports success,
                    // 2 reports that recurrence stopped while existing tasks remain, and any other
                    // value shows an error toast.
                    int result = _TierClass.DeleteTaskRecurring(taskPrimaryId);
                    BindRepeater();
                    if (result == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "successMsg", "toastr.success('Recurring task deleted successfully.');", true);
                    }
                    else if (result == 2)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "errorMsg", "toastr.error('Recurring stopped. Existing tasks remain unchanged.');", true);
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "errorMsg", "toastr.error('Unexpected error while deleting recurring task.');", true);
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "errorMsg", "toastr.error('Error deleting recurring task');", true);
            }
        }

        /// <summary>
        /// Walks the repeater's child controls from the end and returns the first footer item it
        /// finds. It throws InvalidOperationException when the repeater has no footer item.
        /// </summary>
        private static RepeaterItem GetRepeaterFooter(Repeater rpt)
        {
            for (int i = rpt.Controls.Count - 1; i >= 0; i--)
            {
                if (rpt.Controls[i] is RepeaterItem ri && ri.ItemType == ListItemType.Footer) return ri;
            }
            throw new InvalidOperationException("Repeater footer not found.");
        }

        /// <summary>
        /// Trims surrounding spaces, then requires a two-digit month and day and a four-digit year
        /// separated by slashes. Any other form throws FormatException, and null input throws on
        /// Trim.
        /// </summary>
        private static DateTime ParseDateMMDDYYYY(string input)
        {
            return DateTime.ParseExact(input.Trim(), "MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
