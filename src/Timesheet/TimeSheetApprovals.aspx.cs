/*
 * Drives the timesheet approvals screen with Pending, Unsubmitted and Archive tabs, and the
 * current tab travels between requests in the hfActiveTab hidden field. The chosen period is
 * shared by the dropdown, the start and end text boxes and the SelectedDateRange session entry.
 * FillDateRange restores or picks it, PopulateDateInputsFromSelection copies it into the text
 * boxes, and TrySyncDateRangeFromInputs maps typed dates back to a dropdown item. SetData turns
 * the tab into a status, and BindRepeaterByTab loads and binds only that tab's repeater. Approving
 * checked Pending rows sets them to Completed, and the hidden reject postback sets a row back to
 * In Progress with a reason; both send mail and reload the page on success.
 */
using System;
using System.Linq;
using System.Data;
using System.Web.UI;
using System.Web;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using ElreDor.Classes;
using System.Web.Services;
using System.Globalization;


namespace ElreDor.Timesheet
{
    public class TimeSheetApprovals : System.Web.UI.Page
    {
        /// <summary>
        /// Tab anchors whose class attribute is reset on each postback from hfActiveTab.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlAnchor tabPending;
        protected System.Web.UI.HtmlControls.HtmlAnchor tabUnsubmitted;
        protected System.Web.UI.HtmlControls.HtmlAnchor tabArchive;
        protected TextBox txtPeriodRange;
        protected TextBox txtStartDate;
        protected TextBox txtEndDate;
        protected DropDownList ddlDateRange;
        protected RequiredFieldValidator rfvPeriodRange;
        protected RequiredFieldValidator rfvDateRange;
        protected Button btnFilter;
        protected Button btn_ApproveAll;
        protected HiddenField hfActiveTab;
        protected CheckBox chkAll;
        protected Repeater RepeaterPending;
        protected Repeater RepeaterUnsubmitted;
        protected Repeater RepeaterArchive;
        /// <summary>
        /// Hidden fields that carry the row being rejected; btnHiddenPostback_Click reads them.
        /// </summary>
        protected HiddenField IdEmployee;
        protected HiddenField EmailEmployee;
        protected HiddenField Reasonreject;
        protected HiddenField UserName;
        protected HiddenField hdnDateRange;
        protected Button btnHiddenPostback;

        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        private TimeSheetClass timeSheetClass = new TimeSheetClass();

