/*
 * Drives a Web Forms evaluation page on which an employee rates themself per question and
 * evaluators add ratings and notes, on a Mid Year and a Year End record per employee and year.
 * Page_Load reads the query string, pairs the two records and may redirect a manager between them.
 * On first load it fills the header through LoadEvaluationForm, preloads per-question response
 * dictionaries and binds the category repeater, whose question rows read them. Role survives
 * postbacks in hdn_Employee and hdn_Manager, and status lives in Session["Status"].
 * btnSubmit_Click saves the employee side; btnManager_Click saves the evaluator side, statuses and
 * notifications.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using System.Globalization;


namespace ElreDor.Evaluation
{
    public partial class Evaluation : System.Web.UI.Page
    {
        /// <summary>
        /// Data-access object behind nearly every read and write on this page; its methods return
        /// DataTable or DataSet results, tuple lists of linked evaluators, or EmployeeEvaluation
        /// headers.
        /// </summary>
        EvaluationUser _EvaluationClass = new EvaluationUser();
        /// <summary>
        /// Used by IsMidYearCompletedForAllEvaluators, which reads the per-employee, per-year cycle
        /// snapshot through it.
        /// </summary>
        private EvaluationWorkflowService _EvaluationWorkflow = new EvaluationWorkflowService();
        ErrorLog _ErrorLog = new ErrorLog();
        FillControls _FillControls = new FillControls();
        Classes.Common _CommonClass = new Classes.Common();
        SendMail _SendMail = new SendMail();
        /// <summary>
        /// Rating options from GetRatingQuestion, loaded on every request; the first table's Name
        /// and Id columns fill both rating dropdowns in every question row, so it must be set
        /// before any repeater is bound.
        /// </summary>
        DataSet users;
        /// <summary>
        /// Query-string flags kept as strings and compared to "1". Page_Load fills them at its
        /// start and, on first load, reads the IsEvaluation, IshrView and IsManagerView keys again
        /// before branching on them.
        /// </summary>
        string IsManagerView = "";
        string IshrView = "";
        /// <summary>
        /// Raw EvaluationID query value, empty for a new self-evaluation. Most helpers parse it
        /// with long.TryParse and return early when it is blank or not numeric;
        /// rptQuestions_ItemDataBound re-reads it from the query string for every row.
        /// </summary>
        string EvaluationID = "";
        string IsEmployee = "";
        private Classes.UserClass _UserClass = new Classes.UserClass();

        string EmployeePosition = "";
        /// <summary>
        /// Preloaded response rows keyed by QuestionID: the employee's answers and the evaluator's
        /// ratings and notes for this record. They are filled only on first load by the preload
        /// methods and read by rptQuestions_ItemDataBound; a null dictionary means that prefill is
        /// skipped.
        /// </summary>
        private Dictionary<int, DataRow> _employeeResponsesByQuestionId;
        private Dictionary<int, DataRow> _evaluatorResponsesByQuestionId;
        /// <summary>
        /// Same shape for the paired Mid Year record; filled only in combined Year End mode and
        /// shown read-only beside the Year End inputs.
        /// </summary>
        private Dictionary<int, DataRow> _midEmployeeResponsesByQuestionId;
        private Dictionary<int, DataRow> _midEvaluatorResponsesByQuestionId;
        /// <summary>
        /// Employee owner of the loaded record, set by LoadEvaluationForm from a positive
        /// Employee_Id. It is null for new forms and on postbacks, because LoadEvaluationForm runs
        /// only on first load.
        /// </summary>
        private int? _evaluationEmployeeId;
        /// <summary>
        /// Evaluator whose data is being viewed. It is set from a positive EvaluatorID query value;
        /// for an employee viewing a submitted record without one, LoadEvaluationForm defaults it
        /// to the first linked evaluator.
        /// </summary>
        private int? _viewEvaluatorId;
        /// <summary>
        /// Manager-view state computed in Page_Load: whether this evaluator's step is Completed,
        /// and whether the resubmit window for the resolved year is still open. Together they
        /// decide the manager buttons' visibility and enabled state.
        /// </summary>
        private bool _isCurrentEvaluatorCompleted;
        private bool _isManagerResubmitWindowOpen;
        private int? _managerResubmitYear;
        /// <summary>
        /// Set in Page_Load for the employee view when the selected evaluator has status Completed;
        /// it gates loading of evaluator ratings and notes for the employee.
        /// </summary>
        private bool _employeeCanViewEvaluatorFeedback;
        /// <summary>
        /// Paired record ids for one employee and year, reset and resolved at the start of every
        /// request by ResolvePairedEvaluationIdsForCombinedUx.
        /// </summary>
        private long? _midEvalId;
        private long? _yearEndEvalId;

        /// <summary>
        /// True when the page is in employee mode (hdn_Employee "1"), an EvaluationID is present,
        /// and Session["Status"] reads "Submitted". Page_Load and LoadEvaluationForm rewrite
        /// Session["Status"], so the answer depends on when it is read; during repeater binding it
        /// reflects the status derived from the selected evaluator's step. It drives the employee's
        /// evaluator columns, the evaluator dropdown binding and the read-only state of the
        /// evaluator note.
        /// </summary>
        private bool IsEmployeeViewRating
        {
            get
            {
                if (hdn_Employee.Value == "1" && !string.IsNullOrWhiteSpace(EvaluationID))
                {
                    // Evaluator rating should be shown ONLY AFTER the evaluation has been submitted.
                    return Session["Status"]?.ToString() == "Submitted";
                }

                return false;
            }
        }

        /// <summary>
        /// Fills _employeeResponsesByQuestionId for the employee view. The employee id starts as
        /// the session user and is replaced by a positive UserId query value, else by
        /// _evaluationEmployeeId from the loaded header. A positive EvaluatorID query value narrows
        /// the lookup, otherwise null is passed. One row is kept per question: the one with the
        /// latest UpdatedOn, or CreatedOn when UpdatedOn is missing or null.
        /// </summary>
        private void PreloadEmployeeResponsesIfNeeded()
        {
            if (hdn_Employee.Value != "1")
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(EvaluationID))
            {
                return;
            }

            if (!long.TryParse(EvaluationID, out long evaluationId))
            {
                return;
            }

            int employeeId = Convert.ToInt32(Classes.SessionState._User.UserId);
            if (int.TryParse(Request.QueryString["UserId"], out int uid) && uid > 0)
            {
                employeeId = uid;
            }
            else if (_evaluationEmployeeId.HasValue && _evaluationEmployeeId.Value > 0)
            {
                employeeId = _evaluationEmployeeId.Value;
            }

            long? eid = null;
            if (int.TryParse(Request.QueryString["EvaluatorID"], out int eidInt) && eidInt > 0)
            {
                eid = eidInt;
            }

            // A null or non-numeric QuestionID in the result makes Convert.ToInt32 throw during
            // grouping; the exception surfaces in Page_Load's catch, which logs it and shows the
            // generic toast.
            var dt = _EvaluationClass.GetEmployeeEvaluationResponses(evaluationId, employeeId, eid);

            // One row per question for display.
            // NOTE: Due to legacy duplicate data (e.g., EvaluatorID = 0), we dedupe by choosing the latest row per QuestionID.
            _employeeResponsesByQuestionId = dt.AsEnumerable()
                .GroupBy(r => Convert.ToInt32(r["QuestionID"]))
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        // Prefer most recently updated/created row if multiple exist for the same QuestionID
                        DataRow best = null;
                        // Worked case: question 7 has one row with only CreatedOn set to time A
                        // and another with UpdatedOn set to a later time B; the second row wins
                        // because B > A. Rows without either timestamp score DateTime.MinValue,
                        // and since the comparison is strict, the first such row met in the group
                        // stays chosen among ties.
                        DateTime bestTs = DateTime.MinValue;

                        foreach (var r in g)
                        {
                            DateTime ts = DateTime.MinValue;
                            try
                            {
                                if (dt.Columns.Contains("UpdatedOn") && r["UpdatedOn"] != DBNull.Value)
                                {
                                    ts = Convert.ToDateTime(r["UpdatedOn"]);
                                }
                                else if (dt.Columns.Contains("CreatedOn") && r["CreatedOn"] != DBNull.Value)
                                {
                                    ts = Convert.ToDateTime(r["CreatedOn"]);
                                }
                            }
                            catch
                            {
                                // A timestamp that fails to convert is scored as MinValue, so that
                                // row stays chosen only when no other row in the group has a later
                                // usable timestamp.
                                ts = DateTime.MinValue;
                            }

                            if (best == null || ts > bestTs)
                            {
                                best = r;
                                bestTs = ts;
                            }
                        }

                        return best ?? g.First();
                    });
        }

        /// <summary>
        /// Fills _evaluatorResponsesByQuestionId for an employee viewing a submitted evaluation. It
        /// runs only when Page_Load has set _employeeCanViewEvaluatorFeedback after finding the
        /// selected evaluator's status Completed. The evaluator comes from a positive EvaluatorID
        /// query value, else _viewEvaluatorId. With neither, nothing is loaded and the question
        /// rows show empty, disabled evaluator fields.
        /// </summary>
        private void PreloadEvaluatorResponsesForEmployeeViewIfNeeded()
        {
            // Only needed when employee is viewing and eval is submitted
            if (!IsEmployeeViewRating)
            {
                return;
            }

            if (!_employeeCanViewEvaluatorFeedback)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(EvaluationID))
            {
                return;
            }

            if (!long.TryParse(EvaluationID, out long evaluationId))
            {
                return;
            }

            int evaluatorId = 0;

            if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQs) && fromQs > 0)
            {
                evaluatorId = fromQs;
            }
            else if (_viewEvaluatorId.HasValue)
            {
                evaluatorId = _viewEvaluatorId.Value;
            }

            if (evaluatorId <= 0)
            {
                return;
            }

            // The rows are also filtered to this evaluator in code, using whichever casing of the
            // evaluator column the table has. Unlike the employee preload there is no per-question
            // dedup, so two rows for the same QuestionID make ToDictionary throw
            // ArgumentException, which Page_Load's catch logs.
            var dt = _EvaluationClass.GetEvaluatorEvaluationResponses(evaluationId, evaluatorId);

            // Safety: keep only the requested evaluator's rows (in case older SP/table versions ignore filtering)
            var rows = dt.AsEnumerable();
            if (dt.Columns.Contains("EvaluatorID"))
            {
                rows = rows.Where(r => Convert.ToInt32(r["EvaluatorID"]) == evaluatorId);
            }
            else if (dt.Columns.Contains("EvaluatorId"))
            {
                rows = rows.Where(r => Convert.ToInt32(r["EvaluatorId"]) == evaluatorId);
            }

            _evaluatorResponsesByQuestionId = rows
                .ToDictionary(
                    r => Convert.ToInt32(r["QuestionID"]),
                    r => r);
        }

        /// <summary>
        /// Manager-view counterpart of PreloadEmployeeResponsesIfNeeded. It loads the employee's
        /// answers for the employee recorded on the header, so it depends on LoadEvaluationForm
        /// having set _evaluationEmployeeId earlier in Page_Load and returns silently otherwise. It
        /// writes the same dictionary; when both role flags are "1", its result, computed later,
        /// replaces the employee-view one.
        /// </summary>
        private void PreloadEmployeeResponsesForManagerIfNeeded()
        {
            if (hdn_Manager.Value != "1")
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(EvaluationID))
            {
                return;
            }

            if (!long.TryParse(EvaluationID, out long evaluationId))
            {
                return;
            }

            if (!_evaluationEmployeeId.HasValue)
            {
                return;
            }

            // Without a positive EvaluatorID query value the session user's id is passed. The
            // manager then sees the employee answers recorded against their own evaluator id
            // rather than rows from several evaluators.
            long? eid = null;
            if (int.TryParse(Request.QueryString["EvaluatorID"], out int eidInt) && eidInt > 0)
            {
                eid = eidInt;
            }
            else
            {
                // Manager view: if EvaluatorID isn't provided, default to current manager
                // so we don't accidentally mix rows across evaluators.
                eid = Classes.SessionState._User.UserId;
            }

            var dt = _EvaluationClass.GetEmployeeEvaluationResponses(evaluationId, _evaluationEmployeeId.Value, eid);

            // NOTE: Due to legacy duplicate data (e.g., EvaluatorID = 0), we dedupe by choosing the latest row per QuestionID.
            _employeeResponsesByQuestionId = dt.AsEnumerable()
                .GroupBy(r => Convert.ToInt32(r["QuestionID"]))
                .ToDictionary(
                    g => g.Key,
                    g =>
                    {
                        // Same latest-timestamp selection as in PreloadEmployeeResponsesIfNeeded;
                        // a change to the rule has to be made in both places to keep the employee
                        // and manager views consistent.
                        DataRow best = null;
                        DateTime bestTs = DateTime.MinValue;

                        foreach (var r in g)
                        {
                            DateTime ts = DateTime.MinValue;
                            try
                            {
                                if (dt.Columns.Contains("UpdatedOn") && r["UpdatedOn"] != DBNull.Value)
                                {
                                    ts = Convert.ToDateTime(r["UpdatedOn"]);
                                }
                                else if (dt.Columns.Contains("CreatedOn") && r["CreatedOn"] != DBNull.Value)
                                {
                                    ts = Convert.ToDateTime(r["CreatedOn"]);
                                }
                            }
                            catch
                            {
                                ts = DateTime.MinValue;
                            }

                            if (best == null || ts > bestTs)
                            {
                                best = r;
                                bestTs = ts;
                            }
                        }

                        return best ?? g.First();
                    });
        }

        /// <summary>
        /// Fills _evaluatorResponsesByQuestionId in manager view with the evaluator rows that
        /// prefill the evaluator rating dropdown and manager note. An explicit EvaluatorID or
        /// _viewEvaluatorId is used as is. Falling back to the session user requires that user to
        /// be among the evaluators linked to the evaluation; otherwise the dictionary stays null
        /// and those fields keep their defaults.
        /// </summary>
        private void PreloadEvaluatorResponsesIfNeeded()
        {
            if (hdn_Manager.Value != "1")
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(EvaluationID))
            {
                return;
            }

            if (!long.TryParse(EvaluationID, out long evaluationId))
            {
                return;
            }

            int evaluatorId;
            if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQs) && fromQs > 0)
            {
                evaluatorId = fromQs;
            }
            else if (_viewEvaluatorId.HasValue)
            {
                evaluatorId = _viewEvaluatorId.Value;
            }
            else
            {
                evaluatorId = Convert.ToInt32(Classes.SessionState._User.UserId);

                // Manager eval view: don't preload evaluator-note rows if this user isn't an evaluator for this eval.
                // This prevents duplicate (EvaluatorID=0) evaluator rows from being shown.
                var evaluatorsList = _EvaluationClass.GetEvaluationEvaluators((int)evaluationId);
                bool isAssignedEvaluator = evaluatorsList.Any(e => e.Item1 == evaluatorId);
                if (!isAssignedEvaluator)
                {
                    return;
                }
            }

            var dt = _EvaluationClass.GetEvaluatorEvaluationResponses(evaluationId, evaluatorId);

            // Safety: keep only the requested evaluator's rows (in case older SP/table versions ignore filtering)
            var rows = dt.AsEnumerable();
            if (dt.Columns.Contains("EvaluatorID"))
            {
                rows = rows.Where(r => Convert.ToInt32(r["EvaluatorID"]) == evaluatorId);
            }
            else if (dt.Columns.Contains("EvaluatorId"))
            {
                rows = rows.Where(r => Convert.ToInt32(r["EvaluatorId"]) == evaluatorId);
            }

            // As in the employee-view variant, duplicate QuestionID rows for the same evaluator
            // make ToDictionary throw, which surfaces in Page_Load's catch.
            _evaluatorResponsesByQuestionId = rows
                .ToDictionary(
                    r => Convert.ToInt32(r["QuestionID"]),
                    r => r);
        }
        /// <summary>
        /// Runs on every request. The part before the IsPostBack check resolves query values, the
        /// paired record ids, the possible manager redirects and the manager button state, so it
        /// also runs on postbacks; the part inside fills the form once. Inside, order matters:
        /// BindPositions and FillEvaluator precede LoadEvaluationForm, which sets
        /// _evaluationEmployeeId and Session["Status"]. The preloads then read those values, and
        /// BindCategories comes last because binding the repeaters reads the dictionaries. Any
        /// exception is logged and shown as a generic toastr error.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Hidden at the start of every request; no later line in this method makes it visible
            // again.
            divProjectLeads.Visible = false;
            try
            {
                // Loaded on every request, postbacks included, because
                // ddlPositions_SelectedIndexChanged rebinds the categories on a postback. The
                // question rows then bind their rating dropdowns from this DataSet's first table.
                users = _CommonClass.GetRatingQuestion();
                EvaluationID = Request.QueryString["EvaluationID"];
                IsManagerView = Request.QueryString["IsManagerView"]    ;
                IshrView = Request.QueryString["IsHrView"];
                IsEmployee = Request.QueryString["IsEvaluation"];
                // Handle EvaluatorID from query string (for manager viewing specific evaluator's data)
                // This must be done BEFORE GetRatingsByQuestion is called
                if (int.TryParse(Request.QueryString["EvaluatorID"], out int evaluatorIdFromQs) && evaluatorIdFromQs > 0)
                {
                    // On a postback this is the only assignment of _viewEvaluatorId, since fields
                    // start empty each request and the other assignments sit inside the first-load
                    // block.
                    _viewEvaluatorId = evaluatorIdFromQs;
                }

                bool isSpecificEvaluatorView = _viewEvaluatorId.HasValue && _viewEvaluatorId.Value > 0;

                // Pre-select evaluator when a specific evaluator is being viewed.
                if (isSpecificEvaluatorView && lstEvaluators != null)
                {
                    try
                    {
                        string evaluatorIdStr = Convert.ToString(_viewEvaluatorId.Value, CultureInfo.InvariantCulture);
                        // When the evaluator is missing from the list, an item is added whose text
                        // is the resolved user name. When the lookup fails or returns blank, the
                        // numeric id itself becomes the text.
                        ListItem match = lstEvaluators.Items.FindByValue(evaluatorIdStr);
                        if (match == null)
                        {
                            string evaluatorNameForList = evaluatorIdStr;
                            try
                            {
                                var availability = new Classes.EmployeeAvailabilityClass();
                                string resolvedName = availability.GetUserNameById(_viewEvaluatorId.Value);
                                if (!string.IsNullOrWhiteSpace(resolvedName)) evaluatorNameForList = resolvedName;
                            }
                            catch { /* best-effort name lookup */ }
                            lstEvaluators.Items.Add(new ListItem(evaluatorNameForList, evaluatorIdStr));
                        }
                        // Selection is cleared first so the multi-select list ends with exactly
                        // one selected evaluator when the item is found.
                        lstEvaluators.ClearSelection();
                        ListItem finalMatch = lstEvaluators.Items.FindByValue(evaluatorIdStr);
                        if (finalMatch != null) finalMatch.Selected = true;
                    }
                    catch { /* swallow: pre-selection is best-effort UX only */ }
                    // The list is turned off both on the server control and through the HTML
                    // disabled attribute. LoadEvaluationForm repeats a similar lock for manager
                    // view after FillEvaluator has filled the list later on first load.
                    lstEvaluators.Enabled = false;
                    lstEvaluators.Attributes["disabled"] = "disabled";
                }

                // cvEvaluators requires at least one selected evaluator (see
                // cvEvaluators_ServerValidate); it is turned off because the list is locked to the
                // viewed evaluator.
                if (isSpecificEvaluatorView && cvEvaluators != null)
                {
                    cvEvaluators.Enabled = false;
                }

                // Must run before the hidden fields below, both redirect helpers and
                // IsCombinedYearEndMode, which all read _midEvalId and _yearEndEvalId.
                ResolvePairedEvaluationIdsForCombinedUx();

                // Persist the resolved IDs for client-side routing between mid-year/year-end pair
                if (hdnMidEvalId != null)
                {
                    // An empty string marks a missing counterpart record for the client-side
                    // routing.
                    hdnMidEvalId.Value = _midEvalId.HasValue ? _midEvalId.Value.ToString() : string.Empty;
                }
                if (hdnYearEvalId != null)
                {
                    hdnYearEvalId.Value = _yearEndEvalId.HasValue ? _yearEndEvalId.Value.ToString() : string.Empty;
                }

                // If a manager opened the Mid Year record but the Mid-Year workflow is already complete for the evaluator,
                // redirect them to the paired Year-End record.
                RedirectManagerToYearEndIfMidYearAlreadyCompleted();

                // If a manager opened the Year End record but no employee answers exist there yet,
                // start them in Mid-Year.
                RedirectManagerToMidYearIfYearEndNotEnteredYet();

                // Manager UX: decide if the buttons should be disabled (already completed) or editable (resubmit window open)
                if (!string.IsNullOrWhiteSpace(EvaluationID)
                    && long.TryParse(EvaluationID, out long managerEvalId)
                    && string.Equals(IsManagerView, "1", StringComparison.OrdinalIgnoreCase))
                {
                    long evalId = managerEvalId;

                    // Evaluator precedence is a positive EvaluatorID query value, then
                    // _viewEvaluatorId, then the session user. _viewEvaluatorId was filled from
                    // that same query value above, so in practice the session user is the fallback
                    // here.
                    int currentEvaluatorId = Convert.ToInt32(Classes.SessionState._User.UserId);
                    if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQs) && fromQs > 0)
                    {
                        currentEvaluatorId = fromQs;
                    }
                    else if (_viewEvaluatorId.HasValue)
                    {
                        currentEvaluatorId = _viewEvaluatorId.Value;
                    }

                    // A null status becomes an empty string, which is not "Completed", so a
                    // missing evaluator row counts as not completed.
                    string status = (_EvaluationClass.GetSingleEvaluatorStatus(evalId, currentEvaluatorId) ?? string.Empty).Trim();
                    _isCurrentEvaluatorCompleted = status.Equals("Completed", StringComparison.OrdinalIgnoreCase);

                    ResolveManagerResubmitWindow(evalId);

                    // Hide the entire schedule div after submission; show only Save/Submit buttons during resubmit window
                    if (_isCurrentEvaluatorCompleted && !_isManagerResubmitWindowOpen)
                    {
                        this.btnManagerdiv.Visible = false;
                    }
                    else
                    {
                        this.btnManagerdiv.Visible = true;
                    }

                    this.btnManager.Enabled = (!_isCurrentEvaluatorCompleted) || _isManagerResubmitWindowOpen;
                    this.btnManagerSave.Enabled = (!_isCurrentEvaluatorCompleted) || _isManagerResubmitWindowOpen;

                    this.btnManagerSave.Visible = !_isCurrentEvaluatorCompleted;
                }

                // First-load block: it runs only on non-postback requests. The preloaded
                // dictionaries and _evaluationEmployeeId are set only inside it, so postback
                // handlers cannot rely on them.
                if (!this.Page.IsPostBack)
                {
                    if (Classes.SessionState._User != null)
                    {
                        // Header fields start from the session user; for an existing evaluation
                        // LoadEvaluationForm later overwrites them with the stored header.
                        txtHoursWorked.Enabled = true;
                        txtFullTimeHireDate.Enabled = false;
                        txtLastPromotionDate.Enabled = false;
                        txtEmployeeName.Text = Classes.SessionState._User.UserName;
                        txtFullTimeHireDate.Text = Classes.SessionState._User.HiringDate;
                        txtLastPromotionDate.Text = Classes.SessionState._User.lastPromotionDate;
                        // BindPositions must precede BindCategories at the end of this block,
                        // which reads ddlPositions.SelectedItem.Text. It also fills the
                        // chargeability goal for the chosen position.
                        BindPositions();
                        FillEvaluator();

                        // Employee pre-submit start point:
                        // Default the UI to Mid-Year until an employee actually has a saved Mid-Year evaluation.
                        if (string.Equals(Request.QueryString["IsEvaluation"], "1", StringComparison.OrdinalIgnoreCase)
                            && string.IsNullOrWhiteSpace(EvaluationID))
                        {
                            int selectedYear = System.DateTime.Now.Year;
                            if (int.TryParse(Request.QueryString["Year"], out int qsYear) && qsYear > 0)
                            {
                                selectedYear = qsYear;
                            }

                            var existingMidEval = _EvaluationClass.GetExistingEmployeeEvaluationForPeriod(Classes.SessionState._User.UserId, "Mid Year", selectedYear);
                            var existingYearEnd = _EvaluationClass.GetExistingEmployeeEvaluationForPeriod(Classes.SessionState._User.UserId, "Year End", selectedYear);

                            // If Mid-Year doesn't exist yet, force Mid-Year mode on first load.
                            if (existingMidEval == null)
                            {
                                rbMidYear.Checked = true;
                                rbYearEnd.Checked = false;

                                // Best-effort lock: disable selecting Year-End in the UI until Mid-Year exists.
                                rbYearEnd.Enabled = false;
                                rbYearEnd.Attributes["title"] = "Year-End will be available after Mid-Year is completed.";
                                rbYearEnd.Attributes["onclick"] = "return false;";
                            }
                        }

                        // Employee defaults (do not depend on EvaluationID)
                        if (string.Equals(IsEmployee, "1", StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(EvaluationID))
                        {
                            // Only filled when blank, so a value already present in the field is
                            // kept.
                            if (txtDateOfReview != null && string.IsNullOrWhiteSpace(txtDateOfReview.Text))
                            {
                                txtDateOfReview.Text = DateTime.Now.ToString("MM/dd/yyyy");
                            }
                        }

                        // Employee Evaluation start (no EvaluationID): do NOT use cycle assumptions.
                        // Mid-Year and Year-End must start clean so they cannot accidentally prefill each other.
                        if (string.Equals(IsEmployee, "1", StringComparison.OrdinalIgnoreCase)
                            && string.IsNullOrWhiteSpace(EvaluationID))
                        {
                            if (txtHoursWorked != null)
                            {
                                txtHoursWorked.Text = "0";
                            }
                        }
                        else if (rbMidYear.Checked)
                        {
                            txtHoursWorked.Text = "1000";
                        }
                        else if (rbYearEnd.Checked)
                        {
                            txtHoursWorked.Text = "2000";
                        }

                        // Mid Year hides the year-only hours and actual chargeability fields and
                        // turns off their required validators, so a Mid Year submit cannot fail on
                        // hidden fields. Year End shows them and turns the validators back on.
                        if (rbMidYear.Checked)
                        {
                            // Mid-Year is baseline-only: no chargeability/actual, no year-end-only widgets
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = false;
                            if (rfvHoursWorked != null) rfvHoursWorked.Enabled = false;
                            if (rfvActualChargeability != null) rfvActualChargeability.Enabled = false;
                        }
                        else if (rbYearEnd.Checked)
                        {
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = true;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = true;
                            if (rfvHoursWorked != null) rfvHoursWorked.Enabled = true;
                            if (rfvActualChargeability != null) rfvActualChargeability.Enabled = true;
                        }

                        // Employee pre-submit: Hours Worked and Date of Review are BASELINE fields
                        // populated by the manager or auto-defaulted — not employee data.
                        // Lock them read-only so the employee can never edit them.
                        if (string.Equals(IsEmployee, "1", StringComparison.OrdinalIgnoreCase)
                            && string.IsNullOrWhiteSpace(EvaluationID))
                        {
                            if (txtHoursWorked != null)
                            {
                                // ReadOnly plus the readonly attribute and the key and paste
                                // handlers block typing in the browser. A read-only ASP.NET
                                // TextBox also does not take a posted value into its Text on
                                // postback.
                                txtHoursWorked.ReadOnly = true;
                                txtHoursWorked.Attributes["readonly"] = "readonly";
                                txtHoursWorked.Attributes["onkeydown"] = "return false;";
                                txtHoursWorked.Attributes["onpaste"] = "return false;";
                            }
                            if (txtDateOfReview != null)
                            {
                                txtDateOfReview.ReadOnly = true;
                                txtDateOfReview.Attributes["readonly"] = "readonly";
                                txtDateOfReview.Attributes["onkeydown"] = "return false;";
                                txtDateOfReview.Attributes["onpaste"] = "return false;";
                                // Prevent calendar popup from opening — date is auto-defaulted server-side
                                txtDateOfReview.Attributes["onfocus"] = "this.blur();";
                                txtDateOfReview.Attributes["onclick"] = "return false;";
                                // The class list is cleaned rather than replaced, so other CSS
                                // classes stay; Trim removes spaces left at either end after the
                                // removals.
                                txtDateOfReview.CssClass = (txtDateOfReview.CssClass ?? string.Empty)
                                    .Replace("datepickerinput", string.Empty)
                                    .Replace("date-picker", string.Empty)
                                    .Trim();
                            }
                            // Lock Engagements multi-select — employee cannot change engagements
                            if (lstEngagementsConsideredClient != null)
                            {
                                lstEngagementsConsideredClient.Enabled = false;
                                lstEngagementsConsideredClient.Attributes["disabled"] = "disabled";
                            }
                            // Lock Chargeability Goal — position default only, no employee edit allowed
                            if (txtChargeabilityGoal != null)
                            {
                                txtChargeabilityGoal.ReadOnly = true;
                                txtChargeabilityGoal.Attributes["readonly"] = "readonly";
                                txtChargeabilityGoal.Attributes["onkeydown"] = "return false;";
                                txtChargeabilityGoal.Attributes["onpaste"] = "return false;";
                            }
                            // Lock Actual Chargeability — employee cannot edit at start
                            if (txtActualChargeability != null)
                            {
                                txtActualChargeability.ReadOnly = true;
                                txtActualChargeability.Attributes["readonly"] = "readonly";
                                txtActualChargeability.Attributes["onkeydown"] = "return false;";
                                txtActualChargeability.Attributes["onpaste"] = "return false;";
                            }
                            // Disable Actual Chargeability validator since field is locked
                            if (rfvActualChargeability != null)
                            {
                                rfvActualChargeability.Enabled = false;
                            }
                        }

                        if (divYearEndMetaHeader != null && string.IsNullOrWhiteSpace(EvaluationID))
                        {
                            // New Evaluation form → show Year-End widgets only when that review type is selected.
                            // (Existing evaluation load path explicitly resets these from DB.)
                            divYearEndMetaHeader.Visible = rbYearEnd.Checked;
                        }

                        // Check if evaluator feedback should be shown (when viewing as employee or manager)
                        bool hasEvalIdFromQs = int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQs) && evalIdFromQs > 0;
                        bool isManagerView = string.Equals(Request.QueryString["IsManagerView"], "1", StringComparison.OrdinalIgnoreCase);
                        bool hasEvaluationId = !string.IsNullOrWhiteSpace(EvaluationID);

                        // For employee start (no EvaluationID), do not show Year-End-only widgets.
                        if (string.Equals(IsEmployee, "1", StringComparison.OrdinalIgnoreCase)
                            && string.IsNullOrWhiteSpace(EvaluationID)
                            && !isManagerView
                            && !hasEvalIdFromQs)
                        {
                            if (divYearEndMetaHeader != null) divYearEndMetaHeader.Visible = false;
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                            if (divYearDateOfReview != null) divYearDateOfReview.Visible = false;
                            if (divYearEngagementsConsidered != null) divYearEngagementsConsidered.Visible = false;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = false;
                        }
                        else
                        {
                            if (divYearEndMetaHeader != null) divYearEndMetaHeader.Visible = true;
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = true;
                            if (divYearDateOfReview != null) divYearDateOfReview.Visible = true;
                            if (isManagerView || hasEvalIdFromQs || hasEvaluationId)
                            {
                                if (divYearEngagementsConsidered != null) divYearEngagementsConsidered.Visible = true;
                                if (divYearActualChargeability != null) divYearActualChargeability.Visible = true;
                            }
                        }

                        // UX: Only show Year End widgets in combined view if Year End section is visible
                        bool isYearEndVisible = divYearEndMetaHeader != null && divYearEndMetaHeader.Visible;
                        bool isMidYearExists = divMidYearMetaHeader != null && divMidYearMetaHeader.Visible;

                        // Hide year end widgets if Year End section is not visible
                        if (!isYearEndVisible)
                        {
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = false;
                        }
                        else
                        {
                            // Year End section is visible, show its widgets
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = true;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = true;
                        }

                        // Additional safety: If Mid Year exists but Year End is not displayed,
                        // force hide year end widgets (prevents form confusion)
                        if (isMidYearExists && !isYearEndVisible)
                        {
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = false;
                        }

                        // Both branches make the same calls. A missing or non-numeric EvaluationID
                        // leaves qsEvalId at 0, so BindProjectLead lists the session user's
                        // project leads. Convert.ToInt32 turns a missing UserId or Year into 0,
                        // while a non-numeric value throws FormatException into the outer catch.
                        int qsEvalId = 0;
                        if (int.TryParse(Request.QueryString["EvaluationID"], out qsEvalId))
                        {
                            BindProjectLead(qsEvalId);
                            int userIdFromQs = Convert.ToInt32(Request.QueryString["UserId"]);
                            int goalYearFromQs = Convert.ToInt32(Request.QueryString["Year"]); // this is year from calling page
                            BindGoals(userIdFromQs, goalYearFromQs);
                        }
                        else
                        {
                            BindProjectLead(qsEvalId);
                            int userIdFromQs = Convert.ToInt32(Request.QueryString["UserId"]);
                            int goalYearFromQs = Convert.ToInt32(Request.QueryString["Year"]); // this is year from calling page
                            BindGoals(userIdFromQs, goalYearFromQs);
                        }
                        // Read again although it was set at the top of Page_Load; copying it into
                        // hdn_Employee keeps the role across postbacks.
                        IsEmployee = Request.QueryString["IsEvaluation"];

                        if (!string.IsNullOrEmpty(IsEmployee) && IsEmployee == "1")
                        {
                            hdn_Employee.Value = IsEmployee;

                            // When viewing evaluations as employee, show evaluator feedback after someone (evaluator) submitted.
                            if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdForEmployee) && evalIdForEmployee > 0)
                            {
                                _viewEvaluatorId = evalIdForEmployee;
                            }

                            // Only for an existing evaluation; a new form keeps the defaults set
                            // above.
                            if (!string.IsNullOrEmpty(EvaluationID))
                            {
                                // Always prefill employee form from DB when revisiting an existing evaluation
                                Session["Status"] = "Draft";
                                // Draft is set just before this call, and LoadEvaluationForm
                                // recomputes Session["Status"] from the header and the selected
                                // evaluator's status.
                                LoadEvaluationForm(EvaluationID);

                                // Default: do not expose evaluator (manager) data to the employee unless the evaluator completed
                                _employeeCanViewEvaluatorFeedback = false;
                                // Feedback stays hidden unless a selected evaluator exists, the
                                // status after loading is Submitted, and that evaluator's status
                                // is Completed. Example: EvaluatorID 12 with status Under Review
                                // leaves "0", so PreloadEvaluatorResponsesForEmployeeViewIfNeeded
                                // loads nothing.
                                hdn_EvaluatorFeedbackAllowed.Value = "0";

                                if (_viewEvaluatorId.HasValue)
                                {
                                    // Show evaluator UI only after the selected evaluator has submitted
                                    if (string.Equals(Session["Status"]?.ToString(), "Submitted", StringComparison.OrdinalIgnoreCase))
                                    {
                                        string selStatus = _EvaluationClass.GetSingleEvaluatorStatus(Convert.ToInt64(EvaluationID), _viewEvaluatorId.Value);
                                        _employeeCanViewEvaluatorFeedback = string.Equals(selStatus, "Completed", StringComparison.OrdinalIgnoreCase);
                                        hdn_EvaluatorFeedbackAllowed.Value = _employeeCanViewEvaluatorFeedback ? "1" : "0";
                                    }
                                }

                                // Employee must not edit/submit once the evaluation has been handed to the evaluator.
                                bool canEmployeeActOnEvaluation = false;
                                try
                                {
                                    if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdQs) && evalIdQs > 0)
                                    {
                                        string evalStatus = _EvaluationClass.GetSingleEvaluatorStatus(Convert.ToInt64(EvaluationID), evalIdQs);
                                        evalStatus = (evalStatus ?? string.Empty).Trim();
                                        canEmployeeActOnEvaluation =
                                            string.Equals(evalStatus, "Under Review", StringComparison.OrdinalIgnoreCase)
                                            || string.Equals(evalStatus, "Completed", StringComparison.OrdinalIgnoreCase);
                                    }
                                    else
                                    {
                                        canEmployeeActOnEvaluation =
                                            string.Equals(Session["Status"]?.ToString(), "Submitted", StringComparison.OrdinalIgnoreCase);
                                    }
                                }
                                catch { canEmployeeActOnEvaluation = string.Equals(Session["Status"]?.ToString(), "Submitted", StringComparison.OrdinalIgnoreCase); }

                                btndiv.Visible = !canEmployeeActOnEvaluation;
                            }
                            lbHeading.Text = "Self Evaluation";
                        }

                        // HR branch: it reads the IshrView key. With an EvaluationID it shows the
                        // HR forward button (btnHr_Click), hides the employee buttons and loads
                        // the stored header.
                        IshrView = Request.QueryString["IshrView"];
                        if (!string.IsNullOrEmpty(IshrView) && IshrView == "1" && !string.IsNullOrEmpty(EvaluationID))
                        {
                            btnHRdiv.Visible = true;
                            btndiv.Visible = false;
                            LoadEvaluationForm(EvaluationID);
                            lbHeading.Text = "Team Member Evaluation";
                        }
                        // Manager branch: hdn_Manager keeps the role across postbacks. With an
                        // EvaluationID the employee buttons are hidden and the header is loaded;
                        // if the HR branch already loaded it, LoadEvaluationForm runs a second
                        // time.
                        IsManagerView = Request.QueryString["IsManagerView"];
                        if (!string.IsNullOrEmpty(IsManagerView) && IsManagerView == "1")
                        {
                            hdn_Manager.Value = IsManagerView;
                            divToggleEmployeeRating.Visible = true;

                            if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQsManager) && evalIdFromQsManager > 0)
                            {
                                _viewEvaluatorId = evalIdFromQsManager;
                            }

                            if (!string.IsNullOrEmpty(EvaluationID))
                            {
                                btndiv.Visible = false;
                                LoadEvaluationForm(EvaluationID);
                                lbHeading.Text = "Team Member Evaluation";
                            }
                        }

                        // Preload employee responses (and evaluator responses on manager view) so ratings populate across sessions
                        PreloadEmployeeResponsesIfNeeded();
                        // PreloadEvaluatorResponsesForEmployeeViewIfNeeded must follow
                        // LoadEvaluationForm, which set the feedback flag and Session["Status"].
                        // The two manager preloads need _evaluationEmployeeId and hdn_Manager from
                        // the branches above.
                        PreloadEvaluatorResponsesForEmployeeViewIfNeeded();
                        PreloadEmployeeResponsesForManagerIfNeeded();
                        PreloadEvaluatorResponsesIfNeeded();
                        // Fills the Mid Year dictionaries only in combined Year End mode, and may
                        // redirect an employee back to the Mid Year record.
                        PreloadMidYearResponsesForCombinedViewIfNeeded();
                        // Binding last lets every question row find the dictionaries filled above.
                        // The selected item's text is passed; for existing evaluations
                        // LoadEvaluationForm has already put the stored position into that text.
                        BindCategories(ddlPositions.SelectedItem.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from anywhere in Page_Load that are not caught closer to their source
                // end here: the error is logged and a fixed toastr message is registered for the
                // browser.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Server check that at least one Mid Year engagement is selected; a missing list counts as
        /// invalid.
        /// </summary>
        protected void cvEngagementsConsideredMid_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = lstEngagementsConsideredClient != null && lstEngagementsConsideredClient.Items.Cast<ListItem>().Any(i => i.Selected);
        }

        /// <summary>
        /// Same check for the Year End engagement list.
        /// </summary>
        protected void cvEngagementsConsideredYearEnd_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = lstEngagementsConsideredClientYearEnd != null && lstEngagementsConsideredClientYearEnd.Items.Cast<ListItem>().Any(i => i.Selected);
        }

        /// <summary>
        /// Sends a manager who opened a Mid Year record to the paired Year End record. It redirects
        /// only in manager view, with a paired Year End id, a current record whose period is Mid
        /// Year, and the evaluator's Mid Year status Completed
        /// (IsMidYearEvaluatorCompletedForGate). When the employee id is known, it also needs at
        /// least one employee answer on the Year End record for that evaluator.
        /// </summary>
        private void RedirectManagerToYearEndIfMidYearAlreadyCompleted()
        {
            try
            {
                if (!string.Equals(IsManagerView, "1", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (!_yearEndEvalId.HasValue)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(EvaluationID))
                {
                    return;
                }

                if (!long.TryParse(EvaluationID, out long currentEvaluationId))
                {
                    return;
                }

                // Current record should be Mid Year
                EmployeeEvaluation currentEval = null;
                try
                {
                    currentEval = _EvaluationClass.GetEvaluationByID(Convert.ToString(currentEvaluationId));
                }
                catch { /* best-effort */ }
                if (currentEval == null)
                {
                    return;
                }
                if (!string.Equals((currentEval.ReviewPeriod ?? string.Empty).Trim(), "Mid Year", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // Only redirect once the current evaluator has completed Mid-Year.
                if (!IsMidYearEvaluatorCompletedForGate())
                {
                    return;
                }

                // Only switch when the Year-End record already holds employee answers.
                int evalIdForMidYear = 0;
                if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQsForMid) && evalIdFromQsForMid > 0)
                {
                    evalIdForMidYear = evalIdFromQsForMid;
                }
                else if (_viewEvaluatorId.HasValue)
                {
                    evalIdForMidYear = _viewEvaluatorId.Value;
                }
                else
                {
                    evalIdForMidYear = Convert.ToInt32(Classes.SessionState._User.UserId);
                }

                // When neither the header nor _evaluationEmployeeId gives a positive employee id,
                // the answer check is skipped and the redirect goes ahead.
                int employeeIdForMidYear = currentEval.Employee_Id > 0 ? (int)currentEval.Employee_Id : 0;
                if (employeeIdForMidYear <= 0 && _evaluationEmployeeId.HasValue) employeeIdForMidYear = _evaluationEmployeeId.Value;
                if (employeeIdForMidYear > 0 && !HasAnyEmployeeAnswers(_yearEndEvalId.Value, employeeIdForMidYear, evalIdForMidYear))
                {
                    return;
                }

                // The target carries the evaluator id from the query string, else the session
                // user, plus EmployeeName, and Year and IsEvaluation when present. The URL is
                // relative, so it resolves against this page's folder.
                var employeeName = Request.QueryString["EmployeeName"] ?? string.Empty;
                var year = Request.QueryString["Year"] ?? string.Empty;
                var isEval = Request.QueryString["IsEvaluation"] ?? string.Empty;
                var empId = Request.QueryString["EvaluatorID"] ?? Convert.ToString(Classes.SessionState._User.UserId);

                string url =
                    "Evaluation.aspx?EvaluationID=" + _yearEndEvalId.Value +
                    "&IsManagerView=1" +
                    "&EvaluatorID=" + System.Web.HttpUtility.UrlEncode(empId) +
                    "&EmployeeName=" + System.Web.HttpUtility.UrlEncode(employeeName);

                if (!string.IsNullOrWhiteSpace(year))
                {
                    url += "&Year=" + System.Web.HttpUtility.UrlEncode(year);
                }

                if (!string.IsNullOrWhiteSpace(isEval))
                {
                    url += "&IsEvaluation=" + System.Web.HttpUtility.UrlEncode(isEval);
                }

                // With endResponse true, Response.Redirect raises ThreadAbortException. Catching
                // it does not stop the abort, because the runtime re-raises that exception at the
                // end of the catch block, so the request still ends.
                Response.Redirect(url, endResponse: true);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Normal for Response.Redirect(..., true)
            }
            catch (Exception ex)
            {
                // Other failures are logged, and the page goes on to load the record it was asked
                // for.
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Decides whether a manager may still resubmit. The window stays open until the last
        /// second of the year taken from a positive Year query value, else the current year.
        /// Example: opening a previous year's evaluation gives a cutoff already passed, so the
        /// window is closed; for the current year it stays open until year end.
        /// </summary>
        private void ResolveManagerResubmitWindow(long evaluationIdForYear)
        {
            _isManagerResubmitWindowOpen = false;
            _managerResubmitYear = null;

            // Prefer year from QS Year; else the current year
            if (int.TryParse(Request.QueryString["Year"], out int qsYear) && qsYear > 0)
            {
                _managerResubmitYear = qsYear;
            }
            else
            {
                _managerResubmitYear = System.DateTime.Now.Year;
            }

            DateTime cutoff = new DateTime(_managerResubmitYear.Value, 12, 31, 23, 59, 59);
            _isManagerResubmitWindowOpen = DateTime.Now <= cutoff;
        }

        /// <summary>
        /// Tells whether the employee has saved any rating on a record for an evaluator. It returns
        /// true when a row has a non-null RatingValue, or, when the table has no RatingValue
        /// column, when any row exists. A null or empty table, or an exception from the lookup,
        /// gives false.
        /// </summary>
        private bool HasAnyEmployeeAnswers(long evaluationId, int employeeId, int evaluatorId)
        {
            try
            {
                DataTable dt = _EvaluationClass.GetEmployeeEvaluationResponses(evaluationId, employeeId, evaluatorId);
                if (dt == null || dt.Rows.Count == 0) return false;

                // If column exists, require at least one non-null RatingValue.
                if (!dt.Columns.Contains("RatingValue")) return dt.Rows.Count > 0;

                foreach (DataRow r in dt.Rows)
                {
                    if (r["RatingValue"] != DBNull.Value) return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills the form from a stored header and sets state the rest of the page relies on. This
        /// covers _evaluationEmployeeId, the period radios, per-evaluator meta fields, engagement
        /// selection, role-specific locks, Year End widget visibility and evaluator selection.
        /// Last, it sets Session["Status"] and mirrors it into hdn_Status. The parameter shadows
        /// the EvaluationID field. A null header leaves the form untouched; exceptions are logged
        /// and shown as a toastr error.
        /// </summary>
        private void LoadEvaluationForm(string EvaluationID)
        {
            try
            {
                var ev = _EvaluationClass.GetEvaluationByID(EvaluationID);
                if (ev != null)
                {
                    txtEmployeeName.Text = ev.EmployeeName;
                    // Only a positive Employee_Id is kept; otherwise the field stays null and the
                    // manager preloads and engagement binding skip their work.
                    _evaluationEmployeeId = ev.Employee_Id > 0 ? Convert.ToInt32(ev.Employee_Id) : (int?)null;
                    // This overwrites the text of whichever position item is currently selected
                    // rather than selecting another item. Later reads of SelectedItem.Text, in
                    // BindCategories and the per-category question lookup, therefore use the
                    // stored position.
                    ddlPositions.SelectedItem.Text = ev.Position;

                    string period = ev.ReviewPeriod;
                    // Exact comparison with "Mid Year"; any other stored period is shown as Year
                    // End. Mid Year also turns off the hours and actual chargeability validators.
                    if (period == "Mid Year")
                    {
                        rbMidYear.Checked = true;
                        rbYearEnd.Checked = false;
                        if (rfvActualChargeability != null)
                        {
                            rfvActualChargeability.Enabled = false;
                        }
                        if (rfvHoursWorked != null)
                        {
                            rfvHoursWorked.Enabled = false;
                        }
                    }
                    else
                    {
                        rbMidYear.Checked = false;
                        rbYearEnd.Checked = true;
                    }
                    // Clicks on both period radios are cancelled in the browser, so a stored
                    // record's period is not switched from this page.
                    rbMidYear.Attributes["onclick"] = "return false;";
                    rbYearEnd.Attributes["onclick"] = "return false;";

                    // Dates are shown as MM/dd/yyyy. A default date on the header appears with
                    // year 0001, which the later checks treat as invalid because its year is below
                    // 2000.
                    txtFullTimeHireDate.Text = ev.FullTimeHireDate.ToString("MM/dd/yyyy");
                    txtLastPromotionDate.Text = ev.LastPromotionDate.ToString("MM/dd/yyyy");
                    txtHoursWorked.Text = ev.HoursWorked.ToString();
                    txtDateOfReview.Text = ev.DateOfReview.ToString("MM/dd/yyyy");
                    txtChargeabilityGoal.Text = ev.ChargeabilityGoal;
                    // The position's goal fills the chargeability goal only when the stored goal
                    // is blank or "0".
                    BindChargeabilityGoalByPosition(ev.Position);

                    // Prefer per-evaluator meta fields (HoursWorked / ActualChargeability) if available.
                    // The main Evaluation table still only stores a single set of values, but we support multiple evaluators
                    // via ZALREVIA_EvaluationEvaluators.
                    try
                    {
                        // Per-evaluator values replace the header values when stored: hours when
                        // present, actual chargeability when not blank. Evaluator precedence is
                        // the EvaluatorID query value, then _viewEvaluatorId, then the session
                        // user.
                        int evalIdForMeta = 0;
                        if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQsMeta) && fromQsMeta > 0)
                        {
                            evalIdForMeta = fromQsMeta;
                        }
                        else if (_viewEvaluatorId.HasValue && _viewEvaluatorId.Value > 0)
                        {
                            evalIdForMeta = _viewEvaluatorId.Value;
                        }
                        else if (Classes.SessionState._User != null)
                        {
                            evalIdForMeta = Convert.ToInt32(Classes.SessionState._User.UserId);
                        }

                        if (evalIdForMeta > 0)
                        {
                            var meta = _EvaluationClass.GetEvaluationEvaluatorMetaFields(ev.EvaluationID, evalIdForMeta);
                            if (meta != null)
                            {
                                if (meta.Item1.HasValue && txtHoursWorked != null)
                                {
                                    txtHoursWorked.Text = meta.Item1.Value.ToString(CultureInfo.InvariantCulture);
                                }
                                if (txtActualChargeability != null && !string.IsNullOrWhiteSpace(meta.Item2))
                                {
                                    txtActualChargeability.Text = meta.Item2;
                                }
                            }
                        }
                    }
                    catch { /* best-effort */ }

                    // Text-based selection: btnSubmit_Click stores engagement names joined with ",
                    // ". They are split on commas, trimmed and matched case-insensitively against
                    // item text. Example: "Alpha, beta" selects the items titled "Alpha" and
                    // "Beta".
                    if (lstEngagementsConsideredClient != null)
                    {
                        var raw = ev.Engagements ?? string.Empty;
                        var selectedTokens = raw
                            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(s => s.Trim())
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .ToHashSet(StringComparer.OrdinalIgnoreCase);

                        foreach (ListItem li in lstEngagementsConsideredClient.Items)
                        {
                            bool match = selectedTokens.Contains((li.Text ?? string.Empty).Trim());
                            li.Selected = match;
                        }
                    }

                    // Manager view: bind the employee's timesheet clients into the engagement lists.
                    BindEngagementsConsideredForManagerView();

                    // Ensure selection is applied from saved engagement client IDs (Evaluation view).
                    try
                    {
                        int evaluatorIdForEngagements = 0;
                        if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQsEng) && fromQsEng > 0)
                        {
                            evaluatorIdForEngagements = fromQsEng;
                        }
                        else if (_viewEvaluatorId.HasValue && _viewEvaluatorId.Value > 0)
                        {
                            evaluatorIdForEngagements = _viewEvaluatorId.Value;
                        }
                        else if (Classes.SessionState._User != null)
                        {
                            evaluatorIdForEngagements = Convert.ToInt32(Classes.SessionState._User.UserId);
                        }

                        // Makes sure every saved client id has an item in the list. Ids already
                        // present are skipped, missing ones are looked up with
                        // GetClientTimesheetsByIds and appended, and an empty list is bound
                        // straight from that lookup. Example: saved ids 5 and 9 with only 5 listed
                        // add one item, for 9.
                        void EnsureListBoundFromSavedIds(long evalId, ListBox listBox)
                        {
                            if (listBox == null) return;

                            List<long> savedIds = _EvaluationClass.GetEvaluationEngagementClientIds(evalId, evaluatorIdForEngagements);
                            if (savedIds == null || savedIds.Count == 0) return;

                            // If list is already populated from backend, merge missing client IDs
                            HashSet<long> existing = new HashSet<long>();
                            foreach (ListItem li in listBox.Items)
                            {
                                // Items whose value is not a positive integer are ignored when
                                // collecting existing ids.
                                if (long.TryParse(li.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) && v > 0) existing.Add(v);
                            }

                            List<long> missing = savedIds
                                .Where(x => x > 0 && !existing.Contains(x))
                                .Distinct()
                                .ToList();

                            // If empty, prime the list with all saved IDs so we can select without a separate backend load.
                            if (listBox.Items.Count == 0)
                            {
                                // An empty list gets every saved positive id, deduplicated, so one
                                // lookup and one bind fill it.
                                missing = savedIds.Where(x => x > 0).Distinct().ToList();
                            }

                            if (missing.Count == 0) return;

                            DataTable dtSaved = _EvaluationClass.GetClientTimesheetsByIds(missing);
                            if (dtSaved == null || dtSaved.Rows.Count == 0) return;

                            if (listBox.Items.Count == 0)
                            {
                                listBox.Items.Clear();
                                listBox.DataSource = dtSaved;
                                listBox.DataTextField = "ClientTimesheet";
                                listBox.DataValueField = "ID";
                                listBox.DataBind();
                                return;
                            }

                            foreach (DataRow row in dtSaved.Rows)
                            {
                                long idVal = 0;
                                try { idVal = Convert.ToInt64(row["ID"], CultureInfo.InvariantCulture); } catch { }
                                if (idVal <= 0) continue;

                                string name = Convert.ToString(row["ClientTimesheet"]) ?? Convert.ToString(idVal, CultureInfo.InvariantCulture);
                                if (listBox.Items.FindByValue(Convert.ToString(idVal, CultureInfo.InvariantCulture)) == null)
                                {
                                    listBox.Items.Add(new ListItem(name, Convert.ToString(idVal, CultureInfo.InvariantCulture)));
                                }
                            }
                        }

                        // Clears every selection in the list, then selects the items whose numeric
                        // value is among the saved client ids for this evaluation and evaluator.
                        // With no saved ids the list ends unselected.
                        void ApplyEngagementSelection(long evalId, ListBox listBox)
                        {
                            if (listBox == null) return;

                            EnsureListBoundFromSavedIds(evalId, listBox);

                            var selectedIds = _EvaluationClass.GetEvaluationEngagementClientIds(evalId, evaluatorIdForEngagements);
                            foreach (ListItem li in listBox.Items) li.Selected = false;
                            if (selectedIds == null || selectedIds.Count == 0) return;

                            var selectedSet = selectedIds.ToHashSet();
                            foreach (ListItem li in listBox.Items)
                            {
                                if (long.TryParse(li.Value, out long id) && id > 0)
                                    li.Selected = selectedSet.Contains(id);
                            }
                        }

                        // Both lists use the same evaluation id and evaluator, so the Mid Year and
                        // Year End lists get the same selection when both are rendered. A zero
                        // evaluator id skips this step and keeps the earlier selection.
                        if (evaluatorIdForEngagements > 0)
                        {
                            // Apply to Year-End list first (when visible)
                            ApplyEngagementSelection(ev.EvaluationID, lstEngagementsConsideredClientYearEnd);
                            // Always apply to Mid Year list too (baseline fields display)
                            ApplyEngagementSelection(ev.EvaluationID, lstEngagementsConsideredClient);
                        }
                    }
                    catch { /* best-effort */ }

                    // Manager view requirement: Date of Review must not be typed manually
                    // and should stay fixed to the saved manager review date.
                    if (string.Equals(IsManagerView, "1", StringComparison.OrdinalIgnoreCase)
                        || hdn_Manager.Value == "1")
                    {
                        if (txtDateOfReview != null)
                        {
                            txtDateOfReview.ReadOnly = true;
                            txtDateOfReview.Attributes["readonly"] = "readonly";
                            txtDateOfReview.Attributes["onkeydown"] = "return false;";
                            txtDateOfReview.Attributes["onpaste"] = "return false;";
                            // Prevent browser focus from popping a text caret in the field
                            txtDateOfReview.Attributes["onfocus"] = "this.blur();";
                            txtDateOfReview.Attributes["onclick"] = "return false;";

                            txtDateOfReview.CssClass = (txtDateOfReview.CssClass ?? string.Empty)
                                .Replace("datepickerinput", string.Empty)
                                .Replace("date-picker", string.Empty)
                                .Trim();
                        }

                        // If this evaluation has saved manager responses, keep its original stored date.
                        try
                        {
                            int evalIdForDate = 0;
                            if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQsDate) && fromQsDate > 0)
                            {
                                evalIdForDate = fromQsDate;
                            }
                            else if (_viewEvaluatorId.HasValue)
                            {
                                evalIdForDate = _viewEvaluatorId.Value;
                            }
                            else if (Classes.SessionState._User != null)
                            {
                                evalIdForDate = Convert.ToInt32(Classes.SessionState._User.UserId);
                            }

                            // EvaluationID here is the method parameter; a non-numeric value skips
                            // the date anchoring.
                            if (evalIdForDate > 0
                                && long.TryParse(EvaluationID, out long evalIdMgr))
                            {
                                DateTime? savedDate = _EvaluationClass.GetEvaluatorEvaluationResponseFirstCreatedOn(evalIdMgr, evalIdForDate);
                                if (savedDate.HasValue)
                                {
                                    txtDateOfReview.Text = savedDate.Value.ToString("MM/dd/yyyy");
                                }
                                else
                                {
                                    // If no saved stored date for this evaluator, keep current/valid date.
                                    if (string.IsNullOrWhiteSpace(txtDateOfReview.Text)
                                        || !DateTime.TryParse(txtDateOfReview.Text, out DateTime parsed)
                                        || parsed.Year < 2000)
                                    {
                                        txtDateOfReview.Text = DateTime.Now.ToString("MM/dd/yyyy");
                                    }
                                }
                            }
                        }
                        catch { /* best-effort */ }
                    }

                    // Employee view: keep all widgets read-only (DB values only).
                    if (string.Equals(IsEmployee, "1", StringComparison.OrdinalIgnoreCase))
                    {
                        if (txtHoursWorked != null)
                        {
                            txtHoursWorked.ReadOnly = true;
                            txtHoursWorked.Attributes["readonly"] = "readonly";
                            txtHoursWorked.Attributes["onkeydown"] = "return false;";
                            txtHoursWorked.Attributes["onpaste"] = "return false;";
                        }
                        if (txtDateOfReview != null)
                        {
                            txtDateOfReview.ReadOnly = true;
                            txtDateOfReview.Attributes["readonly"] = "readonly";
                            txtDateOfReview.Attributes["onkeydown"] = "return false;";
                            txtDateOfReview.Attributes["onpaste"] = "return false;";
                            txtDateOfReview.Attributes["onfocus"] = "this.blur();";
                            txtDateOfReview.Attributes["onclick"] = "return false;";
                            txtDateOfReview.CssClass = (txtDateOfReview.CssClass ?? string.Empty)
                                .Replace("datepickerinput", string.Empty)
                                .Replace("date-picker", string.Empty)
                                .Trim();
                        }
                        if (txtChargeabilityGoal != null)
                        {
                            txtChargeabilityGoal.ReadOnly = true;
                            txtChargeabilityGoal.Attributes["readonly"] = "readonly";
                            txtChargeabilityGoal.Attributes["onkeydown"] = "return false;";
                            txtChargeabilityGoal.Attributes["onpaste"] = "return false;";
                        }
                        if (txtActualChargeability != null)
                        {
                            txtActualChargeability.ReadOnly = true;
                            txtActualChargeability.Attributes["readonly"] = "readonly";
                            txtActualChargeability.Attributes["onkeydown"] = "return false;";
                            txtActualChargeability.Attributes["onpaste"] = "return false;";
                        }
                        if (rfvActualChargeability != null)
                        {
                            rfvActualChargeability.Enabled = false;
                        }

                        if (lstEngagementsConsideredClientYearEnd != null)
                        {
                            lstEngagementsConsideredClientYearEnd.Enabled = false;
                            lstEngagementsConsideredClientYearEnd.Attributes["disabled"] = "disabled";
                        }

                        // Keep Date of Review anchored to first creation date.
                        try
                        {
                            // The employee's date is the first created response of that employee
                            // on this record, whichever evaluator it belongs to. Without one, the
                            // same blank, invalid or pre-2000 rule as the manager path falls back
                            // to today.
                            if (long.TryParse(EvaluationID, out long evalIdEmp)
                                && ev.Employee_Id > 0)
                            {
                                DateTime? savedFirstCreated = _EvaluationClass.GetEmployeeEvaluationResponseFirstCreatedOn(evalIdEmp, ev.Employee_Id);
                                if (savedFirstCreated.HasValue)
                                {
                                    txtDateOfReview.Text = savedFirstCreated.Value.ToString("MM/dd/yyyy");
                                }
                                else
                                {
                                    if (string.IsNullOrWhiteSpace(txtDateOfReview.Text)
                                        || !DateTime.TryParse(txtDateOfReview.Text, out DateTime parsed)
                                        || parsed.Year < 2000)
                                    {
                                        // No saved row: the employee sees today.
                                        txtDateOfReview.Text = DateTime.Now.ToString("MM/dd/yyyy");
                                    }
                                }
                            }
                        }
                        catch { /* best-effort */ }
                    }

                    // Combined view: Mid Year completed for all evaluators display
                    bool isCombinedMode = IsCombinedYearEndMode();
                    bool isYearEndRecord = string.Equals((period ?? string.Empty).Trim(), "Year End", StringComparison.OrdinalIgnoreCase);

                    // UX/Logic: Year End widgets show in combined mode or when current record is Year End.
                    if (divYearEndMetaHeader != null)
                    {
                        // Visible in combined mode or for a Year End record; for a Mid Year record
                        // outside combined mode it is hidden here and again in the block below.
                        divYearEndMetaHeader.Visible = isCombinedMode || isYearEndRecord;
                    }

                    // Final safety: If Year End widgets should be hidden (Mid Year only), ensure ALL its widgets are hidden
                    if (!isCombinedMode && rbMidYear.Checked)
                    {
                        // UX: Clean view for Mid Year only
                        if (divYearEndMetaHeader != null) divYearEndMetaHeader.Visible = false;
                        if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                        if (divYearActualChargeability != null) divYearActualChargeability.Visible = false;
                        if (rfvHoursWorked != null) rfvHoursWorked.Enabled = false;
                        if (rfvActualChargeability != null) rfvActualChargeability.Enabled = false;
                    }
                    else if (rbYearEnd.Checked || isCombinedMode || isYearEndRecord)
                    {
                        if (divYearHoursWorked != null) divYearHoursWorked.Visible = true;
                        if (divYearActualChargeability != null) divYearActualChargeability.Visible = true;
                        if (rfvHoursWorked != null) rfvHoursWorked.Enabled = true;
                        if (rfvActualChargeability != null) rfvActualChargeability.Enabled = true;
                    }

                    // Contextual labels
                    if (!isCombinedMode)
                    {
                        lblHoursWorked.Text = "Approximate Number Of Hours Worked with Employee During the Year:";
                        lblDateOfReview.Text = "Date of Review:";
                    }

                    // Populate Mid-Year display fields for combined view
                    BindMidYearMetaForCombinedViewIfNeeded();

                    // Gate: When employee views a Year End evaluation, only show Year End widgets if the evaluator has completed
                    bool isEmployeeViewing = string.Equals(IsEmployee, "1", StringComparison.OrdinalIgnoreCase);
                    // For an employee on a Year End record, the Year End widgets stay visible only
                    // when the evaluator from the query or _viewEvaluatorId has status Completed
                    // on this record. With no evaluator, or a failed lookup, they are hidden.
                    if (isEmployeeViewing && isYearEndRecord)
                    {
                        bool isMidYearCompletedForEmployee = false;
                        try
                        {
                            int evaluatorId = 0;
                            if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdParam) && evalIdParam > 0)
                                evaluatorId = evalIdParam;
                            else if (_viewEvaluatorId.HasValue)
                                evaluatorId = _viewEvaluatorId.Value;

                            if (evaluatorId > 0)
                            {
                                string evalStatus = _EvaluationClass.GetSingleEvaluatorStatus(ev.EvaluationID, evaluatorId);
                                isMidYearCompletedForEmployee = (evalStatus ?? string.Empty).Trim()
                                    .Equals("Completed", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        catch { /* best-effort */ }

                        if (!isMidYearCompletedForEmployee)
                        {
                            if (divYearEndMetaHeader != null) divYearEndMetaHeader.Visible = false;
                            if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                            if (divYearDateOfReview != null) divYearDateOfReview.Visible = false;

                            if (divYearEngagementsConsidered != null) divYearEngagementsConsidered.Visible = false;
                            if (divYearActualChargeability != null) divYearActualChargeability.Visible = false;
                        }
                    }

                    // The header's actual chargeability fills the field only when the
                    // per-evaluator value left it blank.
                    if (string.IsNullOrWhiteSpace(txtActualChargeability.Text))
                    {
                        txtActualChargeability.Text = ev.ActualChargeability;
                    }

                    int evaluationIdForEvaluators;
                    // GetEvaluationEvaluators takes an int, so an id that does not parse as Int32
                    // skips evaluator selection.
                    if (int.TryParse(EvaluationID, out evaluationIdForEvaluators))
                    {
                        // Bind evaluators from ZALREVIA_EvaluationEvaluators
                        var evaluators = _EvaluationClass.GetEvaluationEvaluators(evaluationIdForEvaluators);
                        if (evaluators != null)
                        {
                            // In specific evaluator view, this page should represent ONLY that evaluator in the UI.
                            lstEvaluators.ClearSelection();
                            // In a manager view of one evaluator, only that evaluator is selected;
                            // otherwise every linked evaluator found in the list is selected.
                            // Linked evaluators missing from the list are not added here.
                            bool isManagerSpecificEvaluatorView = !string.IsNullOrEmpty(Request.QueryString["IsManagerView"])
                                                                 && Request.QueryString["IsManagerView"] == "1"
                                                                 && _viewEvaluatorId.HasValue;

                            foreach (var row in evaluators)
                            {
                                bool shouldSelect = true;
                                if (isManagerSpecificEvaluatorView && row.Item1 != _viewEvaluatorId.Value)
                                {
                                    shouldSelect = false;
                                }

                                if (shouldSelect)
                                {
                                    var match = lstEvaluators.Items.FindByValue(row.Item1.ToString());
                                    if (match != null)
                                    {
                                        match.Selected = true;
                                    }
                                }
                            }

                            // If employee views a submitted evaluation without EvaluatorID, default to the first evaluator for display.
                            if (Request.QueryString["IsEvaluation"] == "1"
                                && !_viewEvaluatorId.HasValue
                                && evaluators.Count > 0
                                && string.Equals(Convert.ToString(ev.WorkflowState), "Submitted", StringComparison.OrdinalIgnoreCase))
                            {
                                // Defaulting to the first linked evaluator affects the rest of
                                // this request: the status step below, Page_Load's feedback check
                                // after this method returns, and the preloads all use it.
                                _viewEvaluatorId = (int)evaluators[0].Item1;
                            }
                        }
                    }

                    // Manager view of one evaluator: that evaluator is selected, or added with a
                    // resolved name when missing, and the list and its validator are turned off.
                    if (Request.QueryString["IsManagerView"] == "1" && _viewEvaluatorId.HasValue)
                    {
                        // Ensure dropdown is explicitly for the evaluator being reviewed
                        string evaluatorIdStr = Convert.ToString(_viewEvaluatorId.Value);
                        ListItem match = lstEvaluators.Items.FindByValue(evaluatorIdStr);
                        if (match == null)
                        {
                            // Evaluator may not be in the standard list (e.g. manager viewing their own record).
                            string evaluatorNameForList = evaluatorIdStr;
                            try
                            {
                                var availability = new Classes.EmployeeAvailabilityClass();
                                string resolvedName = availability.GetUserNameById(_viewEvaluatorId.Value);
                                if (!string.IsNullOrWhiteSpace(resolvedName)) evaluatorNameForList = resolvedName;
                            }
                            catch { /* best-effort name lookup */ }
                            lstEvaluators.Items.Add(new ListItem(evaluatorNameForList, evaluatorIdStr));
                            match = lstEvaluators.Items.FindByValue(evaluatorIdStr);
                        }
                        if (match != null)
                        {
                            match.Selected = true;
                        }

                        lstEvaluators.Enabled = false;
                        lstEvaluators.Attributes["readOnly"] = "readOnly";
                        cvEvaluators.Enabled = false;
                    }
                    // Employee mode with a specific evaluator: pre-select that evaluator in view-only mode
                    if (Request.QueryString["IsEvaluation"] == "1" && _viewEvaluatorId.HasValue)
                    {
                        lstEvaluators.ClearSelection();
                        ListItem match = lstEvaluators.Items.FindByValue(Convert.ToString(_viewEvaluatorId.Value));
                        if (match != null) match.Selected = true;
                        lstEvaluators.Enabled = false;
                        cvEvaluators.Enabled = false;
                    }
                    else if (Request.QueryString["IsEvaluation"] == "1")
                    {
                        // Employee view WITHOUT EvaluatorID: allow changing evaluators.
                        lstEvaluators.Enabled = true;
                        cvEvaluators.Enabled = true;
                    }

                    // Reset session status from DB.
                    Session["Status"] = "Draft";
                    if (ev.WorkflowState == "Submitted")
                        Session["Status"] = "Submitted";
                    else if (ev.WorkflowState == "In Progress")
                        Session["Status"] = "Draft";

                    // Employee view should reflect the selected evaluator's step status.
                    try
                    {
                        // For the employee view the selected evaluator's own step overrides the
                        // header: Under Review or Completed gives Submitted, anything else Draft.
                        // Example: a Submitted header with the evaluator still In Progress gives
                        // Draft, so IsEmployeeViewRating is false and evaluator columns stay
                        // hidden. Without an evaluator id the session user's id is used.
                        if (Request.QueryString["IsEvaluation"] == "1"
                            && ev.EvaluationID > 0)
                        {
                            int evalIdForStatus = 0;
                            if (int.TryParse(Request.QueryString["EvaluatorID"], out int fromQsStatus) && fromQsStatus > 0)
                            {
                                evalIdForStatus = fromQsStatus;
                            }
                            else if (_viewEvaluatorId.HasValue)
                            {
                                evalIdForStatus = _viewEvaluatorId.Value;
                            }
                            if (evalIdForStatus <= 0)
                            {
                                evalIdForStatus = Convert.ToInt32(Classes.SessionState._User.UserId);
                            }

                            string selStatus = _EvaluationClass.GetSingleEvaluatorStatus(ev.EvaluationID, evalIdForStatus);
                            selStatus = (selStatus ?? string.Empty).Trim();

                            if (string.Equals(selStatus, "Under Review", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(selStatus, "Completed", StringComparison.OrdinalIgnoreCase))
                            {
                                Session["Status"] = "Submitted";
                            }
                            else
                            {
                                Session["Status"] = "Draft";
                            }
                        }
                    }
                    catch { /* best-effort */ }

                    // hdn_Status carries the final status to the browser; Session["Status"] cannot
                    // be null here because it was assigned just above.
                    hdn_Status.Value = Session["Status"].ToString();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        /// <summary>
        /// Binds the project-lead repeater. With an evaluation id it lists the evaluators linked to
        /// that evaluation; in manager view only rows whose name (Item2) equals the session user
        /// name, ignoring case, remain. Without one it lists the session user's project leads, or a
        /// single row for the user's manager when there are none.
        /// </summary>
        private void BindProjectLead(int evaluationID = 0)
        {
            try
            {
                if (evaluationID > 0)
                {

                    var evaluators = _EvaluationClass.GetEvaluationEvaluators(evaluationID);

                    // Manager view: show only the current manager's assigned project lead row
                    if (Request.QueryString["IsManagerView"] == "1")
                    {
                        string currentUsername = Classes.SessionState._User.UserName;
                        // Only show rows where Item2 (evaluator name) matches current user
evaluators = evaluators.Where(p => p.Item2.Equals(currentUsername, StringComparison.OrdinalIgnoreCase)).ToList();
                    }

                    rptProjectLeads.DataSource = evaluators;
rptProjectLeads.DataBind();

                }
                else
                {

                    var projectLeads = _EvaluationClass.GetProjectLeadsForUser(Classes.SessionState._User.UserId);
                    rptProjectLeads.DataSource = projectLeads;
rptProjectLeads.DataBind();


                    if (projectLeads.Count == 0)
                    {
                        // Fallback row with the user's manager; column names match the Tuple items used by the repeater
                        DataSet ds = new DataSet();
                        DataTable dt = new DataTable("ManagerInfo");

                        dt.Columns.Add("Item1", typeof(long));
                        dt.Columns.Add("Item2", typeof(string));
                        dt.Columns.Add("Item3", typeof(string));
                        dt.Columns.Add("Item4", typeof(string));

                        DataRow row = dt.NewRow();
                        row["Item1"] = SessionState._User.ManagerId;
                        row["Item2"] = SessionState._User.Manager;
                        row["Item3"] = "";
                        row["Item4"] = "100%";
                        dt.Rows.Add(row);

                        ds.Tables.Add(dt);


rptProjectLeads.DataSource = ds;
rptProjectLeads.DataBind();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this method, whatever its cause, shows the no-manager message.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Unable to proceed — no manager assigned. Please notify your admin team.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        /// <summary>
        /// Fills ddlPositions from GetPosition's first table. Manager view disables it and reads
        /// the goal for whatever is selected. Otherwise the session user's position is selected by
        /// text and locked; an unknown non-blank position leaves the default selection and the list
        /// enabled. A blank position selects "Admin / Corp Other"; if that text is missing, the
        /// null item throws and the error is logged and toasted.
        /// </summary>
        private void BindPositions()
        {
            try
            {
                DataTable dt = _CommonClass.GetPosition().Tables[0];

                _FillControls.FillDropDownList(ddlPositions, dt, "Name", "Id", "Select", "0", "0");
                if (Request.QueryString["IsManagerView"] == "1")
                {
                    ddlPositions.Enabled = false;
                    BindChargeabilityGoalByPosition(ddlPositions.SelectedItem?.Text);
                }
                else
                {
                    if (!string.IsNullOrEmpty(SessionState._User.Position))
                    {
                        ListItem item = ddlPositions.Items.FindByText(SessionState._User.Position);
                        if (item != null)
                        {
                            ddlPositions.ClearSelection();
                            item.Selected = true;
                            ddlPositions.Enabled = false;
                        }
                    }
                    else
                    {
                        ListItem item = ddlPositions.Items.FindByText("Admin / Corp Other");
                        ddlPositions.ClearSelection();

                        item.Selected = true;
                        ddlPositions.Enabled = false;
                    }

                    BindChargeabilityGoalByPosition(ddlPositions.SelectedItem?.Text);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Rebinds categories and the chargeability goal after a position change. BindCategories
        /// receives the selected value here, while Page_Load passes the selected text.
        /// </summary>
        protected void ddlPositions_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindCategories(ddlPositions.SelectedValue);
            BindChargeabilityGoalByPosition(ddlPositions.SelectedItem?.Text);
        }

        /// <summary>
        /// Looks up the utilization goal for a position name. It writes the goal only when the box
        /// is blank or holds "0", so a stored or typed goal is kept. A blank lookup result changes
        /// nothing.
        /// </summary>
        private void BindChargeabilityGoalByPosition(string positionText)
        {
            try
            {
                if (txtChargeabilityGoal == null) return;

                string goalFromDb = _EvaluationClass.GetUtilizationGoalPerPosition(positionText ?? string.Empty);
                if (string.IsNullOrWhiteSpace(goalFromDb)) return;

                // Auto-populate only when empty to avoid overriding manually entered values.
                if (string.IsNullOrWhiteSpace(txtChargeabilityGoal.Text) || txtChargeabilityGoal.Text.Trim() == "0")
                {
                    txtChargeabilityGoal.Text = goalFromDb;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }
        /// <summary>
        /// Binds the category repeater for the position; each category item then binds its own
        /// question repeater in rptCategories_ItemDataBound.
        /// </summary>
        private void BindCategories(string position)
        {
            try
            {
                DataSet dt = _EvaluationClass.GetCategoriesByPosition(position);

                rptCategories.DataSource = dt;
rptCategories.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Fills the evaluator list from the manager users table after removing the session user's
        /// own row, so users cannot select themselves. The id is compared as a quoted literal, with
        /// single quotes doubled as the DataTable filter syntax requires.
        /// </summary>
        private void FillEvaluator()
        {
            DataTable dt = _CommonClass.GetManagerUsersDDL().Tables[0];

            // Safety: ensure the evaluation owner can never appear as an evaluator in the UI,
            // even if SessionState is overwritten or the SP returns extra rows.
            if (dt != null
                && dt.Columns.Contains("Id")
                && SessionState._User != null)
            {
                string sessionUserId = Convert.ToString(SessionState._User.UserId, CultureInfo.InvariantCulture);
                string filter = "Id = '" + sessionUserId.Replace("'", "''") + "'";
                DataRow[] selfRows = dt.Select(filter);
                foreach (DataRow row in selfRows)
                {
                    dt.Rows.Remove(row);
                }
                // AcceptChanges commits the removals so the bound table holds only the remaining
                // rows.
                dt.AcceptChanges();
            }

            _FillControls.FillListBoxMulti(lstEvaluators, dt, "Name", "Id", true);
        }
        /// <summary>
        /// Valid when at least one evaluator is selected.
        /// </summary>
        protected void cvEvaluators_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = lstEvaluators.Items.Cast<ListItem>().Any(i => i.Selected);
        }

        /// <summary>
        /// Binds the goals repeater for a user and year. A null or empty result binds null, so the
        /// repeater renders no items. Page_Load passes 0 for a missing UserId or Year.
        /// </summary>
        private void BindGoals(int userId, int goalYear)
        {
            try
            {
                DataTable dt = _EvaluationClass.GetEmployeeGoals(userId, goalYear);

                if (dt != null && dt.Rows.Count > 0)
                {
                    rptGoals.DataSource = dt;
rptGoals.DataBind();
                }
                else
                {


rptGoals.DataSource = null;
rptGoals.DataBind();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = "toastr.error('Unable to load employee goals.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "goalLoadError", script, true);
            }
        }


        /// <summary>
        /// Per category row: sets header-cell visibility and captions by role, then binds that
        /// category's questions, which fires rptQuestions_ItemDataBound for each question. It also
        /// gives the accordion heading and panel ids based on the item index.
        /// </summary>
        protected void rptCategories_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {

                    DataRowView row = (DataRowView)e.Item.DataItem;
                    string category = row["Category"].ToString();

                    string position = ddlPositions.SelectedItem.Text;

                    HtmlTableCell thEmployee = (HtmlTableCell)e.Item.FindControl("thEvaluator");
                    HtmlTableCell thManagerNote = (HtmlTableCell)e.Item.FindControl("thManagerNote");

                    // Mid-Year columns in combined view: visible after Mid Year evaluator is completed
                    HtmlTableCell thMidEmployee = (HtmlTableCell)e.Item.FindControl("thMidEmployee");
                    HtmlTableCell thMidEvaluator = (HtmlTableCell)e.Item.FindControl("thMidEvaluator");
                    HtmlTableCell thMidEvaluatorNote = (HtmlTableCell)e.Item.FindControl("thMidEvaluatorNote");
                    Literal litEmployeeNoteHeader = (Literal)e.Item.FindControl("litEmployeeNoteHeader");
                    Literal litManagerNoteHeader = (Literal)e.Item.FindControl("litManagerNoteHeader");

                    // Mid Year columns appear only in combined Year End mode for a manager or
                    // employee; for an employee they also need the Mid Year evaluator's Completed
                    // status.
                    bool showOlderColumns = IsCombinedYearEndMode() && (hdn_Manager.Value == "1" || hdn_Employee.Value == "1");

                    // CRITICAL: For employees, only show Mid-Year columns if Mid-Year evaluator is completed
                    // This prevents employees from seeing Mid-Year columns before manager finishes
                    if (hdn_Employee.Value == "1" &&  showOlderColumns)
                    {
                        showOlderColumns = IsMidYearEvaluatorCompletedForGate();
                    }

                    if (thMidEmployee != null) thMidEmployee.Visible = showOlderColumns;
                    if (thMidEvaluator != null) thMidEvaluator.Visible = showOlderColumns;
                    if (thMidEvaluatorNote != null) thMidEvaluatorNote.Visible = showOlderColumns;

                    // Manager: evaluator rating and manager note headers shown, employee note
                    // header hidden. Employee: evaluator headers shown only when
                    // IsEmployeeViewRating, with captions My Note and Evaluator Note. When both
                    // flags are "1" the manager layout is used.
                    if (hdn_Manager.Value == "1")
                    {
                        if (thEmployee != null) thEmployee.Visible = true;
                        if (thManagerNote != null) thManagerNote.Visible = true;

                        HtmlTableCell thEmployeeNote = (HtmlTableCell)e.Item.FindControl("thEmployeeNote");
                        if (thEmployeeNote != null) thEmployeeNote.Visible = false;

                        if (litEmployeeNoteHeader != null) litEmployeeNoteHeader.Text = "Employee Note";
                        if (litManagerNoteHeader != null) litManagerNoteHeader.Text = "Manager Note";
                    }
                    else if (hdn_Employee.Value == "1")
                    {
                        if (thEmployee != null) thEmployee.Visible = IsEmployeeViewRating;
                        if (thManagerNote != null) thManagerNote.Visible = IsEmployeeViewRating;

                        HtmlTableCell thEmployeeNote = (HtmlTableCell)e.Item.FindControl("thEmployeeNote");
                        if (thEmployeeNote != null) thEmployeeNote.Visible = false;

                        if (litEmployeeNoteHeader != null) litEmployeeNoteHeader.Text = "My Note";
                        if (litManagerNoteHeader != null) litManagerNoteHeader.Text = "Evaluator Note";
                    }

                    Repeater rptQuestions = (Repeater)e.Item.FindControl("rptQuestions");
                    if (rptQuestions != null)
                    {
                        // Questions are looked up by category name and the selected position text.
                        DataSet ds = _EvaluationClass.GetQuestionsByCategoryAndPosition(category, position);
                        rptQuestions.DataSource = ds;
rptQuestions.DataBind();
                    }

                    // The ids are numbered by item index, so the third category gets heading2 and
                    // collapse2; aria-labelledby ties each panel to its heading.
                    var heading = (HtmlGenericControl)e.Item.FindControl("heading" + e.Item.ItemIndex);
                    var collapse = (HtmlGenericControl)e.Item.FindControl("collapse" + e.Item.ItemIndex);

                    if (heading != null && collapse != null)
                    {
                        heading.Attributes["id"] = "heading" + e.Item.ItemIndex;
                        collapse.Attributes["id"] = "collapse" + e.Item.ItemIndex;

                        collapse.Attributes["aria-labelledby"] = "heading" + e.Item.ItemIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Per question row: sets role-based visibility and validators, fills the hidden question
        /// id, and shows Mid Year values in combined mode. It then binds the rating dropdowns from
        /// users and, for an existing evaluation, prefills selections from the preloaded
        /// dictionaries. Ratings are matched by display text, not by id.
        /// </summary>
        protected void rptQuestions_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                    return;

                // Re-read from the query string for every row.
                EvaluationID = Request.QueryString["EvaluationID"];
                var rowView = e.Item.DataItem as DataRowView;

                Literal litQuestion = (Literal)e.Item.FindControl("LiteralQuestion");

                // Question & master rating info from page logic
                string questionText = litQuestion?.Text ?? string.Empty;
                string ratingForSearch = string.Empty;
                string evaluatorRatingForSearch = string.Empty;

                // Employee row: evaluator cells and the evaluator note's editability follow
                // IsEmployeeViewRating. The evaluator and manager-note validators, the
                // employee-note cell and its validator are turned off.
                if (hdn_Employee.Value == "1")
                {
                    HtmlTableCell tdEvaluator = (HtmlTableCell)e.Item.FindControl("tdEvaluator");
                    if (tdEvaluator != null)
                    {
                        tdEvaluator.Visible = IsEmployeeViewRating;
                    }

                    HtmlTableCell tdManagerNote = (HtmlTableCell)e.Item.FindControl("tdManagerNote");
                    if (tdManagerNote != null)
                    {
                        tdManagerNote.Visible = IsEmployeeViewRating;
                    }

                    RequiredFieldValidator rfvEvaluatorRating =
                        (RequiredFieldValidator)e.Item.FindControl("rfvEvaluatorRatingMidYear");
                    if (rfvEvaluatorRating != null) rfvEvaluatorRating.Enabled = false;

                    RequiredFieldValidator rfvManagerNote =
                        (RequiredFieldValidator)e.Item.FindControl("rfvManagerNote");
                    if (rfvManagerNote != null) rfvManagerNote.Enabled = false;

                    // Manager note is editable only when the employee may view the rating
                    TextBox txtManagerNote = (TextBox)e.Item.FindControl("txtManagerNote");
                    if (txtManagerNote != null) txtManagerNote.ReadOnly = !IsEmployeeViewRating;

                    HtmlTableCell tdEmployeeNote = (HtmlTableCell)e.Item.FindControl("tdEmployeeNote");
                    if (tdEmployeeNote != null) tdEmployeeNote.Visible = false;

                    RequiredFieldValidator rfvNote = (RequiredFieldValidator)e.Item.FindControl("rfvNote");
                    if (rfvNote != null) rfvNote.Enabled = false;
                }

                // Manager row: the employee rating is shown but disabled and not required, and the
                // manager note cell is shown.
                if (hdn_Manager.Value == "1")
                {
                    HtmlTableCell tdEmployee = (HtmlTableCell)e.Item.FindControl("tdEmployee");
                    if (tdEmployee != null)
                    {
                        tdEmployee.Visible = true;
                    }

                    RequiredFieldValidator rfvEmployeeRating = (RequiredFieldValidator)e.Item.FindControl("rfvEmployeeRatingMidYear");
                    if (rfvEmployeeRating != null) rfvEmployeeRating.Enabled = false;

                    DropDownList ddlEmployeeRating = (DropDownList)e.Item.FindControl("ddlEmployeeRatingMidYear");
                    if (ddlEmployeeRating != null) ddlEmployeeRating.Enabled = false; // Do not allow manager to override employee rating

                    HtmlTableCell tdManagerNote = (HtmlTableCell)e.Item.FindControl("tdManagerNote");
                    if (tdManagerNote != null)
                    {
                        tdManagerNote.Visible = true;
                    }

                    HtmlTableCell tdEmployeeNote = (HtmlTableCell)e.Item.FindControl("tdEmployeeNote");
                    if (tdEmployeeNote != null)
                    {
                        tdEmployeeNote.Visible = false;
                    }

                    TextBox txtNote = (TextBox)e.Item.FindControl("txtNote");
                    if (txtNote != null)
                    {
                        // The blank text is replaced by the stored employee note in the manager
                        // prefill branch below when a response exists.
                        txtNote.Text = string.Empty;
                        txtNote.ReadOnly = true;
                    }

                    RequiredFieldValidator rfvNote = (RequiredFieldValidator)e.Item.FindControl("rfvNote");
                    if (rfvNote != null) rfvNote.Enabled = false;
                }

                if (!string.IsNullOrEmpty(EvaluationID))
                {
                    // These two values are used only by the query-based fallback at the end of
                    // this method.
                    ratingForSearch = Request.QueryString["EmployeeName"];
                    evaluatorRatingForSearch = string.Empty;
                }

                DropDownList ddlRating = (DropDownList)e.Item.FindControl("ddlEmployeeRatingMidYear");
                DropDownList ddlRatingEvaluator = (DropDownList)e.Item.FindControl("ddlEvaluatorRatingMidYear");
                HiddenField hfQuestionId = (HiddenField)e.Item.FindControl("hfQuestionId");

                // When markup did not set the hidden question id, it is taken from the question
                // row's ID or Id column. Every dictionary lookup below and both save handlers read
                // this value.
                if (hfQuestionId != null && string.IsNullOrWhiteSpace(hfQuestionId.Value) && rowView != null)
                {
                    if (rowView.Row.Table.Columns.Contains("ID"))
                    {
                        hfQuestionId.Value = Convert.ToString(rowView["ID"]);
                    }
                    else if (rowView.Row.Table.Columns.Contains("Id"))
                    {
                        hfQuestionId.Value = Convert.ToString(rowView["Id"]);
                    }
                }

                // Combined mode: show Mid-Year baseline controls (read-only) and Year-End inputs.
                bool isCombinedModeForUi = IsCombinedYearEndMode() && (hdn_Manager.Value == "1" || hdn_Employee.Value == "1");
                if (hdn_Employee.Value == "1" && isCombinedModeForUi )
                {
                    isCombinedModeForUi = IsMidYearEvaluatorCompletedForGate();
                }

                HtmlTableCell tdMidEmployee = (HtmlTableCell)e.Item.FindControl("tdMidEmployee");
                HtmlTableCell tdMidEvaluator = (HtmlTableCell)e.Item.FindControl("tdMidEvaluator");
                HtmlTableCell tdMidEvaluatorNote = (HtmlTableCell)e.Item.FindControl("tdMidEvaluatorNote");

                if (tdMidEmployee != null) tdMidEmployee.Visible = isCombinedModeForUi;
                if (tdMidEvaluator != null) tdMidEvaluator.Visible = isCombinedModeForUi;
                if (tdMidEvaluatorNote != null) tdMidEvaluatorNote.Visible = isCombinedModeForUi;

                // Mid Year values are shown as text labels and a note box, read from the Mid Year
                // dictionaries by question id.
                if (isCombinedModeForUi && hfQuestionId != null && int.TryParse(hfQuestionId.Value, out int questionId))
                {
                    if (_midEmployeeResponsesByQuestionId != null && _midEmployeeResponsesByQuestionId.TryGetValue(questionId, out DataRow midEmp))
                    {
                        Label lblMidEmp = e.Item.FindControl("lblMidEmployeeRating") as Label;
                        if (lblMidEmp != null)
                        {
                            lblMidEmp.Text = Convert.ToString(midEmp["RatingText"]) ?? string.Empty;
                        }
                    }

                    if (_midEvaluatorResponsesByQuestionId != null && _midEvaluatorResponsesByQuestionId.TryGetValue(questionId, out DataRow midEval))
                    {
                        Label lblMidEval = e.Item.FindControl("lblMidEvaluatorRating") as Label;
                        if (lblMidEval != null)
                        {
                            lblMidEval.Text = Convert.ToString(midEval["RatingText"]) ?? string.Empty;
                        }
                        TextBox txtMidEvalNote = e.Item.FindControl("txtMidEvaluatorNote") as TextBox;
                        if (txtMidEvalNote != null)
                        {
                            txtMidEvalNote.Text = Convert.ToString(midEval["Note"]) ?? string.Empty;
                        }
                    }
                }

                // Bind the rating dropdowns
                if (ddlRating != null)
                {
                    // The placeholder item has an empty value. int.TryParse rejects it in the save
                    // handlers, so an unselected rating is stored as null.
                    ddlRating.DataSource = users.Tables[0];
                    ddlRating.DataTextField = "Name";
                    ddlRating.DataValueField = "Id";
                    ddlRating.DataBind();

                    ddlRating.Items.Insert(0, new ListItem("Please select", ""));
                }

                if (ddlRatingEvaluator != null)
                {
                    // An employee gets evaluator options only once evaluator ratings may be shown;
                    // otherwise the dropdown stays empty.
                    if (hdn_Employee.Value != "1" || IsEmployeeViewRating)
                    {
                        ddlRatingEvaluator.DataSource = users.Tables[0];
                        ddlRatingEvaluator.DataTextField = "Name";
                        ddlRatingEvaluator.DataValueField = "Id";
                        ddlRatingEvaluator.DataBind();

                        ddlRatingEvaluator.Items.Insert(0, new ListItem("Please select", ""));
                    }
                }

                // Manager rows start with the evaluator rating on the placeholder and the
                // employee-note validator off; the manager prefill below then selects the stored
                // rating.
                if (hdn_Manager.Value == "1" && ddlRatingEvaluator != null)
                {
                    ddlRatingEvaluator.ClearSelection();
                    ddlRatingEvaluator.SelectedIndex = 0;

                    RequiredFieldValidator rfvNoteLocalEval = (RequiredFieldValidator)e.Item.FindControl("rfvNote");
                    if (rfvNoteLocalEval != null)
                    {
                        rfvNoteLocalEval.Enabled = false;
                    }
                }

                // Only auto-select / prefill when viewing an existing evaluation
                if (!string.IsNullOrEmpty(EvaluationID))
                {
                    // Prefill order: employee after submission, employee before submission,
                    // manager, then the fallback. When both role flags are "1", an employee branch
                    // is taken.
                    if (IsEmployeeViewRating)
                    {
                        // Employee view after submit: show Employee rating from DB + Evaluator (manager) rating & note (read-only)
                        HiddenField hfQuestionIdLocal = (HiddenField)e.Item.FindControl("hfQuestionId");
                        if (hfQuestionIdLocal != null
                            && int.TryParse(hfQuestionIdLocal.Value, out int qIdEmp))
                        {
                            if (_employeeResponsesByQuestionId != null
                                && _employeeResponsesByQuestionId.TryGetValue(qIdEmp, out DataRow empRow)
                                && ddlRating != null)
                            {
                                string ratingText = Convert.ToString(empRow["RatingText"]);
                                if (!string.IsNullOrWhiteSpace(ratingText))
                                {
                                    ListItem match = ddlRating.Items.FindByText(ratingText);
                                    if (match != null)
                                    {
                                        ddlRating.SelectedValue = match.Value;
                                    }
                                }

                                // The employee's own rating is locked after submission.
                                ddlRating.Enabled = false;
                            }

                            // Evaluator rating + note from SP-filtered evaluator row
                            TextBox txtEvalNoteEmpView = (TextBox)e.Item.FindControl("txtManagerNote");

                            // The evaluator dictionary is filled only when feedback is allowed;
                            // otherwise this falls to the empty, disabled branch.
                            if (_evaluatorResponsesByQuestionId != null
                                && _evaluatorResponsesByQuestionId.TryGetValue(qIdEmp, out DataRow evalResp))
                            {
                                if (txtEvalNoteEmpView != null)
                                {
                                    txtEvalNoteEmpView.Text = Convert.ToString(evalResp["Note"]);
                                    txtEvalNoteEmpView.ReadOnly = true;
                                }

                                if (ddlRatingEvaluator != null)
                                {
                                    string ratingText = Convert.ToString(evalResp["RatingText"]);
                                    if (!string.IsNullOrWhiteSpace(ratingText))
                                    {
                                        ListItem match = ddlRatingEvaluator.Items.FindByText(ratingText);
                                        if (match != null)
                                        {
                                            ddlRatingEvaluator.SelectedValue = match.Value;
                                        }
                                    }

                                    ddlRatingEvaluator.Enabled = false;
                                }
                            }
                            else
                            {
                                // No evaluator response for this question — show empty / disabled
                                if (txtEvalNoteEmpView != null)
                                {
                                    txtEvalNoteEmpView.Text = string.Empty;
                                    txtEvalNoteEmpView.ReadOnly = true;
                                }

                                if (ddlRatingEvaluator != null)
                                {
                                    ddlRatingEvaluator.ClearSelection();
                                    ddlRatingEvaluator.SelectedIndex = 0;
                                    ddlRatingEvaluator.Enabled = false;
                                }
                            }
                        }
                    }
                    else if (hdn_Employee.Value == "1" && _employeeResponsesByQuestionId != null)
                    {
                        // Employee: prefill rating from DB only (no evaluator leakage)
                        HiddenField hfQuestionIdEmp = (HiddenField)e.Item.FindControl("hfQuestionId");
                        TextBox txtEvalNoteEmp = (TextBox)e.Item.FindControl("txtManagerNote");
                        if (hfQuestionIdEmp != null && int.TryParse(hfQuestionIdEmp.Value, out int qId)
                            && _employeeResponsesByQuestionId.TryGetValue(qId, out DataRow empRow)
                            && ddlRating != null)
                        {
                            string ratingText = Convert.ToString(empRow["RatingText"]);
                            if (!string.IsNullOrWhiteSpace(ratingText))
                            {
                                ListItem match = ddlRating.Items.FindByText(ratingText);
                                if (match != null)
                                {
                                    ddlRating.SelectedValue = match.Value;
                                }
                            }
                        }

                        // Populate evaluator note — view only
                        if (hfQuestionIdEmp != null && int.TryParse(hfQuestionIdEmp.Value, out int qIdEval)
                            && _evaluatorResponsesByQuestionId != null
                            && _evaluatorResponsesByQuestionId.TryGetValue(qIdEval, out DataRow evalResp))
                        {
                            if (txtEvalNoteEmp != null)
                            {
                                txtEvalNoteEmp.Text = Convert.ToString(evalResp["Note"]);
                                txtEvalNoteEmp.ReadOnly = true;
                            }
                        }
                        else
                        {
                            if (txtEvalNoteEmp != null)
                            {
                                txtEvalNoteEmp.Text = string.Empty;
                                txtEvalNoteEmp.ReadOnly = true;
                            }
                        }
                    }
                    else if (hdn_Manager.Value == "1")
                    {
                        // Manager view: prefill from personalized rows saved for this manager evaluation
                        HiddenField hfQuestionIdMgr = (HiddenField)e.Item.FindControl("hfQuestionId");
                        TextBox txtEmpNote = (TextBox)e.Item.FindControl("txtNote");
                        TextBox txtManNote = (TextBox)e.Item.FindControl("txtManagerNote");

                        if (hfQuestionIdMgr != null && int.TryParse(hfQuestionIdMgr.Value, out int qId))
                        {
                            if (_employeeResponsesByQuestionId != null && _employeeResponsesByQuestionId.TryGetValue(qId, out DataRow empResp))
                            {
                                if (txtEmpNote != null)
                                {
                                    txtEmpNote.Text = Convert.ToString(empResp["Note"]);
                                }

                                if (ddlRating != null)
                                {
                                    string ratingText = Convert.ToString(empResp["RatingText"]);
                                    if (!string.IsNullOrWhiteSpace(ratingText))
                                    {
                                        ListItem match = ddlRating.Items.FindByText(ratingText);
                                        if (match != null)
                                        {
                                            ddlRating.SelectedValue = match.Value;
                                        }
                                    }
                                }
                            }

                            if (_evaluatorResponsesByQuestionId != null && _evaluatorResponsesByQuestionId.TryGetValue(qId, out DataRow evalResp))
                            {
                                if (txtManNote != null)
                                {
                                    txtManNote.Text = Convert.ToString(evalResp["Note"]);
                                }

                                if (ddlRatingEvaluator != null)
                                {
                                    string ratingText = Convert.ToString(evalResp["RatingText"]);
                                    if (!string.IsNullOrWhiteSpace(ratingText))
                                    {
                                        ListItem match = ddlRatingEvaluator.Items.FindByText(ratingText);
                                        if (match != null)
                                        {
                                            ddlRatingEvaluator.SelectedValue = match.Value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Fallback: existing query-based behavior
                        DataSet ds = _EvaluationClass.GetRatingsByQuestion(questionText, ratingForSearch, evaluatorRatingForSearch, EvaluationID);

                        // Reached only when neither role flag is "1", for example in the HR view.
                        // The employee rating column is named by the EmployeeName query value, and
                        // its text is matched against the dropdown.
                        if (ds?.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            DataRow row = ds.Tables[0].Rows[0];

                            if (ddlRating != null && row.Table.Columns.Contains(ratingForSearch))
                            {
                                string ratingColumnText = row[ratingForSearch].ToString();
                                ListItem item = ddlRating.Items.FindByText(ratingColumnText);
                                if (item != null) ddlRating.SelectedValue = item.Value;
                            }

                            if (hdn_Employee.Value != "1" && ddlRatingEvaluator != null && row.Table.Columns.Contains(evaluatorRatingForSearch))
                            {
                                string evaluatorColumnText = row[evaluatorRatingForSearch].ToString();
                                ListItem item = ddlRatingEvaluator.Items.FindByText(evaluatorColumnText);
                                if (item != null) ddlRatingEvaluator.SelectedValue = "0";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorScript = "toastr.error('Something went wrong');";
                ScriptManager.RegisterStartupScript(this, GetType(), "err", errorScript, true);
            }
        }



        /// <summary>
        /// Saves the employee's evaluation for the Draft or Submit button. It rejects duplicates
        /// for the employee, period and year, validates on submit, inserts or updates the header,
        /// and adds newly selected evaluators. It then sets workflow and evaluator statuses,
        /// e-mails evaluators on submit, upserts one response per question for each target
        /// evaluator and redirects. A button with another CommandArgument leaves the status empty,
        /// which skips the workflow steps.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            int evaluationID;
            try
            {

                int countQuestion = 0;
                string selectedReviewPeriod = "";

                // Determine which review period is selected
                if (rbMidYear.Checked)
                {
                    // The radio's Text becomes ReviewPeriod, so it has to match the "Mid Year" and
                    // "Year End" strings compared elsewhere.
                    selectedReviewPeriod = rbMidYear.Text;
                }
                else if (rbYearEnd.Checked)
                {
                    selectedReviewPeriod = rbYearEnd.Text;
                }

                // Determine status based on button click
                string statusToSave = "";
                Button senderBtn = (Button)sender;

                if (senderBtn.CommandArgument == "Submit")
                {
                    statusToSave = "Submitted";
                }
                else if (senderBtn.CommandArgument == "Draft")
                {
                    statusToSave = "In Progress";
                }

                // Ensure review date auto-fills for in-progress save only
                if (statusToSave == "In Progress" && string.IsNullOrWhiteSpace(txtDateOfReview.Text))
                {
                    txtDateOfReview.Text = DateTime.Now.ToString("MM/dd/yyyy");
                }

                // Year used for the duplicate check
                int selectedEvaluationYear = DateTime.Now.Year;
                if (DateTime.TryParse(txtDateOfReview.Text, out var parsedReviewDate))
                {
                    selectedEvaluationYear = parsedReviewDate.Year;
                }
                else if (int.TryParse(Request.QueryString["Year"], out int qsYear))
                {
                    selectedEvaluationYear = qsYear;
                }

                // On a true self-save (no EvaluationID in QS), (Employee + Year + ReviewPeriod) must be unique.
                if (!long.TryParse(Request.QueryString["EvaluationID"], out long evalIdFromQsEarly) || evalIdFromQsEarly <= 0)
                {
                    // A new record (no positive EvaluationID) is refused when the session user
                    // already has one for that period and year; the message shows the existing
                    // workflow state. Single quotes are escaped so the text fits inside the
                    // JavaScript string.
                    var existing = _EvaluationClass.GetExistingEmployeeEvaluationForPeriod(
                        Classes.SessionState._User.UserId,
                        selectedReviewPeriod,
                        selectedEvaluationYear);

                    if (existing != null)
                    {
                        string existingWorkflowState = Convert.ToString(existing["WorkflowState"]) ?? string.Empty;
                        string duplicateMessage = $"{selectedReviewPeriod} evaluation for {selectedEvaluationYear} already exists (Status: {existingWorkflowState}). Please open it from Evaluation Detail instead of creating a new one.";
                        string safeDuplicateMessage = duplicateMessage.Replace("'", "\\'");

                        ScriptManager.RegisterStartupScript(
                            this,
                            this.GetType(),
                            "evalExists",
                            $"toastr.error('{safeDuplicateMessage}');",
                            true);

                        PageLoaderHelper.HidePageLoader(this);
                        return;
                    }
                }
                else
                {
                    // When an EvaluationID exists (Employee edit mode), prevent switching review period
                    // to one that already exists for the same year (creating a duplicate record).
                    var existingEval = _EvaluationClass.GetEvaluationByID(evalIdFromQsEarly.ToString());
                    if (existingEval != null)
                    {
                        int selectedYear = existingEval.DateOfReview.Year;
                        string storedPeriod = existingEval.ReviewPeriod ?? string.Empty;
                        string selectedPeriod = selectedReviewPeriod ?? string.Empty;

                        if (!string.Equals(storedPeriod, selectedPeriod, StringComparison.OrdinalIgnoreCase))
                        {
                            var otherPeriodEval = _EvaluationClass.GetExistingEmployeeEvaluationForPeriod(
                                Classes.SessionState._User.UserId,
                                selectedPeriod,
                                selectedYear,
                                excludeEvaluationId: evalIdFromQsEarly);

                            if (otherPeriodEval != null)
                            {
                                string otherStatus = Convert.ToString(otherPeriodEval["WorkflowState"]) ?? string.Empty;
                                string msg = $"You already have a {selectedPeriod} evaluation for {selectedYear} (Status: {otherStatus}). " +
                                             $"You can't change this {storedPeriod} record to {selectedPeriod}. " +
                                             $"Please open the correct record from Evaluation Detail.";
                                string safeMsg = msg.Replace("'", "\\'");

                                ScriptManager.RegisterStartupScript(
                                    this,
                                    this.GetType(),
                                    "periodChangeBlocked",
                                    $"toastr.error('{safeMsg}');",
                                    true);

                                PageLoaderHelper.HidePageLoader(this);
                                return;
                            }
                        }
                    }
                }

                // Check form validity if submitting
                if (statusToSave == "Submitted")
                {
                    // Runs the View2Group validators; IsValidationGroupValid then looks only at
                    // that group, so validators of other groups do not block a submit.
                    this.Page.Validate("View2Group");
                    if (!IsValidationGroupValid("View2Group"))
                    {
                        PageLoaderHelper.HidePageLoader(this);
                        return;
                    }
                }

                if (statusToSave == "Submitted")
                {
                    PageLoaderHelper.ShowPageLoader(this);
                }

                // The query UserId is accepted only when it equals the session user, so the header
                // is saved with the session user's id.
                int employeeIdForSave = Convert.ToInt32(Classes.SessionState._User.UserId);
                if (Request.QueryString["IsEvaluation"] == "1" && int.TryParse(Request.QueryString["UserId"], out int uidForSave) && uidForSave > 0 && uidForSave == employeeIdForSave)
                {
                    employeeIdForSave = uidForSave;
                }

                // DateTime.Parse and ParseHoursWorked throw on malformed text; the outer catch
                // then logs and shows the generic error, and nothing is saved. Engagements are the
                // selected item texts joined with ", ", the form LoadEvaluationForm splits.
                // Evaluator_Id and EvaluatorName come from the first selected evaluator, or 0 and
                // empty.
                EmployeeEvaluation evaluation = new EmployeeEvaluation
                {
                    EmployeeName = txtEmployeeName.Text,
                    Employee_Id = employeeIdForSave,
                    Position = ddlPositions.SelectedItem.Text,
                    ReviewPeriod = selectedReviewPeriod,
                    FullTimeHireDate = DateTime.Parse(txtFullTimeHireDate.Text),
                    LastPromotionDate = DateTime.Parse(txtLastPromotionDate.Text),
                    HoursWorked = ParseHoursWorked(txtHoursWorked.Text),
                    DateOfReview = DateTime.Parse(txtDateOfReview.Text),
                    Engagements = lstEngagementsConsideredClient == null
                        ? string.Empty
                        : string.Join(", ", lstEngagementsConsideredClient.Items
                            .Cast<ListItem>()
                            .Where(i => i.Selected)
                            .Select(i => i.Text)
                            .Where(t => !string.IsNullOrWhiteSpace(t))),
                    ChargeabilityGoal = txtChargeabilityGoal.Text,
                    ActualChargeability = txtActualChargeability.Text,
                    WorkflowState = statusToSave,
                    Evaluator_Id = int.TryParse(lstEvaluators.Items.Cast<ListItem>().FirstOrDefault(i => i.Selected)?.Value, out int evalId) ? evalId : 0,
                    EvaluatorName = lstEvaluators.Items.Cast<ListItem>().FirstOrDefault(i => i.Selected)?.Text ?? string.Empty
                };

                // Check if this is an update of existing evaluation
                int evalIdResult = 0;
                // EvaluationID from Page_Load decides update versus insert; a value that does not
                // parse as int is treated as a new record.
                bool isUpdate = !string.IsNullOrEmpty(EvaluationID) && int.TryParse(EvaluationID, out evalIdResult);

                if (isUpdate)
                {
                    evaluationID = evalIdResult;
                    evaluation.EvaluationID = evaluationID;
                    _EvaluationClass.UpdateEmployeeEvaluationHeader(evaluation);
                }
                else
                {
                    evaluationID = _EvaluationClass.InsertEvaluation(evaluation);
                }

                // Persist evaluators in junction table (check for duplicates before inserting)
                var alreadyAssigned = new HashSet<long>();
                // Existing links are read first so only newly selected evaluators are inserted;
                // deselected evaluators keep their links. A failed read leaves the set empty, and
                // every selected evaluator is then inserted.
                try
                {
                    if (evaluationID > 0)
                    {
                        var existingEvaluators = _EvaluationClass.GetEvaluationEvaluators(evaluationID);
                        if (existingEvaluators != null)
                        {
                            foreach (var ev in existingEvaluators)
                            {
                                alreadyAssigned.Add(ev.Item1);
                            }
                        }
                    }
                }
                catch { }

                foreach (ListItem li in lstEvaluators.Items)
                {
                    if (li.Selected && long.TryParse(li.Value, out long evaluatorUserId) && evaluatorUserId > 0 && !alreadyAssigned.Contains(evaluatorUserId))
                    {
                        _EvaluationClass.InsertEvaluationEvaluators(
                            evaluationID,
                            evaluatorUserId,
                            li.Text,
                            string.Empty,
                            string.Empty);
                        alreadyAssigned.Add(evaluatorUserId);
                    }
                }

                // Update EvaluationEvaluators status based on button click
                if (statusToSave == "In Progress")
                {
                    // Draft save: return the evaluation to editable in-progress state.
                    _EvaluationClass.UpdateWorkflowState(evaluationID, "In Progress");
                    _EvaluationClass.UpdateEvaluationEvaluatorsStatus(evaluationID, "In Progress");
                }
                else if (statusToSave == "Submitted")
                {
                    // Employee self-submit:
                    // When a specific evaluator is being viewed, update that evaluator row to "Under Review".
                    // Otherwise mark the whole evaluation submitted.
                    int? selectedEvaluatorId = null;
                    // On a postback _viewEvaluatorId comes only from the EvaluatorID query value
                    // read at the top of Page_Load, so both sources here select on that value.
                    if (_viewEvaluatorId.HasValue)
                    {
                        selectedEvaluatorId = _viewEvaluatorId.Value;
                    }
                    else if (int.TryParse(Request.QueryString["EvaluatorID"], out int evaluatorIdFromQs) && evaluatorIdFromQs > 0)
                    {
                        selectedEvaluatorId = evaluatorIdFromQs;
                    }

                    if (selectedEvaluatorId.HasValue)
                    {
                        // Worked case: evaluators A and B are linked. The employee submits for A,
                        // marking A Under Review while B is In Progress, so the header stays In
                        // Progress. A later submit for B finds both Under Review or Completed and
                        // sets Submitted. A failed status check keeps In Progress.
                        _EvaluationClass.UpdateSingleEvaluatorStatus(evaluationID, selectedEvaluatorId.Value, "Under Review");
                        // Workflow becomes Submitted only once ALL linked evaluators have the employee's submission.
                        bool everyLinkedEvaluatorDone = false;
                        try
                        {
                            List<Tuple<long, string, string, string>> linkedEval = _EvaluationClass.GetEvaluationEvaluators(evaluationID);
                            everyLinkedEvaluatorDone = linkedEval != null && linkedEval.Count > 0
                                && linkedEval.All(ev =>
                                {
                                    string st = _EvaluationClass.GetSingleEvaluatorStatus(evaluationID, (int)ev.Item1);
                                    st = (st ?? string.Empty).Trim();
                                    return string.Equals(st, "Under Review", StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(st, "Completed", StringComparison.OrdinalIgnoreCase);
                                });
                        }
                        catch { everyLinkedEvaluatorDone = false; }

                        _EvaluationClass.UpdateWorkflowState(evaluationID, everyLinkedEvaluatorDone ? "Submitted" : "In Progress");
                    }
                    else
                    {
                        // Without a specific evaluator the header is marked Submitted and the
                        // record is passed to NormalizeEvaluationEvaluatorsStatusOnEmployeeSubmit.
                        _EvaluationClass.UpdateWorkflowState(evaluationID, "Submitted");
                        _EvaluationClass.NormalizeEvaluationEvaluatorsStatusOnEmployeeSubmit(evaluationID);
                    }

                    // Notify evaluator(s) that the employee has submitted their self-evaluation
                    try
                    {
                        // Recipients are the specific evaluator's addresses, or those of every
                        // selected evaluator; the case-insensitive set removes duplicate
                        // addresses. Mail failures are logged and do not undo the save.
                        var evaluatorEmails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                        if (selectedEvaluatorId.HasValue)
                        {
                            var directEmails = _UserClass.GetUserEmailsById(selectedEvaluatorId.Value.ToString()) ?? new List<string>();
                            foreach (var email in directEmails)
                            {
                                if (!string.IsNullOrWhiteSpace(email)) evaluatorEmails.Add(email.Trim());
                            }
                        }
                        else
                        {
                            foreach (ListItem li in lstEvaluators.Items)
                            {
                                if (li.Selected && int.TryParse(li.Value, out int evalUserId))
                                {
                                    var empEmails = _UserClass.GetUserEmailsById(evalUserId.ToString()) ?? new List<string>();
                                    foreach (var email in empEmails)
                                    {
                                        if (!string.IsNullOrWhiteSpace(email)) evaluatorEmails.Add(email.Trim());
                                    }
                                }
                            }
                        }

                        if (evaluatorEmails.Count > 0)
                        {
                            string baseUrl = Request.Url.Scheme + "://" + Request.Url.Authority;
                            string linkUrl = $"{baseUrl}/Evaluation/EvaluationForm.aspx";
                            string notificationMessage = $"Self Evaluation submitted by {evaluation.EmployeeName}";

                            // Append year to review period for notification context
                            string notificationPeriod = evaluation.ReviewPeriod;
                            try
                            {
                                // The subject period reads like "Year End (year)", using the
                                // review date's year when it is set.
                                int year = evaluation.DateOfReview != DateTime.MinValue
                                    ? evaluation.DateOfReview.Year
                                    : DateTime.Now.Year;
                                notificationPeriod = $"{evaluation.ReviewPeriod} ({year})";
                            }
                            catch { }

                            _SendMail.EvaluationSubmittedToEvaluator(
                                employeeName: evaluation.EmployeeName,
                                reviewPeriod: notificationPeriod,
                                subject: notificationMessage,
                                evaluatorEmails: evaluatorEmails.ToList(),
                                htmlTemplateLocation: Server.MapPath("~/Template/"),
                                loginLink: linkUrl);
                        }
                    }
                    catch (Exception notifyEx)
                    {
                        _ErrorLog.InsertErrorlog(notifyEx);
                    }
                }

                // Persist employee answers in separate responses table (supports multiple evaluators)
                if (evaluationID > 0)
                {
                    // Persist for all checked evaluators.
                    var employeeResponseEvaluatorIds = new List<long?>();

                    // Save answers only against the selected/visible evaluator (per form view)
                    if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQsSave) && evalIdFromQsSave > 0)
                    {
                        employeeResponseEvaluatorIds.Add(evalIdFromQsSave);
                    }
                    else
                    {
                        // If form has no EvaluatorID (manual selection flow), save against checked evaluators
                foreach (ListItem li in lstEvaluators.Items)
                {
                            if (li.Selected && long.TryParse(li.Value, out long evaluatorUserId) && evaluatorUserId > 0)
                            {
                                employeeResponseEvaluatorIds.Add(evaluatorUserId);
                    }
                }
                    }

                    if (employeeResponseEvaluatorIds.Count == 0)
                    {
                        // Ensure we still persist at least one record if no evaluator is selected
                        employeeResponseEvaluatorIds.Add(null);
                    }

                foreach (RepeaterItem item in rptCategories.Items)
                {
                    string currentCategory = ((Literal)item.FindControl("LiteralCategory")).Text;
                    Repeater rptQuestions = (Repeater)item.FindControl("rptQuestions");

                    // Answers are read from the posted question rows; a row without a parsable
                    // question id is skipped.
                    foreach (RepeaterItem qItem in rptQuestions.Items)
                    {
                        HiddenField hfQuestionId = (HiddenField)qItem.FindControl("hfQuestionId");
                            DropDownList ddlEmpRating = (DropDownList)qItem.FindControl("ddlEmployeeRatingMidYear");
                            TextBox txtEmpNote = (TextBox)qItem.FindControl("txtNote");

                        if (hfQuestionId != null && int.TryParse(hfQuestionId.Value, out int questionId))
                        {
                            // An unselected rating has an empty value and is stored as null
                            // together with its placeholder text.
                            int? empRatingValue = null;
                            if (ddlEmpRating != null)
                            {
                                    if (int.TryParse(ddlEmpRating.SelectedValue, out int parsedRating))
                                        empRatingValue = parsedRating;
                            }

                                string ratingText = ddlEmpRating?.SelectedItem?.Text;

                                // NOTE: Engagements/Client timesheet is stored at the Evaluation header level
                                // (Zalrevia_Evaluations.Engagements). Do not store it per-question in responses.
                                string engagementsText = string.Empty;

                                // On a postback LoadEvaluationForm has not run in this request, so
                                // _evaluationEmployeeId is unset and the session user's id is used
                                // here.
                                int savingEmployeeId = Convert.ToInt32(Classes.SessionState._User.UserId);
                                if (Request.QueryString["IsEvaluation"] == "1"
                                    && int.TryParse(Request.QueryString["UserId"], out int uidFromQsSave)
                                    && uidFromQsSave > 0 && uidFromQsSave == savingEmployeeId)
                                {
                                    savingEmployeeId = uidFromQsSave;
                                }
                                else if (_evaluationEmployeeId.HasValue && _evaluationEmployeeId.Value > 0)
                                {
                                    savingEmployeeId = _evaluationEmployeeId.Value;
                                }

                                // The same answer is upserted once per target evaluator, so three
                                // selected evaluators give three response rows per question.
                                foreach (var evId in employeeResponseEvaluatorIds)
                                {
                                    _EvaluationClass.UpsertEmployeeEvaluationResponse(
                                        evaluationID,
                                        questionId,
                                        savingEmployeeId,
                                        evId,
                                        empRatingValue,
                                        ratingText,
                                        engagementsText);
                                }

                            // Marks that at least one question row was saved; the success script
                            // is sent only then.
                            countQuestion = 1;
                        }
                    }
                }

                // Both outcomes redirect to the evaluation detail page after 500 ms; only the
                // toast text differs.
                if (countQuestion == 1)
                {
                    bool isSubmitted = string.Equals(statusToSave, "Submitted", StringComparison.OrdinalIgnoreCase);
                    string baseMessage = isSubmitted ? "Submitted successfully!" : "Saved successfully!";

                    string script = $@"
                                     $('#loader').hide(); 
                                     toastr.success('{baseMessage}');";
                    if (isSubmitted)
                    {
                        script += @"
                                     setTimeout(function() {
                                         window.location.href = '/Evaluation/EmployeeEvaluationDetail.aspx';
                                     }, 500);";
                    }
                    else
                    {
                        script += @"
                                     setTimeout(function() {
                                         window.location.href = '/Evaluation/EmployeeEvaluationDetail.aspx';
                                     }, 500);";
                    }

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"$('#loader').hide(); toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// HR action for roles allowed to act for others: sets the header to Forwarded to Line
        /// Manager and stores the first selected evaluator's name and id. A success toast appears
        /// only when both updates report true. Failures are logged and then rethrown, so the
        /// exception leaves the handler.
        /// </summary>
        protected void btnHr_Click(object sender, EventArgs e)
        {
            if (!GenericHelper.ActsForOtherEmployees(SessionState._User?.role)) return;
            try
            {
                int id = Convert.ToInt32(Request.QueryString["EvaluationID"]);
                bool updateWorkflowState = _EvaluationClass.UpdateWorkflowState(id, "Forwarded to Line Manager");

                EmployeeEvaluation eval = new EmployeeEvaluation();
                eval.EvaluatorName = lstEvaluators.Items.Cast<ListItem>().FirstOrDefault(i => i.Selected)?.Text ?? string.Empty;
                eval.Evaluator_Id = int.TryParse(lstEvaluators.Items.Cast<ListItem>().FirstOrDefault(i => i.Selected)?.Value, out int hrEvalId) ? hrEvalId : 0;
                eval.EvaluationID = id;
                bool UpdateEvaluatorName = _EvaluationClass.UpdateEvaluatorName(eval);

                if (updateWorkflowState && UpdateEvaluatorName)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", "toastr.success('Successfully forwarded to line manager');", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                throw;
            }
        }
        /// <summary>
        /// Returns false when any BaseValidator in the given group is invalid; other validator
        /// types are ignored. Page.Validate for the group must run first, because IsValid reflects
        /// the last validation. The group name is compared case-sensitively, and a null group
        /// matches validators with an empty group.
        /// </summary>
        bool IsValidationGroupValid(string validationGroup)
        {
            // A safe check to ensure the validation group variable isn't null
            validationGroup = validationGroup ?? string.Empty;

            var failed = new System.Collections.Generic.List<string>();
            foreach (System.Web.UI.IValidator v in this.Page.Validators)
            {
                if (v is System.Web.UI.WebControls.BaseValidator bv)
                {
                    // This checks if the ValidationGroup of the control matches 
                    // the group you are trying to validate
                    if (string.Equals(bv.ValidationGroup ?? string.Empty, validationGroup, StringComparison.Ordinal))
                    {
                        if (!v.IsValid)
                        {
                            failed.Add(bv.ID + ": " + bv.ErrorMessage);
                        }
                    }
                }
            }
            
            if (failed.Count > 0)
                return false;
            else
                return true; 
        }

        /// <summary>
        /// Sends a manager from a Year End record back to the paired Mid Year record when the Year
        /// End record has no employee rating for the evaluator. It needs manager view, a paired Mid
        /// Year id, a current period of Year End and a positive employee id. Example: Year End rows
        /// exist but every RatingValue is null, so the manager is redirected to Mid Year.
        /// </summary>
        private void RedirectManagerToMidYearIfYearEndNotEnteredYet()
        {
            try
            {
                if (!string.Equals(IsManagerView, "1", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(EvaluationID))
                {
                    return;
                }

                if (!long.TryParse(EvaluationID, out long currentEvaluationId))
                {
                    return;
                }

                if (!_midEvalId.HasValue)
                {
                    return;
                }

                // Current record should be Year End
                EmployeeEvaluation currentEval = null;
                try
                {
                    currentEval = _EvaluationClass.GetEvaluationByID(Convert.ToString(currentEvaluationId));
                }
                catch { /* best-effort */ }

                if (currentEval == null)
                {
                    return;
                }

                if (!string.Equals((currentEval.ReviewPeriod ?? string.Empty).Trim(), "Year End", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                int evaluatorId = 0;
                if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQs) && evalIdFromQs > 0)
                {
                    evaluatorId = evalIdFromQs;
                }
                else if (_viewEvaluatorId.HasValue)
                {
                    evaluatorId = _viewEvaluatorId.Value;
                }
                else
                {
                    evaluatorId = Convert.ToInt32(Classes.SessionState._User.UserId);
                }

                int employeeId = currentEval.Employee_Id > 0 ? (int)currentEval.Employee_Id : 0;
                if (employeeId <= 0 && _evaluationEmployeeId.HasValue) employeeId = _evaluationEmployeeId.Value;
                if (employeeId <= 0)
                {
                    return;
                }

                bool midYearBaselineHasAnyAnswers = false;
                try
                {
                    // The lookup is on the current Year End record. A table without a RatingValue
                    // column, or a failed lookup, counts as no answers and leads to the redirect.
                    var midYearEmpRows = _EvaluationClass.GetEmployeeEvaluationResponses(currentEvaluationId, employeeId, evaluatorId);
                    if (midYearEmpRows != null && midYearEmpRows.Rows.Count > 0 && midYearEmpRows.Columns.Contains("RatingValue"))
                    {
                        foreach (DataRow r in midYearEmpRows.Rows)
                        {
                            if (r["RatingValue"] != DBNull.Value)
                            {
                                midYearBaselineHasAnyAnswers = true;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    midYearBaselineHasAnyAnswers = false;
                }

                if (midYearBaselineHasAnyAnswers)
                {
                    return;
                }

                // Absolute path, unlike the relative URL of the forward redirect; only the
                // evaluator id and employee name are carried over.
                string url =
                    "/Evaluation/Evaluation.aspx?EvaluationID=" + _midEvalId.Value +
                    "&IsManagerView=1" +
                    "&EvaluatorID=" + System.Web.HttpUtility.UrlEncode(Convert.ToString(evaluatorId)) +
                    "&EmployeeName=" + System.Web.HttpUtility.UrlEncode(currentEval.EmployeeName ?? string.Empty);

                Response.Redirect(url, endResponse: true);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Normal for Response.Redirect(..., true)
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Parses hours with the current culture first, then the invariant culture. Blank input
        /// gives 0, and anything else that fails both throws FormatException. Example: under an
        /// en-US culture "1,000.5" becomes 1000.5, because NumberStyles.Number allows thousands
        /// separators.
        /// </summary>
        private static decimal ParseHoursWorked(string input)
        {
            var s = (input ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(s)) return 0;

            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out var parsed))
                return parsed;

            if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out parsed))
                return parsed;

            throw new FormatException("HoursWorked is not a valid number.");
        }

        /// <summary>
        /// Saves the evaluator side for Save or Submit: engagements for the resolved evaluator,
        /// evaluator responses per question, header and per-evaluator meta fields, then the
        /// evaluator status. Submit marks the evaluator Completed, may create the Year End header
        /// after a Mid Year, e-mails the employee and redirects. Save marks the session user Under
        /// Review. A missing or zero EvaluationID saves nothing.
        /// </summary>
        protected void btnManager_Click(object sender, EventArgs e)
        {
            // Gather selected engagements from hidden field (preferred), posted list values, or list selection.
            List<long> GetSelectedClientIds(ListBox listBox)
            {
                // Converts various client representations (value or visible text)
                // into the canonical ZALREVIA_CLIENTTIMESHEET.ID. Returns false if unresolvable.
                bool TryResolveClientId(string raw, out long id)
                {
                    // Turns a raw engagement value into a client id. A positive integer is used as
                    // is; otherwise the item with that visible text supplies its value; failing
                    // that, leading digits are parsed, so "77 Client" gives 77. Anything else is
                    // rejected.
                    id = 0;
                    if (string.IsNullOrWhiteSpace(raw)) return false;
                    raw = raw.Trim();

                    // 1) Numeric direct
                    if (long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id > 0) return true;

                    // 2) Try to resolve by visible Text using current list binding
                    try
                    {
                        ListItem liByText = listBox.Items.FindByText(raw);
                        if (liByText != null && long.TryParse(liByText.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id > 0)
                            return true;
                    }
                    catch { }

                    // 3) Fallback: attempt to parse leading numeric characters (e.g., '515 - Client Name')
                    try
                    {
                        string digits = new string(raw.TakeWhile(char.IsDigit).ToArray());
                        if (!string.IsNullOrWhiteSpace(digits) && long.TryParse(digits, NumberStyles.Integer, CultureInfo.InvariantCulture, out id) && id > 0)
                            return true;
                    }
                    catch { }

                    return false;
                }

                // Collects selected client ids from three sources in order: the comma-separated
                // hdnEngagements value, the values posted under the list's UniqueID or ClientID,
                // then the list's own selection. The first non-empty source wins and duplicates
                // are removed; a null list gives an empty result.
                List<long> ids = new List<long>();
                if (listBox == null) return ids;

                string rawHidden = hdnEngagements?.Value ?? Request.Form["hdnEngagements"];
                if (!string.IsNullOrWhiteSpace(rawHidden))
                {
                    string[] parts = rawHidden.Split(',');
                    foreach (var part in parts)
                    {
                        long parsed;
                        if (TryResolveClientId(part.Trim(), out parsed))
                        {
                            ids.Add(parsed);
                        }
                    }
                    // A non-blank hidden value wins even when none of its parts resolve, returning
                    // an empty list without looking at posted values.
                    return ids.Distinct().ToList();
                }

                string[] submittedIds = null;
                try
                {
                    // UniqueID is the form key a ListBox posts under; ClientID is tried as a
                    // second key.
                    submittedIds = Request.Form.GetValues(listBox.UniqueID);
                    if (submittedIds == null || submittedIds.Length == 0)
                    {
                        submittedIds = Request.Form.GetValues(listBox.ClientID);
                    }
                }
                catch { }

                if (submittedIds != null && submittedIds.Length != 0)
                {
                    foreach (var sid in submittedIds)
                    {
                        long clientId;
                        if (TryResolveClientId(sid, out clientId))
                        {
                            ids.Add(clientId);
                        }
                    }
                }
                else
                {
                    // fallback to current selection if no submitted values found
                    foreach (ListItem li in listBox.Items)
                    {
                        long clientId;
                        if (li.Selected && TryResolveClientId(li.Value, out clientId))
                        {
                            ids.Add(clientId);
                        }
                    }
                }

                return ids.Distinct().ToList();
            }

            Button btn = (Button)sender;
            string status = btn.CommandArgument;
            bool isSubmit = status == "Submitted";

            // Submit requires the page validators to pass; Save skips that check.
            if (isSubmit && !Page.IsValid)
            {
                return;
            }

            try
            {
                // A missing EvaluationID converts to 0 and skips all saving; a non-numeric one
                // throws into the outer catch.
                int id = Convert.ToInt32(Request.QueryString["EvaluationID"]);
                if (id > 0)
                {
                    int countQuestion = 0;

                    // Resolve current evaluator identity for persisting engagements
                    try
                    {
                        // Evaluator for engagements: the EvaluatorID query value, then
                        // _viewEvaluatorId, then the session user.
                        long currentEvaluatorId0 = 0;

                        // Prefer URL param, then preselected evaluator, then session user
                        if (long.TryParse(Request.QueryString["EvaluatorID"], out long evalQsVal) && evalQsVal > 0)
                            currentEvaluatorId0 = evalQsVal;
                        else if (_viewEvaluatorId.HasValue && _viewEvaluatorId.Value > 0)
                            currentEvaluatorId0 = _viewEvaluatorId.Value;
                        else if (Classes.SessionState._User != null)
                            currentEvaluatorId0 = Classes.SessionState._User.UserId;

                        // Persist engagements ONLY if we resolved an actual evaluator
                        if (currentEvaluatorId0 > 0)
                        {
                            // Re-bind the engagement lists from the employee's timesheets before reading the selection.
                            try
                            {
                                // Rebinding clears the lists, so the list-selection fallback in
                                // GetSelectedClientIds finds nothing selected and the hidden field
                                // or posted values supply the selection. On a postback
                                // _evaluationEmployeeId is unset, so the binding uses the UserId
                                // query value.
                                BindEngagementsConsideredForManagerView();
                            }
                            catch
                            {
                                // best-effort; do not block save
                            }

                            EmployeeEvaluation evalHeader = _EvaluationClass.GetEvaluationByID(Convert.ToString(id));
                            string reviewPeriodLocal = (evalHeader?.ReviewPeriod ?? string.Empty).Trim();

                            List<long> selectedClientIds = new List<long>();
                            // Only the Year End list is read. The resulting ids, possibly none,
                            // are passed to ReplaceEvaluationEngagements for this evaluation and
                            // evaluator.
                            selectedClientIds = GetSelectedClientIds(lstEngagementsConsideredClientYearEnd);

                            _EvaluationClass.ReplaceEvaluationEngagements(
                                id,
                                currentEvaluatorId0,
                                selectedClientIds);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Engagement failures are logged and do not block the response save below.
                        _ErrorLog.InsertErrorlog(ex);
                    }

                    foreach (RepeaterItem item in rptCategories.Items)
                    {
                        Repeater rptQuestions = (Repeater)item.FindControl("rptQuestions");

                        foreach (RepeaterItem qItem in rptQuestions.Items)
                        {
                            HiddenField hfQuestionId = (HiddenField)qItem.FindControl("hfQuestionId");
                            DropDownList ddlEvalRating = (DropDownList)qItem.FindControl("ddlEvaluatorRatingMidYear");
                            TextBox txtEvaluatorNote = (TextBox)qItem.FindControl("txtManagerNote");

                            if (hfQuestionId != null && int.TryParse(hfQuestionId.Value, out int questionId))
                            {
                                int? evalRatingValue = null;
                                if (ddlEvalRating != null && int.TryParse(ddlEvalRating.SelectedValue, out int parsedEvalRating))
                                {
                                    evalRatingValue = parsedEvalRating;
                                }

                                string evaluatorRatingText = ddlEvalRating?.SelectedItem?.Text;
                                string evaluatorNote = txtEvaluatorNote?.Text;

                                // Evaluator responses are saved under the session user's id,
                                // whereas engagements, meta fields and the Completed status use
                                // the query evaluator when present.
                                _EvaluationClass.UpsertEvaluatorEvaluationResponse(
                                    id,
                                    questionId,
                                    Convert.ToInt32(Classes.SessionState._User.UserId),
                                    evalRatingValue,
                                    evaluatorRatingText,
                                    evaluatorNote);

                                countQuestion = 1;
                            }
                        }
                    }

                    if (countQuestion == 1)
                    {
                        try
                        {
                            // Bad hours text throws here and skips both meta updates; the outer
                            // catch around this block swallows it because the responses are
                            // already saved.
                            decimal hoursWorkedValue = ParseHoursWorked(txtHoursWorked?.Text);

                            // Keep the existing created date on reopen/save; do not overwrite it with "today".
                            int evaluatorIdForSave = 0;
                            if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQsSave) && evalIdFromQsSave > 0)
                            {
                                evaluatorIdForSave = evalIdFromQsSave;
                            }
                            else if (_viewEvaluatorId.HasValue)
                            {
                                evaluatorIdForSave = _viewEvaluatorId.Value;
                            }
                            else if (Classes.SessionState._User != null)
                            {
                                evaluatorIdForSave = Convert.ToInt32(Classes.SessionState._User.UserId);
                            }

                            // The date saved is the first creation time of this evaluator's
                            // responses, so reopening and saving keeps the original date; now is
                            // used only when no earlier response exists.
                            DateTime dateToSave = DateTime.Now;
                            if (evaluatorIdForSave > 0)
                            {
                                DateTime? savedCreatedOn = _EvaluationClass.GetEvaluatorEvaluationResponseFirstCreatedOn(id, evaluatorIdForSave);
                                if (savedCreatedOn.HasValue) dateToSave = savedCreatedOn.Value;
                            }

                            _EvaluationClass.UpdateEvaluationManagerMetaFields(
                                id,
                                hoursWorkedValue,
                                dateToSave,
                                txtChargeabilityGoal?.Text,
                                txtActualChargeability?.Text);

                            // Persist per-evaluator copies in ZALREVIA_EvaluationEvaluators so employee can see the manager's entered values
                            try
                            {
                                // Copies hours and actual chargeability into the evaluator's own
                                // row, which LoadEvaluationForm reads first when showing this
                                // evaluator.
                                long currentEvaluatorId = 0;
                                if (long.TryParse(Request.QueryString["EvaluatorID"], out long evalQs) && evalQs > 0)
                                    currentEvaluatorId = evalQs;
                                else if (_viewEvaluatorId.HasValue && _viewEvaluatorId.Value > 0)
                                    currentEvaluatorId = _viewEvaluatorId.Value;
                                else if (Classes.SessionState._User != null)
                                    currentEvaluatorId = Classes.SessionState._User.UserId;

                                if (currentEvaluatorId > 0)
                                {
                                    _EvaluationClass.UpdateEvaluationEvaluatorMetaFields(
                                        id,
                                        currentEvaluatorId,
                                        hoursWorkedValue,
                                        txtActualChargeability?.Text);
                                }
                            }
                            catch { /* best-effort */ }
                        }
                        catch
                        {
                            // Ignore manager meta field update failure; response save already completed
                        }

                        string successMessage;
                        if (isSubmit)
                        {
                            successMessage = "Submitted successfully!";

                            // Persist the evaluator's own status before any follow-up work.
                            long completedByEvaluator = 0L;
                            if (long.TryParse(Request.QueryString["EvaluatorID"], out long evaluatorIdQsSave) && evaluatorIdQsSave > 0)
                                completedByEvaluator = evaluatorIdQsSave;
                            else if (_viewEvaluatorId.HasValue && _viewEvaluatorId.Value > 0)
                                completedByEvaluator = _viewEvaluatorId.Value;
                            else if (Classes.SessionState._User != null)
                                completedByEvaluator = Classes.SessionState._User.UserId;

                            // Status is stored before the follow-up work, so a failure in Year End
                            // creation or mail does not leave the evaluator's step unrecorded.
                            _EvaluationClass.UpdateSingleEvaluatorStatus(id, completedByEvaluator, "Completed");

                            try
                            {
                                var evalHeaderForNotify = _EvaluationClass.GetEvaluationByID(Convert.ToString(id));
                                if (evalHeaderForNotify != null)
                                {
                                    // When a mid-year is completed, ensure the paired year-end header exists
                                    // so the employee can continue to year end.
                                    try
                                    {
                                        // Year End creation is tried only when the completed
                                        // record is Mid Year; its failure is logged and the
                                        // employee mail still goes out.
                                        bool isMidYearCompleted = string.Equals(
                                            (evalHeaderForNotify.ReviewPeriod ?? string.Empty).Trim(),
                                            "Mid Year",
                                            StringComparison.OrdinalIgnoreCase);
                                        if (isMidYearCompleted)
                                        {
                                            // Only create the year-end header when all linked evaluators have completed
                                            // their mid-year rows.
                                            int totalLinkedEvaluators = 0;
                                            int incompleteEvaluators = 0;
                                            try
                                            {
                                                totalLinkedEvaluators = _EvaluationClass.GetEvaluationEvaluatorCount(id);
                                                incompleteEvaluators = _EvaluationClass.GetIncompleteEvaluatorCountExcluding(id, completedByEvaluator);
                                            }
                                            catch { /* fall through to create on best-effort failure */ }

                                            // Year End is created when at most one evaluator is
                                            // linked, or when no other evaluator is still
                                            // incomplete. Example: three linked evaluators with
                                            // one other still open give total 3 and incomplete 1,
                                            // so nothing is created; when the last one submits,
                                            // incomplete is 0. If the counts throw, total stays 0
                                            // and creation goes ahead.
                                            bool shouldCreateYearEnd = totalLinkedEvaluators <= 1
                                                || (totalLinkedEvaluators > 1 && incompleteEvaluators == 0);

                                            if (shouldCreateYearEnd)
                                            {
                                                EnsureYearEndEvaluationHeaderExists(evalHeaderForNotify);
                                            }
                                        }
                                    }
                                    catch (Exception exError)
                                    {
                                        _ErrorLog.InsertErrorlog(exError);
                                    }

                                    // Notify employee that evaluation is completed.
                                    List<string> employeeEmails = _UserClass.GetUserEmailsById(Convert.ToString(evalHeaderForNotify.Employee_Id)) ?? new List<string>();
                                    if (employeeEmails.Count > 0)
                                    {
                                        string baseUrl = Request.Url.Scheme + "://" + Request.Url.Authority;
                                        string linkUrl = $"{baseUrl}/Evaluation/EmployeeEvaluationDetail.aspx";

                                        string evaluatorNameForNotify = Classes.SessionState._User.UserName;
                                        string notificationMessage = $"Evaluation completed by {evaluatorNameForNotify}";

                                        // Append year to review period for notification context
                                        string notificationPeriod = evalHeaderForNotify.ReviewPeriod;
                                        try
                                        {
                                            int year = evalHeaderForNotify.DateOfReview != DateTime.MinValue ? evalHeaderForNotify.DateOfReview.Year : DateTime.Now.Year;
                                            notificationPeriod = $"{evalHeaderForNotify.ReviewPeriod} ({year})";
                                        }
                                        catch { }

                                        _SendMail.EvaluationCompletedToEmployee(
                                            employeeName: evalHeaderForNotify.EmployeeName,
                                            evaluatorName: evaluatorNameForNotify,
                                            reviewPeriod: notificationPeriod,
                                            subject: notificationMessage,
                                            employeeEmails: employeeEmails,
                                            htmlTemplateLocation: Server.MapPath("~/Template/"),
                                            loginLink: linkUrl);
                                    }
                                }
                            }
                            catch (Exception notifyEx)
                            {
                                _ErrorLog.InsertErrorlog(notifyEx);
                            }

                            // The browser is sent to the evaluation form list after two seconds.
                            ScriptManager.RegisterStartupScript(
                                this,
                                this.GetType(),
                                "showSuccessMessage",
                                $@"
                                $('#loader').hide(); 
                                toastr.success('{successMessage}');
                                setTimeout(function() {{
                                    window.location.href = '/Evaluation/EvaluationForm.aspx';
                                }}, 2000);",
                                true);
                        }
                        else
                        {
                            successMessage = "Saved successfully!";

                            // A draft save records Under Review against the session user's id, not
                            // the query evaluator.
                            _EvaluationClass.UpdateSingleEvaluatorStatus(id, Classes.SessionState._User.UserId, "Under Review");

                            ScriptManager.RegisterStartupScript(
                                this,
                                this.GetType(),
                                "showSuccessMessage",
                                $@"
                                $('#loader').hide(); 
                                toastr.success('{successMessage}');
                                setTimeout(function() {{
                                    window.location.href = '/Evaluation/EvaluationForm.aspx';
                                }}, 2000);",
                                true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Finds the Mid Year and Year End ids of one employee and year. The current record fills
        /// its own slot, and the other period's record, found by employee id and year, fills the
        /// other slot when it exists. The year is a positive Year query value, else the review
        /// date's year, else the current year. Any period other than Mid Year counts as Year End.
        /// Example: Year End record 40 with a Mid Year 31 gives _yearEndEvalId 40 and _midEvalId
        /// 31.
        /// </summary>
        private void ResolvePairedEvaluationIdsForCombinedUx()
        {
            _midEvalId = null;
            _yearEndEvalId = null;

            if (string.IsNullOrWhiteSpace(EvaluationID))
            {
                return;
            }

            if (!long.TryParse(EvaluationID, out long currentEvaluationId))
            {
                return;
            }

            EmployeeEvaluation currentEval = null;
            try
            {
                currentEval = _EvaluationClass.GetEvaluationByID(Convert.ToString(currentEvaluationId));
            }
            catch { /* best-effort */ }

            if (currentEval == null)
            {
                return;
            }

            int selectedYear = DateTime.Now.Year;
            if (int.TryParse(Request.QueryString["Year"], out int qsYear) && qsYear > 0)
            {
                selectedYear = qsYear;
            }
            else if (currentEval.DateOfReview != DateTime.MinValue)
            {
                selectedYear = currentEval.DateOfReview.Year;
            }

            string currentPeriod = (currentEval.ReviewPeriod ?? string.Empty).Trim();
            string otherPeriod = string.Equals(currentPeriod, "Mid Year", StringComparison.OrdinalIgnoreCase)
                ? "Year End"
                : "Mid Year";

            var otherEval = _EvaluationClass.GetExistingEmployeeEvaluationForPeriod(currentEval.Employee_Id, otherPeriod, selectedYear);

            if (string.Equals(currentPeriod, "Mid Year", StringComparison.OrdinalIgnoreCase))
            {
                _midEvalId = currentEvaluationId;
                if (otherEval != null)
                {
                    _yearEndEvalId = Convert.ToInt64(otherEval["EvaluationID"]);
                }
            }
            else
            {
                _yearEndEvalId = currentEvaluationId;
                if (otherEval != null)
                {
                    _midEvalId = Convert.ToInt64(otherEval["EvaluationID"]);
                }
            }
        }

        /// <summary>
        /// True when the current record is Year End and a paired Mid Year id was resolved: the
        /// combined mode that shows Mid Year values beside Year End inputs. A blank or non-numeric
        /// EvaluationID, or a missing header, gives false.
        /// </summary>
        private bool IsCombinedYearEndMode()
        {
            if (string.IsNullOrWhiteSpace(EvaluationID))
            {
                return false;
            }

            if (!long.TryParse(EvaluationID, out long currentEvaluationId))
            {
                return false;
            }

            EmployeeEvaluation currentEval = null;
            try
            {
                currentEval = _EvaluationClass.GetEvaluationByID(Convert.ToString(currentEvaluationId));
            }
            catch { /* best-effort */ }

            if (currentEval == null)
            {
                return false;
            }

            return string.Equals((currentEval.ReviewPeriod ?? string.Empty).Trim(), "Year End", StringComparison.OrdinalIgnoreCase)
                   && _midEvalId.HasValue;
        }

        /// <summary>
        /// Whether the Mid Year step is Completed for one evaluator on the paired Mid Year record.
        /// Evaluator precedence: _viewEvaluatorId, a manager's EvaluatorID query value, the session
        /// user for a manager, otherwise the first evaluator linked to the Mid Year record. No Mid
        /// Year id or no evaluator gives false.
        /// </summary>
        private bool IsMidYearEvaluatorCompletedForGate()
        {
            if (!_midEvalId.HasValue)
            {
                return false;
            }

            int evaluatorId = 0;
            if (_viewEvaluatorId.HasValue)
            {
                evaluatorId = _viewEvaluatorId.Value;
            }
            else if (string.Equals(IsManagerView, "1", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(Request.QueryString["EvaluatorID"], out int qsEval)
                && qsEval > 0)
            {
                evaluatorId = qsEval;
            }
            else if (hdn_Manager.Value == "1")
            {
                evaluatorId = Convert.ToInt32(Classes.SessionState._User.UserId);
            }
            else
            {
                try
                {
                    var evaluators = _EvaluationClass.GetEvaluationEvaluators((int)_midEvalId.Value);
                    if (evaluators != null && evaluators.Count > 0)
                    {
                        evaluatorId = Convert.ToInt32(evaluators[0].Item1);
                    }
                }
                catch { /* best-effort */ }
            }

            if (evaluatorId <= 0)
            {
                return false;
            }

            string status = _EvaluationClass.GetSingleEvaluatorStatus(_midEvalId.Value, evaluatorId);
            status = (status ?? string.Empty).Trim();
            return string.Equals(status, "Completed", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stricter than IsMidYearEvaluatorCompletedForGate. It reads the cycle snapshot for the
        /// Mid Year record's employee and year, and requires that the snapshot's Mid Year record is
        /// this one and lists at least one evaluator, each with status Completed. Any failure gives
        /// false.
        /// </summary>
        private bool IsMidYearCompletedForAllEvaluators()
        {
            if (!_midEvalId.HasValue)
            {
                return false;
            }

            try
            {
                EmployeeEvaluation currentEval = _EvaluationClass.GetEvaluationByID(Convert.ToString(_midEvalId.Value));
                if (currentEval == null || currentEval.Employee_Id <= 0)
                {
                    return false;
                }

                // A default review date falls back to the current year.
                int year = currentEval.DateOfReview == DateTime.MinValue ? DateTime.Now.Year : currentEval.DateOfReview.Year;
                EvaluationCycleSnapshot snapshot = _EvaluationWorkflow.GetCycleSnapshot(currentEval.Employee_Id, year);

                if (snapshot.MidYearEvaluation == null
                    || snapshot.MidYearEvaluation.EvaluationId != _midEvalId.Value)
                {
                    return false;
                }

                if (snapshot.MidYearEvaluators == null || snapshot.MidYearEvaluators.Count == 0)
                {
                    return false;
                }

                foreach (var evaluator in snapshot.MidYearEvaluators)
                {
                    if (!string.Equals(evaluator.Status, "Completed", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fills the two Mid Year dictionaries for combined Year End mode. An employee whose Mid
        /// Year is not complete for all evaluators is redirected to the Mid Year record instead,
        /// and nothing is loaded.
        /// </summary>
        private void PreloadMidYearResponsesForCombinedViewIfNeeded()
        {
            if (!IsCombinedYearEndMode())
            {
                return;
            }

            // Employee cannot view Year End if Mid Year not completed: send them back to the Mid-Year record.
            if (hdn_Employee.Value == "1" && !IsMidYearCompletedForAllEvaluators())
            {
                if (_midEvalId.HasValue)
                {
                    // endResponse is false, so this method returns and the page code keeps
                    // running; CompleteRequest makes ASP.NET skip the remaining pipeline events
                    // and go to the end of the request.
                    Response.Redirect($"/Evaluation/Evaluation.aspx?EvaluationID={_midEvalId.Value}&IsEvaluation=1", endResponse: false);
                    Context.ApplicationInstance.CompleteRequest();
                }
                return;
            }

            int employeeIdForMid = 0;
            // Manager view uses the employee from the loaded header; otherwise the session user is
            // taken as the employee.
            if (hdn_Manager.Value == "1" && _evaluationEmployeeId.HasValue)
            {
                employeeIdForMid = _evaluationEmployeeId.Value;
            }
            else
            {
                employeeIdForMid = Convert.ToInt32(Classes.SessionState._User.UserId);
            }

            long? evaluatorIdForMid = null;
            // Without an EvaluatorID value or _viewEvaluatorId, null is passed and the employee
            // rows are not narrowed to an evaluator.
            if (int.TryParse(Request.QueryString["EvaluatorID"], out int qsEvaluatorIdForMid) && qsEvaluatorIdForMid > 0)
            {
                evaluatorIdForMid = qsEvaluatorIdForMid;
            }
            else if (_viewEvaluatorId.HasValue)
            {
                evaluatorIdForMid = _viewEvaluatorId.Value;
            }

            DataTable midEmpRows = _EvaluationClass.GetEmployeeEvaluationResponses(_midEvalId.Value, employeeIdForMid, evaluatorIdForMid);

            // NOTE: Due to legacy duplicates (e.g., EvaluatorID = 0 rows), a question can come back more than once.
            // Mid-Year rating display is one row per question, so keep one row per QuestionID.
            _midEmployeeResponsesByQuestionId = midEmpRows.AsEnumerable()
                .GroupBy(r => Convert.ToInt32(r["QuestionID"]))
                .ToDictionary(g => g.Key, g => g.First());

            // For the evaluator rows the session user is the last fallback, so an employee without
            // an evaluator id looks up rows under their own id.
            int evaluatorIdForMidEval = 0;
            if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQsForMid) && evalIdFromQsForMid > 0)
            {
                evaluatorIdForMidEval = evalIdFromQsForMid;
            }
            else if (_viewEvaluatorId.HasValue)
            {
                evaluatorIdForMidEval = _viewEvaluatorId.Value;
            }
            else
            {
                evaluatorIdForMidEval = Convert.ToInt32(Classes.SessionState._User.UserId);
            }

            DataTable midEvalRows = _EvaluationClass.GetEvaluatorEvaluationResponses(_midEvalId.Value, evaluatorIdForMidEval);
            var midEvalRows2 = midEvalRows.AsEnumerable();
            if (midEvalRows.Columns.Contains("EvaluatorID"))
            {
                midEvalRows2 = midEvalRows2.Where(r => Convert.ToInt32(r["EvaluatorID"]) == evaluatorIdForMidEval);
            }
            else if (midEvalRows.Columns.Contains("EvaluatorId"))
            {
                midEvalRows2 = midEvalRows2.Where(r => Convert.ToInt32(r["EvaluatorId"]) == evaluatorIdForMidEval);
            }

            // Duplicate question rows for the evaluator make ToDictionary throw, which surfaces in
            // Page_Load's catch.
            _midEvaluatorResponsesByQuestionId = midEvalRows2.ToDictionary(r => Convert.ToInt32(r["QuestionID"]), r => r);
        }

        /// <summary>
        /// Sets up the Mid Year header block in combined mode. Managers see it; employees see it
        /// only when IsMidYearCompletedForAllEvaluators holds, and otherwise the Year End header
        /// fields are hidden too. When shown, it fills Mid Year hours, actual chargeability, date
        /// and engagements from the Mid Year record and relabels the hours and date fields.
        /// </summary>
        private void BindMidYearMetaForCombinedViewIfNeeded()
        {
            if (!IsCombinedYearEndMode())
            {
                return;
            }

            bool showMidYearDetails = hdn_Manager.Value == "1" || hdn_Employee.Value == "1";
            if (hdn_Employee.Value == "1")
            {
                showMidYearDetails = IsMidYearCompletedForAllEvaluators();
            }
            if (divReviewPeriod != null)
            {
                // The period radios are hidden in combined mode because both periods are on
                // screen.
                divReviewPeriod.Visible = false;
            }
            if (divMidYearMetaHeader != null)
            {
                divMidYearMetaHeader.Visible = showMidYearDetails;
            }
            if (divMidHoursWorked != null) divMidHoursWorked.Visible = showMidYearDetails;
            if (divMidDateOfReview != null) divMidDateOfReview.Visible = showMidYearDetails;
            if (divMidChargeabilityGoal != null) divMidChargeabilityGoal.Visible = showMidYearDetails;
            if (divMidActualChargeability != null) divMidActualChargeability.Visible = showMidYearDetails;
            if (lstEngagementsConsideredClient != null)
            {
                // Mid Year engagements stay editable only for a non-employee who may see the Mid
                // Year details.
                bool enableMidEng = showMidYearDetails && hdn_Employee.Value != "1";
                lstEngagementsConsideredClient.Enabled = enableMidEng;
                if (enableMidEng)
                {
                    lstEngagementsConsideredClient.Attributes.Remove("disabled");
                }
                else
                {
                    lstEngagementsConsideredClient.Attributes["disabled"] = "disabled";
                }
            }

            // Combined mode: if Mid Year detail is not allowed for employee, hide Year End fields
            if (hdn_Employee.Value == "1" && !showMidYearDetails)
            {
                if (divYearEndMetaHeader != null) divYearEndMetaHeader.Visible = false;
                if (divYearHoursWorked != null) divYearHoursWorked.Visible = false;
                if (divYearDateOfReview != null) divYearDateOfReview.Visible = false;
                return;
            }

            // UX: Show Year End fields for manager/employee entry
            if (divYearEndMetaHeader != null) divYearEndMetaHeader.Visible = true;
            if (divYearHoursWorked != null) divYearHoursWorked.Visible = true;
            if (divYearDateOfReview != null) divYearDateOfReview.Visible = true;


            if (!_midEvalId.HasValue)
            {
                return;
            }

            try
            {
                EmployeeEvaluation postOpEv = _EvaluationClass.GetEvaluationByID(
                    Convert.ToString(_midEvalId.Value));
                if (postOpEv != null)
                {
                    int evalIdForMid;
                    try
                    {
                        // Evaluator precedence is the EvaluatorID query value, then
                        // _viewEvaluatorId, then the session user; the query check runs second so
                        // it overrides the others.
                        evalIdForMid = _viewEvaluatorId ?? Convert.ToInt32(Classes.SessionState._User.UserId);
                        if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalIdFromQs2) && evalIdFromQs2 > 0)
                        {
                            evalIdForMid = evalIdFromQs2;
                        }
                        var metaTuple = _EvaluationClass.GetEvaluationEvaluatorMetaFields(_midEvalId.Value, evalIdForMid);
                        if (metaTuple != null)
                        {
                            if (txtMidHoursWorked != null)
                            {
                                // Per-evaluator values win; missing hours or blank chargeability
                                // fall back to the Mid Year header.
                                txtMidHoursWorked.Text = metaTuple.Item1.HasValue
                                    ? metaTuple.Item1.Value.ToString(CultureInfo.InvariantCulture)
                                    : postOpEv.HoursWorked.ToString(CultureInfo.InvariantCulture);
                            }
                            if (txtMidActualChargeability != null)
                                txtMidActualChargeability.Text = string.IsNullOrWhiteSpace(metaTuple.Item2)
                                    ? (postOpEv.ActualChargeability ?? string.Empty)
                                    : metaTuple.Item2;
    }
                        else
                        {
                            if (txtMidHoursWorked != null) txtMidHoursWorked.Text = postOpEv.HoursWorked.ToString(CultureInfo.InvariantCulture);
                            if (txtMidActualChargeability != null) txtMidActualChargeability.Text = postOpEv.ActualChargeability ?? string.Empty;
                        }
                    }
                    catch
                    {
                        if (txtMidHoursWorked != null) txtMidHoursWorked.Text = postOpEv.HoursWorked.ToString(CultureInfo.InvariantCulture);
                        if (txtMidActualChargeability != null) txtMidActualChargeability.Text = postOpEv.ActualChargeability ?? string.Empty;
                    }

                    if (txtMidDateOfReview != null)
                    {
                        // Mid Year date: for a manager, the first creation of that evaluator's Mid
                        // Year responses; for others, the employee's first Mid Year response.
                        // Failing that, the header date if its year is 2000 or later, else today.
                        DateTime? postOpDate = null;
                        try
                        {
                            if (hdn_Manager.Value == "1")
                            {
                                int managerEvaluatorIdForMidDate = _viewEvaluatorId ?? Convert.ToInt32(Classes.SessionState._User.UserId);
                                if (int.TryParse(Request.QueryString["EvaluatorID"], out int evalFromQs3) && evalFromQs3 > 0)
                                {
                                    managerEvaluatorIdForMidDate = evalFromQs3;
                                }
                                if (managerEvaluatorIdForMidDate > 0)
                                {
                                    postOpDate = _EvaluationClass
                                        .GetEvaluatorEvaluationResponseFirstCreatedOn(
                                            _midEvalId.Value, managerEvaluatorIdForMidDate);
                                }
                            }
                            else if (postOpEv.Employee_Id > 0)
                            {
                                postOpDate = _EvaluationClass
                                    .GetEmployeeEvaluationResponseFirstCreatedOn(
                                        _midEvalId.Value, postOpEv.Employee_Id);
                            }
                        }
                        catch { /* fall through */ }

                        if (postOpDate.HasValue)
                        {
                            txtMidDateOfReview.Text = postOpDate.Value.ToString("MM/dd/yyyy");
                        }
                        else if (postOpEv.DateOfReview != DateTime.MinValue
                                 && postOpEv.DateOfReview.Year >= 2000)
                        {
                            txtMidDateOfReview.Text = postOpEv.DateOfReview.ToString("MM/dd/yyyy");
                        }
                        else
                        {
                            txtMidDateOfReview.Text = DateTime.Now.ToString("MM/dd/yyyy");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }

            // Prefill the Mid-Year engagements list with the saved engagement selection.
            try
            {
                // Same merge-then-select approach as LoadEvaluationForm's engagement helpers,
                // applied to the Mid Year list with the Mid Year record id.
                if (_midEvalId.HasValue && lstEngagementsConsideredClient != null)
                {
                    int evalIdForEng = _viewEvaluatorId ?? Convert.ToInt32(Classes.SessionState._User.UserId);
                    if (int.TryParse(Request.QueryString["EvaluatorID"], out int engEvalQs) && engEvalQs > 0)
                        evalIdForEng = engEvalQs;

                    System.Collections.Generic.List<long> engClientIds =
                        _EvaluationClass.GetEvaluationEngagementClientIds(_midEvalId.Value, evalIdForEng);

                    if (engClientIds != null && engClientIds.Count > 0)
                    {
                        var existing = new System.Collections.Generic.HashSet<long>();
                        foreach (ListItem li in lstEngagementsConsideredClient.Items)
                        {
                            if (long.TryParse(li.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) && v > 0) existing.Add(v);
                        }

                        var missing = engClientIds.Where(x => x > 0 && !existing.Contains(x)).Distinct().ToList();

                        // If the engagements list is empty (rare), pre-load all saved engagements so we can prefill & select.
                        if (lstEngagementsConsideredClient.Items.Count == 0)
                        {
                            missing = engClientIds.Where(x => x > 0).Distinct().ToList();
                        }

                        if (missing.Count > 0)
                        {
                            DataTable savedEng = _EvaluationClass.GetClientTimesheetsByIds(missing);
                            if (savedEng != null && savedEng.Rows.Count > 0)
                            {
                                if (lstEngagementsConsideredClient.Items.Count == 0)
                                {
                                    // Fresh list
                                    lstEngagementsConsideredClient.Items.Clear();
                                    lstEngagementsConsideredClient.DataSource = savedEng;
                                    lstEngagementsConsideredClient.DataTextField = "ClientTimesheet";
                                    lstEngagementsConsideredClient.DataValueField = "ID";
                                    lstEngagementsConsideredClient.DataBind();
                                }
                                else
                                {
                                    // Merge missing items
                                    foreach (DataRow row in savedEng.Rows)
                                    {
                                        long idVal = 0;
                                        try { idVal = Convert.ToInt64(row["ID"], CultureInfo.InvariantCulture); } catch { }
                                        if (idVal <= 0) continue;

                                        string name = Convert.ToString(row["ClientTimesheet"]) ?? Convert.ToString(idVal, CultureInfo.InvariantCulture);
                                        if (lstEngagementsConsideredClient.Items.FindByValue(Convert.ToString(idVal, CultureInfo.InvariantCulture)) == null)
                                        {
                                            lstEngagementsConsideredClient.Items.Add(new ListItem(name, Convert.ToString(idVal, CultureInfo.InvariantCulture)));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Selection: clear then select the saved client IDs.
                    foreach (ListItem li in lstEngagementsConsideredClient.Items) li.Selected = false;

                    if (engClientIds != null && engClientIds.Count > 0)
                    {
                        var selectedSet = engClientIds.ToHashSet();
                        foreach (ListItem li in lstEngagementsConsideredClient.Items)
                        {
                            if (long.TryParse(li.Value, out long id) && id > 0)
                            {
                                li.Selected = selectedSet.Contains(id);
                            }
                        }
                    }
                }
            }
            catch { /* best-effort: prefill/selection must not block rest of page */ }

            // These combined-mode labels replace the ones set in LoadEvaluationForm; an employee
            // without Mid Year access returns earlier and keeps those.
            lblHoursWorked.Text = "Approximate Number Of Hours Worked with Employee:";
            lblDateOfReview.Text = "Date of Review:";
        }

        /// <summary>
        /// Creates the Year End header after a completed Mid Year unless one already exists for the
        /// employee and year. The new header copies identity, position, hire and promotion dates,
        /// engagements and the first evaluator, and starts In Progress with zero hours and blank
        /// chargeability. Its review date keeps the Mid Year month and day in the same year, or the
        /// year's last day when the Mid Year date is unset. Each evaluator returned for the Mid
        /// Year record is then linked with name, email and source.
        /// </summary>
        private void EnsureYearEndEvaluationHeaderExists(EmployeeEvaluation midEvalHeader)
        {
            if (midEvalHeader == null)
            {
                return;
            }

            // Only trigger year-end creation when the source evaluation is Mid Year.
            if (!string.Equals((midEvalHeader.ReviewPeriod ?? string.Empty).Trim(), "Mid Year", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            int year = midEvalHeader.DateOfReview == DateTime.MinValue ? DateTime.Now.Year : midEvalHeader.DateOfReview.Year;

            // Check whether a Year End row already exists for this employee + year.
            var existing = _EvaluationClass.GetExistingEmployeeEvaluationForPeriod(
                midEvalHeader.Employee_Id,
                "Year End",
                year);

            if (existing != null)
            {
                return;
            }

            // NO-CYCLE rule: Year End is a separate record for the same year. Do not copy HoursWorked /
            // ChargeabilityGoal / ActualChargeability from Mid-Year — those are the employee's
            // or evaluator's explicit entries for Year End, not an assumption.
            EmployeeEvaluation yearEndHeader = new EmployeeEvaluation
            {
                EmployeeName = midEvalHeader.EmployeeName,
                Employee_Id = midEvalHeader.Employee_Id,
                Position = midEvalHeader.Position,
                ReviewPeriod = "Year End",
                FullTimeHireDate = midEvalHeader.FullTimeHireDate,
                LastPromotionDate = midEvalHeader.LastPromotionDate,
                HoursWorked = 0m,
                DateOfReview = midEvalHeader.DateOfReview == DateTime.MinValue
                    ? new DateTime(year, 12, 31)
                    : new DateTime(year, midEvalHeader.DateOfReview.Month, midEvalHeader.DateOfReview.Day),
                Engagements = midEvalHeader.Engagements,
                ChargeabilityGoal = string.Empty,
                ActualChargeability = string.Empty,
                WorkflowState = "In Progress",
                Evaluator_Id = midEvalHeader.Evaluator_Id
            };

            int newEvaluationId = _EvaluationClass.InsertEvaluation(yearEndHeader);
            // A non-positive id from the insert means no header was created, so evaluators are not
            // copied.
            if (newEvaluationId <= 0)
            {
                return;
            }

            try
            {
                var midEvaluators = _EvaluationClass.GetEvaluationEvaluators(midEvalHeader.EvaluationID);
                foreach (var evaluator in midEvaluators)
                {
                    long evaluatorUserId = evaluator.Item1;
                    string evaluatorName = evaluator.Item2;
                    string evaluatorEmail = evaluator.Item3;
                    string evaluatorSource = evaluator.Item4;

                    _EvaluationClass.InsertEvaluationEvaluators(
                        newEvaluationId,
                        evaluatorUserId,
                        evaluatorName,
                        evaluatorEmail,
                        evaluatorSource);
                }
            }
            catch (Exception ex)
            {
                // A failure while copying evaluators is logged; the Year End header then lacks
                // those links.
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Employee rating changed in a non-employee view. The employee note becomes required when
        /// the rating is Unsatisfactory or exceeds the evaluator's by 2 or more; the validator is
        /// toggled on the server and in the browser. Example: employee Exceptional (5) against
        /// evaluator Fully Satisfactory (3) gives 2, so the note is required. When not required,
        /// the note text is cleared.
        /// </summary>
        protected void ddlRating_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (hdn_Employee.Value == "1")
                {
                    return;
                }

                DropDownList ddl = sender as DropDownList;

                if (ddl == null)
                {
                    return;
                }


                // Find the current repeater row
                RepeaterItem item = ddl.NamingContainer as RepeaterItem;

                if (item == null)
                {
                    return;
                }


                // Find the controls inside THIS specific row
                TextBox txtEmpNote = item.FindControl("txtNote") as TextBox;
                RequiredFieldValidator rfvNote = item.FindControl("rfvNote") as RequiredFieldValidator;
                System.Web.UI.UpdatePanel updateRating = item.FindControl("upEmployeeRating") as System.Web.UI.UpdatePanel;

                DropDownList ddlManager = item.FindControl("ddlEvaluatorRatingMidYear") as DropDownList;

                if (txtEmpNote == null || rfvNote == null)
                {
                    return;
                }


                // This flag holds whether we need the note or not
                bool isNoteRequired = false;

                // The text comparison ignores case; a missing selection counts as not
                // Unsatisfactory.
                if (string.Equals(ddl.SelectedItem?.Text, "Unsatisfactory", StringComparison.OrdinalIgnoreCase))
                {
                    isNoteRequired = true;
                }

                // Rating gap to the evaluator rating also requires a note
                if (!isNoteRequired
                    && ddlManager != null
                    && !string.IsNullOrEmpty(ddlManager.SelectedValue))
                {
                    // The gap is one-sided: an employee rating below the evaluator's does not by
                    // itself require a note. Not Applicable maps to 6, so it creates a gap against
                    // any rating of 4 or lower.
                    int empValue = GetRatingValue(ddl.SelectedItem.Text);
                    int evalValue = GetRatingValue(ddlManager.SelectedItem.Text);

                    if (empValue - evalValue >= 2)
                    {
                        isNoteRequired = true;
                    }
                }

                // Toggle validator state
                rfvNote.Enabled = isNoteRequired;

                // The key includes the row index so several rows can toggle their validators in
                // one response.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "toggleNoteValidator_" + item.ItemIndex.ToString(), "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), " + (isNoteRequired ? "true" : "false") + ");", true);

                if (!isNoteRequired)
                {
                    txtEmpNote.Text = string.Empty;
                }

                // Refresh UI for this row
                updateRating?.Update();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Variant of ddlRating_SelectedIndexChanged with the same rule. Here the Unsatisfactory
        /// comparison is case-sensitive and the gap check runs even when the note is already
        /// required.
        /// </summary>
        protected void ddlRating_SelectedIndexChanged1(object sender, EventArgs e)
        {
            try
            {
                if (hdn_Employee.Value == "1")
                {
                    return;
                }

                DropDownList ddl = sender as DropDownList;
                if (ddl == null) return;

                RepeaterItem item = ddl.NamingContainer as RepeaterItem;
                if (item == null) return;

                TextBox txtEmpNote = item.FindControl("txtNote") as TextBox;
                RequiredFieldValidator rfvNote = item.FindControl("rfvNote") as RequiredFieldValidator;
                UpdatePanel updateRating = item.FindControl("upEmployeeRating") as UpdatePanel;
                DropDownList ddlManager = item.FindControl("ddlEvaluatorRatingMidYear") as DropDownList;

                if (txtEmpNote == null || rfvNote == null) return;

                // This flag holds whether we need the note or not
                bool isNoteRequired = false;

                if (ddl.SelectedItem.Text == "Unsatisfactory")
                {
                    isNoteRequired = true;
                }

                if (ddlManager != null && !string.IsNullOrEmpty(ddlManager.SelectedValue))
                {
                    int empValue = GetRatingValue(ddl.SelectedItem.Text);
                    int evalValue = GetRatingValue(ddlManager.SelectedItem.Text);

                    if (empValue - evalValue >= 2)
                    {
                        isNoteRequired = true;
                    }
                }

                rfvNote.Enabled = isNoteRequired;
                ScriptManager.RegisterStartupScript(
                    this, this.GetType(),
                    "toggleNoteValidator_" + item.ItemIndex.ToString(),
                    "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), " + (isNoteRequired ? "true" : "false") + ");",
                    true);

                if (!isNoteRequired)
                {
                    txtEmpNote.Text = string.Empty;
                }

                if (updateRating != null) updateRating.Update();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(),
                    "showErrorMessage", "toastr.error('Something went wrong');", true);
            }
        }

        /// <summary>
        /// Checks evaluator notes across all question rows; employees pass at once. Otherwise a row
        /// needs a note when the evaluator rating is Unsatisfactory or the two ratings differ by 2
        /// or more in either direction. A manager then needs text in the manager note, and any
        /// other role fails. Example: Needs Development (2) versus Highly Successful (4) differ by
        /// 2 and need a note.
        /// </summary>
        private bool ValidateNotesOnSubmit()
        {
            bool isManager = hdn_Manager.Value == "1";
            bool isEmployee = hdn_Employee.Value == "1";

            if (isEmployee)
            {
                // Employee notes are validated by validators.
                return true;
            }

            foreach (RepeaterItem item in rptCategories.Items)
            {
                Repeater rptQuestions = item.FindControl("rptQuestions") as Repeater;
                if (rptQuestions == null) continue;

                foreach (RepeaterItem qItem in rptQuestions.Items)
                {
                    DropDownList ddlEmp = qItem.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                    DropDownList ddlEval = qItem.FindControl("ddlEvaluatorRatingMidYear") as DropDownList;
                    TextBox txtMan = qItem.FindControl("txtManagerNote") as TextBox;

                    if (ddlEmp == null) continue;

                    bool needsNote = false;

                    // unsatisfactory check
                    if (ddlEval != null && ddlEval.SelectedItem?.Text == "Unsatisfactory")
                        needsNote = true;

                    // mismatch check
                    if (ddlEval != null && !string.IsNullOrEmpty(ddlEval.SelectedValue))
                    {
                        int empVal = GetRatingValue(ddlEmp.SelectedItem.Text);
                        int evalVal = GetRatingValue(ddlEval.SelectedItem.Text);
                        if (Math.Abs(empVal - evalVal) >= 2)
                            needsNote = true;
                    }

                    if (needsNote)
                    {
                        if (isManager)
                        {
                            // If a note is needed, it must be from the manager
                            if (txtMan == null || string.IsNullOrWhiteSpace(txtMan.Text))
                                return false;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Evaluator rating changed: the employee-note validator is required when the ratings
        /// differ by 3 or more in either direction or the evaluator rating maps to 1
        /// (Unsatisfactory); hdn_Emp_Manager records the result. Example: employee Exceptional (5)
        /// and evaluator Needs Development (2) differ by 3, so the note is required.
        /// </summary>
        protected void ddlRatingEvaluator_SelectedIndexChanged1(object sender, EventArgs e)
        {
            try
            {
                if (hdn_Employee.Value == "1")
                {
                    return;
                }

                DropDownList ddlEval = sender as DropDownList;
                if (ddlEval != null)
                {
                    RepeaterItem item = ddlEval.NamingContainer as RepeaterItem;
                    if (item != null)
                    {
                        DropDownList ddlEmp = item.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                        TextBox txtEmpNote = item.FindControl("txtNote") as TextBox;
                        RequiredFieldValidator rfvNote = item.FindControl("rfvNote") as RequiredFieldValidator;
                        UpdatePanel updateN = item.FindControl("upEvaluatorRating") as UpdatePanel;

                        if (ddlEmp != null && txtEmpNote != null && rfvNote != null)
                        {
                            int empVal = GetRatingValue(ddlEmp.SelectedItem.Text);
                            int evalVal = GetRatingValue(ddlEval.SelectedItem.Text);

                            if (Math.Abs(empVal - evalVal) >= 3 || evalVal == 1)
                            {
                                rfvNote.Enabled = true;
                                hdn_Emp_Manager.Value = "1";

                                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                    "enableValidator", "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), true);", true);
                            }
                            else
                            {
                                rfvNote.Enabled = false;
                                hdn_Emp_Manager.Value = "0";

                                ScriptManager.RegisterStartupScript(this, this.GetType(),
                                    "disableValidator", "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), false);", true);
                            }

                            // Refresh ONLY this row
                            updateN?.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Evaluator rating changed, using the same rules as ddlRating_SelectedIndexChanged. An
        /// empty employee or evaluator rating turns the note validators off. Otherwise the
        /// employee-note validator is first turned off. A manager then gets the manager-note
        /// validator toggled; any other role gets the employee-note validator toggled, with the
        /// note cleared when not required.
        /// </summary>
        protected void ddlRatingEvaluator_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (hdn_Employee.Value == "1")
                {
                    return;
                }

                DropDownList ddlEval = sender as DropDownList;
                if (ddlEval == null) return;

                RepeaterItem item = ddlEval.NamingContainer as RepeaterItem;
                if (item == null) return;

                DropDownList ddlEmp = item.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                TextBox txtEmpNote = item.FindControl("txtNote") as TextBox;
                RequiredFieldValidator rfvNote = item.FindControl("rfvNote") as RequiredFieldValidator;
                TextBox txtMgrNote = item.FindControl("txtManagerNote") as TextBox;
                RequiredFieldValidator rfvMgrNote = item.FindControl("rfvManagerNote") as RequiredFieldValidator;
                UpdatePanel updateN = item.FindControl("upEvaluatorRating") as UpdatePanel;

                // Safety: controls missing in some registrations
                if (ddlEmp == null || txtEmpNote == null || rfvNote == null) return;

                bool isManager = hdn_Manager.Value == "1";

                // Rule:
                // 1. If evaluator rating is Unsatisfactory → note required
                // 2. If employee rating exceeds evaluator rating by 2 or more → note required
                // 3. Otherwise → Not required

                // If empty → keep validators OFF
                if (string.IsNullOrEmpty(ddlEmp.SelectedValue) ||
                    string.IsNullOrEmpty(ddlEval.SelectedValue))
                {
                    rfvNote.Enabled = false;
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "disableEmpNoteValidator_" + item.ItemIndex.ToString(),
                        "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), false);", true);

                    if (isManager && rfvMgrNote != null)
                    {
                        rfvMgrNote.Enabled = false;
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "disableMgrNoteValidator_" + item.ItemIndex.ToString(),
                            "ValidatorEnable(document.getElementById('" + rfvMgrNote.ClientID + "'), false);", true);
                    }
                    return;
                }

                int empValue = GetRatingValue(ddlEmp.SelectedItem.Text);
                int evalValue = GetRatingValue(ddlEval.SelectedItem.Text);

                bool isNoteRequired = false;

                // Rule 1: If evaluator selects Unsatisfactory, note required
                if (string.Equals(ddlEval.SelectedItem?.Text, "Unsatisfactory", StringComparison.OrdinalIgnoreCase))
                {
                    isNoteRequired = true;
                }

                // Rule 2: Employee rating above evaluator rating by 2 or more
                if (!isNoteRequired && empValue - evalValue >= 2)
                {
                    isNoteRequired = true;
                }

                // Disable employee validator first
                rfvNote.Enabled = false;
                ScriptManager.RegisterStartupScript(this, this.GetType(), "disableEmpNoteValidator2_" + item.ItemIndex.ToString(),
                    "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), false);", true);

                // Apply based on role (mixed evaluation allows separate notes)
                if (isManager && rfvMgrNote != null)
                {
                    rfvMgrNote.Enabled = isNoteRequired;
                    hdn_Emp_Manager.Value = isNoteRequired ? "1" : "0";

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "toggleMgrNoteValidator_" + item.ItemIndex.ToString(),
                        "ValidatorEnable(document.getElementById('" + rfvMgrNote.ClientID + "'), " + (isNoteRequired ? "true" : "false") + ");", true);
                }
                else
                {
                    // Single-evaluation employee path
                    rfvNote.Enabled = isNoteRequired;

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "toggleEmpNoteValidator_" + item.ItemIndex.ToString(),
                        "ValidatorEnable(document.getElementById('" + rfvNote.ClientID + "'), " + (isNoteRequired ? "true" : "false") + ");", true);
                    if (!isNoteRequired) txtEmpNote.Text = string.Empty;
                }

                updateN?.Update();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage",
                    "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        /// <summary>
        /// Binds both engagement lists, in manager view only, with the distinct clients from the
        /// employee's timesheet rows, sorted by client name. The employee id is the header's, else
        /// the UserId query value; with neither, nothing is bound. Existing items are cleared only
        /// after the query succeeds, so a failure is logged and leaves the lists as they were.
        /// </summary>
        private void BindEngagementsConsideredForManagerView()
        {
            try
            {
                if (!string.Equals(IsManagerView, "1", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                if (lstEngagementsConsideredClient == null && lstEngagementsConsideredClientYearEnd == null)
                {
                    return;
                }

                // GetValueOrDefault yields 0 when no header employee was loaded, which is the case
                // on postbacks.
                int engagementEmployeeId = _evaluationEmployeeId.GetValueOrDefault();
                if (engagementEmployeeId <= 0)
                {
                    int.TryParse(Request.QueryString["UserId"], out engagementEmployeeId);
                }

                if (engagementEmployeeId <= 0)
                {
                    return;
                }

                // Prefetch all timesheets once, then bind into both Mid/Year-End lists where rendered.
                DataTable dt = new DataTable();

                void BindEngagementList(ListBox listBox)
                {
                    if (listBox == null) return;
                    listBox.Items.Clear();
                    listBox.DataSource = dt;
                    listBox.DataTextField = "ClientTimesheet";
                    listBox.DataValueField = "ID";
                    listBox.DataBind();
                }

                // A timesheet client id without a matching client record still appears, with its
                // raw id as the name; an empty client name is shown the same way. The employee id
                // is passed as a parameter.
                using (var conn = new System.Data.SqlClient.SqlConnection(DbConfig.GetConnectionString()))
                {
                    // ZALREVIA_TimeSheet.Client stores the ZALREVIA_CLIENTTIMESHEET.ID from Timesheet Wizard.
                    // If the stored identifier is missing/unknown, fall back to the raw value from ZALREVIA_TimeSheet.
                    string sql = @"
 SELECT DISTINCT
    ISNULL(ct.ID, ts.Client) AS ID,
    ISNULL(NULLIF(ct.ClientTimesheet, ''), CONVERT(varchar(50), ts.Client)) AS ClientTimesheet
 FROM dbo.ZALREVIA_TimeSheet ts
 LEFT JOIN dbo.Zalrevia_ClientTimeSheet ct
     ON ts.Client = ct.ID
 WHERE
     ts.User_Id = @EmployeeId
     AND ts.Client IS NOT NULL
 ORDER BY
    ISNULL(NULLIF(ct.ClientTimesheet, ''), CONVERT(varchar(50), ts.Client));";

                    using (var cmd = new System.Data.SqlClient.SqlCommand(sql, conn))
                    {
                        using (var da = new System.Data.SqlClient.SqlDataAdapter(cmd))
                        {
                            cmd.Parameters.AddWithValue("@EmployeeId", engagementEmployeeId);
                            da.Fill(dt);
                        }
                    }
                }
                BindEngagementList(lstEngagementsConsideredClient);
                BindEngagementList(lstEngagementsConsideredClientYearEnd);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }


        /// <summary>
        /// Maps rating text to a number for the note rules: Unsatisfactory 1 through Exceptional 5,
        /// Not Applicable 6, and any other text, including the placeholder, 0. The string switch is
        /// exact and case-sensitive.
        /// </summary>
        private int GetRatingValue(string ratingText)
        {
            switch (ratingText)
            {
                case "Unsatisfactory":
                    return 1;
                case "Needs Development":
                    return 2;
                case "Fully Satisfactory":
                    return 3;
                case "Highly Successful":
                    return 4;
                case "Exceptional":
                    return 5;
                case "Not Applicable":
                    return 6;
                default:
                    return 0;
            }
        }
    }
}
