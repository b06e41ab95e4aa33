/*
 * Serves a half-month timesheet page for one employee: it draws an editable grid of client and
 * task rows against each day, saves hours and descriptions, and submits the period for approval or
 * withdraws it. Each request takes an anchor date from CalculatedDate. GetDateRange turns it into
 * days 1–15 or 16 to month end, FetchTimesheetData loads that period's entries and status into
 * view state, and GenerateTimesheet rebuilds the grid into phTimesheet. The grid's controls are
 * created in code, so Page_Load recreates them with the same IDs on every postback before button
 * handlers read them back with FindControl. Server buttons check BlockIfTimesheetLocked against
 * the live status, while the static page methods called from script check EnsureTimesheetEditable,
 * and a stopwatch, favorites, period copy, withdrawal and spreadsheet export all work on the
 * employee selected in ddlEmployee.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Script.Services;
using ElreDor.Classes;
using OfficeOpenXml;




namespace ElreDor.Timesheet
{
    [ScriptService]
    public partial class Timesheet : System.Web.UI.Page
    {
        private readonly string connectionString = DbConfig.GetConnectionString();
        private string ErrorMessageForBusiness = "Description is required for Business Development task.";
        readonly UserClass _userClass = new UserClass();
        readonly TimeSheetClass _timeSheetClass = new TimeSheetClass();
        SendMail _SendMail = new SendMail();
        /// <summary>
        /// Per-request date state: NewDate anchors the displayed half-month and is read by
        /// GetDateRange, which sets PDate and NDate to the days just outside the range. The page
        /// object is new on each request, so Page_Load restores NewDate from CalculatedDate, and
        /// the navigation handlers write CalculatedDate to carry a new anchor to later requests.
        /// </summary>
        DateTime NewDate, PDate, NDate;
        protected int ServerElapsedMilliseconds;
        /// <summary>
        /// Holidays of the displayed range, keyed by date without time and filled by
        /// GenerateTimesheet; MarkHolidayCell does nothing while it is empty, and IsLeaveOrHoliday
        /// then falls back to one query per date.
        /// </summary>
        private Dictionary<DateTime, string> _holidayByDate = new Dictionary<DateTime, string>();

        private int checkhours;



        protected void Page_Load(object sender, EventArgs e)
        {
            // No session user or an empty role sends the browser to the login page; Redirect with
            // true ends the response, so nothing below runs for that request.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // CalculatedDate carries the period anchor between requests; when it is blank, as on a
            // first visit, or cannot be parsed under the current culture, today's date picks the
            // period.
            if (string.IsNullOrWhiteSpace(CalculatedDate.Text))
            {
                NewDate = DateTime.Now;
            }
            else if (!DateTime.TryParse(CalculatedDate.Text, out NewDate))
            {
                NewDate = DateTime.Now;
            }

            GenericHelper.SetEmployeeDropdownEnabled(ddlEmployee);

            // First load only: the employee dropdown must be bound and SetSelectedUser run before
            // the stopwatch and grid loads, because both read ddlEmployee.SelectedValue to decide
            // whose data to show.
            if (!IsPostBack)
            {

                // hfUserId keeps the signed-in user's own ID, even when ddlEmployee ends up
                // showing someone else.
                hfUserId.Value = SessionState._User.UserId.ToString();

                string _loggedIdentityEmail = SessionState._User.Email.ToString();

                // EmployeeID is filled from the lookup by the signed-in email; a null result
                // leaves the box as it was, and later saves pass this text as the entry's employee
                // field.
                if (!string.IsNullOrEmpty(_loggedIdentityEmail))
                {
                    string _employeeId = _timeSheetClass.GetUserByEmail(_loggedIdentityEmail);
                    if (_employeeId != null)
                    {
                        EmployeeID.Text = _employeeId;
                    }
                }

                LoadClients();
                LoadTasks();

                GenericHelper.BindUserDropdown(ddlEmployee);

                SetSelectedUser();


                HtmlGenericControl deleteButton = new HtmlGenericControl("button");
                deleteButton.Attributes["type"] = "button";
                deleteButton.Attributes["class"] = "btn btn-danger btn-sm";
                deleteButton.Attributes["onclick"] = "deleteRow(this)";
                deleteButton.InnerHtml = "🗑";


                LoadStopwatchTrackingData();
                LoadTimesheet();
            }
            else
            {
                // PostBack: rebuild the rows from view state
                DataTable existingData = this.ViewState["TimeSheetData"] as DataTable;
                // The grid's controls exist only because code creates them, so every postback
                // rebuilds them with the same IDs from the cached DataTable and RowCount;
                // btnSubmit_Click finds the posted hour boxes only because of this. A missing
                // RowCount reads as "0", which draws only the header and footer rows.
                int rowCount = Convert.ToInt32(this.ViewState["RowCount"] ?? "0");
                GenerateTimesheet(existingData, rowCount);
            }

        }
        /// <summary>
        /// Picks whose timesheet is shown: session OtherUser when set and not "0", else the
        /// signed-in user. If that ID isn't among the dropdown items, the user's own ID is selected
        /// when listed and OtherUser is reset to it. Example: OtherUser 0 and UserId 42 select item
        /// "42"; OtherUser 7 with no item "7" also falls back to "42". OtherUserName takes the
        /// shown item's text, or empty when nothing can be selected.
        /// </summary>
        void SetSelectedUser()
        {
            string otherUser = SessionState._User.OtherUser.ToString();
            string targetUserId = (!string.IsNullOrEmpty(otherUser) && otherUser != "0")
                ? otherUser
                : SessionState._User.UserId.ToString();

            if (ddlEmployee.Items.FindByValue(targetUserId) != null)
            {
                ddlEmployee.SelectedValue = targetUserId;
                SessionState._User.OtherUser = Convert.ToInt32(ddlEmployee.SelectedValue);
                SessionState._User.OtherUserName = ddlEmployee.SelectedItem.Text;
            }
            else
            {
                string fallbackUserId = SessionState._User.UserId.ToString();
                if (ddlEmployee.Items.FindByValue(fallbackUserId) != null)
                {
                    ddlEmployee.SelectedValue = fallbackUserId;
                }

                SessionState._User.OtherUser = Convert.ToInt32(SessionState._User.UserId);
                SessionState._User.OtherUserName = ddlEmployee.SelectedItem != null ? ddlEmployee.SelectedItem.Text : "";
            }
        }

        /// <summary>
        /// Restores a running stopwatch for the employee in ddlEmployee from its stored start time.
        /// The display uses whole total hours, so it can go past 24: a start 26.5 hours ago shows
        /// "26:30:00". The hidden field ends with the later hh:mm:ss string, which SaveRecord_Click
        /// parses, and client script gets the elapsed milliseconds.
        /// </summary>
        private void LoadStopwatchTrackingData()
        {
            string _employeeId = EmployeeID.Text;
            DataTable dtStopwatch = _timeSheetClass.GetActiveStopwatch(Convert.ToInt64(ddlEmployee.SelectedValue));

            if (dtStopwatch.Rows.Count > 0)
            {
                DataRow row = dtStopwatch.Rows[0];
                DateTime startDateTime = Convert.ToDateTime(row["StartDateTime"]);
                TimeSpan elapsed = DateTime.Now - startDateTime;

                long elapsedMilliseconds = (long)elapsed.TotalMilliseconds;
                string formattedTime = String.Format("{0:D2}:{1:D2}:{2:D2}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
                stopwatchDisplay.InnerText = formattedTime;
                hfStopwatchValue.Value = formattedTime;
                // These assignments need values already loaded by LoadClients and LoadTasks; a
                // DropDownList that has items throws when given a value it does not contain.
                ddlClient1.SelectedValue = row["ClientName"].ToString();
                ddlTask1.SelectedValue = row["TaskName"].ToString();

                // Calculate elapsed time in milliseconds after loading
                DateTime startDateTime1 = startDateTime;
                TimeSpan elapsed1 = DateTime.Now - startDateTime1;
                long elapsedMilliseconds1 = (long)elapsed1.TotalMilliseconds;
                hfStopwatchValue.Value = elapsed1.ToString(@"hh\:mm\:ss");

                // Register script to calculate elapsed time on client
                string script = $"<script>window.elapsedMillisecondsFromServer = {elapsedMilliseconds1};</script>";
                ClientScript.RegisterStartupScript(this.GetType(), "InjectElapsedTime", script);
            }
            else
            {
                // No active stopwatch: both the display and the hidden field show zero with a
                // tenths digit.
                stopwatchDisplay.InnerText = "00:00:00.0";
                hfStopwatchValue.Value = "00:00:00.0";
            }
        }


        /// <summary>
        /// Converts the hours text with Convert.ToDecimal under the current culture, so non-numeric
        /// text throws, and records the entry with the signed-in user's ID as its last argument.
        /// </summary>
        public static void SaveTimeSheetEntry(string Client, string Task, string TimeSheetDate, string No_Of_Hours)
        {
            TimeSheetClass ts = new TimeSheetClass();
            ts.SaveTimesheetEntryStatic(Client, Task, TimeSheetDate, Convert.ToDecimal(No_Of_Hours), SessionState._User.UserId);
        }


        protected void ddlClient_DataBound(object sender, EventArgs e)
        {
            DropDownList ddl = (DropDownList)sender;
            foreach (ListItem item in ddl.Items)
            {
            }
        }

        /// <summary>
        /// This no-argument overload returns all active clients with favorite flags; the int
        /// overload further down runs a stored procedure for one user instead.
        /// </summary>
        DataTable GetClients()
        {
            return _timeSheetClass.GetAllActiveClientsWithFavorites();
        }

        // Add a new row to the timesheet
        protected void btnAddRow_Click(object sender, EventArgs e)
        {
            // Reads the live status first so a stale page cannot add rows to a Pending or
            // Completed period.
            if (BlockIfTimesheetLocked())
            {
                return;
            }

            // LoadTimesheet resets RowCount to the number of saved client/task pairs (at least 1),
            // so the new count is that number plus one: 3 saved pairs give 4 rows with the last
            // one blank, and none saved gives 2. Blank rows added by earlier clicks and never
            // saved are not carried over.
            LoadTimesheet();

            int rowCount = Convert.ToInt32(this.ViewState["RowCount"]);
            rowCount++;
            this.ViewState["RowCount"] = rowCount;

            DataTable existingData = this.ViewState["TimeSheetData"] as DataTable;
            GenerateTimesheet(existingData, rowCount);

            // The grid was replaced in this postback, so Select2 and the responsive layout are
            // applied again to the new table before the loader is hidden.
            string script = @"
                    initializeSelect2InTable();
                    makeTimesheetTableResponsive();
                   setTimeout(function () {       
                     hidePageLoader(); 
                }, 1000);
                ";
            ScriptManager.RegisterStartupScript(this, this.GetType(), "SubmissionSuccess", script, true);
        }

        // Save the timesheet entry
        protected void btnSave_Click(object sender, EventArgs e)
        {
            if (BlockIfTimesheetLocked())
            {
                return;
            }

            // Saves from the hidden entry fields (Client, Task, EntryDate, EntryValue,
            // EntryDescription), then clears date, value and description and reloads the grid so
            // totals and status come from the database.
            SaveUpdateDeleteEntry();

            EntryDate.Text = "";
            EntryValue.Text = "";
            EntryDescription.Text = "";
            LoadTimesheet();
            string message = "Your registration is in process. The admin will assign you a role or grant permissions. Once approved, we will notify you. Thank you for your patience.";
            GenericHelper.ShowToastrMessage(this, message, "Save");
        }

        // Load existing timesheet data
        private void LoadTimesheet()
        {
            Dictionary<DateTime, double> columnTotals = new Dictionary<DateTime, double>();
            // FetchTimesheetData also writes lblStatus, which GenerateTimesheet reads to make the
            // grid read-only, so it must run first. The DataTable is kept in view state so later
            // postbacks can rebuild the grid without a query.
            DataTable existingData = FetchTimesheetData();
            this.ViewState["TimeSheetData"] = existingData;

            // One grid row per distinct Client and Task pair, with at least one row so an empty
            // period still shows a blank line. Example: entries for pair A/X on three days and B/Y
            // on one day give 2 rows.
            DataTable clientTask = existingData.DefaultView.ToTable(true, "Client", "Task");
            this.ViewState["RowCount"] = clientTask.Rows.Count > 0 ? clientTask.Rows.Count : 1;
            GenerateTimesheet(existingData, Convert.ToInt32(this.ViewState["RowCount"]));

            var script = @"
                    makeTimesheetTableResponsive();
                   setTimeout(function () {       
                     hidePageLoader(); 
                }, 1000);


                ";

            ScriptManager.RegisterStartupScript(this, GetType(), "SubmissionSuccess", script, true);

        }

        private void GenerateTimesheet(DataTable existingData, int rowCount)
            {
                // Holidays for exactly the displayed range are loaded before any cell is built,
                // because MarkHolidayCell and, later, IsLeaveOrHoliday read _holidayByDate.
                var dateRange = GetDateRange();
                _holidayByDate = GetHolidayMap(dateRange.Item1, dateRange.Item2);
                Table table = new Table { ID = "TimesheetTable", };

                // BuildDataRow adds each date's saved hours here and BuildFooterRow reads the
                // sums, so the footer shows stored values, not unsaved edits.
                var columnTotals = new Dictionary<DateTime, decimal>();

                table.Rows.Add(BuildHeaderRow(dateRange));

                for (int i = 0; i < rowCount; i++)
                {
                    DataRow existingClientTaskRow = null;
                    bool isReadOnly = false;

                    // Row i takes the i-th distinct Client/Task pair in the order DefaultView
                    // returns them, and rows past the last pair are blank rows for new entries.
                    // BuildDataRow filters existingData by that same pair, so both places must use
                    // the same distinct list.
                    if (existingData != null &&
                        existingData.Rows.Count > 0 &&
                        i < existingData.DefaultView.ToTable(true, "Client", "Task").Rows.Count)
                    {
                        existingClientTaskRow = existingData.DefaultView.ToTable(true, "Client", "Task").Rows[i];
                        isReadOnly = true;
                    }

                    string status = lblStatus.Text;
                    // Pending (submitted) and Completed (approved) make every hour box read-only.
                    bool isStatus = (status == "Completed" || status == "Pending");

                    table.Rows.Add(BuildDataRow(i, dateRange, existingData, existingClientTaskRow, columnTotals, isReadOnly, isStatus));

                    // Both locked states disable save, add, submit and delete-all, and only
                    // Pending allows withdraw; any other status enables editing and disables
                    // withdraw. These states are set inside the row loop, so a call with rowCount
                    // 0 leaves the buttons as they were.
                    if (lblStatus.Text == "Completed" || lblStatus.Text == "Pending")
                    {
                        btnSaveDesc.Enabled = false;
                        btnAddRow.Enabled = false;
                        btnSubmit.Enabled = false;
                        btnDeleteAll.Enabled = false;
                        if (lblStatus.Text == "Completed")
                        {
                            btnWithdraw.Enabled = false;
                        }
                        else
                        {
                            btnWithdraw.Enabled = true;
                            }
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "DisableTimesheet", "disableTimesheetActions();", true);
                    }
                    else
                    {
                        btnSaveDesc.Enabled = true;
                        btnAddRow.Enabled = true;
                        btnSubmit.Enabled = true;
                        btnDeleteAll.Enabled = true;
                        btnWithdraw.Enabled = false;
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "EnableTimesheet", "enableTimesheetActions();", true);

                }
            }

                // The footer goes last because it needs the totals gathered from all data rows.
                // The placeholder is cleared first so a second GenerateTimesheet in one request,
                // as in btnAddRow_Click, replaces the earlier table instead of adding a second
                // one.
                table.Rows.Add(BuildFooterRow(dateRange, columnTotals));
                phTimesheet.Controls.Clear();
                phTimesheet.Controls.Add(table);
            }

            /// <summary>
            /// Header columns are Delete, Client, Task, one per day of the range, and Row Total.
            /// BuildDataRow and BuildFooterRow emit cells in the same order with the same per-date
            /// visibility classes, so a change here must be mirrored there to keep columns aligned.
            /// </summary>
            private TableHeaderRow BuildHeaderRow(Tuple<DateTime, DateTime> dateRange)
            {
                var row = new TableHeaderRow();
                var style = "font-family: Arial; font-size: 12px;";

                var deleteCell = new TableHeaderCell { Text = "Delete" };
                deleteCell.Attributes["style"] = style;
                row.Cells.AddAt(0, deleteCell);

                var clientHeader = new TableHeaderCell { Text = "Client" };
                clientHeader.Attributes["style"] = style;
                row.Cells.Add(clientHeader);

                var taskHeader = new TableHeaderCell { Text = "Task" };
                taskHeader.Attributes["style"] = style;
                row.Cells.Add(taskHeader);

                foreach (var date in EachDay(dateRange.Item1, dateRange.Item2))
                {
                    var cell = new TableHeaderCell
                    {
                        Text = date.ToString("dd MMM (ddd)"),
                        HorizontalAlign = HorizontalAlign.Center
                    };

                // Today-only mode hides every date column except today's. Otherwise today is
                // highlighted and weekends are hidden in WorkingDays mode or shaded; when today is
                // a weekend day, the weekend class replaces the today class because it is assigned
                // later.
                if (chkTodayEntry.Checked)
                {
                    if (date.Date == DateTime.Today.Date)
                    {
                         cell.CssClass = "transparent-holyday";
                      }
                    else
                    {
                        cell.CssClass = "hidden";
                    }
                }
                else
                {
                    if(date.Date == DateTime.Today.Date)
                    {
                        cell.CssClass = "transparent-holyday";
                    }
                    if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (chkTodayEntry.Checked || WorkingDays.Checked)
                        {
                            cell.CssClass = "hidden";
                        }
                        else
                        {
                            cell.CssClass = "transparent-header";
                        }
                    }
                }
                // MarkHolidayCell appends to the class chosen above rather than replacing it, so a
                // hidden holiday column stays hidden.
                MarkHolidayCell(cell, date);

                row.Cells.Add(cell);
                }

                var totalHeader = new TableHeaderCell { Text = "Row Total" };
                totalHeader.Attributes["style"] = style;
                row.Cells.Add(totalHeader);

                return row;
            }


            /// <summary>
            /// Page method that moves the signed-in user's entries from one client/task pair to
            /// another between the given dates. Dates must be exactly yyyy-MM-dd under the
            /// invariant culture; anything else throws FormatException, which, like any other
            /// failure, is rethrown with a "SERVER ERROR: " prefix and reaches the caller as a
            /// failed request. On success it returns the count, e.g. "SUCCESS: 4 rows updated".
            /// </summary>
            [WebMethod(EnableSession = true)]
            public static string UpdateClientTaskForRange(
                string OldClient,
                string OldTask,
                string NewClient,
                string NewTask,
                string FromDate,
                string ToDate)
            {
                try
                {
                    if (SessionState._User.UserId.ToString() == null)
                        throw new Exception("User session expired");

                    string UserId = SessionState._User.UserId.ToString();
                    DateTime fromDate = DateTime.ParseExact(FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    DateTime toDate   = DateTime.ParseExact(ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
                    {
                        TimeSheetClass timeSheetClass = new TimeSheetClass();
                        int rowsAffected = timeSheetClass.UpdateClientTaskForRange(
                            Convert.ToInt64(UserId),
                            OldClient,
                            OldTask,
                            NewClient,
                            NewTask,
                            fromDate,
                            toDate
                        );

                        return $"SUCCESS: {rowsAffected} rows updated";
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("SERVER ERROR: " + ex.Message);
                }
            }

        /// <summary>
        /// Builds one grid row: a delete link, client and task dropdowns each with a favorite star,
        /// one cell per date and a row total. Control IDs carry the row index and the date as MMdd,
        /// so row 2 gives txtDay_2_ followed by four digits, month then day, and btnSubmit_Click
        /// rebuilds these exact IDs for FindControl. MMdd is unique because a range never leaves
        /// one month. Saved hours are added to columnTotals as a side effect.
        /// </summary>
        private TableRow BuildDataRow(
            int rowIndex,
            Tuple<DateTime, DateTime> dateRange,
            DataTable existingData,
            DataRow existingClientTaskRow,
            Dictionary<DateTime, decimal> columnTotals,
            bool isReadOnly,
            bool isStatus)
        {
            var row = new TableRow();
            bool isStatusPending = lblStatus.Text.Equals("Pending", StringComparison.OrdinalIgnoreCase);

            // The client handler deleteRow does the work, and returning false keeps the link from
            // posting back.
            var btnDelete = new LinkButton
            {
                ID = $"btnDelete_{rowIndex}",
                CssClass = "",
                OnClientClick = "deleteRow(this); return false;"
            };

            btnDelete.Text = "<i class='btn-close-icon'></i>";

            var deleteCell = new TableCell();
            deleteCell.Controls.Add(btnDelete);
            row.Cells.Add(deleteCell);

            // CLIENT
            var ddlClient = new DropDownList
            {
                ID = $"ddlClient_{rowIndex}",
                CssClass = "form-control py-3 select2",
                ClientIDMode = ClientIDMode.Static
            };
            // Each row fills its own dropdowns for the employee in ddlEmployee, so a grid with N
            // rows runs 2N list queries.
            PopulateClientDropdown(ddlClient);

            // TASK
            var ddlTask = new DropDownList
            {
                ID = $"ddlTask_{rowIndex}",
                CssClass = "form-control py-3 select2",
                ClientIDMode = ClientIDMode.Static
            };
            PopulateTaskDropdown(ddlTask);



            // Preselect values if existing
            if (existingClientTaskRow != null)
            {
                // Saved pairs are preselected; the saved Client and Task must be among the items
                // just loaded, because a DropDownList that has items throws on a value it does not
                // contain.
                ddlClient.SelectedValue = existingClientTaskRow["Client"].ToString();
                ddlTask.SelectedValue = existingClientTaskRow["Task"].ToString();
            }

            // data-old keeps the value the row was drawn with, so client script still has the
            // previous pair after onClientTaskChanged sees a change.
            ddlClient.Attributes["data-old"] = ddlClient.SelectedValue;
            ddlTask.Attributes["data-old"] = ddlTask.SelectedValue;

            ddlClient.Attributes["onchange"] = "onClientTaskChanged(this)";
            ddlTask.Attributes["onchange"] = "onClientTaskChanged(this)";

           

            //  Create a wrapper for Client favorite
            HtmlGenericControl clientWrapper = new HtmlGenericControl("div");
            clientWrapper.Attributes["class"] = "favorite-select";

            // Add the favorite star button
            HtmlGenericControl btnFavClient = new HtmlGenericControl("button");
            btnFavClient.ID = $"btnFavClient_{rowIndex}";
            // Static client IDs keep the rendered IDs equal to the server IDs, which are the
            // strings built into the toggleFavoriteRow call; with inherited IDs the browser could
            // see prefixed names that the call would not find.
            btnFavClient.ClientIDMode = ClientIDMode.Static;
            btnFavClient.Attributes["type"] = "button";
            btnFavClient.Attributes["class"] = "btn btn-fav row-fav-btn";
            btnFavClient.Attributes["onclick"] = "toggleFavoriteRow('" + ddlClient.ID + "', '" + btnFavClient.ID + "', 'client'); return false;";
            btnFavClient.InnerHtml = "<i class='fa fa-star-o'></i>";

            // Add both dropdown and star to the wrapper
            clientWrapper.Controls.Add(ddlClient);
            clientWrapper.Controls.Add(btnFavClient);
            TableCell cellClient = new TableCell();
            cellClient.Controls.Add(clientWrapper);
            row.Cells.Add(cellClient);

           

            // Create a wrapper for Task favorite
            HtmlGenericControl taskWrapper = new HtmlGenericControl("div");
            taskWrapper.Attributes["class"] = "favorite-select";

            // Add the favorite star button for Task
            HtmlGenericControl btnFavTask = new HtmlGenericControl("button");
            btnFavTask.ID = $"btnFavTask_{rowIndex}";
            btnFavTask.ClientIDMode = ClientIDMode.Static;
            btnFavTask.Attributes["type"] = "button";
            btnFavTask.Attributes["class"] = "btn btn-fav row-fav-btn";
            btnFavTask.Attributes["onclick"] = "toggleFavoriteRow('" + ddlTask.ID + "', '" + btnFavTask.ID + "', 'task'); return false;";
            btnFavTask.InnerHtml = "<i class='fa fa-star-o'></i>";

            // Add both dropdown and star to the wrapper
            taskWrapper.Controls.Add(ddlTask);
            taskWrapper.Controls.Add(btnFavTask);

            TableCell cellTask = new TableCell();
            cellTask.Controls.Add(taskWrapper);
            row.Cells.Add(cellTask);

            decimal rowTotal = 0;

            // Loop through each date to add hour input fields
            foreach (var date in EachDay(dateRange.Item1, dateRange.Item2))
            {
                var cell = new TableCell();
                // Same visibility rules as BuildHeaderRow, so each hour cell sits under its date
                // header.
                if (chkTodayEntry.Checked)
                {
                    if (date.Date == DateTime.Today.Date)
                    {
                        cell.CssClass = "transparent-holyday";
                    }
                    else
                    {
                        cell.CssClass = "hidden";
                    }
                }
                else
                {
                    if (date.Date == DateTime.Today.Date)
                    {
                        cell.CssClass = "transparent-holyday";
                    }
                    if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (chkTodayEntry.Checked || WorkingDays.Checked)
                        {
                            cell.CssClass = "hidden";
                        }
                        else
                        {
                            cell.CssClass = "transparent-header";
                        }
                    }
                }
                MarkHolidayCell(cell, date);
                // The hour box is plain text; step, min and max are only browser hints, and the
                // server reads the value back with decimal.TryParse in btnSubmit_Click.
                var txtHour = new TextBox
                {
                    ID = $"txtDay_{rowIndex}_{date:MMdd}",
                    TextMode = TextBoxMode.SingleLine // Mono renders neither type nor value for Number
                };
                txtHour.Attributes["step"] = "0.01";
                txtHour.Attributes["min"] = "0";
                txtHour.Attributes["max"] = "24";

                // Locked periods render hours read-only with no change handler, so the browser
                // triggers no save; otherwise each change calls triggerSave.
                if (isStatus)
                {
                    txtHour.CssClass = "readonly hours-input skip-loader skip-client-validate";
                    txtHour.ReadOnly = true;

                }
                else
                {
                    txtHour.Attributes.Add("onchange", "triggerSave(this); ");
                    txtHour.CssClass = "hours-input skip-loader skip-client-validate";
                }

                // Description, from time and to time travel in hidden textboxes in the same cell;
                // toggleDescription gets their client IDs together with the hour box's.
                var txtDesc = new TextBox
                {
                    ID = $"txtDesc_{rowIndex}_{date:MMdd}",
                    Width = 80,
                    TextMode = TextBoxMode.MultiLine,
                    Rows = 2
                };
                txtDesc.Style["display"] = "none";

                var txtFromTime = new TextBox
                {
                    ID = $"txtFromTime_{rowIndex}_{date:MMdd}",
                    TextMode = TextBoxMode.SingleLine,
                    CssClass = "d-none"
                };
                txtFromTime.Style["display"] = "none";
                var txtToTime = new TextBox
                {
                    ID = $"txtToTime_{rowIndex}_{date:MMdd}",
                    TextMode = TextBoxMode.SingleLine,
                    CssClass = "d-none"
                };
                txtToTime.Style["display"] = "none";

                var txtDuration = new TextBox
                {
                    ID = $"txtDuration_{rowIndex}_{date:MMdd}",
                    TextMode = TextBoxMode.SingleLine,
                    ReadOnly = true,
                    CssClass = "d-none"
                };
                txtDuration.Style["display"] = "none";

                // Create description toggle button
                var btnToggleDesc = new Button
                {
                    Text = " ",
                    OnClientClick = $"toggleDescription('{txtDesc.ClientID}', '{txtFromTime.ClientID}', '{txtToTime.ClientID}', '{txtHour.ClientID}'); return false;",
                    CssClass = "description-icon",
                    CommandName = "Description"
                };


                // Preload saved data if row & column matches
                if (existingClientTaskRow != null && existingData != null)
                {
                    // Single quotes are doubled for the DataTable.Select expression, so a value
                    // like A'B becomes A''B and still matches. TimeSheetDate is compared with the
                    // yyyy-MM-dd text of the column's date; when several entries match, only the
                    // first is shown and counted.
                    string client = existingClientTaskRow["Client"].ToString().Replace("'", "''");
                    string task = existingClientTaskRow["Task"].ToString().Replace("'", "''");
                    string filter = $"Client='{client}' AND Task='{task}' AND TimeSheetDate='{date:yyyy-MM-dd}'";

                    var matches = existingData.Select(filter);
                    if (matches.Length > 0)
                    {
                        // Only cells with a saved entry get this hidden field holding the entry's
                        // ID; blank cells have none.
                        var hfTimesheetID = new HiddenField
                        {
                            ID = $"hfTS_{rowIndex}_{date:MMdd}",
                            Value = matches[0]["ID"].ToString()       // ← LIVE LOOKUP KEY
                        };
                        cell.Controls.Add(hfTimesheetID);

                        txtHour.Text = matches[0]["No_Of_Hours"].ToString();
                        txtDesc.Text = matches[0]["Description"].ToString();
                        // Only text that parses as a decimal counts: 2.5 and 3 on two days give a
                        // row total of 5.50, and each value is also added to its own date's column
                        // total.
                        if (decimal.TryParse(txtHour.Text, out decimal hour))
                        {
                            rowTotal += hour;
                            if (columnTotals.ContainsKey(date))
                                columnTotals[date] += hour;
                            else
                                columnTotals[date] = hour;
                        }
                        // Format TimeSpan to "hh:mm"
                        txtFromTime.Text = matches[0]["FromTime"] == DBNull.Value ? "" : ((TimeSpan)matches[0]["FromTime"]).ToString(@"hh\:mm");
                        // FromTime and ToTime must come back as TimeSpan values, as from a SQL
                        // time column; DBNull becomes an empty box, and 9:05:30 shows as 09:05
                        // because seconds are dropped.
                        txtToTime.Text = matches[0]["ToTime"] == DBNull.Value ? "" : ((TimeSpan)matches[0]["ToTime"]).ToString(@"hh\:mm");


                    }
                }

                var wrapper = new Panel();

                wrapper.Style["display"] = "flex";
                wrapper.Style["align-items"] = "center";
                wrapper.Style["position"] = "relative";
                wrapper.Style["width"] = "60px";
                wrapper.Style["margin"] = "auto";
                wrapper.Style["justify-content"] = "center";

                wrapper.CssClass = "TimeInputWrapper";
                wrapper.Controls.Add(txtHour); // ✅ Only add one input field
                wrapper.Controls.Add(btnToggleDesc);
                cell.Controls.Add(wrapper);

                cell.Controls.Add(txtDesc);
                cell.Controls.Add(txtFromTime);
                cell.Controls.Add(txtToTime);
                row.Cells.Add(cell);
            }

            // Row Total Cell
            var cellRowTotal = new TableCell
            {
                ID = $"rowTotal_{rowIndex}",
                Text = rowTotal.ToString("0.00")
            };
            // Two decimals, so 5.5 shows as 5.50; the sum includes hidden weekend columns too.
            row.Cells.Add(cellRowTotal);


            return row;
        }

        /// <summary>
        /// Three leading cells sit under Delete, Client and Task, followed by each date's saved
        /// total (0.00 when absent) and a bold grand total. The grand total adds every date in the
        /// range, hidden ones included: columns of 8 and 7.5 give 15.50.
        /// </summary>
        private TableRow BuildFooterRow(Tuple<DateTime, DateTime> dateRange, Dictionary<DateTime, decimal> columnTotals)
        {
            var footer = new TableRow();
            footer.ID = "footerRow"; // Optional if you want to reference it later
            bool isStatusPending = false;
            string message = "";
            footer.Cells.Add(new TableCell { Text = "", Width = Unit.Pixel(50) });
            footer.Cells.Add(new TableCell { Text = "<b>Total</b>" });
            footer.Cells.Add(new TableCell());

            decimal grandTotal = 0;

            // Loop through the dates to calculate column totals
            foreach (var date in EachDay(dateRange.Item1, dateRange.Item2))
            {
                // Same visibility rules as the header so each total sits under its date.
                var cell = new TableCell();
                if (chkTodayEntry.Checked)
                {
                    if (date.Date == DateTime.Today.Date)
                    {
                        cell.CssClass = "transparent-holyday";
                    }
                    else
                    {
                        cell.CssClass = "hidden";
                    }
                }
                else
                {
                    if (date.Date == DateTime.Today.Date)
                    {
                        cell.CssClass = "transparent-holyday";
                    }
                    if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (chkTodayEntry.Checked || WorkingDays.Checked)
                        {
                            cell.CssClass = "hidden";
                        }
                        else
                        {
                            cell.CssClass = "transparent-header";
                        }
                    }
                }
                MarkHolidayCell(cell, date);
                decimal total = 0;
                if (columnTotals.ContainsKey(date))
                {
                    total = columnTotals[date];
                }

                cell.Text = total.ToString("0.00");
                footer.Cells.Add(cell);
                grandTotal += total;
            }

            var totalCell = new TableCell
            {
                Text = "<b>" + grandTotal.ToString("0.00") + "</b>"
            };
            footer.Cells.Add(totalCell);

            if (isStatusPending == true)
            {
                GenericHelper.ShowToastrMessage(this, message, "error");
            }
            return footer;
        }



        /// <summary>
        /// Lists clients with favorite flags for the employee in ddlEmployee. The placeholder value
        /// is "", unlike "0" in the stopwatch dropdown, and each item's data-fav is "1" or "0".
        /// IsFavorite must convert to a boolean; Convert.ToBoolean throws on DBNull.
        /// </summary>
        private void PopulateClientDropdown(DropDownList ddl)
        {
            // Overwrites the CssClass given when BuildDataRow created the dropdown.
            ddl.CssClass = "form-control-sm select2 ddlClient";

            DataTable clientData = GetClients(Convert.ToInt32(ddlEmployee.SelectedValue));
            ddl.Items.Clear();
            ddl.Items.Add(new ListItem("-- Select Client --", ""));

            foreach (DataRow row in clientData.Rows)
            {
                string id = row["ID"].ToString();
                string name = row["Name"].ToString();
                bool isFav = Convert.ToBoolean(row["IsFavorite"]);

                var li = new ListItem(name, id);
                li.Attributes["data-fav"] = isFav ? "1" : "0";
                ddl.Items.Add(li);
            }
        }

        /// <summary>
        /// Same pattern for tasks, with TaskID as value and TaskDescription as text;
        /// btnSubmit_Click compares that text with fixed non-charge task names.
        /// </summary>
        private void PopulateTaskDropdown(DropDownList ddl)
        {

            ddl.CssClass = "form-control-sm select2 ddlTask";
            DataTable taskTable = GetTasks(Convert.ToInt32(ddlEmployee.SelectedValue));
            ddl.Items.Clear();
            ddl.Items.Add(new ListItem("-- Select Task --", ""));

            foreach (DataRow row in taskTable.Rows)
            {
                string id = row["TaskID"].ToString();
                string name = row["TaskDescription"].ToString();
                bool isFav = Convert.ToBoolean(row["IsFavorite"]);

                var li = new ListItem(name, id);
                li.Attributes["data-fav"] = isFav ? "1" : "0";
                ddl.Items.Add(li);
            }
        }

        /// <summary>
        /// Reads the status and entries for the displayed half-month of the employee in
        /// ddlEmployee; the status goes into lblStatus, which GenerateTimesheet reads to lock the
        /// grid.
        /// </summary>
        private DataTable FetchTimesheetData()
        {
           
            var dateRange = GetDateRange();
            lblStatus.Text = _timeSheetClass.GetTimesheetStatus(
                Convert.ToInt64(ddlEmployee.SelectedValue),
                dateRange.Item1,
                dateRange.Item2
            );
            return _timeSheetClass.FetchTimesheetData(
                Convert.ToInt64(ddlEmployee.SelectedValue),
                dateRange.Item1,
                dateRange.Item2);
        }

        /// <summary>
        /// Gets the timesheet status from the DB right now (no cache).
        /// Used to block actions against a stale page — e.g. the user clicked
        /// Submit after an admin had already approved the timesheet.
        /// </summary>
        private string GetLiveTimesheetStatus()
        {
            var dateRange = GetDateRange();
            return _timeSheetClass.GetTimesheetStatus(
                Convert.ToInt64(ddlEmployee.SelectedValue),
                dateRange.Item1,
                dateRange.Item2
            );
        }

        /// <summary>
        /// Blocks Save / Submit / Delete when the timesheet is locked
        /// (Pending = submitted for approval, Completed = approved).
        /// Checks the DB directly rather than lblStatus.Text, which could
        /// otherwise lag behind by a whole approve/reject cycle.
        /// </summary>
        private bool BlockIfTimesheetLocked()
        {
            string status = GetLiveTimesheetStatus();
            lblStatus.Text = status;      // keep the in-form status in sync

            if (status == "Completed" || status == "Pending")
            {
                GenericHelper.ShowToastrMessage(this,
                    "This timesheet is '" + status + "' and can no longer be modified.",
                    "error");
                // Redraws the grid so the blocked user sees it read-only; every caller returns at
                // once when this yields true.
                LoadTimesheet();              // refresh grid + read-only state
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks Withdraw if the timesheet is anything other than Pending.
        /// Applied before calling _timeSheetClass.WithdrawTimesheet.
        /// </summary>
        private bool BlockIfWithdrawNotAllowed()
        {
            string status = GetLiveTimesheetStatus();
            lblStatus.Text = status;

            // Any status except Pending blocks, including Completed and In Progress.
            if (status != "Pending")
            {
                GenericHelper.ShowToastrMessage(this,
                    "Only a timesheet that is Pending approval can be withdrawn.",
                    "error");

                LoadTimesheet();              // refresh grid + button states
                return true;
            }

            return false;
        }

        private DataTable FetchClients()
        {
            return _timeSheetClass.GetActiveClients();
        }

        private DataTable FetchTasks()
        {
            return _timeSheetClass.GetTasksByAdminFlag(null);
        }



        /// <summary>
        /// Writes one entry from the hidden Client, Task, EntryDate and EntryDescription fields for
        /// the employee in ddlEmployee. Charge is 0 only when Client is "529" and Task starts with
        /// "9": "529" with "901" gives 0, "529" with "101" gives 1. Positive hours save, and zero
        /// or less deletes the entry only if it exists. EntryDate must parse, or Convert.ToDateTime
        /// throws before anything is written.
        /// </summary>
        private void SaveOrUpdateOrDeleteEntry(string employeeId, string clientId, string project, string taskId, DateTime date, decimal hours, string description)
        {
            long UserId = Convert.ToInt64(ddlEmployee.SelectedValue);

            int charge = this.Client.Text.Trim() == "529" && this.Task.Text.Trim().StartsWith("9") ? 0 : 1;
            bool exists = _timeSheetClass.CheckTimesheetEntryExists(UserId,this.Client.Text.Trim(), "Project 2025", this.Task.Text.Trim(), Convert.ToDateTime(EntryDate.Text));

            if (hours > 0)
            {
                _timeSheetClass.SaveTimesheetEntry(
                    employeeId,
                    UserId,
                    this.Client.Text.Trim(),
                    "Project 2025",
                    this.Task.Text.Trim(),
                    Convert.ToDateTime(EntryDate.Text),
                    hours,
                    EntryDescription.Text.Trim(),
                    charge,
                    SessionState._User.UserId);
            }
            else
            {
                if (exists)
                {
                    _timeSheetClass.DeleteTimesheetEntry(
                        UserId,
                        this.Client.Text.Trim(),
                        "Project 2025",
                        this.Task.Text.Trim(),
                        Convert.ToDateTime(EntryDate.Text)
                    );
                }
            }
        }

        /// <summary>
        /// Updates only the description of an existing entry for the hidden Client, Task and
        /// EntryDate, passing 0 hours and null times with it; when no entry exists nothing is
        /// written. The three entry fields are cleared either way.
        /// </summary>
        private void SaveUpdateDeleteDescription()
        {
            long UserId = Convert.ToInt64(ddlEmployee.SelectedValue);
            DateTime EntryDate1 = Convert.ToDateTime(EntryDate.Text);
            bool exists = _timeSheetClass.CheckTimesheetEntryExists(UserId, this.Client.Text, "Project 2025", this.Task.Text, EntryDate1);

            if (exists)
            {
                TimeSpan? fromTime = null;
                _timeSheetClass.SaveTimesheetEntryWithTimestamps(EmployeeID.Text, UserId, this.Client.Text, "Project 2025", this.Task.Text, EntryDate1, 0, EntryDescription.Text, 1, SessionState._User.UserId, fromTime, null);
            }

            EntryDate.Text = "";
            EntryValue.Text = "";
            EntryDescription.Text = "";
        }



        /// <summary>
        /// Parses EntryValue as a decimal: "2.5" saves 2.5 hours with charge 1, "0" or a negative
        /// value deletes an existing entry, and non-numeric text does nothing. The existence check
        /// runs first but only the delete branch uses it.
        /// </summary>
        private void SaveUpdateDeleteEntry()
        {
            long UserId = Convert.ToInt64(ddlEmployee.SelectedValue);
            DateTime EntryDate1 = Convert.ToDateTime(EntryDate.Text);
            bool exists = _timeSheetClass.CheckTimesheetEntryExists(UserId,this.Client.Text, "Project 2025", this.Task.Text, EntryDate1);

            decimal Hours;
            if (decimal.TryParse(this.EntryValue.Text, out Hours))
            {
                if (Hours > 0)
                {
                    _timeSheetClass.SaveTimesheetEntry(EmployeeID.Text,
                                                        UserId, this.Client.Text, "Project 2025",
                                                        this.Task.Text, EntryDate1,
                                                        Hours, EntryDescription.Text, 1, SessionState._User.UserId);
                }
                else
                {
                    if (exists)
                    {
                        _timeSheetClass.DeleteTimesheetEntry(UserId, this.Client.Text, "Project 2025",
                                                            this.Task.Text, EntryDate1);
                    }
                }
            }
        }


        /// <summary>
        /// Turns NewDate into its half-month: days 1–15 give 1 to 15, and days 16 onward give 16 to
        /// the month's last day. Example: day 20 in a 30-day month gives 16 to 30; day 20 of a
        /// 28-day February gives 16 to 28.
        /// </summary>
        private Tuple<DateTime, DateTime> GetDateRange()
        {
            DateTime date = NewDate;
            DateTime firstDayOfMonth = date.Day <= 15
                ? new DateTime(date.Year, date.Month, 1)
                : new DateTime(date.Year, date.Month, 16);

            StartDate.Text = firstDayOfMonth.Year.ToString();

            DateTime lastDayOfMonth = date.Day <= 15
                ? new DateTime(date.Year, date.Month, 15)
                : new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));

            EndDate.Text = lastDayOfMonth.Year.ToString();

            // Besides returning the range, each call writes StartDate and EndDate (year only),
            // PDate and NDate, both range labels and the hidden from/to fields, so every call
            // repeats these writes for the current NewDate.
            PDate = firstDayOfMonth.AddDays(-1);
            NDate = lastDayOfMonth.AddDays(1);

            // lblDateRangeActual uses the MM/dd/yyyy-MM/dd/yyyy form that GetDateRange1 splits on
            // '-' and btnCopyTimeSheet_Click passes as @DateRange.
            lblDateRangeActual.Text = $"{firstDayOfMonth:MM/dd/yyyy}-{lastDayOfMonth:MM/dd/yyyy}";
            hfFromDate.Value = firstDayOfMonth.ToString("yyyy-MM-dd");
            hfToDate.Value = lastDayOfMonth.ToString("yyyy-MM-dd");
            // Current period means today falls within the range; only then is the copy button
            // hidden.
            if (DateTime.Today >= firstDayOfMonth && DateTime.Today <= lastDayOfMonth)
            {
                lblDateRange.Text = $"Current Period";
                btnCopyTimeSheet.Visible = false;
            }
            else
            {
                lblDateRange.Text = $"{firstDayOfMonth:MMM dd, yyyy} - {lastDayOfMonth:MMM dd, yyyy}";
                btnCopyTimeSheet.Visible = true;
            }

            return Tuple.Create(firstDayOfMonth, lastDayOfMonth);
        }



        /// <summary>
        /// Deletes the entries of the hidden Client and Task pair across the displayed half-month.
        /// </summary>
        private void DeleteTimeSheetRecordsInDateRange()
        {
            var range = GetDateRange();
            var fromDate = range.Item1;
            var toDate = range.Item2;
            _timeSheetClass.DeleteTimesheetByClientTask(fromDate, toDate, this.Client.Text, this.Task.Text, "Project 2025");
        }




        /// <summary>
        /// Yields every day from 'from' to 'thru' inclusive, keeping the time of day; 16 to 30
        /// yields 15 days, and a 'from' after 'thru' yields none.
        /// </summary>
        private IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            for (var day = from; day <= thru; day = day.AddDays(1))
                yield return day;
        }


        /// <summary>
        /// Rebinds the stopwatch task list when its client changes: a client name containing
        /// "Evolved" in any letter case asks GetTasks for administrative tasks, and any other name
        /// passes false. The selected value must be an integer or Convert.ToInt32 throws; the "0"
        /// placeholder passes.
        /// </summary>
        protected void ddlClient1_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddlClient = (DropDownList)sender;
            int selectedClientId = Convert.ToInt32(ddlClient.SelectedValue);

            string name = ddlClient?.SelectedItem?.Text ?? string.Empty;

            bool isAdministative = false;

            if (name.IndexOf("Evolved", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                isAdministative = true;
            }
            DataTable tasksData = GetTasks(isAdministative);

            ddlTask1.DataSource = tasksData;
            ddlTask1.DataTextField = "TaskName";
            ddlTask1.DataValueField = "TaskID";
            ddlTask1.DataBind();
            // Inserted after DataBind, because binding replaces the item list and would drop an
            // earlier placeholder.
            ddlTask1.Items.Insert(0, new ListItem("--Select Task--", "0"));
        }

        /// <summary>
        /// Overloads matter: GetTasks(bool) and GetTasks() resolve to this bool? version, while an
        /// int argument picks GetTasks(int userId) further down, which returns tasks with favorites
        /// instead.
        /// </summary>
        private DataTable GetTasks(bool? isAdministrative = null)
        {
            return _timeSheetClass.GetTasksByAdminFlag(isAdministrative);
        }

        /// <summary>
        /// Runs any query with optional parameters on a new connection and returns the rows;
        /// SqlDataAdapter.Fill opens and closes the connection itself, so no Open call is needed.
        /// </summary>
        private DataTable GetData(string query, SqlParameter[] parameters = null)
        {
            string connectionString = DbConfig.GetConnectionString();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    if (parameters != null)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }


        [WebMethod(EnableSession = true)]
        public static StopwatchResponse SaveStopwatchRecord(
            string employeeId,
            string employeeName,
            string stopwatchValue,
            string clientId,
            string taskId,
            string description,
            string fromTime,
            string toTime)
        {
            var response = new StopwatchResponse();

            if (string.IsNullOrEmpty(stopwatchValue))
            {
                response.Success = false;
                response.Message = "Stopwatch value is empty.";
                return response;
            }

            try
            {
                // Remove milliseconds
                if (stopwatchValue.Contains("."))
                {
                    stopwatchValue = stopwatchValue.Substring(0, stopwatchValue.IndexOf('.'));
                }

                TimeSpan timeSpan = TimeSpan.ParseExact(stopwatchValue, @"hh\:mm\:ss", null);
                double totalHours = timeSpan.TotalSeconds / 3600.0;

                string connectionString = DbConfig.GetConnectionString();
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_SaveStopwatchRecord", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@EmployeeID", employeeName);
                        cmd.Parameters.AddWithValue("@UserID", employeeId);
                        cmd.Parameters.AddWithValue("@Client", clientId);
                        cmd.Parameters.AddWithValue("@Project", "Project 2025");
                        cmd.Parameters.AddWithValue("@Task", taskId);
                        // The date is the server's current day, not one sent by the client; from
                        // and to times are optional hh:mm:ss, and blank becomes SQL NULL.
                        cmd.Parameters.AddWithValue("@Date", DateTime.Today);
                        cmd.Parameters.AddWithValue("@Hours", totalHours);
                        cmd.Parameters.AddWithValue("@Description", description ?? "");
                        cmd.Parameters.Add("@FromTime", SqlDbType.Time).Value = string.IsNullOrWhiteSpace(fromTime) ? DBNull.Value : (object)TimeSpan.ParseExact(fromTime, @"hh\:mm\:ss", null);
                        cmd.Parameters.Add("@ToTime", SqlDbType.Time).Value = string.IsNullOrWhiteSpace(toTime) ? DBNull.Value : (object)TimeSpan.ParseExact(toTime, @"hh\:mm\:ss", null);
                        conn.Open();
                        object insertedId = cmd.ExecuteScalar(); // retrieve inserted ID if needed

                        response.Success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                response.Success = false;
                response.Message = "Error: " + ex.Message;
            }

            return response;
        }

        // DTO class for response
        public class StopwatchResponse
        {
            /// <summary>
            /// Success and Message are serialized back to the calling script; Message stays null on
            /// success.
            /// </summary>
            public bool Success { get; set; }
            public string Message { get; set; }
        }




        /// <summary>
        /// Adds the stopwatch's hidden value to the signed-in user's entry for today under the
        /// stopwatch client and task, or inserts a new entry with charge 1, then stops the
        /// stopwatch. The value is cut at the first '.' and parsed as hh:mm:ss, as in
        /// SaveStopwatchRecord.
        /// </summary>
        protected void SaveRecord_Click(object sender, EventArgs e)
        {
            
            string stopwatchValue = hfStopwatchValue.Value;

            if (!string.IsNullOrEmpty(stopwatchValue))
            {
                try
                {
                    // Remove milliseconds
                    if (stopwatchValue.Contains("."))
                    {
                        stopwatchValue = stopwatchValue.Substring(0, stopwatchValue.IndexOf('.'));
                    }

                    // Parse as TimeSpan format
                    TimeSpan timeSpan = TimeSpan.ParseExact(stopwatchValue, @"hh\:mm\:ss", null);
                   
                    
                    // Convert to total hours as decimal
                    double totalHours = timeSpan.TotalSeconds / 3600.0;
                    decimal? existingHours = _timeSheetClass.GetTimesheetHours(SessionState._User.UserId,
                                                    ddlClient1.SelectedValue, "Project 2025", ddlTask1.SelectedValue, DateTime.Today);

                    if (existingHours != null)
                    {
                        // Example: 2.00 hours already saved plus "01:15:00" (1.25 hours) are
                        // stored as 3.25.
                        double existinghours1 = Convert.ToDouble(existingHours.Value) + totalHours;
                        _timeSheetClass.UpdateTimesheetHours(SessionState._User.UserId, 
                            ddlClient1.SelectedItem.Value, 
                            "Project 2025", ddlTask1.SelectedItem.Value, 
                            DateTime.Today, 
                            (decimal)existinghours1, 
                            SessionState._User.UserId);
                        _timeSheetClass.StopStopwatch(SessionState._User.UserId);
                    }
                    else
                    {
                        _timeSheetClass.InsertTimesheetEntry(EmployeeID.Text, 
                                                        SessionState._User.UserId, 
                                                        ddlClient1.SelectedItem.Value, "Project 2025", 
                                                        ddlTask1.SelectedItem.Value, DateTime.Today, 
                                                        (decimal)totalHours, 
                                                        "", 
                                                        1, 
                                                        SessionState._User.UserId);
                        _timeSheetClass.StopStopwatch(SessionState._User.UserId);
                    }
                }
                catch (Exception ex)
                {
                    // Parse or save failures show a browser alert; the stopwatch UI below is reset
                    // either way.
                    Response.Write("<script>alert('Error parsing stopwatch value: " + ex.Message + "');</script>");
                }

                // Reset the stopwatch UI
                stopwatchDisplay.InnerText = "00:00:00.0";
                hfStopwatchValue.Value = "00:00:00.0";
                ddlClient1.SelectedIndex = 0;
                ddlTask1.SelectedIndex = 0;
                upTimeSheet.Update();
            }
            else
            {
                Response.Write("<script>alert('Stopwatch value is empty!');</script>");
            }
        }


        /// <summary>
        /// Validates the posted grid and submits the half-month for approval. The minimum daily
        /// hours default to 8 unless GetMinHours returns a value for session OtherUser. Hour and
        /// description boxes are found by the IDs BuildDataRow generated; this works because
        /// Page_Load rebuilt them and none of the placeholder, table, row, cell or panel between
        /// them and form1 starts a new naming scope.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            if (BlockIfTimesheetLocked())
            {
                return;
            }

            int minHours = 8;
            int UserId = SessionState._User.OtherUser;
            string employeeEmail = SessionState._User.Email.ToString();
       
            int? fetchedMinHours = _timeSheetClass.GetMinHours(UserId);
            if (fetchedMinHours.HasValue)
            {
                minHours = fetchedMinHours.Value;
            }
            MinHrs.Text = minHours.ToString();
            int rowCount = Convert.ToInt32(this.ViewState["RowCount"]);
            var dateRange = GetDateRange();
            var fromDate = dateRange.Item1;
            var toDate = dateRange.Item2;
            var columnTotals = new Dictionary<DateTime, decimal>();

            // Every date starts at 0 so that days with no posted hours are still checked against
            // the minimum below.
            foreach (var date in EachDay(fromDate, toDate))
            {
                columnTotals[date] = 0;
            }

            for (int i = 0; i < rowCount; i++)
            {
                var ddlClient = form1.FindControl($"ddlClient_{i}") as DropDownList;
                var ddlTask = form1.FindControl($"ddlTask_{i}") as DropDownList;

                if (ddlClient != null && ddlTask != null)
                {
                    string clientId = ddlClient.SelectedValue;
                    string taskId = ddlTask.SelectedValue;
                    string taskDesc = ddlTask.SelectedItem.Text;
                    // A null hiring date converts to DateTime.MinValue, so every date counts as on
                    // or after hiring.
                    DateTime hiringDate = Convert.ToDateTime(SessionState._User.HiringDate);
                    DateTime hiring = hiringDate.Date;
                    foreach (var date in EachDay(fromDate, toDate))
                    {
                        string txtHourId = $"txtDay_{i}_{date:MMdd}";
                        string txtDescId = $"txtDesc_{i}_{date:MMdd}";

                        var txtHour = form1.FindControl(txtHourId) as TextBox;
                        var txtDesc = form1.FindControl(txtDescId) as TextBox;
                        string description = txtDesc?.Text ?? "";

                        bool isWeekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                        bool isLeaveOrHoliday = IsLeaveOrHoliday(date);
                        bool isEmployeeMin = hiring <= date;
                        decimal hourValue = 0;

                        // Empty or unparseable hour boxes count as 0 and skip the checks below.
                        if (txtHour != null && decimal.TryParse(txtHour.Text, out decimal parsedHours))
                        {
                            hourValue = parsedHours;

                            columnTotals[date] += hourValue;

                            // Check for non-chargeable tasks without description
                            bool isNonChargeableTask = taskDesc == "NonChg: Business Development" || taskDesc == "NonChg: New Client" || taskDesc == "NonChg: Administrative";
                            // Task text is compared exactly with three non-charge names; any of
                            // them with hours above 0 and a blank description turns the box red,
                            // shows a toast and stops the whole submit at the first such cell.
                            if (isNonChargeableTask && hourValue > 0 && string.IsNullOrWhiteSpace(description))
                            {
                              
                                txtHour.ForeColor = System.Drawing.Color.White; ;
                                txtHour.BackColor = System.Drawing.Color.DarkRed;
                                string taskNameForMessage = taskDesc == "NonChg: Business Development" ? "Business Development task" : 
                                                            taskDesc == "NonChg: Administrative" ? "Non Charge Administrative task" :
                                                            taskDesc == "NonChg: New Client" ? "Non Charge New Client":
                                                            "this task";
                                string message = $"Description is required for {taskNameForMessage} when hours are logged.";


                                string script = @"
     
                    setTimeout(function () {       
                     $('#pageloader').hide(); 
                        }, 1000);
                         toastr.options.closeButton = true;
                         toastr.options.timeOut = 6000;
                         toastr.error('" + message + @"');
                     ";

                                ScriptManager.RegisterStartupScript(this, GetType(), "SubmissionSuccess", script, true);
                                return; // Stop further processing
                            }
                            else if (hourValue < 0)
                            {
                                // Negative hours stop the submit; 0 is allowed.
                                GenericHelper.ShowToastrMessage(this, "Hours must be greater than 0.","error");
                                return;
                            }
                        }
                        // Reaching here clears any red marking left from an earlier attempt.
                        if (txtHour != null)
                        {

                            txtHour.ForeColor = System.Drawing.Color.Black;
                            txtHour.BackColor = System.Drawing.Color.White;

                        }

                        if (txtDesc != null)
                        {
                            txtDesc.ForeColor = System.Drawing.Color.Black;

                        }
                            lblErrorMessage.Visible = false;
                        lblErrorMessage.Text = string.Empty;
                       
                    }
                }
            }
            bool hasError = false;


            // Per-day checks run after all rows are summed. Over 24 fails on any day. Under the
            // minimum fails only on weekdays that are not holidays and fall on or after the hiring
            // date: with minimum 8, a weekday at 7.5 fails, while a Saturday or a holiday at 0
            // passes. The first failing day ends the submit with a single toast.
            foreach (var kvp in columnTotals)
            {
                var date = kvp.Key;
                var total = kvp.Value;

                if (total > 24)
                {
                    hasError = true;
                    string script = $@"
                           makeTimesheetTableResponsive();
                           setTimeout(function () {{       
                             hidePageLoader(); 
                        }}, 1000);
                         toastr.options.closeButton = true;
                         toastr.options.timeOut = 6000;
                         toastr.error('Total hours for {date:dd-MMM-yyyy} must be at most 24.');
                     ";
                    ScriptManager.RegisterStartupScript(this, GetType(), "SubmissionSuccess", script, true);
                    return;
                }

                bool isWeekend = date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
                // IsLeaveOrHoliday uses the map GenerateTimesheet filled for this range during
                // Page_Load, so no query runs per date here.
                bool isLeaveOrHoliday = IsLeaveOrHoliday(date);
                DateTime hiringDate = Convert.ToDateTime(SessionState._User.HiringDate);
                bool isEmployeeMin = hiringDate.Date <= date;

                if (!isWeekend && !isLeaveOrHoliday && isEmployeeMin && total < minHours)
                {
                    hasError = true;
                    string script = $@"
                           makeTimesheetTableResponsive();
                               setTimeout(function () {{       
                                 hidePageLoader(); 
                            }}, 1000);
                         toastr.options.closeButton = true;
                         toastr.options.timeOut = 6000;
                         toastr.error('Total hours for {date:dd-MMM-yyyy} must be at least {minHours}.');
                     ";
                    ScriptManager.RegisterStartupScript(this, GetType(), "SubmissionSuccess", script, true);
                    return;
                }
            }
            // The grid is reloaded from the database before submitting, so what the user sees
            // afterwards matches the stored entries.
            LoadTimesheet();
            if (!hasError)
            {
                // Submit the timesheet for approval
                _timeSheetClass.SubmitTimesheet(Convert.ToInt64(ddlEmployee.SelectedValue), fromDate, toDate);
                // After submitting, in-progress expense claims up to the period's end are counted;
                // when any exist they are set pending and get their own mail. Mail links use the
                // current request's scheme and host.
                int expenseClaimsCount = 0;
                expenseClaimsCount = _timeSheetClass.GetInProgressExpenseClaimCount(Convert.ToInt64(ddlEmployee.SelectedValue), toDate);
                string dateRangeofTimesheet = fromDate.ToString("MM/dd/yyyy");
                string dateRangeofTimesheet1 = toDate.ToString("MM/dd/yyyy");
                

                List<string> adminEmailaddress = _userClass.GetAdminEmails();
                List<string> ManagerEmailAddress = _userClass.GetManagerEmailByUserId();
           


                string dateRangeText = "From: " + dateRangeofTimesheet + " To: " + dateRangeofTimesheet1;
                string forget = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
                forget = forget.TrimEnd('/');
                var detailUrl = forget + "/Timesheet/TimeSheetApprovals.aspx";
                string employeeName = ddlEmployee.SelectedItem.Text;
                string subject = string.Format("Time sheet Submitted by {0}", employeeName);
                List<string> recipients = _userClass.GetAllRecipientEmails();
                if (recipients.Count > 0)
                {
                    _SendMail.Timesheetsubmitted(ddlEmployee.SelectedItem.ToString(), dateRangeofTimesheet, dateRangeofTimesheet1, "Time sheet Submitted by " + ddlEmployee.SelectedItem.ToString(), recipients, Server.MapPath("~/Template/"), detailUrl);
                }

                if (expenseClaimsCount >0)
                {
                    _timeSheetClass.UpdateExpenseClaimStatusPending(Convert.ToInt64(ddlEmployee.SelectedValue), toDate);
                    string dateRange6 = dateRangeofTimesheet + " - " + dateRangeofTimesheet1;
                    forget = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
                    forget = forget.TrimEnd('/');
                    string expenseDetailUrl = forget + "/Timesheet/ExpenseDetails.aspx";
                    subject = string.Format("Expense reimbursement Submitted by {0}", employeeName);
                    if (recipients.Count > 0)
                    {
                        _SendMail.ExpenseRequestMail(employeeName, dateRangeofTimesheet, dateRangeofTimesheet1, subject, recipients, Server.MapPath("~/Template/"), "Reimbursement claim", expenseDetailUrl);
                    }
                }


                // Labels and buttons are set to Pending directly, without another status read.
                lblStatus.Text = "Pending";
                btnAddRow.Enabled = false;
                btnSubmit.Enabled = false;
                btnDeleteAll.Enabled = false;
                btnWithdraw.Enabled = true;

                string script1 = @"
                toastr.options.closeButton = true;
                toastr.options.timeOut = 6000;
                toastr.success('Timesheet and Expense Reimbursement submitted successfully.');

                if (typeof makeTimesheetTableResponsive === 'function') {
                    makeTimesheetTableResponsive();
                }

                setTimeout(function () {
                   hidePageLoader(); 
                }, 1000);
                ";

                ScriptManager.RegisterClientScriptBlock(
                  this.Page,
                  this.Page.GetType(),
                  "SubmissionSuccess",
                  script1,
                  true
                );
            }
            // Only a successful submit reaches this line, because every validation failure above
            // returns early.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "DisableTimesheet", "disableTimesheetActions();", true);
        }

        /// <summary>
        /// Uses the cached map when it has entries, otherwise queries the single day. With a filled
        /// map, a date outside the displayed range returns false, since the map holds only that
        /// range.
        /// </summary>
        private bool IsLeaveOrHoliday(DateTime date)
        {
            Dictionary<DateTime, string> holidayMap = (_holidayByDate != null && _holidayByDate.Count > 0)
                ? _holidayByDate
                : GetHolidayMap(date.Date, date.Date);

            return holidayMap.ContainsKey(date.Date);
        }

        /// <summary>
        /// Adds holiday-cell and the holiday's description as a tooltip; a blank description leaves
        /// the tooltip unset, and an empty map leaves the cell untouched.
        /// </summary>
        private void MarkHolidayCell(TableCell cell, DateTime date)
        {
            if (cell == null)
            {
                return;
            }

            if (_holidayByDate == null || _holidayByDate.Count == 0)
            {
                return;
            }

            string holidayName;
            if (_holidayByDate.TryGetValue(date.Date, out holidayName))
            {
                cell.CssClass = AppendCssClass(cell.CssClass, "holiday-cell");
                if (!string.IsNullOrWhiteSpace(holidayName))
                {
                    cell.Attributes["title"] = holidayName.Trim();
                }
            }
        }

        /// <summary>
        /// Spaces around both strings make the check whole-word and case-insensitive: "hidden" plus
        /// "holiday-cell" gives "hidden holiday-cell", "x Holiday-Cell" stays "x Holiday-Cell", and
        /// "holiday-cells" still gets the class added because it is a different word. A null
        /// existing value counts as empty.
        /// </summary>
        private static string AppendCssClass(string existing, string toAdd)
        {
            if (string.IsNullOrWhiteSpace(toAdd))
            {
                return existing ?? string.Empty;
            }

            existing = existing ?? string.Empty;
            if ((" " + existing + " ").IndexOf(" " + toAdd + " ", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return existing.Trim();
            }

            return (existing + " " + toAdd).Trim();
        }

        /// <summary>
        /// The user comes from ddlEmployee when it parses as a positive int, else from the session
        /// user; with neither it returns an empty map without querying. Dates are keyed without
        /// time, a duplicate date keeps its first description, and a DBNull description becomes an
        /// empty label.
        /// </summary>
        private Dictionary<DateTime, string> GetHolidayMap(DateTime startDate, DateTime endDate)
        {
            Dictionary<DateTime, string> map = new Dictionary<DateTime, string>();
            int userId = 0;

            if (!string.IsNullOrWhiteSpace(ddlEmployee.SelectedValue))
            {
                int.TryParse(ddlEmployee.SelectedValue, out userId);
            }

            if (userId <= 0 && SessionState._User != null)
            {
                userId = (int)SessionState._User.UserId;
            }

            if (userId <= 0)
            {
                return map;
            }

            DataTable holidays = _timeSheetClass.GetHolidayDates(userId, startDate.Date, endDate.Date);
            foreach (DataRow row in holidays.Rows)
            {
                DateTime holidayDate = Convert.ToDateTime(row["Date"]).Date;
                string holidayLabel = row["Description"] == DBNull.Value ? "" : row["Description"].ToString();
                if (!map.ContainsKey(holidayDate))
                {
                    map.Add(holidayDate, holidayLabel);
                }
            }

            return map;
        }

        /// <summary>
        /// Defaults to today when view state holds no value.
        /// </summary>
        private DateTime SelectedMonth
        {
            get
            {
                if (ViewState["SelectedMonth"] == null)
                    return DateTime.Today;

                return (DateTime)ViewState["SelectedMonth"];
            }
            set { ViewState["SelectedMonth"] = value; }
        }

        /// <summary>
        /// False unless view state holds true.
        /// </summary>
        private bool IsSecondHalf
        {
            get
            {
                return ViewState["IsSecondHalf"] != null && (bool)ViewState["IsSecondHalf"];
            }
            set { ViewState["IsSecondHalf"] = value; }
        }

        /// <summary>
        /// Moves the anchor to the day before the current range's start, which lies in the previous
        /// half-month: from days 1–15 it lands on the previous month's last day, in that month's
        /// 16–end half; from 16–end it lands on the 15th. CalculatedDate stores it in the current
        /// culture's format, which Page_Load's TryParse reads back on the next postback. Today-only
        /// mode is turned off so the whole period shows.
        /// </summary>
        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            chkTodayEntry.Checked = false;
            var dateRange = GetDateRange();
            DateTime FromDate = dateRange.Item1;
            DateTime ToDate = dateRange.Item2;
            PDate = FromDate.AddDays(-1);
            NewDate = PDate;
            CalculatedDate.Text = PDate.Date.ToString();
            LoadTimesheet();
            var script = @"
                    makeTimesheetTableResponsive();
                   setTimeout(function () {       
                     hidePageLoader(); 
                }, 1000);
                ";

            ScriptManager.RegisterStartupScript(this, GetType(), "SubmissionSuccess", script, true);

        }



        /// <summary>
        /// The anchor becomes the day after the range's end: from days 1–15 it is the 16th, and
        /// from 16–end it is the next month's 1st.
        /// </summary>
        protected void btnNext_Click(object sender, EventArgs e)
        {
            chkTodayEntry.Checked = false;
            var dateRange = GetDateRange();
            DateTime FromDate = dateRange.Item1;
            DateTime ToDate = dateRange.Item2;
            NDate = ToDate.AddDays(1);

            NewDate = NDate;
            CalculatedDate.Text = NDate.Date.ToString();
            LoadTimesheet();
            var script = @"
             makeTimesheetTableResponsive();
            setTimeout(function () {       
                     hidePageLoader(); 
                }, 1000);
                ";

            ScriptManager.RegisterStartupScript(this, GetType(), "SubmissionSuccess", script, true);

        }


        protected void btnSaveDesc_Click(object sender, EventArgs e)
        {
            if (BlockIfTimesheetLocked())
            {
                return;
            }

            // Writes only the description, and only for an entry that already exists, after the
            // same lock check as the other edit buttons.
            SaveUpdateDeleteDescription();
        }


        /// <summary>
        /// After the lock check, deletes the entries listed in hfDeleteIds, clears the hidden entry
        /// fields and reloads the grid.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            if (BlockIfTimesheetLocked())
            {
                return;
            }

            DeleteTimeSheetByIds();
            this.Client.Text = "";
            this.Task.Text = "";
            EntryDate.Text = "";
            EntryValue.Text = "";
            EntryDescription.Text = "";
            GenericHelper.ShowToastrMessage(this, "Your record(s) is deleted.", "success");
            LoadTimesheet();
        }

        /// <summary>
        /// hfDeleteIds is a comma list of entry IDs such as "12,15"; each part goes through
        /// int.Parse, so a blank or non-numeric part, as in "12,,", throws FormatException before
        /// anything is deleted. The rejoined list is sent with the employee from ddlEmployee.
        /// </summary>
        private void DeleteTimeSheetByIds()
        {
            if (string.IsNullOrWhiteSpace(hfDeleteIds.Value)) return;

            List<int> ids = hfDeleteIds.Value.Split(',').Select(int.Parse).ToList();

            // Call delete with those ids
            _timeSheetClass.DeleteTimesheetByIds(string.Join(",", ids), Convert.ToInt64(ddlEmployee.SelectedValue));

            hfDeleteIds.Value = ""; // Clear after delete
        }

        protected void btnDeleteAll_Click(object sender, EventArgs e)
        {
            if (BlockIfTimesheetLocked())
            {
                return;
            }

            DeleteAllTimeSheet();
            this.Client.Text = "";
            this.Task.Text = "";
            EntryDate.Text = "";
            EntryValue.Text = "";
            EntryDescription.Text = "";
            GenericHelper.ShowToastrMessage(this, "Your record(s) is deleted.", "success");
            LoadTimesheet();
        }

        /// <summary>
        /// Deletes every entry of the employee in ddlEmployee between the dates read back from
        /// lblDateRangeActual, which GetDateRange set for the current period during this request's
        /// Page_Load.
        /// </summary>
        private void DeleteAllTimeSheet()
        {
            long EmployeeId = Convert.ToInt64(ddlEmployee.SelectedValue);
            var (fromDate, toDate) = GetDateRange1();
            _timeSheetClass.DeleteAllTimesheet(EmployeeId, fromDate, toDate);
            hfDeleteIds.Value = ""; // Clear after delete
        }

        /// <summary>
        /// Splits "from-to" on '-'; the MM/dd/yyyy parts contain no hyphen, so the split yields two
        /// parts, each read with DateTime.Parse.
        /// </summary>
        private (DateTime fromDate, DateTime toDate) GetDateRange1()
        {
            var labelText = lblDateRangeActual.Text;
            var dateParts = labelText.Split('-');

            DateTime fromDate = DateTime.Parse(dateParts[0].Trim());
            DateTime toDate = DateTime.Parse(dateParts[1].Trim());
            return (fromDate, toDate); // Return as a tuple
        }

        /// <summary>
        /// Stops any running stopwatch for the employee in ddlEmployee, starts one at the server's
        /// current time for the stopwatch client and task values (the "0" placeholders when nothing
        /// is chosen), then reloads so the display restarts near zero.
        /// </summary>
        protected void btnStartStopwatch_Click(object sender, EventArgs e)
        {
            string employeeId = EmployeeID.Text;
            string clientId = ddlClient1.SelectedValue;
            string taskId = ddlTask1.SelectedValue;
            DateTime startDateTime = DateTime.Now;

            // First stop any other running stopwatch for this user
            _timeSheetClass.StopStopwatch(Convert.ToInt64(ddlEmployee.SelectedValue));

            // Start a new stopwatch
            _timeSheetClass.StartStopwatch(Convert.ToInt64(ddlEmployee.SelectedValue), clientId, taskId, startDateTime);

            // Reload and continue from DB
            LoadStopwatchTrackingData();
        }

        /// <summary>
        /// Switches to working-days mode, which hides Saturday and Sunday columns, and turns off
        /// today-only mode.
        /// </summary>
        protected void WorkDays_Click(object sender, EventArgs e)
        {
            chkTodayEntry.Checked = false;
            WorkingDays.Checked = true;
            LoadTimesheet();
        }

        /// <summary>
        /// Page method behind hour edits. EnsureTimesheetEditable runs first and throws for an
        /// employee the caller may not act for or for a locked period. Charge is 0 when client is
        /// "529" or task starts with "9" or "3": task "305" gives 0, client "100" with task "120"
        /// gives 1. Positive hours save and zero deletes an existing entry; employeeId must fit an
        /// Int32 and date must parse under the server culture.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string SaveHoursAjax(string employeeId, string employeeName, string client, string task, string date, decimal hours, string description)
        {
            EnsureTimesheetEditable(employeeId, Convert.ToDateTime(date));
            try
            {
                TimeSheetClass _TimeSheetClass = new TimeSheetClass();

                // Get charge based on conditions
                int charge = (client == "529" || task.StartsWith("9") || task.StartsWith("3")) ? 0 : 1;

                if (hours > 0)
                {
                    _TimeSheetClass.SaveTimesheetEntry(
                        employeeName,
                        Convert.ToInt32(employeeId),
                        client,
                        "Project 2025",
                        task,
                        Convert.ToDateTime(date),
                        hours,
                        description,
                        charge,
                        SessionState._User.UserId
                    );
                }
                else
                {
                    // Check if the entry exists before attempting to delete it
                    bool exists = _TimeSheetClass.CheckTimesheetEntryExists(Convert.ToInt32(employeeId), client, "Project 2025", task, Convert.ToDateTime(date));
                    if (exists)
                    {
                        _TimeSheetClass.DeleteTimesheetEntry(Convert.ToInt32(employeeId), client, "Project 2025", task, Convert.ToDateTime(date));
                    }
                }


            }
            catch (Exception)
            {
                throw;
            }
            return "Success";
        }

        protected void TodayEntry_Click(object sender, EventArgs e)
        {
            NewDate = DateTime.Now;

            var dateRange = GetDateRange();
            WorkingDays.Checked = false;
            chkTodayEntry.Checked = true;
            LoadTimesheet();
        }

        /// <summary>
        /// Page method for the description panel: times that fail TimeSpan.TryParse become null, so
        /// "09:30" is kept and "" is null, and a duration that does not parse is 0. The permission
        /// and lock check runs first, and the entry is saved with charge 1.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static void SaveDescAjax(string userId, string userName, string client, string task, string date, string description, string fromTime, string toTime, string duration)
        {
            EnsureTimesheetEditable(userId, Convert.ToDateTime(date));
            TimeSpan parsedFromTime, parsedToTime;
            bool hasFrom = TimeSpan.TryParse(fromTime, out parsedFromTime);
            bool hasTo = TimeSpan.TryParse(toTime, out parsedToTime);
            decimal parsedDuration = 0;
            decimal.TryParse(duration, out parsedDuration);
            TimeSpan? fromTimeFinal = hasFrom ? parsedFromTime : (TimeSpan?)null;
            TimeSpan? toTimeFinal = hasTo ? parsedToTime : (TimeSpan?)null;
            TimeSheetClass _TimeSheetClass = new TimeSheetClass();
            _TimeSheetClass.SaveTimesheetEntryWithTimestamps(userName, Convert.ToInt32(userId), client, "Project 2025", task, Convert.ToDateTime(date), parsedDuration, description, 1, SessionState._User.UserId, fromTimeFinal, toTimeFinal);

        }

        /// <summary>
        /// The page methods' counterpart of the employee list and BlockIfTimesheetLocked: another employee's hours only for
        /// Admin or HR, and none in a half-month period that is submitted (Pending) or approved (Completed).
        /// </summary>
        private static void EnsureTimesheetEditable(string employeeId, DateTime date)
        {
            if (!GenericHelper.MayActFor(Convert.ToInt64(employeeId)))
                throw new UnauthorizedAccessException("Only Admin or HR can change another employee's timesheet.");

            // Computes the same half-month as GetDateRange: day 15 or earlier gives 1 to 15 (the
            // 1st plus 14 days), and day 20 of a 31-day month gives 16 to 31.
            DateTime from = new DateTime(date.Year, date.Month, date.Day <= 15 ? 1 : 16);
            DateTime to = date.Day <= 15 ? from.AddDays(14) : new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
            string status = new TimeSheetClass().GetTimesheetStatus(Convert.ToInt64(employeeId), from, to);
            if (status == "Completed" || status == "Pending")
                throw new InvalidOperationException("This timesheet is '" + status + "' and can no longer be modified.");
        }

        /// <summary>
        /// Flips the favorite for the signed-in user on the given client or task ID, with type
        /// telling which; it returns "Updated" whenever no exception occurs.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string ToggleFavorite(string type, string id, string isFav)
        {
            var dal = new TimeSheetClass();
            dal.ToggleFavorite(SessionState._User.UserId, id, type);
            return "Updated";
        }


        /// <summary>
        /// Clears both view modes and reloads; NewDate still holds the anchor Page_Load read from
        /// CalculatedDate, so the period shown is the one already stored, not reset to today.
        /// </summary>
        protected void btnCurrentPeriod_Click(object sender, EventArgs e)
        {
            chkTodayEntry.Checked = false;
            WorkingDays.Checked = false;

            LoadTimesheet();
        }

        /// <summary>
        /// Fills the stopwatch client list for the signed-in user rather than the employee in
        /// ddlEmployee, with "0" as the placeholder value that btnStartStopwatch_Click stores when
        /// nothing is chosen.
        /// </summary>
        private void LoadClients()
        {
            int userId = (int)SessionState._User.UserId;
            DataTable clientsData = GetClients(userId);

            ddlClient1.Items.Clear();
            ddlClient1.Items.Add(new ListItem("-- Select Client --", "0"));

            foreach (DataRow row in clientsData.Rows)
            {
                string id = row["ID"].ToString();
                string name = row["Name"].ToString();
                bool isFav = Convert.ToBoolean(row["IsFavorite"]);

                var li = new ListItem(name, id);
                li.Attributes["data-fav"] = isFav ? "1" : "0";
                ddlClient1.Items.Add(li);
            }
        }

        /// <summary>
        /// Returns the signed-in user's clients as objects with string Id, Name and IsFav that
        /// serialize to JSON; IsFav is the column's own text, not the "1"/"0" used in data-fav.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<object> GetClientsForDropdown()
        {
            long UserId = Convert.ToInt32(SessionState._User.UserId);
            DataTable dt;

            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            {
                SqlCommand cmd = new SqlCommand("sp_GetClientEntitiesWithFavorites", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserID", UserId);

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                dt = new DataTable();
                da.Fill(dt);
            }

            return dt.AsEnumerable().Select(r => new {
                Id = r["ID"].ToString(),
                Name = r["Name"].ToString(),
                IsFav = r["IsFavorite"].ToString()
            }).Cast<object>().ToList();
        }
        /// <summary>
        /// Same shape for tasks, built from TaskID and TaskDescription.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<object> GetTasksForDropdown()
        {
            long userId = Convert.ToInt32(SessionState._User.UserId);
            DataTable dt;

            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            {
                var timeSheetClass = new TimeSheetClass();
                dt = timeSheetClass.GetTasksWithFavorites(userId);
            }

            return dt.AsEnumerable().Select(r => new
            {
                Id = r["TaskID"].ToString(),
                Name = r["TaskDescription"].ToString(),
                IsFav = r["IsFavorite"].ToString()
            }).Cast<object>().ToList();
        }

        /// <summary>
        /// Runs sp_GetClientEntitiesWithFavorites for one user; the adapter opens and closes the
        /// connection during Fill.
        /// </summary>
        DataTable GetClients(int userId)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            {
                SqlCommand cmd = new SqlCommand("sp_GetClientEntitiesWithFavorites", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserID", userId);

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
            }

            return dt;
        }

        /// <summary>
        /// Stopwatch task list for the signed-in user; the int argument selects GetTasks(int) and
        /// its favorites list.
        /// </summary>
        private void LoadTasks()
        {
            int userId = (int)SessionState._User.UserId;
            DataTable tasksData = GetTasks(userId);

            ddlTask1.Items.Clear();
            ddlTask1.Items.Add(new ListItem("-- Select Task --", "0"));

            foreach (DataRow row in tasksData.Rows)
            {
                string id = row["TaskID"].ToString();
                string name = row["TaskDescription"].ToString();
                bool isFav = Convert.ToBoolean(row["IsFavorite"]);

                var li = new ListItem(name, id);
                li.Attributes["data-fav"] = isFav ? "1" : "0";
                ddlTask1.Items.Add(li);
            }
        }
        DataTable GetTasks(int userId)
        {
            return _timeSheetClass.GetTasksWithFavorites(userId);
        }


        /// <summary>
        /// Runs CopyTimesheetFromPeriod for the employee in ddlEmployee with the displayed range
        /// text; the button is visible only for a period other than the current one. The success
        /// toast depends only on the call not throwing, and script reloads the page after 1.5
        /// seconds. That reload is a fresh GET, so Page_Load's first-load path runs with an empty
        /// CalculatedDate and shows today's period.
        /// </summary>
        protected void btnCopyTimeSheet_Click(object sender, EventArgs e)
        {
            string connectionString = DbConfig.GetConnectionString();
            long userId = Convert.ToInt64(ddlEmployee.SelectedValue);

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("[dbo].[CopyTimesheetFromPeriod]", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserID", userId);
                    cmd.Parameters.AddWithValue("@DateRange", lblDateRangeActual.Text); // Format: MM/dd/yyyy-MM/dd/yyyy
                    conn.Open();
                    string dateRange = lblDateRange.Text;
                    object result = cmd.ExecuteScalar();
                    string message = "Timesheet successfully copied";
                    GenericHelper.ShowToastrMessage(this, message, "success");

                    var script = @"
    // keep loader visible
    showPageLoader();

    makeTimesheetTableResponsive();

    setTimeout(function () {
        window.location.href = '/Timesheet/Timesheet.aspx';
    }, 1500);
";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "responsiveTable", script, true);

                }
            }
        }

        protected void btnWithdraw_Click(object sender, EventArgs e)
        {
            // Guard: only allow withdraw when the timesheet is currently Pending.
            // Stops a user from withdrawing after admin has already approved.
            if (BlockIfWithdrawNotAllowed())
            {
                return;
            }

            // Withdraws the period's timesheet and its expense claims for the employee in
            // ddlEmployee, mails all recipients when there are any, and reopens the buttons.
            // LoadTimesheet at the end re-reads the status from the database, so lblStatus shows
            // the stored value rather than the "In Progress" set here.
            var dateRange = GetDateRange();
            _timeSheetClass.WithdrawTimesheet(Convert.ToInt64(ddlEmployee.SelectedValue), dateRange.Item1, dateRange.Item2);
            _timeSheetClass.WithdrawExpenseClaims(Convert.ToInt64(ddlEmployee.SelectedValue), dateRange.Item1, dateRange.Item2);
            string fromDate = dateRange.Item1.ToString("MM/dd/yyyy");
            string toDate = dateRange.Item2.ToString("MM/dd/yyyy");


            string dateRange1 = "From: " + fromDate + " To: " + toDate;
            string forget = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
            forget = forget.TrimEnd('/');
            var detailUrl = forget + "/Timesheet/TimeSheetApprovals.aspx";
            string employeeName = ddlEmployee.SelectedItem.Text;
            string subject = string.Format("Time sheet withdrawal by {0}", employeeName);
            List<string> recipients = _userClass.GetAllRecipientEmails();
            if (recipients.Count > 0)
            {
                _SendMail.Timesheetwithdrawal(employeeName, fromDate, toDate, subject, recipients, Server.MapPath("~/Template/"), detailUrl);
            }

            string message = "Timesheet withdrawn successfully.";
            lblStatus.Text = "In Progress";
            btnAddRow.Enabled = true;
            btnSubmit.Enabled = true;
            btnDeleteAll.Enabled = true;
            btnDeleteAll.Enabled = true;
            btnWithdraw.Enabled = false;

            var script = @"
             makeTimesheetTableResponsive();
                   setTimeout(function () {       
                     hidePageLoader(); 
                }, 1000);
            toastr.options.closeButton = true;
            toastr.options.timeOut = 6000;
            toastr.success('" + message + @"');
        ";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "WithdrawSuccess", script, true);
            LoadTimesheet(); // Refresh after withdraw
        }


        /// <summary>
        /// Binds the export rows of the displayed period to gvExport.
        /// </summary>
        private void BindGrid()
        {
            DataTable dt = GetTimesheetData();
            gvExport.DataSource = dt;
            gvExport.DataBind();
        }

        /// <summary>
        /// Export rows for the employee in ddlEmployee over the half-month GetDateRange returns.
        /// </summary>
        private DataTable GetTimesheetData()
        {
            var dateRange = GetDateRange();
            return _timeSheetClass.GetTimesheetExportData(Convert.ToInt64(ddlEmployee.SelectedValue), dateRange.Item1, dateRange.Item2);
        }

        // XLS
        protected void lnkExportXls_Click(object sender, EventArgs e)
        {
            // Sends gvExport's HTML with an Excel MIME type and an .xls name, which spreadsheet
            // programs open as a table. RenderControl outside the form only works because
            // VerifyRenderingInServerForm is overridden to skip its check, and Response.End stops
            // the page so no page markup follows the grid.
            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=TimesheetExport.xls");
            Response.ContentType = "application/vnd.ms-excel";
            Response.Charset = "";
            StringWriter sw = new StringWriter();
            HtmlTextWriter hw = new HtmlTextWriter(sw);

            // Paging is turned off so every row of the period is written, not just one page.
            gvExport.AllowPaging = false;
            var dt = GetTimesheetData();
            gvExport.DataSource = dt;
            gvExport.DataBind();



            gvExport.RenderControl(hw);

            Response.Output.Write(sw.ToString());
            Response.Flush();
            Response.End();
        }

        // Correct override method
        public override void VerifyRenderingInServerForm(Control control)
        {
            // No implementation required
        }


        protected void lnkExportXlsx_Click(object sender, EventArgs e)
        {
            var dt = GetTimesheetData();
            // The spreadsheet library needs a license context set before an ExcelPackage is
            // created.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;

            using (ExcelPackage pck = new ExcelPackage())
            {
                var ws = pck.Workbook.Worksheets.Add("Timesheet");
                // Rows start at A1 with the column names as a header row; column 1 gets the
                // MM-dd-yyyy number format and the header row is made bold below.
                ws.Cells["A1"].LoadFromDataTable(dt, true);
                ws.Column(1).Style.Numberformat.Format = "MM-dd-yyyy";

                // Dimension spans the filled cells, so autofit covers both header and data.
                ws.Cells[ws.Dimension.Address].AutoFitColumns();

                using (var range = ws.Cells[1, 1, 1, dt.Columns.Count])
                {
                    range.Style.Font.Bold = true;
                }

                Response.Clear();
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("content-disposition", "attachment; filename=TimesheetExport.xlsx");
                Response.BinaryWrite(pck.GetAsByteArray());
                Response.End();
            }
        }

        /// <summary>
        /// Stores the chosen employee in the session so later requests, such as SetSelectedUser and
        /// btnSubmit_Click's minimum-hours lookup, act on it, then reloads that employee's
        /// stopwatch and grid.
        /// </summary>
        protected void ddlEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            SessionState._User.OtherUser = Convert.ToInt32(ddlEmployee.SelectedValue);
            SessionState._User.OtherUserName = ddlEmployee.SelectedItem.Text;
            LoadStopwatchTrackingData();
            LoadTimesheet();
        }
    }
}
