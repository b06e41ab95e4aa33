/*
 * Runs a page that takes one employee, named by the User_Id query value, out of active work. It
 * lists that employee's assigned tasks and the projects where they are lead or co-lead, lets the
 * user reassign those rows one at a time, in bulk or all at once, and saves a last working day.
 * Page_Load checks the session and the id and loads the employee on every request, but binds the
 * grids and fills the bulk pickers only on the first request. Each postback handler writes through
 * the project or task class, reads the rows back to confirm the write, shows a toast and rebinds
 * through ResyncTasks or ResyncProjects. Those two set _dataRebound, so OnPreRender binds again
 * only when no handler already did.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.FirmDirectory
{
    /// <summary>
    /// Page for one employee's deactivation; every request is scoped to the id held in _userId.
    /// </summary>
    public class DeactivateAndReassign : System.Web.UI.Page
    {
        /// <summary>
        /// Data-access helpers, created once per page instance, so every request gets new ones.
        /// </summary>
        private readonly UserClass _UserClass = new UserClass();
        private readonly TaskClass _TaskClass = new TaskClass();
        private readonly DeactivateReassignClass _ReassignClass = new DeactivateReassignClass();
        private readonly ProjectClass _ProjectClass = new ProjectClass();
        private readonly Common _CommonClass = new Common();
        private readonly ErrorLog _ErrorLog = new ErrorLog();

        /// <summary>
        /// Read by the markup to show the employee header; LoadUser sets them on every request,
        /// postbacks included.
        /// </summary>
        protected string EmpInitials = string.Empty;
        protected string EmpName = string.Empty;
        protected string EmpEmail = string.Empty;
        protected string EmpRole = string.Empty;

        /// <summary>
        /// Parsed from the User_Id query value in Page_Load; the code past that point always sees a
        /// positive value, because any other value redirects away.
        /// </summary>
        private int _userId;
        /// <summary>
        /// Name of the first category column in the task table that holds data, or null when none
        /// does; set on each BindTasks.
        /// </summary>
        private string _categoryColumn;
        /// <summary>
        /// Users table for the assignee pickers, loaded once per request by the first
        /// FillAssigneeList call and reused by every later dropdown, including one per repeater
        /// row.
        /// </summary>
        private DataTable _assigneeUsers;
        /// <summary>
        /// Project id to highlight after a successful single-project save; ResyncProjects uses it
        /// once and then clears it.
        /// </summary>
        private string _markUpdatedProjectId;
        /// <summary>
        /// Set by ResyncTasks and ResyncProjects so OnPreRender does not bind the grids a second
        /// time in the same postback.
        /// </summary>
        private bool _dataRebound;

        /// <summary>
        /// Whether the task grid shows a category column; BindTasks sets it and BindFilters can
        /// clear it, and the markup reads it along with the two counts.
        /// </summary>
        protected bool HasCategory;
        protected int CountTasks;
        protected int CountProjects;

        /// <summary>
        /// Controls declared to match the server controls of the same IDs in the page markup.
        /// </summary>
        protected TextBox txtTaskSearch;
        protected DropDownList ddlTaskCategory;
        protected DropDownList ddlTaskStatus;
        protected HtmlTableCell thTaskCategory;
        protected Repeater rptTasks;
        protected HtmlTableRow trEmptyTasks;
        protected Repeater rptLeadProjects;
        protected HtmlTableRow trEmptyLeadProjects;
        protected Repeater rptCoLeadProjects;
        protected HtmlTableRow trEmptyCoLeadProjects;
        protected TextBox txtLastWorkingDay;
        protected Button btnSaveConfirm;
        protected DropDownList ddlBulkUser;
        protected Button btnBulkSave;
        protected DropDownList ddlBulkLead;
        protected DropDownList ddlBulkCoLead;
        protected Button btnBulkLeadSave;
        protected DropDownList ddlAssignAllUser;
        /// <summary>
        /// Hidden fields that client script fills with comma-separated row ids (or pipe-separated
        /// values) before the matching button posts back; handlers clear them after a save
        /// succeeds.
        /// </summary>
        protected HiddenField hfBulkIds;
        protected HiddenField hfBulkLeadIds;
        protected HiddenField hfBulkCoLeadIds;
        protected HiddenField hfBulkLeadValues;
        protected HiddenField hfAssignAllTaskIds;
        protected HiddenField hfAssignAllLeadIds;
        protected HiddenField hfAssignAllCoLeadIds;
        protected Button btnAssignAll;
        /// <summary>
        /// Paired hidden field and button used by the per-row edit panels to post a pipe-separated
        /// payload for one task or one project.
        /// </summary>
        protected HiddenField hfRowUpdate;
        protected Button btnRowUpdate;
        protected HiddenField hfProjectUpdate;
        protected Button btnProjectUpdate;

        /// <summary>
        /// Tried in this order; the first column that exists and has at least one non-blank value
        /// becomes the category column.
        /// </summary>
        private static readonly string[] CategoryColumns =
        {
            "TaskCategory", "Category", "TaskCategoryName", "CategoryName"
        };

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing session user or one without a role means no signed-in user, so the page
            // ends the response and goes to login.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // A missing, non-numeric, zero or negative User_Id sends the user back to the
            // directory before any data is read.
            if (!int.TryParse(Request.QueryString["User_Id"], out _userId) || _userId <= 0)
            {
                Response.Redirect("FirmDirectoryDetail.aspx", true);
                return;
            }

            // The redirect for an unknown employee is deferred until after the try block, because
            // Response.Redirect with true aborts the thread, and the catch below would otherwise
            // log that abort as an error.
            bool invalidUser = false;

            try
            {
                // The employee row is read on every request, because the header fields are plain
                // strings that are not kept in view state.
                DataTable table = GetUserTable();
                if (table == null || table.Rows.Count == 0)
                {
                    invalidUser = true;
                }
                else
                {
                    LoadUser(table.Rows[0]);

                    // Grids and pickers are bound only on the first request; on postbacks view
                    // state restores them, and handlers or OnPreRender rebind with fresh data.
                    if (!IsPostBack)
                    {
                        BindTasks();
                        BindProjects();
                        // The four bulk pickers share one users query through the _assigneeUsers
                        // cache.
                        FillAssigneeList(ddlBulkUser);
                        FillAssigneeList(ddlBulkLead);
                        FillAssigneeList(ddlBulkCoLead);
                        FillAssigneeList(ddlAssignAllUser);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as a generic toast; the page still renders whatever
                // was bound before the failure.
                _ErrorLog.InsertErrorlog(ex);
                string omsg = "Something went wrong. Please try again.";
                string toster = "toastr.error('" + omsg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "darError", toster, true);
            }
            finally
            {
                // Runs on success and failure alike, so the client-side loader is hidden either
                // way.
                PageLoaderHelper.HidePageLoader(this);
            }

            if (invalidUser)
            {
                Response.Redirect("FirmDirectoryDetail.aspx", true);
            }
        }

        /// <summary>
        /// Rebinds on postbacks that no handler rebound, so the grids show current data. Examples
        /// are a filter postback, or a handler that returned early after a validation toast.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Skips the first request, since Page_Load already bound the grids, and skips when a
            // handler already set _dataRebound.
            if (!IsPostBack || _dataRebound || _userId <= 0)
            {
                return;
            }

            try
            {
                BindTasks();
                BindProjects();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Returns the first table of the employee lookup, or null when the call returns no data
        /// set or an empty one, so Page_Load can treat both as an unknown employee.
        /// </summary>
        private DataTable GetUserTable()
        {
            DataSet dataSet = _UserClass.GetFirmUsersById(_userId);
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return null;
            }

            return dataSet.Tables[0];
        }

        /// <summary>
        /// Copies the name, email and job title into the header fields through Value, so missing or
        /// DBNull columns become empty strings.
        /// </summary>
        private void LoadUser(DataRow row)
        {
            EmpName = Value(row, "User_Name");
            EmpEmail = Value(row, "Email_Id");
            EmpRole = Value(row, "JobTitle");
            EmpInitials = GetInitials(EmpName);

            // The last working day box is seeded only on the first request, so a value the user
            // typed survives postbacks.
            if (!IsPostBack)
            {
                txtLastWorkingDay.Text = row != null && row.Table.Columns.Contains("LastWorkingDay")
                    ? FormatUsDate(row["LastWorkingDay"])
                    : string.Empty;
            }
        }

        /// <summary>
        /// Binds the task repeater for the employee. A null result is replaced with an empty table
        /// so the count and the empty-state row still work.
        /// </summary>
        private void BindTasks()
        {
            DataTable tasks = _ReassignClass.GetAssignedTasks(_userId);
            if (tasks == null)
            {
                tasks = new DataTable();
            }

            // The category column is chosen before BindFilters runs, because BindFilters reads
            // HasCategory and _categoryColumn.
            _categoryColumn = FindCategoryColumn(tasks);
            HasCategory = !string.IsNullOrEmpty(_categoryColumn);

            BindFilters(tasks);

            // DataBind raises rptTasks_ItemDataBound for each row, which fills that row's assignee
            // dropdown.
            rptTasks.DataSource = tasks;
            rptTasks.DataBind();

            CountTasks = tasks.Rows.Count;
            trEmptyTasks.Visible = CountTasks == 0;
        }

        /// <summary>
        /// Splits the employee's project rows into a lead list and a co-lead list, binds each to
        /// its own repeater, and sets the counts and the empty-state rows.
        /// </summary>
        private void BindProjects()
        {
            DataTable projects;
            try
            {
                projects = _ReassignClass.GetLeadCoLeadProjects(_userId);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // A failed query is logged and treated as no projects, so both repeaters show
                // their empty rows.
                projects = new DataTable();
            }

            // Clone copies only the columns, giving two empty tables with the same schema that
            // ImportRow can fill.
            DataTable leadRows = projects.Clone();
            DataTable coLeadRows = projects.Clone();

            // Without a Role column, no row is sorted, and both lists stay empty.
            if (projects.Columns.Contains("Role"))
            {
                foreach (DataRow row in projects.Rows)
                {
                    // The match ignores case and surrounding spaces, so " co-lead " counts as
                    // Co-Lead. Rows whose role is neither value are dropped from both lists.
                    string role = Convert.ToString(row["Role"]).Trim();
                    if (string.Equals(role, "Co-Lead", StringComparison.OrdinalIgnoreCase))
                    {
                        coLeadRows.ImportRow(row);
                    }
                    else if (string.Equals(role, "Lead", StringComparison.OrdinalIgnoreCase))
                    {
                        leadRows.ImportRow(row);
                    }
                }
            }

            rptLeadProjects.DataSource = leadRows;
            rptLeadProjects.DataBind();

            rptCoLeadProjects.DataSource = coLeadRows;
            rptCoLeadProjects.DataBind();

            // Count lead + co-lead rows together.
            CountProjects = leadRows.Rows.Count + coLeadRows.Rows.Count;
            // Each empty-state row shows only when its own list has no rows, so one list can be
            // empty while the other is not.
            trEmptyLeadProjects.Visible = leadRows.Rows.Count == 0;
            trEmptyCoLeadProjects.Visible = coLeadRows.Rows.Count == 0;
        }

        /// <summary>
        /// Fills the task status and category filters from the distinct values that
        /// actually appear on this employee's tasks.
        /// </summary>
        private void BindFilters(DataTable tasks)
        {
            // Selections are read before Items.Clear wipes them. SelectedItem is checked first,
            // because an empty list has no selection.
            string previousStatus = ddlTaskStatus.SelectedItem != null ? ddlTaskStatus.SelectedValue : string.Empty;
            string previousCategory = ddlTaskCategory.SelectedItem != null ? ddlTaskCategory.SelectedValue : string.Empty;

            ddlTaskStatus.Items.Clear();
            // The empty value makes "All Statuses" mean no filter; ResyncTasks treats an empty
            // value as no filter too.
            ddlTaskStatus.Items.Add(new ListItem("All Statuses", string.Empty));
            foreach (string status in DistinctValues(tasks, "Status"))
            {
                ddlTaskStatus.Items.Add(new ListItem(status, status));
            }

            ddlTaskCategory.Items.Clear();
            // The category list is built only when a category column was found. If it yields no
            // values, HasCategory is cleared and the column is hidden.
            if (HasCategory)
            {
                List<string> categories = DistinctValues(tasks, _categoryColumn);
                if (categories.Count == 0)
                {
                    HasCategory = false;
                }
                else
                {
                    ddlTaskCategory.Items.Add(new ListItem("All Categories", string.Empty));
                    foreach (string category in categories)
                    {
                        ddlTaskCategory.Items.Add(new ListItem(category, category));
                    }
                }
            }

            if (!HasCategory)
            {
                ddlTaskCategory.Visible = false;
                thTaskCategory.Visible = false;
            }

            // Keep the previously selected filter values across rebinds/postbacks.
            if (!string.IsNullOrEmpty(previousStatus) && ddlTaskStatus.Items.FindByValue(previousStatus) != null)
            {
                ddlTaskStatus.SelectedValue = previousStatus;
            }
            if (!string.IsNullOrEmpty(previousCategory) && ddlTaskCategory.Items.FindByValue(previousCategory) != null)
            {
                ddlTaskCategory.SelectedValue = previousCategory;
            }
        }

        /// <summary>
        /// Runs once per task row. Header, footer and separator items carry no data row, so they
        /// are skipped.
        /// </summary>
        protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            {
                return;
            }

            TextBox txtDeadline = e.Item.FindControl("txtDeadline") as TextBox;
            if (txtDeadline != null)
            {
                // The repeater binds a DataTable, so each DataItem is a DataRowView. Its Row is
                // passed to Value, which copes with a missing ID column.
                DataRow row = (e.Item.DataItem as DataRowView)?.Row;
                if (row != null)
                {
                    txtDeadline.Attributes["aria-label"] = "Deadline for task " + Value(row, "ID");
                }
            }

            DropDownList ddlAssignee = e.Item.FindControl("ddlAssignee") as DropDownList;
            // Every task row gets its own copy of the assignee list from the cached users table.
            FillAssigneeList(ddlAssignee);
        }

        /// <summary>
        /// For each lead row, fills the reassign dropdown, preselects the current lead and shows
        /// the lead deadline.
        /// </summary>
        protected void rptLeadProjects_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            {
                return;
            }

            DropDownList ddl = e.Item.FindControl("ddlLeadAssignee") as DropDownList;
            FillAssigneeList(ddl);
            // The current lead is this employee, who is left out of the list, so
            // SelectCurrentHolder adds them back as the selected entry.
            SelectCurrentHolder(ddl, DataBinder.Eval(e.Item.DataItem, "Lead"));
            SetDeadline(e.Item, "txtLeadDeadline", DataBinder.Eval(e.Item.DataItem, "LeadDeadline"));
        }

        /// <summary>
        /// Same as the lead handler, but reads the CoLead and CoLeadDeadline columns of each
        /// co-lead row.
        /// </summary>
        protected void rptCoLeadProjects_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
            {
                return;
            }

            DropDownList ddl = e.Item.FindControl("ddlCoLeadAssignee") as DropDownList;
            FillAssigneeList(ddl);
            SelectCurrentHolder(ddl, DataBinder.Eval(e.Item.DataItem, "CoLead"));
            SetDeadline(e.Item, "txtCoLeadDeadline", DataBinder.Eval(e.Item.DataItem, "CoLeadDeadline"));
        }

        /// <summary>
        /// Puts a formatted date into the named TextBox inside a repeater item; an item without
        /// that control is left alone.
        /// </summary>
        private static void SetDeadline(Control container, string id, object raw)
        {
            TextBox txt = container.FindControl(id) as TextBox;
            if (txt != null)
            {
                txt.Text = FormatUsDate(raw);
            }
        }

        /// <summary>
        /// Formats a deadline into the MM/dd/yyyy value the date fields display and post back.
        /// </summary>
        public static string FormatUsDate(object raw)
        {
            // Convert.ToString turns null and DBNull into an empty string, which both branches
            // below skip, so missing dates render as blank.
            string value = Convert.ToString(raw);
            DateTime parsedValue;

            // The invariant culture is tried first, so stored values parse the same way on any
            // server culture. The server's own culture is a fallback for strings the invariant
            // parse rejects.
            if (!string.IsNullOrWhiteSpace(value) &&
                DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedValue))
            {
                // Month and day are zero-padded, so a value the invariant parse reads as month 3,
                // day 5 is shown as 03/05 followed by the four-digit year.
                return parsedValue.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            }

            if (!string.IsNullOrWhiteSpace(value) && DateTime.TryParse(value, out parsedValue))
            {
                return parsedValue.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        /// <summary>
        /// Adds a "Select" item with value 0 and then every user except the employee being
        /// deactivated. Items are appended without clearing, so the caller passes a list that is
        /// empty or meant to be added to.
        /// </summary>
        private void FillAssigneeList(DropDownList assignee)
        {
            if (assignee == null)
            {
                return;
            }

            // The users query runs at most once per request, however many dropdowns the repeaters
            // create.
            if (_assigneeUsers == null)
            {
                DataSet ds = _CommonClass.GetUsersDDL();
                _assigneeUsers = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            }

            // Value "0" is the no-choice sentinel; every handler rejects an assignee id that is
            // not above zero.
            assignee.Items.Add(new ListItem("Select", "0"));
            foreach (DataRow row in _assigneeUsers.Rows)
            {
                string id = Value(row, "Id");
                long parsedId;
                // Ids that do not parse as a number are skipped, and the employee's own id is left
                // out, so work cannot be reassigned to the same person.
                if (long.TryParse(id, out parsedId) && parsedId != _userId)
                {
                    assignee.Items.Add(new ListItem(Value(row, "Name"), id));
                }
            }
        }

        /// <summary>
        /// Shows who holds a project role now. A blank name or "-" selects "Select". Otherwise an
        /// item with the employee's id is selected, carrying the holder name from the data row.
        /// </summary>
        private void SelectCurrentHolder(DropDownList assignee, object rawName)
        {
            if (assignee == null)
            {
                return;
            }

            string name = Convert.ToString(rawName).Trim();
            if (string.IsNullOrEmpty(name) || name == "-")
            {
                assignee.SelectedIndex = 0;
                return;
            }

            // The holder is taken to be this employee, since these rows come from the employee's
            // own lead and co-lead projects.
            string value = _userId.ToString(CultureInfo.InvariantCulture);
            ListItem item = assignee.Items.FindByValue(value);
            if (item == null)
            {
                item = new ListItem(name, value);
                // The item goes at index 1, right after "Select", so the current holder appears at
                // the top of the list. In an empty list it goes at index 0.
                assignee.Items.Insert(assignee.Items.Count > 0 ? 1 : 0, item);
            }
            else
            {
                item.Text = name;
            }

            assignee.SelectedValue = value;
        }

        /// <summary>
        /// Bulk task reassignment. Reads the selected task ids from hfBulkIds, assigns them all to
        /// the chosen user, then reads every task back to confirm.
        /// </summary>
        protected void btnBulkSave_Click(object sender, EventArgs e)
        {
            try
            {
                List<long> taskIds = new List<long>();
                // Ids are trimmed, must be positive and are deduplicated, so " 12,7,12,,x" yields
                // 12 and 7.
                foreach (string raw in (hfBulkIds.Value ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    long id;
                    if (long.TryParse(raw.Trim(), out id) && id > 0 && !taskIds.Contains(id))
                    {
                        taskIds.Add(id);
                    }
                }

                if (taskIds.Count == 0)
                {
                    ShowToast("darBulkNoSelection", "Please select at least one record.", false);
                    // Validation failures reopen the bulk modal from client script, because the
                    // postback rendered the page with it closed.
                    ReopenBulkModal();
                    return;
                }

                long assigneeId;
                if (!long.TryParse(ddlBulkUser.SelectedValue, out assigneeId) || assigneeId <= 0)
                {
                    ShowToast("darBulkNoUser", "Please select a user.", false);
                    ReopenBulkModal();
                    return;
                }

                string assigneeName = ddlBulkUser.SelectedItem != null ? ddlBulkUser.SelectedItem.Text : string.Empty;
                // A null deadline asks the update to change only the assignee.
                _ProjectClass.BulkAssigneeUpdate(taskIds, assigneeId, assigneeName, null);

                // Cleared before the check, so the ids are not posted again even when the check
                // below fails.
                hfBulkIds.Value = string.Empty;

                foreach (long taskId in taskIds)
                {
                    // Stops at the first task whose stored assignee differs from the choice; any
                    // tasks already checked are left as written.
                    if (!TaskAssignmentMatches(taskId, assigneeId, null))
                    {
                        ShowToast("darBulkNotSaved", "The update was not saved. Please try again.", false);
                        ResyncTasks();
                        return;
                    }
                }

                ShowToast("darBulkSaved", "Bulk task assigned successfully.", true);
                ResyncTasks();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ShowToast("darBulkError", "Unable to update the tasks. Please try again.", false);
                ResyncTasks();
            }
        }

        // "Assign all work" - reassigns every row the employee still has open, split by
        // kind: task assignee rows go to the task bulk-update, lead/co-lead rows go to
        // their project procedure with the correct IsLead/IsCoLead flag.
        protected void btnAssignAll_Click(object sender, EventArgs e)
        {
            try
            {
                long assigneeId;
                if (!long.TryParse(ddlAssignAllUser.SelectedValue, out assigneeId) || assigneeId <= 0)
                {
                    ShowToast("darAssignAllNoUser", "Please select a user.", false);
                    return;
                }

                string assigneeName = ddlAssignAllUser.SelectedItem != null ? ddlAssignAllUser.SelectedItem.Text : string.Empty;

                // ParseIds drops blanks, non-numbers, non-positive values and duplicates from each
                // list.
                List<long> taskIds = ParseIds(hfAssignAllTaskIds.Value);
                List<long> leadIds = ParseIds(hfAssignAllLeadIds.Value);
                List<long> coLeadIds = ParseIds(hfAssignAllCoLeadIds.Value);

                if (taskIds.Count == 0 && leadIds.Count == 0 && coLeadIds.Count == 0)
                {
                    ShowToast("darAssignAllNothing", "There is nothing to assign.", false);
                    return;
                }

                // Tasks are written and verified first, then lead projects, then co-lead projects.
                // A failed check returns at once, so any later group is not written.
                if (taskIds.Count > 0)
                {
                    _ProjectClass.BulkAssigneeUpdate(taskIds, assigneeId, assigneeName, null);
                    foreach (long taskId in taskIds)
                    {
                        if (!TaskAssignmentMatches(taskId, assigneeId, null))
                        {
                            ShowToast("darAssignAllTasksNotSaved", "The update was not saved. Please try again.", false);
                            ResyncTasks();
                            return;
                        }
                    }
                }

                if (leadIds.Count > 0)
                {
                    // The first five values after the id list carry the lead change: update flag,
                    // user id, user name, deadline flag and deadline. The last five carry the
                    // co-lead change. Here only the lead user is set, and no deadline.
                    int leadRows = _ProjectClass.BulkUpdateLeadCoLead(leadIds, true, assigneeId, assigneeName, false, (DateTime?)null, false, (long?)null, null, false, (DateTime?)null);
                    // A write is treated as failed when it reports no affected rows, or when any
                    // project reads back with a different lead id. The deadline check is off, so
                    // DateTime.MinValue is never compared.
                    if (leadRows <= 0 || !ProjectsMatch(leadIds, true, true, assigneeId, false, DateTime.MinValue))
                    {
                        ShowToast("darAssignAllLeadNotSaved", "The update was not saved. Please try again.", false);
                        ResyncTasks();
                        return;
                    }
                }

                if (coLeadIds.Count > 0)
                {
                    // Mirror of the lead call, with the lead half switched off and only the
                    // co-lead user set.
                    int coLeadRows = _ProjectClass.BulkUpdateLeadCoLead(coLeadIds, false, (long?)null, null, false, (DateTime?)null, true, assigneeId, assigneeName, false, (DateTime?)null);
                    if (coLeadRows <= 0 || !ProjectsMatch(coLeadIds, false, true, assigneeId, false, DateTime.MinValue))
                    {
                        ShowToast("darAssignAllCoLeadNotSaved", "The update was not saved. Please try again.", false);
                        ResyncTasks();
                        return;
                    }
                }

                // The hidden id lists are cleared only after every group is verified, so a failed
                // run keeps the ids in place for another try.
                hfAssignAllTaskIds.Value = string.Empty;
                hfAssignAllLeadIds.Value = string.Empty;
                hfAssignAllCoLeadIds.Value = string.Empty;

                ShowToast("darAssignAllSaved", "All work assigned successfully.", true);
                ResyncTasks();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ShowToast("darAssignAllError", "Unable to assign the work. Please try again.", false);
                ResyncTasks();
            }
        }

        // A single row's edit panel posts back as "taskId|mode|value|userName". mode is
        // "assignee" (value is the user id) or "deadline" (value is an MM/dd/yyyy date).
        protected void btnRowUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                string payload = hfRowUpdate.Value ?? string.Empty;
                string[] parts = payload.Split('|');
                string[] trimmed = new string[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    trimmed[i] = (parts[i] ?? string.Empty).Trim();
                }

                long taskId;
                if (trimmed.Length < 3 || !long.TryParse(trimmed[0], out taskId) || taskId <= 0)
                {
                    ShowToast("darRowUpdateInvalid", "Unable to update the task. Please try again.", false);
                    return;
                }

                long? assigneeId = null;
                string assigneeName = null;
                DateTime? deadline = null;

                // For "42|assignee|17|Name", task 42 goes to user 17 and the display name is
                // "Name". The fourth part is optional and defaults to empty.
                if (trimmed[1] == "assignee")
                {
                    long parsedAssigneeId;
                    if (!long.TryParse(trimmed[2], out parsedAssigneeId) || parsedAssigneeId <= 0)
                    {
                        ShowToast("darRowUpdateUser", "Please select a user.", false);
                        return;
                    }
                    assigneeId = parsedAssigneeId;
                    assigneeName = trimmed.Length > 3 ? trimmed[3] : string.Empty;
                }
                else if (trimmed[1] == "deadline")
                {
                    DateTime parsedDeadline;
                    // Only month/day/year with a four-digit year is accepted, with or without zero
                    // padding. Any other layout shows the deadline toast and changes nothing.
                    if (!DateTime.TryParseExact(trimmed[2], new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDeadline))
                    {
                        ShowToast("darRowUpdateDeadline", "Please enter a valid Deadline.", false);
                        return;
                    }
                    deadline = parsedDeadline;
                }
                else
                {
                    ShowToast("darRowUpdateInvalid", "Unable to update the task. Please try again.", false);
                    return;
                }

                // Exactly one of assigneeId and deadline is non-null here, so the update changes
                // either the user or the deadline of this one task.
                _ProjectClass.BulkAssigneeUpdate(new List<long> { taskId }, assigneeId, assigneeName, deadline);
                hfRowUpdate.Value = string.Empty;

                // TaskAssignmentMatches checks the deadline when one was sent and the assignee
                // otherwise, which matches the single field this request changed.
                if (TaskAssignmentMatches(taskId, assigneeId, deadline))
                {
                    ShowToast("darRowUpdateSaved", "Task updated successfully.", true);
                    ResyncTasks();
                }
                else
                {
                    ShowToast("darRowUpdateNone", "The update was not saved. Please try again.", false);
                    ResyncTasks();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ShowToast("darRowUpdateError", "Unable to update the task. Please try again.", false);
                ResyncTasks();
            }
        }

        // A single project row's edit panel posts back as "projectId|mode|userId|userName|deadline",
        // where mode is "lead" or "co-lead". Either the user or the deadline may be blank, but
        // not both.
        protected void btnProjectUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                string[] parts = (hfProjectUpdate.Value ?? string.Empty).Split('|');
                string[] trimmed = new string[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    trimmed[i] = (parts[i] ?? string.Empty).Trim();
                }

                long projectId;
                if (trimmed.Length < 5 || !long.TryParse(trimmed[0], out projectId) || projectId <= 0)
                {
                    ShowToast("darProjectUpdateInvalid", "Unable to update the project. Please try again.", false);
                    return;
                }

                string mode = (trimmed[1] ?? string.Empty).Trim().ToLowerInvariant();
                if (mode != "lead" && mode != "co-lead")
                {
                    ShowToast("darProjectUpdateInvalid", "Unable to update the project. Please try again.", false);
                    return;
                }

                string assigneeName = (trimmed[3] ?? string.Empty).Trim();
                long parsedAssigneeId;
                // A user counts only with a positive id and a non-empty name. Otherwise the id is
                // forced to 0, so a half-filled picker is treated as no user change.
                bool hasAssignee = long.TryParse(trimmed[2], out parsedAssigneeId) && parsedAssigneeId > 0 && assigneeName.Length > 0;
                if (!hasAssignee)
                {
                    parsedAssigneeId = 0;
                }

                string deadlineText = (trimmed[4] ?? string.Empty).Trim();
                DateTime parsedDeadline = DateTime.MinValue;
                bool hasDeadline = deadlineText.Length > 0;
                // A blank deadline means no deadline change; text that fails the month/day/year
                // parse stops the request with a toast instead of being ignored.
                if (hasDeadline && !DateTime.TryParseExact(deadlineText, new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedDeadline))
                {
                    ShowToast("darProjectBadDate", "Please enter a valid deadline (MM/dd/yyyy).", false);
                    return;
                }

                // With neither a user nor a deadline there is nothing to write, so the request
                // stops before calling the update.
                if (!hasAssignee && !hasDeadline)
                {
                    ShowToast("darProjectNothing", "Please select a new assignee or enter a deadline.", false);
                    return;
                }

                bool isLead = mode == "lead";
                // Only the half of the argument list for the chosen role gets values; the other
                // half is all false and null, so that role's columns are left unchanged.
                int affectedRows = isLead
                    ? _ProjectClass.BulkUpdateLeadCoLead(
                        new List<long> { projectId },
                        hasAssignee, hasAssignee ? parsedAssigneeId : (long?)null, hasAssignee ? assigneeName : null,
                        hasDeadline, hasDeadline ? parsedDeadline : (DateTime?)null,
                        false, (long?)null, null, false, (DateTime?)null)
                    : _ProjectClass.BulkUpdateLeadCoLead(
                        new List<long> { projectId },
                        false, (long?)null, null, false, (DateTime?)null,
                        hasAssignee, hasAssignee ? parsedAssigneeId : (long?)null, hasAssignee ? assigneeName : null,
                        hasDeadline, hasDeadline ? parsedDeadline : (DateTime?)null);

                // The save is confirmed only when rows were affected and the read-back project
                // matches each part that was requested.
                if (affectedRows <= 0 || !ProjectUpdateMatches(projectId, isLead, hasAssignee, parsedAssigneeId, hasDeadline, parsedDeadline))
                {
                    ShowToast("darProjectNotSaved", "The update was not saved. Please try again.", false);
                    ResyncProjects();
                    return;
                }

                ShowToast("darProjectSaved", isLead ? "Project lead updated successfully." : "Project co-lead updated successfully.", true);
                // Set before ResyncProjects so the rebind can flag this project row on the client;
                // the failure paths leave it unset.
                _markUpdatedProjectId = projectId.ToString(CultureInfo.InvariantCulture);
                ResyncProjects();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ShowToast("darProjectError", "Unable to update the project. Please try again.", false);
                ResyncProjects();
            }
        }

        /// <summary>
        /// Verifies a project row update by reading the project back and comparing the
        /// lead or co-lead user and deadline columns with what was requested.
        /// </summary>
        private bool ProjectUpdateMatches(long projectId, bool isLead, bool hasAssignee, long assigneeId, bool hasDeadline, DateTime deadline)
        {
            try
            {
                // GetProjectsById takes an int, so ids outside 1..int.MaxValue fail the check here
                // instead of overflowing the cast.
                if (projectId <= 0 || projectId > int.MaxValue)
                {
                    return false;
                }

                DataSet projectDs = _ProjectClass.GetProjectsById((int)projectId);
                if (projectDs == null || projectDs.Tables.Count == 0 || projectDs.Tables[0].Rows.Count == 0)
                {
                    return false;
                }

                DataRow row = projectDs.Tables[0].Rows[0];
                // The role chooses the column pair, so a co-lead check never reads the lead
                // columns.
                string idColumn = isLead ? "ProjectLeadID" : "ProjectCoLeadID";
                string dateColumn = isLead ? "LeadDeadline" : "CoLeadDeadline";

                // Each part is compared only when it was requested, so a deadline-only update
                // passes whoever the stored user is.
                if (hasAssignee)
                {
                    long storedId;
                    if (!long.TryParse(Convert.ToString(row[idColumn]), out storedId) || storedId != assigneeId)
                    {
                        return false;
                    }
                }

                if (hasDeadline)
                {
                    DateTime storedDeadline;
                    // Only the calendar day is compared; a time stored with the deadline does not
                    // fail the check. An empty or unparseable stored value fails it.
                    if (!DateTime.TryParse(Convert.ToString(row[dateColumn]), out storedDeadline) || storedDeadline.Date != deadline.Date)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any read error counts as not saved, so the handler shows the not-saved toast
                // instead of the generic error.
                _ErrorLog.InsertErrorlog(ex);
                return false;
            }
        }

        // Rebinds every grid after a project update so the user sees the current state,
        // then brings the Projects tab back up and, when known, flags the updated row.
        private void ResyncProjects()
        {
            // Marked first, so OnPreRender skips its own rebind for this postback.
            _dataRebound = true;
            BindProjects();
            BindTasks();

            string markScript = string.Empty;
            if (!string.IsNullOrEmpty(_markUpdatedProjectId))
            {
                // The project id is a number formatted as a string, so it can go straight into the
                // script literal. It is cleared so a second resync in the same request does not
                // flag the row again.
                markScript = " if (window.darMarkRowUpdated) { window.darMarkRowUpdated('" + _markUpdatedProjectId + "'); }";
                _markUpdatedProjectId = null;
            }

            // Wrapped in a jQuery ready callback and guarded on the window functions, so the tab
            // switch runs after the page scripts load and does nothing if they are absent.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "darProjectTab",
                "$(function () { if (window.darActivateTab) { window.darActivateTab('projects'); }" + markScript + " });", true);
        }

        /// <summary>
        /// Bulk project update. hfBulkLeadIds and hfBulkCoLeadIds hold the checked rows of each
        /// list, and hfBulkLeadValues holds the six optional new values in pipe order.
        /// </summary>
        protected void btnBulkLeadSave_Click(object sender, EventArgs e)
        {
            try
            {
                List<long> leadIds = ParseIds(hfBulkLeadIds.Value);
                List<long> coLeadIds = ParseIds(hfBulkCoLeadIds.Value);

                // LeadUserId|LeadUserName|LeadDeadline|CoLeadUserId|CoLeadUserName|CoLeadDeadline - all optional.
                string[] parts = (hfBulkLeadValues.Value ?? string.Empty).Split('|');
                // ValueAt returns empty for parts beyond the end, so a payload with fewer than six
                // parts leaves the missing fields unset.
                string leadUserIdText = ValueAt(parts, 0);
                string leadUserNameText = ValueAt(parts, 1);
                string leadDeadlineText = ValueAt(parts, 2);
                string coLeadUserIdText = ValueAt(parts, 3);
                string coLeadUserNameText = ValueAt(parts, 4);
                string coLeadDeadlineText = ValueAt(parts, 5);

                long parsedLeadId;
                // As for a single project, a user change needs both a positive id and a name;
                // otherwise the id is reset to 0.
                bool wantsLead = long.TryParse(leadUserIdText, out parsedLeadId) && parsedLeadId > 0 && leadUserNameText.Length > 0;
                if (!wantsLead)
                {
                    parsedLeadId = 0;
                }

                long parsedCoLeadId;
                bool wantsCoLead = long.TryParse(coLeadUserIdText, out parsedCoLeadId) && parsedCoLeadId > 0 && coLeadUserNameText.Length > 0;
                if (!wantsCoLead)
                {
                    parsedCoLeadId = 0;
                }

                DateTime parsedLeadDate = DateTime.MinValue;
                bool wantsLeadDate = leadDeadlineText.Length > 0;
                // A lead deadline that is present but badly formed stops the whole request before
                // anything is written, even if the co-lead values are valid.
                if (wantsLeadDate && !DateTime.TryParseExact(leadDeadlineText, new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedLeadDate))
                {
                    ShowToast("darBulkLeadBadDate", "Please enter a valid lead deadline (MM/dd/yyyy).", false);
                    ReopenLeadModal();
                    return;
                }

                DateTime parsedCoLeadDate = DateTime.MinValue;
                bool wantsCoLeadDate = coLeadDeadlineText.Length > 0;
                if (wantsCoLeadDate && !DateTime.TryParseExact(coLeadDeadlineText, new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedCoLeadDate))
                {
                    ShowToast("darBulkCoLeadBadDate", "Please enter a valid co-lead deadline (MM/dd/yyyy).", false);
                    ReopenLeadModal();
                    return;
                }

                // At least one of the four values must be set, or the modal reopens with a toast.
                if (!wantsLead && !wantsLeadDate && !wantsCoLead && !wantsCoLeadDate)
                {
                    ShowToast("darBulkLeadNothing", "Please select at least one field to update.", false);
                    ReopenLeadModal();
                    return;
                }

                // A lead value with no checked lead rows is rejected instead of silently skipped;
                // the co-lead check below works the same way.
                if ((wantsLead || wantsLeadDate) && leadIds.Count == 0)
                {
                    ShowToast("darBulkLeadNoRows", "Select at least one row where this user is Project Lead.", false);
                    ReopenLeadModal();
                    return;
                }

                if ((wantsCoLead || wantsCoLeadDate) && coLeadIds.Count == 0)
                {
                    ShowToast("darBulkCoLeadNoRows", "Select at least one row where this user is Project Co-Lead.", false);
                    ReopenLeadModal();
                    return;
                }

                // Lead rows are written and verified before co-lead rows; a lead failure returns
                // before the co-lead write is tried.
                if (leadIds.Count > 0 && (wantsLead || wantsLeadDate))
                {
                    int affectedRows = _ProjectClass.BulkUpdateLeadCoLead(
                        leadIds,
                        wantsLead, wantsLead ? parsedLeadId : (long?)null, wantsLead ? leadUserNameText : null,
                        wantsLeadDate, wantsLeadDate ? parsedLeadDate : (DateTime?)null,
                        false, (long?)null, null, false, (DateTime?)null);
                    // Every lead project is read back, and both the user and the deadline are
                    // compared where requested.
                    if (affectedRows <= 0 || !ProjectsMatch(leadIds, true, wantsLead, parsedLeadId, wantsLeadDate, parsedLeadDate))
                    {
                        ShowToast("darBulkLeadNotSaved", "The update was not saved. Please try again.", false);
                        ResyncProjects();
                        return;
                    }
                }

                if (coLeadIds.Count > 0 && (wantsCoLead || wantsCoLeadDate))
                {
                    int affectedRows = _ProjectClass.BulkUpdateLeadCoLead(
                        coLeadIds,
                        false, (long?)null, null, false, (DateTime?)null,
                        wantsCoLead, wantsCoLead ? parsedCoLeadId : (long?)null, wantsCoLead ? coLeadUserNameText : null,
                        wantsCoLeadDate, wantsCoLeadDate ? parsedCoLeadDate : (DateTime?)null);
                    if (affectedRows <= 0 || !ProjectsMatch(coLeadIds, false, wantsCoLead, parsedCoLeadId, wantsCoLeadDate, parsedCoLeadDate))
                    {
                        ShowToast("darBulkCoLeadNotSaved", "The update was not saved. Please try again.", false);
                        ResyncProjects();
                        return;
                    }
                }

                // The three hidden fields are cleared only when both groups succeeded.
                hfBulkLeadIds.Value = string.Empty;
                hfBulkCoLeadIds.Value = string.Empty;
                hfBulkLeadValues.Value = string.Empty;

                string msg = wantsLead && wantsCoLead
                    ? "Lead/Co-Lead updated successfully."
                    : (wantsCoLead ? "Project co-lead updated successfully." : "Project lead updated successfully.");
                ShowToast("darBulkLeadSaved", msg, true);
                ResyncProjects();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ShowToast("darBulkLeadError", "Unable to update the selected records. Please try again.", false);
                ResyncProjects();
            }
        }

        /// <summary>
        /// Returns the trimmed part at the index, or an empty string when the array is too short.
        /// </summary>
        private static string ValueAt(string[] parts, int index)
        {
            if (index >= parts.Length)
            {
                return string.Empty;
            }
            return (parts[index] ?? string.Empty).Trim();
        }

        /// <summary>
        /// Parses a comma-separated id list. Blanks, non-numbers, zero and negatives are dropped,
        /// and duplicates keep their first position, so "5, 3,5,-1" gives 5 and 3.
        /// </summary>
        private static List<long> ParseIds(string raw)
        {
            List<long> ids = new List<long>();
            foreach (string part in (raw ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                long id;
                if (long.TryParse(part.Trim(), out id) && id > 0 && !ids.Contains(id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        /// <summary>
        /// True only when every project matches. It stops at the first mismatch, and an empty list
        /// returns true.
        /// </summary>
        private bool ProjectsMatch(List<long> projectIds, bool isLead, bool hasAssignee, long assigneeId, bool hasDeadline, DateTime deadline)
        {
            foreach (long projectId in projectIds)
            {
                if (!ProjectUpdateMatches(projectId, isLead, hasAssignee, assigneeId, hasDeadline, deadline))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reopens the lead/co-lead modal on the client after a validation failure; the guard skips
        /// it when the element is not on the page.
        /// </summary>
        private void ReopenLeadModal()
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "darLeadReopen",
                "var m=document.getElementById('darLeadModal'); if (m) { m.classList.add('is-open'); m.setAttribute('aria-hidden','false'); }", true);
        }

        /// <summary>
        /// Rebinds tasks, then projects, after a task change and marks the request as rebound so
        /// OnPreRender does not repeat the work.
        /// </summary>
        private void ResyncTasks()
        {
            _dataRebound = true;
            BindTasks();
            BindProjects();

            // The search box and filter dropdowns survive the postback, but the repeater renders
            // every row. When any filter is set, the client filter runs again to hide the
            // non-matching rows.
            bool hasFilter = !string.IsNullOrEmpty(txtTaskSearch.Text)
                || (ddlTaskStatus.SelectedItem != null && !string.IsNullOrEmpty(ddlTaskStatus.SelectedValue))
                || (ddlTaskCategory.SelectedItem != null && !string.IsNullOrEmpty(ddlTaskCategory.SelectedValue));
            if (hasFilter)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "darRowFilter", "if (window.darFilterTasks) { window.darFilterTasks(); }", true);
            }
        }

        /// <summary>
        /// Verifies the write actually landed by reading the task back and comparing
        /// the deadline or the assigned user with what was requested.
        /// </summary>
        private bool TaskAssignmentMatches(long taskId, long? userId, DateTime? deadline)
        {
            try
            {
                if (taskId <= 0 || taskId > int.MaxValue)
                {
                    return false;
                }

                DataSet taskDs = _TaskClass.GetTaskByTaskID((int)taskId);
                if (taskDs == null || taskDs.Tables.Count == 0 || taskDs.Tables[0].Rows.Count == 0)
                {
                    return false;
                }

                DataRow row = taskDs.Tables[0].Rows[0];

                // A deadline takes priority, so a request with both values checks only the
                // deadline. Only the calendar day is compared.
                if (deadline.HasValue)
                {
                    return Convert.ToDateTime(row["deadline"]).Date == deadline.Value.Date;
                }

                if (userId.HasValue)
                {
                    // Compares the stored AssignUserID with the requested user; a DBNull value
                    // throws in Convert and lands in the catch as false.
                    return Convert.ToInt64(row["AssignUserID"]) == userId.Value;
                }

                return false;
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                return false;
            }
        }

        /// <summary>
        /// Reopens the bulk task modal, keyed separately from the lead modal so both scripts can
        /// register in the same response.
        /// </summary>
        private void ReopenBulkModal()
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "darBulkReopen",
                "var m=document.getElementById('darBulkAssignModal'); if (m) { m.classList.add('is-open'); m.setAttribute('aria-hidden','false'); }", true);
        }

        /// <summary>
        /// Saves the employee's last working day and, on success, returns to the directory after
        /// two seconds.
        /// </summary>
        protected void btnSaveConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                string lwd = (txtLastWorkingDay.Text ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(lwd))
                {
                    const string requiredMsg = "Please enter last working day for inactive status.";
                    // Each script calls hidePageLoader first, since the client shows the loader
                    // when this button is clicked.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "darLwdRequired", "hidePageLoader(); toastr.error('" + requiredMsg + "');", true);
                    return;
                }

                DateTime parsed;
                // Accepts the same month/day/year forms as the deadline fields; anything else is
                // rejected before any write.
                if (!DateTime.TryParseExact(lwd, new[] { "MM/dd/yyyy", "M/d/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                {
                    const string invalidMsg = "Please enter a valid last working day.";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "darLwdInvalid", "hidePageLoader(); toastr.error('" + invalidMsg + "');", true);
                    return;
                }

                // The date is written back as zero-padded MM/dd/yyyy, so "3/5/yyyy" and
                // "03/05/yyyy" are stored the same way.
                _UserClass.UpdateLastWorkingDay(_userId, parsed.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));

                const string successMsg = "Last working day saved successfully.";
                // The toast shows first and the browser leaves for the directory after 2000
                // milliseconds, so the user has time to read it.
                string script = "hidePageLoader(); toastr.success('" + successMsg + "'); setTimeout(function () { window.location.href = 'FirmDirectoryDetail.aspx'; }, 2000);";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "darDeactivated", script, true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string omsg = "Something went wrong. Please try again.";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "darDeactivateError", "hidePageLoader(); toastr.error('" + omsg + "');", true);
            }
        }

        /// <summary>
        /// Registers a toastr toast under its own key. Different keys let several toasts register
        /// in one response, while a repeated key in the same request registers only once.
        /// </summary>
        private void ShowToast(string key, string message, bool success)
        {
            // Single quotes are backslash-escaped, because the message is placed inside a
            // single-quoted JavaScript string.
            string safeMessage = (message ?? string.Empty).Replace("'", "\\'");
            string toast = success
                ? "if (window.toastr) { toastr.success('" + safeMessage + "'); }"
                : "if (window.toastr) { toastr.error('" + safeMessage + "'); }";
            ScriptManager.RegisterStartupScript(this, this.GetType(), key, toast, true);
        }

        /// <summary>
        /// Returns the HTML-encoded category text for a bound item. It returns empty when the item
        /// is not a DataRow, no category column is in use, or the row's table lacks that column.
        /// </summary>
        protected string GetCategoryValue(object dataItem)
        {
            DataRow row = dataItem as DataRow;
            if (row == null || !HasCategory || string.IsNullOrEmpty(_categoryColumn) || !row.Table.Columns.Contains(_categoryColumn))
            {
                return string.Empty;
            }

            return HttpUtility.HtmlEncode(Convert.ToString(row[_categoryColumn]));
        }

        /// <summary>
        /// Maps a task status to a pill CSS class by substring, checked in order. "Reopened" hits
        /// "open" first, "On Hold" is pending, "Completed" is on track, and unknown or empty
        /// statuses become draft.
        /// </summary>
        protected string GetPillClass(object status)
        {
            string compact = Convert.ToString(status).Trim().ToLowerInvariant();
            if (compact.Contains("open")) { return "dar-pill--open"; }
            if (compact.Contains("progress")) { return "dar-pill--progress"; }
            if (compact.Contains("pending") || compact.Contains("hold")) { return "dar-pill--pending"; }
            if (compact.Contains("complete") || compact.Contains("closed") || compact.Contains("done") || compact.Contains("approve")) { return "dar-pill--ontrack"; }
            if (compact.Contains("reject") || compact.Contains("cancel")) { return "dar-pill--inactive"; }
            return "dar-pill--draft";
        }

        /// <summary>
        /// Returns the first name in CategoryColumns that exists and has a non-blank value in at
        /// least one row, or null. A column that exists but is empty is passed over for the next
        /// candidate.
        /// </summary>
        private static string FindCategoryColumn(DataTable tasks)
        {
            if (tasks == null)
            {
                return null;
            }

            foreach (string candidate in CategoryColumns)
            {
                if (tasks.Columns.Contains(candidate))
                {
                    bool hasValues = tasks.Rows.Cast<DataRow>().Any(row => !string.IsNullOrWhiteSpace(Convert.ToString(row[candidate])));
                    if (hasValues)
                    {
                        return candidate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the trimmed, non-empty values of a column, deduplicated ignoring case with the
        /// first spelling kept, and sorted ignoring case. "Open", "open ", "Closed" gives "Closed",
        /// "Open". A missing column gives an empty list.
        /// </summary>
        private static List<string> DistinctValues(DataTable table, string column)
        {
            List<string> values = new List<string>();
            if (table == null || string.IsNullOrEmpty(column) || !table.Columns.Contains(column))
            {
                return values;
            }

            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow row in table.Rows)
            {
                string value = Convert.ToString(row[column]).Trim();
                if (!string.IsNullOrEmpty(value) && seen.Add(value))
                {
                    values.Add(value);
                }
            }

            return values.OrderBy(v => v, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Reads a column as a string, returning empty for a null row, a missing column or DBNull,
        /// so callers never need their own checks.
        /// </summary>
        private static string Value(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value)
            {
                return string.Empty;
            }

            return Convert.ToString(row[column]);
        }

        /// <summary>
        /// Builds avatar initials. Two or more words give the first letter of the first two, so
        /// "alpha beta gamma" becomes "AB". One word gives up to its first two letters, so "x"
        /// becomes "X" and "alpha" becomes "AL".
        /// </summary>
        private static string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }

            // Splitting only on spaces with empties removed means at least one part exists, since
            // blank names returned above.
            string[] parts = name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                return (parts[0].Substring(0, 1) + parts[1].Substring(0, 1)).ToUpperInvariant();
            }

            return parts[0].Substring(0, Math.Min(2, parts[0].Length)).ToUpperInvariant();
        }
    }
}
