/*
 * Builds the evaluations grid for the logged-in user. Page_Load turns away sessions that have no
 * user or no role, fills the employee filter on the first request, and then BindRepeater loads
 * evaluations through EvaluationUser. Admins go through an all-evaluations query and everyone else
 * through a query scoped to their own user ID. For admins, each evaluation row is cloned once per
 * evaluator, with that evaluator's mid-year and year-end status read from the evaluators table,
 * and every row then gets display and CSS-class columns before binding to Repeater1. The protected
 * helpers take a row as object, cast it to DataRowView and read columns defensively to produce
 * status text, classes, link URLs and link enablement.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Web.Script.Services;
using Newtonsoft.Json;
using System.Net.Mail;
using ElreDor.Classes;


namespace ElreDor
{
    public partial class EvaluationForm : System.Web.UI.Page
    {
        /// <summary>
        /// Per-request helper instances, since ASP.NET creates a new page object for each request;
        /// the methods below share them for data access, control filling and error logging.
        /// </summary>
        private ElreDor.Classes.FillControls _FillControls = new ElreDor.Classes.FillControls();
        private ElreDor.Classes.EvaluationUser _EvaluationClass = new ElreDor.Classes.EvaluationUser();
        private ElreDor.Classes.ErrorLog _ErrorLog = new ElreDor.Classes.ErrorLog();
        private ElreDor.Classes.Common _CommonClass = new ElreDor.Classes.Common();

        private const string ContactsSessionKey = "Contacts";

        /// <summary>
        /// Yields the session user's ID as text, or "0" when no user is in session.
        /// </summary>
        protected string CurrentUserId =>
            (ElreDor.Classes.SessionState._User?.UserId.ToString() ?? "0");

        protected void Page_Load(object sender, EventArgs e)
        {

            // Both a missing session user and a blank role count as not logged in; the redirect
            // ends the response, so the loader and binding below never run for such requests.
            if (ElreDor.Classes.SessionState._User == null ||
        string.IsNullOrEmpty(ElreDor.Classes.SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            // Show page loader
            ElreDor.Classes.PageLoaderHelper.ShowPageLoader(this);

            // Data is loaded only on the first request; on postbacks this method binds nothing,
            // and the repeater keeps whatever it already rendered.
            if (!IsPostBack)
            {
                // The drop-down must be filled first, because BindRepeater reads
                // ddlEmployee.SelectedValue as its employee filter.
                this.FirstPos();
                this.BindRepeater();
            }
        }

        /// <summary>
        /// Reads the employee and date filters, picks the admin or manager query by role, reshapes
        /// the first result table, and binds it to the repeater. Any exception, including
        /// unparsable filter dates, is logged and shown as a generic toast instead of the grid.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                // Fetch selected employee + dates
                string selectedEmployeeId = ddlEmployee.SelectedValue;
                // An empty box gives null, which leaves that end of the range open; non-empty text
                // goes through DateTime.Parse with the server's current culture and throws on text
                // it cannot read, landing in the catch below.
                DateTime? startDate = !string.IsNullOrEmpty(txtStartDate.Text)
                    ? DateTime.Parse(txtStartDate.Text)
                    : (DateTime?)null;
                DateTime? endDate = !string.IsNullOrEmpty(txtEndDate.Text)
                    ? DateTime.Parse(txtEndDate.Text)
                    : (DateTime?)null;

                // Admin ke liye -> sab evaluations with employee + date filters
                DataSet ds;
                // The role check ignores case, so "admin" and "ADMIN" both take the admin path;
                // any other non-empty role uses the manager query keyed on the session user's ID.
                if (string.Equals(ElreDor.Classes.SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase))
                {
                    ds = _EvaluationClass.GetEmployeeEvaluationsForAdmin(selectedEmployeeId, startDate, endDate);
                }
                else
                {
                    // Manager ke liye -> sirf assigned evaluations, with filters
                    ds = _EvaluationClass.GetEmployeeEvaluationsForManager(
                        Convert.ToInt64(ElreDor.Classes.SessionState._User.UserId),
                        selectedEmployeeId,
                        startDate,
                        endDate
                    );
                }

                if (ds != null && ds.Tables.Count > 0)
                {
                    // Recomputed here because both the row expansion and the display columns
                    // depend on it.
                    var isAdmin = string.Equals(ElreDor.Classes.SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase);

                    var table = ds.Tables[0];

                    // Admin requirement: each evaluator should have their own row (no combined display)
                    if (isAdmin)
                    {
                        // Expansion builds a new table rather than editing the old one, so the
                        // original first table is removed from the DataSet and the expanded table
                        // is added to it.
                        table = ExpandRowsPerEvaluatorForAdmin(table);
                        ds.Tables.RemoveAt(0);
                        ds.Tables.Add(table);
                    }

                    // Mutates the table passed in, which for admins is the expanded one, adding
                    // EvaluatorDisplay and the mid-year and year-end CSS class columns the
                    // repeater binds to.
                    EnsureCombinedMidYearYearEndColumns(table, Convert.ToInt64(ElreDor.Classes.SessionState._User.UserId), isAdmin);
                }

                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);

                ElreDor.Classes.PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                // Log korte hain
                _ErrorLog.InsertErrorlog(ex);

                // User-friendly message
                string message = "Something went wrong. Please try again.";
                // The message is a fixed literal with no quotes, so it can sit inside the
                // JavaScript string without escaping.
                string script = "toastr.error('" + message + "');";
                // Registering with a fixed key means only one error toast script is emitted per
                // request.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }

        }

        /// <summary>
        /// Admin requirement: evaluator 1,2,3 => 3 rows for each evaluation.
        /// Build evaluator-specific rows by loading evaluators for MidEvaluationID/YearEndEvaluationID and cloning dataset rows.
        /// </summary>
        private DataTable ExpandRowsPerEvaluatorForAdmin(DataTable baseTable)
        {
            // A null table passes straight through so the caller's null handling stays the same.
            if (baseTable == null) return baseTable;

            // Clone schema so we can rebind repeater and still keep original columns
            DataTable expanded = baseTable.Clone();

            // Add helper columns if missing
            if (!expanded.Columns.Contains("EvaluatorID")) expanded.Columns.Add("EvaluatorID", typeof(long));
            // The helper columns are appended after the cloned originals, so assigning a source
            // row's ItemArray fills the original columns by position and leaves these helpers to
            // be set per evaluator.
            if (!expanded.Columns.Contains("EvaluatorDisplay")) expanded.Columns.Add("EvaluatorDisplay", typeof(string));
            if (!expanded.Columns.Contains("MidEvaluatorStatus")) expanded.Columns.Add("MidEvaluatorStatus", typeof(string));
            if (!expanded.Columns.Contains("YearEndEvaluatorStatus")) expanded.Columns.Add("YearEndEvaluatorStatus", typeof(string));

            // A single connection is opened for all status lookups in this call and disposed when
            // the using block ends; evaluator lists come through EvaluationUser instead.
            string cs = DbConfig.GetConnectionString();
            using (var conn = new SqlConnection(cs))
            {
                conn.Open();

                // Cache evaluator lists per evaluation + per evaluator statuses
                var evaluatorsByEvalId = new Dictionary<long, List<Tuple<long, string, string, string>>>();
                // Status is cached under "evaluationId:evaluatorId". For example, mid-year
                // evaluation 12 with evaluator 5 is stored as "12:5", so several rows for the same
                // pair trigger only one query.
                var statusByEvalEvaluator = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                foreach (DataRow dr in baseTable.Rows)
                {
                    if (dr == null) continue;

                    // Zero means "no such phase"; a missing column, DBNull or a non-numeric value
                    // all end up as 0 because TryParse resets its out value on failure.
                    long midEvalId = 0;
                    long endEvalId = 0;

                    if (baseTable.Columns.Contains("MidEvaluationID") && dr["MidEvaluationID"] != DBNull.Value)
                        long.TryParse(Convert.ToString(dr["MidEvaluationID"], CultureInfo.InvariantCulture), out midEvalId);
                    if (baseTable.Columns.Contains("YearEndEvaluationID") && dr["YearEndEvaluationID"] != DBNull.Value)
                        long.TryParse(Convert.ToString(dr["YearEndEvaluationID"], CultureInfo.InvariantCulture), out endEvalId);

                    // The evaluator list is taken from the mid-year evaluation when there is one,
                    // otherwise from the year-end one. With mid-year 12 and year-end 30, the
                    // evaluators of 12 are used for both phases' rows.
                    long evaluationIdForEvaluators = midEvalId > 0 ? midEvalId : endEvalId;
                    // A row with neither ID is copied unchanged, so its EvaluatorID,
                    // EvaluatorDisplay and status helper columns stay null.
                    if (evaluationIdForEvaluators <= 0)
                    {
                        // If we cannot determine, add row as-is
                        var rowCopy = expanded.NewRow();
                        rowCopy.ItemArray = dr.ItemArray;
                        expanded.Rows.Add(rowCopy);
                        continue;
                    }

                    // Get evaluators (EvaluatorID + EvaluatorName) for this evaluationId
                    if (!evaluatorsByEvalId.TryGetValue(evaluationIdForEvaluators, out var evaluators))
                    {
                        // A failed lookup is swallowed and cached as an empty list, so the row is
                        // copied unchanged and later rows with the same ID do not retry the
                        // lookup.
                        try
                        {
                            // The ID is narrowed to int for this call; the Tuple's Item1 is read
                            // as the evaluator ID and Item2 as the name.
                            evaluators = _EvaluationClass.GetEvaluationEvaluators((int)evaluationIdForEvaluators)
                                         ?? new List<Tuple<long, string, string, string>>();
                        }
                        catch
                        {
                            evaluators = new List<Tuple<long, string, string, string>>();
                        }
                        evaluatorsByEvalId[evaluationIdForEvaluators] = evaluators;
                    }

                    // With no evaluators, one unchanged copy is kept so the evaluation still shows
                    // in the grid.
                    if (evaluators == null || evaluators.Count == 0)
                    {
                        var rowCopy = expanded.NewRow();
                        rowCopy.ItemArray = dr.ItemArray;
                        expanded.Rows.Add(rowCopy);
                        continue;
                    }

                    // One output row per evaluator. An evaluation with evaluators 5 and 7 yields
                    // two rows that share every original column but differ in EvaluatorID, display
                    // name and per-evaluator statuses.
                    foreach (var e in evaluators)
                    {
                        long evaluatorId = e.Item1;
                        string evaluatorName = e.Item2 ?? string.Empty;

                        var newRow = expanded.NewRow();
                        // Each clone starts from the full source row; only the evaluator-specific
                        // columns are overwritten below.
                        newRow.ItemArray = dr.ItemArray;

                        // Bind as separate row per evaluator
                        newRow["EvaluatorID"] = evaluatorId;
                        newRow["EvaluatorDisplay"] = evaluatorName;

                        // Calculate status per evaluator for mid evaluation
                        if (midEvalId > 0 && evaluatorId > 0)
                        {
                            // Status for each phase is looked up against that phase's own
                            // evaluation ID. With mid-year 12, year-end 30 and evaluator 5, the
                            // keys are "12:5" here and "30:5" below.
                            string key = midEvalId.ToString() + ":" + evaluatorId.ToString();
                            string status;
                            if (!statusByEvalEvaluator.TryGetValue(key, out status))
                            {
                                status = GetEvaluatorStatus(conn, midEvalId, evaluatorId);
                                // A null result is cached as empty text so a missing status is not
                                // queried again and the row gets "" rather than DBNull.
                                statusByEvalEvaluator[key] = status ?? string.Empty;
                            }
                            newRow["MidEvaluatorStatus"] = statusByEvalEvaluator[key];
                        }

                        // Calculate status per evaluator for year end evaluation
                        if (endEvalId > 0 && evaluatorId > 0)
                        {
                            string key = endEvalId.ToString() + ":" + evaluatorId.ToString();
                            string status;
                            if (!statusByEvalEvaluator.TryGetValue(key, out status))
                            {
                                status = GetEvaluatorStatus(conn, endEvalId, evaluatorId);
                                statusByEvalEvaluator[key] = status ?? string.Empty;
                            }
                            newRow["YearEndEvaluatorStatus"] = statusByEvalEvaluator[key];
                        }

                        expanded.Rows.Add(newRow);
                    }
                }
            }

            // Keep same table name so rebinding works
            expanded.TableName = baseTable.TableName;
            // The new table carries the original TableName, so code that looks the table up by
            // name still finds it.
            return expanded;
        }

        /// <summary>
        /// Ensure Manager grid has EmployeeAssessmentStatus column computed per evaluator using SQL status.
        /// This is required because SQL status depends on EvaluatorID.
        /// </summary>
        private void EnsureEmployeeAssessmentStatusColumns(DataTable table, long evaluatorId)
        {
            // Adds EmployeeAssessmentStatus and its CSS class to each row by querying the
            // evaluator's status per row, falling back to the row's own Status column when the
            // query returns nothing.
            if (table == null) return;

            // Ensure helper columns exist
            if (!table.Columns.Contains("EmployeeAssessmentStatus"))
                table.Columns.Add("EmployeeAssessmentStatus", typeof(string));
            if (!table.Columns.Contains("EmployeeAssessmentClass"))
                table.Columns.Add("EmployeeAssessmentClass", typeof(string));

            // Without an EvaluationID column the two new columns are added but left empty.
            if (!table.Columns.Contains("EvaluationID"))
                return;

            string cs = DbConfig.GetConnectionString();
            using (var conn = new SqlConnection(cs))
            {
                conn.Open();

                foreach (DataRow dr in table.Rows)
                {
                    if (dr["EvaluationID"] == DBNull.Value) continue;
                    // Rows whose EvaluationID is null or non-numeric are skipped and keep null in
                    // the new columns.
                    if (!long.TryParse(Convert.ToString(dr["EvaluationID"], CultureInfo.InvariantCulture), out long evaluationId)) continue;

                    long rowEvaluatorId = evaluatorId;
                    // A row's EvaluatorID overrides the parameter; if that value is present but
                    // not numeric, TryParse resets it to 0 rather than keeping the parameter.
                    if (table.Columns.Contains("EvaluatorID") && dr["EvaluatorID"] != DBNull.Value)
                        long.TryParse(Convert.ToString(dr["EvaluatorID"], CultureInfo.InvariantCulture), out rowEvaluatorId);

                    // Prefer per-evaluator status (more accurate). Fallback to view's Status.
                    string sqlStatus = GetEvaluatorStatus(conn, evaluationId, rowEvaluatorId);
                    // Convert.ToString turns DBNull into an empty string, so a null Status gives
                    // "" as the fallback.
                    string fallbackStatus = table.Columns.Contains("Status")
                        ? (Convert.ToString(dr["Status"], CultureInfo.InvariantCulture) ?? string.Empty)
                        : string.Empty;

                    // Whitespace-only results from the query count as missing. Example: an empty
                    // SQL status with a Status of "Pending" gives "Pending".
                    string finalStatus = !string.IsNullOrWhiteSpace(sqlStatus) ? sqlStatus : fallbackStatus;

                    dr["EmployeeAssessmentStatus"] = finalStatus;
                    // The CSS class is always derived from the final status, so the text and its
                    // class agree.
                    dr["EmployeeAssessmentClass"] = ElreDor.Classes.Utility.GetEvaluationStatusClass(finalStatus ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Fills EvaluatorDisplay and the mid-year and year-end CSS class columns for every row in
        /// place. For non-admins the display name comes from the session; for admins it comes from
        /// the expanded row or from the evaluator details columns.
        /// </summary>
        private void EnsureCombinedMidYearYearEndColumns(DataTable table, long evaluatorId, bool isAdmin)
        {
            if (table == null) return;

            // Columns are added only when absent, so calling this on a table that already has them
            // keeps their existing values.
            if (!table.Columns.Contains("EvaluatorDisplay"))
                table.Columns.Add("EvaluatorDisplay", typeof(string));
            if (!table.Columns.Contains("MidAssessmentClass"))
                table.Columns.Add("MidAssessmentClass", typeof(string));
            if (!table.Columns.Contains("YearEndAssessmentClass"))
                table.Columns.Add("YearEndAssessmentClass", typeof(string));

            foreach (DataRow dr in table.Rows)
            {
                if (dr == null) continue;

                // EvaluatorDisplay:
                // - Manager: ALWAYS logged-in user name
                // - Admin: existing EvaluatorDisplay, else Mid/YearEnd evaluator details
                if (!isAdmin)
                {
                    // A non-admin's grid is scoped to their own evaluations, so every row shows
                    // the logged-in user's name whatever the row holds.
                    dr["EvaluatorDisplay"] = SessionState._User?.UserName ?? string.Empty;
                }
                else
                {
                    // For admins, a name written by ExpandRowsPerEvaluatorForAdmin wins; rows
                    // copied unchanged there have no name and fall through to the details columns.
                    string evaluatorName = (table.Columns.Contains("EvaluatorDisplay") && dr["EvaluatorDisplay"] != DBNull.Value)
                        ? Convert.ToString(dr["EvaluatorDisplay"], CultureInfo.InvariantCulture) ?? string.Empty
                        : string.Empty;

                    if (!string.IsNullOrWhiteSpace(evaluatorName))
                    {
                        dr["EvaluatorDisplay"] = evaluatorName;
                    }
                    else
                    {
                        string midDetails = (table.Columns.Contains("MidEvaluatorDetails") && dr["MidEvaluatorDetails"] != DBNull.Value)
                            ? Convert.ToString(dr["MidEvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty
                            : string.Empty;

                        string yearEndDetails = (table.Columns.Contains("YearEndEvaluatorDetails") && dr["YearEndEvaluatorDetails"] != DBNull.Value)
                            ? Convert.ToString(dr["YearEndEvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty
                            : string.Empty;

                        // Mid-year details are preferred; the year-end details are used only when
                        // the mid-year text is blank, and both may be empty.
                        dr["EvaluatorDisplay"] = !string.IsNullOrWhiteSpace(midDetails) ? midDetails : yearEndDetails;
                    }
                }

                // Classes
                string midStatus = (table.Columns.Contains("MidEvaluatorStatus") && dr["MidEvaluatorStatus"] != DBNull.Value)
                    ? Convert.ToString(dr["MidEvaluatorStatus"], CultureInfo.InvariantCulture) ?? string.Empty
                    : string.Empty;

                // On the manager path these status columns may be absent, in which case both
                // statuses are empty strings.
                string yearEndStatus = (table.Columns.Contains("YearEndEvaluatorStatus") && dr["YearEndEvaluatorStatus"] != DBNull.Value)
                    ? Convert.ToString(dr["YearEndEvaluatorStatus"], CultureInfo.InvariantCulture) ?? string.Empty
                    : string.Empty;

                // Classes are stored per row so GetMidAssessmentClass and
                // GetYearEndAssessmentClass can return them without recomputing.
                dr["MidAssessmentClass"] = ElreDor.Classes.Utility.GetEvaluationStatusClass(midStatus);
                dr["YearEndAssessmentClass"] = ElreDor.Classes.Utility.GetEvaluationStatusClass(yearEndStatus);
            }
        }

        /// <summary>
        /// Produces a single link that follows the evaluator's progress: it targets mid-year until
        /// the evaluator's mid-year status is "Completed", then moves to year-end when one exists.
        /// </summary>
        protected string GetEvaluationLinkUrl(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            long midEvalId = SafeGetLong(rowView, "MidEvaluationID");
            long yearEndEvalId = SafeGetLong(rowView, "YearEndEvaluationID");

            string midEvaluatorStatus = SafeGetString(rowView, "MidEvaluatorStatus");
            string normalizedMid = (midEvaluatorStatus ?? string.Empty).Trim();
            // Only "Completed" is matched, ignoring case and surrounding spaces, so any other
            // status keeps the link on mid-year.
            bool isMidCompletedForEvaluator = string.Equals(normalizedMid, "Completed", StringComparison.OrdinalIgnoreCase);

            // Manager should be redirected to Year End evaluation (if exists) after Mid is submitted
            long evalId = (isMidCompletedForEvaluator && yearEndEvalId > 0) ? yearEndEvalId : midEvalId;
            // Traces: with mid-year 12, year-end 30 and status "Completed", the link targets 30.
            // With year-end 0 it stays on 12. With mid-year 0 and a status that is not
            // "Completed", it falls back to 30. With both 0 it returns an empty string.
            if (evalId <= 0) evalId = yearEndEvalId;
            if (evalId <= 0) return string.Empty;

            string employeeName = SafeGetString(rowView, "EmployeeName");
            string encodedEmployeeName = HttpUtility.UrlEncode(employeeName ?? string.Empty);

            // Use the row's evaluator, else the logged-in user
            long viewEvaluatorId = SafeGetLong(rowView, "EvaluatorID");
            // Rows copied without an evaluator, and non-admin rows, have no EvaluatorID, so the
            // session user is used instead.
            if (viewEvaluatorId <= 0)
                viewEvaluatorId = ElreDor.Classes.SessionState._User.UserId;

            // Only the employee name needs URL encoding; the IDs are numeric.
            return $"Evaluation.aspx?EvaluationID={evalId}&IsManagerView=1&EvaluatorID={viewEvaluatorId}&EmployeeName={encodedEmployeeName}";
        }

        /// <summary>
        /// The mid-year link is active when a mid-year evaluation exists and either there is no
        /// year-end evaluation or the mid-year status is not yet "Completed". Once mid-year is
        /// completed and a year-end exists, this returns false and IsYearEndAssessmentLinkEnabled
        /// returns true, so those two links are never active together.
        /// </summary>
        protected bool IsMidAssessmentLinkEnabled(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return false;

            long midEvalId = SafeGetLong(rowView, "MidEvaluationID");
            if (midEvalId <= 0) return false;

            long yearEndEvalId = SafeGetLong(rowView, "YearEndEvaluationID");
            string midEvaluatorStatus = SafeGetString(rowView, "MidEvaluatorStatus");
            string normalized = (midEvaluatorStatus ?? string.Empty).Trim();
            bool isCompleted = string.Equals(normalized, "Completed", StringComparison.OrdinalIgnoreCase);

            return yearEndEvalId <= 0 || !isCompleted;
        }

        /// <summary>
        /// Needs a year-end evaluation and a "Completed" mid-year evaluator status; an empty or
        /// missing status keeps the link off.
        /// </summary>
        protected bool IsYearEndAssessmentLinkEnabled(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return false;

            long yearEndEvalId = SafeGetLong(rowView, "YearEndEvaluationID");
            if (yearEndEvalId <= 0) return false;

            // Year End link should be active only after Mid is submitted/completed.
            string midEvaluatorStatus = SafeGetString(rowView, "MidEvaluatorStatus");
            string normalized = (midEvaluatorStatus ?? string.Empty).Trim();
            bool isMidCompleted = string.Equals(normalized, "Completed", StringComparison.OrdinalIgnoreCase);

            return isMidCompleted;
        }

        /// <summary>
        /// Mid evaluation ka alag link (MidEvaluationID based).
        /// </summary>
        protected string GetMidEvaluationLinkUrl(object dataItem)
        {
            // The link is built only when enabled, so a disabled link gets an empty URL.
            if (!IsMidAssessmentLinkEnabled(dataItem)) return string.Empty;

            return GetEvaluationLinkUrlForce(dataItem, false);
        }

        /// <summary>
        /// Year End evaluation ka alag link (YearEndEvaluationID based).
        /// </summary>
        protected string GetYearEndEvaluationLinkUrl(object dataItem)
        {
            // Follows the same gate as IsYearEndAssessmentLinkEnabled, so an empty URL means the
            // mid-year step is not completed or there is no year-end evaluation.
            if (!IsYearEndAssessmentLinkEnabled(dataItem)) return string.Empty;

            return GetEvaluationLinkUrlForce(dataItem, true);
        }


        /// <summary>
        /// View rating link should be clickable even if Mid/Year link cases change.
        /// (e.g. Year End can be enabled while Mid status is completed).
        /// </summary>
        protected bool IsViewRatingLinkEnabled(object dataItem)
        {
            // True whenever either phase exists, independent of the status checks that switch the
            // mid-year and year-end links.
            var rowView = dataItem as DataRowView;
            if (rowView == null) return false;

            long midEvalId = SafeGetLong(rowView, "MidEvaluationID");
            long yearEndEvalId = SafeGetLong(rowView, "YearEndEvaluationID");

            return midEvalId > 0 || yearEndEvalId > 0;
        }

        /// <summary>
        /// Common helper with 'force' target
        /// </summary>
        private string GetEvaluationLinkUrlForce(object dataItem, bool isYearEnd)
        {
            // Builds the same URL shape as GetEvaluationLinkUrl but targets the phase the caller
            // names instead of choosing one from status; callers apply the enablement checks
            // first.
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            long evalIdFromRow = isYearEnd
                ? SafeGetLong(rowView, "YearEndEvaluationID")
                : SafeGetLong(rowView, "MidEvaluationID");

            // A row without the requested phase gives an empty URL.
            if (evalIdFromRow <= 0) return string.Empty;

            string employeeName = SafeGetString(rowView, "EmployeeName");
            string encodedEmployeeName = HttpUtility.UrlEncode(employeeName ?? string.Empty);

            // Use the row's evaluator, else the logged-in user, as GetEvaluationLinkUrl does.
            long viewEvaluatorId = SafeGetLong(rowView, "EvaluatorID");
            if (viewEvaluatorId <= 0)
                viewEvaluatorId = ElreDor.Classes.SessionState._User.UserId;
            return $"Evaluation.aspx?EvaluationID={evalIdFromRow}&IsManagerView=1&EvaluatorID={viewEvaluatorId}&EmployeeName={encodedEmployeeName}";
        }


        /// <summary>
        /// Shows the per-evaluator status when present; otherwise falls back to the
        /// MidEvaluatorDetails text, which may itself be empty.
        /// </summary>
        protected string GetMidAssessmentText(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            string status = SafeGetString(rowView, "MidEvaluatorStatus");
            if (!string.IsNullOrWhiteSpace(status)) return status;
            var midStatus = SafeGetString(rowView, "MidEvaluatorDetails");
            return midStatus;
        }

        protected string GetYearEndAssessmentText(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            long yearEndEvalId = SafeGetLong(rowView, "YearEndEvaluationID");
            // "-" marks rows with no year-end evaluation, so the grid distinguishes "no phase"
            // from "no status yet".
            if (yearEndEvalId <= 0) return "-";

            string status = SafeGetString(rowView, "YearEndEvaluatorStatus");
            if (!string.IsNullOrWhiteSpace(status)) return status;
            var yearEndStatus = SafeGetString(rowView, "YearEndEvaluatorDetails");
            return yearEndStatus;
        }

        /// <summary>
        /// Combines the employee's mid-year status with the first non-blank of three possible
        /// workflow-state columns, whichever the result set carries, and normalizes the pair.
        /// </summary>
        protected string GetMidEmployeeStatusText(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            string employeeStatus = SafeGetString(rowView, "MidEmployeeStatus");
            string workflowState = FirstNonEmpty(
                SafeGetString(rowView, "MidWorkflowState"),
                SafeGetString(rowView, "MidEmployeeWorkflowState"),
                SafeGetString(rowView, "WorkflowState"));

            return NormalizeEmployeeEvalStatus(employeeStatus, workflowState);
        }

        /// <summary>
        /// Same as the mid-year version, but it returns "-" when there is no year-end evaluation
        /// and checks only two workflow-state columns.
        /// </summary>
        protected string GetYearEndEmployeeStatusText(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            long yearEndEvalId = SafeGetLong(rowView, "YearEndEvaluationID");
            if (yearEndEvalId <= 0) return "-";

            string employeeStatus = SafeGetString(rowView, "YearEndEmployeeStatus");
            string workflowState = FirstNonEmpty(
                SafeGetString(rowView, "YearEndWorkflowState"),
                SafeGetString(rowView, "YearEndEmployeeWorkflowState"));

            return NormalizeEmployeeEvalStatus(employeeStatus, workflowState);
        }

        protected string GetMidAssessmentClass(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            // Uses the class precomputed by EnsureCombinedMidYearYearEndColumns; only when that is
            // blank is a class derived from the displayed mid-year text.
            string cls = SafeGetString(rowView, "MidAssessmentClass");
            if (!string.IsNullOrWhiteSpace(cls)) return cls;

            return ElreDor.Classes.Utility.GetEvaluationStatusClass(GetMidAssessmentText(dataItem) ?? string.Empty);
        }

        protected string GetYearEndAssessmentClass(object dataItem)
        {
            var rowView = dataItem as DataRowView;
            if (rowView == null) return string.Empty;

            // When the stored class is blank, the class is derived from the displayed text, which
            // can be "-" for rows without a year-end evaluation.
            string cls = SafeGetString(rowView, "YearEndAssessmentClass");
            if (!string.IsNullOrWhiteSpace(cls)) return cls;

            return ElreDor.Classes.Utility.GetEvaluationStatusClass(GetYearEndAssessmentText(dataItem) ?? string.Empty);
        }

        private static string SafeGetString(DataRowView row, string columnName)
        {
            // A missing column returns "" instead of throwing, so the binding helpers work on both
            // admin and manager result shapes.
            if (row == null || row.DataView?.Table?.Columns.Contains(columnName) != true)
                return string.Empty;

            // Convert.ToString returns an empty string for DBNull, so null cells read as "".
            return Convert.ToString(row[columnName], CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static long SafeGetLong(DataRowView row, string columnName)
        {
            string v = SafeGetString(row, columnName);
            // Only plain integer text parses; missing, null or non-integer text such as "12.0" all
            // give 0, which callers treat as "no evaluation".
            if (!long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
                return 0;
            return result;
        }

        private static string FirstNonEmpty(params string[] values)
        {
            if (values == null) return string.Empty;
            foreach (var v in values)
            {
                // Whitespace-only values are skipped; the first real value is returned as is, not
                // trimmed.
                if (!string.IsNullOrWhiteSpace(v)) return v;
            }
            return string.Empty;
        }

        /// <summary>
        /// Precedence: a "Submitted" workflow wins, then a "Completed" status maps to "In
        /// Progress", then an "In Progress" workflow, then a blank status falls back to the
        /// workflow text, and otherwise the status is returned. Examples: ("Completed",
        /// "Submitted") gives "Submitted"; ("Completed", "") gives "In Progress"; ("", "Draft")
        /// gives "Draft"; ("Pending", "") gives "Pending".
        /// </summary>
        private static string NormalizeEmployeeEvalStatus(string statusFromSp, string workflowState)
        {
            string workflow = (workflowState ?? string.Empty).Trim();
            string status = (statusFromSp ?? string.Empty).Trim();

            if (string.Equals(workflow, "Submitted", StringComparison.OrdinalIgnoreCase))
                return "Submitted";

            if (string.Equals(status, "Completed", StringComparison.OrdinalIgnoreCase))
                return "In Progress";

            if (string.Equals(workflow, "In Progress", StringComparison.OrdinalIgnoreCase))
                return "In Progress";

            if (string.IsNullOrWhiteSpace(status))
                return string.IsNullOrWhiteSpace(workflow) ? string.Empty : workflow;

            // Returns the fixed casing "Submitted" whatever casing the status arrived in; other
            // statuses keep their original casing, trimmed.
            if (string.Equals(status, "Submitted", StringComparison.OrdinalIgnoreCase))
                return "Submitted";

            return status;
        }

        /// <summary>
        /// Fills EvaluatorDisplay per row from the row's EvaluatorName, or for admins from all of
        /// the evaluation's evaluators, or otherwise from the given evaluator's name, using one
        /// connection for the whole table.
        /// </summary>
        private void EnsureEvaluatorDisplayColumn(DataTable table, long evaluatorId, bool isAdmin)
        {
            if (table == null) return;
            if (!table.Columns.Contains("EvaluatorDisplay")) table.Columns.Add("EvaluatorDisplay", typeof(string));
            if (!table.Columns.Contains("EvaluatorID")) table.Columns.Add("EvaluatorID", typeof(long));
            // Without an EvaluationID column the display and ID columns are added but not filled.
            if (!table.Columns.Contains("EvaluationID")) return;

            string cs = DbConfig.GetConnectionString();
            using (var conn = new SqlConnection(cs))
            {
                conn.Open();
                foreach (DataRow dr in table.Rows)
                {
                    if (dr["EvaluationID"] == DBNull.Value) continue;
                    if (!long.TryParse(Convert.ToString(dr["EvaluationID"], CultureInfo.InvariantCulture), out long evalId)) continue;

                    // If SP already returns evaluator name, use it
                    if (table.Columns.Contains("EvaluatorName") && dr["EvaluatorName"] != DBNull.Value)
                    {
                        // A name already in the row avoids a database query.
                        dr["EvaluatorDisplay"] = Convert.ToString(dr["EvaluatorName"], CultureInfo.InvariantCulture) ?? string.Empty;
                    }
                    else if (isAdmin)
                    {
                        // Admins see every evaluator of the evaluation as one comma-separated
                        // string.
                        dr["EvaluatorDisplay"] = GetAllEvaluatorsDisplay(conn, evalId);
                    }
                    else
                    {
                        // Empty when this evaluator is not listed for the evaluation.
                        dr["EvaluatorDisplay"] = GetSingleEvaluatorName(conn, evalId, evaluatorId);
                    }

                    // Rows lacking an evaluator ID are stamped with the given one, so link helpers
                    // reading EvaluatorID use it.
                    if (!table.Columns.Contains("EvaluatorID") || dr["EvaluatorID"] == DBNull.Value)
                    {
                        dr["EvaluatorID"] = evaluatorId;
                    }
                }
            }
        }

        // Admin ke liye: jaha 1,2,3 evaluator hain waha 3 rows chahiye (agar SP se ek hi row aa rahi hai)
        private void ExpandAdminEvaluatorRows(DataTable table)
        {
            // Rewrites the table in place so each evaluation appears once per evaluator listed in
            // the evaluators table, then renumbers the SN column.
            if (table == null || !table.Columns.Contains("EvaluationID")) return;

            // Ensure columns exist
            if (!table.Columns.Contains("EvaluatorID"))
                table.Columns.Add("EvaluatorID", typeof(long));
            if (!table.Columns.Contains("EvaluatorName"))
                table.Columns.Add("EvaluatorName", typeof(string));

            string cs = DbConfig.GetConnectionString();
            // Cloned after the helper columns are added, so the copy's schema includes EvaluatorID
            // and EvaluatorName.
            var newTable = table.Clone(); // same schema as original

            using (var conn = new SqlConnection(cs))
            {
                conn.Open();

                foreach (DataRow dr in table.Rows)
                {
                    // Rows whose EvaluationID is not numeric are not copied, so they drop out of
                    // the rebuilt table.
                    if (!long.TryParse(Convert.ToString(dr["EvaluationID"], CultureInfo.InvariantCulture), out long evaluationId))
                        continue;

                    // evaluators for this evaluation (from evaluators table)
                    var evaluators = GetEvaluatorsForEvaluation(conn, evaluationId);

                    // If no evaluators found, keep one row as-is (prevents blank rows)
                    if (evaluators.Count == 0)
                    {
                        // Copying the ItemArray into a new row keeps the source table's rows
                        // untouched until the final Clear.
                        var row = newTable.NewRow();
                        row.ItemArray = dr.ItemArray.Clone() as object[];
                        newTable.Rows.Add(row);
                        continue;
                    }

                    // Example: an evaluation listed with three evaluators becomes three rows in
                    // evaluator-name order, differing only in EvaluatorID and EvaluatorName.
                    foreach (var ev in evaluators)
                    {
                        var row = newTable.NewRow();
                        row.ItemArray = dr.ItemArray.Clone() as object[];

                        // Override evaluator-specific fields
                        row["EvaluatorID"] = ev.EvaluatorId;
                        row["EvaluatorName"] = ev.EvaluatorName;

                        newTable.Rows.Add(row);
                    }
                }
            }

            // Renumber SN (if SN column exists)
            if (newTable.Columns.Contains("SN"))
            {
                // SN is rewritten as 1, 2, 3 and so on across the expanded rows, so the numbering
                // stays continuous after the duplication.
                int i = 1;
                foreach (DataRow dr in newTable.Rows)
                    dr["SN"] = i++;
            }

            // Replace original rows with expanded rows
            table.Clear();
            // Clear and then ImportRow keep the caller's DataTable instance, so any existing
            // reference to it sees the expanded rows.
            foreach (DataRow dr in newTable.Rows)
                table.ImportRow(dr);
        }

        /// <summary>
        /// Reads every evaluator of an evaluation in name order over the caller's open connection;
        /// the caller owns and disposes the connection.
        /// </summary>
        private static List<EvaluatorMini> GetEvaluatorsForEvaluation(SqlConnection conn, long evaluationId)
        {
            var list = new List<EvaluatorMini>();

            using (var cmd = new SqlCommand(@"
SELECT EvaluatorID, EvaluatorName
FROM dbo.ZALREVIA_EvaluationEvaluators
WHERE EvaluationID = @EvaluationID
ORDER BY EvaluatorName;", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);

                using (var sdr = cmd.ExecuteReader())
                {
                    while (sdr.Read())
                    {
                        // Null IDs become 0 and null names become "", so every list entry is
                        // usable without null checks.
                        long evId = sdr.IsDBNull(0) ? 0 : Convert.ToInt64(sdr.GetValue(0));
                        string evName = sdr.IsDBNull(1) ? string.Empty : (Convert.ToString(sdr.GetValue(1), CultureInfo.InvariantCulture) ?? string.Empty);

                        list.Add(new EvaluatorMini
                        {
                            EvaluatorId = evId,
                            EvaluatorName = evName
                        });
                    }
                }
            }

            return list;
        }

        private static string GetSingleEvaluatorName(SqlConnection conn, long evaluationId, long evaluatorId)
        {
            using (var cmd = new SqlCommand(@"
SELECT TOP 1 EvaluatorName
FROM dbo.ZALREVIA_EvaluationEvaluators
WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);
                // Returns "" when no matching row exists or the name is null; TOP 1 takes a single
                // row if the pair is listed more than once.
                var val = cmd.ExecuteScalar();
                return (val == null || val == DBNull.Value) ? string.Empty : (Convert.ToString(val, CultureInfo.InvariantCulture) ?? string.Empty);
            }
        }

        /// <summary>
        /// Returns all evaluator names of one evaluation as a single comma-separated string, or ""
        /// when there are none.
        /// </summary>
        private static string GetAllEvaluatorsDisplay(SqlConnection conn, long evaluationId)
        {
            // FOR XML PATH('') joins ", name" pieces, and STUFF(..., 1, 2, '') strips the leading
            // two characters. For names A and B: ", A, B" becomes "A, B". TYPE with .value turns
            // XML-escaped characters back into plain text, and with no rows the result is NULL.
            using (var cmd = new SqlCommand(@"
SELECT STUFF((
    SELECT ', ' + LTRIM(RTRIM(ISNULL(EvaluatorName, '')))
    FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID
    ORDER BY EvaluatorName
    FOR XML PATH(''), TYPE
).value('.', 'NVARCHAR(MAX)'), 1, 2, '');", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);

                var val = cmd.ExecuteScalar();
                return (val == null || val == DBNull.Value) ? string.Empty : (Convert.ToString(val, CultureInfo.InvariantCulture) ?? string.Empty);
            }
        }

        /// <summary>
        /// Reads one evaluator's status on one evaluation; the caller supplies an open connection
        /// and receives "" when no row or a null status is found.
        /// </summary>
        private static string GetEvaluatorStatus(SqlConnection conn, long evaluationId, long evaluatorId)
        {
            using (var cmd = new SqlCommand(@"
SELECT TOP 1 [Status]
FROM dbo.ZALREVIA_EvaluationEvaluators
WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;", conn))
            {
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);
                var val = cmd.ExecuteScalar();
                return (val == null || val == DBNull.Value) ? string.Empty : (Convert.ToString(val, CultureInfo.InvariantCulture) ?? string.Empty);
            }
        }

        /// <summary>
        /// Builds ReviewPeriodDisplay from ReviewPeriod, using the Year column or else the
        /// DateOfReview year to label non-date periods.
        /// </summary>
        private static void EnsureReviewPeriodDisplayColumn(DataTable table)
        {
            if (table == null) return;

            if (!table.Columns.Contains("ReviewPeriodDisplay"))
                table.Columns.Add("ReviewPeriodDisplay", typeof(string));

            bool hasDateOfReview = table.Columns.Contains("DateOfReview");
            bool hasReviewPeriod = table.Columns.Contains("ReviewPeriod");
            bool hasYear = table.Columns.Contains("Year");

            foreach (DataRow dr in table.Rows)
            {
                object periodValue = hasReviewPeriod ? dr["ReviewPeriod"] : null;
                string rawPeriod = (periodValue != null && periodValue != DBNull.Value)
                    ? Convert.ToString(periodValue, CultureInfo.InvariantCulture) ?? string.Empty
                    : string.Empty;

                // Year takes precedence; DateOfReview is consulted only when the Year column is
                // absent or null, so a non-numeric Year leaves the year unset.
                int? year = null;
                if (hasYear && dr["Year"] != DBNull.Value)
                {
                    if (int.TryParse(Convert.ToString(dr["Year"], CultureInfo.InvariantCulture), out int y)) year = y;
                }
                else if (hasDateOfReview && dr["DateOfReview"] != DBNull.Value)
                {
                    if (dr["DateOfReview"] is DateTime dt0)
                        year = dt0.Year;
                    else if (DateTime.TryParse(Convert.ToString(dr["DateOfReview"], CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dtParsed0))
                        year = dtParsed0.Year;
                }

                // Prefer ReviewPeriod first (Q values can be text, not date)
                if (DateTime.TryParse(rawPeriod, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedPeriod))
                {
                    // Square brackets are copied literally by .NET custom format strings, so the
                    // output is month/day followed by the four-digit year in brackets.
                    dr["ReviewPeriodDisplay"] = parsedPeriod.ToString("MM/dd [yyyy]", CultureInfo.InvariantCulture);
                }
                else if (year.HasValue && !string.IsNullOrWhiteSpace(rawPeriod) && !rawPeriod.Contains("(") && !rawPeriod.Contains(")"))
                {
                    // Examples that are NOT date: Mid, Q1, Q2, QA, QB
                    dr["ReviewPeriodDisplay"] = $"{rawPeriod} ({year.Value})";
                }
                else if (year.HasValue && string.IsNullOrWhiteSpace(rawPeriod))
                {
                    // With no period text, the year alone is shown.
                    dr["ReviewPeriodDisplay"] = year.Value.ToString();
                }
                else
                {
                    // Text that already contains parentheses is kept as is, which avoids adding a
                    // second year suffix, and when no year is known the raw text (possibly empty)
                    // is shown. Example: "Q1" with a known year becomes "Q1 (year)", while "Mid
                    // (1)" stays unchanged.
                    dr["ReviewPeriodDisplay"] = rawPeriod;
                }
            }
        }

        /// <summary>
        /// Small holder for one row of the evaluators query; the name defaults to "" so it is never
        /// null.
        /// </summary>
        private sealed class EvaluatorMini
        {
            public long EvaluatorId { get; set; }
            public string EvaluatorName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Sets up the controls needed before the first bind; currently only the employee
        /// drop-down.
        /// </summary>
        private void FirstPos()
        {
            FillProjectLead();
        }
        private void FillProjectLead()
        {
            // Binds the first table of the users DataSet to ddlEmployee, passing "Name" and "Id"
            // as the column names along with "Select" and "0".
            DataTable dtUser = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlEmployee, dtUser, "Name", "Id", "Select", "0", "0");
        }

    }
}
