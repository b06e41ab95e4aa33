/*
 * Shows one employee's expense claim for a date range, grouped by day, and lets an approver
 * approve it, reject it or export it. Page_Load checks the session user, copies the query-string
 * filters into labels and binds two levels of repeater: BindRepeater groups database rows by date,
 * and rptTasks_ItemDataBound binds each day's rows to an inner repeater. Approve and the hidden
 * reject postback both save through UpdateTimeSheetStatus and then send a mail. The three export
 * handlers share one pipeline (parse DateRange, fetch rows, narrow them to the selected ids) and
 * write an Excel file, a merged receipt PDF or a zip straight to the response.
 */
using ElreDor.Backoffice;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using OfficeOpenXml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.IO.Compression;
using System.Web;
namespace ElreDor.Timesheet
{
    public partial class UserExpenseDetail : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        /// <summary>
        /// Every catch block on this page logs through this before it shows a toast.
        /// </summary>
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        /// <summary>
        /// Supplies the rows for the repeater, the status update used by approve and reject, and
        /// the export rows with their file lists.
        /// </summary>
        ExpenseClaimClass _ExpenseClaimClass = new ExpenseClaimClass();
        TimeSheetClass timeSheetClass = new TimeSheetClass();
        /// <summary>
        /// Runs on every request, postbacks included. The session check comes first, so no control
        /// is touched for a visitor who has no role.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // Redirect with endResponse set to true ends the request by aborting the thread,
                // so the return below is not normally reached.
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // This runs before the IsPostBack branch, so the lock also holds on every postback.
            // Enabled false stops the server click event, an OnClientClick that returns false
            // stops the browser from posting back, and aria-disabled exposes the state to
            // assistive technology.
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

            // Only the first GET fills the labels and binds the grid. The values are HTML-encoded
            // because they come straight from the URL.
            if (!IsPostBack)
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string timings = Request.QueryString["Timings"];
                string hours = Request.QueryString["TotalWorkingHours"];
                string totalNonWorkingHours = Request.QueryString["TotalNonWorkingHours"];
                string totalExpenseClaim = Request.QueryString["TotalExpenseClaim"];
                string status = Request.QueryString["Status"];
                string dateRange = Request.QueryString["DateRange"];
                string UserName = Request.QueryString["UserName"];

                lblEmployeeID.Text = HttpUtility.HtmlEncode(UserName);
                lblTotalExpenseClaim.Text = HttpUtility.HtmlEncode(totalExpenseClaim);
                lblStatus.Text = HttpUtility.HtmlEncode(status);
                // Sets the same encoded text again and picks the badge CSS class from the raw,
                // unencoded status.
                SetStatusLabel(lblStatus, status);
                lblDateRange.Text = HttpUtility.HtmlEncode(dateRange);
                // The reject path saves "In Progress", so a claim that has already been approved
                // or sent back shows no approve or reject buttons.
                if (status == "Approved" || status == "In Progress")
                {
                    btnApproveTimesheet.Visible = false;
                    btnRejectTimesheet.Visible = false;
                }

