/*
 * Sends three kinds of mail: queued timesheet reminders, queued expense reimbursement reminders,
 * and a summary of who has not submitted time for the current half-month. The two reminder buttons
 * first read the Pending rows of the email queue table into a list. They then send each item with
 * SendMail on the same open connection and mark its row Sent or Failed, so one bad item does not
 * stop the rest. The summary button calls a stored procedure for the period and splits its rows
 * into two status groups. It renders each group as an HTML list and mails both to the recipients
 * in the text box.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Timesheet
{
    public partial class TimeSheetEmailReminder : Page
    {
        /// <summary>
        /// This subject and the next one are fallbacks for queued rows whose Subject is NULL.
        /// </summary>
        private const string TimesheetReminderSubject = "Timesheet Reminder";
        private const string ExpenseExceptionReminderSubject = "Expense Reimbursement Reminder";
        private const string TimesheetStatusSummarySubject = "Timesheet Submission Status";
        /// <summary>
        /// The stored procedure returns per-employee timesheet status for a period given as one
        /// date-range string.
        /// </summary>
        private const string TimesheetStatusSummaryProc = "GetTimeSheetSummaryByMonthParts";
        /// <summary>
        /// Used when the recipients text box is empty or missing. It is also the text box's initial
        /// value on first load.
        /// </summary>
        private const string TimesheetStatusSummaryRecipientsDefault = "reports@mail.example";

        /// <summary>
        /// Read once per page instance. Each handler opens and disposes its own connection.
        /// </summary>
        private readonly string connectionString = DbConfig.GetConnectionString();
        private readonly SendMail _SendMail = new SendMail();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The whole control tree is searched, so the text box is found even inside naming
                // containers where Page.FindControl alone would miss it.
                var txt = FindControlRecursive(this, "txtTimesheetSummaryRecipients") as TextBox;
                if (txt != null)
                {
                    txt.Text = TimesheetStatusSummaryRecipientsDefault;
                }
            }
        }

        /// <summary>
        /// The login link in each reminder is built from the scheme and authority of the current
        /// request, so it points at the host that served this page.
        /// </summary>
        protected void btnSendEmailClick(object sender, EventArgs e)
        {
            try
            {
                // ✅ Build absolute loginUrl
                string loginUrl =
                    (Request.Url.Scheme + "://" + Request.Url.Authority).TrimEnd('/') +
                    "/Timesheet/TimeSheetApprovals.aspx";

                // ✅ Template path on disk
                string templatePath = Server.MapPath("~/Template/");

                // 1️⃣ Fetch pending emails first (to avoid holding row locks while sending)
                var queue = new List<EmailQueueItem>();

                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    // READPAST skips rows locked by other sessions instead of waiting for them.
                    // Only Pending rows whose subject contains the reminder phrase are taken,
                    // oldest first.
                    const string fetchSql = @"
            SELECT
                Id,
                Subject,
                UserName,
                Email
            FROM ZalreVia_EmailQueue WITH (READPAST)
            WHERE Status = 'Pending'
              AND (Subject LIKE '%Timesheet Submission Reminder%')
            ORDER BY CreatedOn ASC;";

                    // The reader is disposed before sending starts. MarkSent and MarkFailed run
                    // commands on this same connection, and that fails while a reader is still
                    // open on it.
                    using (var cmd = new SqlCommand(fetchSql, conn))
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            queue.Add(new EmailQueueItem
                            {
                                Id = rd.GetInt32(0),
                                Subject = rd.IsDBNull(1) ? TimesheetReminderSubject : rd.GetString(1),
                                UserName = rd.IsDBNull(2) ? "" : rd.GetString(2),
                                Email = rd.IsDBNull(3) ? "" : rd.GetString(3)
                            });
                        }
                    }

                    // 2️⃣ Send each mail and update status
                    foreach (var item in queue)
                    {
                        // Each item has its own try, so a failure is recorded on that row and the
                        // loop moves on to the next one.
                        try
                        {
                            bool ok = _SendMail.TimesheetReminder(
                                item.UserName,
                                item.Subject,
                                templatePath,
                                loginUrl,
                                item.Email
                            );

                            if (ok)
                            {
                                MarkSent(conn, item.Id);
                            }
                            else
                            {
                                // A false return from the sender is stored as Failed with a fixed
                                // message.
                                MarkFailed(conn, item.Id, "SendFinalEMail returned false");
                            }
                        }
                        catch (Exception exSend)
                        {
                            MarkFailed(conn, item.Id, exSend.Message);
                        }
                    }

                    // 3️⃣ Final success toast
                    string successScript = "toastr.success('Email send Successfully');";
                    // The toast is shown whenever the loop finishes, whatever the per-row outcomes
                    // and even for an empty queue. Per-row results exist only in the table.
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "showSuccessMessage", successScript, true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog _ErrorLog = new ErrorLog();
                _ErrorLog.InsertErrorlog(ex);
                // The original exception is logged and then replaced by a generic one that leaves
                // the handler. The summary button shows a toast instead.
                throw new Exception("Something went wrong. Please try again.");
            }
        }

        /// <summary>
        /// Same fetch, send and mark flow as the timesheet reminder, but for rows whose subject
        /// contains the expense reminder phrase. The login link points at the expense claim page.
        /// </summary>
        protected void btnSendExceptionEmailClick(object sender, EventArgs e)
        {
            try
            {
                string loginUrl =
                    (Request.Url.Scheme + "://" + Request.Url.Authority).TrimEnd('/') +
                    "/Timesheet/ExpenseClaimDetail.aspx";

                string templatePath = Server.MapPath("~/Template/");

                var queue = new List<EmailQueueItem>();

                using (var conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    const string fetchSql = @"
SELECT
    Id,
    Subject,
    UserName,
    Email
FROM ZalreVia_EmailQueue WITH (READPAST)
WHERE Status = 'Pending'
  AND (Subject LIKE '%Expense Reimbursement Reminder%')
ORDER BY CreatedOn ASC;";

                    using (var cmd = new SqlCommand(fetchSql, conn))
                    {
                        cmd.Parameters.AddWithValue("@Subject", ExpenseExceptionReminderSubject);
                        using (var rd = cmd.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                queue.Add(new EmailQueueItem
                                {
                                    Id = rd.GetInt32(0),
                                    Subject = rd.IsDBNull(1) ? ExpenseExceptionReminderSubject : rd.GetString(1),
                                    UserName = rd.IsDBNull(2) ? "" : rd.GetString(2),
                                    Email = rd.IsDBNull(3) ? "" : rd.GetString(3)
                                });
                            }
                        }
                    }

                    foreach (var item in queue)
                    {
                        try
                        {
                            // A failed or throwing send marks only this row Failed. Because the
                            // queries select Pending rows only, a Failed row is never picked up
                            // again.
                            bool ok = _SendMail.ExpenseReimbursementExceptionReminder(
                                item.UserName,
                                item.Subject,
                                templatePath,
                                loginUrl,
                                item.Email
                            );

                            if (ok)
                            {
                                MarkSent(conn, item.Id);
                            }
                            else
                            {
                                MarkFailed(conn, item.Id, "SendFinalEMail returned false");
                            }
                        }
                        catch (Exception exSend)
                        {
                            MarkFailed(conn, item.Id, exSend.Message);
                        }
                    }

                    string successScript = "toastr.success('Exception policy reminder emails sent successfully');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showExceptionSuccess", successScript, true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog _ErrorLog = new ErrorLog();
                _ErrorLog.InsertErrorlog(ex);
                throw new Exception("Something went wrong. Please try again.");
            }
        }

        protected void btnSendNotSubmittedSummaryClick(object sender, EventArgs e)
        {
            try
            {
                var today = DateTime.Today;
                DateTime startDate;
                DateTime endDate;

                // On days 1 to 15 the report covers the 16th to the last day of the previous
                // month; otherwise it covers the 1st to the 15th of this month. For example, a run
                // on the 10th reports the second half of last month, and a run on the 20th reports
                // the first half of this month.
                if (today.Day >= 1 && today.Day <= 15)
                {
                    // AddMonths(-1) crosses the year boundary, so a January run reports the second
                    // half of December of the previous year, and DaysInMonth gives that month's
                    // true last day.
                    var last = today.AddMonths(-1);
                    startDate = new DateTime(last.Year, last.Month, 16);
                    endDate = new DateTime(last.Year, last.Month, DateTime.DaysInMonth(last.Year, last.Month));
                }
                else
                {
                    startDate = new DateTime(today.Year, today.Month, 1);
                    endDate = new DateTime(today.Year, today.Month, 15);
                }

                // In a custom format, "/" is the current culture's date separator. This one string
                // is both the procedure's period parameter and the period shown in the email.
                var timeSheetDate = $"{startDate:MM/dd/yyyy} - {endDate:MM/dd/yyyy}";

                var rows = new List<TimesheetSummaryRow>();

                using (var conn = new SqlConnection(connectionString))
                using (var cmd = new SqlCommand(TimesheetStatusSummaryProc, conn))
                {
                    // Only the period filters the procedure call; status and manager are passed as
                    // NULL. The split by status is done below in C#.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TimeSheetDate", timeSheetDate);
                    cmd.Parameters.AddWithValue("@Status", (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@ManagerID", (object)DBNull.Value);

                    conn.Open();
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // SafeGetString returns an empty string for a missing or NULL column,
                            // so Status is never null and the Equals calls below cannot throw.
                            rows.Add(new TimesheetSummaryRow
                            {
                                EmployeeID = SafeGetString(rd, "EmployeeID"),
                                TeamManager = SafeGetString(rd, "TeamManager"),
                                Timings = SafeGetString(rd, "Timings"),
                                Status = SafeGetString(rd, "Status"),
                                SubmittedBy = SafeGetString(rd, "SubmittedBy")
                            });
                        }
                    }
                }

                // Rows are grouped by case-insensitive status text, and any status outside both
                // lists is left out of the mail. Each group is sorted by EmployeeID as a string,
                // so "10" sorts before "9".
                var notSubmitted = rows
                    .Where(r => r.Status.Equals("In Progress", StringComparison.OrdinalIgnoreCase)
                             || r.Status.Equals("Not Submitted", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(r => r.EmployeeID)
                    .ToList();

                var noTimeEntered = rows
                    .Where(r =>
                        r.Status.Equals("Not Entered", StringComparison.OrdinalIgnoreCase) ||
                        r.Status.Equals("No Time Entered", StringComparison.OrdinalIgnoreCase) ||
                        r.Status.Equals("No Time Entered", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(r => r.EmployeeID)
                    .ToList();

                // An empty group renders as a single dash, not an empty list.
                string notSubmittedListHtml = BuildSimpleListHtml(notSubmitted);
                string noTimeEnteredListHtml = BuildSimpleListHtml(noTimeEntered);

                string templatePath = Server.MapPath("~/Template/");

                var recipientsTxt = FindControlRecursive(this, "txtTimesheetSummaryRecipients") as TextBox;
                var recipientsRaw = recipientsTxt?.Text ?? string.Empty;
                // A blank or missing text box falls back to the default recipients.
                if (string.IsNullOrWhiteSpace(recipientsRaw))
                {
                    recipientsRaw = TimesheetStatusSummaryRecipientsDefault;
                }

                var recipients = SplitEmails(recipientsRaw);

                var sent = _SendMail.TimesheetSubmissionStatusSummary(
                    TimesheetStatusSummarySubject,
                    templatePath,
                    recipients,
                    timeSheetDate,
                    notSubmittedListHtml,
                    noTimeEnteredListHtml
                );

                // The sender's return value chooses between the success and failure toasts.
                // Exceptions get a third, generic message in the catch.
                if (sent)
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "tsSummaryOk",
                        "toastr.success('Timesheet status summary (not submitted / no time entered ) email sent successfully');",
                        true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "tsSummaryFail",
                        "toastr.error('Failed to send Timesheet status summary (not submitted / no time entered )  email');",
                        true);
                }
            }
            catch (Exception ex)
            {
                ErrorLog _ErrorLog = new ErrorLog();
                _ErrorLog.InsertErrorlog(ex);

                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "tsSummaryErr",
                    "toastr.error('Something went wrong');",
                    true);
            }
        }

        // --------- sending-state helpers ----------
        private static void MarkSent(SqlConnection conn, int id)
        {
            // Runs on the caller's open connection and neither opens nor closes it. The send time
            // comes from the database server's clock, and any earlier error text is cleared.
            using (var cmd = new SqlCommand(@"
                UPDATE ZalreVia_EmailQueue
                SET Status = 'Sent',
                    SentOn = GETDATE(),
                    ErrorMessage = NULL
                WHERE Id = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores the failure text on the row. The error is passed as a parameter, so exception
        /// messages containing quotes do not break the SQL.
        /// </summary>
        private static void MarkFailed(SqlConnection conn, int id, string error)
        {
            using (var cmd = new SqlCommand(@"
                UPDATE ZalreVia_EmailQueue
                SET Status = 'Failed',
                    ErrorMessage = @err
                WHERE Id = @id", conn))
            {
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@err", error);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// GetOrdinal throws for an absent column, and that case, like DBNull, becomes an empty
        /// string. Values are converted with the invariant culture, so numbers and dates do not
        /// depend on the server's locale.
        /// </summary>
        private static string SafeGetString(SqlDataReader rd, string colName)
        {
            int ordinal;
            try
            {
                ordinal = rd.GetOrdinal(colName);
            }
            catch
            {
                return string.Empty;
            }

            if (rd.IsDBNull(ordinal))
            {
                return string.Empty;
            }

            return Convert.ToString(rd.GetValue(ordinal), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Splits on commas and semicolons, trims each part, drops blanks and removes
        /// case-insensitive duplicates, keeping the first spelling. For example, "a; b,, A" yields
        /// a and b. Null or whitespace input gives an empty list.
        /// </summary>
        private static List<string> SplitEmails(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return new List<string>();
            }

            // Split on comma or semicolon
            return raw
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim())
                .Where(e => !string.IsNullOrWhiteSpace(e))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static string HtmlEncode(string value)
        {
            // Null becomes an empty string before encoding, so callers can pass unset properties.
            return HttpUtility.HtmlEncode(value ?? string.Empty);
        }

        /// <summary>
        /// A depth-first search. It first asks each control's FindControl, which searches that
        /// control's naming container, then recurses into the children. It returns the first match,
        /// or null.
        /// </summary>
        private static Control FindControlRecursive(Control root, string id)
        {
            if (root == null || string.IsNullOrEmpty(id)) return null;
            var found = root.FindControl(id);
            if (found != null) return found;

            foreach (Control child in root.Controls)
            {
                var result = FindControlRecursive(child, id);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Only each row's EmployeeID is shown, HTML-encoded, as a bulleted list. The other fields
        /// are filled but not used here.
        /// </summary>
        private static string BuildSimpleListHtml(List<TimesheetSummaryRow> rows)
        {
            if (rows == null || rows.Count == 0)
            {
                return "<div>-</div>";
            }

            string html = "<ul style='margin:0;padding-left:18px;'>";

            foreach (var r in rows)
            {
                string emp = HtmlEncode(r.EmployeeID);
                html += "<li>" +
                        $"<strong>{emp}</strong>" +
                        "</li>";
            }

            html += "</ul>";
            return html;
        }
    }

    /// <summary>
    /// One row of the summary procedure's result. When filled through SafeGetString, every property
    /// is an empty string rather than null.
    /// </summary>
    internal class TimesheetSummaryRow
    {
        public string EmployeeID { get; set; }
        public string TeamManager { get; set; }
        public string Timings { get; set; }
        public string Status { get; set; }
        public string SubmittedBy { get; set; }
    }

}
