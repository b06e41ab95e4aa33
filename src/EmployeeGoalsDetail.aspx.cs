/*
 * Lists the signed-in user's own evaluations in a repeater and expands each evaluation row into
 * one row per evaluator, with that evaluator's mid-year and year-end status. Page_Load first
 * requires a session user with a role, then on the first request fills the employee dropdown and
 * binds the list. The protected helpers are called from the repeater's data-binding expressions;
 * they read columns through the SafeGet helpers, so a missing or unparseable column becomes empty
 * text or 0. Assigning an evaluator takes two postbacks: the row command stores the employee and
 * year in hidden fields and opens the modal, and the submit button reads them back and forwards
 * the evaluation to each chosen evaluator. Deleting a draft either removes one evaluator or
 * deletes the whole draft, depending on how many evaluators the evaluation currently has.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor
{
    public partial class EmployeeGoalsDetail : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        EvaluationUser _EvaluationClass = new EvaluationUser();
        EvaluationWorkflowService _EvaluationWorkflow = new EvaluationWorkflowService();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        UserClass _UserClass = new UserClass();
        private const string ContactsSessionKey = "Contacts";

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the visitor to login. Redirect with true ends
            // the response, so nothing below runs for an anonymous request.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // The loader is shown on every request and is hidden only in BindRepeater's success
            // path.
            PageLoaderHelper.ShowPageLoader(this);

            if (!IsPostBack)
            {
                // Show toast after redirect from delete draft
                if (string.Equals(Request.QueryString["deleted"], "1", StringComparison.OrdinalIgnoreCase))
                {
                    // After showing the toast, the script removes the deleted flag from the
                    // address bar with history.replaceState, so a browser refresh does not show
                    // the toast again.
                    ScriptManager.RegisterStartupScript(this, GetType(), "draftDeleted", "toastr.success('Draft evaluation deleted.'); if (history && history.replaceState) { var u = new URL(window.location.href); u.searchParams.delete('deleted'); history.replaceState(null, document.title, u.toString()); }", true);
                }
                // The dropdown is filled only on the first request, so on postbacks it keeps the
                // selection restored from view state.
                FirstPos();
                BindRepeater();
            }
        }

        private void BindRepeater()
        {
            try
            {
                int UserId = Convert.ToInt32(Request.QueryString["UserId"]);
                string Employee_Id = ddlEmployee.SelectedValue;
                // An empty date box means no bound. Non-empty text that does not parse in the
                // current culture throws, and the catch below reports it with the generic message.
                DateTime? Start_Dt = string.IsNullOrEmpty(txtStartDate.Text) ? (DateTime?)null : DateTime.Parse(txtStartDate.Text);
                DateTime? End_Dt = string.IsNullOrEmpty(txtEndDate.Text) ? (DateTime?)null : DateTime.Parse(txtEndDate.Text);

                // Rows are always fetched for the session user's id, within whatever date bounds
                // were parsed.
                DataSet dataSet = _EvaluationClass.GetSelfEmployeeEvaluations(SessionState._User.UserId, Start_Dt, End_Dt);
                // The expansion must run before binding because it replaces the table inside the
                // set; binding reads the set's first table afterwards.
                ExpandRowsPerEvaluator(dataSet);
                _FillControls.FillRepeater(Repeater1, dataSet.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                // Any failure in parsing, loading or expanding ends here. It is logged and shown
                // to the user only as a fixed message.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Builds a copy of the first table in which each evaluation row is repeated once per
        /// evaluator. For example, a row with MidEvaluationID 10, no year-end id and evaluators 5
        /// and 7 becomes two rows. They carry EvaluatorID 5 and 7, with MidStatus taken from
        /// GetSingleEvaluatorStatus(10,5) and (10,7). YearEndStatus stays DBNull on both rows.
        /// </summary>
        private void ExpandRowsPerEvaluator(DataSet dataSet)
        {
            if (dataSet == null || dataSet.Tables.Count == 0) return;
            DataTable table = dataSet.Tables[0];
            if (table == null) return;

            // The four columns are added to the source table before cloning, so the clone inherits
            // them and copying ItemArray between the tables lines up column for column.
            if (!table.Columns.Contains("EvaluatorName")) table.Columns.Add("EvaluatorName", typeof(string));
            if (!table.Columns.Contains("EvaluatorID")) table.Columns.Add("EvaluatorID", typeof(long));
            if (!table.Columns.Contains("MidStatus")) table.Columns.Add("MidStatus", typeof(string));
            if (!table.Columns.Contains("YearEndStatus")) table.Columns.Add("YearEndStatus", typeof(string));

            // Clone copies only the schema, so the expanded table starts with no rows.
            var expanded = table.Clone();

            // Cache evaluator list per evaluation id to avoid repeated DB hits.
            var evaluatorsByEvaluationId = new Dictionary<long, List<Tuple<long, string, string, string>>>();

            // Cache per (evaluationId:evaluatorId) status for MID and YEAR per-evaluator.
            var statusByEvalEvalr = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            
            foreach (DataRow row in table.Rows)
            {
                if (row == null) continue;
                long midEvaluationId = 0;
                long yearEndEvaluationId = 0;
                if (table.Columns.Contains("MidEvaluationID") && row["MidEvaluationID"] != DBNull.Value)
                {
                    // If TryParse fails, the id stays 0, which is treated the same as a missing
                    // id.
                    long.TryParse(Convert.ToString(row["MidEvaluationID"], CultureInfo.InvariantCulture), out midEvaluationId);
                }
                if (table.Columns.Contains("YearEndEvaluationID") && row["YearEndEvaluationID"] != DBNull.Value)
                {
                    long.TryParse(Convert.ToString(row["YearEndEvaluationID"], CultureInfo.InvariantCulture), out yearEndEvaluationId);
                }
                // Evaluators are looked up by the mid-year id when it is positive, otherwise by
                // the year-end id. For example, mid 0 and year-end 22 gives 22.
                long evaluationId = midEvaluationId > 0 ? midEvaluationId : yearEndEvaluationId;
                // A row with no usable id is copied once, unchanged, and its added columns stay
                // DBNull.
                if (evaluationId <= 0)
                {
                    DataRow fallback = expanded.NewRow();
                    fallback.ItemArray = row.ItemArray;
                    expanded.Rows.Add(fallback);
                    continue;
                }

                List<Tuple<long, string, string, string>> evaluators;
                // Each distinct evaluation id is fetched only once per pass. A lookup that fails
                // or returns null is cached as an empty list, so it is not retried, and its rows
                // pass through as single rows.
                if (!evaluatorsByEvaluationId.TryGetValue(evaluationId, out evaluators))
                {
                    try
                    {
                        evaluators = _EvaluationClass.GetEvaluationEvaluators((int)evaluationId)
                                    ?? new List<Tuple<long, string, string, string>>();
                    }
                    catch
                    {
                        evaluators = new List<Tuple<long, string, string, string>>();
                    }

                    evaluatorsByEvaluationId[evaluationId] = evaluators;
                }

                // When an evaluation has no evaluators, its original row is kept once rather than
                // dropped.
                if (evaluators == null || evaluators.Count == 0)
                {
                    DataRow fallback = expanded.NewRow();
                    fallback.ItemArray = row.ItemArray;
                    expanded.Rows.Add(fallback);
                    continue;
                }

                // Only Item1 (the evaluator id) and Item2 (the name) are read from each tuple; a
                // null name becomes empty text.
                foreach (var evaluator in evaluators)
                {
                    DataRow newRow = expanded.NewRow();
                    newRow.ItemArray = row.ItemArray;
                    newRow["EvaluatorID"] = evaluator.Item1;
                    newRow["EvaluatorName"] = evaluator.Item2 ?? string.Empty;

                    long evaluatorId = evaluator.Item1;

                    // A status is looked up only when both ids are positive; otherwise the status
                    // column stays DBNull.
                    if (midEvaluationId > 0 && evaluatorId > 0)
                    {
                        // The cache key joins the evaluation id and the evaluator id, for example
                        // "10:5". Mid-year and year-end lookups share one dictionary, keyed by
                        // their own evaluation ids.
                        string key = midEvaluationId + ":" + evaluatorId;
                        if (!statusByEvalEvalr.TryGetValue(key, out string midStatus))
                        {
                            try
                            {
                                midStatus = _EvaluationClass.GetSingleEvaluatorStatus(midEvaluationId, evaluatorId);
                            }
                            catch
                            {
                                midStatus = string.Empty;
                            }
                            // A failed lookup and a null result are both stored as trimmed empty
                            // text, so the same pair is not queried again during this pass.
                            statusByEvalEvalr[key] = (midStatus ?? string.Empty).Trim();
                        }
                        newRow["MidStatus"] = statusByEvalEvalr[key];
                    }
                    if (yearEndEvaluationId > 0 && evaluatorId > 0)
                    {
                        string key = yearEndEvaluationId + ":" + evaluatorId;
                        if (!statusByEvalEvalr.TryGetValue(key, out string yearEndStatus))
                        {
                            try
                            {
                                yearEndStatus = _EvaluationClass.GetSingleEvaluatorStatus(yearEndEvaluationId, evaluatorId);
                            }
                            catch
                            {
                                yearEndStatus = string.Empty;
                            }
                            statusByEvalEvalr[key] = (yearEndStatus ?? string.Empty).Trim();
                        }
                        newRow["YearEndStatus"] = statusByEvalEvalr[key];
                    }
                    expanded.Rows.Add(newRow);
                }
            }

            // The original table is removed before the expanded one is added, so the table name
            // stays unique within the set.
            dataSet.Tables.Remove(table);
            expanded.TableName = table.TableName;
            dataSet.Tables.Add(expanded);
        }

        /// <summary>
        /// Status text is taken in priority order: a non-blank EvaluatorStatus, then a non-blank
        /// Status, then WorkflowState even if it is blank. For example, EvaluatorStatus "" with
        /// Status "Completed" gives "Completed". An item that is not a DataRowView gives empty
        /// text.
        /// </summary>
        protected string GetStatusText(object dataItem)
        {
            if (dataItem is DataRowView row)
            {
                if (row.DataView?.Table?.Columns.Contains("EvaluatorStatus") == true)
                {
                    string evaluatorStatus = Convert.ToString(row["EvaluatorStatus"], CultureInfo.InvariantCulture) ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(evaluatorStatus))
                    {
                        return evaluatorStatus;
                    }
                }

                if (row.DataView?.Table?.Columns.Contains("Status") == true)
                {
                    string status = Convert.ToString(row["Status"], CultureInfo.InvariantCulture) ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(status))
                    {
                        return status;
                    }
                }

                if (row.DataView?.Table?.Columns.Contains("WorkflowState") == true)
                {
                    return Convert.ToString(row["WorkflowState"], CultureInfo.InvariantCulture) ?? string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The View Rating link is shown when either evaluation id is positive; missing or
        /// non-numeric ids count as 0.
        /// </summary>
        protected bool ShouldShowViewRating(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return false;
            }

            long midEvaluationId = SafeGetLong(row, "MidEvaluationID");
            long yearEndEvaluationId = SafeGetLong(row, "YearEndEvaluationID");
            return midEvaluationId > 0 || yearEndEvaluationId > 0;
        }

        protected string GetViewRatingUrl(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return string.Empty;
            }

            long employeeId = SafeGetLong(row, "Employee_Id");
            string employeeName = SafeGetString(row, "EmployeeName");
            int year = SafeGetInt(row, "ReviewYear");
            long midEvaluationId = SafeGetLong(row, "MidEvaluationID");
            long yearEndEvaluationId = SafeGetLong(row, "YearEndEvaluationID");

            long evaluationId = 0;
            try
            {
                // The workflow service's answer is preferred. If it throws, evaluationId stays 0
                // and the row's own columns decide the id.
                evaluationId = _EvaluationWorkflow.ResolveEmployeeViewEvaluationId(employeeId, year);
            }
            catch
            {
                // fall through to row columns
            }

            if (evaluationId <= 0)
            {
                // Fallback rule: the year-end id is used only when the mid-year evaluation is
                // Completed (in either status column, ignoring case) and a year-end id exists. For
                // example, mid 10 Completed with year-end 22 gives 22; mid 10 not completed gives
                // 10.
                bool midCompleted = string.Equals(SafeGetString(row, "MidEvaluatorStatus"), "Completed", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(SafeGetString(row, "MidStatus"), "Completed", StringComparison.OrdinalIgnoreCase);
                evaluationId = midCompleted && yearEndEvaluationId > 0 ? yearEndEvaluationId : midEvaluationId;
            }

            // With no id from either source, an empty URL is returned.
            if (evaluationId <= 0)
            {
                return string.Empty;
            }

            long evaluatorId = SafeGetLong(row, "EvaluatorID");
            // Only the name is URL-encoded; the other query values are numbers formatted directly.
            string encodedEmployeeName = System.Web.HttpUtility.UrlEncode(employeeName ?? string.Empty);
            string url = $"Evaluation.aspx?UserId={employeeId}&EvaluationID={evaluationId}&EmployeeName={encodedEmployeeName}&Year={year}&IsEvaluation=1";
            // EvaluatorID is appended only for expanded rows that carry a positive evaluator id.
            if (evaluatorId > 0)
            {
                url += $"&EvaluatorID={evaluatorId}";
            }

            return url;
        }

        protected long GetAssignEvaluatorEvaluationId(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return 0;
            }

            long midEvaluationId = SafeGetLong(row, "MidEvaluationID");
            long yearEndEvaluationId = SafeGetLong(row, "YearEndEvaluationID");
            bool midCompleted = string.Equals(SafeGetString(row, "MidEvaluatorStatus"), "Completed", StringComparison.OrdinalIgnoreCase)
                || string.Equals(SafeGetString(row, "MidStatus"), "Completed", StringComparison.OrdinalIgnoreCase);

            // This uses the same rule as the view fallback, but if the result is not positive it
            // then takes the year-end id. For example, mid 0 and year-end 22: the mid-year is not
            // completed, which gives 0, then 22.
            long evaluationId = midCompleted && yearEndEvaluationId > 0 ? yearEndEvaluationId : midEvaluationId;
            if (evaluationId <= 0)
            {
                evaluationId = yearEndEvaluationId;
            }

            return evaluationId;
        }

        protected long GetAssignEvaluatorEmployeeId(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return 0;
            }

            return SafeGetLong(row, "Employee_Id");
        }

        protected int GetAssignEvaluatorYear(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return 0;
            }

            return SafeGetInt(row, "ReviewYear");
        }

        /// <summary>Repeater CommandArgument: employeeId|year</summary>
        protected string GetAssignEvaluatorArgs(object dataItem)
        {
            // Produces the "employeeId|year" argument, for example "42|2024". A non-row item gives
            // "0|0", which lnkAssignEvaluator_Command rejects.
            long employeeId = GetAssignEvaluatorEmployeeId(dataItem);
            int year = GetAssignEvaluatorYear(dataItem);
            return employeeId.ToString() + "|" + year.ToString();
        }

        protected bool ShouldShowDeleteDraft(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return false;
            }

            // A row whose year-end workflow state is In Progress or Draft never shows the delete
            // link.
            string yearEndState = SafeGetString(row, "YearEndWorkflowState");
            if (IsDeletableDraftWorkflowState(yearEndState))
            {
                return false;
            }

            // The link also needs a candidate id from GetDeleteDraftEvaluationId; without one it
            // is hidden.
            long deleteEvaluationId = GetDeleteDraftEvaluationId(dataItem);
            if (deleteEvaluationId <= 0)
            {
                return false;
            }

            long yearEndEvaluationId = SafeGetLong(row, "YearEndEvaluationID");
            // When the candidate is the year-end id, both the year-end status and the year-end
            // workflow state must be draft-like.
            if (yearEndEvaluationId > 0 && deleteEvaluationId == yearEndEvaluationId)
            {
                string yearEndStatus = SafeGetString(row, "YearEndStatus");
                if (!IsDeletableDraftWorkflowState(yearEndStatus))
                {
                    return false;
                }
                string workflowState = SafeGetString(row, "YearEndWorkflowState");
                return IsDeletableDraftWorkflowState(workflowState);
            }

            long midEvaluationId = SafeGetLong(row, "MidEvaluationID");
            // When the candidate is the mid-year id, both MidStatus (the per-evaluator value from
            // the expansion) and MidWorkflowState must be In Progress or Draft.
            if (midEvaluationId > 0 && deleteEvaluationId == midEvaluationId)
            {
                string midStatus = SafeGetString(row, "MidStatus");
                if (!IsDeletableDraftWorkflowState(midStatus))
                {
                    return false;
                }
                string midWorkflowState = SafeGetString(row, "MidWorkflowState");
                return IsDeletableDraftWorkflowState(midWorkflowState);
            }

            return false;
        }

        /// <summary>
        /// Only a positive mid-year id whose MidWorkflowState is draft-like is returned; every
        /// other case returns 0.
        /// </summary>
        protected long GetDeleteDraftEvaluationId(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return 0;
            }

            long midEvaluationId = SafeGetLong(row, "MidEvaluationID");
            if (midEvaluationId > 0 && IsDeletableDraftWorkflowState(SafeGetString(row, "MidWorkflowState")))
            {
                return midEvaluationId;
            }

            return 0;
        }

        /// <summary>CommandArgument = EvaluationID|EvaluatorID (EvaluatorID used when multiple evaluators).</summary>
        protected string GetDeleteDraftCommandArgument(object dataItem)
        {
            if (!(dataItem is DataRowView row))
            {
                return "0|0";
            }

            // Produces, for example, "10|5". A row that is not deletable gives "0|5" or "0|0",
            // which the delete handler ignores because the id must be positive.
            long evalId = GetDeleteDraftEvaluationId(dataItem);
            long evaluatorId = SafeGetLong(row, "EvaluatorID");
            return evalId.ToString(CultureInfo.InvariantCulture) + "|" + evaluatorId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The comparison trims and ignores case, so " draft " qualifies. Null becomes empty text
        /// and does not qualify.
        /// </summary>
        private static bool IsDeletableDraftWorkflowState(string workflowState)
        {
            string s = (workflowState ?? string.Empty).Trim();
            return string.Equals(s, "In Progress", StringComparison.OrdinalIgnoreCase)
                || string.Equals(s, "Draft", StringComparison.OrdinalIgnoreCase);
        }

        private static string SafeGetString(DataRowView row, string columnName)
        {
            // A null row or a missing column gives empty text, and DBNull also converts to empty
            // text.
            if (row == null || row.DataView?.Table?.Columns.Contains(columnName) != true)
            {
                return string.Empty;
            }
            return Convert.ToString(row[columnName], CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static long SafeGetLong(DataRowView row, string columnName)
        {
            string raw = SafeGetString(row, columnName);
            // Anything that is not a plain integer, such as empty or decimal text, becomes 0, so 0
            // also stands for absent.
            return long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : 0;
        }

        private static int SafeGetInt(DataRowView row, string columnName)
        {
            string raw = SafeGetString(row, columnName);
            return int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
        }

        protected void lnkDeleteDraft_Command(object sender, CommandEventArgs e)
        {
            try
            {
                string raw = Convert.ToString(e.CommandArgument, CultureInfo.InvariantCulture) ?? string.Empty;
                string[] parts = raw.Split('|');
                // Split always returns at least one part. A first part that does not parse, or is
                // not positive, ends the handler silently.
                if (parts.Length < 1 || !long.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long evaluationId) || evaluationId <= 0)
                {
                    return;
                }

                long evaluatorId = 0;
                if (parts.Length > 1)
                {
                    // If the evaluator part does not parse, it stays 0, which forces the
                    // whole-draft path below.
                    long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out evaluatorId);
                }

                bool ok;
                int totalEvaluators = 0;
                try
                {
                    totalEvaluators = _EvaluationClass.GetEvaluationEvaluatorCount(evaluationId);
                }
                catch
                {
                    // If the count lookup fails, fall back to the full delete path.
                    totalEvaluators = 0;
                }

                // Only drop the single evaluator row when this evaluation currently has
                // two or more evaluator rows.
                if (totalEvaluators > 1 && evaluatorId > 0)
                {
                    // This path removes only the chosen evaluator, leaving the evaluation and its
                    // other evaluators in place.
                    ok = _EvaluationClass.DeleteEvaluatorFromEvaluation(evaluationId, evaluatorId);
                }
                else
                {
                    // This path deletes the whole draft and passes the session user's id along
                    // with the evaluation id. A false result shows the draft-only message.
                    ok = _EvaluationClass.DeleteEmployeeEvaluationDraft(evaluationId, SessionState._User.UserId);
                }

                if (ok)
                {
                    // Redirects with deleted=1 to EmployeeEvaluationDetail.aspx and ends the
                    // response.
                    Response.Redirect("EmployeeEvaluationDetail.aspx?deleted=1", true);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "draftNotDeleted", "toastr.error('Unable to delete. Only draft (In Progress) evaluations can be deleted.');", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "draftDeleteErr", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        protected void lnkAssignEvaluator_Command(object sender, CommandEventArgs e)
        {
            try
            {
                string raw = Convert.ToString(e.CommandArgument, CultureInfo.InvariantCulture) ?? "";
                string[] parts = raw.Split('|');
                if (parts.Length < 2)
                {
                    return;
                }

                // These parse in the current culture. A non-positive employee id or year ends the
                // handler without any message.
                if (!long.TryParse(parts[0], out long employeeId) || employeeId <= 0)
                {
                    return;
                }
                if (!int.TryParse(parts[1], out int year) || year <= 0)
                {
                    return;
                }

                // The hidden fields carry the employee and year to the submit postback, because
                // submitting the modal is a separate request.
                hfAssignEmployeeId.Value = employeeId.ToString();
                hfAssignYear.Value = year.ToString();
                // The evaluator list is rebuilt each time the modal opens.
                BindAssignEvaluatorDropdown();
                ScriptManager.RegisterStartupScript(this, GetType(), "showAssignEvaluatorModal", "showAssignEvaluatorModal();", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "assignEvalErr", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        protected void btnAssignEvaluatorSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // The hidden values come back from the browser, so they are parsed and checked
                // again before use.
                if (!long.TryParse(hfAssignEmployeeId.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long employeeId) || employeeId <= 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "assignEvalBadId", "toastr.error('Invalid EmployeeID.');", true);
                    return;
                }
                if (!int.TryParse(hfAssignYear.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int year) || year <= 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "assignEvalBadYear", "toastr.error('Invalid Year.');", true);
                    return;
                }

                // The placeholder item has an empty value and is excluded here even if it is
                // selected.
                List<string> selected = lstAssignEvaluator.Items.Cast<ListItem>()
                    .Where(i => i.Selected && !string.IsNullOrEmpty(i.Value))
                    .Select(i => i.Value)
                    .ToList();
                if (selected.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "assignEvalPick", "toastr.error('Please select evaluator.'); showAssignEvaluatorModal();", true);
                    return;
                }

                // Each parsed positive id is forwarded separately, and values that do not parse
                // are skipped. If a forward throws partway, the earlier forwards have already
                // happened and the catch reports a failure.
                foreach (string val in selected)
                {
                    if (long.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out long evaluatorId) && evaluatorId > 0)
                    {
                        _EvaluationWorkflow.ForwardToEvaluator(employeeId, year, evaluatorId);
                    }
                }

                // The list is rebound so the newly assigned evaluators appear as rows.
                BindRepeater();
                ScriptManager.RegisterStartupScript(this, GetType(), "assignEvalOk", "hideAssignEvaluatorModal(); toastr.success('Evaluator(s) assigned successfully.');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "assignEvalFail", "hideAssignEvaluatorModal(); toastr.error('Unable to assign evaluator.');", true);
            }
        }

        private void FirstPos()
        {
            FillProjectLead();
        }

        private void FillProjectLead()
        {
            // The first table of GetUsersDDL fills ddlEmployee from its Name and Id columns.
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlEmployee, dt, "Name", "Id", "Select", "0", "0");
        }

        private void BindAssignEvaluatorDropdown()
        {
            try
            {
                if (lstAssignEvaluator == null)
                {
                    return;
                }

                // The list is cleared first so repeated opens do not duplicate items. The
                // blank-valued placeholder is filtered out at submit.
                lstAssignEvaluator.Items.Clear();
                lstAssignEvaluator.Items.Add(new ListItem("-- Select Evaluator --", ""));
                var dt = _CommonClass.GetManagerUsersDDL().Tables[0];
                if (dt == null)
                {
                    return;
                }

                // Hide the currently logged-in user from the assign-evaluator list.
                if (dt.Columns.Contains("Id") && SessionState._User != null)
                {
                    string currentUserId = Convert.ToString(SessionState._User.UserId, CultureInfo.InvariantCulture);
                    // Id is compared as a quoted literal in a DataTable filter expression, with
                    // any single quotes doubled. Select returns an array, so removing rows inside
                    // this loop does not change the collection being iterated.
                    foreach (DataRow row in dt.Select("Id = '" + currentUserId.Replace("'", "''") + "'"))
                    {
                        dt.Rows.Remove(row);
                    }
                    // This commits the table's pending row changes before the remaining rows are
                    // read.
                    dt.AcceptChanges();
                }
                foreach (DataRow row in dt.Rows)
                {
                    // A missing Name or Id column throws; the catch logs it and leaves the list
                    // holding whatever items were already added.
                    string name = Convert.ToString(row["Name"], CultureInfo.InvariantCulture) ?? string.Empty;
                    string value = Convert.ToString(row["Id"], CultureInfo.InvariantCulture) ?? "0";
                    lstAssignEvaluator.Items.Add(new ListItem(name, value));
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }
    }
}
