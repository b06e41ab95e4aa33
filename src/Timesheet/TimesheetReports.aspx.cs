/*
 * Drives a timesheet report page that shows summary figures, a detail grid and chart data from one
 * `GetDashboardData` call, and exports that call's detail table as Excel, CSV or Word. Requests
 * without a session user role are sent to the login page. On first load, and again on Reset, the
 * page fills the four multi-select filters, sets the date range to the current month, selects
 * every filter item and then binds the dashboard. Apply rebinds using the posted filter choices.
 * `BuildFilter` is the single place where control state becomes a `TimeSheetReportFilter`, so the
 * filters must be bound and selected before it runs. Each handler logs exceptions and shows a
 * generic toastr error.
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
using OfficeOpenXml;

namespace ElreDor.Timesheet
{
    public partial class TimesheetReports : Page
    {
        /// <summary>
        /// Shared service that supplies both the filter list contents and the dashboard data.
        /// </summary>
        private readonly TimeSheetClass _timeSheetClass = new TimeSheetClass();
        private ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            // The null check short-circuits, so `role` is read only when a session user exists.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // With `endResponse` true the redirect ends the request.
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // Defaults are applied only on the first GET; on postback the filter controls keep the
            // user's choices, and the button handlers do the binding.
            if (!IsPostBack)
            {
                try
                {
                    // Order matters: items must exist before `ForceDefaultFilters` selects them,
                    // and `BindDashboard` reads those selections and the dates through
                    // `BuildFilter`. The startup script is registered last because it copies the
                    // dates `ApplyDefaultDates` wrote.
                    BindFilters();
                    ApplyDefaultDates();
                    ForceDefaultFilters();
                    BindDashboard();
                    RegisterInitialDefaultsScript();
                }
                catch (Exception ex)
                {
                    _ErrorLog.InsertErrorlog(ex);
                    string js = "toastr.error('" + "Something went wrong. Please try again." + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", js, true);
                }
            }
        }

        protected void btnApplyFilters_Click(object sender, EventArgs e)
        {
            try
            {
                // The filter comes from the values posted for each list box, so the grid and
                // charts reflect whatever the user selected before clicking.
                BindDashboard();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string js = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", js, true);
            }
        }

        /// <summary>
        /// Runs the same sequence as first load, except that it does not register the
        /// initial-defaults startup script.
        /// </summary>
        protected void btnResetFilters_Click(object sender, EventArgs e)
        {
            try
            {
                BindFilters();
                ApplyDefaultDates();
                // After this step every item is selected, so `GetPostedValues` ignores the stale
                // form values, and each id list in the filter comes back empty.
                ForceDefaultFilters();
                BindDashboard();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string js = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", js, true);
            }
        }

        protected void btnExportServer_Click(object sender, EventArgs e)
        {
            try
            {
                // The data is fetched again with the current filter rather than taken from the
                // grid; only `DetailTable` is exported.
                var reportData = _timeSheetClass.GetDashboardData(BuildFilter()).DetailTable;
                // The format is trimmed and lowercased, so " Excel " matches. A missing or unknown
                // value exports nothing and the postback simply completes.
                var format = (hfExportFormat.Value ?? string.Empty).Trim().ToLowerInvariant();

                if (format == "excel")
                {
                    ExportToExcel(reportData);
                }
                else if (format == "csv")
                {
                    ExportToCsv(reportData);
                }
                else if (format == "word")
                {
                    ExportToWord(reportData);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string js = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", js, true);
            }
        }

        private void BindFilters()
        {
            // This method has its own try/catch, so a failed list bind is logged and `Page_Load`
            // still goes on to set the dates and bind the dashboard.
            try
            {
                _timeSheetClass.BindListControl(ddlEmployeeFilterNew, _timeSheetClass.GetTimesheetReportEmployees());
                _timeSheetClass.BindListControl(ddlClientFilter, _timeSheetClass.GetTimesheetReportClients());
                _timeSheetClass.BindListControl(ddlTaskFilterNew, _timeSheetClass.GetTimesheetReportTasks());
                _timeSheetClass.BindListControl(ddlLocationFilter, _timeSheetClass.GetTimesheetReportLocations());
                ApplyPickerAttributes();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string js = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", js, true);
            }
        }

        private void ApplyPickerAttributes()
        {
            ConfigurePicker(ddlEmployeeFilterNew, "Search employees", "All employees");
            ConfigurePicker(ddlClientFilter, "Search clients", "All clients");
            ConfigurePicker(ddlTaskFilterNew, "Search tasks", "All tasks");
            ConfigurePicker(ddlLocationFilter, "Search locations", "All locations");
        }

        /// <summary>
        /// The settings are rendered as `data-` attributes on the list box and are interpreted only
        /// by the client-side picker script.
        /// </summary>
        private static void ConfigurePicker(ListControl control, string placeholder, string noneSelectedText)
        {
            if (control == null)
            {
                return;
            }

            control.Attributes["data-live-search"] = "true";
            control.Attributes["data-live-search-placeholder"] = placeholder;
            control.Attributes["data-actions-box"] = "true";
            control.Attributes["data-selected-text-format"] = "count > 2";
            control.Attributes["data-none-selected-text"] = noneSelectedText;
        }

        /// <summary>
        /// The end of the month is the first of the next month minus one day, so a leap-year
        /// February ends on the 29th without any special case.
        /// </summary>
        private void ApplyDefaultDates()
        {
            var now = DateTime.Today;
            var currentMonthStart = new DateTime(now.Year, now.Month, 1);
            var currentMonthEnd = currentMonthStart.AddMonths(1).AddDays(-1);

            // The dates are written as yyyy-MM-dd text, which `ParseNullableDate` reads back when
            // the filter is built.
            txtFromDate.Text = currentMonthStart.ToString("yyyy-MM-dd");
            txtToDate.Text = currentMonthEnd.ToString("yyyy-MM-dd");
        }

        private void ForceDefaultFilters()
        {
            SelectAllItems(ddlEmployeeFilterNew);
            SelectAllItems(ddlClientFilter);
            SelectAllItems(ddlTaskFilterNew);
            SelectAllItems(ddlLocationFilter);
        }

        /// <summary>
        /// Selecting every item makes `GetSelectedIntValues` and `GetSelectedValues` return an
        /// empty list for this control.
        /// </summary>
        private static void SelectAllItems(ListControl control)
        {
            if (control == null)
            {
                return;
            }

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
                // A single call supplies the summary counts, the grid rows and every chart series,
                // so all of them share the same filter.
                var dashboardData = _timeSheetClass.GetDashboardData(filter);

                if (litTotalHours != null) litTotalHours.Text = FormatDecimal(dashboardData.Summary.TotalHours);
                if (litTotalEntries != null) litTotalEntries.Text = dashboardData.Summary.TotalEntries.ToString();
                if (litChargeableHours != null) litChargeableHours.Text = FormatDecimal(dashboardData.Summary.ChargeableHours);
                if (litNonChargeableHours != null) litNonChargeableHours.Text = FormatDecimal(dashboardData.Summary.NonChargeableHours);
                if (litApprovedEntries != null) litApprovedEntries.Text = dashboardData.Summary.ApprovedEntries.ToString();
                if (litPendingEntries != null) litPendingEntries.Text = dashboardData.Summary.PendingEntries.ToString();

                gvTimesheetReport.DataSource = dashboardData.DetailTable;
                gvTimesheetReport.DataBind();

                // Sets a global that the page's chart script can read. `EscapeHtml` writes
                // characters such as < and > as unicode escapes, so a string containing
                // "</script>" cannot end the script block early.
                litChartPayload.Text = "<script>window.timesheetReportCharts = " + JsonConvert.SerializeObject(new
                {
                    StatusBreakdown = dashboardData.StatusBreakdown,
                    ClientBreakdown = dashboardData.ClientBreakdown,
                    TaskBreakdown = dashboardData.TaskBreakdown,
                    DailyTrend = dashboardData.DailyTrend
                }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }) + ";</script>";
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string js = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", js, true);
            }
        }

        private TimeSheetReportFilter BuildFilter()
        {
            // Employee, client and task ids are parsed as ints and non-numeric values are dropped;
            // locations stay strings. A date that fails to parse becomes null.
            return new TimeSheetReportFilter
            {
                EmployeeIds = GetSelectedIntValues(ddlEmployeeFilterNew),
                ClientIds = GetSelectedIntValues(ddlClientFilter),
                TaskIds = GetSelectedIntValues(ddlTaskFilterNew),
                Locations = GetSelectedValues(ddlLocationFilter),
                FromDate = ParseNullableDate(txtFromDate.Text),
                ToDate = ParseNullableDate(txtToDate.Text)
            };
        }

        private void ExportToCsv(DataTable data)
        {
            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=TimesheetReport.csv");
            Response.ContentType = "text/csv";

            // The whole file is built in memory before being written to the response. Each line is
            // ended by `WriteLine`, which uses `Environment.NewLine`.
            using (var stringWriter = new StringWriter())
            {
                for (int i = 0; i < data.Columns.Count; i++)
                {
                    stringWriter.Write(EscapeCsvValue(data.Columns[i].ColumnName));
                    if (i < data.Columns.Count - 1)
                    {
                        stringWriter.Write(",");
                    }
                }

                stringWriter.WriteLine();

                foreach (DataRow row in data.Rows)
                {
                    for (int i = 0; i < data.Columns.Count; i++)
                    {
                        // A `DBNull` cell prints as an empty string; every value passes through
                        // `EscapeCsvValue`.
                        stringWriter.Write(EscapeCsvValue(row[i]?.ToString()));
                        if (i < data.Columns.Count - 1)
                        {
                            stringWriter.Write(",");
                        }
                    }

                    stringWriter.WriteLine();
                }

                Response.Write(stringWriter.ToString());
                Response.Flush();
                // Ending the response stops the page from appending its own HTML after the file
                // contents.
                Response.End();
            }
        }

        private void ExportToExcel(DataTable data)
        {
            // EPPlus requires a license context before a package is created.
            OfficeOpenXml.ExcelPackage.LicenseContext = OfficeOpenXml.LicenseContext.Commercial;

            using (var pkg = new OfficeOpenXml.ExcelPackage())
            {
                var ws = pkg.Workbook.Worksheets.Add("Timesheet Report");
                // `true` writes the column names into row 1, so data starts in row 2, which
                // `FormatDateColumn` relies on.
                ws.Cells["A1"].LoadFromDataTable(data, true);
                FormatDateColumn(ws, data, "TimeSheetDate");
                ws.Cells[ws.Dimension.Address].AutoFitColumns();

                Response.Clear();
                Response.Buffer = true;
                Response.AddHeader("content-disposition", "attachment;filename=TimesheetReport.xlsx");
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.BinaryWrite(pkg.GetAsByteArray());
                Response.Flush();
                Response.End();
            }
        }

        /// <summary>
        /// Example: if TimeSheetDate is the fourth column (index 3), it maps to Excel column 4 (D).
        /// Rows 2 through the last used row are formatted. A sheet with only the header row, or
        /// with no dimension, gets no formatting.
        /// </summary>
        private static void FormatDateColumn(ExcelWorksheet sheet, DataTable data, string columnName)
        {
            if (sheet == null || data == null || string.IsNullOrWhiteSpace(columnName))
            {
                return;
            }

            var columnIndex = data.Columns.IndexOf(columnName);
            if (columnIndex < 0)
            {
                return;
            }

            var excelColumn = columnIndex + 1; // ExcelRange columns are 1-based.
            var lastRow = sheet.Dimension?.End.Row ?? 1;
            if (lastRow < 2)
            {
                return;
            }

            var range = sheet.Cells[2, excelColumn, lastRow, excelColumn];
            range.Style.Numberformat.Format = "yyyy-mm-dd";
        }

        /// <summary>
        /// Sends a rendered HTML table under a .doc name and a Word content type, so the file is
        /// HTML that Word opens. The throwaway `GridView` generates its columns from the
        /// `DataTable`.
        /// </summary>
        private void ExportToWord(DataTable data)
        {
            var grid = new GridView();
            grid.DataSource = data;
            grid.DataBind();

            Response.Clear();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=TimesheetReport.doc");
            Response.ContentType = "application/msword";

            using (StringWriter sw = new StringWriter())
            using (HtmlTextWriter hw = new HtmlTextWriter(sw))
            {
                // Rendering a `GridView` outside a server form works only because
                // `VerifyRenderingInServerForm` is overridden below.
                grid.RenderControl(hw);
                Response.Write(sw.ToString());
                Response.Flush();
                Response.End();
            }
        }

        /// <summary>
        /// Embedded quotes are doubled. The value is wrapped in quotes only when it contains a
        /// comma, quote, CR or LF, so He said "hi", ok becomes "He said ""hi"", ok". Null becomes an
        /// empty field.
        /// </summary>
        private static string EscapeCsvValue(string value)
        {
            if (value == null)
            {
                return "";
            }

            // Quotes are doubled before the wrapping check, so any value that had a quote still
            // contains one and is always wrapped.
            if (value.Contains("\""))
            {
                value = value.Replace("\"", "\"\"");
            }

            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
            {
                value = "\"" + value + "\"";
            }

            return value;
        }

        /// <summary>
        /// Mirrors the server defaults in the browser after load by selecting every option and
        /// setting both dates on the rendered controls. It locates them by their server-computed
        /// `ClientID` values.
        /// </summary>
        private void RegisterInitialDefaultsScript()
        {
            var script = @"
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

            ScriptManager.RegisterStartupScript(this, this.GetType(), "TimesheetReportsInitialDefaults", script, true);
        }

        private static List<int> GetSelectedIntValues(ListControl control)
        {
            var values = GetPostedValues(control);
            // An all-or-more count means "everything selected" and yields an empty list. Example:
            // 2 of 5 items posted as "12" and "x" yields [12], because values that fail `TryParse`
            // are filtered out before `int.Parse` runs.
            if (control != null && values.Count() >= control.Items.Count)
            {
                return new List<int>();
            }

            return values
                .Where(value => int.TryParse(value, out _))
                .Select(int.Parse)
                .ToList();
        }

        private static List<string> GetSelectedValues(ListControl control)
        {
            var values = GetPostedValues(control);
            // Same all-selected rule as the int version. Blank or whitespace-only values are
            // dropped; others pass through unchanged.
            if (control != null && values.Count() >= control.Items.Count)
            {
                return new List<string>();
            }

            return values
                .Where(value => !string.IsNullOrWhiteSpace(value))
                .ToList();
        }

        /// <summary>
        /// On postback the raw form values for the control win over its Items' Selected flags. A
        /// list box with nothing selected posts no field, so that case falls through to the
        /// Selected flags, as does a list whose items are all selected (Reset selects them all).
        /// </summary>
        private static IEnumerable<string> GetPostedValues(ListControl control)
        {
            if (control == null)
            {
                return Enumerable.Empty<string>();
            }

            var page = control.Page;
            // On Reset every `Selected` flag has just been set while the form still carries the
            // older partial choice. This check lets the reset selection win.
            if (page != null && page.IsPostBack && !control.Items.Cast<ListItem>().All(item => item.Selected))
            {
                var posted = page.Request.Form.GetValues(control.UniqueID);
                if (posted != null && posted.Length > 0)
                {
                    return posted;
                }
            }

            return control.Items.Cast<ListItem>().Where(item => item.Selected).Select(item => item.Value);
        }

        /// <summary>
        /// Empty or unparseable text yields null. A parsed value keeps only its date part, so any
        /// time component is dropped.
        /// </summary>
        private static DateTime? ParseNullableDate(string value)
        {
            if (!DateTime.TryParse(value, out var parsed))
            {
                return null;
            }

            return parsed.Date;
        }

        private static string FormatDecimal(decimal value)
        {
            // Example: 7.50 becomes "7.5", 8 becomes "8", and 3.456 rounds to "3.46".
            return value.ToString("0.##");
        }

        /// <summary>
        /// Left empty so the `RenderControl` call in `ExportToWord` does not throw for a `GridView`
        /// rendered outside a server form.
        /// </summary>
        public override void VerifyRenderingInServerForm(Control control)
        {
        }
    }
}
