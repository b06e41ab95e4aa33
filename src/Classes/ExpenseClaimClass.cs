/*
 * Data access for expense claims: it saves and deletes claims and their attached files, moves them
 * through approval states, and feeds a reporting dashboard and several exports. Most methods open
 * their own SqlConnection from the configured connection string and call a stored procedure. The
 * single-claim reads, deletes and approve/reject calls go through a shared Connection field
 * instead, and read results from its DSet property. The dashboard path normalises a filter,
 * prefixes each of six SELECT statements with one filtered CTE over the claim and user tables, and
 * binds the same filter parameters each time. Several calls read the session's current user for
 * the submitter, the manager scope or the report user id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;

namespace ElreDor.Classes
{
    /// <summary>
    /// Inherits InsertErrorlog from ErrorLog, which the catch blocks of the Connection-based
    /// methods call before rethrowing. Each instance holds its own Connection object, so the
    /// DataSet returned by a read belongs to that instance.
    /// </summary>
    public class ExpenseClaimClass : ErrorLog
    {


        /// <summary>
        /// The connection string is read once per instance and reused by every method that builds
        /// its own SqlConnection.
        /// </summary>
        private string connectionString = DbConfig.GetConnectionString();
        /// <summary>
        /// Shared by GetExpenseClaim, GetExpenseClaimById, the two deletes and approve/reject. A
        /// read returns conn.DSet after GetDataSet runs, so two calls on one instance go through
        /// the same object.
        /// </summary>
        private Connection conn = new Connection();


        /// <summary>
        /// Runs the InsertOrUpdateExpenseClaim procedure and returns the claim id it writes to its
        /// output parameter. The optional arguments let callers omit currency, mileage and the
        /// office-paid flag, which then reach the procedure as NULL. The status defaults to
        /// "Pending".
        /// </summary>
        public long InsertOrUpdateExpenseClaim(
    long? id, string userName, string description, string project, DateTime? date,
    string remarks, string totalExpenseAmount, long User_Id, string Project_id, string status = "Pending", string currency = null, decimal? mile = null, bool? isExpenseByOffice = null)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("InsertOrUpdateExpenseClaim", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // Each nullable argument is boxed and coalesced to DBNull.Value, because
                        // AddWithValue with a C# null does not send a SQL NULL. A null id
                        // therefore arrives at the procedure as NULL.
                        cmd.Parameters.AddWithValue("@Id", (object)id ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@UserName", (object)userName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Description", (object)description ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Project", (object)project ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Date", (object)date ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Remarks", (object)remarks ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@TotalExpenseAmount", (object)totalExpenseAmount ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Status", (object)status ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Currency", (object)currency ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Mile", (object)mile ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@IsExpenseByOffice", (object)isExpenseByOffice ?? DBNull.Value);
                        // User_Id is a non-nullable long and is always sent. Project_id is passed
                        // as given, without the DBNull coalescing used above.
                        cmd.Parameters.AddWithValue("@User_Id", User_Id);
                        cmd.Parameters.AddWithValue("@Project_id", Project_id);
                        // The submitter comes from the session user, not from an argument, so this
                        // method needs a logged-in session to run.
                        cmd.Parameters.AddWithValue("@SubmittedBy", SessionState._User.UserId);

                        // The procedure must assign @NewExpenseClaimID. The value is read only
                        // after ExecuteNonQuery has completed.
                        SqlParameter outputIdParam = new SqlParameter("@NewExpenseClaimID", SqlDbType.BigInt) { Direction = ParameterDirection.Output };
                        cmd.Parameters.Add(outputIdParam);

                        conn.Open();
                        cmd.ExecuteNonQuery();

                        // If the procedure leaves the output as NULL, the value is DBNull and this
                        // cast throws InvalidCastException. The catch below wraps that exception
                        // too.
                        return (long)outputIdParam.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including SQL errors and the session lookup, is rethrown as a
                // general Exception with the original kept as InnerException. Nothing is logged
                // here.
                throw new Exception("Error inserting or updating expense claim", ex);
            }
        }





        public long InsertOrUpdateExpenseFile(long? id, long expenseId, string expenseFiles)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("InsertOrUpdateExpenseFile", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Id", (object)id ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@ExpenseId", expenseId);
                        cmd.Parameters.AddWithValue("@ExpenseFiles", (object)expenseFiles ?? DBNull.Value);


                        SqlParameter outputIdParam = new SqlParameter("@NewId", SqlDbType.BigInt) { Direction = ParameterDirection.Output };
                        cmd.Parameters.Add(outputIdParam);

                        conn.Open();
                        cmd.ExecuteNonQuery();

                        return (long)outputIdParam.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error inserting or updating expense file", ex);
            }
        }


        /// <summary>
        /// Returns the claims from GetExpenseClaim as a DataSet. A null User_Id sends NULL, and
        /// what the procedure then returns is up to the procedure.
        /// </summary>
        public DataSet GetExpenseClaim(long? User_Id)
        {
            try
            {

                using (SqlCommand cmd = new SqlCommand("GetExpenseClaim"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The explicit branch makes sure @User_Id is always present, with DBNull
                    // standing in for a missing id.
                    if (User_Id != null)
                    {
                        cmd.Parameters.AddWithValue("@User_Id", User_Id);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@User_Id", DBNull.Value);
                    }
                    // The command has no connection of its own; GetDataSet on the shared field
                    // runs it, and the result is then read from DSet.
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {

                // The error is logged through the ErrorLog base and then rethrown, so callers
                // still see the failure.
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads one claim by its int id through the shared Connection. Errors are logged and
        /// rethrown with `throw;`, which keeps the original stack trace.
        /// </summary>
        public DataSet GetExpenseClaimById(int id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetExpenseClaimById"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@Id", id);

                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {

                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Deletes a single file record by id. The call goes through GetDataSet, and any result set
        /// it returns is ignored.
        /// </summary>
        public void DeleteExpenseFile(int fileId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteExpenseFile"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", fileId);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {

                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Deletes a claim by id through the DeleteExpenseClaim procedure. Whether its file rows
        /// are removed as well is decided inside that procedure.
        /// </summary>
        public void DeleteExpenseClaim(long expenseId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteExpenseClaim"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", expenseId);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {

                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Marks a claim approved. Approve, reject and delete all log and rethrow, so a caller
        /// treats a normal return as success.
        /// </summary>
        public void ApproveExpenseClaim(long expenseId, long? approverId = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("ApproveExpenseClaim"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", expenseId);
                    // Without an approver id the procedure receives NULL. The ternary boxes the
                    // value so both branches are of type object.
                    cmd.Parameters.AddWithValue("@ApproverId", approverId.HasValue ? (object)approverId.Value : DBNull.Value);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {

                InsertErrorlog(ex);
                throw;
            }
        }



        /// <summary>
        /// Rejects a claim and records the reason. rejectReason is passed as given, with no DBNull
        /// coalescing.
        /// </summary>
        public void RejectExpenseClaim(long expenseId, string rejectReason, long? approverId = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("RejectExpenseClaim"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", expenseId);
                    cmd.Parameters.AddWithValue("@RejectReason", rejectReason);
                    cmd.Parameters.AddWithValue("@ApproverId", approverId.HasValue ? (object)approverId.Value : DBNull.Value);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {

                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Returns summary rows for the given status and date range, scoped by manager. Blank or
        /// whitespace status and range become NULL. The parameters are typed NVarChar(50), so
        /// longer strings are cut to 50 characters when sent.
        /// </summary>
        public DataTable GetExpenseSummaryByCurrentHalf(string status, string dateRange = null)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("GetExpenseSummaryByCurrentHalf", conn))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;


                // IsNullOrWhiteSpace is used here, so a value made only of spaces counts as "no
                // filter".
                cmd.Parameters.Add("@Status", System.Data.SqlDbType.NVarChar, 50).Value =
                    string.IsNullOrWhiteSpace(status) ? (object)DBNull.Value : status;

                // Add the DateRange parameter
                cmd.Parameters.Add("@dateRange", System.Data.SqlDbType.NVarChar, 50).Value =
                    string.IsNullOrWhiteSpace(dateRange) ? (object)DBNull.Value : dateRange;

                // Add ManagerID only if not Admin
                if (!string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase))
                {
                    // For any role other than Admin, compared case-insensitively, the session
                    // user's id is sent as @ManagerID. The Int type means the value has to fit in
                    // 32 bits.
                    cmd.Parameters.Add("@ManagerID", System.Data.SqlDbType.Int).Value = SessionState._User.UserId;
                }
                else
                {
                    // Admins get NULL as @ManagerID, so the procedure receives no manager id to
                    // filter on.
                    cmd.Parameters.Add("@ManagerID", System.Data.SqlDbType.Int).Value = DBNull.Value;
                }

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }



        /// <summary>
        /// Returns claim detail rows filtered by employee, status, currency and date range. Empty
        /// strings become NULL, but whitespace-only strings are sent as they are, unlike in the
        /// summary method.
        /// </summary>
        public DataTable GetExpenseClaimDetailsByFilters(string employeeID, string status, string dateRange,string Currency)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("GetExpenseClaimDetailsByFilters", conn))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@EmployeeID", string.IsNullOrEmpty(employeeID) ? (object)DBNull.Value : employeeID);
                cmd.Parameters.AddWithValue("@Status", string.IsNullOrEmpty(status) ? (object)DBNull.Value : status);
                cmd.Parameters.AddWithValue("@Currency", string.IsNullOrEmpty(Currency) ? (object)DBNull.Value : Currency);

                if (!string.IsNullOrEmpty(dateRange))
                {
                    // The range is split on '-' only to check its shape. The whole original string
                    // is what gets sent.
                    string[] dates = dateRange.Split('-');
                    // Only a value with exactly one hyphen passes. For example, "A - B" splits
                    // into 2 parts and is sent unchanged, while a range whose dates contain
                    // hyphens splits into more parts and becomes NULL.
                    if (dates.Length == 2)
                    {
                        cmd.Parameters.AddWithValue("@DateRange", dateRange);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@DateRange", DBNull.Value);
                    }
                }
                else
                {
                    cmd.Parameters.AddWithValue("@DateRange", DBNull.Value);
                }
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt;
            }
        }
        /// <summary>
        /// Bulk status update for one employee and date range through UpdateExpenseClaimStatus. It
        /// returns true whenever ExecuteNonQuery does not throw, however many rows it reports.
        /// </summary>
        public bool UpdateExpenseClaimStatus(string employeeID, string dateRange, string Status, string RejectionReason = "", long? approverId = null)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("UpdateExpenseClaimStatus", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@EmployeeID", string.IsNullOrEmpty(employeeID) ? (object)DBNull.Value : employeeID);
                cmd.Parameters.AddWithValue("@DateRange", string.IsNullOrEmpty(dateRange) ? (object)DBNull.Value : dateRange);
                cmd.Parameters.AddWithValue("@Status", string.IsNullOrEmpty(Status) ? (object)DBNull.Value : Status);
                // RejectionReason defaults to "" and empty becomes NULL, so approvals carry no
                // reason.
                cmd.Parameters.AddWithValue("@RejectionReason", string.IsNullOrEmpty(RejectionReason) ? (object)DBNull.Value : RejectionReason);
                cmd.Parameters.AddWithValue("@ApproverId", approverId.HasValue ? (object)approverId.Value : DBNull.Value);
                conn.Open();
                int rowsAffected = cmd.ExecuteNonQuery();
                conn.Close();
                return true;
            }

        }

        /// <summary>
        /// Builds the whole dashboard from one filter. Each of the six parts runs its own query on
        /// its own connection, so the parts are not read from a single snapshot.
        /// </summary>
        public ExpenseDashboardData GetDashboardData(ExpenseReportFilter filter)
        {
            // Normalising here changes the caller's filter object in place: it becomes day-only,
            // and From and To are swapped if they are reversed. A null filter is replaced by an
            // empty one.
            filter = NormalizeFilter(filter);
            return new ExpenseDashboardData
            {
                Summary = GetDashboardSummary(filter),
                StatusBreakdown = GetStatusBreakdown(filter),
                ProjectBreakdown = GetProjectBreakdown(filter),
                CurrencyBreakdown = GetCurrencyBreakdown(filter),
                DailyTrend = GetDailyTrend(filter),
                DetailTable = GetDashboardDetailTable(filter)
            };
        }

        /// <summary>
        /// The four lookup lists below call parameterless procedures. Their rows are meant for
        /// BindListControl, which expects "Text" and "Value" columns.
        /// </summary>
        public DataTable GetExpenseReportEmployees()
        {
            return ExecuteReportProcDataTable("sp_ExpenseClaim_GetReportEmployees");
        }

        public DataTable GetExpenseReportProjects()
        {
            return ExecuteReportProcDataTable("sp_ExpenseClaim_GetReportProjects");
        }

        public DataTable GetExpenseReportCategories()
        {
            return ExecuteReportProcDataTable("sp_ExpenseClaim_GetReportCategories");
        }

        public DataTable GetExpenseReportCurrencies()
        {
            return ExecuteReportProcDataTable("sp_ExpenseClaim_GetReportCurrencies");
        }

        /// <summary>
        /// Shared runner for parameterless report procedures. It returns a DataTable filled by
        /// SqlDataAdapter, which opens and closes the connection by itself.
        /// </summary>
        private DataTable ExecuteReportProcDataTable(string procName)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(procName, conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Binds a list control to a table with "Text" and "Value" columns. A null control is
        /// silently ignored.
        /// </summary>
        public void BindListControl(ListControl control, DataTable data)
        {
            if (control == null)
            {
                return;
            }

            // Existing items are cleared first so rebinding does not add entries to the old list.
            control.Items.Clear();
            control.DataSource = data;
            control.DataTextField = "Text";
            control.DataValueField = "Value";
            control.DataBind();
        }

        /// <summary>
        /// Makes the filter consistent before its values are bound. It is idempotent, so calling it
        /// again from ApplyReportParameters has no further effect.
        /// </summary>
        private ExpenseReportFilter NormalizeFilter(ExpenseReportFilter filter)
        {
            filter = filter ?? new ExpenseReportFilter();

            // Dropping the time part matters because the SQL compares dates with the time removed;
            // a From value of 15:30 becomes midnight of the same day.
            if (filter.FromDate.HasValue)
            {
                filter.FromDate = filter.FromDate.Value.Date;
            }

            if (filter.ToDate.HasValue)
            {
                filter.ToDate = filter.ToDate.Value.Date;
            }

            // A reversed range is swapped rather than rejected. For example, From day 10 and To
            // day 1 become From day 1 and To day 10.
            if (filter.FromDate.HasValue && filter.ToDate.HasValue && filter.FromDate.Value > filter.ToDate.Value)
            {
                var swap = filter.FromDate;
                filter.FromDate = filter.ToDate;
                filter.ToDate = swap;
            }

            return filter;
        }

        /// <summary>
        /// Headline totals over the filtered source. Status is counted by exact values 'Approved',
        /// 'Pending' and 'Rejected'; other status values count toward TotalEntries only.
        /// </summary>
        private ExpenseDashboardSummary GetDashboardSummary(ExpenseReportFilter filter)
        {
            const string query = @"
SELECT
    COUNT(*) AS TotalEntries,
    ISNULL(SUM(Amount), 0) AS TotalAmount,
    SUM(CASE WHEN Status = 'Approved' THEN 1 ELSE 0 END) AS ApprovedEntries,
    SUM(CASE WHEN Status = 'Pending' THEN 1 ELSE 0 END) AS PendingEntries,
    SUM(CASE WHEN Status = 'Rejected' THEN 1 ELSE 0 END) AS RejectedEntries
FROM ExpenseReportSource;";

            var table = ExecuteReportDataTable(GetReportBaseQuery(query), filter);
            // With no rows, a blank row from NewRow is used. Its DBNull cells read as 0 through
            // the helpers, so the summary is all zeros instead of failing.
            var row = table.Rows.Count > 0 ? table.Rows[0] : table.NewRow();

            return new ExpenseDashboardSummary
            {
                TotalEntries = GetIntValue(row, "TotalEntries"),
                TotalAmount = GetDecimalValue(row, "TotalAmount"),
                ApprovedEntries = GetIntValue(row, "ApprovedEntries"),
                PendingEntries = GetIntValue(row, "PendingEntries"),
                RejectedEntries = GetIntValue(row, "RejectedEntries")
            };
        }

        /// <summary>
        /// Despite the method name, this groups by CategoryDescription, which is the claim
        /// description or 'Uncategorized'. Rows are ordered by summed amount, highest first, with
        /// ties ordered by label.
        /// </summary>
        private List<ExpenseChartItem> GetStatusBreakdown(ExpenseReportFilter filter)
        {
            const string query = @"
SELECT
    CategoryDescription AS Label,
    COUNT(*) AS ItemCount,
    ISNULL(SUM(Amount), 0) AS MetricValue
FROM ExpenseReportSource
GROUP BY CategoryDescription
ORDER BY MetricValue DESC, Label;";

            return MapChartItems(ExecuteReportDataTable(GetReportBaseQuery(query), filter));
        }

        /// <summary>
        /// Same shape as the category breakdown, but grouped by project name and limited to the 8
        /// projects with the largest totals. Blank projects appear as 'Unspecified'.
        /// </summary>
        private List<ExpenseChartItem> GetProjectBreakdown(ExpenseReportFilter filter)
        {
            const string query = @"
SELECT TOP (8)
    ProjectName AS Label,
    COUNT(*) AS ItemCount,
    ISNULL(SUM(Amount), 0) AS MetricValue
FROM ExpenseReportSource
GROUP BY ProjectName
ORDER BY MetricValue DESC, Label;";

            return MapChartItems(ExecuteReportDataTable(GetReportBaseQuery(query), filter));
        }

        /// <summary>
        /// Top 8 currencies by summed amount. Blank currencies are grouped under 'Unknown'.
        /// </summary>
        private List<ExpenseChartItem> GetCurrencyBreakdown(ExpenseReportFilter filter)
        {
            const string query = @"
SELECT TOP (8)
    Currency AS Label,
    COUNT(*) AS ItemCount,
    ISNULL(SUM(Amount), 0) AS MetricValue
FROM ExpenseReportSource
GROUP BY Currency
ORDER BY MetricValue DESC, Label;";

            return MapChartItems(ExecuteReportDataTable(GetReportBaseQuery(query), filter));
        }

        /// <summary>
        /// One trend point per day, each holding every employee's total for that day. Style 23
        /// formats dates as yyyy-mm-dd, so ordering by the text label also sorts by date.
        /// </summary>
        private List<ExpenseTrendPoint> GetDailyTrend(ExpenseReportFilter filter)
        {
            const string query = @"
SELECT
    CONVERT(varchar(10), ExpenseDate, 23) AS TrendDate,
    EmployeeName,
    ISNULL(SUM(Amount), 0) AS MetricValue
FROM ExpenseReportSource
GROUP BY ExpenseDate, EmployeeName
ORDER BY ExpenseDate, EmployeeName;";

            var table = ExecuteReportDataTable(GetReportBaseQuery(query), filter);
            // The SQL returns one row per date and employee, and LINQ regroups them by the date
            // string. For example, rows (d, X, 10) and (d, Y, 25) give one point d with Y 25
            // first, then X 10.
            var groupedByDate = table.AsEnumerable()
                .GroupBy(row => Convert.ToString(row["TrendDate"]))
                .Select(group => new ExpenseTrendPoint
                {
                    Label = group.Key,
                    Employees = group.Select(row => new ExpenseTrendEmployee
                    {
                        Name = Convert.ToString(row["EmployeeName"]),
                        Amount = GetDecimalValue(row, "MetricValue")
                    })
                    .OrderByDescending(item => item.Amount)
                    .ToList()
                })
                .Select(point =>
                {
                    // The day's Value is the sum of its employees' amounts, 35 in the example
                    // above. It is set after grouping because the sum needs the built list.
                    point.Value = point.Employees.Sum(item => item.Amount);
                    return point;
                })
                .OrderBy(point => point.Label)
                .ToList();

            return groupedByDate;
        }

        /// <summary>
        /// Row-level detail for the dashboard grid, newest date first, with ID as the tie-breaker.
        /// Columns are renamed here, for example Amount becomes TotalExpenseAmount, so the grid
        /// binds to these names.
        /// </summary>
        private DataTable GetDashboardDetailTable(ExpenseReportFilter filter)
        {
            const string query = @"
SELECT 
    ID,
    [Expense By],
    EmployeeName,
    ProjectName AS Project,
    ExpenseDate,
    Amount AS TotalExpenseAmount,
    Currency,
    Status,
    CategoryDescription,
    Description,
    Remarks
FROM ExpenseReportSource
ORDER BY ExpenseDate DESC, ID DESC;";

            return ExecuteReportDataTable(GetReportBaseQuery(query), filter);
        }

        /// <summary>
        /// Turns Label, ItemCount and MetricValue rows into chart items. Missing or NULL numbers
        /// become 0 through the helpers.
        /// </summary>
        private List<ExpenseChartItem> MapChartItems(DataTable table)
        {
            return table.AsEnumerable()
                .Select(row => new ExpenseChartItem
                {
                    Label = Convert.ToString(row["Label"]),
                    Count = GetIntValue(row, "ItemCount"),
                    Value = GetDecimalValue(row, "MetricValue")
                })
                .ToList();
        }

        /// <summary>
        /// Runs a CTE-prefixed report query as text SQL. The default CommandType is Text, and every
        /// filter value goes through parameters, not string concatenation.
        /// </summary>
        private DataTable ExecuteReportDataTable(string query, ExpenseReportFilter filter)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                ApplyReportParameters(cmd, filter);
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Binds the eight parameters that GetReportBaseQuery's CTE refers to. All of them must be
        /// added, or the query fails on an undeclared variable.
        /// </summary>
        private void ApplyReportParameters(SqlCommand cmd, ExpenseReportFilter filter)
        {
            filter = NormalizeFilter(filter);

            // Employee ids are joined with ',' and split again in SQL. An entry that does not
            // convert to int matches no claim. An empty or null list becomes NULL, which means
            // "all employees".
            cmd.Parameters.Add("@EmployeeIds", SqlDbType.NVarChar, -1).Value =
                filter.EmployeeIds != null && filter.EmployeeIds.Any() ? (object)string.Join(",", filter.EmployeeIds) : DBNull.Value;
            // Projects, categories and currencies use '|' as the separator, so "A" and "B" become
            // "A|B". Values are trimmed in SQL, but a name that itself contains '|' would be split
            // apart.
            cmd.Parameters.Add("@Projects", SqlDbType.NVarChar, -1).Value =
                filter.Projects != null && filter.Projects.Any() ? (object)string.Join("|", filter.Projects) : DBNull.Value;
            cmd.Parameters.Add("@Categories", SqlDbType.NVarChar, -1).Value =
                filter.Categories != null && filter.Categories.Any() ? (object)string.Join("|", filter.Categories) : DBNull.Value;
            cmd.Parameters.Add("@Currencies", SqlDbType.NVarChar, -1).Value =
                filter.Currencies != null && filter.Currencies.Any() ? (object)string.Join("|", filter.Currencies) : DBNull.Value;
            // The bounds are day-only after normalising and inclusive on both ends. A missing
            // bound is NULL, which leaves that side open.
            cmd.Parameters.Add("@FromDate", SqlDbType.Date).Value = (object)filter.FromDate ?? DBNull.Value;
            cmd.Parameters.Add("@ToDate", SqlDbType.Date).Value = (object)filter.ToDate ?? DBNull.Value;
            // This is always false, so the last CTE condition lets every row through, whatever
            // @CurrentUserId holds.
            cmd.Parameters.Add("@RestrictToCurrentUser", SqlDbType.Bit).Value = false;
            // Without a session user the parameter is NULL, which leaves the query unaffected
            // while the restriction flag is off.
            cmd.Parameters.Add("@CurrentUserId", SqlDbType.Int).Value = SessionState._User != null ? (object)SessionState._User.UserId : DBNull.Value;
        }

        /// <summary>
        /// Places the given SELECT after a CTE named ExpenseReportSource, so each dashboard query
        /// reads the same filtered, cleaned-up rows.
        /// </summary>
        private string GetReportBaseQuery(string selectStatement)
        {
            // Blank project, currency, status and description become 'Unspecified', 'Unknown',
            // 'Pending' and 'Uncategorized'. The filter clauses compare against those same
            // substitutes, so choosing 'Unspecified' finds claims whose project is blank. Amount
            // text that cannot convert to decimal(18,2), or that is empty, counts as 0.
            return @"
WITH ExpenseReportSource AS
(
    SELECT
        ec.Id AS ID,
        (CASE WHEN ec.IsExpenseByOffice = 1 THEN 'Corporate Card' ELSE 'Personal Card' END) AS [Expense By],
        ec.User_Id AS EmployeeId,
        u.user_name AS EmployeeName,
        ISNULL(NULLIF(ec.Project, ''), 'Unspecified') AS ProjectName,
        CAST(ec.[Date] AS date) AS ExpenseDate,
        ISNULL(NULLIF(ec.Currency, ''), 'Unknown') AS Currency,
        ISNULL(NULLIF(ec.Status, ''), 'Pending') AS Status,
        ISNULL(ec.Description, '') AS Description,
        ISNULL(NULLIF(ec.Description, ''), 'Uncategorized') AS CategoryDescription,
        ISNULL(ec.Remarks, '') AS Remarks,
        ISNULL(TRY_CONVERT(decimal(18, 2), NULLIF(CONVERT(varchar(50), ec.TotalExpenseAmount), '')), 0) AS Amount
    FROM dbo.ZALREVIA_Expense_Claim ec
    INNER JOIN dbo.ZALREVIA_User u ON ec.User_Id = u.user_id
    WHERE (@EmployeeIds IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@EmployeeIds, ',') employeeFilter
                WHERE TRY_CONVERT(int, employeeFilter.value) = ec.User_Id
          ))
      AND (@Projects IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@Projects, '|') projectFilter
                WHERE LTRIM(RTRIM(projectFilter.value)) = ISNULL(NULLIF(ec.Project, ''), 'Unspecified')
          ))
      AND (@Categories IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@Categories, '|') categoryFilter
                WHERE LTRIM(RTRIM(categoryFilter.value)) = ISNULL(NULLIF(ec.Description, ''), 'Uncategorized')
          ))
      AND (@Currencies IS NULL OR EXISTS (
                SELECT 1
                FROM STRING_SPLIT(@Currencies, '|') currencyFilter
                WHERE LTRIM(RTRIM(currencyFilter.value)) = ISNULL(NULLIF(ec.Currency, ''), 'Unknown')
          ))
      AND (@FromDate IS NULL OR CAST(ec.[Date] AS date) >= @FromDate)
      AND (@ToDate IS NULL OR CAST(ec.[Date] AS date) <= @ToDate)
      AND (@RestrictToCurrentUser = 0 OR ec.User_Id = @CurrentUserId)
)
" + selectStatement;
        }

        /// <summary>
        /// Returns 0 for a null row, an absent column or DBNull, so a query that lacks a column
        /// still works. Values that are present go through Convert.ToInt32 and can throw if they
        /// don't convert.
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
        /// Decimal version of GetIntValue with the same rules, returning 0m.
        /// </summary>
        private decimal GetDecimalValue(DataRow row, string columnName)
        {
            if (row == null || !row.Table.Columns.Contains(columnName) || row[columnName] == DBNull.Value)
            {
                return 0m;
            }

            return Convert.ToDecimal(row[columnName]);
        }

        /// <summary>
        /// Unfiltered export between two dates through a stored procedure. Both dates are always
        /// sent as DateTime, so a default DateTime is sent as its value, not as NULL.
        /// </summary>
        public DataTable ExportExpenseDetailsByDateRange(DateTime date1, DateTime date2)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_ExportByDateRange", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Date1", SqlDbType.DateTime).Value = date1;
                cmd.Parameters.Add("@Date2", SqlDbType.DateTime).Value = date2;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }


        public DataTable ExportExpenseDetailsByDateRange(DateTime date1, DateTime date2, string status)
        {
            // A range counts as absent only when both dates are DateTime.MinValue. If only one is
            // MinValue, both are still sent as they are.
            bool hasDates = !(date1 == DateTime.MinValue && date2 == DateTime.MinValue);

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_ExportByDateRangeWithStatus", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // With no range, both bounds go as NULL, so the procedure receives no date limit;
                // the status filter still applies.
                cmd.Parameters.Add("@Date1", SqlDbType.DateTime).Value = hasDates ? (object)date1 : DBNull.Value;
                cmd.Parameters.Add("@Date2", SqlDbType.DateTime).Value = hasDates ? (object)date2 : DBNull.Value;
                cmd.Parameters.Add("@Status", SqlDbType.NVarChar, 50).Value = string.IsNullOrWhiteSpace(status) ? (object)DBNull.Value : status;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }


        // Includes files for the specific user
        public DataTable ExportUserExpenseDetailsWithFiles(DateTime date1, DateTime date2, string userId)
        {
            // Export for one user, including file details. Both dates are always sent, and a blank
            // userId becomes NULL.
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_ExportUserWithFiles", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Date1", SqlDbType.DateTime).Value = date1;
                cmd.Parameters.Add("@Date2", SqlDbType.DateTime).Value = date2;
                // Handle userId null case
                if (string.IsNullOrWhiteSpace(userId))
                    cmd.Parameters.Add("@UserId", SqlDbType.BigInt).Value = DBNull.Value;
                else
                    cmd.Parameters.Add("@UserId", SqlDbType.BigInt).Value = Convert.ToInt64(userId);
                // A userId that isn't numeric makes Convert.ToInt64 throw FormatException before
                // the query runs.
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }


        /// <summary>
        /// Same as the overload above plus a status, trimmed to "no filter" when it is blank or
        /// whitespace.
        /// </summary>
        public DataTable ExportUserExpenseDetailsWithFiles(DateTime date1, DateTime date2, string userId, string status)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_ExportUserWithFilesWithStatus", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Date1", SqlDbType.DateTime).Value = date1;
                cmd.Parameters.Add("@Date2", SqlDbType.DateTime).Value = date2;
                // Handle userId null case
                if (string.IsNullOrWhiteSpace(userId))
                    cmd.Parameters.Add("@UserId", SqlDbType.BigInt).Value = DBNull.Value;
                else
                    cmd.Parameters.Add("@UserId", SqlDbType.BigInt).Value = Convert.ToInt64(userId);

                // Status is NVarChar(50), the same size as in the other status exports.
                cmd.Parameters.Add("@Status", SqlDbType.NVarChar, 50).Value = string.IsNullOrWhiteSpace(status) ? (object)DBNull.Value : status;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }



        // Export expense details with files
        public DataTable ExportExpenseDetailsWithFilesByDateRange(DateTime date1, DateTime date2)
        {
            // Exports all users' claims with file details for the given dates. Both bounds are
            // always sent, as in the plain date export.
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_ExportWithFilesByDateRange", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Date1", SqlDbType.DateTime).Value = date1;
                cmd.Parameters.Add("@Date2", SqlDbType.DateTime).Value = date2;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Status-aware version of the with-files export. It uses the same both-MinValue rule to
        /// mean "no date range".
        /// </summary>
        public DataTable ExportExpenseDetailsWithFilesByDateRange(DateTime date1, DateTime date2, string status)
        {
            // For example, passing default(DateTime) for both dates sends NULL for both bounds
            // while still applying the status filter.
            bool hasDates = !(date1 == DateTime.MinValue && date2 == DateTime.MinValue);

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_ExpenseClaim_ExportWithFilesByDateRangeWithStatus", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Date1", SqlDbType.DateTime).Value = hasDates ? (object)date1 : DBNull.Value;
                cmd.Parameters.Add("@Date2", SqlDbType.DateTime).Value = hasDates ? (object)date2 : DBNull.Value;
                cmd.Parameters.Add("@Status", SqlDbType.NVarChar, 50).Value = string.IsNullOrWhiteSpace(status) ? (object)DBNull.Value : status;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    adapter.Fill(dt);
                    return dt;
                }
            }
        }

    }
}