                BindRepeater();
            }
        }

        /// <summary>
        /// Trims the role and compares it case-insensitively against the two spellings below. A
        /// null or blank role is never treated as a manager.
        /// </summary>
        private static bool IsManagerRole(string role)
        {
            if (string.IsNullOrWhiteSpace(role))
            {
                return false;
            }

            role = role.Trim();
            return role.Equals("Manger", StringComparison.OrdinalIgnoreCase) ||
                     role.Equals("Manager", StringComparison.OrdinalIgnoreCase);
        }

        #region Methods
        /// <summary>
        /// Groups the claim rows by their Date column. GroupBy keeps the groups in the order in
        /// which each date first appears in the table. A null Date makes Field&lt;DateTime&gt;
        /// throw, and that lands in the catch as the generic toast. Each group carries its own
        /// DataTable copy, so the inner repeater binds to plain rows.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                // These filters are the same query values that Page_Load shows, so the grid and
                // the labels describe the same claim.
                string empid = Request.QueryString["EmployeeID"];
                string UserName = Request.QueryString["UserName"];
                string status = Request.QueryString["Status"];
                string dateRange = Request.QueryString["DateRange"];
                string Currency = Request.QueryString["Currency"];
                // Fetch data from database
                DataTable dt = _ExpenseClaimClass.GetExpenseClaimDetailsByFilters(empid, status, dateRange, Currency);
                // The mail address is taken from the first row only. An empty result leaves
                // hfEmailID unchanged.
                if (dt.Rows.Count > 0)
                    hfEmailID.Value = dt.Rows[0]["Email_id"].ToString();
                // Group by date and sum expense amounts
                var groupedData = dt.AsEnumerable()
                .GroupBy(row => row.Field<DateTime>("Date"))
                .Select(g => new
                {
                    Date = g.Key,
                    TotalExpenseAmount = g.Sum(row =>
                    {
                        // A DBNull amount becomes an empty string and, like any text that does not
                        // parse, counts as zero. Parsing follows the current culture. For example,
                        // "12.50", "" and "7" sum to 19.50.
                        var val = row["TotalExpenseAmount"]?.ToString();
                        decimal d;
                        return decimal.TryParse(val, out d) ? d : 0m;
                    }),
                    Details = g.CopyToDataTable()
                })
                .ToList();

                // Bind to Repeater
                rptTasks.DataSource = groupedData;
                // Binding raises rptTasks_ItemDataBound once for each day group.
                rptTasks.DataBind();

                // The loader is hidden only on success. On failure the error toast appears
                // instead.
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                // The exception is logged, and the user sees only a fixed message with no details.
                _ErrorLog.InsertErrorlog(ex);
                var errorMessageToast = "Something went wrong. Please try again later.";
                string script = "toastr.error('" + errorMessageToast + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Header and footer items carry no DataItem, so only data rows are handled. dynamic is
        /// needed because the items are the anonymous objects built in BindRepeater. The names
        /// Details, Date and TotalExpenseAmount must match that projection.
        /// </summary>
        protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Repeater innerRepeater = (Repeater)e.Item.FindControl("rptDetails");
                dynamic data = e.Item.DataItem;
                DataTable dt = data.Details;
                innerRepeater.DataSource = dt;
                innerRepeater.DataBind();
                // Bind header
                Literal lblDate = (Literal)e.Item.FindControl("lblDateHeader");
                lblDate.Text = FormatDate(data.Date);

                Literal lblTotalHours = (Literal)e.Item.FindControl("lblTotalHours");
                // Uses the default decimal formatting of the current culture with no currency
                // symbol. Decimal keeps its scale, so 12.50 plus 7 shows as "Total: 19.50".
                lblTotalHours.Text = $"Total: {data.TotalExpenseAmount}";
            }
        }

        protected void btnApproveTimesheet_Click(object sender, EventArgs e)
        {
            try
            {
                string EmployeeID = Request.QueryString["EmployeeID"];
                string emailID = Request.QueryString["UserEmail"];
                string DateRange = Request.QueryString["DateRange"];
                // The approver id comes from the session user, and Page_Load has already
                // redirected when there is none.
                UpdateTimeSheetStatus(EmployeeID, DateRange, "Approved", "", ElreDor.Classes.SessionState._User?.UserId);
                SendMail _SendMail = new SendMail();
                // The mail goes to the UserEmail query value, not to hfEmailID. It is sent after
                // UpdateTimeSheetStatus returns, whatever that reported. If UserName is missing,
                // ToString throws and the catch shows an error even though the status change has
                // already been saved.
                _SendMail.ExpenseApprovedMail(Request.QueryString["UserName"].ToString(), "", DateRange, "Expense claim approved", emailID, Server.MapPath("~/Template/"), "Expense claim");

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                var errorMessageToast = "Something went wrong. Please try again later.";
                string script = "toastr.error('" + errorMessageToast + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// The server-side reject work runs in btnHiddenPostback_Click.
        /// </summary>
        protected void btnRejectTimesheet_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Export pipeline: selected ids, date range, employee, status, database rows, optional
        /// filter, sanitizing, then the workbook bytes go to the response as an attachment.
        /// </summary>
        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            try
            {
                // The ids are read first. An empty list means every row in the range is exported.
                var selectedExpenseIds = GetSelectedExpenseIds();
                DateTime startDate;
                DateTime endDate;
                // A range that does not parse stops the export before any database call.
                if (!TryGetDateRangeFromQuery(out startDate, out endDate))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "exportInvalidRange", "toastr.error('Invalid date range.');", true);
                    return;
                }

                string empId = Request.QueryString["EmployeeID"];
                if (string.IsNullOrWhiteSpace(empId))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "exportNoUser", "toastr.error('Employee ID is missing.');", true);
                    return;
                }

                // "Completed" is sent as "Approved", and a blank status is sent as null.
                string status = NormalizeStatusForExport(Request.QueryString["Status"]);

                var dt = _ExpenseClaimClass.ExportUserExpenseDetailsWithFiles(startDate, endDate, empId, status);
                // The filter applies only when something is selected. A selection that matches no
                // row gives an empty clone, and that reaches the no-data toast below.
                if (selectedExpenseIds.Count > 0)
                    dt = FilterByExpenseIds(dt, selectedExpenseIds);
                // The null check also works after filtering, because FilterByExpenseIds passes a
                // null table through.
                if (dt == null || dt.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "exportNoData", "toastr.error('No data available to export.');", true);
                    return;
                }

                // Sanitize to avoid Excel corruption from invalid XML chars
                SanitizeDataTableForExcel(dt);

                // Sanitizing has to happen before this call, because the workbook is XML and stray
                // control characters would make the file unreadable.
                var fileBytes = BuildExpenseExcel(dt);
                var fileName = $"ExpenseDetails_{startDate:yyyyMMdd}_{endDate:yyyyMMdd}.xlsx";

                // Clearing the headers and content drops any page output already buffered, so the
                // file bytes are the whole body. No-cache and no-store keep the download out of
                // caches.
                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.BufferOutput = true;
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.Cache.SetNoStore();
                Response.BinaryWrite(fileBytes);
                Response.Flush();
                // Response.End aborts the thread. The ThreadAbortException catch below swallows
                // that, so it is not logged as an error.
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Normal after Response.End
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // JavaScriptStringEncode escapes quotes and backslashes in the exception message,
                // so the text can sit inside the single-quoted toastr call.
                var msg = System.Web.HttpUtility.JavaScriptStringEncode("Something went wrong. Please try again. - " + ex.Message);
                ScriptManager.RegisterStartupScript(this, GetType(), "exportErr", $"toastr.error('{msg}');", true);
            }
        }

        /// <summary>
        /// Same pipeline as the Excel export. The result is a zip that holds the workbook, the
        /// merged receipt PDF and the raw uploaded files.
        /// </summary>
        protected void btnExportZip_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedExpenseIds = GetSelectedExpenseIds();
                DateTime startDate;
                DateTime endDate;
                if (!TryGetDateRangeFromQuery(out startDate, out endDate))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "zipInvalidRange", "toastr.error('Invalid date range.');", true);
                    return;
                }

                string empId = Request.QueryString["EmployeeID"];
                if (string.IsNullOrWhiteSpace(empId))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "zipNoUser", "toastr.error('Employee ID is missing.');", true);
                    return;
                }

                string status = NormalizeStatusForExport(Request.QueryString["Status"]);

                var dt = _ExpenseClaimClass.ExportUserExpenseDetailsWithFiles(startDate, endDate, empId, status);
                if (selectedExpenseIds.Count > 0)
                    dt = FilterByExpenseIds(dt, selectedExpenseIds);
                if (dt == null || dt.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "zipNoData", "toastr.error('No data available to export.');", true);
                    return;
                }

                // Sanitize to avoid Excel corruption from invalid XML chars
                SanitizeDataTableForExcel(dt);

                var excelBytes = BuildExpenseExcel(dt);
                // The zip is built from the same sanitized table, so the ExpenseFiles names have
                // already had their invalid XML characters removed.
                var zipBytes = BuildExpenseZip(dt, excelBytes, startDate, endDate);
                
                // M.d.yyyy uses dots and no leading zeros, so no slash can reach the download
                // name.
                string period = string.Format("{0:M.d.yyyy} to {1:M.d.yyyy}", startDate, endDate);
                string fileName = period + ".zip";

                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.BufferOutput = true;
                Response.ContentType = "application/zip";
                Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.Cache.SetNoStore();
                Response.BinaryWrite(zipBytes);
                Response.Flush();
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                var msg = HttpUtility.JavaScriptStringEncode("Something went wrong. Please try again. - " + ex.Message);
                ScriptManager.RegisterStartupScript(this, GetType(), "zipErr", $"toastr.error('{msg}');", true);
            }
        }

        /// <summary>
        /// Same pipeline, but with no sanitizing and no workbook. Only the PDF receipts are stamped
        /// and merged into one document.
        /// </summary>
        protected void btnExportPdf_Click(object sender, EventArgs e)
        {
            try
            {
                var selectedExpenseIds = GetSelectedExpenseIds();
                DateTime startDate;
                DateTime endDate;
                if (!TryGetDateRangeFromQuery(out startDate, out endDate))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "pdfInvalidRange", "toastr.error('Invalid date range.');", true);
                    return;
                }

                string empId = Request.QueryString["EmployeeID"];
                if (string.IsNullOrWhiteSpace(empId))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "pdfNoUser", "toastr.error('Employee ID is missing.');", true);
                    return;
                }

                string status = NormalizeStatusForExport(Request.QueryString["Status"]);

                var dt = _ExpenseClaimClass.ExportUserExpenseDetailsWithFiles(startDate, endDate, empId, status);
                if (selectedExpenseIds.Count > 0)
                    dt = FilterByExpenseIds(dt, selectedExpenseIds);
                if (dt == null || dt.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "pdfNoData", "toastr.error('No data available to export.');", true);
                    return;
                }

                // The user name comes from the first row only. It is cleaned for use as a file
                // name and falls back to "User" when nothing is left.
                var userName = dt.Rows[0]["user_name"]?.ToString();
                var safeUserName = SanitizeFileName(userName);
                if (string.IsNullOrWhiteSpace(safeUserName))
                    safeUserName = "User";

                var expenseBasePath = Server.MapPath("~/Expense Upload Files/");
                var fileList = BuildExpenseFileList(dt);
                // The index walks the whole upload folder, subfolders included, on every export.
                var fileIndex = BuildFileIndex(expenseBasePath);

                var mergedPdfBytes = BuildMergedPdf(fileList, expenseBasePath, fileIndex, safeUserName, startDate, endDate, out List<string> notes);
                // An empty array means no readable PDF made it into the merge.
                if (mergedPdfBytes == null || mergedPdfBytes.Length == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "pdfNoFiles", "toastr.error('No receipt files were found to merge.');", true);
                    return;
                }

                string period = string.Format("{0:M.d.yyyy} to {1:M.d.yyyy}", startDate, endDate);
                string fileName = $"{safeUserName} {period}.pdf";

                Response.Clear();
                Response.ClearContent();
                Response.ClearHeaders();
                Response.BufferOutput = true;
                Response.ContentType = "application/pdf";
                Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.Cache.SetNoStore();
                Response.BinaryWrite(mergedPdfBytes);
                Response.Flush();
                Response.End();
            }
            catch (System.Threading.ThreadAbortException)
            {
                // normal
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                var msg = HttpUtility.JavaScriptStringEncode("Something went wrong. Please try again. - " + ex.Message);
                ScriptManager.RegisterStartupScript(this, GetType(), "pdfErr", $"toastr.error('{msg}');", true);
            }
        }


        /// <summary>
        /// When the update succeeds, a success toast is queued along with a redirect to the expense
        /// list one second later. A false result gives an error toast. RegisterStartupScript emits
        /// only one script per type and key, so a later "showErrorMessage" in the same request is
        /// dropped.
        /// </summary>
        public void UpdateTimeSheetStatus(string employeeID, string dateRange, string status, string RejectionReason = "", long? approverId = null)
        {
            bool success = _ExpenseClaimClass.UpdateExpenseClaimStatus(employeeID, dateRange, status, RejectionReason, approverId);
            if (success)
            {
                string script = $@"
                  toastr.success('Expense status updated successfully.');
                  setTimeout(function() {{
                      window.location.href = '/Timesheet/ExpenseDetails.aspx';
                  }}, 1000);";
                ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);

            }
            else
            {
                var errorMessageToast = "No records were updated.";
                string script = "toastr.error('" + errorMessageToast + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        #endregion

        /// <summary>
        /// Server side of the reject flow. The reason is read from the Reasonreject hidden field,
        /// and the claim is saved as "In Progress" before the not-approved mail is sent.
        /// </summary>
        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            try
            {
                string EmployeeID = Request.QueryString["EmployeeID"];
                string DateRange = Request.QueryString["DateRange"];
                string emailID = Request.QueryString["UserEmail"];
                var Reson = Reasonreject.Value;
                // Uses the same status that Page_Load treats as already decided, so after this the
                // buttons are hidden.
                UpdateTimeSheetStatus(EmployeeID, DateRange, "In Progress", Reson, ElreDor.Classes.SessionState._User?.UserId);
                SendMail _SendMail = new SendMail();
                _SendMail.ExpenseNotApprovedMail(Request.QueryString["UserName"].ToString(), "", DateRange, Reson, "Expense claim not approved", emailID, Server.MapPath("~/Template/"),"Expense claim");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                var errorMessageToast = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessageToast + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Exact, case-sensitive match. A null status throws on ToString, while DBNull turns into
        /// an empty string and returns no icon. The colours follow the same mapping as
        /// SetStatusLabel.
        /// </summary>
        public string GetStatusIcon(object status)
        {
            if (status.ToString() == "Pending")
            {
                return "<i class='fa fa-check-circle-o text-warning' style='font-size: 20px;'></i>";
            }
            else if (status.ToString() == "Approved")
            {
                return "<i class='fa fa-check-circle-o text-success' style='font-size: 20px;'></i>";
            }
            else if (status.ToString() == "In Progress")
            {
                return "<i class='fa fa-check-circle-o text-info' style='font-size: 20px;'></i>";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Null and DBNull show "N/A". Anything else goes through Convert.ToDateTime, which parses
        /// strings in the current culture. Day and month names also follow the current culture.
        /// </summary>
        public string FormatDate(object date)
        {
            if (date == null || date == DBNull.Value)
                return "N/A";

            return Convert.ToDateTime(date).ToString("ddd, MMM dd"); // e.g. Sun, Mar 30
        }


        /// <summary>
        /// Splits a comma list, trims each name and drops blanks. Each name is HTML-encoded both in
        /// the href and in the link text. For example, "a.pdf, ,b.png" gives two links. A value
        /// that is not a string (DBNull included), or a list of blanks only, gives "No files".
        /// </summary>
        protected string GetFileLink(object fileValue)
        {
            string basePath = "/Expense Upload Files/";

            if (fileValue is string fileList)
            {
                var links = fileList.Split(',')
                    .Select(fileName => fileName.Trim())
                    .Where(fileName => !string.IsNullOrWhiteSpace(fileName))
                    .Select(fileName => $"<a href='{HttpUtility.HtmlEncode(basePath + fileName)}' target='_blank' class='Link-success d-block'>{HttpUtility.HtmlEncode(fileName)}</a>");

                string result = string.Join(" ", links);
                return !string.IsNullOrEmpty(result) ? result : "No files";
            }

            return "No files";
        }
        /// <summary>
        /// Case-sensitive match. Any other value, including null, gets the default badge.
        /// </summary>
        private void SetStatusLabel(Label lbl, string status)
        {
            lbl.Text = HttpUtility.HtmlEncode(status);

            switch (status)
            {
                case "Pending":
                    lbl.CssClass = "status stat-warning";
                    break;
                case "Approved":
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

        /// <summary>
        /// Writes the table to one sheet, with the column names in row 1 and the data below.
        /// </summary>
        private static byte[] BuildExpenseExcel(DataTable dt)
        {
            // EPPlus requires a license context to be set
            ExcelPackage.LicenseContext = LicenseContext.Commercial;

            using (var package = new ExcelPackage())
            {
                var ws = package.Workbook.Worksheets.Add("Expense Details");
                ws.Cells["A1"].LoadFromDataTable(dt, true);

                // Optional formatting
                if (ws.Dimension != null)
                {
                    ws.Cells[ws.Dimension.Address].AutoFitColumns();
                    using (var hdr = ws.Cells[1, 1, 1, dt.Columns.Count])
                    {
                        hdr.Style.Font.Bold = true;
                        hdr.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                        hdr.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
                    }
                }

                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Archive layout: the workbook and the merged PDF at the root, then a folder named after
        /// the user holding each raw file found, plus MergeNotes.txt and MissingFiles.txt when
        /// either has content.
        /// </summary>
        private byte[] BuildExpenseZip(DataTable dt, byte[] excelBytes, DateTime startDate, DateTime endDate)
        {
            string expenseBasePath = Server.MapPath("~/Expense Upload Files/");
            string safeUserName = SanitizeFileName(dt.Rows[0]["user_name"]?.ToString());
            if (string.IsNullOrWhiteSpace(safeUserName))
                safeUserName = "User";

            var fileList = BuildExpenseFileList(dt);
            var fileIndex = BuildFileIndex(expenseBasePath);
            // The HashSet drops names that differ only by case. Its enumeration order is not
            // guaranteed, so the order of the raw files need not follow the row order.
            var expenseFileNames = GetExpenseFileNames(fileList);
            var missingFiles = new List<string>();
            using (var zipStream = new MemoryStream())
            {
                // leaveOpen is true so that disposing the archive writes the zip central directory
                // while the MemoryStream stays usable. ToArray has to come after this block, or
                // the zip would be incomplete.
                using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
                {
                    string excelName = $"ExpenseDetails_{startDate:yyyyMMdd}_{endDate:yyyyMMdd}.xlsx";
                    var excelEntry = archive.CreateEntry(excelName);
                    using (var excelEntryStream = excelEntry.Open())
                    {
                        excelEntryStream.Write(excelBytes, 0, excelBytes.Length);
                    }

                    // The merge notes from this call become MergeNotes.txt further down.
                    var mergedPdfBytes = BuildMergedPdf(fileList, expenseBasePath, fileIndex, safeUserName, startDate, endDate, out List<string> mergeNotes);
                    if (mergedPdfBytes != null && mergedPdfBytes.Length > 0)
                    {
                        var pdfEntryName = $"MergedAttachments_{startDate:yyyyMMdd}_{endDate:yyyyMMdd}.pdf";
                        var pdfEntry = archive.CreateEntry(pdfEntryName);
                        using (var pdfEntryStream = pdfEntry.Open())
                        {
                            pdfEntryStream.Write(mergedPdfBytes, 0, mergedPdfBytes.Length);
                        }
                    }

                    var usedEntryPaths = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                    foreach (var fileName in expenseFileNames)
                    {
                        var normalizedName = NormalizeFileName(fileName);
                        if (string.IsNullOrWhiteSpace(normalizedName))
                            continue;

                        var fullPath = ResolveFilePath(expenseBasePath, fileIndex, normalizedName);
                        // A missing file is listed in MissingFiles.txt and does not stop the zip.
                        if (!File.Exists(fullPath))
                        {
                            missingFiles.Add(normalizedName);
                            continue;
                        }

                        // Different names can clean to the same entry. For example, on Windows
                        // "a:b.pdf" and "a?b.pdf" both become "a_b.pdf", so the second one is
                        // stored as "a_b (2).pdf".
                        var safeFile = SanitizeFileName(normalizedName);
                        var entryPath = $"{safeUserName}/{safeFile}";

                        if (usedEntryPaths.TryGetValue(entryPath, out var count))
                        {
                            count++;
                            usedEntryPaths[entryPath] = count;
                            var namePart = Path.GetFileNameWithoutExtension(safeFile);
                            var extPart = Path.GetExtension(safeFile);
                            entryPath = $"{safeUserName}/{namePart} ({count}){extPart}";
                        }
                        else
                        {
                            usedEntryPaths[entryPath] = 1;
                        }

                        var entry = archive.CreateEntry(entryPath);
                        using (var entryStream = entry.Open())
                        using (var fileStream = File.OpenRead(fullPath))
                        {
                            fileStream.CopyTo(entryStream);
                        }
                    }

                    if (mergeNotes != null && mergeNotes.Count > 0)
                    {
                        var notesEntry = archive.CreateEntry($"{safeUserName}/MergeNotes.txt");
                        // Disposing the writer flushes it and closes the entry stream. That must
                        // happen before the next entry is opened.
                        using (var notesStream = new StreamWriter(notesEntry.Open()))
                        {
                            notesStream.WriteLine("PDF merge notes:");
                            foreach (var note in mergeNotes)
                                notesStream.WriteLine(note);
                        }
                    }

                    if (missingFiles.Count > 0)
                    {
                        var missingEntry = archive.CreateEntry($"{safeUserName}/MissingFiles.txt");
                        using (var missingStream = new StreamWriter(missingEntry.Open()))
                        {
                            missingStream.WriteLine("These files were referenced but not found on disk:");
                            foreach (var missing in missingFiles.Distinct(StringComparer.OrdinalIgnoreCase))
                                missingStream.WriteLine(missing);
                        }
                    }
                }

                var zipBytes = zipStream.ToArray();
                zipStream.Dispose();
                return zipBytes;
            }
        }

        /// <summary>
        /// Builds one (file name, description) pair for each name in each row's comma list, in row
        /// order, with duplicates kept. A table without an ExpenseFiles column gives an empty list.
        /// The description is read from the Description column.
        /// </summary>
        private static List<Tuple<string, string>> BuildExpenseFileList(DataTable dt)
        {
            var fileList = new List<Tuple<string, string>>();
            if (dt == null || !dt.Columns.Contains("ExpenseFiles"))
                return fileList;

            foreach (DataRow row in dt.Rows)
            {
                var fileValue = row["ExpenseFiles"]?.ToString();
                if (string.IsNullOrWhiteSpace(fileValue))
                    continue;

                var description = row["Description"]?.ToString() ?? string.Empty;
                var names = fileValue.Split(',');
                foreach (var name in names)
                {
                    var normalizedName = NormalizeFileName(name);
                    if (string.IsNullOrWhiteSpace(normalizedName))
                        continue;
                    fileList.Add(Tuple.Create(normalizedName, description));
                }
            }

            return fileList;
        }

        /// <summary>
        /// Collects the distinct file names, ignoring case. Null entries and blank names are
        /// skipped.
        /// </summary>
        private static HashSet<string> GetExpenseFileNames(List<Tuple<string, string>> fileList)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (fileList == null)
                return names;

            foreach (var entry in fileList)
            {
                var name = entry?.Item1;
                if (!string.IsNullOrWhiteSpace(name))
                    names.Add(name);
            }

            return names;
        }

        /// <summary>
        /// Works in three passes: remove duplicate names while keeping the order they first appear
        /// in, check that each file exists and opens as a PDF with at least one page, then stamp
        /// and merge the survivors. Every file that is skipped or fails adds a line to notes
        /// instead of throwing.
        /// </summary>
        private byte[] BuildMergedPdf(List<Tuple<string, string>> fileList, string basePath, Dictionary<string, string> fileIndex, string userName, DateTime startDate, DateTime endDate, out List<string> notes)
        {
            notes = new List<string>();
            if (fileList == null || fileList.Count == 0)
                return Array.Empty<byte>();

            // This header goes on every page of the merged document, for example "User 3/5/2024 to
            // 3/9/2024" style, with no leading zeros.
            var headerText = $"{userName} {startDate:M/d/yyyy} to {endDate:M/d/yyyy}";

            var uniqueFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var ordered = new List<Tuple<string, string>>();
            foreach (var entry in fileList)
            {
                if (entry == null)
                    continue;
                var fileName = entry.Item1 ?? string.Empty;
                var normalized = NormalizeFileName(fileName);
                if (string.IsNullOrWhiteSpace(normalized))
                    continue;
                // When a name repeats, the description of its first occurrence is the one used.
                if (!uniqueFiles.Add(normalized))
                    continue;
                ordered.Add(Tuple.Create(normalized, entry.Item2 ?? string.Empty));
            }

            var validFiles = new List<Tuple<string, string>>();
            foreach (var entry in ordered)
            {
                var fileName = entry.Item1;
                var description = entry.Item2;
                var filePath = ResolveFilePath(basePath, fileIndex, fileName);
                if (!File.Exists(filePath))
                {
                    notes.Add($"Missing: {fileName}");
                    continue;
                }

                var extension = Path.GetExtension(fileName);
                // The check uses the extension of the stored name, so images and other files are
                // noted as skipped and are not converted.
                if (!string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    notes.Add($"Skipped non-PDF: {fileName}");
                    continue;
                }

                try
                {
                    // Opening the file here proves it is readable. The merge pass reads it again
                    // from disk.
                    using (var reader = new PdfReader(filePath))
                    {
                        if (reader.NumberOfPages > 0)
                            validFiles.Add(Tuple.Create(fileName, description));
                        else
                            notes.Add($"Empty PDF: {fileName}");
                    }
                }
                catch (Exception ex)
                {
                    notes.Add($"Failed to read {fileName}: {ex.Message}");
                }
            }

            // Nothing valid means no document is created, and callers receive an empty array.
            if (validFiles.Count == 0)
                return Array.Empty<byte>();

            using (var outputStream = new MemoryStream())
            {
                using (var document = new iTextSharp.text.Document())
                {
                    using (var copy = new PdfCopy(document, outputStream))
                    {
                        // The document has to be opened before PdfCopy can add pages.
                        document.Open();
                        foreach (var entry in validFiles)
                        {
                            var fileName = entry.Item1;
                            var description = entry.Item2;
                            var filePath = ResolveFilePath(basePath, fileIndex, fileName);
                            try
                            {
                                using (var reader = new PdfReader(filePath))
                                {
                                    // Each file is stamped into new bytes first, and then its
                                    // pages are imported from that stamped copy, so the header
                                    // appears in the merged output.
                                    var stampedBytes = AddHeaderToPdf(reader, headerText, description, fileName);
                                    using (var stampedReader = new PdfReader(stampedBytes))
                                    {
                                        for (int pageIndex = 1; pageIndex <= stampedReader.NumberOfPages; pageIndex++)
                                        {
                                            copy.AddPage(copy.GetImportedPage(stampedReader, pageIndex));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                notes.Add($"Failed to merge {fileName}: {ex.Message}");
                            }
                        }
                        // Close writes the PDF trailer. MemoryStream.ToArray still returns the
                        // bytes even after the stream has been closed.
                        document.Close();
                        return outputStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Draws a header at the top of every page over the existing content. The label is the
        /// description, or the file name when the description is blank. With no user and period
        /// header, only the label is drawn.
        /// </summary>
        private static byte[] AddHeaderToPdf(PdfReader reader, string userPeriodHeader, string description, string fileName)
        {
            var label = string.IsNullOrWhiteSpace(description) ? fileName : description;
            var headerText = string.IsNullOrWhiteSpace(userPeriodHeader) ? string.Empty : userPeriodHeader;
            using (var ms = new MemoryStream())
            {
                using (var stamper = new PdfStamper(reader, ms))
                {
                    // The text uses the standard Helvetica font with CP1252 encoding, without
                    // embedding it.
                    var font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                    for (int page = 1; page <= reader.NumberOfPages; page++)
                    {
                        var content = stamper.GetOverContent(page);
                        var size = reader.GetPageSize(page);
                        float x = size.Left + 36f;
                        // The text starts 36 points (half an inch) in from the left edge and 24
                        // points below the top edge of each page.
                        float y = size.Top - 24f;

                        content.BeginText();
                        content.SetFontAndSize(font, 11f);
                        if (!string.IsNullOrWhiteSpace(headerText))
                        {
                            content.ShowTextAligned(PdfContentByte.ALIGN_LEFT, headerText, x, y, 0f);
                            content.SetFontAndSize(font, 10f);
                            // The label sits 12 points below the header at 10 points, one size
                            // smaller.
                            content.ShowTextAligned(PdfContentByte.ALIGN_LEFT, label, x, y - 12f, 0f);
                        }
                        else
                        {
                            content.ShowTextAligned(PdfContentByte.ALIGN_LEFT, label, x, y, 0f);
                        }
                        content.EndText();
                    }
                }
                // ToArray comes after the stamper block, because disposing the stamper is what
                // writes out the stamped document.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Replaces every character that the platform forbids in file names with '_' and trims the
        /// result. On Windows, "a/b:c.pdf" becomes "a_b_c.pdf". Null or blank input gives an empty
        /// string.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;

            var invalid = Path.GetInvalidFileNameChars();
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (invalid.Contains(chars[i]))
                    chars[i] = '_';
            }

            return new string(chars).Trim();
        }

        /// <summary>
        /// URL-decodes the value, trims spaces and surrounding quotes, and keeps only the last path
        /// segment.
        /// </summary>
        private static string NormalizeFileName(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            // Decode URL-encoded names saved in DB (e.g., %26 -> &)
            var cleaned = HttpUtility.UrlDecode(value).Trim().Trim('"');
            // Decoding has already turned '+' into spaces, so this also affects a '+' that came
            // from %2B. For example, "a%2Bb.pdf" becomes "a b.pdf".
            cleaned = cleaned.Replace("+", " ");
            // Forward slashes become backslashes so that GetFileName strips folder parts on
            // Windows. For example, "uploads/x/receipt.pdf" becomes "receipt.pdf".
            cleaned = cleaned.Replace("/", "\\");
            var name = Path.GetFileName(cleaned);
            return !string.IsNullOrWhiteSpace(name) ? name.Trim() : string.Empty;
        }

        /// <summary>
        /// Maps each bare file name (ignoring case) to its full path, covering every subfolder. A
        /// missing or blank folder gives an empty index.
        /// </summary>
        private static Dictionary<string, string> BuildFileIndex(string basePath)
        {
            var index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(basePath) || !Directory.Exists(basePath))
                return index;

            var files = Directory.GetFiles(basePath, "*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                var name = Path.GetFileName(file);
                if (string.IsNullOrWhiteSpace(name))
                    continue;
                // When the same name exists in two subfolders, the first path returned by GetFiles
                // wins.
                if (!index.ContainsKey(name))
                    index[name] = file;
            }

            return index;
        }

        /// <summary>
        /// Lookup order: the index, then the name directly under basePath, then the name with
        /// ".pdf" added for a name that has no extension. A blank name gives an empty string, which
        /// File.Exists reports as missing.
        /// </summary>
        private static string ResolveFilePath(string basePath, Dictionary<string, string> index, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return string.Empty;

            if (index != null && index.TryGetValue(fileName, out var path))
                return path;

            var direct = Path.Combine(basePath, fileName);
            if (File.Exists(direct))
                return direct;

            if (!Path.HasExtension(fileName))
            {
                var candidate = Path.Combine(basePath, fileName + ".pdf");
                if (File.Exists(candidate))
                    return candidate;
            }

            // The direct path is returned even when it does not exist, so callers' File.Exists
            // checks record the file as missing.
            return direct;
        }
        /// <summary>
        /// Both outputs stay at MinValue whenever this returns false.
        /// </summary>
        private bool TryGetDateRangeFromQuery(out DateTime startDate, out DateTime endDate)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;

            // Assuming the key is "DateRange" and it contains something like "June 07, 2025 - June 07, 2025"
            string dateRange = Request.QueryString["DateRange"];

            if (string.IsNullOrWhiteSpace(dateRange))
                return false;

            // QueryString values are already decoded once, so this second decode also turns any
            // '+' into a space.
            dateRange = System.Web.HttpUtility.UrlDecode(dateRange);

            // Splitting happens on every hyphen, and exactly two parts are needed. A date written
            // with hyphens produces more parts and fails.
            string[] parts = dateRange.Split('-');

            if (parts.Length != 2)
                return false;

            // Parsing follows the current culture. Nothing checks that the start comes before the
            // end.
            if (!DateTime.TryParse(parts[0].Trim(), out startDate))
                return false;

            if (!DateTime.TryParse(parts[1].Trim(), out endDate))
                return false;

            return true;
        }

        /// <summary>
        /// Blank input becomes null. "Completed", in any case, becomes "Approved". Any other value
        /// passes through trimmed.
        /// </summary>
        private static string NormalizeStatusForExport(string status)
        {
            if (string.IsNullOrWhiteSpace(status))
                return null;

            status = status.Trim();
            if (string.Equals(status, "Completed", StringComparison.OrdinalIgnoreCase))
                return "Approved";

            return status;
        }

        /// <summary>
        /// Parses the comma list from the hidden field, trims the entries, drops empties and
        /// removes duplicates ignoring case. For example, " 12, 7,,12 " gives "12" and "7".
        /// </summary>
        private List<string> GetSelectedExpenseIds()
        {
            var ids = new List<string>();
            var raw = hfSelectedExpenseIds?.Value ?? string.Empty;
            if (string.IsNullOrWhiteSpace(raw))
                return ids;

            foreach (var part in raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var value = part.Trim();
                if (!string.IsNullOrWhiteSpace(value))
                    ids.Add(value);
            }

            return ids.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Keeps the rows whose Id column, as a string, is in the id set. A null table, a null
        /// list, or a list with only blank ids returns the table unchanged.
        /// </summary>
        private static DataTable FilterByExpenseIds(DataTable dt, IEnumerable<string> expenseIds)
        {
            if (dt == null || expenseIds == null)
                return dt;

            var idSet = new HashSet<string>(expenseIds.Where(id => !string.IsNullOrWhiteSpace(id)), StringComparer.OrdinalIgnoreCase);
            if (idSet.Count == 0)
                return dt;

            var query = dt.AsEnumerable().Where(row =>
            {
                var value = Convert.ToString(row["Id"]);
                return idSet.Contains(value);
            });

            // CopyToDataTable throws on an empty sequence, so Clone returns the same columns with
            // no rows.
            if (!query.Any())
                return dt.Clone();

            return query.CopyToDataTable();
        }

        /// <summary>
        /// Changes string cells in place. Cells that hold other types and DBNull cells are left
        /// alone.
        /// </summary>
        private static void SanitizeDataTableForExcel(DataTable dt)
        {
            if (dt == null)
                return;

            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (row[i] == null || row[i] == DBNull.Value)
                        continue;

                    if (row[i] is string s)
                    {
                        row[i] = RemoveInvalidXmlChars(s);
                    }
                }
            }
        }

        private static string RemoveInvalidXmlChars(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // Allow only valid XML 1.0 chars
            var chars = new char[input.Length];
            int len = 0;

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];

                // Tab, line feed and carriage return are the only control characters kept.
                // Everything from U+0020 up is kept except U+FFFE and U+FFFF, so surrogate halves
                // pass through unchanged.
                if (c == '\u0009' || c == '\u000A' || c == '\u000D')
                {
                    chars[len++] = c;
                }
                else if (c >= '\u0020' && c != '\uFFFE' && c != '\uFFFF')
                {
                    chars[len++] = c;
                }
            }

            return new string(chars, 0, len);
        }
    }
}
