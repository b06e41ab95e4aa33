/*
 * Provides the SQL Server data access for timesheet entry, approval, invoicing, stopwatch,
 * favourites, expense claims and a reporting dashboard. Most public methods open their own
 * connection from the connectionString field, call one stored procedure with AddWithValue or typed
 * parameters, and return a DataTable, a scalar or nothing. The dashboard path normalizes a
 * TimeSheetReportFilter once, then runs six separate queries; each wraps its SELECT in the shared
 * CTE from GetReportBaseQuery and runs through ExecuteReportDataTable, which binds the filter
 * through ApplyReportParameters. The manager summary methods and the report parameters read
 * SessionState._User, so those calls depend on the signed-in user stored there. The report lookup
 * methods return Value/Text tables that BindListControl and AddSelectAllItem load into list
 * controls.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.Hosting;
using System.Linq;
using System.Collections.Generic;

namespace ElreDor.Classes
{
    /// <summary>
    /// Derives from ErrorLog, yet UpdateInvoiceData records its failures through a separate
    /// ErrorLog instance rather than through this object.
    /// </summary>
    public class TimeSheetClass : ErrorLog
    {
        /// <summary>
        /// Read once for each instance when the object is created. Every method uses this field
        /// except UpdateInvoiceData, which asks DbConfig for the connection string again.
        /// </summary>
        private string connectionString = DbConfig.GetConnectionString();

        // ---------------------------------------------------------
        // fetch timesheet details
        // ---------------------------------------------------------
        public DataTable GetTimeSheetData(string employeeID, string status, string dateRange)
        {
            // The connection is never opened here. SqlDataAdapter.Fill opens a closed connection
            // itself and closes it again once the rows are read.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetTimeSheetDataByFilters", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Null or empty filter strings are sent as SQL NULL rather than as an empty
                    // string. AddWithValue infers each parameter's SQL type from the boxed value.
                    cmd.Parameters.AddWithValue("@EmployeeID", (object)(!string.IsNullOrEmpty(employeeID) ? employeeID : (object)DBNull.Value));
                    cmd.Parameters.AddWithValue("@Status", (object)(!string.IsNullOrEmpty(status) ? status : (object)DBNull.Value));

                    if (!string.IsNullOrEmpty(dateRange))
                    {
                        // The range is accepted only when splitting on '-' yields exactly two
                        // parts. A value like "start-end" passes, but a range written with
                        // hyphenated dates splits into more than two parts and is sent as NULL.
                        var parts = dateRange.Split('-');
                        if (parts.Length == 2)
                        {
                            // The original string is sent unchanged, including any spaces around
                            // the hyphen. GetTimeSheetoutofscopeData trims those spaces before
                            // sending.
                            cmd.Parameters.AddWithValue("@DateRange", (object)dateRange);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@DateRange", (object)DBNull.Value);
                        }
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@DateRange", (object)DBNull.Value);
                    }

                    // Fill runs the procedure and loads every returned row into dt. Any SQL error
                    // surfaces here as an exception to the caller.
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Returns the summary rows for a date value and a status, with the rows scoped to a
        /// manager unless the signed-in user's role is Admin.
        /// </summary>
        public DataTable GetTimeSheetSummaryByMonthParts(string timeSheetDate, string status)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetTimeSheetSummaryByMonthParts", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Both inputs are fixed as NVarChar(50) instead of being inferred. A null,
                    // empty or whitespace-only value becomes NULL; the AddWithValue methods only
                    // null out empty strings.
                    cmd.Parameters.Add("@TimeSheetDate", SqlDbType.NVarChar, 50).Value = (object)(string.IsNullOrWhiteSpace(timeSheetDate) ? DBNull.Value : (object)timeSheetDate);
                    // SessionState._User is dereferenced without a null check, so a signed-in user
                    // must be present. The role comparison ignores case, so "admin" and "ADMIN"
                    // both send a NULL @ManagerID. Any other role sends the user's own UserId.
                    cmd.Parameters.Add("@Status", SqlDbType.NVarChar, 50).Value = (object)(string.IsNullOrWhiteSpace(status) ? DBNull.Value : (object)status);

                    // pass manager id for non-admins so SP restricts results
                    if (!string.Equals(SessionState._User.role, "Admin", System.StringComparison.OrdinalIgnoreCase))
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = SessionState._User.UserId;
                    else
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = DBNull.Value;

                    // Whichever branch ran, @ManagerID is always added, so the procedure always
                    // receives all three parameters.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        // ---------------------------------------------------------
        // Fetch Unsubmitted timesheet details
        // ---------------------------------------------------------
        public DataTable GetTimeSheetSummaryByMonthParts_Unsubmitted(string timeSheetDate, string status)
        {
            // Same parameter set and role rule as GetTimeSheetSummaryByMonthParts, but the call
            // goes to a separate procedure for the unsubmitted rows.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetTimeSheetSummaryByMonthParts_Unsubmitted", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Whitespace-only date or status values are sent as NULL, the same as null or
                    // empty ones.
                    cmd.Parameters.Add("@TimeSheetDate", SqlDbType.NVarChar, 50).Value = (object)(string.IsNullOrWhiteSpace(timeSheetDate) ? DBNull.Value : (object)timeSheetDate);
                    cmd.Parameters.Add("@Status", SqlDbType.NVarChar, 50).Value = (object)(string.IsNullOrWhiteSpace(status) ? DBNull.Value : (object)status);

                    // pass manager id for non-admins so SP restricts results
                    if (!string.Equals(SessionState._User.role, "Admin", System.StringComparison.OrdinalIgnoreCase))
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = SessionState._User.UserId;
                    else
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = DBNull.Value;

                    // The adapter opens and closes the connection around the fill. Disposing it
                    // does not dispose the command or the connection; their own using blocks do
                    // that.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Takes only a status; the period comes from the procedure rather than from a date
        /// argument. The Admin check works as in the month-part summaries.
        /// </summary>
        public DataTable GetTimeSheetSummaryByCurrentHalf(string status)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetTimeSheetSummaryByCurrentHalf", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // NVarChar(50) with whitespace collapsed to NULL, matching the other summary
                    // methods.
                    cmd.Parameters.Add("@Status", SqlDbType.NVarChar, 50).Value = (object)(string.IsNullOrWhiteSpace(status) ? DBNull.Value : (object)status);

                    // pass manager id for non-admins so SP restricts results
                    if (!string.Equals(SessionState._User.role, "Admin", System.StringComparison.OrdinalIgnoreCase))
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = SessionState._User.UserId;
                    else
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = DBNull.Value;

                    // Returns the procedure's result set as it comes, with no further shaping.
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        // update timesheet status code
        public bool UpdateTimesheetStatus(string employeeID, string dateRange, string Status, string RejectionReason = "", long? approverId = null)
        {
            // Returns true whenever the call completes, even when rowsAffected is zero. Any SQL
            // exception propagates instead of returning false.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("UpdateTimesheetStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Every string argument, including the optional RejectionReason that defaults
                    // to "", is sent as NULL when empty.
                    cmd.Parameters.AddWithValue("@EmployeeID", (object)(!string.IsNullOrEmpty(employeeID) ? employeeID : (object)DBNull.Value));
                    cmd.Parameters.AddWithValue("@DateRange", (object)(!string.IsNullOrEmpty(dateRange) ? dateRange : (object)DBNull.Value));
                    cmd.Parameters.AddWithValue("@Status", (object)(!string.IsNullOrEmpty(Status) ? Status : (object)DBNull.Value));
                    cmd.Parameters.AddWithValue("@RejectionReason", (object)(!string.IsNullOrEmpty(RejectionReason) ? RejectionReason : (object)DBNull.Value));
                    // A missing approverId is sent as NULL; a value is boxed as long, so the
                    // parameter is inferred as BigInt.
                    cmd.Parameters.AddWithValue("@ApproverId", approverId.HasValue ? (object)approverId.Value : DBNull.Value);

                    // Unlike the Fill-based readers, ExecuteNonQuery needs the connection opened
                    // explicitly first.
                    conn.Open();
                    int rowsAffected = cmd.ExecuteNonQuery();
                    conn.Close();
                    return true;
                }
            }
        }

        //out of scope closed data

        public DataTable GetTimeSheetoutofscopeData(string employeeID, string status, string dateRange)
        {
            // Reads rows through the out-of-scope procedure using the same three filters as
            // GetTimeSheetData, but it treats whitespace-only strings as missing.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetTimeSheetDataByoutofscope", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Add parameters correctly
                    cmd.Parameters.AddWithValue("@EmployeeID", (object)(!string.IsNullOrWhiteSpace(employeeID) ? employeeID : (object)DBNull.Value));
                    // A whitespace-only status becomes NULL because of IsNullOrWhiteSpace, where
                    // GetTimeSheetData would send the spaces.
                    cmd.Parameters.AddWithValue("@Status", (object)(!string.IsNullOrWhiteSpace(status) ? status : (object)DBNull.Value));

                    // Handle date range
                    if (!string.IsNullOrWhiteSpace(dateRange))
                    {
                        // As in GetTimeSheetData, only a value with exactly one hyphen is kept;
                        // any other shape is sent as NULL.
                        string[] parts = dateRange.Split('-');
                        if (parts.Length == 2)
                        {
                            // Spaces around each half are removed and the halves are rejoined with
                            // a bare hyphen, so "A - B" is sent as "A-B".
                            string cleaned = parts[0].Trim() + "-" + parts[1].Trim();
                            cmd.Parameters.AddWithValue("@DateRange", (object)cleaned);
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@DateRange", (object)DBNull.Value);
                        }
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@DateRange", (object)DBNull.Value);
                    }

                    // Fill result
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    // The adapter is not wrapped in using; the connection is still released by the
                    // enclosing using block.
                    da.Fill(dt);

                    return dt;
                }
            }
        }


        // ---------------------------------------------------------
        // Update Invoice timesheet details
        // ---------------------------------------------------------
        public bool UpdateInvoiceData(int Id, decimal? invoiceHours, string invoiceDescription, string invoiceStatus)
        {
            // Any exception, whether from opening, parameter binding or the procedure, is logged
            // and turned into false, so callers cannot tell a failure from a zero-row update.
            try
            {
                // Builds its connection string from DbConfig directly instead of using the cached
                // field.
                using (var conn = new SqlConnection(DbConfig.GetConnectionString()))
                using (var cmd = new SqlCommand("UpdateInvoiceTimesheetData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", Id);
                    // The null-coalescing checks only for null, so a null decimal becomes NULL.
                    // Empty description or status strings are sent as empty text, unlike the
                    // IsNullOrEmpty checks elsewhere.
                    cmd.Parameters.AddWithValue("@Invoice_Hours", (object)invoiceHours ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Invoice_Description", (object)invoiceDescription ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Invoice_Status", (object)invoiceStatus ?? DBNull.Value);

                    conn.Open();
                    int rows = cmd.ExecuteNonQuery();
                    // True only when the procedure reports at least one affected row. If the
                    // procedure suppresses row counts, ExecuteNonQuery reports -1 and this returns
                    // false.
                    return rows > 0;
                }
            }
            catch (Exception ex)
            {
                // A fresh ErrorLog instance writes the exception, then the method reports failure
                // without rethrowing.
                ErrorLog log = new ErrorLog();
                log.InsertErrorlog(ex);
                return false;
            }
        }

        /// <summary>
        /// The filter is normalized once so that all six parts see the same dates. Because
        /// NormalizeFilter edits the object in place, a caller's non-null filter comes back with
        /// its dates truncated and possibly swapped. Each part opens its own connection, so the six
        /// results are not read within one transaction.
        /// </summary>
        public TimeSheetDashboardData GetDashboardData(TimeSheetReportFilter filter)
        {
            filter = NormalizeFilter(filter);

            return new TimeSheetDashboardData
            {
                Summary = GetDashboardSummary(filter),
                StatusBreakdown = GetStatusBreakdown(filter),
                ClientBreakdown = GetClientBreakdown(filter),
                TaskBreakdown = GetTaskBreakdown(filter),
                DailyTrend = GetDailyTrend(filter),
                DetailTable = GetDashboardDetailTable(filter)
            };
        }

        public DataTable GetTimesheetReportEmployees()
        {
            // Value is the user id and Text the user name, the column names BindListControl binds
            // to. Users with a null or empty name are left out.
            var query = @"
SELECT user_id AS Value, user_name AS Text
FROM dbo.ZALREVIA_User
WHERE ISNULL(user_name, '') <> ''
ORDER BY user_name";

            // With a null filter, ApplyReportParameters still binds a default parameter set, which
            // this plain query never references.
            return ExecuteReportDataTable(query, null);
        }

        public DataTable GetTimesheetReportClients()
        {
            // Lists clients with a non-empty name as Value/Text pairs ordered by name; the ID is
            // what the report's client filter compares against ts.Client.
            var query = @"
SELECT ID AS Value, ClientTimesheet AS Text
FROM dbo.Zalrevia_ClientTimeSheet
WHERE ISNULL(ClientTimesheet, '') <> ''
ORDER BY ClientTimesheet";

            return ExecuteReportDataTable(query, null);
        }

        public DataTable GetTimesheetReportTasks()
        {
            // Text is built from whichever task parts are present: a blank category shows only the
            // description, a blank description only the category, otherwise both are joined.
            // Category "Dev" with description "Testing" gives "Dev - Testing". Rows with both
            // parts blank are excluded.
            var query = @"
SELECT TaskID AS Value,
       CASE
           WHEN ISNULL(TaskCategory, '') = '' THEN TaskDescription
           WHEN ISNULL(TaskDescription, '') = '' THEN TaskCategory
           ELSE TaskCategory + ' - ' + TaskDescription
       END AS Text
FROM dbo.Zalrevia_Task
WHERE ISNULL(TaskCategory, '') <> '' OR ISNULL(TaskDescription, '') <> ''
ORDER BY TaskCategory, TaskDescription";

            // Value is the TaskID, matching the report's @TaskIds filter on ts.Task.
            return ExecuteReportDataTable(query, null);
        }

        public DataTable GetTimesheetReportLocations()
        {
            // Value and Text are both the trimmed address, and DISTINCT runs on the trimmed value,
            // so "X" and " X " collapse into one item. Blank addresses are excluded here, so the
            // 'Unknown' location that the report source gives them never appears in this list.
            var query = @"
SELECT DISTINCT LTRIM(RTRIM(BusinessAddress)) AS Value,
       LTRIM(RTRIM(BusinessAddress)) AS Text
FROM dbo.ZALREVIA_User
WHERE ISNULL(BusinessAddress, '') <> ''
ORDER BY LTRIM(RTRIM(BusinessAddress));";

            // ApplyReportParameters joins the selected locations with '|', so an address that
            // itself contains '|' is split into separate tokens when filtering.
            return ExecuteReportDataTable(query, null);
        }

        /// <summary>
        /// Works with any ListControl, such as a DropDownList or ListBox. The data table must
        /// expose columns named Text and Value, as the GetTimesheetReport lookups do.
        /// </summary>
        public void BindListControl(ListControl control, DataTable data)
        {
            // Clearing first removes every existing item, including one added by AddSelectAllItem.
            // Call AddSelectAllItem after binding, not before.
            control.Items.Clear();
            control.DataSource = data;
            control.DataTextField = "Text";
            control.DataValueField = "Value";
            control.DataBind();
        }

        /// <summary>
        /// Adds a leading item with value "__ALL__" at index 0. A null control is ignored.
        /// </summary>
        public void AddSelectAllItem(ListControl control, string text = "Select all")
        {
            if (control == null)
            {
                return;
            }

            // The value check keeps repeated calls from adding a second select-all item.
            if (control.Items.FindByValue("__ALL__") == null)
            {
                control.Items.Insert(0, new ListItem(text, "__ALL__"));
            }
        }

        /// <summary>
        /// Returns a usable filter in every case: null becomes an empty filter, both dates lose
        /// their time part, and a reversed range is swapped. For example, From on day 15 at 14:30
        /// and To on day 1 become From day 1 and To day 15, both at midnight. A non-null filter is
        /// changed in place and the same instance is returned.
        /// </summary>
        private TimeSheetReportFilter NormalizeFilter(TimeSheetReportFilter filter)
        {
            filter = filter ?? new TimeSheetReportFilter();

            if (filter.FromDate.HasValue)
            {
                filter.FromDate = filter.FromDate.Value.Date;
            }

            if (filter.ToDate.HasValue)
            {
                filter.ToDate = filter.ToDate.Value.Date;
            }

            // The swap is done only when both dates are present; a single bound is left as it is.
            if (filter.FromDate.HasValue && filter.ToDate.HasValue && filter.FromDate > filter.ToDate)
            {
                var swap = filter.FromDate;
                filter.FromDate = filter.ToDate;
                filter.ToDate = swap;
            }

            return filter;
        }

        /// <summary>
        /// Produces the headline totals from one aggregate row over the filtered report source.
        /// </summary>
        private TimeSheetDashboardSummary GetDashboardSummary(TimeSheetReportFilter filter)
        {
            // Hours is already zeroed for non-numeric values in the CTE. IsChargeable is either 1
            // or 0, so chargeable and non-chargeable hours add up to TotalHours.
            var query = GetReportBaseQuery(@"
SELECT
    COUNT(*) AS TotalEntries,
    ISNULL(SUM(Hours), 0) AS TotalHours,
    ISNULL(SUM(CASE WHEN IsChargeable = 1 THEN Hours ELSE 0 END), 0) AS ChargeableHours,
    ISNULL(SUM(CASE WHEN IsChargeable = 0 THEN Hours ELSE 0 END), 0) AS NonChargeableHours,
    SUM(CASE WHEN Status = 'Approved' THEN 1 ELSE 0 END) AS ApprovedEntries,
    SUM(CASE WHEN Status = 'Pending' THEN 1 ELSE 0 END) AS PendingEntries
FROM TimeSheetReportSource;");

            // An aggregate without GROUP BY still returns one row when nothing matches. In that
            // case COUNT gives 0 and the two conditional SUMs give NULL, which GetIntValue turns
            // into 0.
            var table = ExecuteReportDataTable(query, filter);
            // If no row came back, NewRow supplies a row of DBNull values, so every total reads as
            // zero instead of failing on Rows[0].
            var row = table.Rows.Count > 0 ? table.Rows[0] : table.NewRow();

            return new TimeSheetDashboardSummary
            {
                TotalEntries = GetIntValue(row, "TotalEntries"),
                TotalHours = GetDecimalValue(row, "TotalHours"),
                ChargeableHours = GetDecimalValue(row, "ChargeableHours"),
                NonChargeableHours = GetDecimalValue(row, "NonChargeableHours"),
                ApprovedEntries = GetIntValue(row, "ApprovedEntries"),
                PendingEntries = GetIntValue(row, "PendingEntries")
            };
        }

        /// <summary>
        /// Produces one chart item for each distinct status, including 'Draft' for blank statuses.
        /// Count is the number of entries and Value is the summed hours.
        /// </summary>
        private List<TimeSheetChartItem> GetStatusBreakdown(TimeSheetReportFilter filter)
        {
            // Ordering by hours descending, then by label, keeps the order stable when two
            // statuses have equal hours.
            var query = GetReportBaseQuery(@"
SELECT
    Status AS Label,
    COUNT(*) AS ItemCount,
    ISNULL(SUM(Hours), 0) AS MetricValue
FROM TimeSheetReportSource
GROUP BY Status
ORDER BY MetricValue DESC, Label;");

            return MapChartItems(ExecuteReportDataTable(query, filter));
        }

        /// <summary>
        /// Only the eight clients with the most hours are returned; the rest are dropped rather
        /// than grouped into a remainder.
        /// </summary>
        private List<TimeSheetChartItem> GetClientBreakdown(TimeSheetReportFilter filter)
        {
            // ClientName falls back to the client id as text when the client row is missing or
            // unnamed, so such entries still form their own group.
            var query = GetReportBaseQuery(@"
SELECT TOP (8)
    ClientName AS Label,
    COUNT(*) AS ItemCount,
    ISNULL(SUM(Hours), 0) AS MetricValue
FROM TimeSheetReportSource
GROUP BY ClientName
ORDER BY MetricValue DESC, Label;");

            return MapChartItems(ExecuteReportDataTable(query, filter));
        }

        /// <summary>
        /// Groups by TaskCategory only, so different tasks that share a category, and every
        /// uncategorized task, merge into one item. The top eight by hours are kept.
        /// </summary>
        private List<TimeSheetChartItem> GetTaskBreakdown(TimeSheetReportFilter filter)
        {
            var query = GetReportBaseQuery(@"
SELECT TOP (8)
    TaskCategory AS Label,
    COUNT(*) AS ItemCount,
    ISNULL(SUM(Hours), 0) AS MetricValue
FROM TimeSheetReportSource
GROUP BY TaskCategory
ORDER BY MetricValue DESC, Label;");

            return MapChartItems(ExecuteReportDataTable(query, filter));
        }

        /// <summary>
        /// Produces one point per date with a per-employee breakdown. SQL sums the hours for each
        /// date and employee pair, and LINQ then folds those rows into one point per date.
        /// </summary>
        private List<TimeSheetTrendPoint> GetDailyTrend(TimeSheetReportFilter filter)
        {
            // Style 23 formats the date as yyyy-mm-dd, so the string labels sort in calendar
            // order. Employees sharing the same user_name are summed as one person.
            var query = GetReportBaseQuery(@"
SELECT
    CONVERT(varchar(10), TimeSheetDate, 23) AS TrendDate,
    EmployeeName,
    ISNULL(SUM(Hours), 0) AS MetricValue
FROM TimeSheetReportSource
GROUP BY TimeSheetDate, EmployeeName
ORDER BY TimeSheetDate, EmployeeName;");

            var table = ExecuteReportDataTable(query, filter);

            // Grouping uses the formatted date string from SQL. Dates with no matching entries
            // produce no point at all, so the trend has gaps rather than zero values.
            return table.AsEnumerable()
                .GroupBy(row => Convert.ToString(row["TrendDate"]))
                .Select(group =>
                {
                    // Within a date, employees are listed by hours, highest first. For example,
                    // rows A 5.00 and B 3.50 give the list [A, B] and a point Value of 8.50.
                    var employees = group
                        .Select(row => new TimeSheetTrendEmployee
                        {
                            Name = Convert.ToString(row["EmployeeName"]),
                            Hours = GetDecimalValue(row, "MetricValue")
                        })
                        .OrderByDescending(item => item.Hours)
                        .ToList();

                    return new TimeSheetTrendPoint
                    {
                        Label = group.Key,
                        Value = employees.Sum(item => item.Hours),
                        Employees = employees
                    };
                })
                .OrderBy(point => point.Label)
                .ToList();
        }

        /// <summary>
        /// Returns the filtered entries for the grid, newest date first. ID is the tie-breaker so
        /// entries from the same day keep a stable order.
        /// </summary>
        private DataTable GetDashboardDetailTable(TimeSheetReportFilter filter)
        {
            var query = GetReportBaseQuery(@"
SELECT 
    ID,
    EmployeeName,
    ClientName,
    TaskCategory,
    TaskDescription,
    TimeSheetDate,
    Hours,
    Status,
    ChargeableText,
    Description
FROM TimeSheetReportSource
ORDER BY TimeSheetDate DESC, ID DESC;");

            return ExecuteReportDataTable(query, filter);
        }

        /// <summary>
        /// Converts Label/ItemCount/MetricValue rows into chart items. A NULL label becomes an
        /// empty string through Convert.ToString, and missing or NULL numbers become 0.
        /// </summary>
        private List<TimeSheetChartItem> MapChartItems(DataTable table)
        {
            return table.AsEnumerable().Select(row => new TimeSheetChartItem
            {
                Label = Convert.ToString(row["Label"]),
                Count = GetIntValue(row, "ItemCount"),
                Value = GetDecimalValue(row, "MetricValue")
            }).ToList();
        }

        /// <summary>
        /// Runs ad hoc report SQL as a text command, the default CommandType. Filter parameters are
        /// bound even when the query ignores them.
        /// </summary>
        private DataTable ExecuteReportDataTable(string query, TimeSheetReportFilter filter)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                // Parameters are attached before the adapter executes, so every @ name in the base
                // query is bound.
                ApplyReportParameters(cmd, filter);

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        private void ApplyReportParameters(SqlCommand cmd, TimeSheetReportFilter filter)
        {
            // Normalizes again so that lookup calls with a null filter still get a complete,
            // non-null filter to read from. Repeating it on an already normalized filter changes
            // nothing.
            filter = NormalizeFilter(filter);

            // Size -1 makes the parameter nvarchar(max). An empty or missing list becomes NULL,
            // which the base query treats as no filter; a list [3, 7] is sent as "3,7" and split
            // again in SQL with STRING_SPLIT.
            cmd.Parameters.Add("@EmployeeIds", SqlDbType.NVarChar, -1).Value =
                filter.EmployeeIds == null || !filter.EmployeeIds.Any() ? (object)DBNull.Value : string.Join(",", filter.EmployeeIds);
            cmd.Parameters.Add("@ClientIds", SqlDbType.NVarChar, -1).Value =
                filter.ClientIds == null || !filter.ClientIds.Any() ? (object)DBNull.Value : string.Join(",", filter.ClientIds);
            cmd.Parameters.Add("@TaskIds", SqlDbType.NVarChar, -1).Value =
                filter.TaskIds == null || !filter.TaskIds.Any() ? (object)DBNull.Value : string.Join(",", filter.TaskIds);
            // Locations are joined with '|' rather than ',', so addresses that contain commas
            // survive the split in SQL.
            cmd.Parameters.Add("@Locations", SqlDbType.NVarChar, -1).Value =
                filter.Locations == null || !filter.Locations.Any() ? (object)DBNull.Value : string.Join("|", filter.Locations);

            // Both dates are typed as Date, so only the day part reaches SQL; NormalizeFilter has
            // already truncated them anyway.
            cmd.Parameters.Add("@FromDate", SqlDbType.Date).Value = (object)filter.FromDate ?? DBNull.Value;
            cmd.Parameters.Add("@ToDate", SqlDbType.Date).Value = (object)filter.ToDate ?? DBNull.Value;
            cmd.Parameters.Add("@RestrictToCurrentUser", SqlDbType.Bit).Value = false;
            // The user id is read only when a session user exists; otherwise NULL is sent.
            cmd.Parameters.Add("@CurrentUserId", SqlDbType.Int).Value = SessionState._User != null ? (object)SessionState._User.UserId : DBNull.Value;
        }

        /// <summary>
        /// Besides the rules in the comment below: LEFT JOINs keep entries that have no client or
        /// task row, a blank task category reads as 'Uncategorized', and the location filter
        /// compares against the 'Unknown' fallback, so selecting 'Unknown' would match users with
        /// blank addresses.
        /// </summary>
        private string GetReportBaseQuery(string selectStatement)
        {
            // Builds the shared report source for every dashboard query. The caller's SELECT is
            // appended after the CTE, so it must read from TimeSheetReportSource. Hours that are
            // blank or non-numeric count as 0, so '7.5' gives 7.50 and 'abc' gives 0. Chargeable
            // is trimmed and upper-cased before the list test, so ' yes ' counts as chargeable and
            // 'N' does not. A blank status reads as 'Draft' and a blank address as 'Unknown'. The
            // INNER JOIN drops timesheet rows whose user has no ZALREVIA_User row. Dates are cast to
            // date, so @ToDate includes the whole of that day. STRING_SPLIT needs database
            // compatibility level 130 or higher. ID tokens that fail TRY_CONVERT become NULL and
            // match nothing.
            return @"
WITH TimeSheetReportSource AS
(
    SELECT
        ts.ID,
        ts.User_Id AS EmployeeId,
        u.user_name AS EmployeeName,
        ISNULL(NULLIF(u.BusinessAddress, ''), 'Unknown') AS Location,
        ISNULL(NULLIF(ct.ClientTimesheet, ''), CONVERT(varchar(50), ts.Client)) AS ClientName,
        ISNULL(NULLIF(t.TaskCategory, ''), 'Uncategorized') AS TaskCategory,
        ISNULL(NULLIF(t.TaskDescription, ''), 'No task description') AS TaskDescription,
        CAST(ts.TimeSheetDate AS date) AS TimeSheetDate,
        ISNULL(TRY_CONVERT(decimal(10, 2), NULLIF(CONVERT(varchar(50), ts.No_Of_Hours), '')), 0) AS Hours,
        ISNULL(NULLIF(ts.[Status], ''), 'Draft') AS Status,
        CASE
            WHEN UPPER(LTRIM(RTRIM(ISNULL(ts.Chargeable, '')))) IN ('YES', 'Y', 'TRUE', '1', 'CHARGEABLE')
                THEN 1
            ELSE 0
        END AS IsChargeable,
        CASE
            WHEN UPPER(LTRIM(RTRIM(ISNULL(ts.Chargeable, '')))) IN ('YES', 'Y', 'TRUE', '1', 'CHARGEABLE')
                THEN 'Chargeable'
            ELSE 'Non-chargeable'
        END AS ChargeableText,
        ISNULL(ts.[Description], '') AS [Description]
    FROM dbo.ZALREVIA_TimeSheet ts
    INNER JOIN dbo.ZALREVIA_User u ON ts.User_Id = u.user_id
    LEFT JOIN dbo.Zalrevia_ClientTimeSheet ct ON ts.Client = ct.ID
    LEFT JOIN dbo.Zalrevia_Task t ON ts.Task = t.TaskID
    WHERE (@EmployeeIds IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@EmployeeIds, ',') employeeFilter
                WHERE TRY_CONVERT(int, employeeFilter.value) = ts.User_Id
          ))
      AND (@ClientIds IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@ClientIds, ',') clientFilter
                WHERE TRY_CONVERT(int, clientFilter.value) = ts.Client
          ))
      AND (@TaskIds IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@TaskIds, ',') taskFilter
                WHERE TRY_CONVERT(int, taskFilter.value) = ts.Task
          ))
      AND (@Locations IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@Locations, '|') locationFilter
                WHERE LTRIM(RTRIM(locationFilter.value)) = ISNULL(NULLIF(u.BusinessAddress, ''), 'Unknown')
          ))
      AND (@FromDate IS NULL OR CAST(ts.TimeSheetDate AS date) >= @FromDate)
      AND (@ToDate IS NULL OR CAST(ts.TimeSheetDate AS date) <= @ToDate)
      AND (@RestrictToCurrentUser = 0 OR ts.User_Id = @CurrentUserId)
)
" + selectStatement;
        }

        /// <summary>
        /// Returns 0 for a null row, a missing column or a NULL value, so callers never see DBNull.
        /// Other values go through Convert.ToInt32 and throw if they cannot convert.
        /// </summary>
        private int GetIntValue(DataRow row, string columnName)
        {
            if (row == null || !row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToInt32(row[columnName]);
        }

        /// <summary>
        /// Same fallbacks as GetIntValue, but with Convert.ToDecimal for sums of the decimal(10, 2)
        /// hours.
        /// </summary>
        private decimal GetDecimalValue(DataRow row, string columnName)
        {
            if (row == null || !row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value)
            {
                return 0;
            }

            return Convert.ToDecimal(row[columnName]);
        }

        /// <summary>
        /// Gets user ID by email address
        /// </summary>
        /// <param name="email">Email address to search</param>
        /// <returns>User ID as string or null if not found</returns>
        public string GetUserByEmail(string email)
        {
            // An email argument of null is not converted to DBNull, so SqlClient treats @Email as
            // not supplied.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetUserByEmail", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Email", email);

                    conn.Open();
                    // ExecuteScalar gives the first column of the first row, or null when there
                    // are no rows. A NULL value arrives as DBNull, whose ToString is empty, so the
                    // method returns "" rather than null in that case.
                    object result = cmd.ExecuteScalar();
                    return result != null ? result.ToString() : null;
                }
            }           
        }

        /// <summary>
        /// Returns the status text for the user and period, "No Data" when the procedure returns no
        /// row, and "" when the value is NULL.
        /// </summary>
        public string GetTimesheetStatus(long userId, DateTime start, DateTime end)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_FetchStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // AddWithValue infers BigInt for the long id and DateTime for the bounds,
                    // including any time part the caller passes.
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Start", start);
                    cmd.Parameters.AddWithValue("@End", end);

                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    return result != null ? result.ToString() : "No Data";
                }
            }          
        }

        /// <summary>
        /// Returns the user's entries between start and end as a DataTable filled by the adapter,
        /// which opens and closes the connection itself.
        /// </summary>
        public DataTable FetchTimesheetData(long userId, DateTime start, DateTime end)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_FetchData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Start", start);
                    cmd.Parameters.AddWithValue("@End", end);

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        DataTable dataTable = new DataTable();
                        adapter.Fill(dataTable);
                        return dataTable;
                    }
                }
            }           
        }

        /// <summary>
        /// Uses the same key of user, client, project, task and date as GetTimesheetHours and
        /// DeleteTimesheetEntry.
        /// </summary>
        public bool CheckTimesheetEntryExists(long userId, string client, string project, string task, DateTime date)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_CheckExists", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);

                    conn.Open();
                    // The unboxing cast requires the procedure to return an int in the first
                    // column. No row, a NULL, or another numeric type such as bigint makes it
                    // throw.
                    int count = (int)cmd.ExecuteScalar();
                    return count > 0;
                }
            }
        }


        /// <summary>
        /// Writes one entry through sp_Timesheet_SaveEntry. chargeable is sent as an int and
        /// description defaults to "" when null.
        /// </summary>
        public void SaveTimesheetEntry(string employeeId, long userId, string client,
            string project, string task, DateTime date, decimal hours,
            string description, int chargeable, long submittedBy)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_SaveEntry", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    // Client, project and task are passed as given. A C# null is not turned into
                    // DBNull, and SqlClient treats a parameter with a null Value as not supplied.
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);
                    cmd.Parameters.AddWithValue("@Hours", hours);
                    cmd.Parameters.AddWithValue("@Description", description ?? "");
                    cmd.Parameters.AddWithValue("@Chargeable", chargeable);
                    cmd.Parameters.AddWithValue("@SubmittedBy", submittedBy);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }            
        }

        /// <summary>
        /// Deletes by the same five-part key that CheckTimesheetEntryExists tests. No row count is
        /// returned, so callers cannot see whether anything was deleted.
        /// </summary>
        public void DeleteTimesheetEntry(long userId, string client, string project, string task, DateTime date)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_DeleteEntry", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// ids is passed as one string; how it is split into individual ids is up to the procedure.
        /// userId is sent alongside it.
        /// </summary>
        public void DeleteTimesheetByIds(string ids, long userId)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_DeleteByIds", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Ids", ids);
                    cmd.Parameters.AddWithValue("@UserId", userId);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Removes the user's entries between fromDate and toDate through one procedure call. The
        /// bounds keep any time part the caller supplies.
        /// </summary>
        public void DeleteAllTimesheet(long userId, DateTime fromDate, DateTime toDate)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_DeleteAll", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Takes no user id; which users' rows are affected depends entirely on the procedure and
        /// on the client, task and project values.
        /// </summary>
        public void DeleteTimesheetByClientTask(DateTime startDate, DateTime endDate, string client, string task, string project)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_DeleteByClientTask", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Project", project);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        public void SubmitTimesheet(long userId, DateTime startDate, DateTime endDate)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_Submit", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Mirrors SubmitTimesheet with the same parameters against the withdraw procedure.
        /// </summary>
        public void WithdrawTimesheet(long userId, DateTime startDate, DateTime endDate)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_Withdraw", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Returns the row count ExecuteNonQuery reports, which depends on the procedure's own
        /// row-count settings; it is -1 when the procedure suppresses counts.
        /// </summary>
        public int UpdateClientTaskForRange(long userId, string oldClient, string oldTask, string newClient, string newTask, DateTime fromDate, DateTime toDate)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_UpdateClientTask", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@OldClient", oldClient);
                    cmd.Parameters.AddWithValue("@OldTask", oldTask);
                    cmd.Parameters.AddWithValue("@NewClient", newClient);
                    cmd.Parameters.AddWithValue("@NewTask", newTask);
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);

                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Sends NULL when no flag is given and a bit otherwise; the procedure decides what NULL
        /// selects.
        /// </summary>
        public DataTable GetTasksByAdminFlag(bool? isAdministrative = null)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetTasks", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    if (isAdministrative.HasValue)
                        cmd.Parameters.AddWithValue("@IsAdministrative", isAdministrative.Value);
                    else
                        cmd.Parameters.AddWithValue("@IsAdministrative", DBNull.Value);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }           
        }

        /// <summary>
        /// Passes only the user id; favourite marking comes back in the procedure's result set.
        /// </summary>
        public DataTable GetTasksWithFavorites(long userId)
        {
          
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetTasksWithFavorites", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserID", userId);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the holiday rows the procedure finds for the user and date range, unmodified.
        /// </summary>
        public DataTable GetHolidayDates(long userId, DateTime startDate, DateTime endDate)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetHolidayDates", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a table for export from the user's entries between fromDate and toDate.
        /// </summary>
        public DataTable GetTimesheetExportData(long userId, DateTime fromDate, DateTime toDate)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetExportData", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserID", userId);
                    cmd.Parameters.AddWithValue("@FromDate", fromDate);
                    cmd.Parameters.AddWithValue("@ToDate", toDate);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }           
        }

        /// <summary>
        /// Takes no parameters and returns the procedure's full result set.
        /// </summary>
        public DataTable GetActiveClients()
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetActiveClients", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }            
        }

        /// <summary>
        /// Takes the date as text and parses it with DateTime.Parse under the current culture. A
        /// string like "03/04" reads as March 4 or April 3 depending on the culture, and an
        /// unparseable or null string throws before the connection is opened.
        /// </summary>
        public void SaveTimesheetEntryStatic(string client, string task, string timeSheetDate, decimal noOfHours, long submittedBy)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_SaveTimesheetEntry", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@TimeSheetDate", DateTime.Parse(timeSheetDate));
                    cmd.Parameters.AddWithValue("@No_Of_Hours", noOfHours);
                    cmd.Parameters.AddWithValue("@SubmittedBy", submittedBy);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Returns null when there is no row, when the value is NULL (its text is empty), or when
        /// the text is not a whole number; "7.5" gives null, while "8" gives 8.
        /// </summary>
        public int? GetMinHours(long userId)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetMinHours", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_id", userId);

                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    // TryParse on the text form accepts an int from the procedure and also a
                    // numeric string, but not a decimal value with a fraction.
                    if (result != null && int.TryParse(result.ToString(), out int minHours))
                    {
                        return minHours;
                    }
                    return null;
                }
            }           
        }

        /// <summary>
        /// Takes no user id, so any favourite marking in the result comes from the procedure alone.
        /// </summary>
        public DataTable GetAllActiveClientsWithFavorites()
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetAllActiveClientsWithFavorites", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }           
        }

        /// <summary>
        /// Reads the user's running stopwatch, if any; an empty table means the procedure found
        /// none.
        /// </summary>
        public DataTable GetActiveStopwatch(long userId)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Stopwatch_GetActive", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        /// <summary>
        /// The start time comes from the caller rather than from the database clock, so its time
        /// zone is whatever the caller used.
        /// </summary>
        public void StartStopwatch(long userId, string clientName, string taskName, DateTime startDateTime)
        {
          
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Stopwatch_Start", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);
                    cmd.Parameters.AddWithValue("@ClientName", clientName);
                    cmd.Parameters.AddWithValue("@TaskName", taskName);
                    cmd.Parameters.AddWithValue("@StartDateTime", startDateTime);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Only the user id is sent; the procedure decides which running stopwatch to stop and what
        /// time to record.
        /// </summary>
        public void StopStopwatch(long userId)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Stopwatch_Stop", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Returns null when there is no row or the value is NULL, which lets callers tell a
        /// missing entry apart from one with 0 hours.
        /// </summary>
        public decimal? GetTimesheetHours(long userId, string client, string project, string task, DateTime date)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_GetHours", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);

                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                        return Convert.ToDecimal(result);
                    return null;
                }
            }           
        }

        /// <summary>
        /// Updates hours for the entry identified by the five-part key and records submittedBy. No
        /// row count is returned.
        /// </summary>
        public void UpdateTimesheetHours(long userId, string client, string project, string task, DateTime date, decimal newHours, long submittedBy)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_UpdateHours", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);
                    cmd.Parameters.AddWithValue("@NewHours", newHours);
                    cmd.Parameters.AddWithValue("@SubmittedBy", submittedBy);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Takes the same parameters as SaveTimesheetEntry but calls sp_Timesheet_InsertEntry;
        /// which of the two to call depends on what each procedure does with an existing entry.
        /// </summary>
        public void InsertTimesheetEntry(string employeeId, long userId, string client, string project, string task,
           DateTime date, decimal hours, string description, int chargeable, long submittedBy)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_InsertEntry", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);
                    cmd.Parameters.AddWithValue("@Hours", hours);
                    cmd.Parameters.AddWithValue("@Description", description ?? "");
                    cmd.Parameters.AddWithValue("@Chargeable", chargeable);
                    cmd.Parameters.AddWithValue("@SubmittedBy", submittedBy);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
           
        }


        /// <summary>
        /// id is sent as text and type tells the procedure which kind of item to toggle. Calling
        /// twice with the same values flips the favourite back.
        /// </summary>
        public void ToggleFavorite(long userId, string id, string type)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_ToggleFavorite", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserID", userId);
                    cmd.Parameters.AddWithValue("@ID", id);
                    cmd.Parameters.AddWithValue("@Type", type);


                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }



        // ---------------------------------------------------------
        // Expense Claim Methods
        // ---------------------------------------------------------

        public int GetInProgressExpenseClaimCount(long userId, DateTime endDate)
        {
            
            // Returns 0 when the procedure gives no row or NULL; any other value goes through
            // Convert.ToInt32.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_GetInProgressCount", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        return Convert.ToInt32(result);
                    }
                    return 0;
                }
            }           
        }

        public void UpdateExpenseClaimStatusPending(long userId, DateTime endDate)
        {
            
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_UpdateStatusPending", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Bounds the withdrawal by both start and end dates, unlike the pending update, which
        /// takes only an end date.
        /// </summary>
        public void WithdrawExpenseClaims(long userId, DateTime startDate, DateTime endDate)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_Withdraw", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", userId);
                    cmd.Parameters.AddWithValue("@StartDate", startDate);
                    cmd.Parameters.AddWithValue("@EndDate", endDate);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }           
        }

        /// <summary>
        /// Like SaveTimesheetEntry, but it also sends optional start and end times and defaults a
        /// null employeeId to "".
        /// </summary>
        public void SaveTimesheetEntryWithTimestamps(string employeeId, long userId, string client,
           string project, string task, DateTime date, decimal hours,
           string description, int chargeable, long submittedBy, TimeSpan? fromTime, TimeSpan? toTime)
        {
           
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Timesheet_SaveEntryWithTimestamps", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeId ?? "");
                    cmd.Parameters.AddWithValue("@User_ID", userId);
                    cmd.Parameters.AddWithValue("@Client", client);
                    cmd.Parameters.AddWithValue("@Project", project);
                    cmd.Parameters.AddWithValue("@Task", task);
                    cmd.Parameters.AddWithValue("@Date", date);
                    cmd.Parameters.AddWithValue("@Description", description ?? "");
                    // Hours is sent as given and is not derived from fromTime and toTime, so the
                    // caller must keep the two consistent.
                    cmd.Parameters.AddWithValue("@Hours", hours);
                    cmd.Parameters.AddWithValue("@Chargeable", chargeable);
                    cmd.Parameters.AddWithValue("@SubmittedBy", submittedBy);
                    // A missing time is sent as NULL. A present TimeSpan is inferred by
                    // AddWithValue as a SQL time value.
                    cmd.Parameters.AddWithValue("@FromTime", fromTime.HasValue ? (object)fromTime.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@ToTime", toTime.HasValue ? (object)toTime.Value : DBNull.Value);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }            
        }
    }
}
