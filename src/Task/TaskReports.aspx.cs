/*
 * Builds a filterable task report dashboard with summary counts, a detail grid, chart data and an
 * Excel export. The first load fills four multi-select filters, sets the dates to the current
 * month, selects every option and binds. Apply rebinds with the posted choices, and Reset repeats
 * the first-load defaults while telling GetPostedValues to ignore the form. Export queries again
 * with the same filter. BuildFilter is the one place that turns the controls into a
 * TaskReportFilter, and a selection that covers every option is sent as an empty list. Errors are
 * logged and shown as a generic toast.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using OfficeOpenXml;
using Newtonsoft.Json;

namespace ElreDor.Task
{
    public partial class TaskReports : Page
    {
        private readonly TaskClass _taskClass = new TaskClass();
        private readonly TimeSheetClass _timeSheetClass = new TimeSheetClass();
        private ErrorLog _ErrorLog = new ErrorLog();
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role redirects to login, and endResponse true ends the
            // request here.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            if (!IsPostBack)
            {
                // The order matters. Options must exist before ForceDefaultFilters selects them,
                // the dates must be set before BindDashboard reads them through BuildFilter, and
                // the client script embeds the date text set just before it.
                try
                {
                    BindFilters();
                    ApplyDefaultDates();
                    ForceDefaultFilters();
                    BindDashboard();
                    RegisterInitialDefaultsScript();
                }
                catch (Exception ex)
                {
                    _ErrorLog.InsertErrorlog(ex);
                    string message = "Something went wrong. Please try again.";
                    string script = "toastr.error('" + message + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                }
            }
        }

        protected void btnApplyFilters_Click(object sender, EventArgs e)
        {
            try
            {
                BindDashboard();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnResetFilters_Click(object sender, EventArgs e)
        {
            try
            {
                BindFilters();
                ApplyDefaultDates();
                ForceDefaultFilters();
                if (Context != null)
                {
                    // Makes GetPostedValues use the server-side selection set by
                    // ForceDefaultFilters instead of the choices the browser just posted, which
                    // would otherwise win on this postback.
                    Context.Items["IgnorePostedValues"] = true;
                }
                BindDashboard();
                if (Context != null)
                {
                    // BindDashboard catches its own exceptions, so the flag is cleared again once
                    // it returns.
                    Context.Items["IgnorePostedValues"] = false;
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

        protected void btnExportServer_Click(object sender, EventArgs e)
        {
            try
            {
                // Uses the same BuildFilter as the dashboard, so the export holds the detail rows
                // for the filters posted with the click.
                var dashboard = _taskClass.GetDashboardData(BuildFilter());
                var table = dashboard.DetailTable;
                // The format is trimmed and lower-cased, so " Excel " matches. Any other value,
                // including an empty one, ends the click without output.
                var format = (hfExportFormat.Value ?? string.Empty).Trim().ToLowerInvariant();

                if (format == "excel")
                {
                    ExportToExcel(table);
                    return;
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

        private void BindFilters()
        {
            try
            {
                // Each source must return a DataTable with Text and Value columns. The category
                // list comes from the timesheet class rather than the task class.
                BindListControl(ddlAssigneeFilter, _taskClass.GetTaskReportAssignees());
                BindListControl(ddlClientFilter, _taskClass.GetTaskReportClients());
                BindListControl(ddlCategoryFilter, _timeSheetClass.GetTimesheetReportTasks());
                BindListControl(ddlStatusFilter, _taskClass.GetTaskReportInternalStatuses());
                // Runs after binding and sets data- attributes that a client-side picker script
                // reads for search, select-all actions and the caption shown when nothing is
                // selected.
                ApplyPickerAttributes();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        private static void BindListControl(ListControl control, DataTable data)
        {
            if (control == null)
            {
                return;
            }

            // Clearing first drops the earlier items and their selection, so Reset rebuilds each
            // list from scratch.
            control.Items.Clear();
            control.DataSource = data;
            control.DataTextField = "Text";
            control.DataValueField = "Value";
            control.DataBind();
        }

        private void ApplyPickerAttributes()
        {
            ConfigurePicker(ddlAssigneeFilter, "Search assignees", "All assignees");
            ConfigurePicker(ddlClientFilter, "Search clients", "All clients");
            ConfigurePicker(ddlCategoryFilter, "Search categories", "All categories");
            ConfigurePicker(ddlStatusFilter, "Search statuses", "All statuses");
        }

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

        private void ApplyDefaultDates()
        {
            // Default both dates to current month.
            DateTime today = DateTime.Today;
            // For any day in a 30-day month, monthStart is the 1st, and AddMonths(1) followed by
            // AddDays(-1) gives the 30th. In February of a leap year the same steps give the 29th,
            // so the month length never has to be looked up.
            DateTime monthStart = new DateTime(today.Year, today.Month, 1);
            DateTime monthEnd = monthStart.AddMonths(1).AddDays(-1);
            // The yyyy-MM-dd text is what ParseNullableDate reads back and what
            // RegisterInitialDefaultsScript writes into the inputs.
            txtFromDate.Text = monthStart.ToString("yyyy-MM-dd");
            txtToDate.Text = monthEnd.ToString("yyyy-MM-dd");
        }

        private static void SelectAllItems(ListControl control)
        {
            if (control == null)
            {
                return;
            }

            // Marks every option selected. GetSelectedIntValues and GetSelectedValues later read
            // this as no restriction and send an empty list.
            foreach (ListItem item in control.Items)
            {
                item.Selected = true;
            }
        }

        private void ForceDefaultFilters()
        {
            SelectAllItems(ddlAssigneeFilter);
            SelectAllItems(ddlClientFilter);
            SelectAllItems(ddlCategoryFilter);
            SelectAllItems(ddlStatusFilter);
        }

        private void BindDashboard()
        {
            try
            {
                TaskReportFilter filter = BuildFilter();

                TaskDashboardData dashboard = _taskClass.GetDashboardData(filter);

                // Each literal is null-checked, so one that is absent from the markup is skipped
                // and the rest still bind.
                if (litTotalTasks != null)
                {
                    litTotalTasks.Text = dashboard.Summary.TotalTasks.ToString();
                }
                if (litOverdue != null)
                {
                    litOverdue.Text = dashboard.Summary.Overdue.ToString();
                }
                if (litDue7 != null)
                {
                    litDue7.Text = dashboard.Summary.DueIn7Days.ToString();
                }
                if (litDue30 != null)
                {
                    litDue30.Text = dashboard.Summary.DueIn30Days.ToString();
                }
                if (litLater != null)
                {
                    litLater.Text = dashboard.Summary.Later.ToString();
                }
                if (litInProgress != null)
                {
                    litInProgress.Text = dashboard.Summary.InProgress.ToString();
                }

                gvTaskReport.DataSource = dashboard.DetailTable;
                gvTaskReport.DataBind();
                // HeaderRow is null when the grid renders no header, for example when it has no
                // rows. Otherwise the header is emitted inside a thead section with accessible
                // header cells.
                if (gvTaskReport.HeaderRow != null)
                {
                    gvTaskReport.UseAccessibleHeader = true;
                    gvTaskReport.HeaderRow.TableSection = TableRowSection.TableHeader;
                }

                // Writes the chart data as a global object, with BucketCounts in the order
                // overdue, 7 days, 30 days, later. EscapeHtml writes characters such as < and > in
                // names as escapes, so they cannot close the script element early.
                litChartPayload.Text = "<script>window.taskReportCharts = " + JsonConvert.SerializeObject(new
                {
                    BucketCounts = new[]
                    {
                        dashboard.Summary.Overdue,
                        dashboard.Summary.DueIn7Days,
                        dashboard.Summary.DueIn30Days,
                        dashboard.Summary.Later
                    },
                    TopClientsOverdue = dashboard.TopClientsOverdue,
                    TopClientsOnTime = dashboard.TopClientsOnTime,
                    WorkloadByAssignee = dashboard.WorkloadByAssignee
                }, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }) + ";</script>";
                // setTimeout 0 runs the renderer after the current scripts finish, and only when
                // both the renderer and the data exist. The fixed key allows one registration per
                // request.
                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "TaskReportsReRenderCharts",
                    "setTimeout(function(){ if(window.__renderTaskCharts && window.taskReportCharts){ window.__renderTaskCharts(window.taskReportCharts); } }, 0);",
                    true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        private TaskReportFilter BuildFilter()
        {
            // The comparison ignores case, so admin and ADMIN both count. A missing user gives a
            // null role and false.
            bool isAdmin = string.Equals(SessionState._User?.role, "Admin", StringComparison.OrdinalIgnoreCase);
            // UserId falls back to 0 when there is no session user, and dates that cannot be
            // parsed become null.
            return new TaskReportFilter
            {
                AssigneeIds = GetSelectedIntValues(ddlAssigneeFilter),
                ClientIds = GetSelectedIntValues(ddlClientFilter),
                TaskIds = GetSelectedIntValues(ddlCategoryFilter),
                Statuses = GetSelectedValues(ddlStatusFilter),
                FromDate = ParseNullableDate(txtFromDate.Text),
                ToDate = ParseNullableDate(txtToDate.Text),
                UserId = SessionState._User != null ? SessionState._User.UserId : 0,
                IsAdmin = isAdmin
            };
        }

        private void ExportToExcel(DataTable table)
        {
            // A null table ends the export with nothing written, so the page renders normally.
            if (table == null)
            {
                return;
            }

            // EPPlus needs a license context set before an ExcelPackage is created.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            using (var package = new ExcelPackage())
            {
                var ws = package.Workbook.Worksheets.Add("Task Report");
                // true writes the column names as the first row, so the data starts at row 2 and
                // Dimension covers the header even when the table has no rows.
                ws.Cells["A1"].LoadFromDataTable(table, true);
                ws.Cells[ws.Dimension.Address].AutoFitColumns();

                // The file name carries the local time to the second.
                string fileName = "Task_Report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";
                byte[] content = package.GetAsByteArray();
                // Clear drops the buffered page output so that only the workbook bytes are sent,
                // and End stops the page from rendering HTML after them.
                Response.Clear();
                Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                Response.AddHeader("content-disposition", "attachment; filename=" + fileName);
                Response.BinaryWrite(content);
                Response.Flush();
                Response.End();
            }
        }

        private void RegisterInitialDefaultsScript()
        {
            // After load, this script selects every option again and re-enters the default dates
            // in the browser, matching the server defaults. ClientID is used because the rendered
            // ids differ from the server ids. The date text is the quote-free yyyy-MM-dd value
            // from ApplyDefaultDates.
            string script = @"
                        (function() {
                            var a = document.getElementById('" + ddlAssigneeFilter.ClientID + @"');
                            var c = document.getElementById('" + ddlClientFilter.ClientID + @"');
                            var cat = document.getElementById('" + ddlCategoryFilter.ClientID + @"');
                            var s = document.getElementById('" + ddlStatusFilter.ClientID + @"');
                            var fromDate = document.getElementById('" + txtFromDate.ClientID + @"');
                            var toDate = document.getElementById('" + txtToDate.ClientID + @"');
                            if (a) { for (var i = 0; i < a.options.length; i++) { a.options[i].selected = true; } }
                            if (c) { for (var i = 0; i < c.options.length; i++) { c.options[i].selected = true; } }
                            if (cat) { for (var i = 0; i < cat.options.length; i++) { cat.options[i].selected = true; } }
                            if (s) { for (var i = 0; i < s.options.length; i++) { s.options[i].selected = true; } }
                            if (fromDate) fromDate.value = '" + txtFromDate.Text + @"';
                            if (toDate) toDate.value = '" + txtToDate.Text + @"';
                        })();";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "TaskReportsInitialDefaults", script, true);
        }

        private static List<int> GetSelectedIntValues(ListControl control)
        {
            // Example with 5 options: 5 posted values return an empty list, meaning every option,
            // while posted 3 and 9 return [3, 9]. Non-numeric values are dropped. No options and
            // nothing posted also gives 0 >= 0 and an empty list. A null control yields no raw
            // values and an empty list.
            var rawSelectedValues = GetPostedValues(control).ToList();
            if (control != null && rawSelectedValues.Count >= control.Items.Count)
            {
                return new List<int>();
            }

            return rawSelectedValues
                .Where(value => int.TryParse(value, out _))
                .Select(int.Parse)
                .ToList();
        }

        private static List<string> GetSelectedValues(ListControl control)
        {
            // Follows the same all-selected rule as GetSelectedIntValues, but the values stay
            // strings and blank ones are removed.
            var rawSelectedValues = GetPostedValues(control).ToList();
            if (control != null && rawSelectedValues.Count >= control.Items.Count)
            {
                return new List<string>();
            }

            return rawSelectedValues.Where(value => !string.IsNullOrWhiteSpace(value)).ToList();
        }

        private static IEnumerable<string> GetPostedValues(ListControl control)
        {
            if (control == null)
            {
                return Enumerable.Empty<string>();
            }

            var page = control.Page;
            bool ignorePostedValues = false;
            var context = HttpContext.Current;
            // The static method reads the flag from HttpContext.Current, which the Reset handler
            // sets through the page's Context. A missing entry or one that is not a bool counts as
            // false.
            if (context != null && context.Items != null && context.Items["IgnorePostedValues"] is bool flag)
            {
                ignorePostedValues = flag;
            }
            if (page != null && page.IsPostBack && !ignorePostedValues)
            {
                // Prefer actual browser submission for multi-select values.
                string[] postedValues = page.Request.Form.GetValues(control.UniqueID);
                // A multi-select with nothing chosen posts no field at all, so an empty selection
                // falls through to the controls' own Selected flags.
                if (postedValues != null && postedValues.Length > 0)
                {
                    return postedValues;
                }
            }

            // This path is used on the first load, during Reset, and when nothing was posted. The
            // result is lazy and is materialized by the callers' ToList.
            return control.Items.Cast<ListItem>()
                .Where(item => item.Selected)
                .Select(item => item.Value);
        }

        private static DateTime? ParseNullableDate(string value)
        {
            DateTime parsedDate;
            // Parsing follows the current culture. Empty or unreadable text gives null rather than
            // an exception.
            if (!DateTime.TryParse(value, out parsedDate))
            {
                return null;
            }

            // Drops any time part, so the filter receives whole days.
            return parsedDate.Date;
        }
    }
}