        /// <summary>
        /// Maps a status string to CSS classes by exact, case-sensitive match; BindRepeaterByTab
        /// stores the result in each row's CssClass column.
        /// </summary>
        public static class StatusHelper
        {
            public static string GetCssClass(string status)
            {
                switch (status)
                {
                    case "Pending":
                        return "status stat-warning";
                    case "Completed":
                        return "status stat-success";
                    case "In Progress":
                        return "status stat-info";
                    default:
                        return "status stat-default";  // Default class
                }
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role redirects to login and ends the response.
            if (Classes.SessionState._User == null || string.IsNullOrEmpty(Classes.SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // Managers cannot approve submissions
            if (IsManagerRole(Classes.SessionState._User.role))
            {
                // Disabled on every request for manager roles; btn_ApproveAll_Click repeats the
                // same check before doing any work.
                btn_ApproveAll.Enabled = false;
            }
            PageLoaderHelper.ShowPageLoader(this);
            if (!IsPostBack)
            {
                // Default active tab should be Pending when page is first loaded
                this.hfActiveTab.Value = "#Pending";
                // FillDateRange must run before SetData, because SetData and BindRepeaterByTab
                // read the dropdown and the text boxes it fills.
                this.FillDateRange();
                this.SetData();
            }
            else
            {
                // Preserve active tab on postback
                string activeTab = this.hfActiveTab.Value;
                // Only the anchor matching hfActiveTab keeps "active show"; an empty value falls
                // back to Pending, matching the default set on the first load.
                this.tabPending.Attributes["class"] = (activeTab == "#Pending" || string.IsNullOrEmpty(activeTab)) ? "active show" : "";
                this.tabUnsubmitted.Attributes["class"] = activeTab == "#Unsubmitted" ? "active show" : "";
                this.tabArchive.Attributes["class"] = activeTab == "#Archive" ? "active show" : "";

                // Reads the posted __EVENTTARGET field through the page's postEventSourceID
                // constant. Only a postback raised with the literal target "TabClick" refills the
                // dropdown and rebinds; other postbacks leave binding to their event handlers.
                string eventTarget = Request[postEventSourceID];

                if (eventTarget == "TabClick")
                {
                    // Rebind all control values
                    this.FillDateRange();
                    this.SetData();
                }
            }
        }

        /// <summary>
        /// Matches "Manger" or "Manager" ignoring case; a null or blank role is not a manager.
        /// </summary>
        private static bool IsManagerRole(string role)
        {
            if (string.IsNullOrWhiteSpace(role)) return false;
            return role.Equals("Manger", StringComparison.OrdinalIgnoreCase) ||
                   role.Equals("Manager", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fills the period dropdown and chooses its selection: a usable session value wins,
        /// otherwise a period picked from today's date, and either way the text boxes are then
        /// filled from the selection.
        /// </summary>
        private void FillDateRange()
        {
            try
            {
                DataTable dt = this._CommonClass.GetDateRangeTimeSheet().Tables[0];

                // A "Select" entry is added ahead of the rows; PopulateDateInputsFromSelection and
                // btnFilter_Click treat a value of "0" as no choice.
                this._FillControls.FillDropDownList(this.ddlDateRange, dt, "Name", "Id", "Select", "0", "0");

                // If there's a previously selected date range in session, use it
                if (Session["SelectedDateRange"] != null)
                {
                    // The session value is either an Id from the list or a dynamic range text
                    // written by TrySyncDateRangeFromInputs, such as "11/01/2025 - 11/15/2025".
                    var selectedValue = Session["SelectedDateRange"].ToString();

                    // If the session value is a dynamic range (MM/dd/yyyy-MM/dd/yyyy) and not present in the list,
                    // add it on-the-fly so the user can continue to navigate from this selection.
                    if (this.ddlDateRange.Items.FindByValue(selectedValue) == null)
                    {
                        DateTime sessionStart, sessionEnd;
                        // Only values that parse as a valid start-end range are added back; an
                        // unknown Id does not parse and falls through to the date-based choice
                        // below.
                        if (TryParseDateRangeText(selectedValue, out sessionStart, out sessionEnd))
                        {
                            this.ddlDateRange.Items.Add(new ListItem(selectedValue, selectedValue));
                        }
                    }

                    if (this.ddlDateRange.Items.FindByValue(selectedValue) != null)
                    {
                        // Returning here keeps the session choice and skips the date-based choice
                        // below, so the session entry is not overwritten.
                        this.ddlDateRange.SelectedValue = selectedValue;
                        PopulateDateInputsFromSelection();
                        return;
                    }
                }

                // Otherwise, select a period based on today's date
                DateTime today = DateTime.Today;
                // Tracks three candidates: the period containing today, the latest period that
                // ended before today, and, once the current period is known, the latest period
                // that ended before it began.
                DataRow currentPeriodRow = null;
                DateTime currentPeriodStartDate = DateTime.MinValue;
                DataRow previousPeriodRow = null;
                DateTime previousPeriodEndDate = DateTime.MinValue;
                DataRow mostRecentPeriodRow = null;
                DateTime mostRecentEndDate = DateTime.MinValue;

                // Find the period that contains today's date, and the most recent period that has ended
                foreach (DataRow row in dt.Rows)
                {
                    // Name is split on every hyphen, so "11/01/2025 - 11/15/2025" gives two parts
                    // that Trim cleans, while names with more hyphens are ignored.
                    string dateRangeText = row["Name"].ToString();
                    string[] dates = dateRangeText.Split('-');
                    if (dates.Length == 2)
                    {
                        DateTime startDate, endDate;
                        if (DateTime.TryParse(dates[0].Trim(), out startDate) &&
                            DateTime.TryParse(dates[1].Trim(), out endDate))
                        {
                            // Check if today's date falls within this period
                            if (today >= startDate && today <= endDate)
                            {
                                // Dates parsed without a time fall at midnight, so the check is
                                // inclusive on both days; with overlapping periods the last
                                // matching row in table order is kept, because the loop does not
                                // stop.
                                currentPeriodRow = row;
                                currentPeriodStartDate = startDate;
                            }
                            // Otherwise check if this period has ended and is more recent than the current most recent
                            else if (endDate < today && endDate > mostRecentEndDate)
                            {
                                // Because this is an else branch, the period that contains today
                                // is never counted as ended.
                                mostRecentEndDate = endDate;
                                mostRecentPeriodRow = row;
                            }
                        }
                    }
                }

                // If the current period was found, look for the latest period that ended before it started
                if (currentPeriodRow != null)
                {
                    // A second pass is needed because the current period's start is known only
                    // once the first pass has seen every row.
                    foreach (DataRow row in dt.Rows)
                    {
                        string dateRangeText = row["Name"].ToString();
                        string[] dates = dateRangeText.Split('-');
                        if (dates.Length == 2)
                        {
                            DateTime startDate, endDate;
                            if (DateTime.TryParse(dates[0].Trim(), out startDate) &&
                                DateTime.TryParse(dates[1].Trim(), out endDate) &&
                                endDate.Date < currentPeriodStartDate.Date &&
                                endDate.Date > previousPeriodEndDate.Date)
                            {
                                previousPeriodEndDate = endDate.Date;
                                previousPeriodRow = row;
                            }
                        }
                    }
                }

                // Prefer the period before the current one, then the most recent ended period, then the current period
                DataRow selectedPeriodRow = previousPeriodRow ?? mostRecentPeriodRow ?? currentPeriodRow;
                // Example: with periods 11/01/2025-11/15/2025 and 11/16/2025-11/30/2025 and today
                // 11/20/2025, the second period is current and the first ended before it began, so
                // the first is selected and saved to session. If no row parses, nothing is
                // selected and the session is left alone.
                if (selectedPeriodRow != null)
                {
                    this.ddlDateRange.SelectedValue = selectedPeriodRow["Id"].ToString();
                    Session["SelectedDateRange"] = this.ddlDateRange.SelectedValue;
                }
                // Runs even when nothing was selected; the method returns at once when the
                // placeholder is selected.
                PopulateDateInputsFromSelection();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown as a generic toast; the dropdown keeps whatever
                // items were already added.
                this._ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage",
                $"toastr.error('{errorMessage}');", true);
            }
        }

        /// <summary>
        /// Copies the selected period into the start, end and label text boxes. It tries the item
        /// value first, which works for dynamic entries, then the item text, because database rows
        /// carry their dates in the Name text.
        /// </summary>
        private void PopulateDateInputsFromSelection()
        {
            try
            {
                // An empty selection or the placeholder leaves the text boxes untouched.
                if (this.ddlDateRange.SelectedItem == null || string.IsNullOrEmpty(this.ddlDateRange.SelectedValue) || this.ddlDateRange.SelectedValue == "0")
                {
                    return;
                }

                string rangeText = this.ddlDateRange.SelectedValue; // should be in format like MM/dd/yyyy-MM/dd/yyyy
                DateTime startDate, endDate;
                if (!TryParseDateRangeText(rangeText, out startDate, out endDate))
                {
                    // Fallback to the item text if the value is not parseable
                    rangeText = this.ddlDateRange.SelectedItem.Text ?? string.Empty;
                }
                // If neither value nor text parses, the boxes keep their previous content.
                if (!TryParseDateRangeText(rangeText, out startDate, out endDate))
                {
                    return;
                }

                // Written in MM/dd/yyyy form, the same form TrySyncDateRangeFromInputs uses to
                // build its expected item text.
                this.txtStartDate.Text = startDate.ToString("MM/dd/yyyy");
                this.txtEndDate.Text = endDate.ToString("MM/dd/yyyy");

                // Refresh period label to "dd MMM yy - dd MMM yy" format (e.g. 01 Nov 25 - 28 Nov 25)
                this.txtPeriodRange.Text = FormatRangeLabel(startDate, endDate);
            }
            catch (Exception ex)
            {
                // Errors here are only logged, so the page still renders with the earlier text-box
                // values.
                this._ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Formats date range in the standard format: "dd MMM yy - dd MMM yy" (e.g. "02 Feb 26 - 17 Feb 26")
        /// </summary>
        private static string FormatRangeLabel(DateTime startDate, DateTime endDate)
        {
            // InvariantCulture keeps English month abbreviations whatever the server culture is.
            return startDate.ToString("dd MMM yy", CultureInfo.InvariantCulture)
                 + " - " + endDate.ToString("dd MMM yy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses "start-end" text split on single hyphens, allowing spaces around either date. It
        /// fails on null or blank text, on anything other than two parts, on a half that does not
        /// parse, or when the end comes before the start. Example: "11/15/2025 - 11/01/2025" parses
        /// but returns false because it is reversed.
        /// </summary>
        private static bool TryParseDateRangeText(string text, out DateTime startDate, out DateTime endDate)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            var parts = text.Split('-');
            if (parts.Length != 2)
            {
                return false;
            }

            // Short-circuiting leaves endDate at its default when the start half does not parse.
            return DateTime.TryParse(parts[0].Trim(), out startDate)
                   && DateTime.TryParse(parts[1].Trim(), out endDate)
                   && endDate.Date >= startDate.Date;
        }

        /// <summary>
        /// Maps the typed start and end dates onto a dropdown item, preferring an existing item
        /// whose text matches and otherwise adding a dynamic item. It returns false when either
        /// date does not parse or the range is reversed, leaving the selection unchanged, and also
        /// returns false on an exception.
        /// </summary>
        private bool TrySyncDateRangeFromInputs()
        {
            try
            {
                DateTime startDate;
                DateTime endDate;
                if (!DateTime.TryParse(this.txtStartDate.Text, out startDate) ||
                    !DateTime.TryParse(this.txtEndDate.Text, out endDate))
                {
                    return false;
                }

                if (endDate.Date < startDate.Date)
                {
                    return false;
                }

                // Example: 11/01/2025 and 11/15/2025 give "11/01/2025-11/15/2025", and an item
                // whose text is "11/01/2025 - 11/15/2025" matches once its spaces are removed.
                string expectedValue = startDate.ToString("MM/dd/yyyy") + "-" + endDate.ToString("MM/dd/yyyy");

                // First try to match an existing list item, ignoring spaces
                foreach (ListItem item in this.ddlDateRange.Items)
                {
                    // The placeholder and empty values are never matched.
                    if (item.Value == "0" || string.IsNullOrEmpty(item.Value))
                    {
                        continue;
                    }

                    string normalized = (item.Text ?? string.Empty).Replace(" ", "");
                    if (string.Equals(normalized, expectedValue.Replace(" ", ""), StringComparison.OrdinalIgnoreCase))
                    {
                        // A match selects the existing item but does not write the session;
                        // btnFilter_Click stores the selection afterwards.
                        this.ddlDateRange.SelectedValue = item.Value;
                        return true;
                    }
                }

                // If no existing option matches, add (or reuse) a dynamic option so server-side logic and session both see it
                string dynamicValue = startDate.ToString("MM/dd/yyyy") + " - " + endDate.ToString("MM/dd/yyyy");
                var existing = this.ddlDateRange.Items.FindByValue(dynamicValue);
                if (existing == null)
                {
                    existing = new ListItem(dynamicValue, dynamicValue);
                    this.ddlDateRange.Items.Add(existing);
                }
                this.ddlDateRange.SelectedValue = dynamicValue;

                // Also persist this selection to session
                Session["SelectedDateRange"] = dynamicValue;
                return true;
            }
            catch (Exception ex)
            {
                this._ErrorLog.InsertErrorlog(ex);
                return false;
            }
        }


        protected void btn_ApproveAll_Click(object sender, EventArgs e)
        {
            // Managers cannot approve submissions
            if (Classes.SessionState._User == null || IsManagerRole(Classes.SessionState._User.role))
            {
                // A missing user or a manager role leaves the handler with no message.
                return;
            }

            try
            {
                bool anyChecked = false;
                bool anyApproved = false;

                // The Pending repeater is not rebound on an ordinary postback, so these items and
                // their checkbox states are the ones restored from the previous render.
                foreach (RepeaterItem item in RepeaterPending.Items)
                {
                    // The checkbox with ID "CategoryID" marks a row as chosen; rows without it, or
                    // unchecked, are skipped.
                    CheckBox chkBox = (CheckBox)item.FindControl("CategoryID");
                    if (chkBox != null && chkBox.Checked)
                    {
                        anyChecked = true;

                        HiddenField hfEmployeeID = (HiddenField)item.FindControl("hfEmployeeID");
                        HiddenField hfEmailID = (HiddenField)item.FindControl("hfEmailID");
                        HiddenField hfEmployeenName = (HiddenField)item.FindControl("hfEmployeenName");
                        HiddenField hfDateRange = (HiddenField)item.FindControl("hfDateRange");

                        string employeeID = hfEmployeeID?.Value;
                        string emailID = hfEmailID?.Value;
                        // The employee ID and email tolerate a missing control through ?., but the
                        // date-range and name controls are read directly and must exist in each
                        // row.
                        string dateRange = hfDateRange.Value ?? "";
                        string employeename = hfEmployeenName.Value;

                        // Update the timesheet status
                        bool updateSuccess = UpdateTimeSheetApprovalStatus(employeeID, dateRange, "Completed", "", SessionState._User?.UserId);

                        // Each row is updated and mailed on its own; a failed update skips only
                        // that row's mail, and one success is enough for the success message.
                        if (updateSuccess)
                        {
                            anyApproved = true;
                            // Send email notification
                            SendMail sendMail = new SendMail();
                            // The mail template folder is resolved from the app-relative
                            // ~/Template/ path.
                            sendMail.TimeSheetApprovedMail(employeename, dateRange, "Timesheet Approved", emailID, Server.MapPath("~/Template/"), "Timesheet");
                        }
                    }
                }

                // This check comes after the loop, since only the loop can tell whether anything
                // was checked.
                if (!anyChecked)
                {
                    string errorMessage = "Please select at least one timesheet to approve";
                    string script = $"toastr.error('{errorMessage}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                    return;
                }

                if (anyApproved)
                {
                    // After one second the page is loaded again by plain navigation, so the
                    // Pending list is fetched afresh.
                    string successMessage = @"
         
                toastr.success('All selected timesheets were approved.');
                setTimeout(function() {
                    window.location.href = '/Timesheet/TimeSheetApprovals.aspx';
                }, 1000);";
                    ScriptManager.RegisterStartupScript(this, GetType(), "batchSuccess", successMessage, true);
                }
                else
                {
                    string errorMessage = "toastr.error('No timesheets were updated.');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "batchFailure", errorMessage, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        public bool UpdateTimeSheetApprovalStatus(string employeeID, string dateRange, string status, string RejectionReason = "", long? approverId = null)
        {
            // Passes the optional approverId through to the data layer; the approval loop supplies
            // the current user's id.
            return timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason, approverId);
        }



        //*****************************************************************Repeater binding code start ****************************************
        protected void RepeaterArchive_ItemDataBound(Object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a DataRowView; header, footer and separator items are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView row = (DataRowView)e.Item.DataItem;
                // The local named UserName hides the page's UserName hidden field within this
                // method.
                string UserName = row["User_Id"].ToString();
                string EmployeeID = row["EmployeeID"].ToString();
                string emailid = row["email_id"].ToString();

                LinkButton rejectBtn = (LinkButton)e.Item.FindControl("lnkReject");
                if (rejectBtn != null)
                {
                    // Besides the user, email and employee values, the row's Timings text is
                    // passed as a fourth encoded argument, so the bound data must also have a
                    // Timings column; return false keeps the link from posting back.
                    rejectBtn.OnClientClick = $"openRejectModal('{HttpUtility.JavaScriptStringEncode(UserName)}','{HttpUtility.JavaScriptStringEncode(emailid)}','{HttpUtility.JavaScriptStringEncode(EmployeeID)}','{HttpUtility.JavaScriptStringEncode(row["Timings"].ToString())}'); return false;";
                }
            }
        }


        protected void btnFilter_Click(object sender, EventArgs e)
        {
            try
            {
                // If custom dates are provided, first try to map them to an existing/dynamic dropdown entry
                bool hasCustomDates = !string.IsNullOrEmpty(this.txtStartDate.Text) && !string.IsNullOrEmpty(this.txtEndDate.Text);
                // Custom dates take priority: when both text boxes hold text they must map onto a
                // dropdown item, otherwise the period label is highlighted and the request stops.
                if (hasCustomDates)
                {
                    // On success TrySyncDateRangeFromInputs has already selected a real item, so
                    // the placeholder check below passes.
                    if (!TrySyncDateRangeFromInputs())
                    {
                        string dateHighlight = $"$('#{this.txtPeriodRange.ClientID}').addClass('border-danger');";
                        ScriptManager.RegisterStartupScript(this, GetType(), "highlightDateError", dateHighlight, true);

                        string dateError = "Please select a valid date range (end date on or after start date).";
                        dateHighlight += $"toastr.error('{dateError}');";
                        ScriptManager.RegisterStartupScript(this, GetType(), "showDateValidationError", dateHighlight, true);
                        return;
                    }
                }

                // Save the current selection in session for future navigation (only if it's a valid selection)
                if (!string.IsNullOrEmpty(this.ddlDateRange.SelectedValue) && this.ddlDateRange.SelectedValue != "0")
                {
                    // Stored only for a real selection, so a later first load of the page restores
                    // it through FillDateRange.
                    Session["SelectedDateRange"] = this.ddlDateRange.SelectedValue;
                }

                // Validate date range selection
                if (string.IsNullOrEmpty(this.ddlDateRange.SelectedValue) || this.ddlDateRange.SelectedValue == "0")
                {
                    // Highlight the field
                    string script = $"$('#{this.txtPeriodRange.ClientID}').addClass('border-danger');";
                    // The highlight targets the period label text box, not the dropdown.
                    ScriptManager.RegisterStartupScript(this, GetType(), "highlightError", script, true);

                    // Show toastr error message
                    string errorMessage = "Please select a valid date range.";
                    script += $"toastr.error('{errorMessage}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showValidationError", script, true);
                    return;
                }
                else
                {
                    // Clear error highlight if date is valid
                    string clearScript = $"$('#{this.txtPeriodRange.ClientID}').removeClass('border-danger');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "clearError", clearScript, true);
                }

                // Rebinds only the active tab's repeater for the new period.
                SetData();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // Show toastr error message
                string errorMessage = "Something went wrong. Please try again later.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }


        /// <summary>
        /// Turns the active tab into a status and hands both to BindRepeaterByTab. An empty tab
        /// value counts as Pending here, but BindRepeaterByTab acts only on the exact tab strings,
        /// so nothing is bound in that case.
        /// </summary>
        private void SetData()
        {
            try
            {
                // Get the selected time sheet date range from the dropdown list
                string timeSheetDate = this.ddlDateRange.SelectedValue;
                string status = "";
                string activeTab = this.hfActiveTab.Value;

                // Determine the status based on the active tab
                if (activeTab == "#Pending" || string.IsNullOrEmpty(activeTab))
                {
                    status = "Pending";
                }
                else if (activeTab == "#Unsubmitted")
                {
                    status = "In Progress";
                }
                else if (activeTab == "#Archive")
                {
                    status = "Completed";
                }

                // Call the common method to bind data based on the active tab
                BindRepeaterByTab(activeTab, timeSheetDate, status);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // Show toastr error message
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Loads and binds data for one tab only; the other repeaters keep the items they already
        /// had.
        /// </summary>
        private void BindRepeaterByTab(string activeTab, string timeSheetDate = null, string status = null)
        {
            try
            {
                TimeSheetClass obj = new TimeSheetClass();
                DataTable dtResult = null;

                // Determine which data to load based on active tab
                if (activeTab == "#Pending")
                {
                    // The Pending tab always calls GetTimeSheetSummaryByCurrentHalf, ignoring the
                    // chosen period and the text boxes.
                    dtResult = obj.GetTimeSheetSummaryByCurrentHalf("Pending");
                }
                else if (activeTab == "#Unsubmitted")
                {
                    // If custom dates provided, use them; otherwise use timeSheetDate
                    if (!string.IsNullOrEmpty(this.txtStartDate.Text) && !string.IsNullOrEmpty(this.txtEndDate.Text))
                    {
                        DateTime startDate, endDate;
                        if (DateTime.TryParse(this.txtStartDate.Text, out startDate) &&
                            DateTime.TryParse(this.txtEndDate.Text, out endDate) &&
                            endDate.Date >= startDate.Date)
                        {
                            // Valid text-box dates replace the dropdown value with the spaced
                            // form, for example "11/01/2025 - 11/15/2025"; invalid or reversed
                            // dates leave the dropdown value, which may be a database Id or a
                            // dynamic range text.
                            timeSheetDate = $"{startDate:MM/dd/yyyy} - {endDate:MM/dd/yyyy}";
                        }
                    }
                    dtResult = obj.GetTimeSheetSummaryByMonthParts_Unsubmitted(timeSheetDate, "In Progress");
                }
                else if (activeTab == "#Archive")
                {
                    // If custom dates provided, use them; otherwise use timeSheetDate
                    if (!string.IsNullOrEmpty(this.txtStartDate.Text) && !string.IsNullOrEmpty(this.txtEndDate.Text))
                    {
                        DateTime startDate, endDate;
                        if (DateTime.TryParse(this.txtStartDate.Text, out startDate) &&
                            DateTime.TryParse(this.txtEndDate.Text, out endDate) &&
                            endDate.Date >= startDate.Date)
                        {
                            // Archive applies the same text-box override and asks for Completed
                            // summaries.
                            timeSheetDate = $"{startDate:MM/dd/yyyy} - {endDate:MM/dd/yyyy}";
                        }
                    }
                    dtResult = obj.GetTimeSheetSummaryByMonthParts(timeSheetDate, "Completed");
                }

                // Assigning CSS class to DataTable
                if (dtResult != null)
                {
                    dtResult.Columns.Add("CssClass", typeof(string));

                    foreach (DataRow row in dtResult.Rows)
                    {
                        string currentStatus = row["Status"].ToString();
                        // Example: a row with Status "Completed" gets "status stat-success".
                        row["CssClass"] = StatusHelper.GetCssClass(currentStatus); // Set CSS class
                    }
                }

                // Bind data to the appropriate repeater based on active tab
                if (activeTab == "#Pending")
                {
                    // A null result binds as an empty repeater.
                    RepeaterPending.DataSource = dtResult;
                    RepeaterPending.DataBind();
                }
                else if (activeTab == "#Unsubmitted")
                {
                    RepeaterUnsubmitted.DataSource = dtResult;
                    RepeaterUnsubmitted.DataBind();
                }
                else if (activeTab == "#Archive")
                {
                    RepeaterArchive.DataSource = dtResult;
                    RepeaterArchive.DataBind();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // Show toastr error message
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        //*****************************************************************Repeater binding code end ****************************************

        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            // Reads the row being rejected from the hidden fields posted back with this click.
            string employeeID = IdEmployee.Value;
            string name = UserName.Value;
            string rejectionReason = Reasonreject.Value;
            string email_id = EmailEmployee.Value;
            // The period text is chosen in this order: hdnDateRange, then the two text boxes
            // joined by a bare hyphen, then the selected item's text when it is not the
            // placeholder, and last the raw selected value. Example: with hdnDateRange empty and
            // the boxes holding 11/01/2025 and 11/15/2025, it becomes "11/01/2025-11/15/2025".
            string timeSheetDate = !string.IsNullOrEmpty(hdnDateRange.Value) ? hdnDateRange.Value : (!string.IsNullOrEmpty(txtStartDate.Text) && !string.IsNullOrEmpty(txtEndDate.Text))
        ? txtStartDate.Text + "-" + txtEndDate.Text
        : (ddlDateRange.SelectedItem != null && ddlDateRange.SelectedValue != "0")
            ? ddlDateRange.SelectedItem.Text
            : ddlDateRange.SelectedValue;

            try
            {
                // Sets the row back to In Progress with the reason and the current user's id.
                // UpdateTimeSheetStatus reports success or failure itself and returns nothing, so
                // the rejection mail below is sent after either outcome.
                UpdateTimeSheetStatus(employeeID, timeSheetDate, "In Progress", rejectionReason, SessionState._User?.UserId);
                SendMail sendMail = new SendMail();
                // The same period text used for the update appears in the mail.
                sendMail.TimeSheetRejectiondMail(name, timeSheetDate, "Timesheet Rejected", email_id, rejectionReason, Server.MapPath("~/Template/"), "Timesheet");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // Show toastr error message
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        public void UpdateTimeSheetStatus(string employeeID, string dateRange, string status, string RejectionReason, long? approverId = null)
        {
            // On success a toast is shown and the approvals page reloads after one second; a false
            // result shows an error toast and the page stays as posted.
            bool updateSuccess = timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason, approverId);

            if (updateSuccess)
            {
                string successMessage = @"
                  toastr.success('Timesheet status updated successfully.');
                  setTimeout(function() {
                      window.location.href = '/Timesheet/TimeSheetApprovals.aspx';
                  }, 1000);";
                ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", successMessage, true);
            }
            else
            {
                // Show toastr error message
                string errorMessage = "No records were updated.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
    }
}
