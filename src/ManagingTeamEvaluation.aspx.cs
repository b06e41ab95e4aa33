/*
 * Shows a signed-in user a grid of employees' mid-year and year-end evaluations, and sends the
 * user to login when the session has no user or no role. On first load the employee drop-down is
 * filled, then BindRepeater fetches rows through the evaluation class. Users in the Admin role get
 * the admin query; any other role gets a manager query scoped to the session user's id. For
 * admins, each row is split into one row per assigned evaluator, with that evaluator's status read
 * from the database over one shared connection and cached; display-name and CSS-class columns are
 * then added before binding. The protected helpers are called from the markup for each repeater
 * item and read columns through SafeGetString and SafeGetLong, so a missing column gives empty
 * text or zero instead of an exception.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public class ManagingTeamEvaluation : Page
    {
        private const string ContactsSessionKey = "Contacts";

        /// <summary>
        /// Server controls declared in the markup: ddlEmployee and the two date boxes supply the
        /// filters BindRepeater reads, and Repeater1 receives the final table.
        /// </summary>
        protected Label lblProjectLead;
        protected DropDownList ddlEmployee;
        protected Label lblStart;
        protected TextBox txtStartDate;
        protected Label lblEnd;
        protected TextBox txtEndDate;
        protected HtmlGenericControl DivError;
        protected Repeater Repeater1;

        /// <summary>
        /// Session user's id as text for markup expressions; gives "0" when there is no user, since
        /// the null-conditional access avoids throwing.
        /// </summary>
        protected string CurrentUserId => SessionState._User?.UserId.ToString() ?? "0";

        protected void Page_Load(object sender, EventArgs e)
        {
            // A user object with an empty role is treated like no user, because the role decides
            // which query BindRepeater runs.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // Passing true ends the request here, so nothing below runs for an anonymous
                // visitor.
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // The loader is shown before any binding; BindRepeater hides it again after the
            // repeater is filled.
            PageLoaderHelper.ShowPageLoader(this);
            // The drop-down and grid are built on the first request only, and postbacks do not
            // rebind here; the drop-down must be filled before BindRepeater reads its selected
            // value.
            if (!IsPostBack)
            {
                FirstPos();
                BindRepeater();
            }
        }

        private void BindRepeater()
        {
            try
            {
                // Selected employee id as text, passed unchanged to whichever query runs,
                // including the placeholder's value when nothing was picked.
                string TeamMember = ddlEmployee.SelectedValue;

                // An empty box means no bound on that side. DateTime.Parse uses the server's
                // current culture, so "03/04/2024" may read as March 4 or April 3, and unparseable
                // text throws into the catch below.
                DateTime? StartDate = !string.IsNullOrEmpty(txtStartDate.Text) ? DateTime.Parse(txtStartDate.Text) : (DateTime?)null;
                DateTime? EndDate = !string.IsNullOrEmpty(txtEndDate.Text) ? DateTime.Parse(txtEndDate.Text) : (DateTime?)null;
                DataSet ds;

                // The role comparison ignores case, so "admin" and "ADMIN" both get the unscoped
                // admin query; every other role runs the manager query filtered by the session
                // user's id.
                if (string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase))
                {
                    ds = _EvaluationClass.GetEmployeeEvaluationsForAdmin(TeamMember, StartDate, EndDate);
                }
                else
                {
                    ds = _EvaluationClass.GetEmployeeEvaluationsForManager(SessionState._User.UserId, TeamMember, StartDate, EndDate);
                }

                // things to do for both Admin and Manager 
                if (ds != null && ds.Tables.Count > 0)
                {
                    bool isAdmin = string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase);
                    DataTable processedTable = ds.Tables[0];
                    
                    // Only admins get one row per evaluator; manager rows are kept as the query
                    // returned them.
                    if (isAdmin)
                    {
                        processedTable = ExpandRowsPerEvaluatorForAdmin(processedTable);
                        // The old table is removed before the expanded one is added because the
                        // expanded table carries the same TableName, and a DataSet rejects two
                        // tables with one name.
                        ds.Tables.RemoveAt(0);
                        ds.Tables.Add(processedTable);
                    }
                    
                    // Combine Mid-Year and Year-End evaluator columns and classes
                    EnsureCombinedMidYearYearEndColumns(processedTable, SessionState._User.UserId, isAdmin);
                }

                // Binding comes after the column additions so markup expressions can read
                // EvaluatorDisplay and the two assessment class columns.
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                // Any failure in parsing, querying or expanding is logged and shown as a generic
                // toast, and the repeater is not bound on that path.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Turns each source row into one row per evaluator assigned to its evaluation, adding
        /// EvaluatorID, EvaluatorDisplay and both per-evaluator status columns. The evaluator list
        /// comes from the mid-year id when it is positive, else from the year-end id, and the same
        /// evaluator ids are used to read status for both evaluations. Example: a row with
        /// MidEvaluationID 42, YearEndEvaluationID 57 and evaluators 7 and 9 becomes two rows, each
        /// with its own status pair from keys 42:7/57:7 and 42:9/57:9.
        /// </summary>
        private DataTable ExpandRowsPerEvaluatorForAdmin(DataTable baseTable)
        {
            if (baseTable == null)
                return baseTable;

            // Clone copies the schema only, so the source table stays untouched and rows are added
            // one by one.
            DataTable result = baseTable.Clone();

            if (!result.Columns.Contains("EvaluatorID"))
                result.Columns.Add("EvaluatorID", typeof(long));
            if (!result.Columns.Contains("EvaluatorDisplay"))
                result.Columns.Add("EvaluatorDisplay", typeof(string));
            if (!result.Columns.Contains("MidEvaluatorStatus"))
                result.Columns.Add("MidEvaluatorStatus", typeof(string));
            if (!result.Columns.Contains("YearEndEvaluatorStatus"))
                result.Columns.Add("YearEndEvaluatorStatus", typeof(string));

            string connStr = DbConfig.GetConnectionString();

            // One connection is opened for the whole loop and shared by every status lookup,
            // instead of opening one per row.
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                // cache evaluators per evaluationId, and cache status per (evaluationId, evaluatorId) to avoid repeated SQL
                var evaluatorsCache = new Dictionary<long, List<Tuple<long, string, string, string>>>();
                // Status keys are "evaluationId:evaluatorId" strings, for example "42:7", so
                // mid-year and year-end lookups for the same evaluator get separate entries.
                var statusCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                foreach (DataRow srcRow in baseTable.Rows)
                {
                    if (srcRow == null) continue;

                    long midId = 0, yearId = 0;
                    // A missing column, DBNull or unparseable text all leave the id at 0, which
                    // below means "no such evaluation".
                    if (baseTable.Columns.Contains("MidEvaluationID") && srcRow["MidEvaluationID"] != DBNull.Value)
                        long.TryParse(Convert.ToString(srcRow["MidEvaluationID"], CultureInfo.InvariantCulture), out midId);
                    if (baseTable.Columns.Contains("YearEndEvaluationID") && srcRow["YearEndEvaluationID"] != DBNull.Value)
                        long.TryParse(Convert.ToString(srcRow["YearEndEvaluationID"], CultureInfo.InvariantCulture), out yearId);

                    // The mid-year id wins when both exist; for example, mid 0 and year 57 gives
                    // 57.
                    long evaluationId = midId > 0 ? midId : yearId;

                    // If no evaluation id, just copy row once
                    if (evaluationId <= 0)
                    {
                        DataRow copyRow = result.NewRow();
                        // The source ItemArray has no values for columns appended above, so those
                        // are not filled on a copied row.
                        copyRow.ItemArray = srcRow.ItemArray;
                        result.Rows.Add(copyRow);
                        continue;
                    }

                    List<Tuple<long, string, string, string>> evaluators;
                    // Caching by evaluation id means rows sharing an evaluation cost a single
                    // evaluator query.
                    if (!evaluatorsCache.TryGetValue(evaluationId, out evaluators))
                    {
                        try
                        {
                            // A failing or null lookup becomes an empty list, and that empty
                            // result is cached too, so the row is copied once instead of aborting
                            // the whole grid.
                            evaluators = _EvaluationClass.GetEvaluationEvaluators((int)evaluationId) ?? new List<Tuple<long, string, string, string>>();
                        }
                        catch
                        {
                            evaluators = new List<Tuple<long, string, string, string>>();
                        }
                        evaluatorsCache[evaluationId] = evaluators;
                    }

                    if (evaluators == null || evaluators.Count == 0)
                    {
                        // no evaluators, copy base row
                        DataRow copyRow = result.NewRow();
                        copyRow.ItemArray = srcRow.ItemArray;
                        result.Rows.Add(copyRow);
                        continue;
                    }

                    foreach (var ev in evaluators)
                    {
                        long evId = ev.Item1;
                        string evName = ev.Item2 ?? string.Empty;

                        DataRow newRow = result.NewRow();
                        // Each evaluator row starts as a full copy of the source row, then gets
                        // its own evaluator id and name.
                        newRow.ItemArray = srcRow.ItemArray;

                        newRow["EvaluatorID"] = evId;
                        newRow["EvaluatorDisplay"] = evName;

                        // Populate status for each evaluation (MidYear or YearEnd) for this evaluator
                        if (midId > 0 && evId > 0)
                        {
                            string keyMid = $"{midId}:{evId}";
                            string cachedMid;
                            if (!statusCache.TryGetValue(keyMid, out cachedMid))
                            {
                                cachedMid = GetEvaluatorStatus(conn, midId, evId);
                                // A null status is stored as empty so both the cache-hit path and
                                // the assignment below read the same value.
                                statusCache[keyMid] = cachedMid ?? string.Empty;
                            }
                            newRow["MidEvaluatorStatus"] = statusCache[keyMid];
                        }

                        if (yearId > 0 && evId > 0)
                        {
                            string keyYear = $"{yearId}:{evId}";
                            string cachedYear;
                            if (!statusCache.TryGetValue(keyYear, out cachedYear))
                            {
                                cachedYear = GetEvaluatorStatus(conn, yearId, evId);
                                statusCache[keyYear] = cachedYear ?? string.Empty;
                            }
                            newRow["YearEndEvaluatorStatus"] = statusCache[keyYear];
                        }

                        result.Rows.Add(newRow);
                    }
                }
            }

            // Keeping the source table name lets the result take the original's place in the
            // DataSet under the same name.
            result.TableName = baseTable.TableName;
            return result;
        }

        /// <summary>
        /// Adds EmployeeAssessmentStatus and a matching CSS class to each row whose EvaluationID
        /// parses. The status is the evaluator's own status for that evaluation, using the row's
        /// EvaluatorID when present and the evaluatorId argument otherwise; when that is blank, the
        /// row's overall Status is used. A table without EvaluationID gets the two columns left
        /// empty.
        /// </summary>
        private void EnsureEmployeeAssessmentStatusColumns(DataTable table, long evaluatorId)
        {
            if (table == null)
                return;

            if (!table.Columns.Contains("EmployeeAssessmentStatus"))
                table.Columns.Add("EmployeeAssessmentStatus", typeof(string));

            if (!table.Columns.Contains("EmployeeAssessmentClass"))
                table.Columns.Add("EmployeeAssessmentClass", typeof(string));

            if (!table.Columns.Contains("EvaluationID"))
                return;

            string connStr = DbConfig.GetConnectionString();

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                foreach (DataRow row in table.Rows)
                {
                    long evaluationId;
                    if (row["EvaluationID"] != DBNull.Value &&
                        long.TryParse(Convert.ToString(row["EvaluationID"], CultureInfo.InvariantCulture), out evaluationId))
                    {
                        long evId = evaluatorId;
                        if (table.Columns.Contains("EvaluatorID") && row["EvaluatorID"] != DBNull.Value)
                            long.TryParse(Convert.ToString(row["EvaluatorID"], CultureInfo.InvariantCulture), out evId);

                        string evaluatorStatus = GetEvaluatorStatus(conn, evaluationId, evId);

                        string overallStatus = table.Columns.Contains("Status")
                            ? (Convert.ToString(row["Status"], CultureInfo.InvariantCulture) ?? string.Empty)
                            : string.Empty;

                        // A whitespace-only evaluator status counts as missing and falls back to
                        // the overall status.
                        string employeeStatus = !string.IsNullOrWhiteSpace(evaluatorStatus)
                            ? evaluatorStatus
                            : overallStatus;

                        row["EmployeeAssessmentStatus"] = employeeStatus;
                        row["EmployeeAssessmentClass"] = Utility.GetEvaluationStatusClass(employeeStatus ?? string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Adds EvaluatorDisplay, MidAssessmentClass and YearEndAssessmentClass to every row.
        /// Manager rows show the session user's name; admin rows keep the name set by the
        /// per-evaluator expansion and otherwise fall back to mid-year, then year-end evaluator
        /// details. Both classes are computed from the per-evaluator status columns, which are read
        /// as empty when absent or null.
        /// </summary>
        private void EnsureCombinedMidYearYearEndColumns(DataTable table, long evaluatorId, bool isAdmin)
        {
            if (table == null)
                return;

            if (!table.Columns.Contains("EvaluatorDisplay"))
                table.Columns.Add("EvaluatorDisplay", typeof(string));

            if (!table.Columns.Contains("MidAssessmentClass"))
                table.Columns.Add("MidAssessmentClass", typeof(string));

            if (!table.Columns.Contains("YearEndAssessmentClass"))
                table.Columns.Add("YearEndAssessmentClass", typeof(string));

            foreach (DataRow row in table.Rows)
            {
                if (row == null) continue;

                // Combine evaluator display
                if (!isAdmin)
                {
                    // Manager rows all belong to the current user, so the display is that user's
                    // name rather than anything from the data.
                    row["EvaluatorDisplay"] = SessionState._User?.UserName ?? string.Empty;
                }
                else
                {
                    string existingDisplay = (table.Columns.Contains("EvaluatorDisplay") && row["EvaluatorDisplay"] != DBNull.Value)
                        ? (Convert.ToString(row["EvaluatorDisplay"], CultureInfo.InvariantCulture) ?? string.Empty)
                        : string.Empty;

                    if (!string.IsNullOrWhiteSpace(existingDisplay))
                    {
                        row["EvaluatorDisplay"] = existingDisplay;
                    }
                    else
                    {
                        string midName = (table.Columns.Contains("MidEvaluatorDetails") && row["MidEvaluatorDetails"] != DBNull.Value)
                            ? (Convert.ToString(row["MidEvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty)
                            : string.Empty;
                        string yearName = (table.Columns.Contains("YearEndEvaluatorDetails") && row["YearEndEvaluatorDetails"] != DBNull.Value)
                            ? (Convert.ToString(row["YearEndEvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty)
                            : string.Empty;

                        // Mid-year details win; year-end details are used only when the mid-year
                        // text is blank or whitespace.
                        row["EvaluatorDisplay"] = !string.IsNullOrWhiteSpace(midName) ? midName : yearName;
                    }
                }

                string mid = (table.Columns.Contains("MidEvaluatorStatus") && row["MidEvaluatorStatus"] != DBNull.Value)
                    ? (Convert.ToString(row["MidEvaluatorStatus"], CultureInfo.InvariantCulture) ?? string.Empty)
                    : string.Empty;

                string year = (table.Columns.Contains("YearEndEvaluatorStatus") && row["YearEndEvaluatorStatus"] != DBNull.Value)
                    ? (Convert.ToString(row["YearEndEvaluatorStatus"], CultureInfo.InvariantCulture) ?? string.Empty)
                    : string.Empty;

                // The status-to-class mapping is in Utility.GetEvaluationStatusClass, and an empty
                // status is still passed in and mapped.
                row["MidAssessmentClass"] = Utility.GetEvaluationStatusClass(mid);
                row["YearEndAssessmentClass"] = Utility.GetEvaluationStatusClass(year);
            }
        }

        /// <summary>
        /// Called from ASPX to build the link for the whole evaluation row.
        /// </summary>
        protected string GetEvaluationLinkUrl(object dataItem)
        {
            // Chooses which evaluation the row link opens: year-end once the mid-year evaluator
            // status is Completed and a year-end id exists, otherwise mid-year, falling back to
            // year-end when there is no mid-year id. Examples: mid 10 Completed with year 20 gives
            // 20; mid 10 In Progress gives 10; mid 0 with year 20 gives 20; both 0 gives an empty
            // link.
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            long evaluationId = SafeGetLong(drv, "MidEvaluationID");
            long yearId = SafeGetLong(drv, "YearEndEvaluationID");

            string midStatus = (SafeGetString(drv, "MidEvaluatorStatus") ?? string.Empty).Trim();
            long openEvaluationId = string.Equals(midStatus, "Completed", StringComparison.OrdinalIgnoreCase) && yearId > 0
                ? yearId
                : evaluationId;

            if (openEvaluationId <= 0)
                openEvaluationId = yearId;

            if (openEvaluationId <= 0)
                return string.Empty;

            // The name is URL-encoded so spaces or ampersands in it cannot break the query string.
            string employeeNameEncoded = HttpUtility.UrlEncode(SafeGetString(drv, "EmployeeName") ?? string.Empty);
            long evaluatorIdForLink = SafeGetLong(drv, "EvaluatorID");
            // Rows without a positive EvaluatorID use the session user's id; Page_Load has already
            // redirected any request without a user.
            if (evaluatorIdForLink <= 0)
                evaluatorIdForLink = SessionState._User.UserId;

            return string.Format(
                "Evaluation.aspx?EvaluationID={0}&IsManagerView=1&EvaluatorID={1}&EmployeeName={2}",
                openEvaluationId,
                evaluatorIdForLink,
                employeeNameEncoded);
        }

        /// <summary>
        /// The mid-year link is available when a mid-year id exists, except when a year-end
        /// evaluation exists and mid-year is Completed. Together with
        /// IsYearEndAssessmentLinkEnabled, at most one of the two links is enabled per row: mid 10,
        /// year 20 and status Completed enables only year-end, while status In Progress enables
        /// only mid-year.
        /// </summary>
        protected bool IsMidAssessmentLinkEnabled(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return false;

            long midId = SafeGetLong(drv, "MidEvaluationID");
            if (midId <= 0) return false;

            long yearId = SafeGetLong(drv, "YearEndEvaluationID");
            string midStatus = (SafeGetString(drv, "MidEvaluatorStatus") ?? string.Empty).Trim();
            bool midCompleted = string.Equals(midStatus, "Completed", StringComparison.OrdinalIgnoreCase);

            // If year-end exists, only allow opening mid-year when mid status is not Completed.
            return yearId <= 0 || !midCompleted;
        }

        /// <summary>
        /// Year-end opens only after the mid-year evaluator status reads Completed (trimmed,
        /// case-insensitive); a year-end id alone is not enough.
        /// </summary>
        protected bool IsYearEndAssessmentLinkEnabled(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return false;

            long yearId = SafeGetLong(drv, "YearEndEvaluationID");
            if (yearId <= 0) return false;

            string midStatus = (SafeGetString(drv, "MidEvaluatorStatus") ?? string.Empty).Trim();
            bool midCompleted = string.Equals(midStatus, "Completed", StringComparison.OrdinalIgnoreCase);
            return midCompleted;
        }

        /// <summary>
        /// The gate is checked first, so a disabled link yields an empty URL.
        /// </summary>
        protected string GetMidEvaluationLinkUrl(object dataItem)
        {
            if (!IsMidAssessmentLinkEnabled(dataItem))
                return string.Empty;

            return GetEvaluationLinkUrlForce(dataItem, isYearEnd: false);
        }

        protected string GetYearEndEvaluationLinkUrl(object dataItem)
        {
            if (!IsYearEndAssessmentLinkEnabled(dataItem))
                return string.Empty;

            return GetEvaluationLinkUrlForce(dataItem, isYearEnd: true);
        }

        /// <summary>
        /// The rating link needs at least one evaluation id and ignores the statuses.
        /// </summary>
        protected bool IsViewRatingLinkEnabled(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return false;

            long midId = SafeGetLong(drv, "MidEvaluationID");
            long yearId = SafeGetLong(drv, "YearEndEvaluationID");
            return midId > 0 || yearId > 0;
        }

        /// <summary>
        /// Builds the same URL shape as GetEvaluationLinkUrl, but for the evaluation chosen by
        /// isYearEnd and without consulting status; the public callers apply the status gate first.
        /// </summary>
        private string GetEvaluationLinkUrlForce(object dataItem, bool isYearEnd)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            long openEvaluationId = isYearEnd
                ? SafeGetLong(drv, "YearEndEvaluationID")
                : SafeGetLong(drv, "MidEvaluationID");

            if (openEvaluationId <= 0) return string.Empty;

            string employeeNameEncoded = HttpUtility.UrlEncode(SafeGetString(drv, "EmployeeName") ?? string.Empty);
            long evaluatorIdForLink = SafeGetLong(drv, "EvaluatorID");
            if (evaluatorIdForLink <= 0)
                evaluatorIdForLink = SessionState._User.UserId;

            return string.Format(
                "Evaluation.aspx?EvaluationID={0}&IsManagerView=1&EvaluatorID={1}&EmployeeName={2}",
                openEvaluationId,
                evaluatorIdForLink,
                employeeNameEncoded);
        }

        /// <summary>
        /// Prefers the evaluator status and falls back to the evaluator details text; both come
        /// back empty when the columns are absent.
        /// </summary>
        protected string GetMidAssessmentText(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            string midStatus = SafeGetString(drv, "MidEvaluatorStatus");
            if (!string.IsNullOrWhiteSpace(midStatus)) return midStatus;

            string mid = SafeGetString(drv, "MidEvaluatorDetails");
            return mid;
        }

        protected string GetYearEndAssessmentText(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            // With no year-end evaluation, a dash is shown rather than blank text.
            long yearId = SafeGetLong(drv, "YearEndEvaluationID");
            if (yearId <= 0)
                return "-";

            string yearStatus = SafeGetString(drv, "YearEndEvaluatorStatus");
            if (!string.IsNullOrWhiteSpace(yearStatus)) return yearStatus;

            string year = SafeGetString(drv, "YearEndEvaluatorDetails");
            return year;
        }

        protected string GetMidEmployeeStatusText(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            // The stored status is normalized against the first non-blank workflow state among
            // three possible column names, so whichever name the query returns is picked up.
            string statusFromSp = SafeGetString(drv, "MidEmployeeStatus");
            string workflowState = FirstNonEmpty(SafeGetString(drv, "MidWorkflowState"), SafeGetString(drv, "MidEmployeeWorkflowState"), SafeGetString(drv, "WorkflowState"));
            return NormalizeEmployeeEvalStatus(statusFromSp, workflowState);
        }

        protected string GetYearEndEmployeeStatusText(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            long yearId = SafeGetLong(drv, "YearEndEvaluationID");
            if (yearId <= 0)
                return "-";

            string statusFromSp = SafeGetString(drv, "YearEndEmployeeStatus");
            // Only the two year-end workflow column names are checked here; there is no generic
            // WorkflowState fallback as on the mid-year side.
            string workflowState = FirstNonEmpty(SafeGetString(drv, "YearEndWorkflowState"), SafeGetString(drv, "YearEndEmployeeWorkflowState"));
            return NormalizeEmployeeEvalStatus(statusFromSp, workflowState);
        }

        /// <summary>
        /// Uses the class precomputed by EnsureCombinedMidYearYearEndColumns; a row bound without
        /// it gets a class computed from the displayed text.
        /// </summary>
        protected string GetMidAssessmentClass(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            string cls = SafeGetString(drv, "MidAssessmentClass");
            if (!string.IsNullOrWhiteSpace(cls)) return cls;

            return Utility.GetEvaluationStatusClass(GetMidAssessmentText(dataItem) ?? string.Empty);
        }

        protected string GetYearEndAssessmentClass(object dataItem)
        {
            DataRowView drv = dataItem as DataRowView;
            if (drv == null) return string.Empty;

            string cls = SafeGetString(drv, "YearEndAssessmentClass");
            if (!string.IsNullOrWhiteSpace(cls)) return cls;

            // When there is no year-end evaluation, the displayed text is "-", and that dash is
            // what gets mapped to a class.
            return Utility.GetEvaluationStatusClass(GetYearEndAssessmentText(dataItem) ?? string.Empty);
        }

        private static string SafeGetString(DataRowView row, string columnName)
        {
            // A null row, a row not attached to a table, or a missing column gives empty; DBNull
            // converts to empty through Convert.ToString.
            if (row == null || row.DataView?.Table?.Columns.Contains(columnName) != true) return string.Empty;
            return Convert.ToString(row[columnName], CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static long SafeGetLong(DataRowView row, string columnName)
        {
            var raw = SafeGetString(row, columnName);
            long value;
            // NumberStyles.Integer allows a sign and surrounding whitespace but no decimal point,
            // so "12" gives 12 while "12.0" or "" give 0.
            return long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0L;
        }

        /// <summary>
        /// Whitespace-only entries are skipped; for example, (" ", "Submitted", "Open") gives
        /// "Submitted", and all-blank input gives empty.
        /// </summary>
        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null) return string.Empty;
            foreach (var v in values)
            {
                if (!string.IsNullOrWhiteSpace(v)) return v;
            }
            return string.Empty;
        }

        /// <summary>
        /// Merges a stored status with a workflow state, and the order of checks sets precedence: a
        /// Submitted workflow wins, then a stored Completed becomes In Progress, then an In
        /// Progress workflow, then a blank status shows the workflow as-is, and otherwise the
        /// trimmed stored status is returned with any casing of Submitted normalized. Examples:
        /// ("Completed", "") gives "In Progress"; ("", "Draft") gives "Draft"; ("submitted", "")
        /// gives "Submitted".
        /// </summary>
        private static string NormalizeEmployeeEvalStatus(string statusFromSp, string workflowState)
        {
            string wf = (workflowState ?? string.Empty).Trim();
            string s = (statusFromSp ?? string.Empty).Trim();

            if (string.Equals(wf, "Submitted", StringComparison.OrdinalIgnoreCase))
                return "Submitted";

            // If task is completed but evaluation was never submitted, show it as In Progress
            if (string.Equals(s, "Completed", StringComparison.OrdinalIgnoreCase))
                return "In Progress";

            if (string.Equals(wf, "In Progress", StringComparison.OrdinalIgnoreCase))
                return "In Progress";

            if (string.IsNullOrWhiteSpace(s))
            {
                if (!string.IsNullOrWhiteSpace(wf)) return wf;
                return string.Empty;
            }

            if (string.Equals(s, "Submitted", StringComparison.OrdinalIgnoreCase))
                return "Submitted";

            return s;
        }

        // reusable helper: set EvaluatorDisplay for table based on admin vs manager
        private void EnsureEvaluatorDisplayColumn(DataTable table, long evaluatorId, bool isAdmin)
        {
            // Fills EvaluatorDisplay for each row whose EvaluationID parses. An existing
            // EvaluatorName value wins; otherwise admins get every assigned evaluator's name
            // joined by commas, and managers get the name for evaluatorId. Rows with a null
            // EvaluatorID get evaluatorId stamped in, and one connection serves all lookups.
            if (table == null) return;
            if (!table.Columns.Contains("EvaluatorDisplay"))
                table.Columns.Add("EvaluatorDisplay", typeof(string));

            if (!table.Columns.Contains("EvaluatorID"))
                table.Columns.Add("EvaluatorID", typeof(long));

            if (!table.Columns.Contains("EvaluationID"))
                return;

            string connStr = DbConfig.GetConnectionString();
            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                foreach (DataRow row in table.Rows)
                {
                    long evaluationId;
                    if (row["EvaluationID"] != DBNull.Value &&
                        long.TryParse(Convert.ToString(row["EvaluationID"], CultureInfo.InvariantCulture), out evaluationId))
                    {
                        if (table.Columns.Contains("EvaluatorName") && row["EvaluatorName"] != DBNull.Value)
                        {
                            row["EvaluatorDisplay"] = Convert.ToString(row["EvaluatorName"], CultureInfo.InvariantCulture) ?? string.Empty;
                        }
                        else
                        {
                            row["EvaluatorDisplay"] = isAdmin
                                ? GetAllEvaluatorsDisplay(conn, evaluationId)
                                : GetSingleEvaluatorName(conn, evaluationId, evaluatorId);
                        }

                        if (!table.Columns.Contains("EvaluatorID") || row["EvaluatorID"] == DBNull.Value)
                            row["EvaluatorID"] = evaluatorId;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the table's rows in place with one row per evaluator from the evaluator table,
        /// copying the rest of each row and filling EvaluatorID and EvaluatorName. Rows whose
        /// EvaluationID does not parse, including DBNull, are not carried over, and an evaluation
        /// with no evaluators keeps a single row. Because the same DataTable object is cleared and
        /// refilled, any caller holding it sees the expanded rows.
        /// </summary>
        private void ExpandAdminEvaluatorRows(DataTable table)
        {
            if (table == null || !table.Columns.Contains("EvaluationID")) return;

            if (!table.Columns.Contains("EvaluatorID")) table.Columns.Add("EvaluatorID", typeof(long));
            if (!table.Columns.Contains("EvaluatorName")) table.Columns.Add("EvaluatorName", typeof(string));

            string connStr = DbConfig.GetConnectionString();
            // The clone is taken after the two columns are added, so the result has them as well.
            var result = table.Clone();

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                conn.Open();

                foreach (DataRow row in table.Rows)
                {
                    long evaluationId;
                    if (!long.TryParse(Convert.ToString(row["EvaluationID"], CultureInfo.InvariantCulture), out evaluationId))
                        continue;

                    // A query failure here is not caught, so it propagates to the caller.
                    var evaluators = GetEvaluatorsForEvaluation(conn, evaluationId);
                    if (evaluators.Count == 0)
                    {
                        var keep = result.NewRow();
                        keep.ItemArray = (object[])row.ItemArray.Clone();
                        result.Rows.Add(keep);
                        continue;
                    }

                    foreach (var ev in evaluators)
                    {
                        var newRow = result.NewRow();
                        newRow.ItemArray = (object[])row.ItemArray.Clone();
                        newRow["EvaluatorID"] = ev.EvaluatorId;
                        newRow["EvaluatorName"] = ev.EvaluatorName;
                        result.Rows.Add(newRow);
                    }
                }
            }

            // renumber SN if present
            if (result.Columns.Contains("SN"))
            {
                // SN is renumbered 1 to n over the expanded rows, so two evaluator rows from one
                // source row get consecutive numbers.
                int i = 1;
                foreach (DataRow r in result.Rows) r["SN"] = i++;
            }

            // Clearing and then importing copies values and row state back into the original
            // table, which keeps the same object for callers.
            table.Clear();
            foreach (DataRow r in result.Rows) table.ImportRow(r);
        }
        /// <summary>
        /// Id and name pair read from the evaluator table, with the name defaulting to empty.
        /// </summary>
        private sealed class EvaluatorMini
        {
            public long EvaluatorId { get; set; }
            public string EvaluatorName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Returns the evaluators for one evaluation sorted by name, reading a null id as 0 and a
        /// null name as empty. The caller owns the open connection; the command and reader are
        /// disposed here so the same connection can run the next command.
        /// </summary>
        private static List<EvaluatorMini> GetEvaluatorsForEvaluation(SqlConnection conn, long evaluationId)
        {
            const string sql = @"
SELECT EvaluatorID, EvaluatorName
FROM dbo.ZALREVIA_EvaluationEvaluators
WHERE EvaluationID = @EvaluationID
ORDER BY EvaluatorName;";

            var list = new List<EvaluatorMini>();
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        long evaluatorId = dr.IsDBNull(0) ? 0 : Convert.ToInt64(dr.GetValue(0));
                        string evaluatorName = dr.IsDBNull(1) ? string.Empty : (Convert.ToString(dr.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty);
                        list.Add(new EvaluatorMini { EvaluatorId = evaluatorId, EvaluatorName = evaluatorName });
                    }
                }
            }

            return list;
        }
        // helper to find evaluator name for EvaluationID
        private static string GetSingleEvaluatorName(SqlConnection conn, long evaluationId, long evaluatorId)
        {
            // Name of one evaluator on one evaluation, or empty when no row matches or the name is
            // NULL.
            const string sql = @"
SELECT TOP 1 EvaluatorName
FROM dbo.ZALREVIA_EvaluationEvaluators
WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;";

            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);
                object val = cmd.ExecuteScalar();
                return (val != null && val != DBNull.Value) ? Convert.ToString(val, CultureInfo.InvariantCulture) : string.Empty;
            }
        }
        private static string GetAllEvaluatorsDisplay(SqlConnection conn, long evaluationId)
        {
            // Concatenates every evaluator name for the evaluation in name order with ", "
            // separators, each trimmed of spaces. FOR XML PATH builds ", A, B", TYPE with .value
            // turns it back into plain text so characters like & are not left as entities, and
            // STUFF removes the first two characters to leave "A, B". With no evaluators the
            // subquery is NULL, which arrives as DBNull and is returned as empty.
            const string sql = @"
SELECT STUFF((
    SELECT ', ' + LTRIM(RTRIM(ISNULL(EvaluatorName, '')))
    FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID
    ORDER BY EvaluatorName
    FOR XML PATH(''), TYPE
).value('.', 'NVARCHAR(MAX)'), 1, 2, '');";

            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);

                object val = cmd.ExecuteScalar();
                return (val != null && val != DBNull.Value) ? Convert.ToString(val, CultureInfo.InvariantCulture) : string.Empty;
            }
        }

        /// <summary>
        /// Per-evaluator status for one evaluation, or empty when the pair has no row or the status
        /// is NULL; the admin expansion caches these results by pair.
        /// </summary>
        private static string GetEvaluatorStatus(SqlConnection conn, long evaluationId, long evaluatorId)
        {
            const string sql = @"
SELECT TOP 1 [Status]
FROM dbo.ZALREVIA_EvaluationEvaluators
WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;";

            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);

                object val = cmd.ExecuteScalar();
                return (val != null && val != DBNull.Value) ? Convert.ToString(val, CultureInfo.InvariantCulture) : string.Empty;
            }
        }

        /// <summary>
        /// Builds ReviewPeriodDisplay from ReviewPeriod, taking the year from a Year column or,
        /// when that column is absent or null, from DateOfReview. A ReviewPeriod that parses as a
        /// date is shown as month/day followed by the year in literal brackets, so 2024-03-15 gives
        /// "03/15 [2024]". Plain text without parentheses gets the year appended, so "Q1" with 2024
        /// gives "Q1 (2024)"; blank text with a year shows just the year; anything else is shown
        /// unchanged.
        /// </summary>
        private static void EnsureReviewPeriodDisplayColumn(DataTable table)
        {
            if (table == null) return;

            if (!table.Columns.Contains("ReviewPeriodDisplay"))
                table.Columns.Add("ReviewPeriodDisplay", typeof(string));

            bool hasDateOfReview = table.Columns.Contains("DateOfReview");
            bool hasReviewPeriod = table.Columns.Contains("ReviewPeriod");
            bool hasYear = table.Columns.Contains("Year");

            foreach (DataRow row in table.Rows)
            {
                object rpObj = hasReviewPeriod ? row["ReviewPeriod"] : null;
                string rpStr = (rpObj != null && rpObj != DBNull.Value)
                    ? (Convert.ToString(rpObj, CultureInfo.InvariantCulture) ?? string.Empty)
                    : string.Empty;

                int? year = null;

                // Try explicit Year column first
                if (hasYear && row["Year"] != DBNull.Value)
                {
                    int parsedYear;
                    if (int.TryParse(Convert.ToString(row["Year"], CultureInfo.InvariantCulture), out parsedYear))
                        year = parsedYear;
                }
                // Fallback to DateOfReview
                else if (hasDateOfReview && row["DateOfReview"] != DBNull.Value)
                {
                    object dVal = row["DateOfReview"];
                    // A typed DateTime is used directly, while any other value is converted to
                    // text and parsed with the invariant culture.
                    if (dVal is DateTime)
                    {
                        year = ((DateTime)dVal).Year;
                    }
                    else
                    {
                        DateTime tmp;
                        if (DateTime.TryParse(Convert.ToString(row["DateOfReview"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out tmp))
                            year = tmp.Year;
                    }
                }

                // ReviewPeriod may be a date - format as MM/dd [yyyy]
                DateTime reviewDate;
                if (DateTime.TryParse(rpStr, CultureInfo.InvariantCulture, DateTimeStyles.None, out reviewDate))
                {
                    row["ReviewPeriodDisplay"] = reviewDate.ToString("MM/dd [yyyy]", CultureInfo.InvariantCulture);
                }
                else if (year.HasValue && !string.IsNullOrWhiteSpace(rpStr) && !rpStr.Contains("(") && !rpStr.Contains(")"))
                {
                    // If ReviewPeriod is plain text and Year exists, append (Year)
                    row["ReviewPeriodDisplay"] = string.Format("{0} ({1})", rpStr, year.Value);
                }
                else if (year.HasValue && string.IsNullOrWhiteSpace(rpStr))
                {
                    row["ReviewPeriodDisplay"] = year.Value.ToString();
                }
                else
                {
                    row["ReviewPeriodDisplay"] = rpStr;
                }
            }
        }

        #region Manager
        /// <summary>
        /// First-load setup that fills the employee drop-down.
        /// </summary>
        private void FirstPos()
        {
            FillProjectLead();
        }

        private void FillProjectLead()
        {
            // Fills ddlEmployee from the first table of the users query, with Name as the text and
            // Id as the value.
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlEmployee, dt, "Name", "Id", "Select", "0", "0");
        }

        #endregion

        /// <summary>
        /// Helper instances are created with each page object, so each request gets its own;
        /// BindRepeater and FillProjectLead use them for queries, binding and error logging.
        /// </summary>
        FillControls _FillControls = new FillControls();
        EvaluationUser _EvaluationClass = new EvaluationUser();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
    }
}
