/*
 * Drives a grid of the signed-in user's project services, along with the status buttons, bulk task
 * assignment and bulk lead, co-lead and tier updates launched from it. First load fills five user
 * dropdowns and binds the repeater; admins get every row, other users get rows filtered by their
 * own id. The browser passes row selections through hidden fields holding comma-separated ids, a
 * single service, clients and entities, which the bulk handlers parse and validate. Two
 * session-enabled page methods read and save each user's column layout against a static default
 * catalog. Handlers report results with toastr scripts and log exceptions instead of rethrowing
 * them.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using static iTextSharp.text.pdf.AcroFields;

namespace ElreDor
{
    public partial class UserProjects : System.Web.UI.Page
    {
        private const string ContactsSessionKey = "Contacts";
        /// <summary>
        /// ASP.NET builds a new page object for every request, so these helper instances are
        /// recreated on each postback and carry nothing over between requests.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ProjectClass _ProjectClass = new ProjectClass();
        TierClass _TierClass = new TierClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        TaskClass _TaskClass = new TaskClass();
        private readonly UserClass _userClass = new UserClass();
        SendMail _SendMail = new SendMail();

        /// <summary>
        /// Default column layout, shared by all requests and never changed here.
        /// GetUserProjectColumns returns it directly when there is no session user, and otherwise
        /// passes it to GetOrCreateLayout with the user id. DefaultOrder runs 1 to 25 without gaps,
        /// and only select, sn, entity, deadline, services and action set a default width.
        /// </summary>
        private static readonly List<UserProjectColumnDefinition> ColumnCatalog = new List<UserProjectColumnDefinition>
        {
            new UserProjectColumnDefinition { Key = "select", Title = "Select", DefaultOrder = 1, DefaultVisible = true, DefaultWidthPx = 50 },
            new UserProjectColumnDefinition { Key = "sn", Title = "SN", DefaultOrder = 2, DefaultVisible = true, DefaultWidthPx = 70 },
            new UserProjectColumnDefinition { Key = "project", Title = "Project", DefaultOrder = 3, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "client", Title = "Client", DefaultOrder = 4, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "entity", Title = "Entity", DefaultOrder = 5, DefaultVisible = true, DefaultWidthPx = 240 },
            new UserProjectColumnDefinition { Key = "lead", Title = "Lead", DefaultOrder = 6, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "lead-deadline", Title = "Lead Deadline", DefaultOrder = 7, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "lead-status", Title = "Lead Status", DefaultOrder = 8, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "co-lead", Title = "Co-Lead", DefaultOrder = 9, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "co-lead-deadline", Title = "Co-Lead Deadline", DefaultOrder = 10, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "co-lead-status", Title = "Co-Lead Status", DefaultOrder = 11, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier1", Title = "Tier 1", DefaultOrder = 12, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier1-deadline", Title = "Tier 1 Deadline", DefaultOrder = 13, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier1-status", Title = "Tier 1 Status", DefaultOrder = 14, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier2", Title = "Tier 2", DefaultOrder = 15, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier2-deadline", Title = "Tier 2 Deadline", DefaultOrder = 16, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier2-status", Title = "Tier 2 Status", DefaultOrder = 17, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier3", Title = "Tier 3", DefaultOrder = 18, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier3-deadline", Title = "Tier 3 Deadline", DefaultOrder = 19, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "tier3-status", Title = "Tier 3 Status", DefaultOrder = 20, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "deadline", Title = "Deadline", DefaultOrder = 21, DefaultVisible = true, DefaultWidthPx = 200 },
            new UserProjectColumnDefinition { Key = "services", Title = "Services", DefaultOrder = 22, DefaultVisible = true, DefaultWidthPx = 240 },
            new UserProjectColumnDefinition { Key = "feedback", Title = "Feedback", DefaultOrder = 23, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "status", Title = "Status", DefaultOrder = 24, DefaultVisible = true },
            new UserProjectColumnDefinition { Key = "action", Title = "Action", DefaultOrder = 25, DefaultVisible = true, DefaultWidthPx = 110 }
        };

        /// <summary>
        /// Runs on every request; the loader shown here is hidden again by BindRepeater once the
        /// grid has been bound.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                PageLoaderHelper.ShowPageLoader(this);
                // Dropdowns and grid are filled only on the first request. On postbacks their
                // items come back from view state, so selections made in the modals are still
                // there when a click handler reads them.
                if (!IsPostBack)
                {
                    FirstPos();
                    BindRepeater();
                }

                // postEventSourceID is the Page field naming the posted event target, so client
                // script that posts back with the target BindBulkTaskDropdown lands here instead
                // of in a control handler. The check also runs on first loads but only matches on
                // such a postback.
                string eventSourceId = Request[postEventSourceID];
                if (eventSourceId == "BindBulkTaskDropdown")
                {
                    // Both values come from hidden fields filled in the browser: the single
                    // service the selected rows share, and the comma-separated ids of those rows.
                    string service = hfSelectedServiceSingle.Value;
                    string ids = hfSelectedIds.Value;   // comma string

                    // A blank service leaves ddlNewTask untouched, while the user list below is
                    // rebuilt from the selected ids in every case.
                    if (!string.IsNullOrWhiteSpace(service))
                    {
                        FillBulkTask(service);          // single service
                    }

                    FillTaskUser(ids);                  // multi ids


                    // The script waits 150 ms and shows the modal only if its element exists in
                    // the page, reopening the dialog with the refreshed dropdowns.
                    ScriptManager.RegisterStartupScript(
                        this,
                        this.GetType(),
                        "OpenModal",
                        "setTimeout(function(){ if ($('#AssignBulkTaskModal').length) { $('#AssignBulkTaskModal').modal('show'); } }, 150);",
                        true
                    );
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and replaced by a fixed toastr message, so no exception
                // detail is written into the page.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);


            }
        }

        /// <summary>
        /// Loads the grid rows and, on success, hides the page loader. An exception is only logged,
        /// with no message shown, and the repeater keeps whatever it last rendered.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                var ds = new DataSet();
                // Exact, case-sensitive match on "Admin". That role passes null for all three
                // filters, and every other role passes its own UserId as each of the three
                // arguments.
                if (SessionState._User.role == "Admin")
                {
                    ds = _ProjectClass.GetLeadColeadProjects_Test(null, null, null);
                }
                else
                {
                    ds = _ProjectClass.GetLeadColeadProjects_Test(SessionState._User.UserId, SessionState._User.UserId, SessionState._User.UserId);
                }
                // Only the first table of the returned set is bound to Repeater1.
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Fills the lead, co-lead and three tier dropdowns. Each Fill method requests the user
        /// list on its own, so a first load fetches the same list five times.
        /// </summary>
        private void FirstPos()
        {
            FillProjectLead();
            FillProjectCoLead();
            FillTier1();
            FillTier2();
            FillTier3();
        }

        /// <summary>
        /// Binds Name as the text and Id as the value behind a leading Select item whose value is
        /// "0". btnBulkUpdate_Click and btnTierUpdate_Click read "0" as no user chosen.
        /// </summary>
        private void FillProjectLead()
        {
            DataTable list = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlProjectLead, list, "Name", "Id", "Select", "0", "0");
        }

        private void FillProjectCoLead()
        {
            DataTable list = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlProjectCoLead, list, "Name", "Id", "Select", "0", "0");
        }
        private void FillTier1()
        {
            DataTable list = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlTier1User, list, "Name", "Id", "Select", "0", "0");
        }
        private void FillTier2()
        {
            DataTable list = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlTier2User, list, "Name", "Id", "Select", "0", "0");
        }
        private void FillTier3()
        {
            DataTable list = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlTier3User, list, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// Page method called from the browser; EnableSession lets the static method read the
        /// session-backed user. Without a signed-in user it returns the catalog in DefaultOrder
        /// sequence as fresh state objects and stores nothing. Otherwise the store builds or loads
        /// the layout for the user's numeric id.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<UserProjectColumnState> GetUserProjectColumns()
        {
            if (SessionState._User == null)
            {
                return ColumnCatalog
                    .OrderBy(item => item.DefaultOrder)
                    .Select(item => new UserProjectColumnState
                    {
                        Key = item.Key,
                        Title = item.Title,
                        SortOrder = item.DefaultOrder,
                        IsVisible = item.DefaultVisible,
                        WidthPx = item.DefaultWidthPx
                    })
                    .ToList();
            }

            var store = new UserProjectColumnStore();
            // The store takes an int user id, so the session's UserId is converted first; a value
            // that cannot convert throws and the page method call fails.
            int userId = Convert.ToInt32(SessionState._User.UserId);
            return store.GetOrCreateLayout(userId, ColumnCatalog);
        }

        /// <summary>
        /// Returns false without touching the store when there is no signed-in user or the body is
        /// null. Otherwise it saves the list exactly as sent, including an empty one, and returns
        /// true. An exception from the store propagates, and the client sees a failed call rather
        /// than false.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static bool SaveUserProjectColumns(List<UserProjectColumnState> columns)
        {
            if (SessionState._User == null || columns == null)
            {
                return false;
            }

            var store = new UserProjectColumnStore();
            int userId = Convert.ToInt32(SessionState._User.UserId);
            store.SaveLayout(userId, columns);
            return true;
        }

        /// <summary>
        /// Receives the whole comma-separated id string from hfSelectedIds and fills ddlTaskUser
        /// with the users GetProjectusersddltier returns for it, behind the same Select/0 first
        /// item.
        /// </summary>
        private void FillTaskUser(string id)
        {
            DataTable list = _CommonClass.GetProjectusersddltier(id).Tables[0];
            _FillControls.FillDropDownList(ddlTaskUser, list, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// Unlike the other fills, binds without a leading Select item, so the first task is
        /// preselected after binding. When the category has no tasks the list is cleared, leaving
        /// SelectedValue empty, and btnAssignBulkTask_Click then rejects the assignment with the
        /// no-task message.
        /// </summary>
        private void FillBulkTask(string service)
        {
            DataSet list = _CommonClass.GetTaskByCategory(service);
            if (list != null && list.Tables.Count > 0 && list.Tables[0].Rows.Count > 0)
            {
                ddlNewTask.DataSource = list.Tables[0];
                ddlNewTask.DataTextField = "Name";
                ddlNewTask.DataValueField = "Id";
                ddlNewTask.DataBind();
            }
            else
            {
                ddlNewTask.Items.Clear();
            }
        }

        /// <summary>
        /// Shared pattern of the status buttons: client script fills hiddenCommandArgument with the
        /// task category, hdnId with the project service id and hdnProjectId with the project
        /// before posting back. Here the status becomes Substantially Completed, then accountants
        /// are mailed and the grid is rebound.
        /// </summary>
        protected void btnsubstantiallyComplete_Click(object sender, EventArgs e)
        {
            string TaskCategory = hiddenCommandArgument.Value;
            string Id = hdnId.Value;
            string ProjectId = hdnProjectId.Value;
            try
            {
                // The status is written first, so if a later step throws, the catch reports an
                // error although the new status is already saved.
                bool result = _ProjectClass.UpdateProjectServiceStatus(TaskCategory, "Substantially Completed", SessionState._User.UserName, Id);
                if (result)
                {
                    // An empty or non-numeric hdnId or hdnProjectId throws here, after the status
                    // change, and ends in the catch.
                    DataSet ds = _TaskClass.GetTaskDeadlinedeatils(Convert.ToInt32(Id), Convert.ToInt32(ProjectId));
                    // The mail is sent only when a details row exists; the grid is rebound and the
                    // success toast shown either way.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        var row = ds.Tables[0].Rows[0];

                        // Direct cast, so a null deadline in the row throws InvalidCastException.
                        DateTime deadline = (DateTime)row["deadline"];

                        // The accountant addresses held in BCC are the recipient list handed to
                        // the notification.
                        List<string> BCC = _userClass.GetAccountantEmails();

                        // Builds the site root from the request's scheme and authority only, so
                        // the current path and query are dropped. The trailing slash added here is
                        // trimmed on the next line before the page path is appended.
                        string baseUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                    HttpContext.Current.Request.Url.Authority + "/";
                        baseUrl = baseUrl.TrimEnd('/');
                        string UserProjectUrl = baseUrl + "/Project/UserProjects.aspx";

                        // A blank or null Entity is sent as N/A, and the deadline as two-digit
                        // month and day followed by a four-digit year.
                        _SendMail.ProjectAccountantNotification(
                            SessionState._User.UserName,
                            row["Client"].ToString(),
                            string.IsNullOrWhiteSpace(row["Entity"]?.ToString()) ? "N/A" : row["Entity"].ToString(),
                            row["Service"].ToString(),
                            deadline.ToString("MM/dd/yyyy"),
                            "Project Substantially Completed – Pending Invoice Review for e-file",
                            BCC,
                            Server.MapPath("~/Template/"),
                            "Project Completed", UserProjectUrl

                        );
                    }

                    BindRepeater();
                    string script = "toastr.success('Status marked as substantially completed successfully.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Same flow as the substantially-completed button but with status Completed. It mails the
        /// admin list with a link to the projects page, then redirects to ProjectFeedback.aspx
        /// instead of rebinding the grid.
        /// </summary>
        protected void btnComplete_Click(object sender, EventArgs e)
        {
            string TaskCategory = hiddenCommandArgument.Value;
            string Id = hdnId.Value;
            string ProjectId = hdnProjectId.Value;
            try
            {
                bool result = _ProjectClass.UpdateProjectServiceStatus(TaskCategory, "Completed", SessionState._User.UserName, Id);
                if (result)
                {
                    DataSet ds = _TaskClass.GetTaskDeadlinedeatils(Convert.ToInt32(Id), Convert.ToInt32(ProjectId));
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        var row = ds.Tables[0].Rows[0];

                        DateTime deadline = (DateTime)row["deadline"];
                        // The admin addresses form the recipient list for the completion notice.
                        List<string> Admin = _userClass.GetAdminEmails();

                        string baseUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                    HttpContext.Current.Request.Url.Authority + "/";

                        baseUrl = baseUrl.TrimEnd('/');

                        string ProjectUrl = baseUrl + "/Project/Projects.aspx";

                        _SendMail.NotifyAdminsOnProjectCompletion(
                            SessionState._User.UserName,
                            row["Client"].ToString(),
                            string.IsNullOrWhiteSpace(row["Entity"]?.ToString()) ? "N/A" : row["Entity"].ToString(),
                            row["Service"].ToString(),
                            deadline.ToString("MM/dd/yyyy"),
                            "Project Completed Notification",
                            Admin,
                            Server.MapPath("~/Template/"),
                            "Project Completed", ProjectUrl
                        );
                    }

                    string script = "toastr.success('Status marked as completed successfully.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                    // The query string carries the project service id, Success=1, the project id
                    // and the task category. The redirect happens only when the status update
                    // returned true, whether or not a details row was found.
                    Response.Redirect("ProjectFeedback.aspx?projectServiceId=" + Id + "&Success=1&ProjectId=" + ProjectId + "&TaskCategory=" + TaskCategory);

                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Sets Paused from the same hidden-field inputs. No mail is sent; when the update returns
        /// true the grid is rebound and a toast shown, and a false result leaves the page unchanged
        /// without a message.
        /// </summary>
        protected void btnPause_Click(object sender, EventArgs e)
        {
            string TaskCategory = hiddenCommandArgument.Value;
            string Id = hdnId.Value;
            string ProjectId = hdnProjectId.Value;
            try
            {
                bool result = _ProjectClass.UpdateProjectServiceStatus(TaskCategory, "Paused", SessionState._User.UserName, Id);
                if (result)
                {
                    BindRepeater();
                    string script = "toastr.success('Status marked as pause successfully.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Same as btnPause_Click with the status Suspended.
        /// </summary>
        protected void btnSuspend_Click(object sender, EventArgs e)
        {
            string TaskCategory = hiddenCommandArgument.Value;
            string Id = hdnId.Value;
            string ProjectId = hdnProjectId.Value;
            try
            {
                bool result = _ProjectClass.UpdateProjectServiceStatus(TaskCategory, "Suspended", SessionState._User.UserName, Id);
                if (result)
                {
                    BindRepeater();
                    string script = "toastr.success('Status marked as suspended successfully.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Same as btnPause_Click with the status Active.
        /// </summary>
        protected void btnActive_Click(object sender, EventArgs e)
        {
            string TaskCategory = hiddenCommandArgument.Value;
            string Id = hdnId.Value;
            string ProjectId = hdnProjectId.Value;
            try
            {
                bool result = _ProjectClass.UpdateProjectServiceStatus(TaskCategory, "Active", SessionState._User.UserName, Id);
                if (result)
                {
                    BindRepeater();
                    string script = "toastr.success('Status Active Successfully');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Assigns one task to one user with one deadline for every selected project service.
        /// Checks run in order: selection, single service, task, user, deadline. The first failure
        /// shows its message, reopens the modal and returns before anything is inserted.
        /// </summary>
        protected void btnAssignBulkTask_Click(object sender, EventArgs e)
        {
            try
            {
                string projectServiceIds = hfSelectedIds.Value;                    // multiple project_service_id
                string service = hfSelectedServiceSingle.Value;                    // single service name
                string clientsCsv = hfSelectedClients.Value;                       // multiple clients
                string entitiesCsv = hfSelectedEntities.Value;                     // multiple entities (can be empty)

                if (string.IsNullOrWhiteSpace(projectServiceIds))
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkTaskNoSelection",
                        "toastr.error('Please select at least one record.');" +
                        "$('#AssignBulkTaskModal').modal('show');",
                        true);
                    return;
                }

                // A blank single-service field is reported to the user as a selection spanning
                // more than one service.
                if (string.IsNullOrWhiteSpace(service))
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkTaskNoService",
                        "toastr.error('Please select records from only ONE service.');" +
                        "$('#AssignBulkTaskModal').modal('show');",
                        true);
                    return;
                }

                // Covers both an emptied ddlNewTask and a "0" value.
                if (string.IsNullOrWhiteSpace(ddlNewTask.SelectedValue) || ddlNewTask.SelectedValue == "0")
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkTaskNoTask",
                        "toastr.error('Please select a task.');" +
                        "$('#AssignBulkTaskModal').modal('show');",
                        true);
                    return;
                }

                if (string.IsNullOrWhiteSpace(ddlTaskUser.SelectedValue) || ddlTaskUser.SelectedValue == "0")
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkTaskNoUser",
                        "toastr.error('Please select a user.');" +
                        "$('#AssignBulkTaskModal').modal('show');",
                        true);
                    return;
                }

                DateTime deadline;
                // Exact MM/dd/yyyy under the invariant culture, so a month or day missing its
                // leading zero, or any other separator, fails.
                if (!DateTime.TryParseExact(
                        ddlTaskDeadline.Text.Trim(),
                        "MM/dd/yyyy",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out deadline))
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkTaskBadDate",
                        "toastr.error('Please enter a valid task deadline.');" +
                        "$('#AssignBulkTaskModal').modal('show');",
                        true);
                    return;
                }

                // SelectedValue has already passed the blank and "0" checks, but a non-numeric
                // value would still throw in Convert and reach the catch.
                int taskId = Convert.ToInt32(ddlNewTask.SelectedValue);
                string taskName = ddlNewTask.SelectedItem.Text;
                int userId = Convert.ToInt32(ddlTaskUser.SelectedValue);

                // ---- email ----
                List<string> taskUser = _userClass.GetUserEmailsById(userId.ToString());
                // The mail link points at the assigned-tasks page under the site root built from
                // scheme and authority, and the user's addresses are looked up once before any
                // insert.
                string baseUrl = HttpContext.Current.Request.Url.Scheme + "://" +
                                 HttpContext.Current.Request.Url.Authority + "/";
                baseUrl = baseUrl.TrimEnd('/');

                string myTaskUrl = baseUrl + "/Task/AssignedTasks.aspx";

                // ---- insert for each projectServiceId (keeps same service/task/user/deadline) ----
                var serviceIds = projectServiceIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // Tokens are trimmed and parsed one by one, and tokens that are not integers are
                // skipped without a message. Example: "12, 15,,x" inserts rows for 12 and 15; the
                // empty entry is removed by the split and x is ignored.
                foreach (var id in serviceIds)
                {
                    int newProjServiceId;
                    if (int.TryParse(id.Trim(), out newProjServiceId))
                    {
                        // Every row gets the same user, task id, task name, service and deadline.
                        _TierClass.InsertTaskAssignment(
                            newProjServiceId,
                            userId,
                            taskId,
                            taskName,
                            service,
                            deadline,
                            false,
                            null,
                            null,
                            null,
                            null
                        );
                    }
                }

                // One mail goes to the assigned user for the whole batch. It lists the
                // comma-separated clients and entities as they arrived, uses N/A for a blank
                // entity list, and gives the deadline as full month name, two-digit day and
                // four-digit year.
                _SendMail.AssignTask(
                    "User",
                    clientsCsv,          // selected clients
                    string.IsNullOrWhiteSpace(entitiesCsv) ? "N/A" : entitiesCsv, // selected entities
                    "Task Assign Notification",
                    taskUser,
                    Server.MapPath("~/Template/"),
                    "You’ve Been Assigned a New Task",
                    myTaskUrl,
                    deadline.ToString("MMMM dd, yyyy"),
                    service,
                    taskName
                );

                // refresh & reset
                BindRepeater();
                // The selections are cleared only after the inserts and mail succeed; on an
                // exception they stay as entered.
                ddlNewTask.ClearSelection();
                ddlTaskUser.ClearSelection();
                ddlTaskDeadline.Text = string.Empty;
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkTaskError", script, true);

            }
        }

        /// <summary>
        /// Finds hfSN through the checkbox's naming container, which must be a RepeaterItem or the
        /// cast throws, and writes a line with the SN straight into the response. A row without
        /// hfSN is ignored.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            RepeaterItem item = (RepeaterItem)chk.NamingContainer;

            HiddenField hfSN = (HiddenField)item.FindControl("hfSN");

            if (hfSN == null) return;

            string sn = hfSN.Value;

            if (chk.Checked)
            {
                Response.Write("Checked SN: " + sn);
            }
            else
            {
                Response.Write("Unchecked SN: " + sn);
            }
        }
        /// <summary>
        /// Applies lead and co-lead changes to all selected projects in one call. Each of the four
        /// fields is optional: "0" in a dropdown or a blank deadline means leave it alone. A
        /// deadline that fails MM/dd/yyyy stops the whole update, and at least one field must be
        /// set.
        /// </summary>
        protected void btnBulkUpdate_Click(object sender, EventArgs e)
        {

            try
            {
                // 0) selected project ids
                string idsCsv = hfSelectedIds.Value;

                if (string.IsNullOrWhiteSpace(idsCsv))
                {
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "bulkNoSelection",
                        "toastr.error('Please select at least one project.');",
                        true);
                    return;
                }

                // convert csv into List<long>
                var projectIds = new List<long>();
                // Example: "3,7, abc" yields ids 3 and 7. If every token fails to parse, the list
                // stays empty and the check below reports no selection.
                foreach (var token in idsCsv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long pid;
                    if (long.TryParse(token.Trim(), out pid))
                        projectIds.Add(pid);
                }

                if (projectIds.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "bulkNoSelection2",
                        "toastr.error('Please select at least one project.');",
                        true);
                    return;
                }

                // 1) lead (per-user)
                bool updateLead = false;
                long? savedLeadId = null;
                string leadname = null;

                // Both the id and the display name are captured, so the update receives the name
                // alongside the id.
                if (ddlProjectLead.SelectedValue != "0")
                {
                    updateLead = true;
                    savedLeadId = Convert.ToInt64(ddlProjectLead.SelectedValue);
                    leadname = ddlProjectLead.SelectedItem.Text;
                }

                bool updateLeadDeadline = false;
                DateTime? savedLeadDeadline = null;

                // A deadline given without a lead still counts as a change on its own.
                if (!string.IsNullOrWhiteSpace(txtLeadDeadline.Text))
                {
                    DateTime d;
                    if (DateTime.TryParseExact(txtLeadDeadline.Text.Trim(), "MM/dd/yyyy",
                                               CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    {
                        updateLeadDeadline = true;
                        savedLeadDeadline = d;
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(
                            this, GetType(), "bulkBadLeadDate",
                            "toastr.error('Please enter a valid lead deadline (MM/dd/yyyy).');",
                            true);
                        return;
                    }
                }

                // 2) co-lead (per-user)
                bool updateCoLead = false;
                long? savedCoLeadId = null;
                string COleadname = null;

                // ddlProjectCoLead has a first item "Select/0" meaning unchanged
                if (!string.IsNullOrWhiteSpace(ddlProjectCoLead.SelectedValue) &&
                    ddlProjectCoLead.SelectedValue != "0")
                {
                    updateCoLead = true;
                    savedCoLeadId = Convert.ToInt64(ddlProjectCoLead.SelectedValue);
                    COleadname = ddlProjectCoLead.SelectedItem.Text;
                }

                bool updateCoLeadDeadline = false;
                DateTime? savedCoLeadDeadline = null;

                if (!string.IsNullOrWhiteSpace(txtcoLeadDeadline.Text))
                {
                    DateTime d;
                    if (DateTime.TryParseExact(txtcoLeadDeadline.Text.Trim(), "MM/dd/yyyy",
                                               CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    {
                        updateCoLeadDeadline = true;
                        savedCoLeadDeadline = d;
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "bulkBadCoLeadDate",
                        "toastr.error('Please enter a valid co-lead deadline (MM/dd/yyyy).');",
                        true);
                        return;
                    }
                }

                // 3) if nothing selected to update
                if (!updateLead && !updateLeadDeadline && !updateCoLead && !updateCoLeadDeadline)
                {
                    // Example: lead and co-lead left on Select with both deadlines blank leaves
                    // all four flags false and ends here.
                    ScriptManager.RegisterStartupScript(this, GetType(), "bulkNoChanges",
                        "toastr.error('Please select at least one field to update.');",
                        true);
                    return;
                }

                // 4) call SP once with project id list
                int updated = _ProjectClass.BulkUpdateLeadCoLead(
                    projectIds,
                    updateLead, savedLeadId, leadname, updateLeadDeadline, savedLeadDeadline,
                    updateCoLead, savedCoLeadId, COleadname, updateCoLeadDeadline, savedCoLeadDeadline
                );

                // 5) refresh & close modal
                BindRepeater();

                // reset selections
                chkAll.Checked = false;
                // Clearing the hidden field on the server, and again in the browser script below,
                // keeps the next bulk action from reusing this selection.
                hfSelectedIds.Value = string.Empty;

                // The script closes the modal and unchecks the header and row checkboxes so the
                // page matches the cleared field.
                ScriptManager.RegisterStartupScript(this, GetType(), "bulkUpdated",
                    "toastr.success('Lead/Co-Lead updated successfully.');" +
                    "$('#BulkUpdateModal').modal('hide');" +
                    "$('#chkAll').prop('checked', false);" +
                    "$('.chkItem input[type=checkbox]').prop('checked', false);" +
                    "$('#hfSelectedIds').val('');",
                    true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "bulkError", script, true);
            }
        }

        /// <summary>
        /// Applies tier 1 to 3 users and deadlines to the selected projects with one upsert.
        /// Unselected users ("0") and blank deadlines are passed as null, and all six values go in
        /// one call for the whole id list.
        /// </summary>
        protected void btnTierUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // 1) Collect selected project_ids
                var projectIds = GetSelectedProjectIds();

                // GetSelectedProjectIds never returns null, so only the count matters here.
                if (projectIds == null || projectIds.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this.Page, GetType(),
                        "tierNoChanges",
                        "toastr.error('Please select at least one Tier field to update.');",
                        true);
                    return;
                }

                // Tier 1
                long? tier1userid = ddlTier1User.SelectedValue != "0"
                    ? Convert.ToInt64(ddlTier1User.SelectedValue)
                    : (long?)null;

                // Deadlines here are parsed by Convert.ToDateTime under the request's current
                // culture, not the fixed MM/dd/yyyy pattern used by the other handlers. A value it
                // cannot read throws and is reported through the catch.
                DateTime? tier1deadline = string.IsNullOrWhiteSpace(txtTier1Deadline.Text)
                    ? (DateTime?)null
                    : Convert.ToDateTime(txtTier1Deadline.Text);

                // Tier 2
                long? tier2userid = ddlTier2User.SelectedValue != "0"
                    ? Convert.ToInt64(ddlTier2User.SelectedValue)
                    : (long?)null;

                DateTime? deadline2 = string.IsNullOrWhiteSpace(txtTier2Deadline.Text)
                    ? (DateTime?)null
                    : Convert.ToDateTime(txtTier2Deadline.Text);

                // Tier 3
                long? tier3userid = ddlTier3User.SelectedValue != "0"
                    ? Convert.ToInt64(ddlTier3User.SelectedValue)
                    : (long?)null;

                DateTime? deadline3 = string.IsNullOrWhiteSpace(txtTier3Deadline.Text)
                    ? (DateTime?)null
                    : Convert.ToDateTime(txtTier3Deadline.Text);

                // 3) Call SP once with userid + deadline for Tier1/2/3 (NULL if blank)
                _ProjectClass.BulkUpsertProjectTier(
                    projectIds,
                    tier1userid, tier1deadline,
                    tier2userid, deadline2,
                    tier3userid, deadline3
                );

                // 4) Refresh + close modal (same like btnBulkUpdate_Click)
                BindRepeater();

                // Same reset as btnBulkUpdate_Click: the server-side hidden field is cleared, then
                // the script hides the modal and unchecks all boxes.
                chkAll.Checked = false;
                hfSelectedIds.Value = string.Empty;

                ScriptManager.RegisterStartupScript(this.Page, GetType(),
                    "bulkUpdated",
                    "toastr.success('Tier updated successfully.');" +
                    "$('#TierUpdateModal').modal('hide');" +
                    "$('#chkAll').prop('checked', false);" +
                    "$('.chkItem input[type=checkbox]').prop('checked', false);" +
                    "$('#hfSelectedIds').val('');",
                    true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this.Page, GetType(), "bulkError", script, true);
            }
        }

        /// <summary>
        /// Parses hfSelectedIds into longs, trimming each token and dropping ones that do not
        /// parse. It always returns a list, empty when nothing is selected. Example: "5, 9,abc"
        /// returns 5 and 9.
        /// </summary>
        private List<long> GetSelectedProjectIds()
        {
            var ids = new List<long>();

            // Hidden field contains a comma separated string of selected IDs (from JS when checkboxes change)
            string idsCsv = hfSelectedIds.Value;

            if (string.IsNullOrWhiteSpace(idsCsv))
            {
                return ids;
            }

            var parts = idsCsv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var part in parts)
            {
                long id;
                if (long.TryParse(part.Trim(), out id))
                {
                    ids.Add(id);
                }
            }

            return ids;
        }
    }
}
