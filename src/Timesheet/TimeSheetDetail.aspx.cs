/*
 * Shows one employee's timesheet for a date range, taken from query-string values, grouped by day,
 * and lets a permitted user approve or reject it. Page_Load turns away requests without a session
 * role, disables the action buttons for manager roles, and on first load fills the header labels
 * and binds the outer repeater. Each day item then binds its own inner repeater in
 * rptTasks_ItemDataBound. Approval and rejection re-read the query string, call
 * UpdateTimeSheetStatus to write the status and register a toast script, and then send a
 * notification mail.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Timesheet
{
    public class TimesheetDetail : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        /// <summary>
        /// Used by BindRepeater to read the rows and by UpdateTimeSheetStatus to write the new
        /// status.
        /// </summary>
        TimeSheetClass timeSheetClass = new TimeSheetClass();

        // Make these available to the page class
        protected Label lblStatus;
        protected Label lblEmployeeID;
        protected Label lblDateRange;
        protected HiddenField hfEmailID;
        protected LinkButton btnApproveTimesheet;
        protected LinkButton btnRejectTimesheet;
        protected Label lblTotalWorkingHours;
        protected Label lblTotalNonWorkingHours;
        protected Label lblTotalExpenseClaim;
        protected Repeater rptTasks;
        protected HiddenField IdExpense;
        protected HiddenField Reasonreject;
        protected Button btnHiddenPostback;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A redirect with true ends the response, so nothing below runs for a request without
            // a user or role.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            // Runs on every request, postbacks included. Besides Enabled, the client click returns
            // false and aria-disabled is set, so the links do nothing in the browser. The click
            // handlers repeat the role check on the server.
            if (IsManagerRole(SessionState._User.role))
            {
                btnApproveTimesheet.Enabled = false;
                btnRejectTimesheet.Enabled = false;
                btnApproveTimesheet.CssClass = (btnApproveTimesheet.CssClass + " disabled").Trim();
                btnRejectTimesheet.CssClass = (btnRejectTimesheet.CssClass + " disabled").Trim();
                btnApproveTimesheet.OnClientClick = "return false;";
                btnRejectTimesheet.OnClientClick = "return false;";
                btnApproveTimesheet.Attributes["aria-disabled"] = "true";
                btnRejectTimesheet.Attributes["aria-disabled"] = "true";
            }

            // Label text survives postbacks through view state, so the header is filled only on
            // first load.
            if (!IsPostBack)
            {
                // Get parameters from query string
                string employeeID = Request.QueryString["EmployeeID"];
                string timings = Request.QueryString["Timings"];
                string totalWorkingHours = Request.QueryString["TotalWorkingHours"];
                string totalNonWorkingHours = Request.QueryString["TotalNonWorkingHours"];
                string totalExpenseClaim = Request.QueryString["TotalExpenseClaim"];
                string status = Request.QueryString["Status"];
                string dateRange = Request.QueryString["DateRange"];
                string userName = Request.QueryString["UserName"];

                // Set the page header information
                lblEmployeeID.Text = Server.HtmlEncode(userName);
                lblTotalWorkingHours.Text = Server.HtmlEncode(totalWorkingHours);
                lblTotalNonWorkingHours.Text = Server.HtmlEncode(totalNonWorkingHours);
                lblTotalExpenseClaim.Text = Server.HtmlEncode(totalExpenseClaim);

                // Set status with proper styling
                lblStatus.Text = Server.HtmlEncode(status);
                // Sets the same encoded text again and picks the CSS class for the status.
                SetStatusLabel(lblStatus, status);

                lblDateRange.Text = Server.HtmlEncode(dateRange);

                // Only an exact "Completed" or "In Progress" hides the buttons; "Pending" or any
                // other value leaves them shown.
                if (status == "Completed" || status == "In Progress")
                {
                    btnApproveTimesheet.Visible = false;
                    btnRejectTimesheet.Visible = false;
                }

                // Bind the repeater with data
                BindRepeater();
            }
        }

        private static bool IsManagerRole(string role)
        {
            if (string.IsNullOrWhiteSpace(role))
            {
                return false;
            }

            // Handle common spelling variants and whitespace.
            role = role.Trim();
            // The check trims and ignores case, so " MANAGER " matches, and both the "Manger" and
            // "Manager" spellings count.
            return role.Equals("Manger", StringComparison.OrdinalIgnoreCase)
                   || role.Equals("Manager", StringComparison.OrdinalIgnoreCase);
        }

        private void BindRepeater()
        {
            try
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string userName = Request.QueryString["UserName"];
                string status = Request.QueryString["Status"];
                string dateRange = Request.QueryString["DateRange"];

                // The same query values that filled the header select the rows, so header and
                // detail describe the same range.
                DataTable timeSheetData = timeSheetClass.GetTimeSheetData(employeeID, status, dateRange);

                // The email is taken from the first row; with no rows the hidden field is left
                // unchanged.
                if (timeSheetData.Rows.Count > 0)
                {
                    hfEmailID.Value = timeSheetData.Rows[0]["Email_id"].ToString();
                }

                // Groups by the exact TimeSheetDate value and sums No_Of_Hours per group. For
                // example, three rows on one date with 2, 3.5 and 1 hours give one group with a
                // total of 6.5. A DBNull in either column throws and ends in the catch.
                // CopyToDataTable gives each day its own table for the inner repeater.
                var dailyGroups = timeSheetData.AsEnumerable()
                    .GroupBy(row => row.Field<DateTime>("TimeSheetDate"))
                    .Select(g => new {
                        TimeSheetDate = g.Key,
                        TotalHoursOnDay = g.Sum(row => row.Field<decimal>("No_Of_Hours")),
                        Details = g.CopyToDataTable()
                    })
                    .ToList(); // Execute query immediately

                // The items are of an anonymous type, so rptTasks_ItemDataBound reads them through
                // dynamic.
                rptTasks.DataSource = dailyGroups;
                rptTasks.DataBind();
                // The loader is hidden only when binding succeeds.
                PageLoaderHelper.HidePageLoader(this);

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again later.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items carry no group, so only data items are handled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Bind the inner repeater
                Repeater rptDetails = (Repeater)e.Item.FindControl("rptDetails");
                // Property names are resolved at run time and must match the Select in
                // BindRepeater exactly, or binding throws.
                dynamic group = e.Item.DataItem;
                DataTable details = group.Details;
                rptDetails.DataSource = details;
                rptDetails.DataBind();

                // Set the date header
                Literal lblDateHeader = (Literal)e.Item.FindControl("lblDateHeader");
                lblDateHeader.Text = FormatDate(group.TimeSheetDate);

                // Set the total hours for the day
                Literal lblTotalHours = (Literal)e.Item.FindControl("lblTotalHours");
                lblTotalHours.Text = string.Format("Total: {0} hrs", group.TotalHoursOnDay);
            }
        }

        protected void btnApproveTimesheet_Click(object sender, EventArgs e)
        {
            // Returns silently for a manager or a missing session, since disabling the button only
            // affects the rendered page.
            if (SessionState._User == null || IsManagerRole(SessionState._User.role))
            {
                return;
            }
            try
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string userEmail = Request.QueryString["UserEmail"];
                string dateRange = Request.QueryString["DateRange"];

                // Update status to Completed in database
                UpdateTimeSheetStatus(employeeID, dateRange, "Completed", "", SessionState._User?.UserId);

                SendMail sm = new SendMail();
                // A missing UserName value throws here, and the catch below logs it and shows the
                // error toast.
                sm.TimeSheetApprovedMail(Request.QueryString["UserName"].ToString(), dateRange, "Timesheet Approved", userEmail, Server.MapPath("~/Template/"), "Timesheet");


            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again later.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnRejectTimesheet_Click(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Passes the update to timeSheetClass. On success it registers a toast and a redirect to
        /// the approvals page after 1000 ms; otherwise it registers an error toast and the page
        /// stays.
        /// </summary>
        public void UpdateTimeSheetStatus(string employeeID, string dateRange, string status, string RejectionReason = "", long? approverId = null)
        {
            bool updateSuccess = timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason, approverId);

            if (updateSuccess)
            {
                // The redirect happens in the browser, so the caller's remaining server code, such
                // as sending mail, still runs before the response.
                string script = @"
                  toastr.success('Timesheet status updated successfully.');
                  setTimeout(function() {
                      window.location.href = '/Timesheet/TimeSheetApprovals.aspx';
                  }, 1000);";

                ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);
            }

            else
            {
                string errorMessage = "No records were updated.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Rejections are processed here; the reason arrives in the Reasonreject hidden field
        /// posted with the form.
        /// </summary>
        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            if (SessionState._User == null || IsManagerRole(SessionState._User.role))
            {
                return;
            }
            try
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string dateRange = Request.QueryString["DateRange"];
                string userEmail = Request.QueryString["UserEmail"];


                string rejectReason = Reasonreject.Value;  // rejection reason

                // A rejection sets "In Progress", which also hides the buttons on later views. An
                // empty hidden field passes an empty reason to both the update and the mail.
                UpdateTimeSheetStatus(employeeID, dateRange, "In Progress", rejectReason, SessionState._User?.UserId);

                SendMail sm = new SendMail();
                sm.TimeSheetRejectiondMail(Request.QueryString["UserName"].ToString(), dateRange, "Timesheet Rejected", userEmail, rejectReason, Server.MapPath("~/Template/"), "Timesheet");


            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Returns the same icon with a colour class matched exactly to the status, and an empty
        /// string for any other value. A null status throws on ToString.
        /// </summary>
        public string GetStatusIcon(object status)
        {
            if (status.ToString() == "Pending")
            {
                return "<i class='fa fa-check-circle-o text-warning' style='font-size: 20px;'></i>";
            }
            else if (status.ToString() == "Completed")
            {
                return "<i class='fa fa-check-circle-o text-success' style='font-size: 20px;'></i>";
            }
            else if (status.ToString() == "In Progress")
            {
                return "<i class='fa fa-check-circle-o text-info' style='font-size: 20px;'></i>";
            }
            return string.Empty;
        }

        /// <summary>
        /// Null and DBNull give "N/A"; any other value is converted and shown as short weekday,
        /// short month and two-digit day in the current culture.
        /// </summary>
        public string FormatDate(object date)
        {
            if (date == null || date == DBNull.Value)
                return "N/A";

            return Convert.ToDateTime(date).ToString("ddd, MMM dd");
        }

        /// <summary>
        /// The match is exact and case-sensitive, so a value such as "pending" or a null status
        /// gets the default class.
        /// </summary>
        private void SetStatusLabel(Label lbl, string status)
        {
            lbl.Text = Server.HtmlEncode(status);
            switch (status)
            {
                case "Pending":
                    lbl.CssClass = "status stat-warning";
                    break;
                case "Completed":
                    lbl.CssClass = "status stat-success";
                    break;
                case "In Progress":
                    lbl.CssClass = "status stat-info";
                    break;
                default:
                    lbl.CssClass = "status stat-default";
                    break;
            }
        }
    }
}
