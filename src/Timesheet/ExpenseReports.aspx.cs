/*
 * Drives an expense report page: four multi-select list boxes and a date range are turned into an
 * ExpenseReportFilter, which ExpenseClaimClass uses to return a detail table plus chart
 * breakdowns. The detail table fills the grid, and the breakdowns are written as JSON into a
 * script block for client-side charts. The same filter feeds CSV, Excel and Word downloads of the
 * detail table. On first load the lists are bound, set to the current month and fully selected
 * before the first query. A list with every item selected, or with no items, is sent to the query
 * as an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using Newtonsoft.Json;

namespace ElreDor.Timesheet
{
    public class ExpenseReports : System.Web.UI.Page
    {
        /// <summary>
        /// Created with each page instance, so every request uses its own ExpenseClaimClass for
        /// list data, dashboard queries and list binding.
        /// </summary>
        private readonly ExpenseClaimClass _expenseClaimClass = new ExpenseClaimClass();
        private ErrorLog _ErrorLog = new ErrorLog();

        protected ListBox ddlEmployeeFilterNew;
        protected ListBox ddlClientFilter;
        protected ListBox ddlTaskFilterNew;
        protected ListBox ddlLocationFilter;
        protected TextBox txtFromDate;
        protected TextBox txtToDate;
        protected Button btnApplyFilters;
        protected Button btnResetFilters;
        protected GridView gvExpenseReport;
        protected HiddenField hfExportFormat;
        protected Button btnExportServer;
        protected Literal litChartPayload;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect with true ends the request, so nothing below runs for a missing
            // user or one without a role.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            if (!IsPostBack)
            {
                try
                {
                    // Order matters: lists must be bound before ForceDefaultFilters can select
                    // their items, dates must be set before BindDashboard reads them through
                    // BuildFilter, and the client script embeds the date text written by
                    // ApplyDefaultDates.
                    BindFilters();
                    ApplyDefaultDates();
                    ForceDefaultFilters();
                    BindDashboard();
                    RegisterInitialDefaultsScript();
                }
                catch (Exception ex)
                {
                    // Every handler uses the same script key, and ScriptManager ignores a repeated
                    // type and key within a request, so nested failures show a single toast.
                    _ErrorLog.InsertErrorlog(ex);
                    string message = "Something went wrong. Please try again.";
                    string script = "toastr.error('" + message + "');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                }
            }
        }

        protected void btnApplyFilters_Click(object sender, EventArgs e)
        {
            try
            {
                // On this postback the filter is rebuilt from the posted list values and date
                // boxes, not from any state kept from the last query.
                BindDashboard();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnResetFilters_Click(object sender, EventArgs e)
        {
            try
            {
                // Rebinding and then selecting every item makes GetPostedValues fall back to the
                // Selected flags, so each list reaches the query as an empty list.
                BindFilters();
                ApplyDefaultDates();
                ForceDefaultFilters();
                BindDashboard();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnExportServer_Click(object sender, EventArgs e)
        {
            try
            {
                // The data is queried again with the current filter, so the file matches the
                // filter as posted, not necessarily what the grid last showed.
                var data = _expenseClaimClass.GetDashboardData(BuildFilter()).DetailTable;
                // Matching ignores case and surrounding spaces; an empty or unknown format writes
                // no file and the page renders normally.
                var format = (hfExportFormat.Value ?? string.Empty).Trim().ToLowerInvariant();

                if (format == "excel")
                {
                    ExportToExcel(data);
                }
                else if (format == "csv")
                {
                    ExportToCsv(data);
                }
                else if (format == "word")
                {
                    ExportToWord(data);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        private void BindFilters()
        {
            try
            {
                // ddlClientFilter receives projects, ddlTaskFilterNew categories and
                // ddlLocationFilter currencies; BuildFilter maps each control back to the same
                // field.
                _expenseClaimClass.BindListControl(ddlEmployeeFilterNew, _expenseClaimClass.GetExpenseReportEmployees());
                _expenseClaimClass.BindListControl(ddlClientFilter, _expenseClaimClass.GetExpenseReportProjects());
                _expenseClaimClass.BindListControl(ddlTaskFilterNew, _expenseClaimClass.GetExpenseReportCategories());
                _expenseClaimClass.BindListControl(ddlLocationFilter, _expenseClaimClass.GetExpenseReportCurrencies());
                // Runs after binding, inside the same try block, so a binding failure leaves the
                // lists without picker attributes.
                ApplyPickerAttributes();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        private void ApplyPickerAttributes()
        {
            ConfigurePicker(ddlEmployeeFilterNew, "Search employees", "All employees");
            ConfigurePicker(ddlClientFilter, "Search projects", "All projects");
            ConfigurePicker(ddlTaskFilterNew, "Search categories", "All categories");
            ConfigurePicker(ddlLocationFilter, "Search currency", "All currency");
        }

        /// <summary>
        /// Sets data- attributes read by the client-side picker script: search box, its
        /// placeholder, select-all actions, the selected-text format and the label shown when
        /// nothing is chosen.
        /// </summary>
        private static void ConfigurePicker(ListControl control, string placeholder, string noneSelectedText)
        {
            if (control == null) return;
            control.Attributes["data-live-search"] = "true";
            control.Attributes["data-live-search-placeholder"] = placeholder;
            control.Attributes["data-actions-box"] = "true";
            control.Attributes["data-selected-text-format"] = "count > 2";
            control.Attributes["data-none-selected-text"] = noneSelectedText;
        }

        private void ApplyDefaultDates()
        {
            DateTime today = DateTime.Today;
            DateTime fromDate = new DateTime(today.Year, today.Month, 1);
            // Day 1 plus one month minus one day is the month's last day, so a 30-day month yields
            // days 1 to 30 and February yields 28 or 29, with no lookup table.
            DateTime toDate = fromDate.AddMonths(1).AddDays(-1);
            // yyyy-MM-dd is the text the client script writes back and that ParseNullableDate
            // reads.
            txtFromDate.Text = fromDate.ToString("yyyy-MM-dd");
            txtToDate.Text = toDate.ToString("yyyy-MM-dd");
        }

        private void ForceDefaultFilters()
        {
            // Selecting everything makes BuildFilter send empty lists, since it treats a full
            // selection as no selection.
            SelectAllItems(ddlEmployeeFilterNew);
            SelectAllItems(ddlClientFilter);
            SelectAllItems(ddlTaskFilterNew);
            SelectAllItems(ddlLocationFilter);
        }

        private static void SelectAllItems(ListControl control)
        {
            if (control == null) return;
            foreach (ListItem item in control.Items)
            {
                item.Selected = true;
            }
        }

        private void BindDashboard()
        {
            try
            {
                var filter = BuildFilter();
                var dashboard = _expenseClaimClass.GetDashboardData(filter);

                // The grid shows the same DetailTable that the export handler writes.
                gvExpenseReport.DataSource = dashboard.DetailTable;
                gvExpenseReport.DataBind();

                litChartPayload.Text = "<script>window.expenseReportCharts = " +
                    JsonConvert.SerializeObject(new
                    {
                        dashboard.StatusBreakdown,
                        dashboard.ProjectBreakdown,
                        dashboard.CurrencyBreakdown,
                        dashboard.DailyTrend
                    }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }) + ";</script>";
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        private ExpenseReportFilter BuildFilter()
        {
            // Employee values are parsed as integers, the rest kept as strings; a blank or
            // unparsable date becomes null.
            return new ExpenseReportFilter
            {
                EmployeeIds = GetSelectedIntValues(ddlEmployeeFilterNew),
                Projects = GetSelectedValues(ddlClientFilter),
                Categories = GetSelectedValues(ddlTaskFilterNew),
                Currencies = GetSelectedValues(ddlLocationFilter),
                FromDate = ParseNullableDate(txtFromDate.Text),
                ToDate = ParseNullableDate(txtToDate.Text)
            };
        }

        private void ExportToCsv(DataTable data)
        {
            // Clearing the buffered response drops the page markup, and Response.End stops the
            // page so no HTML follows the file.
            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=ExpenseReport.csv");
            Response.ContentType = "text/csv";

            using (StringWriter sw = new StringWriter())
            {
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    // Header cells are escaped the same way as data cells, so a column name with a
                    // comma stays one field.
                    sw.Write(EscapeCsvValue(data.Columns[i].ColumnName));
                    if (i < data.Columns.Count - 1) sw.Write(",");
                }

                sw.WriteLine();

                foreach (DataRow row in data.Rows)
                {
                    for (int i = 0; i < data.Columns.Count; i++)
                    {
                        // A DBNull cell gives an empty string, and other values use their
                        // culture-dependent ToString.
                        sw.Write(EscapeCsvValue(row[i]?.ToString()));
                        if (i < data.Columns.Count - 1) sw.Write(",");
                    }

                    sw.WriteLine();
                }

                Response.Write(sw.ToString());
                Response.Flush();
                Response.End();
            }
        }

        private void ExportToExcel(DataTable data)
        {
            // EPPlus requires a license context before a package is created; it is set on every
            // export.
            OfficeOpenXml.ExcelPackage.LicenseContext = OfficeOpenXml.LicenseContext.Commercial;

            using (OfficeOpenXml.ExcelPackage package = new OfficeOpenXml.ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Expense Report");
                // true writes the column names into row 1, so data begins on row 2, which
                // FormatDateColumn relies on.
                sheet.Cells["A1"].LoadFromDataTable(data, true);
                FormatDateColumn(sheet, data, "ExpenseDate");
                sheet.Cells[sheet.Dimension.Address].AutoFitColumns();

                Response.Clear();
                Response.Buffer = true;
                Response.AddHeader("content-disposition", "attachment;filename=ExpenseReport.xlsx");
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.BinaryWrite(package.GetAsByteArray());
                Response.Flush();
                Response.End();
            }
        }

        private static void FormatDateColumn(OfficeOpenXml.ExcelWorksheet sheet, DataTable data, string columnName)
        {
            if (sheet == null || data == null || string.IsNullOrWhiteSpace(columnName))
            {
                return;
            }

            // DataTable columns are zero-based and worksheet columns one-based: ExpenseDate at
            // index 2 becomes column 3, formatted from row 2 to the last used row.
            int columnIndex = data.Columns.IndexOf(columnName);
            if (columnIndex < 0)
            {
                return;
            }

            int excelColumn = columnIndex + 1;
            int lastRow = sheet.Dimension?.End.Row ?? 1;
            // A last row below 2 means only headers were written, so there are no date cells to
            // format.
            if (lastRow < 2)
            {
                return;
            }

            OfficeOpenXml.ExcelRange range = sheet.Cells[2, excelColumn, lastRow, excelColumn];
            range.Style.Numberformat.Format = "yyyy-mm-dd";
        }

        private void ExportToWord(DataTable data)
        {
            // The export grid is created in code, outside the page's form; rendering it relies on
            // the empty VerifyRenderingInServerForm override.
            GridView gvExport = new GridView();
            gvExport.DataSource = data;
            gvExport.DataBind();

            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=ExpenseReport.doc");
            // The body is the grid's HTML table, sent under a .doc name and Word content type.
            Response.ContentType = "application/msword";

            using (StringWriter sw = new StringWriter())
            using (HtmlTextWriter hw = new HtmlTextWriter(sw))
            {
                gvExport.RenderControl(hw);
                Response.Write(sw.ToString());
                Response.Flush();
                Response.End();
            }
        }

        /// <summary>
        /// Embedded quotes are doubled, and the value is wrapped in quotes when it holds a comma, a
        /// quote or a line break. For example, a,"b" becomes "a,""b""".
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            // A null value, in a header or a cell, becomes an empty field.
            if (value == null) return "";
            if (value.Contains("\"")) value = value.Replace("\"", "\"\"");
            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r")) value = "\"" + value + "\"";
            return value;
        }

        private void RegisterInitialDefaultsScript()
        {
            // ClientID is used because naming containers may change the rendered ids; the date
            // text is the yyyy-MM-dd output of ApplyDefaultDates, so it holds no quotes.
            string script = @"
                    (function() {
                        var employee = document.getElementById('" + ddlEmployeeFilterNew.ClientID + @"');
                        var client = document.getElementById('" + ddlClientFilter.ClientID + @"');
                        var task = document.getElementById('" + ddlTaskFilterNew.ClientID + @"');
                        var location = document.getElementById('" + ddlLocationFilter.ClientID + @"');
                        var fromDate = document.getElementById('" + txtFromDate.ClientID + @"');
                        var toDate = document.getElementById('" + txtToDate.ClientID + @"');

                        if (employee) { for (var i = 0; i < employee.options.length; i++) { employee.options[i].selected = true; } }
                        if (client) { for (var i = 0; i < client.options.length; i++) { client.options[i].selected = true; } }
                        if (task) { for (var i = 0; i < task.options.length; i++) { task.options[i].selected = true; } }
                        if (location) { for (var i = 0; i < location.options.length; i++) { location.options[i].selected = true; } }
                        if (fromDate) fromDate.value = '" + txtFromDate.Text + @"';
                        if (toDate) toDate.value = '" + txtToDate.Text + @"';
                    })();";

            // Registered only on first load; on later postbacks the controls render their own
            // posted state.
            ScriptManager.RegisterStartupScript(this, GetType(), "ExpenseReportsInitialDefaults", script, true);
        }

        private static List<int> GetSelectedIntValues(ListControl control)
        {
            IEnumerable<string> values = GetPostedValues(control);
            // A selection count at least the item count counts as everything chosen: with 5
            // employees and 5 selected the list is empty, with 3 selected those 3 are parsed. A
            // list with no items also returns empty.
            if (control != null && values.Count() >= control.Items.Count)
            {
                return new List<int>();
            }

            // Values that are not integers are skipped, not treated as errors.
            return values
                .Where(value => int.TryParse(value, out _))
                .Select(int.Parse)
                .ToList();
        }

        private static List<string> GetSelectedValues(ListControl control)
        {
            IEnumerable<string> values = GetPostedValues(control);
            if (control != null && values.Count() >= control.Items.Count)
            {
                return new List<string>();
            }

            // Blank or whitespace values are dropped; the rest pass through unchanged.
            return values
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToList();
        }

        /// <summary>
        /// On postback this reads the raw form values by UniqueID, not the items' Selected flags. A
        /// multi-select with nothing chosen posts no key at all, so that case and the first load
        /// fall back to the Selected flags, as does a list whose items are all selected (Reset).
        /// </summary>
        private static IEnumerable<string> GetPostedValues(ListControl control)
        {
            if (control == null)
            {
                return Enumerable.Empty<string>();
            }

            var page = control.Page;
            // When every item is already selected, as after Reset, the posted form is skipped and
            // the Selected flags are used.
            if (page != null && page.IsPostBack && !control.Items.Cast<ListItem>().All(item => item.Selected))
            {
                // A multi-select posts one value for each chosen option under the control's
                // UniqueID, so the array holds the whole selection.
                var values = page.Request.Form.GetValues(control.UniqueID);
                if (values != null && values.Length > 0)
                {
                    return values;
                }
            }

            // Evaluated lazily, so callers that enumerate twice, as Count() and then the filter
            // do, read the flags twice.
            return control.Items
                .Cast<ListItem>()
                .Where(item => item.Selected)
                .Select(item => item.Value);
        }

        private static DateTime? ParseNullableDate(string value)
        {
            DateTime parsed;
            // Parsing uses the current culture; empty or invalid text gives null, and .Date drops
            // any time so the range works on whole days.
            return DateTime.TryParse(value, out parsed)
                ? parsed.Date
                : (DateTime?)null;
        }

        private static string FormatDecimal(decimal value)
        {
            // "0.##" keeps at most two decimals and drops trailing zeros: 3.00 becomes "3" and
            // 12.50 becomes "12.5".
            return value.ToString("0.##");
        }

        /// <summary>
        /// The base Page version throws when a control renders outside a server form; leaving it
        /// empty lets ExportToWord render its standalone GridView.
        /// </summary>
        public override void VerifyRenderingInServerForm(Control control) { }
    }
}
