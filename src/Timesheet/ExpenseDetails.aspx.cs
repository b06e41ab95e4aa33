/*
 * Runs an expense claim review page with three tabs (pending, in progress, approved). It binds
 * claim summaries into repeaters and lets reviewers approve, reopen or reject the checked rows. It
 * also exports the selection as an Excel sheet, as merged receipt PDFs or as one zip bundle. The
 * active tab is kept in hfActiveTab and decides which repeater is read and which status is queried
 * or exported. Each action reads the checked rows' hidden employee id and date range, calls
 * ExpenseClaimClass and reports through toastr scripts, often followed by a reload. Exports narrow
 * query results to the selected User_Id values and stamp each receipt PDF with a user and period
 * header before merging or zipping.
 */
using ElreDor.Classes;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.ModelBinding;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace ElreDor.Timesheet
{
    public partial class ExpenseDetails : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on every request. It requires a logged-in user with a role, records the manager
        /// flag, and binds data only on the first load or on a tab-switch postback. Other postbacks
        /// skip rebinding, so the repeater items are rebuilt from view state and still hold the
        /// checkbox states that the click handlers read.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the request to the login page. The true
            // argument ends the response, so nothing below runs for that request.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            var isManagerRole = IsManagerRole(SessionState._User.role);
            // The flag is written to ViewState on every request, before any binding, because
            // RepeaterArchive_ItemDataBound reads it from there to decide how to render each
            // reject link.
            ViewState["IsManagerRole"] = isManagerRole;
            // For manager roles the approve-all button and the actions dropdown wrapper are
            // switched off on the server. Because this runs on every request, they stay off on
            // postbacks as well.
            if (isManagerRole)
            {
                btn_ApproveAll.Enabled = false;
                actionsDropdownWrapper.Visible = false;
            }

            if (!IsPostBack)
            {
                // The first load always opens on the Pending tab. FillDateRange runs before
                // SetData because SetData reads ddlDateRange.SelectedValue to build its date
                // filter.
                hfActiveTab.Value = "#Pending";
                FillDateRange();
                SetData();
                return;
            }

            // Handle postback
            string activeTab = hfActiveTab.Value;

            // Keep tabs looking selected
            tabPending.Attributes["class"] = (activeTab == "#Pending" || string.IsNullOrEmpty(activeTab)) ? "active show" : "";
            // Each anchor is re-marked from the posted hfActiveTab value. When that value is one
            // of the three tab keys or empty, exactly one anchor gets "active show".
            tabUnsubmitted.Attributes["class"] = (activeTab == "#Unsubmitted") ? "active show" : "";
            tabArchive.Attributes["class"] = (activeTab == "#Archive") ? "active show" : "";

            // postEventSourceID is the Page constant that names the posted event-target field. A
            // postback whose target is "TabClick" reloads the dropdown and rebinds the newly
            // active tab, while button postbacks fall through to their own handlers.
            string eventSource = Request[postEventSourceID];

            if (eventSource == "TabClick")
            {
                FillDateRange();
                SetData();
                return;
            }
        }
        /// <summary>
        /// Trims the role and compares it case-insensitively against both accepted spellings. So "
        /// MANAGER " and "manger" both return true, while null or whitespace returns false.
        /// </summary>
        private static bool IsManagerRole(string role)
        {
            if (string.IsNullOrWhiteSpace(role))
                return false;

            role = role.Trim();
            return role.Equals("Manger", StringComparison.OrdinalIgnoreCase)
                   || role.Equals("Manager", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// These helpers are instance fields, so each page instance, and therefore each request,
        /// creates its own.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        TimeSheetClass timeSheetClass = new TimeSheetClass();
        ExpenseClaimClass _ExpenseClaimClass = new ExpenseClaimClass();

        /// <summary>
        /// Fills the date-range list, then reselects the range that btnFilter_Click saved in
        /// Session. A saved value that is no longer in the list falls back to "0", which the rest
        /// of the page treats as no date filter. Failures are logged and shown as a generic toast
        /// instead of breaking the page.
        /// </summary>
        private void FillDateRange()
        {
            try
            {
                DataTable dt1 = _CommonClass.GetDateRangeTimeSheet().Tables[0];
                _FillControls.FillDropDownList(ddlDateRange, dt1, "Name", "Id", "All", "0", "0");

                if (Session["SelectedExpenseDateRange"] != null)
                {
                    string savedValue = Session["SelectedExpenseDateRange"].ToString();
                    // The FindByValue check guards the assignment, because setting SelectedValue
                    // to a value that is not in the list throws.
                    if (ddlDateRange.Items.FindByValue(savedValue) != null)
                    {
                        ddlDateRange.SelectedValue = savedValue;
                        return;
                    }
                }

                ddlDateRange.SelectedValue = "0";
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                ScriptManager.RegisterStartupScript(this,this.GetType(), "showErrorMessage", "toastr.error('" + message + "');", true);
            }
        }

        /// <summary>
        /// Moves the checked rows of the active tab back to "Pending". No approver id is sent and
        /// no mail goes out.
        /// </summary>
        protected void btnMarkPending_Click(object sender, EventArgs e)
        {
            BatchUpdateSelectedExpenseStatuses("Pending");
        }

        /// <summary>
        /// Approves the checked rows of the active tab. It records the current user as approver and
        /// mails each employee whose row has both a name and an address.
        /// </summary>
        protected void btnMarkApproved_Click(object sender, EventArgs e)
        {
            BatchUpdateSelectedExpenseStatuses("Approved", true);
        }

        /// <summary>
        /// Updates the selected rows one at a time through UpdateExpenseClaimStatus and counts the
        /// successes. A row whose update returns false is skipped without stopping the rest. A
        /// single toast then reports the count, and on success the page reloads so every tab shows
        /// fresh data.
        /// </summary>
        private void BatchUpdateSelectedExpenseStatuses(string status, bool sendApprovedEmail = false)
        {
            try
            {
                var selectedRows = GetSelectedExpenseRowsFromActiveTab();
                if (selectedRows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "noSelectionAction",
                        "toastr.error('Please select at least one record.');", true);
                    return;
                }

                // An approver id is passed only for approvals. Other statuses send null, so
                // marking a row pending does not stamp an approver.
                long? approverId = string.Equals(status, "Approved", StringComparison.OrdinalIgnoreCase)
                    ? SessionState._User?.UserId
                    : (long?)null;

                int updatedCount = 0;
                foreach (var row in selectedRows)
                {
                    // The rejection reason argument is always null here; only
                    // btnHiddenPostback_Click supplies one.
                    bool ok = _ExpenseClaimClass.UpdateExpenseClaimStatus(row.EmployeeId, row.DateRange, status, null, approverId);
                    if (!ok)
                        continue;

                    updatedCount++;

                    // The status is checked again so the flag alone cannot send approval mail for
                    // another status. Rows with a blank name or email are still updated but get no
                    // mail.
                    if (sendApprovedEmail
                        && string.Equals(status, "Approved", StringComparison.OrdinalIgnoreCase)
                        && !string.IsNullOrWhiteSpace(row.UserName)
                        && !string.IsNullOrWhiteSpace(row.EmailId))
                    {
                        SendMail sendMail = new SendMail();
                        sendMail.ExpenseApprovedMail(
                            row.UserName,
                            "",
                            row.DateRange,
                            "Expense claim approved",
                            row.EmailId,
                            Server.MapPath("~/Template/"),
                            "Expense claim");
                    }
                }

                if (updatedCount > 0)
                {
                    // Single quotes in the status are escaped so the text cannot end the
                    // JavaScript string literal early. updatedCount is an int and goes in as a
                    // number. For example, 3 approved rows produce "Updated 3 record(s) to
                    // Approved." and the page reloads after 800 ms.
                    string safeStatus = (status ?? string.Empty).Replace("'", "\\'");
                    string script = $@"
toastr.success('Updated ' + {updatedCount} + ' record(s) to {safeStatus}.');
setTimeout(function() {{
  window.location.href = '/Timesheet/ExpenseDetails.aspx';
}}, 800);";
                    // The reload is a plain GET, so Page_Load treats it as a first load and
                    // reopens the page on the Pending tab with the saved date range.
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "actionBatchSuccess", script, true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "actionBatchNone",
                        "toastr.error('No records were updated.');", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "actionBatchErr",
                    "toastr.error('" + message + "');", true);
            }
        }

        /// <summary>
        /// Reads the checked rows of the repeater named by hfActiveTab, with Pending as the default
        /// for any other value. A row is kept only if its employee id and date range are non-blank;
        /// its email and name may be empty strings. Each checked row gives one entry, so an
        /// employee checked on two rows appears twice.
        /// </summary>
        private List<SelectedExpenseRow> GetSelectedExpenseRowsFromActiveTab()
        {
            var list = new List<SelectedExpenseRow>();
            var activeTab = hfActiveTab?.Value ?? string.Empty;

            Repeater rptr = RepeaterPending;
            if (activeTab == "#Unsubmitted")
                rptr = RepeaterUnsubmitted;
            else if (activeTab == "#Archive")
                rptr = RepeaterArchive;

            foreach (RepeaterItem item in rptr.Items)
            {
                // Every item template names its selection checkbox "CategoryID", and every
                // selection helper on this page looks it up by that id.
                var chk = (CheckBox)item.FindControl("CategoryID");
                if (chk == null || !chk.Checked)
                    continue;

                var hfId = (HiddenField)item.FindControl("hfEmployeeID");
                var hfRange = (HiddenField)item.FindControl("hfDateRange");
                var hfEmail = (HiddenField)item.FindControl("hfEmailID");
                var hfName = (HiddenField)item.FindControl("hfEmployeenName");

                var employeeId = hfId?.Value ?? string.Empty;
                var dateRange = hfRange?.Value ?? string.Empty;
                var email = hfEmail?.Value ?? string.Empty;
                var userName = hfName?.Value ?? string.Empty;

                if (!string.IsNullOrWhiteSpace(employeeId) && !string.IsNullOrWhiteSpace(dateRange))
                {
                    list.Add(new SelectedExpenseRow { EmployeeId = employeeId, DateRange = dateRange, EmailId = email, UserName = userName });
                }
            }

            return list;
        }

        /// <summary>
        /// Carries one checked row's hidden-field values from the selection reader to the batch
        /// update and PDF export loops. EmployeeId holds whatever hfEmployeeID posted, and the
        /// exports match that value against the User_Id column.
        /// </summary>
        private sealed class SelectedExpenseRow
        {
            public string EmployeeId { get; set; }
            public string DateRange { get; set; }
            public string EmailId { get; set; }
            public string UserName { get; set; }
        }

        /// <summary>
        /// Approves the checked rows of the Pending repeater only, whatever tab is active, and
        /// mails each employee after a successful update. Each UpdateTimeSheetStatus call registers
        /// its own toast under a shared key. ScriptManager keeps only the first script for a given
        /// type and key, so only the first row's result script is emitted next to the batch message
        /// below.
        /// </summary>
        protected void btn_ApproveAll_Click(object sender, EventArgs e)
        {
            try
            {
                bool anyChecked = false;
                bool anyUpdated = false;

                foreach (RepeaterItem item in RepeaterPending.Items)
                {
                    CheckBox chk = (CheckBox)item.FindControl("CategoryID");
                    if (chk != null && chk.Checked)
                    {
                        anyChecked = true;
                        HiddenField hfId = (HiddenField)item.FindControl("hfEmployeeID");
                        HiddenField hfEmail = (HiddenField)item.FindControl("hfEmailID");
                        HiddenField hfEmailEmployeeName = (HiddenField)item.FindControl("hfEmployeenName");
                        HiddenField hfDateRange = (HiddenField)item.FindControl("hfDateRange");

                        string userId = hfId?.Value;
                        string email = hfEmail?.Value;
                        string DateRange = hfDateRange.Value ?? "";
                        string UserName = hfEmailEmployeeName.Value;


                        // Going through UpdateTimeSheetStatus performs an ExpenseClaimClass status
                        // update with the current user as approver and also registers that
                        // method's toast-and-reload script.
                        bool updated = UpdateTimeSheetStatus(userId, DateRange, "Approved", approverId: SessionState._User?.UserId);
                        if (updated)
                        {
                            anyUpdated = true;
                            SendMail sendMail = new SendMail();
                            sendMail.ExpenseApprovedMail(UserName,"", DateRange, "Expense claim approved", email, Server.MapPath("~/Template/"), "Expense claim");
                        }
                    }
                }

                // The selection check runs after the loop. With no box checked the loop updates
                // nothing, so this order changes no data.
                if (!anyChecked)
                {
                    string message = "Please select at least one timesheet to approve";
                    string script = "toastr.error('" + message + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                    return;
                }

                // Final feedback
                if (anyUpdated)
                {
                    string script = @"
                 
                toastr.success('All selected timesheets were approved.');
                setTimeout(function() {
                    window.location.href = '/Timesheet/ExpenseDetails.aspx';
                }, 1000);";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "batchSuccess", script, true);
                }
                else
                {
                    string script = "toastr.error('No timesheets were updated.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "batchFailure", script, true);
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
        /// Delegates to TimeSheetClass.UpdateTimesheetStatus with a null final argument.
        /// UpdateTimeSheetStatus, by contrast, goes through ExpenseClaimClass and adds a toast.
        /// </summary>
        public bool UpdateTimeSheetApprovalStatus(string employeeID, string dateRange, string status, string RejectionReason = "")
        {
            return timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason, null);
        }
        protected void RepeaterArchive_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Only data rows carry a DataRowView, so header, footer and separator items are
                // filtered out before the cast. Each archive row's reject link either calls
                // openRejectModal with the row's user id, email and employee id, or is made inert
                // for managers.
                var drv = (DataRowView)e.Item.DataItem;

                // Extract values from DataRowView
                var userid = drv["User_Id"].ToString();
                var employeeID = drv["EmployeeID"].ToString();
                var emailID = drv["email_id"].ToString();

                LinkButton btnReject = (LinkButton)e.Item.FindControl("lnkReject");
                if (btnReject != null)
                {
                    // The pattern match yields false when the ViewState entry is missing or is not
                    // a bool.
                    var isManagerRole = ViewState["IsManagerRole"] is bool value && value;
                    if (isManagerRole)
                    {
                        // Besides Enabled=false, the link gets a "disabled" CSS class, a client
                        // handler that returns false so a click never posts back, and
                        // aria-disabled for assistive tools.
                        btnReject.Enabled = false;
                        btnReject.CssClass = (btnReject.CssClass + " disabled").Trim();
                        btnReject.OnClientClick = "return false;";
                        btnReject.Attributes["aria-disabled"] = "true";
                    }
                    else
                    {
                        // Each value is JavaScript-string-encoded so quotes or backslashes in ids
                        // and emails stay inside their literals. The trailing "return false" stops
                        // the LinkButton's own postback.
                        btnReject.OnClientClick = "openRejectModal('" + HttpUtility.JavaScriptStringEncode(userid) + "','" + HttpUtility.JavaScriptStringEncode(emailID) + "','" + HttpUtility.JavaScriptStringEncode(employeeID) + "'); return false;";
                    }
                }
            }
        }
        /// <summary>
        /// Saves a specific range in Session so FillDateRange restores it on later first loads.
        /// Choosing "All" (value "0") or nothing removes the saved value. The handler then drops
        /// the dropdown's "border-danger" class on the client and rebinds the active tab.
        /// </summary>
        protected void btnFilter_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(ddlDateRange.SelectedValue) && ddlDateRange.SelectedValue != "0")
                {
                    Session["SelectedExpenseDateRange"] = ddlDateRange.SelectedValue;
                }
                else
                {
                    Session.Remove("SelectedExpenseDateRange");
                }

                string clearError = "$('#" + ddlDateRange.ClientID + "').removeClass('border-danger');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "clearError", clearError, true);

                SetData();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again later.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Turns the dropdown selection into a date filter, null for "All" or blank, and picks a
        /// status label for the active tab. It passes both to BindRepeaterByTab. An empty tab value
        /// is treated as Pending here.
        /// </summary>
        private void SetData()
        {
            try
            {
                string timeSheetDate = (ddlDateRange.SelectedValue == "0" || string.IsNullOrWhiteSpace(ddlDateRange.SelectedValue))
                        ? null
                        : ddlDateRange.SelectedValue;
                string status = "";
                string activeTab = hfActiveTab.Value;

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

                BindRepeaterByTab(activeTab, timeSheetDate, status);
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
        /// Queries summaries for the exact tab key and binds them to that tab's repeater; any other
        /// key binds nothing. The Pending query ignores the date filter, while the In Progress and
        /// Approved queries pass it through. A null table is bound as is and renders no rows.
        /// </summary>
        private void BindRepeaterByTab(string activeTab, string timeSheetDate = null, string status = null)
        {
            try
            {
                DataTable dt = null;

                if (activeTab == "#Pending")
                {
                    dt = _ExpenseClaimClass.GetExpenseSummaryByCurrentHalf("Pending");
                }
                else if (activeTab == "#Unsubmitted")
                {
                    dt = _ExpenseClaimClass.GetExpenseSummaryByCurrentHalf("In Progress", timeSheetDate);
                }
                else if (activeTab == "#Archive")
                {
                    dt = _ExpenseClaimClass.GetExpenseSummaryByCurrentHalf("Approved", timeSheetDate);
                }

                // Add CSS class for each row
                if (dt != null)
                {
                    // The CssClass column is added to the returned table itself and filled from
                    // each row's Status through StatusHelper. The table must not already contain a
                    // column with that name, or Add throws.
                    dt.Columns.Add("CssClass", typeof(string));

                    foreach (DataRow row in dt.Rows)
                    {
                        string rowStatus = row["Status"].ToString();
                        row["CssClass"] = StatusHelper.GetCssClass(rowStatus);
                    }
                }

                // Bind to repeaters
                if (activeTab == "#Pending")
                {
                    RepeaterPending.DataSource = dt;
                    RepeaterPending.DataBind();
                }
                else if (activeTab == "#Unsubmitted")
                {
                    RepeaterUnsubmitted.DataSource = dt;
                    RepeaterUnsubmitted.DataBind();
                }
                else if (activeTab == "#Archive")
                {
                    RepeaterArchive.DataSource = dt;
                    RepeaterArchive.DataBind();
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

        // Helper class for CSS logic
        public static class StatusHelper
        {
            /// <summary>
            /// Maps a status to a badge class. The match is exact and case-sensitive. For example,
            /// "Approved" and "Completed" both give "status stat-success", while "approved" or an
            /// empty status falls through to "status stat-default".
            /// </summary>
            public static string GetCssClass(string status)
            {
                switch (status)
                {
                    case "Pending":
                        return "status stat-warning";
                    case "Completed":
                    case "Approved":
                        return "status stat-success";
                    case "In Progress":
                        return "status stat-info";
                    default:
                        return "status stat-default";
                }
            }
        }
        /// <summary>
        /// Handles the reject form. It reads IdEmployee, UserName, Reasonreject and EmailEmployee
        /// from the posted hidden fields and takes the range from ddlDateRange, so "0" is passed
        /// when All is selected. A successful update reopens the claim as "In Progress" with the
        /// reason and the current user id, then sends the not-approved mail.
        /// </summary>
        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            string employeeID = IdEmployee.Value;
            string userName = UserName.Value;
            string rejectionReason = Reasonreject.Value;
            string emailID = EmailEmployee.Value;
            string startDate = ddlDateRange.SelectedValue;
            // A manager is refused when the lookup finds Approved claims for this employee and
            // range. In that case an error toast is shown and nothing is updated.
            if (IsManagerRole(SessionState._User?.role)
                && _ExpenseClaimClass.GetExpenseClaimDetailsByFilters(employeeID, "Approved", startDate, null).Rows.Count > 0)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage",
                    "toastr.error('You are not allowed to reject expense claims.');", true);
                return;
            }
            try
            {
                SendMail sendMail = new SendMail();
                // UpdateTimeSheetStatus registers the success or failure toast itself, so this
                // handler only adds the mail on success.
                bool updated = UpdateTimeSheetStatus(employeeID, startDate, "In Progress", RejectionReason: rejectionReason, approverId: SessionState._User?.UserId);
                if (updated)
                    sendMail.ExpenseNotApprovedMail(userName, "", startDate, rejectionReason, "Expense claim not approved", emailID, Server.MapPath("~/Template/"), "Expense claim");

            }
            catch
            (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Performs the single-row update. It writes the status through ExpenseClaimClass, then
        /// registers either a success toast that reloads after one second or a "No records were
        /// updated." toast. It returns the result so callers can decide whether to send mail. Both
        /// scripts use fixed keys, so within one request only the first registration under each key
        /// is emitted.
        /// </summary>
        public bool UpdateTimeSheetStatus(string employeeID, string dateRange, string status, string RejectionReason = null, long? approverId = null)
        {
            bool updated = _ExpenseClaimClass.UpdateExpenseClaimStatus(employeeID, dateRange, status, RejectionReason, approverId);

            if (updated)
            {
                string script = @"
                  toastr.success('Expense status updated successfully.');
                  setTimeout(function() {
                      window.location.href = '/Timesheet/ExpenseDetails.aspx';
                  }, 1000);";

                ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
            }
            else
            {
                string message = "No records were updated.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }

            return updated;
        }

        /// <summary>
        /// Returns true only when the dropdown exists and a specific range other than "All" ("0")
        /// is chosen.
        /// </summary>
        private bool HasSelectedDateRange()
        {
            return ddlDateRange != null &&
                   !string.IsNullOrWhiteSpace(ddlDateRange.SelectedValue) &&
                   ddlDateRange.SelectedValue != "0";
        }

        /// <summary>
        /// Formats a span as month.day.year without leading zeros, joined by " to ".
        /// DateTime.MinValue on both ends is the page's "no range" marker and gives "All Dates"; if
        /// only one end is MinValue, it is formatted as a real date. The dots keep the label free
        /// of path separators, so it can go straight into download and zip entry names.
        /// </summary>
        private static string BuildPeriodLabel(DateTime startDate, DateTime endDate)
        {
            if (startDate == DateTime.MinValue && endDate == DateTime.MinValue)
            {
                return "All Dates";
            }
            return $"{startDate:M.d.yyyy} to {endDate:M.d.yyyy}";
        }

        /// <summary>
        /// Exports the selected rows of the active tab as a single sheet. For Pending, the query
        /// span covers all checked rows' ranges; for the other tabs it comes from the dropdown,
        /// with MinValue on both ends meaning all dates. The result is narrowed to the selected
        /// User_Id values and cleaned of characters XML cannot hold before EPPlus writes it.
        /// </summary>
        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedEmployeeIds = GetSelectedEmployeeIdsFromActiveTab();
                // The full item count of the active repeater lets BuildExportBaseName tell whether
                // every row was selected.
                int totalRows = GetActiveTabRepeaterCount();
                if (selectedEmployeeIds.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "exportNoSelection",
                        "toastr.error('Please select at least one record to export.');", true);
                    return;
                }

                var status = GetActiveTabStatus();
                bool isPending = string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase);
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;
                DataTable dt;
                if (isPending)
                {
                    // For example, checked rows with ranges S1–E1 and S2–E2 give the span
                    // min(S1,S2) to max(E1,E2). When no range parses, both ends stay MinValue and
                    // the query covers all dates.
                    var rangeFromRows = GetDateRangeFromSelectedRepeaterItems();
                    var rangeStart = rangeFromRows.StartDate;
                    var rangeEnd = rangeFromRows.EndDate;
                    if (rangeStart.HasValue && rangeEnd.HasValue)
                    {
                        startDate = rangeStart.Value;
                        endDate = rangeEnd.Value;
                    }
                    dt = _ExpenseClaimClass.ExportExpenseDetailsByDateRange(startDate, endDate, status);
                }
                else
                {
                    // The dropdown text is parsed only when a range is chosen. With "All"
                    // selected, the MinValue pair is kept as is.
                    if (HasSelectedDateRange() && !TryGetSelectedDateRange(out startDate, out endDate))
                    {
                        // If selection is present but invalid, fall back to all dates instead of erroring.
                        startDate = DateTime.MinValue;
                        endDate = DateTime.MinValue;
                    }

                    dt = _ExpenseClaimClass.ExportExpenseDetailsByDateRange(startDate, endDate, status);
                }
                // The export call takes only dates and status, so narrowing to the selection
                // happens afterwards by matching the posted ids against User_Id.
                dt = FilterByEmployeeIds(dt, selectedEmployeeIds);
                if (dt == null || dt.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "noExportData",
                        "toastr.error('No data available to export.');", true);
                    return;
                }
                SanitizeDataTableForExcel(dt);
                // EPPlus will not create a package until its static license context is set, so
                // every export sets it before building the workbook.
                ExcelPackage.LicenseContext = LicenseContext.Commercial;
                using (ExcelPackage excel = new ExcelPackage())
                {
                    ExcelWorksheet ws = excel.Workbook.Worksheets.Add("Expense Details");
                    // Passing true writes the column names into row 1 and the data from row 2 on.
                    // FormatDateColumn and the header styling below both rely on that layout.
                    ws.Cells["A1"].LoadFromDataTable(dt, true);
                    FormatDateColumn(ws, dt, "Date");
                    // Dimension is null for an empty sheet. Once the header row is written, it
                    // spans from A1 to the last used cell.
                    if (ws.Dimension != null)
                    {
                        ws.Cells[ws.Dimension.Address].AutoFitColumns();
                        // Row 1, from column 1 to the table's column count, is exactly the header
                        // row written above.
                        using (var headerRange = ws.Cells[1, 1, 1, dt.Columns.Count])
                        {
                            headerRange.Style.Font.Bold = true;
                            headerRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            headerRange.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
                        }
                    }
                    string periodLabel = BuildPeriodLabel(startDate, endDate);
                    // For example, if all 4 rows are checked, the name starts "All Users"; 2 of 4
                    // gives "Selected Users"; a single row gives that user's name. The period
                    // label and ".xlsx" follow.
                    string baseName = BuildExportBaseName(dt, selectedEmployeeIds.Count, totalRows);
                    string fileName = $"{baseName} {periodLabel}.xlsx";
                    // The page's normal output is cleared so only the file bytes are sent. The
                    // no-cache and no-store headers stop the browser and proxies from keeping the
                    // export.
                    Response.Clear();
                    Response.ClearContent();
                    Response.ClearHeaders();
                    Response.BufferOutput = true;
                    Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    Response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.Cache.SetNoStore();
                    using (MemoryStream mem = new MemoryStream())
                    {
                        // The package is saved to memory first, so the whole file exists before
                        // any byte is written to the response.
                        excel.SaveAs(mem);
                        mem.Position = 0;
                        mem.CopyTo(Response.OutputStream);
                    }
                    Response.Flush();
                    // Ending here stops the page from rendering HTML after the file. The abort
                    // this raises is the one caught just below.
                    Response.End();
                }
            }
            catch (ThreadAbortException)
            {
                // Expected when Response.End is called.
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // The exception text is appended and JavaScript-string-encoded so quotes in it
                // cannot end the toastr string literal.
                string message = HttpUtility.JavaScriptStringEncode("Something went wrong. Please try again. - " + ex.Message);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "exportErr",
                    "toastr.error('" + message + "');", true);
            }
        }

        /// <summary>
        /// Builds receipt PDFs per checked row. Each row's own range is parsed, the export is
        /// queried for that range and status and narrowed to that row's employee, and the row's
        /// receipt files are stamped and merged. One selected row downloads a single PDF. Several
        /// rows download a zip with one merged PDF per row, leaving out rows with no data or no
        /// mergeable files. The Pending branch and the other-tab branch take the same steps and
        /// differ only in toast keys and the zip name.
        /// </summary>
        protected void btnExportPdf_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedRows = GetSelectedExpenseRowsFromActiveTab();
                int totalRows = GetActiveTabRepeaterCount();
                if (selectedRows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfNoSelection",
                        "toastr.error('Please select at least one record to export.');", true);
                    return;
                }

                var status = GetActiveTabStatus();
                bool isPending = string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase);
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;
                Dictionary<string, List<EmployeeDateRange>> employeeRanges =
                    new Dictionary<string, List<EmployeeDateRange>>(StringComparer.OrdinalIgnoreCase);

                if (isPending)
                {
                    employeeRanges = GetDateRangeRangesFromSelectedRepeaterItems();
                    var rangeFromRows = GetDateRangeFromSelectedRepeaterItems();
                    var rangeStart = rangeFromRows.StartDate;
                    var rangeEnd = rangeFromRows.EndDate;
                    if (rangeStart.HasValue && rangeEnd.HasValue)
                    {
                        startDate = rangeStart.Value;
                        endDate = rangeEnd.Value;
                    }
                }

                // The receipt folder is indexed once per request, so each file lookup below is a
                // dictionary hit rather than a directory scan.
                string basePath = Server.MapPath("~/Expense Upload Files/");
                var fileIndex = BuildFileIndex(basePath);

                if (isPending)
                {
                    if (selectedRows.Count == 1)
                    {
                        var row = selectedRows[0];
                        // A range that cannot be parsed falls back to MinValue on both ends, the
                        // pair the page elsewhere uses to mean all dates.
                        var rowRange = ParseDateRangeFromString(row.DateRange);
                        DateTime rowStart = rowRange?.Start ?? DateTime.MinValue;
                        DateTime rowEnd = rowRange?.End ?? DateTime.MinValue;
                        DataTable dtSingle = _ExpenseClaimClass.ExportExpenseDetailsWithFilesByDateRange(rowStart, rowEnd, status);
                        // The range query can return other employees' rows, so the result is
                        // narrowed to this row's employee id before its files are collected.
                        dtSingle = FilterByEmployeeIds(dtSingle, new List<string> { row.EmployeeId });
                        if (dtSingle == null || dtSingle.Rows.Count == 0)
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfNoDataPendingSingle",
                                "toastr.error('No data available to export.');", true);
                            return;
                        }
                        // Every file item of this employee takes the row's range label, so the
                        // stamped header reads "<user name> <range label>" instead of a computed
                        // period.
                        var fileListSingle = BuildExpenseFileListAll(dtSingle);
                        foreach (var item in fileListSingle)
                        {
                            if (item != null && string.Equals(item.UserId, row.EmployeeId, StringComparison.OrdinalIgnoreCase))
                            {
                                item.DateRange = row.DateRange;
                            }
                        }
                        List<string> userNotesSingle;
                        var mergedBytesSingle = BuildMergedPdfAll(fileListSingle, basePath, fileIndex, rowStart, rowEnd, out userNotesSingle);
                        // An empty result means none of the listed files existed as a readable PDF
                        // with at least one page.
                        if (mergedBytesSingle == null || mergedBytesSingle.Length == 0)
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfNoFilesPendingSingle",
                                "toastr.error('No receipt files were found to merge.');", true);
                            return;
                        }
                        // A blank name falls back to "User" and a blank range label falls back to
                        // the formatted period. Both parts go through SanitizeFileName before
                        // joining; for example, name "A B" with label "X - Y" gives "A B X -
                        // Y.pdf".
                        string userNameSingle = string.IsNullOrWhiteSpace(row.UserName) ? "User" : row.UserName;
                        string dateRangeSingle = string.IsNullOrWhiteSpace(row.DateRange)
                            ? BuildPeriodLabel(rowStart, rowEnd)
                            : row.DateRange;
                        string baseFileSingle = SanitizeFileName(userNameSingle) + " " + SanitizeFileName(dateRangeSingle) + ".pdf";
                        Response.Clear();
                        Response.ClearContent();
                        Response.ClearHeaders();
                        Response.BufferOutput = true;
                        Response.ContentType = "application/pdf";
                        Response.AddHeader("Content-Disposition", "attachment; filename=\"" + baseFileSingle + "\"");
                        Response.Cache.SetCacheability(HttpCacheability.NoCache);
                        Response.Cache.SetNoStore();
                        Response.BinaryWrite(mergedBytesSingle);
                        Response.Flush();
                        Response.End();
                        return;
                    }

                    using (var ms = new MemoryStream())
                    {
                        // leaveOpen is true so the MemoryStream survives disposing the archive.
                        // Disposal writes the zip directory, which is why the bytes are read only
                        // after this block closes.
                        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                        {
                            foreach (var row in selectedRows)
                            {
                                var rowRange = ParseDateRangeFromString(row.DateRange);
                                DateTime rowStart = rowRange?.Start ?? DateTime.MinValue;
                                DateTime rowEnd = rowRange?.End ?? DateTime.MinValue;
                                DataTable dtRange = _ExpenseClaimClass.ExportExpenseDetailsWithFilesByDateRange(rowStart, rowEnd, status);
                                dtRange = FilterByEmployeeIds(dtRange, new List<string> { row.EmployeeId });
                                if (dtRange == null || dtRange.Rows.Count == 0)
                                {
                                    continue;
                                }
                                var fileListRange = BuildExpenseFileListAll(dtRange);
                                foreach (var item in fileListRange)
                                {
                                    if (item != null && string.Equals(item.UserId, row.EmployeeId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        item.DateRange = row.DateRange;
                                    }
                                }
                                List<string> notesRange;
                                var mergedBytesRange = BuildMergedPdfAll(fileListRange, basePath, fileIndex, rowStart, rowEnd, out notesRange);
                                if (mergedBytesRange == null || mergedBytesRange.Length == 0)
                                {
                                    continue;
                                }
                                string userName = string.IsNullOrWhiteSpace(row.UserName) ? "User" : row.UserName;
                                string dateRange = string.IsNullOrWhiteSpace(row.DateRange)
                                    ? BuildPeriodLabel(rowStart, rowEnd)
                                    : row.DateRange;
                                string baseFileName = SanitizeFileName(userName) + " " + SanitizeFileName(dateRange) + ".pdf";
                                var entry = zip.CreateEntry(baseFileName);
                                using (var entryStream = entry.Open())
                                {
                                    entryStream.Write(mergedBytesRange, 0, mergedBytesRange.Length);
                                }
                            }
                        }
                        var zipBytes = ms.ToArray();
                        if (zipBytes.Length == 0)
                        {
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfZipNoDataPending",
                                "toastr.error('No data available to export.');", true);
                            return;
                        }
                        Response.Clear();
                        Response.ClearContent();
                        Response.ClearHeaders();
                        Response.BufferOutput = true;
                        Response.ContentType = "application/zip";
                        Response.AddHeader("Content-Disposition", "attachment; filename=\"Pending Expense PDFs.zip\"");
                        Response.Cache.SetCacheability(HttpCacheability.NoCache);
                        Response.Cache.SetNoStore();
                        Response.BinaryWrite(zipBytes);
                        Response.Flush();
                        Response.End();
                    }
                    return;
                }

                // Non-Pending tabs use the same per-row path with their own status. A single row
                // again downloads its merged PDF directly.
                if (selectedRows.Count == 1)
                {
                    var row = selectedRows[0];
                    var rowRange = ParseDateRangeFromString(row.DateRange);
                    DateTime rowStart = rowRange?.Start ?? DateTime.MinValue;
                    DateTime rowEnd = rowRange?.End ?? DateTime.MinValue;
                    DataTable dtSingleRange = _ExpenseClaimClass.ExportExpenseDetailsWithFilesByDateRange(rowStart, rowEnd, status);
                    dtSingleRange = FilterByEmployeeIds(dtSingleRange, new List<string> { row.EmployeeId });
                    if (dtSingleRange == null || dtSingleRange.Rows.Count == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfNoDataSingle",
                            "toastr.error('No data available to export.');", true);
                        return;
                    }
                    var fileListSingleRange = BuildExpenseFileListAll(dtSingleRange);
                    foreach (var item in fileListSingleRange)
                    {
                        if (item != null && string.Equals(item.UserId, row.EmployeeId, StringComparison.OrdinalIgnoreCase))
                        {
                            item.DateRange = row.DateRange;
                        }
                    }
                    List<string> userNotesSingleRange;
                    var mergedBytesSingleRange = BuildMergedPdfAll(fileListSingleRange, basePath, fileIndex, rowStart, rowEnd, out userNotesSingleRange);
                    if (mergedBytesSingleRange == null || mergedBytesSingleRange.Length == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfNoFilesSingle",
                            "toastr.error('No receipt files were found to merge.');", true);
                        return;
                    }
                    string userNameSingleRange = string.IsNullOrWhiteSpace(row.UserName) ? "User" : row.UserName;
                    string dateRangeSingleRange = string.IsNullOrWhiteSpace(row.DateRange)
                        ? BuildPeriodLabel(rowStart, rowEnd)
                        : row.DateRange;
                    string baseFileSingleRange = SanitizeFileName(userNameSingleRange) + " " + SanitizeFileName(dateRangeSingleRange) + ".pdf";
                    Response.Clear();
                    Response.ClearContent();
                    Response.ClearHeaders();
                    Response.BufferOutput = true;
                    Response.ContentType = "application/pdf";
                    Response.AddHeader("Content-Disposition", "attachment; filename=\"" + baseFileSingleRange + "\"");
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.Cache.SetNoStore();
                    Response.BinaryWrite(mergedBytesSingleRange);
                    Response.Flush();
                    Response.End();
                    return;
                }

                using (var ms = new MemoryStream())
                {
                    // Same archive layout as the Pending branch: one merged PDF per row, named
                    // from the user and range label, downloaded as "Expense PDFs.zip".
                    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        foreach (var row in selectedRows)
                        {
                            var rowRange = ParseDateRangeFromString(row.DateRange);
                            DateTime rowStart = rowRange?.Start ?? DateTime.MinValue;
                            DateTime rowEnd = rowRange?.End ?? DateTime.MinValue;
                            DataTable dtRange = _ExpenseClaimClass.ExportExpenseDetailsWithFilesByDateRange(rowStart, rowEnd, status);
                            dtRange = FilterByEmployeeIds(dtRange, new List<string> { row.EmployeeId });
                            if (dtRange == null || dtRange.Rows.Count == 0)
                            {
                                continue;
                            }
                            var fileListRange = BuildExpenseFileListAll(dtRange);
                            foreach (var item in fileListRange)
                            {
                                if (item != null && string.Equals(item.UserId, row.EmployeeId, StringComparison.OrdinalIgnoreCase))
                                {
                                    item.DateRange = row.DateRange;
                                }
                            }
                            List<string> notesRange;
                            var mergedBytesRange = BuildMergedPdfAll(fileListRange, basePath, fileIndex, rowStart, rowEnd, out notesRange);
                            if (mergedBytesRange == null || mergedBytesRange.Length == 0)
                            {
                                continue;
                            }
                            string userName = string.IsNullOrWhiteSpace(row.UserName) ? "User" : row.UserName;
                            string rangeLabel = string.IsNullOrWhiteSpace(row.DateRange)
                                ? BuildPeriodLabel(rowStart, rowEnd)
                                : row.DateRange;
                            string baseFileName = SanitizeFileName(userName) + " " + SanitizeFileName(rangeLabel) + ".pdf";
                            var entry = zip.CreateEntry(baseFileName);
                            using (var entryStream = entry.Open())
                            {
                                entryStream.Write(mergedBytesRange, 0, mergedBytesRange.Length);
                            }
                        }
                    }
                    var zipBytes = ms.ToArray();
                    if (zipBytes.Length == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfZipNoData",
                            "toastr.error('No data available to export.');", true);
                        return;
                    }
                    Response.Clear();
                    Response.ClearContent();
                    Response.ClearHeaders();
                    Response.BufferOutput = true;
                    Response.ContentType = "application/zip";
                    Response.AddHeader("Content-Disposition", "attachment; filename=\"Expense PDFs.zip\"");
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.Cache.SetNoStore();
                    Response.BinaryWrite(zipBytes);
                    Response.Flush();
                    Response.End();
                }
            }
            catch (ThreadAbortException)
            {
                // Expected when Response.End is called.
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = HttpUtility.JavaScriptStringEncode("Something went wrong. Please try again. - " + ex.Message);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "pdfErr",
                    "toastr.error('" + message + "');", true);
            }
        }

        /// <summary>
        /// Builds one zip for the selection. It holds an Excel sheet of the narrowed rows, a folder
        /// per user with a merged PDF and any merge notes, an AllFiles folder with each referenced
        /// receipt once, and a list of files that were not found. Unlike the PDF export, it runs a
        /// single query over one span: the union of the checked ranges for Pending, or the dropdown
        /// range otherwise.
        /// </summary>
        protected void btnExportZip_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedUserIds = GetSelectedEmployeeIdsFromActiveTab();
                int totalRows = GetActiveTabRepeaterCount();
                if (selectedUserIds.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "zipNoSelection",
                        "toastr.error('Please select at least one record to export.');", true);
                    return;
                }

                var status = GetActiveTabStatus();
                bool isPending = string.Equals(status, "Pending", StringComparison.OrdinalIgnoreCase);
                DateTime startDate = DateTime.MinValue;
                DateTime endDate = DateTime.MinValue;
                Dictionary<string, string> employeeDateRanges = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                DataTable dt;
                if (isPending)
                {
                    // For Pending, the first checked range label of each employee is kept so that
                    // employee's PDF headers show the label rather than the overall period.
                    employeeDateRanges = GetDateRangeMapFromSelectedRepeaterItems();
                    var rangeFromRows = GetDateRangeFromSelectedRepeaterItems();
                    var rangeStart = rangeFromRows.StartDate;
                    var rangeEnd = rangeFromRows.EndDate;
                    if (rangeStart.HasValue && rangeEnd.HasValue)
                    {
                        startDate = rangeStart.Value;
                        endDate = rangeEnd.Value;
                    }
                }
                else
                {
                    if (HasSelectedDateRange() && !TryGetSelectedDateRange(out startDate, out endDate))
                    {
                        // If selection is present but invalid, fall back to all dates instead of erroring.
                        startDate = DateTime.MinValue;
                        endDate = DateTime.MinValue;
                    }
                }

                // One query covers the whole span, and the selected ids then narrow it, so every
                // user's files come from the same result table.
                dt = _ExpenseClaimClass.ExportExpenseDetailsWithFilesByDateRange(startDate, endDate, status);
                dt = FilterByEmployeeIds(dt, selectedUserIds);
                if (dt == null || dt.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "zipNoData",
                        "toastr.error('No data available to export.');", true);
                    return;
                }

                // Cleaning happens before both the workbook and the file list are built, so the
                // receipt names and descriptions are cleaned too.
                SanitizeDataTableForExcel(dt);
                ExcelPackage.LicenseContext = LicenseContext.Commercial;
                byte[] excelBytes;
                // This workbook is rendered straight to bytes for the zip entry. Only the Date
                // column gets a number format.
                using (ExcelPackage excelTemp = new ExcelPackage())
                {
                    ExcelWorksheet wsTemp = excelTemp.Workbook.Worksheets.Add("Temp");
                    wsTemp.Cells["A1"].LoadFromDataTable(dt, true);
                    FormatDateColumn(wsTemp, dt, "Date");
                    excelBytes = excelTemp.GetAsByteArray();
                }

                string basePath = Server.MapPath("~/Expense Upload Files/");
                var fileIndex = BuildFileIndex(basePath);
                var fileList = BuildExpenseFileListAll(dt);
                // item.UserId (from the User_Id column) is matched against keys taken from
                // hfEmployeeID, the same pairing FilterByEmployeeIds relies on. Items without a
                // recorded range keep a blank DateRange, and their header falls back to the
                // overall period.
                if (isPending && employeeDateRanges.Count > 0)
                {
                    foreach (var item in fileList)
                    {
                        if (employeeDateRanges.ContainsKey(item.UserId))
                        {
                            item.DateRange = employeeDateRanges[item.UserId];
                        }
                    }
                }
                // BuildExpenseZipAllUsers regroups the items by user name, so the per-user range
                // labels set above reach each user's merged PDF headers.
                var zipBytes = BuildExpenseZipAllUsers(dt, excelBytes, basePath, fileIndex, fileList, startDate, endDate);
                string periodLabel = BuildPeriodLabel(startDate, endDate);
                string baseName = BuildExportBaseName(dt, selectedUserIds.Count, totalRows);
                string zipName = baseName + " " + periodLabel + ".zip";
                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.BufferOutput = true;
                Response.ContentType = "application/zip";
                Response.AddHeader("Content-Disposition", "attachment; filename=\"" + zipName + "\"");
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.Cache.SetNoStore();
                Response.BinaryWrite(zipBytes);
                Response.Flush();
                Response.End();
            }
            catch (ThreadAbortException)
            {
                // Expected when Response.End is called.
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = HttpUtility.JavaScriptStringEncode("Something went wrong. Please try again. - " + ex.Message);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "zipErr",
                    "toastr.error('" + message + "');", true);
            }
        }

        /// <summary>
        /// Maps the tab key, case-insensitively, to the status the export queries use. The Archive
        /// tab exports "Approved" rows, and an unknown key yields null.
        /// </summary>
        private string GetActiveTabStatus()
        {
            var activeTab = hfActiveTab?.Value ?? string.Empty;
            if (string.Equals(activeTab, "#Pending", StringComparison.OrdinalIgnoreCase))
            {
                return "Pending";
            }
            if (string.Equals(activeTab, "#Unsubmitted", StringComparison.OrdinalIgnoreCase))
            {
                return "In Progress";
            }
            if (string.Equals(activeTab, "#Archive", StringComparison.OrdinalIgnoreCase))
            {
                return "Approved";
            }
            return null;
        }

        /// <summary>
        /// Uses the comma-separated list in hfSelectedEmployeeIds and falls back to the active
        /// repeater's checked rows only when that field is blank. Entries are trimmed, blanks
        /// dropped and duplicates removed case-insensitively; for example, " a, b,,A " becomes a
        /// and b.
        /// </summary>
        private List<string> GetSelectedEmployeeIdsFromActiveTab()
        {
            var ids = new List<string>();
            var raw = hfSelectedEmployeeIds?.Value ?? string.Empty;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return GetSelectedEmployeeIdsFromRepeater();
            }

            var parts = raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var trimmed = part.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                {
                    ids.Add(trimmed);
                }
            }

            return ids.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Returns the widest span that covers every checked row's parsed range: the earliest start
        /// and the latest end. Rows with blank or unparseable ranges are ignored, and when none
        /// parse, both values stay null.
        /// </summary>
        private (DateTime? StartDate, DateTime? EndDate) GetDateRangeFromSelectedRepeaterItems()
        {
            DateTime? start = null;
            DateTime? end = null;
            var activeTab = hfActiveTab?.Value ?? string.Empty;
            Repeater rptr = RepeaterPending;
            if (string.Equals(activeTab, "#Unsubmitted", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterUnsubmitted;
            }
            else if (string.Equals(activeTab, "#Archive", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterArchive;
            }

            if (rptr == null)
            {
                return (start, end);
            }

            foreach (RepeaterItem item in rptr.Items)
            {
                var chk = item.FindControl("CategoryID") as CheckBox;
                if (chk != null && chk.Checked)
                {
                    var hfRange = item.FindControl("hfDateRange") as HiddenField;
                    if (hfRange != null && !string.IsNullOrWhiteSpace(hfRange.Value))
                    {
                        var rangeStr = hfRange.Value.Trim();
                        var parsed = ParseDateRangeFromString(rangeStr);
                        if (parsed.HasValue)
                        {
                            // Each comparison can only widen the span: a later start or an earlier
                            // end from another row never replaces the current bound.
                            if (!start.HasValue || parsed.Value.Start < start.Value)
                            {
                                start = parsed.Value.Start;
                            }
                            if (!end.HasValue || parsed.Value.End > end.Value)
                            {
                                end = parsed.Value.End;
                            }
                        }
                    }
                }
            }

            return (start, end);
        }

        /// <summary>
        /// Accepts "start - end", "start to end", a bare hyphen between two dates, or a single
        /// date, which becomes a one-day range. Split matches the separators from left to right in
        /// the text, and only the first and last pieces are parsed, so extra pieces in the middle
        /// are ignored. Parsing uses the current culture. If either end fails, the whole string is
        /// tried as one date before null is returned.
        /// </summary>
        private (DateTime Start, DateTime End)? ParseDateRangeFromString(string dateRangeStr)
        {
            if (string.IsNullOrWhiteSpace(dateRangeStr)) return null;

            var parts = dateRangeStr.Split(new[] { " - ", " to ", "-" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                string startText = parts[0].Trim();
                string endText = parts[parts.Length - 1].Trim();

                if (DateTime.TryParse(startText, out DateTime s) && DateTime.TryParse(endText, out DateTime e))
                {
                    return (s, e);
                }
            }

            if (DateTime.TryParse(dateRangeStr, out DateTime d))
            {
                return (d, d);
            }

            return null;
        }

        /// <summary>
        /// Maps each checked row's employee id to its trimmed range label. When an employee is
        /// checked on several rows, the first row's label wins. A row needs a non-blank range to
        /// count, and its id is used exactly as posted, without trimming.
        /// </summary>
        private Dictionary<string, string> GetDateRangeMapFromSelectedRepeaterItems()
        {
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var activeTab = hfActiveTab?.Value ?? string.Empty;
            Repeater rptr = RepeaterPending;
            if (string.Equals(activeTab, "#Unsubmitted", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterUnsubmitted;
            }
            else if (string.Equals(activeTab, "#Archive", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterArchive;
            }

            if (rptr == null)
            {
                return map;
            }

            foreach (RepeaterItem item in rptr.Items)
            {
                var chk = item.FindControl("CategoryID") as CheckBox;
                if (chk != null && chk.Checked)
                {
                    var hfRange = item.FindControl("hfDateRange") as HiddenField;
                    var hfEmp = item.FindControl("hfEmployeeID") as HiddenField;
                    if (hfRange != null && !string.IsNullOrWhiteSpace(hfRange.Value) && hfEmp != null)
                    {
                        var empId = hfEmp.Value;
                        if (!map.ContainsKey(empId))
                        {
                            map[empId] = hfRange.Value.Trim();
                        }
                    }
                }
            }

            return map;
        }

        /// <summary>
        /// Collects every parseable range per employee, using the trimmed id and label, so an
        /// employee checked on several rows keeps all of them. Blank labels, unparseable ranges and
        /// blank ids are skipped.
        /// </summary>
        private Dictionary<string, List<EmployeeDateRange>> GetDateRangeRangesFromSelectedRepeaterItems()
        {
            var map = new Dictionary<string, List<EmployeeDateRange>>(StringComparer.OrdinalIgnoreCase);
            var activeTab = hfActiveTab?.Value ?? string.Empty;
            Repeater rptr = RepeaterPending;
            if (string.Equals(activeTab, "#Unsubmitted", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterUnsubmitted;
            }
            else if (string.Equals(activeTab, "#Archive", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterArchive;
            }

            if (rptr == null)
            {
                return map;
            }

            foreach (RepeaterItem item in rptr.Items)
            {
                var chk = item.FindControl("CategoryID") as CheckBox;
                if (chk != null && chk.Checked)
                {
                    var hfRange = item.FindControl("hfDateRange") as HiddenField;
                    var hfEmp = item.FindControl("hfEmployeeID") as HiddenField;
                    if (hfRange != null && hfEmp != null)
                    {
                        var rangeStr = (hfRange.Value ?? string.Empty).Trim();
                        if (string.IsNullOrWhiteSpace(rangeStr))
                        {
                            continue;
                        }

                        var parsed = ParseDateRangeFromString(rangeStr);
                        if (!parsed.HasValue)
                        {
                            continue;
                        }

                        var empId = (hfEmp.Value ?? string.Empty).Trim();
                        if (string.IsNullOrWhiteSpace(empId))
                        {
                            continue;
                        }

                        if (!map.TryGetValue(empId, out var ranges))
                        {
                            ranges = new List<EmployeeDateRange>();
                            map[empId] = ranges;
                        }

                        ranges.Add(new EmployeeDateRange
                        {
                            Label = rangeStr,
                            Start = parsed.Value.Start,
                            End = parsed.Value.End
                        });
                    }
                }
            }

            // The keys are copied to a list first, because assigning through the indexer while
            // enumerating the live Keys collection can invalidate the enumerator. Each list ends
            // up ordered by start, then by end.
            foreach (var key in map.Keys.ToList())
            {
                map[key] = map[key]
                    .OrderBy(r => r.Start)
                    .ThenBy(r => r.End)
                    .ToList();
            }

            return map;
        }

        /// <summary>
        /// Fallback selection reader. It returns the hfEmployeeID value of each checked row in the
        /// active repeater, untrimmed, with case-insensitive duplicates removed.
        /// </summary>
        private List<string> GetSelectedEmployeeIdsFromRepeater()
        {
            var ids = new List<string>();
            var activeTab = hfActiveTab?.Value ?? string.Empty;
            Repeater rptr = RepeaterPending;
            if (string.Equals(activeTab, "#Unsubmitted", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterUnsubmitted;
            }
            else if (string.Equals(activeTab, "#Archive", StringComparison.OrdinalIgnoreCase))
            {
                rptr = RepeaterArchive;
            }

            if (rptr == null)
            {
                return ids;
            }

            foreach (RepeaterItem item in rptr.Items)
            {
                var chk = item.FindControl("CategoryID") as CheckBox;
                if (chk != null && chk.Checked)
                {
                    var hfId = item.FindControl("hfEmployeeID") as HiddenField;
                    if (hfId != null && !string.IsNullOrWhiteSpace(hfId.Value))
                    {
                        ids.Add(hfId.Value);
                    }
                }
            }

            return ids.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Keeps only rows whose User_Id, compared case-insensitively as text, is in the id set, so
        /// the table must have a User_Id column. A null table, a null id list or a list of only
        /// blank ids returns the table unfiltered. When nothing matches, it returns an empty clone
        /// with the same columns, because CopyToDataTable throws on an empty sequence.
        /// </summary>
        private static DataTable FilterByEmployeeIds(DataTable dt, IEnumerable<string> employeeIds)
        {
            if (dt == null || employeeIds == null)
            {
                return dt;
            }

            var idSet = new HashSet<string>(employeeIds.Where(id => !string.IsNullOrWhiteSpace(id)), StringComparer.OrdinalIgnoreCase);
            if (idSet.Count == 0)
            {
                return dt;
            }

            var rows = dt.AsEnumerable()
                .Where(row => idSet.Contains(Convert.ToString(row["User_Id"])));

            if (!rows.Any())
            {
                return dt.Clone();
            }

            return rows.CopyToDataTable();
        }

        /// <summary>
        /// Counts every item of the active repeater, checked or not, with Pending as the default.
        /// </summary>
        private int GetActiveTabRepeaterCount()
        {
            var activeTab = hfActiveTab?.Value ?? string.Empty;
            if (string.Equals(activeTab, "#Unsubmitted", StringComparison.OrdinalIgnoreCase))
            {
                return RepeaterUnsubmitted?.Items?.Count ?? 0;
            }
            if (string.Equals(activeTab, "#Archive", StringComparison.OrdinalIgnoreCase))
            {
                return RepeaterArchive?.Items?.Count ?? 0;
            }
            return RepeaterPending?.Items?.Count ?? 0;
        }

        /// <summary>
        /// Chooses the name stem for downloads. For example, 5 selected of 5 rows gives "All Users"
        /// and 2 of 5 gives "Selected Users". One selected row gives the first row's user_name (or
        /// EmployeeName when user_name is absent), sanitized, or "Selected User" if that is blank.
        /// A total of 0 never counts as all selected.
        /// </summary>
        private string BuildExportBaseName(DataTable dt, int selectedCount, int totalCount)
        {
            if (totalCount > 0 && selectedCount == totalCount)
            {
                return "All Users";
            }
            if (selectedCount > 1)
            {
                return "Selected Users";
            }

            string name = string.Empty;
            if (dt != null && dt.Rows.Count > 0)
            {
                name = dt.Columns.Contains("user_name")
                    ? Convert.ToString(dt.Rows[0]["user_name"])
                    : Convert.ToString(dt.Rows[0]["EmployeeName"]);
            }

            name = SanitizeFileName(name);
            return string.IsNullOrWhiteSpace(name) ? "Selected User" : name;
        }

        /// <summary>
        /// Reads the range from the dropdown's display text, not its value. The text must split on
        /// '-' into exactly two parts, and each part must parse as a date. "X - Y" works; a text
        /// with hyphens inside the dates gives more than two parts and returns false, which the
        /// callers turn into all dates.
        /// </summary>
        private bool TryGetSelectedDateRange(out DateTime startDate, out DateTime endDate)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;

            if (ddlDateRange == null || ddlDateRange.SelectedItem == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(ddlDateRange.SelectedValue) || ddlDateRange.SelectedValue == "0")
            {
                return false;
            }

            var selectedText = ddlDateRange.SelectedItem.Text ?? string.Empty;
            var parts = selectedText.Split(new[] { '-' });
            if (parts.Length != 2)
            {
                return false;
            }

            if (!DateTime.TryParse(parts[0].Trim(), out startDate))
            {
                return false;
            }
            if (!DateTime.TryParse(parts[1].Trim(), out endDate))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// EPPlus stores cell text as XML, and XML 1.0 forbids most control characters. So every
        /// string cell is rewritten in place through RemoveInvalidXmlChars, and non-string values
        /// are left untouched.
        /// </summary>
        private static void SanitizeDataTableForExcel(DataTable dt)
        {
            if (dt == null)
            {
                return;
            }

            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (row[i] != null && row[i] != DBNull.Value)
                    {
                        string val = row[i] as string;
                        if (val != null)
                        {
                            row[i] = RemoveInvalidXmlChars(val);
                        }
                    }
                }
            }
        }

        private static string RemoveInvalidXmlChars(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var sb = new char[input.Length];
            int index = 0;
            for (int i = 0; i < input.Length; i++)
            {
                var c = input[i];
                if (c == '\t' || c == '\n' || c == '\r')
                {
                    sb[index++] = c;
                    continue;
                }
                if (c >= 0x20 && c != 0xFFFE && c != 0xFFFF)
                {
                    sb[index++] = c;
                }
            }
            return new string(sb, 0, index);
        }

        /// <summary>
        /// Builds a standalone workbook from the given table with auto-fitted columns and a bold
        /// grey header row, and returns it as bytes.
        /// </summary>
        private static byte[] BuildExpenseExcel(DataTable dt)
        {
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            using (ExcelPackage excel = new ExcelPackage())
            {
                ExcelWorksheet ws = excel.Workbook.Worksheets.Add("Expense Details");
                ws.Cells["A1"].LoadFromDataTable(dt, true);

                if (ws.Dimension != null)
                {
                    ws.Cells[ws.Dimension.Address].AutoFitColumns();
                    using (var headerRange = ws.Cells[1, 1, 1, dt.Columns.Count])
                    {
                        headerRange.Style.Font.Bold = true;
                        headerRange.Style.Fill.PatternType = ExcelFillStyle.Solid;
                        headerRange.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
                    }
                }

                return excel.GetAsByteArray();
            }
        }

        /// <summary>
        /// Flattens the ExpenseFiles column into one item per receipt file. Each item copies the
        /// row's description, user name, user id and expense date (time dropped). Files are split
        /// on commas, normalized to bare names, and skipped when blank. A table without
        /// ExpenseFiles yields an empty list, but Description, user_name and User_Id must exist as
        /// columns.
        /// </summary>
        private static List<ExpenseFileItem> BuildExpenseFileListAll(DataTable dt)
        {
            var list = new List<ExpenseFileItem>();
            if (dt == null || !dt.Columns.Contains("ExpenseFiles"))
            {
                return list;
            }

            foreach (DataRow row in dt.Rows)
            {
                var rawFiles = row["ExpenseFiles"]?.ToString();
                if (string.IsNullOrWhiteSpace(rawFiles))
                {
                    continue;
                }

                var description = row["Description"]?.ToString() ?? string.Empty;
                var userName = row["user_name"]?.ToString() ?? "User";
                // A DBNull user_name becomes an empty string rather than "User", because
                // DBNull.ToString() is empty. The zip builder later turns such a blank name into
                // "User".
                var userId = row["User_Id"]?.ToString() ?? string.Empty;
                DateTime? expenseDate = null;
                if (dt.Columns.Contains("Date") && row["Date"] != DBNull.Value &&
                    DateTime.TryParse(row["Date"].ToString(), out DateTime exp))
                {
                    expenseDate = exp.Date;
                }

                // Example: "EE125214_1.pdf,EE125214_2.pdf"
                var files = rawFiles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var file in files)
                {
                    var normalized = NormalizeFileName(file);
                    if (string.IsNullOrWhiteSpace(normalized))
                    {
                        continue;
                    }
                    list.Add(new ExpenseFileItem
                    {
                        FileName = normalized,
                        Description = description,
                        UserName = userName,
                        UserId = userId,
                        ExpenseDate = expenseDate
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// Collects distinct file names, ignoring case. The zip uses this set to add each receipt
        /// once, even when several rows or users reference it.
        /// </summary>
        private static HashSet<string> GetExpenseFileNames(IEnumerable<ExpenseFileItem> fileList)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (fileList == null)
            {
                return set;
            }

            foreach (var item in fileList)
            {
                if (!string.IsNullOrWhiteSpace(item?.FileName))
                {
                    set.Add(item.FileName);
                }
            }
            return set;
        }

        /// <summary>
        /// Merges one stamped copy of each distinct file into a single PDF. The first item for a
        /// file name wins, so its user, range and description head those pages. Files that are
        /// missing, not .pdf, unreadable or page-less are dropped with a note. If none remain, or
        /// the list is null or empty, an empty array is returned.
        /// </summary>
        private static byte[] BuildMergedPdfAll(IEnumerable<ExpenseFileItem> fileList, string basePath, Dictionary<string, string> fileIndex, DateTime startDate, DateTime endDate, out List<string> notes)
        {
            notes = new List<string>();
            if (fileList == null)
            {
                return Array.Empty<byte>();
            }

            var unique = fileList
                .Where(item => item != null && !string.IsNullOrWhiteSpace(item.FileName))
                .GroupBy(item => item.FileName, StringComparer.OrdinalIgnoreCase)
                .Select(group => group.First())
                .ToList();

            if (unique.Count == 0)
            {
                return Array.Empty<byte>();
            }

            var resolved = new List<ExpenseFileItem>();
            foreach (var item in unique)
            {
                // ResolveFilePath returns a path even for unknown names, so File.Exists is what
                // decides that a file is "Missing".
                string filePath = ResolveFilePath(basePath, fileIndex, item.FileName);
                if (!File.Exists(filePath))
                {
                    notes.Add("Missing: " + item.FileName);
                    continue;
                }
                if (!string.Equals(Path.GetExtension(item.FileName), ".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    notes.Add("Skipped non-PDF: " + item.FileName);
                    continue;
                }
                try
                {
                    // The file is opened here only to validate it. It is reopened below for
                    // merging, and a failure there becomes a "Failed to merge" note rather than an
                    // exception.
                    using (PdfReader reader = new PdfReader(filePath))
                    {
                        if (reader.NumberOfPages > 0)
                        {
                            resolved.Add(item);
                        }
                        else
                        {
                            notes.Add("Empty PDF: " + item.FileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    notes.Add("Failed to read " + item.FileName + ": " + ex.Message);
                }
            }

            if (resolved.Count == 0)
            {
                return Array.Empty<byte>();
            }

            using (var output = new MemoryStream())
            {
                // PdfCopy keeps each imported page's own size, so the document's default page size
                // does not shape the output.
                using (var doc = new iTextSharp.text.Document())
                {
                    using (var copy = new PdfCopy(doc, output))
                    {
                        doc.Open();
                        foreach (var item in resolved)
                        {
                            string filePath = ResolveFilePath(basePath, fileIndex, item.FileName);
                            string rowPeriod = !string.IsNullOrWhiteSpace(item.DateRange)
                                ? $"{item.UserName} {item.DateRange}"
                                : $"{item.UserName} {BuildPeriodLabel(startDate, endDate)}";

                            try
                            {
                                using (PdfReader reader = new PdfReader(filePath))
                                {
                                    byte[] withHeader = AddHeaderToPdf(reader, rowPeriod, item.Description, item.FileName);
                                    using (PdfReader headerReader = new PdfReader(withHeader))
                                    {
                                        for (int i = 1; i <= headerReader.NumberOfPages; i++)
                                        {
                                            copy.AddPage(copy.GetImportedPage(headerReader, i));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                notes.Add("Failed to merge " + item.FileName + ": " + ex.Message);
                            }
                        }
                        // Closing the document completes the PDF in the stream.
                        // MemoryStream.ToArray still works after the writer has closed that
                        // stream.
                        doc.Close();
                        return output.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Validates and merges like BuildMergedPdfAll, but the header uses the given userName
        /// instead of each item's own. The document is created lazily from the first page's size
        /// and resized before each later page. If no page gets merged, an empty array is returned.
        /// </summary>
        private static byte[] BuildMergedPdfForUser(IEnumerable<ExpenseFileItem> userFiles, string basePath, Dictionary<string, string> fileIndex, string userName, DateTime startDate, DateTime endDate, out List<string> notes)
        {
            notes = new List<string>();
            if (userFiles == null)
            {
                return Array.Empty<byte>();
            }
            var groups = userFiles
                .Where(item => item != null && !string.IsNullOrWhiteSpace(item.FileName))
                .GroupBy(item => item.FileName, StringComparer.OrdinalIgnoreCase)
                .Select(group => group.First())
                .ToList();
            if (groups.Count == 0)
            {
                return Array.Empty<byte>();
            }

            var resolved = new List<ExpenseFileItem>();
            foreach (var item in groups)
            {
                var filePath = ResolveFilePath(basePath, fileIndex, item.FileName);
                if (!File.Exists(filePath))
                {
                    notes.Add("Missing: " + item.FileName);
                    continue;
                }
                if (!string.Equals(Path.GetExtension(item.FileName), ".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    notes.Add("Skipped non-PDF: " + item.FileName);
                    continue;
                }
                try
                {
                    using (var reader = new PdfReader(filePath))
                    {
                        if (reader.NumberOfPages > 0)
                        {
                            resolved.Add(item);
                            continue;
                        }
                        notes.Add("Empty PDF: " + item.FileName);
                    }
                }
                catch (Exception ex)
                {
                    notes.Add("Failed to read " + item.FileName + ": " + ex.Message);
                }
            }
            if (resolved.Count == 0)
            {
                return Array.Empty<byte>();
            }

            using (var output = new MemoryStream())
            {
                iTextSharp.text.Document document = null;
                iTextSharp.text.pdf.PdfCopy copy = null;
                try
                {
                    foreach (var item in resolved)
                    {
                        var filePath = ResolveFilePath(basePath, fileIndex, item.FileName);
                        string rowPeriod = !string.IsNullOrWhiteSpace(item.DateRange)
                            ? $"{userName} {item.DateRange}"
                            : $"{userName} {BuildPeriodLabel(startDate, endDate)}";
                        try
                        {
                            using (var reader = new PdfReader(filePath))
                            {
                                byte[] withHeader = AddHeaderToPdf(reader, rowPeriod, item.Description, item.FileName);
                                using (var headerReader = new PdfReader(withHeader))
                                {
                                    for (int pageNum = 1; pageNum <= headerReader.NumberOfPages; pageNum++)
                                    {
                                        // GetPageSizeWithRotation gives rotated pages their turned
                                        // width and height, so each new page matches the imported
                                        // one.
                                        var pageSize = headerReader.GetPageSizeWithRotation(pageNum);
                                        if (document == null)
                                        {
                                            document = new iTextSharp.text.Document(pageSize);
                                            copy = new iTextSharp.text.pdf.PdfCopy(document, output);
                                            document.Open();
                                        }
                                        else
                                        {
                                            document.SetPageSize(pageSize);
                                        }
                                        // The size set above applies to the next page, which
                                        // NewPage starts before the imported page is added.
                                        document.NewPage();
                                        copy.AddPage(copy.GetImportedPage(headerReader, pageNum));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            notes.Add("Failed to merge " + item.FileName + ": " + ex.Message);
                        }
                    }
                    if (document == null)
                    {
                        return Array.Empty<byte>();
                    }
                    document.Close();
                    return output.ToArray();
                }
                finally
                {
                    // The finally block closes the copy and the document on every exit, including
                    // the early return and exceptions.
                    if (copy != null)
                    {
                        copy.Close();
                    }
                    if (document != null)
                    {
                        document.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the zip in a fixed order. First comes the Excel sheet, named with the span as two
        /// eight-digit dates joined by "_" or "AllDates". Then, per user name, a folder with the
        /// merged PDF and MergeNotes.txt when there are notes. Then AllFiles with each distinct
        /// receipt, and finally MissingFiles.txt for referenced names not found on disk.
        /// </summary>
        private static byte[] BuildExpenseZipAllUsers(DataTable dt, byte[] excelBytes, string basePath, Dictionary<string, string> fileIndex, List<ExpenseFileItem> fileList, DateTime startDate, DateTime endDate)
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposal
                // writes the zip directory, which is why the bytes are taken only after this
                // block.
                using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    string dateSuffix = startDate == DateTime.MinValue && endDate == DateTime.MinValue ? "AllDates" : $"{startDate:yyyyMMdd}_{endDate:yyyyMMdd}";
                    var excelEntry = zip.CreateEntry($"ExpenseDetails_{dateSuffix}.xlsx");
                    using (var entry = excelEntry.Open())
                    {
                        entry.Write(excelBytes, 0, excelBytes.Length);
                    }

                    var expected = GetExpenseFileNames(fileList);
                    var missing = new List<string>();
                    var usedNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

                    // Write per user: Merged PDF + Notes
                    foreach (var group in fileList.GroupBy(item => item.UserName ?? "User"))
                    {
                        // Groups use the raw user name, and the sanitized name becomes both the
                        // folder name and the PDF header name. A name that sanitizes to blank
                        // becomes "User".
                        string userName = SanitizeFileName(group.Key);
                        if (string.IsNullOrWhiteSpace(userName))
                        {
                            userName = "User";
                        }

                        List<string> userNotes;
                        // The merged PDF's file name uses the overall period label, even when
                        // per-row range labels appear in its page headers.
                        var mergedBytes = BuildMergedPdfForUser(group, basePath, fileIndex, userName, startDate, endDate, out userNotes);
                        if (mergedBytes != null && mergedBytes.Length > 0)
                        {
                            string periodLabel = BuildPeriodLabel(startDate, endDate);
                            var mergedEntry = zip.CreateEntry($"{userName}/{userName} {periodLabel}.pdf");
                            using (var entry = mergedEntry.Open())
                            {
                                entry.Write(mergedBytes, 0, mergedBytes.Length);
                            }
                        }

                        // Notes are written even when no PDF was produced, so a user whose
                        // receipts were all missing or unreadable still gets the reasons in their
                        // folder.
                        if (userNotes.Count > 0)
                        {
                            var notesEntry = zip.CreateEntry($"{userName}/MergeNotes.txt");
                            using (var writer = new StreamWriter(notesEntry.Open()))
                            {
                                writer.WriteLine("PDF merge notes:");
                                foreach (var note in userNotes)
                                {
                                    writer.WriteLine(note);
                                }
                            }
                        }
                    }

                    // Individual files, each once
                    foreach (var expectedName in expected)
                    {
                        // The expected names were already normalized when the file list was built,
                        // so this step mainly filters out blanks.
                        var fileName = NormalizeFileName(expectedName);
                        if (string.IsNullOrWhiteSpace(fileName))
                        {
                            continue;
                        }
                        string filePath = ResolveFilePath(basePath, fileIndex, fileName);
                        if (!File.Exists(filePath))
                        {
                            missing.Add(fileName);
                            continue;
                        }

                        string sanitizedLocal = SanitizeFileName(fileName);
                        string entryName = "AllFiles/" + sanitizedLocal;
                        // Collision rule: if two file names sanitize to the same "a_b.pdf", the
                        // first keeps "AllFiles/a_b.pdf" and the second becomes "AllFiles/a_b
                        // (2).pdf". A third would get "(3)".
                        if (usedNames.TryGetValue(entryName, out var count))
                        {
                            count += 1;
                            usedNames[entryName] = count;
                            string nameOnly = Path.GetFileNameWithoutExtension(sanitizedLocal);
                            string ext = Path.GetExtension(sanitizedLocal);
                            entryName = $"AllFiles/{nameOnly} ({count}){ext}";
                        }
                        else
                        {
                            usedNames[entryName] = 1;
                        }

                        var fEntry = zip.CreateEntry(entryName);
                        using (var entryStream = fEntry.Open())
                        using (var fileStream = File.OpenRead(filePath))
                        {
                            fileStream.CopyTo(entryStream);
                        }
                    }

                    if (missing.Count > 0)
                    {
                        var missingEntry = zip.CreateEntry("MissingFiles.txt");
                        using (var writer = new StreamWriter(missingEntry.Open()))
                        {
                            writer.WriteLine("These files were referenced but not found on disk:");
                            foreach (var item in missing.Distinct(StringComparer.OrdinalIgnoreCase))
                            {
                                writer.WriteLine(item);
                            }
                        }
                    }
                }

                // The bytes are read after the archive's using block has ended, so the directory
                // written on disposal is included.
                var zipBytes = ms.ToArray();
                ms.Dispose();
                return zipBytes;
            }
        }

        /// <summary>
        /// Turns a stored reference into a bare file name. It URL-decodes the value, trims spaces
        /// and double quotes, turns any '+' left after decoding into a space, and converts '/' to
        /// '\' so Path.GetFileName drops folder parts written with either separator. For example,
        /// "sub/receipt%201.pdf" becomes "receipt 1.pdf".
        /// </summary>
        private static string NormalizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            // Decode any URL encoding and strip bogus quotes/spaces.
            var decoded = HttpUtility.UrlDecode(value).Trim().Trim('"');
            decoded = decoded.Replace("+", " ");
            decoded = decoded.Replace("/", "\\");
            var fileName = Path.GetFileName(decoded);
            return string.IsNullOrWhiteSpace(fileName) ? string.Empty : fileName.Trim();
        }

        /// <summary>
        /// Scans the folder and all subfolders once and maps each bare file name, ignoring case, to
        /// its full path. When a name appears in several folders, the first path returned by the
        /// scan is kept. A missing or blank folder gives an empty index.
        /// </summary>
        private static Dictionary<string, string> BuildFileIndex(string basePath)
        {
            var index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(basePath) || !Directory.Exists(basePath))
            {
                return index;
            }

            foreach (var file in Directory.GetFiles(basePath, "*", SearchOption.AllDirectories))
            {
                string name = Path.GetFileName(file);
                if (!string.IsNullOrWhiteSpace(name) && !index.ContainsKey(name))
                {
                    index[name] = file;
                }
            }

            return index;
        }

        /// <summary>
        /// Looks the name up in the index, then directly under basePath, then with ".pdf" appended
        /// when the name has no extension. If nothing exists, it still returns the direct candidate
        /// path, so callers must check File.Exists. A blank name returns an empty string.
        /// </summary>
        private static string ResolveFilePath(string basePath, Dictionary<string, string> index, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            if (index != null && index.TryGetValue(fileName, out var found))
            {
                return found;
            }

            string candidate = Path.Combine(basePath, fileName);
            if (File.Exists(candidate))
            {
                return candidate;
            }

            if (!Path.HasExtension(fileName))
            {
                string withPdf = Path.Combine(basePath, fileName + ".pdf");
                if (File.Exists(withPdf))
                {
                    return withPdf;
                }
            }

            return candidate;
        }

        /// <summary>
        /// Replaces each character that is invalid in file names on this platform with '_' and
        /// trims the result. Blank input gives an empty string; for example, "a:b" becomes "a_b".
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return string.Empty;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (invalid.Contains(chars[i]))
                {
                    chars[i] = '_';
                }
            }
            return new string(chars).Trim();
        }

        /// <summary>
        /// Stamps text on top of every page and returns the stamped file as bytes. The main text is
        /// the description, or the file name when the description is blank. When a user-period line
        /// is given, it is drawn first at 11 pt and the main text follows at 10 pt, 12 pt lower;
        /// otherwise the main text is drawn alone at 11 pt. For example, on a 612 by 792 point page
        /// the first line starts at x 36, y 768, and the second at y 756.
        /// </summary>
        private static byte[] AddHeaderToPdf(PdfReader reader, string userPeriodHeader, string description, string fileName)
        {
            var header = string.IsNullOrWhiteSpace(description) ? fileName : description;
            var headerLine1 = string.IsNullOrWhiteSpace(userPeriodHeader) ? string.Empty : userPeriodHeader;
            using (var tempStream = new MemoryStream())
            {
                // The stamper writes the finished PDF when it closes, so tempStream is read only
                // after this block. ToArray still works on a MemoryStream that has been closed.
                using (var stamper = new PdfStamper(reader, tempStream))
                {
                    // Helvetica is one of the standard PDF fonts and is not embedded. Text is
                    // encoded with the CP1252 code page.
                    var font = iTextSharp.text.pdf.BaseFont.CreateFont(
                        iTextSharp.text.pdf.BaseFont.HELVETICA,
                        iTextSharp.text.pdf.BaseFont.CP1252,
                        false);

                    for (int pageNum = 1; pageNum <= reader.NumberOfPages; pageNum++)
                    {
                        var content = stamper.GetOverContent(pageNum);
                        var pageSize = reader.GetPageSizeWithRotation(pageNum);
                        float margin = 36f;
                        float topPadding = 24f;
                        float x = pageSize.Left + margin;
                        float y = pageSize.Top - topPadding;

                        content.BeginText();
                        content.SetFontAndSize(font, 11);
                        if (!string.IsNullOrWhiteSpace(headerLine1))
                        {
                            content.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, headerLine1, x, y, 0);
                            content.SetFontAndSize(font, 10);
                            content.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, header, x, y - 12, 0);
                        }
                        else
                        {
                            content.ShowTextAligned(iTextSharp.text.Element.ALIGN_LEFT, header, x, y, 0);
                        }
                        content.EndText();
                    }
                }

                return tempStream.ToArray();
            }
        }
        /// <summary>
        /// Gives the data cells of one column, found by name in the table, the mm-dd-yyyy number
        /// format. Sheet columns are 1-based and row 1 holds the headers, so table column index 3
        /// maps to sheet column 4, formatted from row 2 to the last used row. Missing arguments, an
        /// unknown column or a sheet without data rows leave the sheet unchanged.
        /// </summary>
        private static void FormatDateColumn(ExcelWorksheet sheet, DataTable data, string columnName)
        {
            if (sheet == null || data == null || string.IsNullOrWhiteSpace(columnName))
            {
                return;
            }

            int col = data.Columns.IndexOf(columnName);
            if (col < 0)
            {
                return;
            }

            int excelCol = col + 1;
            int lastRow = sheet.Dimension?.End.Row ?? 1;
            if (lastRow < 2)
            {
                return;
            }

            var range = sheet.Cells[2, excelCol, lastRow, excelCol];
            range.Style.Numberformat.Format = "mm-dd-yyyy";
        }

        /// <summary>
        /// One receipt file reference flattened from an export row. DateRange is empty when the
        /// item is built; the export handlers set it afterwards to override the period shown in the
        /// PDF header.
        /// </summary>
        private sealed class ExpenseFileItem
        {
            public string FileName { get; set; }
            public string Description { get; set; }
            public string UserName { get; set; }
            public string UserId { get; set; }
            public string DateRange { get; set; }
            public DateTime? ExpenseDate { get; set; }
        }

        /// <summary>
        /// One checked row's range for an employee: the label as posted plus its parsed bounds. The
        /// per-employee lists built from these are ordered by Start, then End.
        /// </summary>
        private sealed class EmployeeDateRange
        {
            public string Label { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }
    }
}
