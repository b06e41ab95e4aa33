/*
 * Builds the admin dashboard page. On the first request it fills a top-five repeater, count
 * labels, a chart data script block, and day-grouped announcement and notification accordions;
 * each step catches its own errors and shows a fixed toastr message. Static page methods read the
 * session and serve client chart data, current-year timesheet and expense summaries, a deadline
 * aging summary, and per-user widget layouts. The static widget catalog gives every widget's key,
 * title, default order and visibility, and the layout methods return it or hand it to the store.
 * The chart and deadline methods require the Admin role first.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static iTextSharp.text.pdf.AcroFields;
using static OfficeOpenXml.ExcelErrorValue;

namespace ElreDor
{
    public partial class Dashboard1 : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        AdminDashboardClass _AdminDashboardClass = new AdminDashboardClass();
        AdminDashboardClass _AdminClass = new AdminDashboardClass();
        AnnouncementClass _AnnouncementClass = new AnnouncementClass();
        ErrorLog _ErrorLog = new ErrorLog();
        /// <summary>
        /// Shared read-only list of every dashboard widget. DefaultOrder runs 1 to 15 with no
        /// repeats, so sorting by it gives one fixed fallback sequence. The whole list is passed to
        /// GetOrCreateLayout together with the user id.
        /// </summary>
        private static readonly List<DashboardWidgetDefinition> DashboardWidgetCatalog = new List<DashboardWidgetDefinition>
        {
            new DashboardWidgetDefinition { Key = "client-distribution", Title = "Client Service Distribution Overview", DefaultOrder = 1, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "client-additions", Title = "Cumulative Client Additions Over Time", DefaultOrder = 2, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "timesheet-top-clients", Title = "TimeSheet - Top Clients by Hours", DefaultOrder = 3, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "timesheet-task-category", Title = "TimeSheet - Task Category Mix", DefaultOrder = 4, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "timesheet-daily-trend", Title = "TimeSheet - Daily Hours Trend", DefaultOrder = 5, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "expense-top-projects", Title = "Expense - Top Projects by Amount", DefaultOrder = 6, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "expense-category-mix", Title = "Expense - Category Mix", DefaultOrder = 7, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "expense-daily-trend", Title = "Expense - Daily Expense Trend", DefaultOrder = 8, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "announcements", Title = "Announcements", DefaultOrder = 9, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "notifications", Title = "Notifications", DefaultOrder = 10, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "clients-card", Title = "Clients", DefaultOrder = 11, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "entities-card", Title = "Entities", DefaultOrder = 12, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "monthly-task-report", Title = "Current Monthly Task Report", DefaultOrder = 13, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "top-projects-table", Title = "Top 5 Assigned Projects - Manager and Tier Overview", DefaultOrder = 14, DefaultVisible = true },
            new DashboardWidgetDefinition { Key = "task-deadline-overview", Title = "Aging Report", DefaultOrder = 15, DefaultVisible = true }
        };

        /// <summary>
        /// Checks the session role, shows the loader, and runs the fill steps only on the initial
        /// request. Postbacks therefore do not query the data classes again.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing session user, or a role that is not exactly the string "Admin"
                // (case-sensitive comparison), sends the browser to the login page.
                if (Classes.SessionState._User == null || Classes.SessionState._User.role != "Admin")
                {
                    Response.Redirect("~/Login.aspx");
                }
                // BindRepeater is the step that hides the loader again after it binds its rows.
                PageLoaderHelper.ShowPageLoader(this);
                if (!IsPostBack)
                {
                    // The order matters only for the loader: BindRepeater runs first and hides it.
                    // The remaining steps each fill separate controls.
                    BindRepeater();
                    DashboardCountReport();
                    ProjectServicesChart();
                    LoadAnnouncements();
                    LoadNotifications();
                }
            }
            catch (Exception sR)
            {
                // The exception is logged server-side. The browser only ever receives the fixed
                // generic message, never exception details.
                _ErrorLog.InsertErrorlog(sR);
                string message = "Something went wrong. Please try again.";
                string script = " toastr.error('" + message + "');";
                // The constant key showErrorMessage with this page type registers the script once
                // per response. If several steps fail, only one toast appears.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Binds at most the first five rows of the first table from GetAdminDashboard to
        /// Repeater1. Rows keep the order the data class returns; nothing is re-sorted here.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                DataSet ds = _AdminDashboardClass.GetAdminDashboard();
                DataTable dt = ds.Tables[0];
                // CopyToDataTable throws on an empty sequence, so an empty table is bound directly
                // and the repeater renders no items. For example, 12 rows bind 5 and 3 rows bind
                // 3.
                if (dt.Rows.Count > 0)
                {
                    var fiveRecords = dt.AsEnumerable().Take(5).CopyToDataTable();
                    _FillControls.FillRepeater(Repeater1, fiveRecords);
                }
                else
                {
                    _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                }
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception sR)
            {
                _ErrorLog.InsertErrorlog(sR);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Reads three result tables by position: 0 is clients, 1 is entities and 2 is monthly task
        /// status counts. Only the first row of each is used.
        /// </summary>
        private void DashboardCountReport()
        {
            try
            {
                // The table order and the column names, including the spaced "In Progress" and "On
                // Hold", must match what GetAdminDashboardCountReport returns. Otherwise indexing
                // throws and the catch block shows the toast.
                var ds = _AdminDashboardClass.GetAdminDashboardCountReport();
                //Clients Report
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // A table with no rows leaves its labels at their markup values. A DBNull cell
                    // becomes an empty string through ToString.
                    lblClientTotal.Text = ds.Tables[0].Rows[0]["TotalClients"].ToString();
                    lblClientLastMonth.Text = ds.Tables[0].Rows[0]["ClientsLastMonth"].ToString();
                    lblClientToday.Text = ds.Tables[0].Rows[0]["ClientsToday"].ToString();
                }

                // Entities Report
                if (ds.Tables[1].Rows.Count > 0)
                {
                    lblEntityTotal.Text = ds.Tables[1].Rows[0]["TotalEntities"].ToString();
                    lblEntitylastMonth.Text = ds.Tables[1].Rows[0]["EntitiesLastMonth"].ToString();
                    lblEntityToday.Text = ds.Tables[1].Rows[0]["EntitiesToday"].ToString();
                }

                //Monthly Task Report
                if (ds.Tables[2].Rows.Count > 0)
                {
                    // These five labels show the current month's task counts per status, one
                    // column each.
                    lblMonthlyOpen.Text = ds.Tables[2].Rows[0]["Open"].ToString();
                    lblMonthlyPending.Text = ds.Tables[2].Rows[0]["Pending"].ToString();
                    lblMonthlyInProgress.Text = ds.Tables[2].Rows[0]["In Progress"].ToString();
                    lblMonthlyOnHold.Text = ds.Tables[2].Rows[0]["On Hold"].ToString();
                    lblMonthlyClosed.Text = ds.Tables[2].Rows[0]["Closed"].ToString();
                }
            }
            catch (Exception sR)
            {
                _ErrorLog.InsertErrorlog(sR);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Publishes the service chart data as a global JavaScript variable, projectsByService, for
        /// the page's chart scripts to read.
        /// </summary>
        private void ProjectServicesChart()
        {
            try
            {
                string json = _AdminDashboardClass.GetProjectsByServiceJson();
                // The returned text is inserted unchanged into the script block. It must therefore
                // be a valid JavaScript expression such as a JSON array or object.
                jsonLiteral.Text = "<script>var projectsByService = " + json + ";</script>";
            }
            catch (Exception sR)
            {
                _ErrorLog.InsertErrorlog(sR);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Guard for the static page methods, which have no page instance and cannot redirect.
        /// Throwing makes the AJAX call fail instead of returning data.
        /// </summary>
        private static void RequireAdmin()
        {
            if (SessionState._User == null || SessionState._User.role != "Admin")
            {
                throw new UnauthorizedAccessException();
            }
        }

        /// <summary>
        /// EnableSession lets the static method read SessionState. A fresh AdminDashboardClass is
        /// created per call because the page's instance fields are not reachable from static code.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<ClientData> GetClientChartData()
        {
            RequireAdmin();
            AdminDashboardClass _AdminDashboardClass = new AdminDashboardClass();
            return _AdminDashboardClass.GetClientDataByYear();
        }

        /// <summary>
        /// Covers the whole current calendar year: for year Y the filters run from Y-01-01 to
        /// Y-12-31, both built at midnight. The timesheet and expense results are then mapped into
        /// the shared chart item and trend point shapes.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static DashboardReportCharts GetDashboardReportCharts()
        {
            RequireAdmin();
            DateTime today = DateTime.Today;
            DateTime fromDate = new DateTime(today.Year, 1, 1);
            DateTime toDate = new DateTime(today.Year, 12, 31);

            var timesheetClass = new TimeSheetClass();
            var expenseClass = new ExpenseClaimClass();

            var timesheetFilter = new TimeSheetReportFilter
            {
                FromDate = fromDate,
                ToDate = toDate
            };

            var expenseFilter = new ExpenseReportFilter
            {
                FromDate = fromDate,
                ToDate = toDate
            };

            // The two data classes get separate filter objects carrying the same date range.
            var timesheet = timesheetClass.GetDashboardData(timesheetFilter);
            var expense = expenseClass.GetDashboardData(expenseFilter);

            // Dates go out as yyyy-MM-dd strings. Every null source list becomes an empty list, so
            // each chart property is always a list, never null. Timesheet trend points carry
            // per-employee hours renamed to Value. Expense trend points do not set Employees.
            // ExpenseCategories is filled from StatusBreakdown, not from a category list.
            return new DashboardReportCharts
            {
                FromDate = fromDate.ToString("yyyy-MM-dd"),
                ToDate = toDate.ToString("yyyy-MM-dd"),
                TimeSheetTopClients = (timesheet.ClientBreakdown ?? new List<TimeSheetChartItem>())
                    .Select(item => new DashboardChartItem
                    {
                        Label = item.Label,
                        Value = item.Value
                    })
                    .ToList(),
                TimeSheetTaskCategories = (timesheet.TaskBreakdown ?? new List<TimeSheetChartItem>())
                    .Select(item => new DashboardChartItem
                    {
                        Label = item.Label,
                        Value = item.Value
                    })
                    .ToList(),
                TimeSheetDailyTrend = (timesheet.DailyTrend ?? new List<TimeSheetTrendPoint>())
                    .Select(point => new DashboardTrendPoint
                    {
                        Label = point.Label,
                        Value = point.Value,
                        Employees = (point.Employees ?? new List<TimeSheetTrendEmployee>())
                            .Select(emp => new DashboardTrendEmployee
                            {
                                Name = emp.Name,
                                Value = emp.Hours
                            })
                            .ToList()
                    })
                    .ToList(),
                ExpenseTopProjects = (expense.ProjectBreakdown ?? new List<ExpenseChartItem>())
                    .Select(item => new DashboardChartItem
                    {
                        Label = item.Label,
                        Value = item.Value
                    })
                    .ToList(),
                ExpenseCategories = (expense.StatusBreakdown ?? new List<ExpenseChartItem>())
                    .Select(item => new DashboardChartItem
                    {
                        Label = item.Label,
                        Value = item.Value
                    })
                    .ToList(),
                ExpenseDailyTrend = (expense.DailyTrend ?? new List<ExpenseTrendPoint>())
                    .Select(point => new DashboardTrendPoint
                    {
                        Label = point.Label,
                        Value = point.Value
                    })
                    .ToList()
            };
        }

        /// <summary>
        /// Sorts every in-progress task with a deadline into one of four buckets by whole days from
        /// today. Returns the bucket counts plus the ten most urgent rows.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static DashboardTaskDeadlineOverview GetTaskDeadlineOverview()
        {
            RequireAdmin();
            DateTime asOfDate = DateTime.Today;
            var taskClass = new TaskClass();
            DataTable dt = taskClass.GetInProgressTaskDeadlines();
            var rows = new List<TaskDeadlineRow>();

            int overdue = 0;
            int dueNextSevenDays = 0;
            int dueNextThirtyDays = 0;
            int future = 0;

            foreach (DataRow dr in dt.Rows)
            {
                DateTime? deadline = null;
                if (dr["Deadline"] != DBNull.Value)
                {
                    deadline = Convert.ToDateTime(dr["Deadline"]);
                }

                // Rows with a null deadline are skipped entirely. They are neither counted in any
                // bucket nor listed.
                if (!deadline.HasValue)
                {
                    continue;
                }

                // Both dates are at midnight, so the result is whole days. A deadline yesterday
                // gives -1, today gives 0 and tomorrow gives 1.
                int daysRemaining = (deadline.Value.Date - asOfDate).Days;
                // The buckets do not overlap. Below 0 is overdue, 0 to 7 (today included) is due
                // in seven days, 8 to 30 is due in thirty days, and above 30 is future. So a task
                // due in exactly 30 days is counted only in the thirty-day bucket.
                if (daysRemaining < 0)
                {
                    overdue++;
                }
                else if (daysRemaining <= 7)
                {
                    dueNextSevenDays++;
                }
                else if (daysRemaining <= 30)
                {
                    dueNextThirtyDays++;
                }
                else
                {
                    future++;
                }

                // A null Id or TaskID becomes 0, and Convert.ToString turns DBNull text fields
                // into empty strings. Deadline is kept only as an MM/dd/yyyy display string.
                rows.Add(new TaskDeadlineRow
                {
                    Id = dr["Id"] == DBNull.Value ? 0 : Convert.ToInt64(dr["Id"]),
                    TaskID = dr["TaskID"] == DBNull.Value ? 0 : Convert.ToInt64(dr["TaskID"]),
                    Client = Convert.ToString(dr["Client"]),
                    Entity = Convert.ToString(dr["Entity"]),
                    TaskDescription = Convert.ToString(dr["TaskDescription"]),
                    TaskCategory = Convert.ToString(dr["TaskCategory"]),
                    UserName = Convert.ToString(dr["UserName"]),
                    InternalStatus = Convert.ToString(dr["InternalStatus"]),
                    Deadline = deadline.Value.ToString("MM/dd/yyyy"),
                    DaysRemaining = daysRemaining
                });
            }

            // Counts include every dated row, but only the ten smallest DaysRemaining are
            // returned, overdue first. For example, 25 dated tasks give counts summing to 25 and
            // 10 items. Rows with equal days share the same Deadline string, so they keep their
            // DataTable order.
            var orderedRows = rows
                .OrderBy(r => r.DaysRemaining)
                .ThenBy(r => r.Deadline)
                .Take(10)
                .ToList();

            return new DashboardTaskDeadlineOverview
            {
                AsOfDate = asOfDate.ToString("yyyy-MM-dd"),
                OverdueCount = overdue,
                DueIn7DaysCount = dueNextSevenDays,
                DueIn30DaysCount = dueNextThirtyDays,
                FutureCount = future,
                Items = orderedRows
            };
        }

        /// <summary>
        /// Without a session user this returns the catalog defaults sorted by DefaultOrder instead
        /// of throwing. No Admin role check is made here.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<DashboardWidgetState> GetDashboardWidgets()
        {
            if (SessionState._User == null)
            {
                return DashboardWidgetCatalog
                    .OrderBy(item => item.DefaultOrder)
                    .Select(item => new DashboardWidgetState
                    {
                        Key = item.Key,
                        Title = item.Title,
                        SortOrder = item.DefaultOrder,
                        IsVisible = item.DefaultVisible
                    })
                    .ToList();
            }

            var store = new DashboardWidgetStore();
            // Convert.ToInt32 throws if UserId cannot be converted or does not fit an int. The
            // store then loads or creates the layout for that id from the catalog.
            int userId = Convert.ToInt32(SessionState._User.UserId);
            return store.GetOrCreateLayout(userId, DashboardWidgetCatalog);
        }

        /// <summary>
        /// Returns false only when there is no session user or no widget list. Otherwise the
        /// client's list goes to SaveLayout as received, and true is returned unless SaveLayout
        /// throws.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static bool SaveDashboardWidgets(List<DashboardWidgetState> widgets)
        {
            if (SessionState._User == null || widgets == null)
            {
                return false;
            }

            var store = new DashboardWidgetStore();
            int userId = Convert.ToInt32(SessionState._User.UserId);
            store.SaveLayout(userId, widgets);
            return true;
        }

        private void FederalTaxRepeater()
        {
            try
            {
                DataSet ds = _AdminClass.GetFedralTaskViewForAdmin();
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count > 0)
                {
                    var fiveRecords = dt.AsEnumerable().Take(5).CopyToDataTable();
                }
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception sR)
            {
                _ErrorLog.InsertErrorlog(sR);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Renders the current user's high-priority announcements into exampleAccordion as day
        /// groups. The newest day comes first, and within a day the newest item comes first.
        /// </summary>
        private void LoadAnnouncements()
        {
            var announcements = _AnnouncementClass.GetAnnouncementsHighPriorityForUser(SessionState._User.UserId);

            // Rows sharing an Id collapse to the first one. The survivors are sorted newest first
            // and then grouped by calendar date. GroupBy keeps the incoming order inside each
            // group, so each day's items stay newest first.
            var groups = announcements
                .GroupBy(a => a.Id)
                .Select(g => g.First())
                .OrderByDescending(a => a.CreatedDate)
                .ToList()
                .GroupBy(a => a.CreatedDate.Date)
                .OrderByDescending(g => g.Key);

            foreach (var group in groups)
            {
                // The heading shows the full month name, the two-digit day and the full weekday
                // name.
                string dayHeading = group.Key.ToString("MMMM dd, dddd");

                Literal item = new Literal();
                // The opening markup, the items and the closing Literal must be added in this
                // order for the HTML to nest correctly. The yyyyMMdd form of the date gives each
                // day a distinct collapse id that its button targets.
                item.Text = $@"
<div class='item Alerts-item'>
    <button type='button' aria-expanded='true' aria-controls='collapse-{group.Key:yyyyMMdd}' data-toggle='collapse' href='#collapse-{group.Key:yyyyMMdd}' class='m-0 p-0 btn btn-link text-decoration-none text-dark'>
        <p class='day-heading'><i class='icon ion-android-arrow-dropright text-muted'></i>{dayHeading}</p>
    </button>
    <div data-parent='#exampleAccordion' id='collapse-{group.Key:yyyyMMdd}' class='collapse show'>
";
                exampleAccordion.Controls.Add(item);

                foreach (var item1 in group)
                {
                    string created = item1.CreatedDate.ToString("hh:mmtt");
                    string alertHeading = "fa-exclamation";
                    string alertMessage = "bg-info-solid";
                    string alertMessageHigh = "bg-danger-solid";
                    string alertMessageOne = "";
                    // High priority gives the icon the danger background class; any other
                    // announcement gets the info class.
                    if (item1.IsHighPriority)
                    {
                        alertMessageOne = alertMessageHigh;
                    }
                    else
                    {
                        alertMessageOne = alertMessage;
                    }
                    if (item1.IsRead == false)
                    {
                        alertHeading = "fa-exclamation";
                        alertMessage = "bg-warning-solid";
                    }

                    Literal itemContent = new Literal();
                    // Title and Message are HTML-encoded before insertion. The time uses a 12-hour
                    // hh:mm format with an AM/PM suffix.
                    itemContent.Text = $@"
        <div class='day-alert'>
            <div><p>{created}</p></div>
            <div class='alerticon {alertMessageOne}'><i class='fa {alertHeading}'></i></div>
            <div>
                <h6 class='alert-heading'>{HttpUtility.HtmlEncode(item1.Title)}</h6>
                <span class='font-300'>{HttpUtility.HtmlEncode(item1.Message)}</span>
            </div>
        </div>";

                    exampleAccordion.Controls.Add(itemContent);
                }

                Literal end = new Literal
                {
                    Text = "</div></div>"
                };
                exampleAccordion.Controls.Add(end);
            }
        }

        /// <summary>
        /// Builds the same day-grouped accordion in NotificationAccordion from all notifications.
        /// Each entry is a link that opens in a new tab.
        /// </summary>
        private void LoadNotifications()
        {
            var notifications = _AnnouncementClass.GetNotifications();

            // This pipeline repeats the announcement one: deduplicate by ID, sort newest first,
            // then group by date. Order inside each day is therefore newest first.
            var groups = notifications
                .GroupBy(n => n.ID) 
                .Select(g => g.First())
                .OrderByDescending(n => n.CreatedAt)
                .GroupBy(n => n.CreatedAt.Date)
                .OrderByDescending(g => g.Key);
            var request = HttpContext.Current.Request;
            // GetLeftPart with Authority keeps only the scheme, host and any non-default port,
            // dropping the path and query. The NotificationType value is appended directly after
            // it.
            string baseUrl = request.Url.GetLeftPart(UriPartial.Authority);
            foreach (var group in groups)
            {
                string dayHeading = group.Key.ToString("MMMM dd, dddd");

                Literal item = new Literal();
                item.Text = $@"
<div class='item Alerts-item'>
    <button type='button' aria-expanded='true' aria-controls='collapse-{group.Key:yyyyMMdd}' data-toggle='collapse' href='#collapse-{group.Key:yyyyMMdd}' class='m-0 p-0 btn btn-link text-decoration-none text-dark'>
        <p class='day-heading'><i class='icon ion-android-arrow-dropright text-muted'></i>{dayHeading}</p>
    </button>
    <div data-parent='#NotificationAccordion' id='collapse-{group.Key:yyyyMMdd}' class='collapse show'>
";
                NotificationAccordion.Controls.Add(item);

                foreach (var item1 in group) 
                {
                    string created = item1.CreatedAt.ToString("hh:mmtt");
                    // The link target is the site root plus NotificationType, so that value must
                    // be a path beginning with a slash to form a usable address.
                    string fullUrl = baseUrl + item1.NotificationType;
                    Literal itemContent = new Literal();
                    // The href is attribute-encoded and the link text is HTML-encoded before being
                    // written into the markup.
                    itemContent.Text = $@"
        <div class='day-alert'>
           
            <div>
                <h6 class='alert-heading font-weight-normal'>
                    <a href='{HttpUtility.HtmlAttributeEncode(fullUrl)}' target='_blank' class='text-dark d-block mx-15'>{HttpUtility.HtmlEncode(item1.Notification)}</a>
                </h6>
            </div>
        </div>";

                    NotificationAccordion.Controls.Add(itemContent);
                }

                // Closes the collapse div and the item div opened for this day.
                Literal end = new Literal { Text = "</div></div>" };
                NotificationAccordion.Controls.Add(end);
            }
        }
    }
    /// <summary>
    /// Serialized result of GetDashboardReportCharts. The date fields hold yyyy-MM-dd strings, and
    /// that method fills every list, empty when the source data was null.
    /// </summary>
    public class DashboardReportCharts
    {
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public List<DashboardChartItem> TimeSheetTopClients { get; set; }
        public List<DashboardChartItem> TimeSheetTaskCategories { get; set; }
        public List<DashboardTrendPoint> TimeSheetDailyTrend { get; set; }
        public List<DashboardChartItem> ExpenseTopProjects { get; set; }
        public List<DashboardChartItem> ExpenseCategories { get; set; }
        public List<DashboardTrendPoint> ExpenseDailyTrend { get; set; }
    }
}
