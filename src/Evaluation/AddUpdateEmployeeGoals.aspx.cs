/*
 * Loads, edits and submits one employee's yearly goal set and the evaluators attached to it, and
 * records the employee's own mid-year and year-end ratings on the evaluator copies. Goals live in
 * dbo.EmployeeGoals in two kinds of row. Master rows have ManagerId and ParentEmployeeGoalId both
 * NULL and are keyed by UserId, GoalYear, GoalNo and GoalNumber. Per-evaluator copy rows carry a
 * ManagerId and point back to a master through ParentEmployeeGoalId. On the first request
 * Page_Load fixes the goal set number in ViewState before PagloadFunctionCall, BindRatings and
 * BindGoalsForSelectedManager read it; postbacks then rely on that ViewState, the hidden fields
 * and the query string. Goals are bound into tab repeaters padded to between three and
 * MaxGoalsPerGoalSet tabs, evaluators into the rptManagers accordion, and the save, delete and
 * self-rating handlers write back per tab before rebinding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Evaluation
{
    public partial class AddUpdateEmployeeGoals : System.Web.UI.Page
    {
        /// <summary>
        /// Upper bound for goal tabs in one set. Every tab count is clamped to it with Math.Min,
        /// and btnAddGoal_Click refuses a next goal number above it: with 10 goals saved,
        /// GetNextGoalNumber returns 11 and only a warning is shown.
        /// </summary>
        private const int MaxGoalsPerGoalSet = 10;
        /// <summary>
        /// These helper instances are created with each page object, so they are rebuilt on every
        /// request; state that must survive a postback is kept in ViewState and hidden fields
        /// instead.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        EvaluationUserGoal _EvaluationClass = new EvaluationUserGoal();
        Common _CommonClass = new Common();
        private readonly UserClass _userClass = new UserClass();
        SendMail _SendMail = new SendMail();

        /// <summary>
        /// Read from the session user on every access, so it always names whoever is logged in. It
        /// is stamped as CreatedBy, ActionBy and ModifiedBy on writes, while the goal rows
        /// themselves belong to TargetUserId.
        /// </summary>
        private int CurrentUserId => Convert.ToInt32(SessionState._User.UserId);

        /// <summary>
        /// Decides whose goals every query and save works on. A numeric UserId in the query string
        /// is honoured only when it equals the logged-in user or the session role is Admin or HR,
        /// ignoring case; any other value, or none, falls back to the current user. Example: role
        /// "hr" with UserId=57 gives 57, while role "Employee" with UserId=57 gives CurrentUserId.
        /// </summary>
        private int TargetUserId
        {
            get
            {
                // HR (or Admin) can view/edit another employee by passing UserId in query string.
                if (int.TryParse(Request.QueryString["UserId"], out int uid) && (uid == CurrentUserId
                    || string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(SessionState._User.role, "HR", StringComparison.OrdinalIgnoreCase))) return uid;
                return CurrentUserId;
            }
        }


        /// <summary>
        /// Holds the EmployeeGoalId that SaveGoal read from the stored procedure's output
        /// parameter. btnSave_Click reads it right after each SaveGoal call to create that goal's
        /// evaluator copies, so SaveGoal must run first for every tab, and the value only means
        /// something until the next save.
        /// </summary>
        private long employeeGoalId;   // どこか上部で1回だけ定義（fieldでもOK）
        /// <summary>
        /// Fetched afresh on each use; every query opens and disposes its own connection inside a
        /// using block, so no connection is shared between methods.
        /// </summary>
        private string CS => DbConfig.GetConnectionString();

        private bool IsFreshAddEntry
        {
            get
            {
                // New=1 is set by GeneralTraineeGoals "Set of Goals" button
                string v = Convert.ToString(Request.QueryString["New"]);
                // Only New=1 or New=true, in any case, count. A missing parameter gives a null
                // string, which matches neither, so the request is then treated as opening an
                // existing set.
                return string.Equals(v, "1", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(v, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Add/edit stage: no Status, or Status Save/Draft.
        /// View mode (Pending/Submitted/Approved) is not an edit stage.
        /// </summary>
        private bool IsGoalEditStage
        {
            get
            {
                // Status is trimmed and compared ignoring case, and Draft counts as an edit stage
                // here. IsViewMode compares the raw value and accepts only Save, so Status=Draft
                // is an edit stage here but view mode there.
                var st = (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim();
                return string.IsNullOrEmpty(st) ||
                       st.Equals("Save", StringComparison.OrdinalIgnoreCase) ||
                       st.Equals("Draft", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Finds the highest GoalNo among the user's master rows for one year, ignoring evaluator
        /// copies. Returns null when the user has no set that year and also when the query throws,
        /// because the catch swallows the exception; callers then fall through to GetNextGoalNo.
        /// </summary>
        private int? GetLatestGoalNoForYear(int userId, int goalYear)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT MAX(GoalNo)
FROM dbo.EmployeeGoals
WHERE UserId = @UserId
  AND GoalYear = @GoalYear
  AND GoalNo IS NOT NULL
  AND ManagerId IS NULL
  AND ParentEmployeeGoalId IS NULL;", con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear);

                    con.Open();
                    object obj = cmd.ExecuteScalar();
                    // MAX over zero matching rows still yields one row holding NULL, which arrives
                    // as DBNull; the null check covers a missing result as well.
                    if (obj == null || obj == DBNull.Value) return null;
                    return Convert.ToInt32(obj);
                }
            }
            catch
            {
                return null;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs on postbacks too, so the client-side flag always follows the current Status
                // parameter: "1" for any Status other than empty or Save.
                hfIsViewMode.Value = IsViewMode ? "1" : "0";

                // Everything below runs on the first request only. Later postbacks keep GoalNo,
                // ForcedGoalTabCount and SelectedManagerId from ViewState, and the repeaters keep
                // their own state.
                if (!IsPostBack)
                {
                    // URL me ManagerId aaya ho to pehle hi Session/ViewState me set kar do
                    // taake filter sahi ho
                    if (!SelectedManagerId.HasValue)
                    {
                        int managerIdFromQS;
                        // ViewState is empty on a first request, so the check above always passes
                        // there. A numeric ManagerId in the URL becomes the selected evaluator
                        // before any binding; a non-numeric one is ignored.
                        if (int.TryParse(Request.QueryString["ManagerId"], out managerIdFromQS))
                        {
                            SelectedManagerId = managerIdFromQS;
                            hfSelectedManagerId.Value = managerIdFromQS.ToString();
                        }
                    }

                    // New entry: ensure editing goal set is a new GoalNo
                    if (IsFreshAddEntry)
                    {
                        // A fresh add always starts a new set number from GetNextGoalNo for the
                        // target user and year. Clearing ForcedGoalTabCount makes the tab count
                        // fall back to the three-tab minimum.
                        EditingGoalNo = _EvaluationClass.GetNextGoalNo(TargetUserId, SelectedYear);
                        ForcedGoalTabCount = null;
                    }
                    else
                    {
                        int qsGoalNo;
                        // Precedence for an existing set: an explicit GoalNo in the URL, then the
                        // latest master set of the year, then GetNextGoalNo only when the year has
                        // no set yet. Example: no GoalNo and master sets 1 and 2 in that year
                        // gives 2.
                        if (int.TryParse(Request.QueryString["GoalNo"], out qsGoalNo))
                            EditingGoalNo = qsGoalNo;
                        else
                        {
                            // Do NOT create a new GoalNo when opening a goal view from list.
                            // Reuse latest for this year.
                            var latest = GetLatestGoalNoForYear(TargetUserId, SelectedYear);
                            EditingGoalNo = latest ?? _EvaluationClass.GetNextGoalNo(TargetUserId, SelectedYear);
                        }
                    }
                    // Same key the EditingGoalNo setter writes, so the set number now survives
                    // postbacks; the handlers' fallbacks only recompute it when this entry is
                    // missing.
                    ViewState["GoalNo"] = EditingGoalNo;


                    // Must follow the GoalNo resolution above, because BindGoals loads the master
                    // rows for EditingGoalNo and LoadUserManagersFromCopies filters copy rows by
                    // it.
                    PagloadFunctionCall();

                    // Show the goal box for a fresh add entry or when GoalYear is in the URL.
                    if (IsFreshAddEntry || !string.IsNullOrEmpty(Request.QueryString["GoalYear"]))
                    {
                        // The goal box is shown only for a fresh add or when GoalYear is in the
                        // URL; otherwise the rest of this binding is skipped.
                        divBox.Visible = true;

                        // BindRatings fills the rptManagers accordion from ratings, copy rows and
                        // saved assignments. ApplySingleEvaluatorModeIfNeeded then cuts the
                        // listbox and the accordion down to the ManagerId from the URL, so it must
                        // run after BindRatings to have the last word.
                        BindRatings();
                        // Re-apply single evaluator mode if coming from list
                        ApplySingleEvaluatorModeIfNeeded();
                        // View page already binds from BindRatings() after it has
                        // updated/merged the managers list. Calling BindGoalsForSelectedManager()
                        // here would run before BindRatings() restores the managers from ratings/copies,
                        // which can break Reviewer/Criteria display on AddUpdateEmployeeGoals.aspx.
                        if (!IsGoalEditStage)
                            BindGoalsForSelectedManager();
                        // Expands the accordion panel of SelectedManagerId on the client; it does
                        // nothing when no evaluator is selected.
                        RegisterAccordionOpenScript();
                    }
                    else
                    {
                        // With the box hidden no goal tabs are visible, although
                        // PagloadFunctionCall has already bound them.
                        divBox.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Sends the full exception text to the browser console. JavaScriptStringEncode
                    // with true wraps the text in double quotes, making it a JavaScript string
                    // literal. The inner try keeps a failure here from skipping the logging below.
                    ScriptManager.RegisterStartupScript(
                        this,
                        this.GetType(),
                        "showErrorDetailsPageLoad",
                        "console.error('AddUpdateEmployeeGoals Page_Load error:', " +
                        HttpUtility.JavaScriptStringEncode(ex.ToString(), true) + ");",
                        true);
                }
                catch { }

                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                // Without the quotes flag the encoder only escapes, so the text can sit inside the
                // single-quoted toastr call. An exception with an empty message shows just its
                // type name; otherwise the toast shows "TypeName - message".
                string safeMsg = HttpUtility.JavaScriptStringEncode(
                    string.IsNullOrWhiteSpace(ex.Message) ? ex.GetType().Name : ex.GetType().Name + " - " + ex.Message);
                string script = "toastr.error('" + msg + ": " + safeMsg + "');";
                // RegisterStartupScript emits one script per type and key. "showErrorMessage" is
                // also used by BindGoals, SaveGoal and rptGoals_ItemDataBound, so only the first
                // error registered under it in a request reaches the browser.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        /// <summary>
        /// Fills the header fields, year list, goal tabs and evaluator listbox, then chooses which
        /// evaluators start selected. The header text comes from the session user. Failures are
        /// logged and rethrown so that Page_Load's catch shows the toast.
        /// </summary>
        public void PagloadFunctionCall()
        {
            try
            {
                txtEmployeeName.Text = SessionState._User.UserName;
                txtFullTimeHireDate.Text = SessionState._User.HiringDate;
                txtLastPromotionDate.Text = SessionState._User.lastPromotionDate;
                txtPosition.Text = SessionState._User.Position;

                // The year list must exist before BindGoals, which selects SelectedYear in it.
                // FillManagerEvaluator must run before the selection logic below, because
                // selecting only marks items already in the listbox.
                BindReviewYears();
                BindGoals();

                FillManagerEvaluator();

                // True only for a numeric GoalNo on a request that is not a fresh add; the out
                // variable is discarded because only whether it parses matters here.
                bool hasExistingGoalNo = !IsFreshAddEntry && int.TryParse(Request.QueryString["GoalNo"], out var _);
                // Evaluators are preselected only for an existing set or an explicit ManagerId.
                // Saved assignments for the year come first; when none of them matches a listbox
                // item, the evaluators that already own copy rows of this set are selected
                // instead.
                if (hasExistingGoalNo || QueryStringManagerId.HasValue)
                {
                    // Even when opening an existing goal set, don't preselect managers unless
                    // there are already saved evaluator assignments / evaluator rows.
                    // Otherwise fresh "Add Goal" screens can accidentally inherit old managers.
                    LoadUserManagers(); 

                    var anySelectedFromTable =
                        ddlManager.Items.Cast<ListItem>().Any(i => i.Selected);
                    if (!anySelectedFromTable)
                        LoadUserManagersFromCopies();
                }
                else
                {
                    // Fresh add with no ManagerId: all four places that hold a selection are
                    // cleared, so the Select2 control, the validator and the save handler all
                    // start empty.
                    ddlManager.ClearSelection();
                    hfSelectedManagerId.Value = string.Empty;
                    hfSelectedManagerIds.Value = string.Empty;
                    SelectedManagerId = null;
                    // Fresh add: make sure the control actually shows "-- Select --".
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "managerSelect2_init_noDefault",
                        "initManagerSelect2(); syncManagerSelect2();",
                        true);
                }

                // Tab 1 is the default. A GoalNumber from the URL is honoured only from 1 to 3, so
                // GoalNumber=5 or a non-number still opens tab 1.
                hfActiveGoal.Value = "1";

                int goalNumber;
                if (int.TryParse(Request.QueryString["GoalNumber"], out goalNumber)
                    && goalNumber >= 1 && goalNumber <= 3)
                {
                    hfActiveGoal.Value = goalNumber.ToString();
                }
                

            }
            catch (Exception ex)
            {
                try
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        this.GetType(),
                        "showErrorDetailsPageInit",
                        "console.error('AddUpdateEmployeeGoals PageInit error:', " +
                        HttpUtility.JavaScriptStringEncode(ex.ToString(), true) + ");",
                        true);
                }
                catch { }

                _ErrorLog.InsertErrorlog(ex);
                // Rethrowing after logging means Page_Load's catch logs the same exception again
                // and shows its toast.
                throw;
            }
        }

        /// <summary>
        /// Parsed afresh on every access; null for a missing or non-numeric ManagerId. Its presence
        /// switches several methods into single-evaluator behaviour.
        /// </summary>
        private int? QueryStringManagerId
        {
            get
            {
                int qsMgr;
                if (int.TryParse(Request.QueryString["ManagerId"], out qsMgr))
                    return qsMgr;
                return null;
            }
        }

        /// <summary>
        /// Single-evaluator mode, used when the URL carries ManagerId. Both hidden fields and
        /// SelectedManagerId take that one id, so cvManager_ServerValidate and btnSave_Click see it
        /// even after the listbox loses its other items.
        /// </summary>
        private void ApplySingleEvaluatorModeIfNeeded()
        {
            // When edit page opened from EvaluatorGoal list, ManagerId=<current evaluator>.
            // In that mode we must NOT show other evaluators and must NOT copy other evaluators.
            int? qsManagerId = QueryStringManagerId;
            if (!qsManagerId.HasValue) return;

            SelectedManagerId = qsManagerId.Value;
            hfSelectedManagerId.Value = qsManagerId.Value.ToString();
            hfSelectedManagerIds.Value = qsManagerId.Value.ToString();

            // Force "Select Evaluators" control to only this one evaluator
            if (ddlManager != null && ddlManager.Items.Count > 0)
            {
                // Walks backwards because RemoveAt shifts later items down, and a forward walk
                // would skip the item after each removal. Example: values 4, 7, 9 with
                // ManagerId=7: index 2 removes 9, index 1 selects 7, index 0 removes 4.
                for (int i = ddlManager.Items.Count - 1; i >= 0; i--)
                {
                    var mgrItem = ddlManager.Items[i];
                    if (!string.Equals(mgrItem.Value, qsManagerId.Value.ToString(), System.StringComparison.OrdinalIgnoreCase))
                        ddlManager.Items.RemoveAt(i);
                    else
                        mgrItem.Selected = true;
                }

                // The zero timeout defers the Select2 refresh until the current script run
                // finishes, so it sees the narrowed list.
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "singleEvaluatorSelect2Init",
                    "setTimeout(function(){ initManagerSelect2(); syncManagerSelect2(); }, 0);",
                    true);
            }

            // Accordion: only show that evaluator
            if (rptManagers != null)
            {
                // Gives at most one entry when the listbox has no duplicate values, and
                // Convert.ToInt32 only sees values equal to the numeric ManagerId string. When the
                // listbox lacks that evaluator the list is empty and the accordion keeps what
                // BindRatings bound.
                var managers = ddlManager == null
                    ? new List<ManagerInfo>()
                    : ddlManager.Items.Cast<ListItem>()
                        .Where(i => string.Equals(i.Value, qsManagerId.Value.ToString(), StringComparison.OrdinalIgnoreCase))
                        .Select(i => new ManagerInfo { ManagerId = Convert.ToInt32(i.Value), ManagerName = i.Text })
                        .ToList();

                // If found, bind only these
                if (managers.Count > 0)
                {
                    rptManagers.DataSource = managers;
                    rptManagers.DataBind();
                }
            }
        }

        /// <summary>
        /// Reopens the Bootstrap tab recorded in hfActiveGoal; a value that does not parse falls
        /// back to tab 1.
        /// </summary>
        private void RestoreActiveTab()
        {
            int goalNo;
            if (!int.TryParse(hfActiveGoal.Value, out goalNo))
                goalNo = 1;

            // In this interpolated verbatim string, {{ and }} are literal braces and "" is one
            // quote. For goalNo 4 the selector becomes a[href="#goal4"] inside #settingsTabs.
            string script = $@"
        $(function(){{
            $('#settingsTabs a[href=""#goal{goalNo}""]').tab('show');
        }});";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "restoreTab", script, true);
        }

        /// <summary>
        /// Replaces the listbox items with every row of GetManagerUsersDDL's first table, shown by
        /// Name with Id as value. Selection is applied later by the other loaders.
        /// </summary>
        private void FillManagerEvaluator()
        {
            DataTable dt = _CommonClass.GetManagerUsersDDL().Tables[0];

             _FillControls.FillListBoxMulti(ddlManager, dt, "Name", "Id",true);
        }

        /// <summary>
        /// Marks the listbox items whose value matches a ManagerId row returned by
        /// GetvaluatorManagerByUserId for the target user and year. Matching is by exact string, so
        /// only ids present in both get selected. The lookup is per year, not per GoalNo.
        /// </summary>
        private void LoadUserManagers()
        {
            // 1) Clear previous selections
            ddlManager.ClearSelection();

            // 2) Get saved manager IDs for this user (supports old: UserManager row + new: EmployeeGoals.ManagerId rows)
            DataTable dtSelectedManagers = _EvaluationClass
                .GetvaluatorManagerByUserId(TargetUserId, SelectedYear)
                .Tables[0];

            List<string> selectedManagerIds = new List<string>();
            foreach (DataRow row in dtSelectedManagers.Rows)
            {
                selectedManagerIds.Add(row["ManagerId"].ToString());
            }

            // 3) Select the corresponding items in your DropDown (or ListItems in a CheckBoxList)
            foreach (ListItem item in ddlManager.Items)
            {
                if (selectedManagerIds.Contains(item.Value))
                {
                    item.Selected = true;
                }
            }

            // 4) Refresh Select2 UI so chips match the selected items
            ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "syncManagerSelect2_init",
                "initManagerSelect2(); syncManagerSelect2();",
                true
            );
        }

        private void LoadUserManagersFromCopies()
        {
            try
            {
                ddlManager.ClearSelection();

                // Copy rows reference the evaluator via ManagerId (not UserManager)
                var managerIds = new HashSet<int>();
                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT DISTINCT ManagerId
FROM dbo.EmployeeGoals
WHERE UserId = @UserId
  AND GoalYear = @GoalYear
  AND (@GoalNo IS NULL OR GoalNo = @GoalNo)
  AND ManagerId IS NOT NULL
  AND ParentEmployeeGoalId IS NOT NULL;", con))
                {
                    cmd.Parameters.AddWithValue("@UserId", TargetUserId);
                    cmd.Parameters.AddWithValue("@GoalYear", SelectedYear);
                    // A null int? boxes to null, so the ?? turns an unset goal number into DBNull
                    // for the query.
                    cmd.Parameters.AddWithValue("@GoalNo", (object)EditingGoalNo ?? DBNull.Value);
                    con.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // GetInt32 needs an int column. The HashSet would make repeated ids
                            // harmless even without DISTINCT.
                            if (!dr.IsDBNull(0))
                                managerIds.Add(dr.GetInt32(0));
                        }
                    }
                }

                foreach (ListItem item in ddlManager.Items)
                {
                    // Every listbox value is converted, so a non-numeric value throws here and
                    // ends up in the catch, keeping whatever selection was made so far.
                    int id = Convert.ToInt32(item.Value);
                    if (managerIds.Contains(id))
                        item.Selected = true;
                }
            }
            catch (Exception ex)
            {
                // Fallback: keep manager selections visible from UI fallback.
                // This prevents goal list/detail pages from showing blank evaluator dropdowns.
                try
                {
                    if (ddlManager != null)
                    {
                        // On failure the accordion is bound from whatever the listbox still has
                        // selected; after the ClearSelection above, that can be nothing, giving an
                        // empty accordion.
                        var fallbackManagers = ddlManager.Items.Cast<ListItem>()
                            .Where(i => i.Selected && int.TryParse(i.Value, out _))
                            .Select(i => new ManagerInfo
                            {
                                ManagerId = Convert.ToInt32(i.Value),
                                ManagerName = i.Text
                            })
                            .OrderBy(m => m.ManagerName)
                            .ToList();

                        rptManagers.DataSource = fallbackManagers;
                        rptManagers.DataBind();
                    }

                    ScriptManager.RegisterStartupScript(
                        this,
                        this.GetType(),
                        "bindRatingsError",
                        "console.error('BindRatings error:', " +
                        HttpUtility.JavaScriptStringEncode(ex.ToString(), true) + ");",
                        true);
                }
                catch { }

                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Binds the master goal set into two repeaters: rptGoals gets the tab bodies and
        /// rptGoalTabs the tab headers. Both get the same count: at least 3, at most
        /// MaxGoalsPerGoalSet, raised to ForcedGoalTabCount when Add Goal has set it. Example:
        /// saved goals 1, 2 and 5 give 5 tabs, with 3 and 4 added as empty placeholders.
        /// </summary>
        private void BindGoals() { 
            try
            {
                int selectedYear = SelectedYear;

                // The year list holds only the current year and the five after it, so an older
                // SelectedYear finds no item and the existing selection stays.
                ListItem yearItem = ddlReviewYear.Items.FindByValue(selectedYear.ToString());
                if (yearItem != null)
                {
                    ddlReviewYear.ClearSelection();
                    yearItem.Selected = true;
                }
			
				// IMPORTANT:
                // In edit/add apprisal, we must load the SELF goal set by UserId + Year + GoalNo only.
                // Do NOT filter by ManagerId here, otherwise existing self goals (ManagerId must be NULL)
                // won't be returned and the form will save as a new goal set (new GoalNo) on submit.
                var dt = GetEmployeeGoals(TargetUserId, SelectedYear, EditingGoalNo);
                // For duplicate GoalNumbers, the row with the latest ActionOn wins, then the one
                // with the highest EmployeeGoalId. Rows with a null or zero GoalNumber are
                // dropped.
                dt = DedupGoalsByNumber(dt);

                // Field<int?> maps DBNull to null, and DefaultIfEmpty(0) stops Max from throwing
                // on an empty table. The result is then 0, which gives the three-tab minimum.
                int maxGoalNumber = (dt != null && dt.Columns.Contains("GoalNumber"))
                    ? dt.AsEnumerable().Select(r => r.Field<int?>("GoalNumber") ?? 0).DefaultIfEmpty(0).Max()
                    : 0;

                // Must always show at least 3 goal tabs, even if data is missing/unmapped.
                int goalCount = Math.Min(MaxGoalsPerGoalSet, Math.Max(3, maxGoalNumber));
                // ForcedGoalTabCount only raises the count. Example: 4 saved goals and
                // ForcedGoalTabCount 5 give 5 tabs; ForcedGoalTabCount 12 is capped to 10.
                if (ForcedGoalTabCount.HasValue)
                    goalCount = Math.Min(MaxGoalsPerGoalSet, Math.Max(goalCount, ForcedGoalTabCount.Value));

                // Placeholders make every tab from 1 to goalCount exist as a repeater item, so a
                // tab with no saved row still renders its inputs.
                dt = EnsureGoalRows(dt, goalCount, TargetUserId, SelectedYear, EditingGoalNo);


                rptGoals.DataSource = dt;
                // DataBind raises rptGoals_ItemDataBound for each row, which fills the dropdowns,
                // text boxes and self-rating panels.
                rptGoals.DataBind();

                // The header repeater reloads the masters and keeps the first row per GoalNumber
                // in query order rather than the newest. Its count follows the same rules, so
                // header and body show the same number of tabs.
                var dt2 = DeduplicateByGoalNumber(GetEmployeeGoals(TargetUserId, SelectedYear, EditingGoalNo));
                int maxGoalNumber2 = (dt2 != null && dt2.Columns.Contains("GoalNumber"))
                    ? dt2.AsEnumerable().Select(r => r.Field<int?>("GoalNumber") ?? 0).DefaultIfEmpty(0).Max()
                    : 0;

                int goalCount2 = Math.Min(MaxGoalsPerGoalSet, Math.Max(3, maxGoalNumber2));
                if (ForcedGoalTabCount.HasValue)
                    goalCount2 = Math.Min(MaxGoalsPerGoalSet, Math.Max(goalCount2, ForcedGoalTabCount.Value));
                dt2 = EnsureGoalRows(dt2, goalCount2, TargetUserId, SelectedYear, EditingGoalNo);

                rptGoalTabs.DataSource = dt2;
                rptGoalTabs.DataBind();

            }
            catch (Exception ex)
            {
           

                // Not a debug alert: always show a clear field/error message to the user.
                try
                {
                    // Full details go to the console and a short message to the toast; the toast
                    // key is shared with other handlers, so only the first such toast of a request
                    // is shown.
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "showErrorDetails",
                        "console.error('AddUpdateEmployeeGoals BindGoals error:', " +
                        HttpUtility.JavaScriptStringEncode(ex.ToString(), true) + ");",
                        true);
                }
                catch { }

                _ErrorLog.InsertErrorlog(ex);
                string safeMsg = HttpUtility.JavaScriptStringEncode(ex.Message);
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "showErrorMessage",
                    "toastr.error('Something went wrong: " + safeMsg + "');",
                    true);
            }
        }

        private DataTable GetEmployeeGoals(int userId, int year, int? goalNo = null, int? managerId = null)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(@"
 SELECT *
 FROM dbo.EmployeeGoals
 WHERE UserId = @UserId
   AND GoalYear = @GoalYear
   AND (@GoalNo IS NULL OR GoalNo = @GoalNo)
   AND (
         (@ManagerId IS NULL AND ManagerId IS NULL AND ParentEmployeeGoalId IS NULL) -- master rows only
         OR (ManagerId = @ManagerId AND ParentEmployeeGoalId IS NOT NULL) -- evaluator copies only
       )
 ORDER BY GoalNumber;", con))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@GoalYear", year);
                cmd.Parameters.AddWithValue("@GoalNo", goalNo.HasValue ? (object)goalNo.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("@ManagerId", managerId.HasValue ? (object)managerId.Value : DBNull.Value);

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Keeps one row per GoalNumber for the rptGoalTabs / rptGoals Repeaters.
        /// </summary>
        private static DataTable DeduplicateByGoalNumber(DataTable dt)
        {
            // Keeps the first row of each GoalNumber in the table's current order; null numbers
            // are grouped as 0 and kept. The same table instance comes back when there were no
            // duplicates; otherwise a clone with the same columns receives the kept rows. Example:
            // rows 1, 2, 2, 3 give rows 1, 2, 3.
            if (dt == null || !dt.Columns.Contains("GoalNumber")) return dt;

            var rows = dt.AsEnumerable()
                .GroupBy(r => r.Field<int?>("GoalNumber") ?? 0)
                .OrderBy(g => g.Key)
                .Select(g => g.First())
                .ToList();

            if (rows.Count == dt.Rows.Count) return dt;

            var clone = dt.Clone();
            foreach (var r in rows)
                clone.ImportRow(r);
            return clone;
        }

        /// <summary>
        /// Fills one dropdown inside a repeater item from its own query and connection; the reader
        /// stays open only while DataBind copies the rows. The blank "-- Select --" item is
        /// inserted after binding so it sits first, and GetDDLValue turns its empty value into
        /// DBNull. A missing control skips the query.
        /// </summary>
        private void BindDDL(RepeaterItem item,
                             string ddlId,
                             string sql,
                             string textField,
                             string valueField)
        {
            DropDownList ddl = item.FindControl(ddlId) as DropDownList;
            if (ddl == null) return;

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                con.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    ddl.DataSource = dr;
                    ddl.DataTextField = textField;
                    ddl.DataValueField = valueField;
                    ddl.DataBind();
                }
            }

            ddl.Items.Insert(0, new ListItem("-- Select --", ""));
        }

        /// <summary>
        /// Rebuilds the year list as a prompt entry plus the current year and the next five, six
        /// years in all, with the current year selected; the year comes from the server clock.
        /// </summary>
        private void BindReviewYears()
        {
            ddlReviewYear.Items.Clear();

            // Default "please select" item
            ddlReviewYear.Items.Add(new ListItem("-- Please select --", ""));

            int currentYear = DateTime.Now.Year;

            // from current year → next 5 years
            for (int i = currentYear; i <= currentYear + 5; i++)
            {
                ddlReviewYear.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }

            // Pre-select current year
            ddlReviewYear.SelectedValue = currentYear.ToString();
        }

        /// <summary>
        /// Fills the evaluator accordion. If nothing is selected in the listbox, saved assignments
        /// are selected first. Managers are then gathered from the ratings table, copy rows and
        /// saved assignments and merged by ManagerId; the listbox selection is used only when all
        /// three are empty. With a ManagerId in the URL everything is narrowed to that one
        /// evaluator, and errors fall back to binding the selected listbox items.
        /// </summary>
        private void BindRatings()
        {
            try
            {
                int targetUserId = TargetUserId;
                int? editingGoalNo = EditingGoalNo;

                // If managerId is provided in query (down-hierarchy page), force selection to that one manager.
                // This prevents showing/copying other evaluators when an evaluator opens the page.
                int? qsManagerId = QueryStringManagerId;
                // The URL evaluator overrides SelectedManagerId and both hidden fields, which
                // SaveGoal, btnSave_Click and the self-rating methods later read.
                if (qsManagerId.HasValue)
                {
                    SelectedManagerId = qsManagerId.Value;
                    hfSelectedManagerId.Value = qsManagerId.Value.ToString();
                    hfSelectedManagerIds.Value = qsManagerId.Value.ToString();
                    // The accordion then shows only this evaluator.
                }

                // EDIT/DRAFT mode me server-side par kabhi bhi "EMPLOYEE ROW"
                // copy create na ho: ManagerId pehle derive karo.
                if (ddlManager != null)
                {
                    // Runs only when nothing is selected yet: saved assignments for the year
                    // become the selection, so the listbox-based list below reflects them. A
                    // failure in this lookup is logged and does not stop binding.
                    var selectedAny = ddlManager.Items.Cast<ListItem>().Any(i => i.Selected);
                    if (!selectedAny)
                    {
                        try
                        {

                            var dtMgrs = _EvaluationClass.GetvaluatorManagerByUserId(targetUserId, SelectedYear).Tables[0];
                            if (dtMgrs != null && dtMgrs.Columns.Contains("ManagerId") && dtMgrs.Rows.Count > 0)
                            {
                                // Blank ids are skipped and comparison ignores case. Each listbox
                                // item is set or cleared, so any other selection is replaced.
                                var managerSet = new HashSet<string>(
                                    dtMgrs.AsEnumerable()
                                        .Select(r => Convert.ToString(r["ManagerId"]))
                                        .Where(v => !string.IsNullOrWhiteSpace(v)),
                                    StringComparer.OrdinalIgnoreCase);

                                foreach (ListItem item in ddlManager.Items)
                                    item.Selected = managerSet.Contains(item.Value);
                            }
                        }
                        catch (Exception exMgr)
                        {
                            _ErrorLog.InsertErrorlog(exMgr);
                        }
                    }
                }

                // always bind MANAGERS (evaluators) - from UI selection first (single source of truth)
                var managers = ddlManager == null
                    ? new List<ManagerInfo>()
                    : ddlManager.Items.Cast<ListItem>()
                        .Where(i => i.Selected && int.TryParse(i.Value, out _))
                        .Select(i => new ManagerInfo
                        {
                            ManagerId = Convert.ToInt32(i.Value),
                            ManagerName = i.Text
                        })
                        .OrderBy(m => m.ManagerName)
                        .ToList();


                // Only the first table of the returned set is used. With no dataset or no tables,
                // dt is null and the ratings-based manager list stays empty.
                DataSet ds = _EvaluationClass.GetEmployeeGoalRatingsForUser(
                                      targetUserId,
                                      SelectedYear,   // NULL binding handled inside
                                      editingGoalNo);

                DataTable dt = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;


                // Cleared on every bind, so no earlier ratings table is carried in ViewState.
                ViewState["RatingsTable"] = null;

                // Get managers from ratings/copies (some flows do not populate UI checkboxes for multiple selections)
                var managersFromDt = GetManagersFromRatingsOrCopies(dt, targetUserId, SelectedYear, EditingGoalNo);
                // Copy-row managers come from all rows with a ManagerId in the set, and
                // saved-selection managers from the yearly assignments; both are resolved to names
                // through GetManagerUsersDDL.
                var managersFromCopies = GetManagersFromCopies(targetUserId, SelectedYear, EditingGoalNo);
                var savedSelectedManagers = GetManagersFromSavedSelection(targetUserId, SelectedYear);

                // Merging groups by ManagerId, with null counted as 0, and keeps the first entry,
                // so a manager already found in the ratings table keeps that name; the result is
                // sorted by name. Example: ratings give id 5 and copies give 5 and 8, so the
                // accordion lists 5 and 8 once each.
                if (managersFromCopies.Count > 0)
                    managersFromDt = managersFromDt.Concat(managersFromCopies).GroupBy(m => m.ManagerId.GetValueOrDefault()).Select(g => g.First()).OrderBy(m => m.ManagerName).ToList();

                if (savedSelectedManagers.Count > 0)
                    managersFromDt = managersFromDt.Concat(savedSelectedManagers).GroupBy(m => m.ManagerId.GetValueOrDefault()).Select(g => g.First()).OrderBy(m => m.ManagerName).ToList();

                // UI selection only as last fallback when no evaluator rows exist in DB
                if (managersFromDt.Count == 0 && managers.Count > 0)
                    managersFromDt = managers;

                // In "goal list → edit" link, route includes ManagerId.
                // Show only that evaluator in the accordion (do not render evaluators).
                if (qsManagerId.HasValue)
                    managersFromDt = managersFromDt.Where(m => m.ManagerId.HasValue && m.ManagerId.Value == qsManagerId.Value).ToList();

                // By this point the listbox-based list has been used only if ratings, copies and
                // saved assignments all returned nothing. With a URL ManagerId only that evaluator
                // is left, or none when it is absent from every source. Binding raises
                // rptManagers_ItemDataBound per evaluator.
                rptManagers.DataSource = managersFromDt;
                rptManagers.DataBind();

                // Single debug on page for whether managers are returned at all (reviewers panel driver)
                try
                {
                    // Logs the number of evaluators bound to the browser console.
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "bindRatingsDebugCounts",
                        "console.log('BindRatings managers:', " + managersFromDt.Count + ");",
                        true);
                }
                catch { }

                // keep selected manager behavior (unchanged)
                if (!qsManagerId.HasValue)
                {
                    // Without a URL evaluator, an evaluator chosen earlier and held in
                    // hfSelectedManagerId is restored into ViewState when ViewState has none. A
                    // blank or non-numeric hidden value leaves it null.
                    if (!SelectedManagerId.HasValue)
                    {
                        int sid;
                        if (int.TryParse(hfSelectedManagerId.Value, out sid))
                            SelectedManagerId = sid;
                    }


                }

                // Writes the final choice back so the client and the next postback agree; null
                // becomes an empty string.
                hfSelectedManagerId.Value = SelectedManagerId?.ToString() ?? string.Empty;

                // Select2 is initialized in Body_Onload; recalc tabs once page+ViewState is stabilized
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "syncManagerSelect2",
                    "setTimeout(function(){ initManagerSelect2(); syncManagerSelect2(); }, 0);",
                    true
                );
            }
            catch (Exception ex)
            {
                // Attempt fallback UI binding so reviewer accordion remains visible even if ds/dt loading fails.
                _ErrorLog.InsertErrorlog(ex);
                // The catch first logs; the accordion is then rebuilt from the selected listbox
                // items so evaluators stay visible. Any failure while doing that is swallowed.
                try
                {
                    if (ddlManager != null)
                    {
                        var fallbackManagers = ddlManager.Items.Cast<ListItem>()
                            .Where(i => i.Selected && int.TryParse(i.Value, out _))
                            .Select(i => new ManagerInfo { ManagerId = Convert.ToInt32(i.Value), ManagerName = i.Text })
                            .OrderBy(m => m.ManagerName)
                            .ToList();

                        rptManagers.DataSource = fallbackManagers;
                        rptManagers.DataBind();
                    }

                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "showErrorDetails_BindRatings",
                        "console.error('AddUpdateEmployeeGoals BindRatings error:', " +
                        HttpUtility.JavaScriptStringEncode(ex.ToString(), true) + ");",
                        true);
                }
                catch { }
            }
        }

        /// <summary>
        /// Reads evaluator ids and names from the ratings table. ManagerName is preferred over
        /// EvaluatorName and ManagerId over EvaluatorId; with no name column at all, every name is
        /// null and nothing is returned.
        /// </summary>
        private List<ManagerInfo> GetManagersFromRatingsOrCopies(DataTable dt, int userId, int goalYear, int? goalNo)
        {
            /*
             * Derives managers from the current dt (when available).
             * If dt has no manager columns, we return an empty list and let the post-merge logic fill managers.
             */
            var managers = new List<ManagerInfo>();

            if (dt != null && dt.Rows.Count > 0)
            {
                // Determine which manager columns exist in the joined dataset
                var hasManagerName = dt.Columns.Contains("ManagerName");
                var hasEvaluatorName = dt.Columns.Contains("EvaluatorName");

                // Example: a table with EvaluatorName and ManagerId but no ManagerName reads names
                // from EvaluatorName and ids from ManagerId.
                var managerNameCol = hasManagerName ? "ManagerName" : hasEvaluatorName ? "EvaluatorName" : null;

                var hasManagerId = dt.Columns.Contains("ManagerId");
                var hasEvaluatorId = dt.Columns.Contains("EvaluatorId");

                var managerIdCol = hasManagerId ? "ManagerId" : hasEvaluatorId ? "EvaluatorId" : null;

                // Rows with a blank name are dropped. Grouping by id, with null as 0, collapses
                // every row that lacks an id into one entry. The first row of each group supplies
                // id and name. Field<int?> throws if the id column is not an integer type.
                managers = dt.AsEnumerable()
                    .Select(r => new
                    {
                        ManagerId = managerIdCol != null ? r.Field<int?>(managerIdCol) : null,
                        ManagerName = managerNameCol == null ? null : (r[managerNameCol] == DBNull.Value ? null : Convert.ToString(r[managerNameCol]))
                    })
                    .Where(x => !string.IsNullOrWhiteSpace(x.ManagerName))
                    .GroupBy(x => x.ManagerId.GetValueOrDefault())
                    .Select(g => new ManagerInfo { ManagerId = g.First().ManagerId, ManagerName = g.First().ManagerName })
                    .OrderBy(x => x.ManagerName)
                    .ToList();
            }

            return managers;
        }

        /// <summary>
        /// Collects every distinct ManagerId on the user's rows for the year and set; unlike
        /// LoadUserManagersFromCopies, it does not require ParentEmployeeGoalId. Ids are turned
        /// into names through GetManagerUsersDDL, so an id missing from that list is dropped. An
        /// empty id set returns early without that lookup.
        /// </summary>
        private List<ManagerInfo> GetManagersFromCopies(int userId, int goalYear, int? goalNo)
        {
            // Copy rows set ManagerId explicitly.
            var managerIds = new HashSet<int>();
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(@"
SELECT DISTINCT ManagerId
FROM dbo.EmployeeGoals
WHERE UserId = @UserId
  AND GoalYear = @GoalYear
  AND (@GoalNo IS NULL OR GoalNo = @GoalNo)
  AND ManagerId IS NOT NULL;", con))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@GoalYear", goalYear);
                cmd.Parameters.AddWithValue("@GoalNo", goalNo.HasValue ? (object)goalNo.Value : DBNull.Value);
                con.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // GetOrdinal resolves the column by name for each row, and Convert.ToInt32
                        // accepts whatever numeric type the column has.
                        if (!dr.IsDBNull(dr.GetOrdinal("ManagerId")))
                            managerIds.Add(Convert.ToInt32(dr["ManagerId"]));
                    }
                }
            }

            if (managerIds.Count == 0)
                return new List<ManagerInfo>();

            DataTable dtManagers = _CommonClass.GetManagerUsersDDL().Tables[0];
            return dtManagers.AsEnumerable()
                .Where(r => managerIds.Contains(Convert.ToInt32(r["Id"])))
                .Select(r => new ManagerInfo { ManagerId = Convert.ToInt32(r["Id"]), ManagerName = Convert.ToString(r["Name"]) })
                .OrderBy(x => x.ManagerName)
                .ToList();
        }

        /// <summary>
        /// Returns the set of saved evaluators selected for this user+year (same source as LoadUserManagers).
        /// </summary>
        private List<ManagerInfo> GetManagersFromSavedSelection(int userId, int goalYear)
        {
            try
            {
                // Same source as LoadUserManagers. A DBNull ManagerId makes Convert.ToInt32 throw,
                // which lands in the catch and yields an empty list.
                var dtAssigned = _EvaluationClass.GetvaluatorManagerByUserId(userId, goalYear).Tables[0];
                if (dtAssigned == null || dtAssigned.Rows.Count == 0 || !dtAssigned.Columns.Contains("ManagerId"))
                    return new List<ManagerInfo>();

                var managerIds = dtAssigned.AsEnumerable()
                    .Select(r => Convert.ToInt32(r["ManagerId"]))
                    .Distinct()
                    .ToList();

                if (managerIds.Count == 0) return new List<ManagerInfo>();

                DataTable dtManagers = _CommonClass.GetManagerUsersDDL().Tables[0];
                return dtManagers.AsEnumerable()
                    .Where(r => managerIds.Contains(Convert.ToInt32(r["Id"])))
                    .Select(r => new ManagerInfo { ManagerId = Convert.ToInt32(r["Id"]), ManagerName = Convert.ToString(r["Name"]) })
                    .OrderBy(x => x.ManagerName)
                    .ToList();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                return new List<ManagerInfo>();
            }
        }

        /// <summary>
        /// ManagerId is nullable because GetManagersFromRatingsOrCopies can build entries without
        /// an id column. rptManagers_ItemDataBound skips such entries, so they render no goals.
        /// </summary>
        private class ManagerInfo
        {
            public int? ManagerId { get; set; }
            public string ManagerName { get; set; }
        }

        // _________________________________________
        //UI EVENTS

        protected void ddlReviewYear_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reuse the latest goal set of the year; a new GoalNo only when none exists.
            EditingGoalNo = GetLatestGoalNoForYear(TargetUserId, SelectedYear) ?? _EvaluationClass.GetNextGoalNo(TargetUserId, SelectedYear);
            // SelectedYear reads GoalYear from the URL before the dropdown, so a year change only
            // moves to another set when the URL has no GoalYear. The set chosen is the year's
            // latest master set, or GetNextGoalNo when none exists.
            ViewState["GoalNo"] = EditingGoalNo;

            // A tab count forced for the old year must not carry over, and tab 1 becomes active
            // for the new set.
            ForcedGoalTabCount = null;
            hfActiveGoal.Value = "1";

            // Goal tabs are bound before the accordion, as in Page_Load.
            BindGoals();
            BindRatings();
        }

        //Add new 
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Shared handler for btnSave, btnSubmit and btnUpdate. It saves the evaluator
            // selection, validates the active tab and writes every non-empty tab. It then creates
            // evaluator copies, and on a complete submit it sends mail and redirects.
            try
            {
                // GoalNo normally sits in ViewState from the first request. When it is missing, it
                // is resolved in the same order as in Page_Load: URL, then latest master set, then
                // a new number.
                if (EditingGoalNo == null)
                {
                    int qsGoalNo;
                    if (int.TryParse(Request.QueryString["GoalNo"], out qsGoalNo))
                        EditingGoalNo = qsGoalNo;
                    else
                    {
                        var latest = GetLatestGoalNoForYear(TargetUserId, SelectedYear);
                        EditingGoalNo = latest ?? _EvaluationClass.GetNextGoalNo(TargetUserId, SelectedYear);
                    }
                    ViewState["GoalNo"] = EditingGoalNo;
                }

                // The cast assumes a Button sender. isDraftSave is true only for btnSubmit and
                // isUpdateApproved only for btnUpdate; any other button leaves both false and
                // saves without the three-goal rule.
                var clickedButton = (Button)sender;
                bool isDraftSave = clickedButton.ID == "btnSubmit";
                bool isUpdateApproved = clickedButton.ID == "btnUpdate";

                // SAVE SELECTED MANAGERS (instead of previously saved managers)
                var selectedManagers = ddlManager.Items.Cast<ListItem>()
                                               .Where(i => i.Selected)
                                               .Select(i => i.Value)
                                               .ToList();

                // If no UI selection exists (common in multi-evaluator edit flow), parse from hidden ids
                if (!selectedManagers.Any() && !string.IsNullOrWhiteSpace(hfSelectedManagerIds.Value))
                {
                    // Hidden-field recovery splits the CSV, trims each part, and drops blanks and
                    // duplicates. Example: "12, 15,,12" gives "12" and "15".
                    selectedManagers = hfSelectedManagerIds.Value
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => x.Trim())
                        .Where(x => x.Length > 0)
                        .Distinct()
                        .ToList();

                    // Keep dropdown/listbox in sync when we recovered from hidden value
                    if (ddlManager != null && selectedManagers.Any())
                    {
                        foreach (ListItem item in ddlManager.Items)
                            item.Selected = selectedManagers.Contains(item.Value);
                    }
                }

                // Runs before Page.Validate, so the evaluator list is saved even when validation
                // of the active tab stops the goal save. With no evaluators the call is skipped
                // and nothing is sent.
                if (selectedManagers.Any())
                {
                    string managerIdsCsv = string.Join(",", selectedManagers);
                    _EvaluationClass.SaveEvaluatorManagers(
                        TargetUserId,
                        SelectedYear,
                        managerIdsCsv
                    );
                }

                int activeTab;
                if (!int.TryParse(hfActiveGoal.Value, out activeTab))
                    activeTab = 1;

                // Only the validators of the active tab's group run; the group name is "Goal" plus
                // the tab number. Example: hfActiveGoal "2" validates group "Goal2", and other
                // tabs are not checked.
                Page.Validate("Goal" + activeTab);

                // Returns silently; the failed validators show their own messages.
                if (!Page.IsValid)
                    return;

                // Count non-empty goals
                int nonEmptyGoalCount = 0;
                // A tab counts when any of its eight text boxes has text; dropdown choices alone
                // do not count.
                foreach (RepeaterItem item in rptGoals.Items)
                {
                    if (!IsGoalEmpty(item)) nonEmptyGoalCount++;
                }

                // Decide desired ApprovalStatus:
                // ✅ minimum 3 goals rule only for Submit/Update
                bool checkMin = isDraftSave || isUpdateApproved;

                // The three-goal rule applies only to btnSubmit and btnUpdate. Example: submitting
                // with 2 non-empty tabs saves them with status "Save" and shows the draft warning;
                // with 3 or more, each saved row gets "Pending".
                bool canSubmit = !checkMin || nonEmptyGoalCount >= 3;

                // When the selected evaluator rejected the set, SaveGoal writes that evaluator's
                // row directly, so copy creation below is skipped.
                bool isRetrySubmissionToNewManager = hfRejectedForSelectedManager.Value == "1"
                    && SelectedManagerId.HasValue;

                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hfGoalNo = item.FindControl("hfGoalNumber") as HiddenField;
                    if (hfGoalNo != null)
                    {
                        // Convert.ToInt32 throws on a blank or non-numeric hidden value, which
                        // ends in the catch below with earlier tabs already saved.
                        int goalNumber = Convert.ToInt32(hfGoalNo.Value);

                        if (!IsGoalEmpty(item))
                        {
                            // Save goal
                            SaveGoal(item, goalNumber, EditingGoalNo, (checkMin ? (canSubmit ? "Pending" : "Save") : "Save"));

                            // create evaluator copies for the selected evaluators
                            if (!isRetrySubmissionToNewManager && selectedManagers.Any())
                            {
                                // Runs per goal right after SaveGoal, using the employeeGoalId
                                // that call just stored. It passes "Pending" for a complete submit
                                // and "Save" otherwise. On a complete submit
                                // SetEvaluatorGoalCopiesStatus is also called with "Pending".
                                _EvaluationClass.EnsureEvaluatorGoalCopies(
                                    employeeGoalId,
                                    selectedManagers.Select(x => Convert.ToInt32(x)),
                                    (checkMin && canSubmit) ? "Pending" : "Save",
                                    CurrentUserId
                                );

                                if (checkMin && canSubmit)
                                {
                                    _EvaluationClass.SetEvaluatorGoalCopiesStatus(
                                        employeeGoalId,
                                        selectedManagers.Select(x => Convert.ToInt32(x)),
                                        "Pending",
                                        CurrentUserId
                                    );
                                }
                            }
                        }
                    }
                }

                if (checkMin && canSubmit)
                {
                    // Only for btnUpdate with a known evaluator and set number: that evaluator's
                    // rejection comments in the set are cleared.
                    if (isUpdateApproved && SelectedManagerId.HasValue && EditingGoalNo.HasValue)
                        ClearRejectionCommentForGoalGroup(TargetUserId, SelectedYear, EditingGoalNo.Value, SelectedManagerId.Value);

                    // The link is built from the incoming request's scheme and host, so it points
                    // at whichever host served the request.
                    string hostUrl = Request.Url.Scheme + "://" + Request.Url.Authority;
                    string link = hostUrl + "/Evaluation/EmployeeGoalsDetail.aspx";
                    string submitterName = SessionState._User.UserName;
                    string subject = "Goal submitted by " + submitterName;

                    var emailList = _userClass.GetAllEvaluatorMangerRecipientEmails(SelectedYear);

                    // Mail goes out only when GetAllEvaluatorMangerRecipientEmails returned
                    // addresses for the year; the template folder path is resolved on the server.
                    if (emailList.Count > 0)
                    {
                        _SendMail.GoalSubmit(
                            submitterName,
                            SelectedYear.ToString(),
                            subject,
                            emailList,
                            Server.MapPath("~/Template/"),
                            link);
                    }

                    string msg = isUpdateApproved ? "Goals updated successfully" : "Goals submitted successfully";

                    // Shows the success toast and leaves for the goal list after 1.5 seconds; the
                    // message depends on which button was clicked.
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "SubmittedRedirect",
                        "toastr.success('" + msg + "'); " +
                        "setTimeout(()=>location.href='" + ResolveUrl("~/Evaluation/IndividualGoallist.aspx") + "',1500);",
                        true);
                }
                else if (checkMin && !canSubmit)
                {
                    // Rows were already written with "Save" above, so the warning only explains
                    // why the set was not submitted; the page stays open.
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "NeedThreeGoals",
                        "toastr.warning('Please add at least 3 goals before submitting. Your changes were saved as draft.');",
                        true);
                }
                else
                {
                    // btnSave path: rows are saved as "Save", then the list page opens after 1.2
                    // seconds.
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "SavedRedirect",
                        "toastr.success('Goals saved successfully'); " +
                        "setTimeout(()=>location.href='" + ResolveUrl("~/Evaluation/IndividualGoallist.aspx") + "',1200);",
                        true);
                }
            }
            catch (Exception ex)
            {
                // A failure from SaveGoal arrives here after SaveGoal has logged it and registered
                // its own toast; this registers a second toast under a different key.
                _ErrorLog.InsertErrorlog(ex);
                string safeMsg = HttpUtility.JavaScriptStringEncode(ex.Message);
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "Error",
                    "toastr.error('Something went wrong: " + safeMsg + "');",
                    true);
            }
        }

        /// <summary>
        /// Writes one tab through dbo.sp_SaveEmployeeGoal and stores the returned EmployeeGoalId in
        /// the employeeGoalId field. A master row, with no ManagerId, then gets desiredStatus; an
        /// evaluator row, used only when resubmitting after a rejection, gets "Pending". Errors are
        /// logged, shown and rethrown to stop the caller's loop.
        /// </summary>
        private void SaveGoal(RepeaterItem item, int goalNumber, int? goalNo, string desiredStatus)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_SaveEmployeeGoal", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Rows belong to TargetUserId, so HR or Admin editing another employee writes
                    // that employee's goals, while CreatedBy records the logged-in user.
                    int empUserId = TargetUserId;
                    cmd.Parameters.AddWithValue("@UserId", empUserId);
                    cmd.Parameters.AddWithValue("@GoalYear", SelectedYear);

                    if (goalNo != null)
                        cmd.Parameters.AddWithValue("@GoalNo", goalNo);
                    else
                        cmd.Parameters.AddWithValue("@GoalNo", DBNull.Value);
                    cmd.Parameters.AddWithValue("@GoalNumber", goalNumber);

                    // GetDDLValue and GetTextValue return DBNull for blank inputs, so empty fields
                    // reach the procedure as NULL; text values arrive trimmed.
                    cmd.Parameters.AddWithValue("@SuccessFactorId", GetDDLValue(item, "ddlSuccessFactor"));
                    cmd.Parameters.AddWithValue("@SmartGoalDescription", GetTextValue(item, "txtSmartGoal"));
                    cmd.Parameters.AddWithValue("@Importance", GetTextValue(item, "txtImportance"));
                    cmd.Parameters.AddWithValue("@Actions", GetTextValue(item, "txtActions"));
                    cmd.Parameters.AddWithValue("@Timeline", GetTextValue(item, "txtTimeline"));
                    cmd.Parameters.AddWithValue("@Measurement", GetTextValue(item, "txtMeasurement"));
                    cmd.Parameters.AddWithValue("@Resources", GetTextValue(item, "txtResources"));
                    cmd.Parameters.AddWithValue("@MidYearReflection", GetTextValue(item, "txtMidReflection"));
                    cmd.Parameters.AddWithValue("@YearEndReflection", GetTextValue(item, "txtYearReflection"));

                    cmd.Parameters.AddWithValue("@CreatedBy", CurrentUserId);

                    // The procedure's EmployeeGoalId output; BigInt matches the long stored in the
                    // field.
                    SqlParameter outputParam = new SqlParameter("@EmployeeGoalId", SqlDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outputParam);

                    // ==========================================================
                    // ManagerId is saved on the goal row only when resubmitting to an
                    // evaluator after a rejection (hfRejectedForSelectedManager = 1).
                    // Otherwise the master row (ManagerId NULL) is saved.
                    // ==========================================================

                    // Decide ManagerId to save on the goal row
                    int? managerIdToSave;
                    // ManagerId is set only when hfRejectedForSelectedManager is "1" and an
                    // evaluator is selected; otherwise NULL marks the master row.
                    bool isResubmitRejectedGoal = hfRejectedForSelectedManager.Value == "1";

                    if (isResubmitRejectedGoal && SelectedManagerId.HasValue)
                        managerIdToSave = SelectedManagerId;
                    else
                        managerIdToSave = null;

                    // A parent id is sent only for an evaluator row and only when the tab's hidden
                    // field holds a positive number; zero, blank or non-numeric values give
                    // DBNull.
                    object parentIdToSave = DBNull.Value;
                    if (managerIdToSave.HasValue)
                    {
                        HiddenField hfParent = item.FindControl("hfParentEmployeeGoalId") as HiddenField;
                        long parentIdParsed;
                        if (hfParent != null && long.TryParse(hfParent.Value, out parentIdParsed) && parentIdParsed > 0)
                            parentIdToSave = parentIdParsed;
                    }

                    cmd.Parameters.AddWithValue("@ManagerId", managerIdToSave.HasValue ? (object)managerIdToSave.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@ParentEmployeeGoalId", parentIdToSave);

                    con.Open();
                    cmd.ExecuteNonQuery();

                    // A missing output value throws, and the catch logs, shows and rethrows it;
                    // the field keeps its old value in that case.
                    if (outputParam.Value != DBNull.Value && outputParam.Value != null)
                        employeeGoalId = Convert.ToInt64(outputParam.Value);
                    else
                        throw new Exception("EmployeeGoalId was not returned from sp_SaveEmployeeGoal.");

                    // Master row: set ApprovalStatus to the desired status.
                    if (managerIdToSave == null)
                    {
                        // Runs on the same open connection and touches only the row just saved.
                        // ActionOn takes the database server's time, which DedupGoalsByNumber
                        // later uses to pick the newest row.
                        using (SqlCommand updStatus = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET ApprovalStatus = @ApprovalStatus,
    ActionBy = @ActionBy,
    ActionOn = GETDATE()
WHERE EmployeeGoalId = @EmployeeGoalId;", con))
                        {
                            updStatus.Parameters.AddWithValue("@ApprovalStatus", (object)desiredStatus ?? DBNull.Value);
                            updStatus.Parameters.AddWithValue("@ActionBy", CurrentUserId);
                            updStatus.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                            updStatus.ExecuteNonQuery();
                        }
                    }

                    // If we are editing an existing tab, we must update the SAME evaluator row,
                    // not insert a second row for the same GoalNo + GoalNumber + ManagerId.
                    if (managerIdToSave.HasValue)
                    {
                        // Matches the evaluator row by its full key. When no parent id was found
                        // the parameter is DBNull, and ParentEmployeeGoalId = NULL is never true
                        // in SQL, so this update then changes nothing.
                        using (SqlCommand cmdUpd = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET ApprovalStatus = 'Pending',
    ActionBy = @ActionBy,
    ActionOn = GETDATE()
WHERE UserId = @UserId
  AND GoalYear = @GoalYear
  AND GoalNo = @GoalNo
  AND GoalNumber = @GoalNumber
  AND ManagerId = @ManagerId
  AND ParentEmployeeGoalId = @ParentEmployeeGoalId;", con))
                        {
                            cmdUpd.Parameters.AddWithValue("@ActionBy", CurrentUserId);
                            cmdUpd.Parameters.AddWithValue("@UserId", empUserId);
                            cmdUpd.Parameters.AddWithValue("@GoalYear", SelectedYear);
                            cmdUpd.Parameters.AddWithValue("@GoalNo", goalNo.HasValue ? (object)goalNo.Value : DBNull.Value);
                            cmdUpd.Parameters.AddWithValue("@GoalNumber", goalNumber);
                            cmdUpd.Parameters.AddWithValue("@ManagerId", managerIdToSave.Value);
                            cmdUpd.Parameters.AddWithValue("@ParentEmployeeGoalId", parentIdToSave);

                            cmdUpd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                string msg = "Something went wrong. Please try again.";
                string safeMsg = HttpUtility.JavaScriptStringEncode(ex.Message);
                string script = "toastr.error('" + msg + ": " + safeMsg + "');";

                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                // Rethrowing ends the caller's loop, so tabs after the failing one are not saved
                // in that request.
                throw;
            }
        }

        /// <summary>
        /// Binds one goal tab. It fills the five dropdowns and sets their saved values, works out
        /// which self-rating panels are shown and editable from the row's ApprovalStatus and the
        /// URL Status, then fills the text boxes. Header, footer and separator items are skipped.
        /// </summary>
        protected void rptGoals_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                // Only process actual goal rows
                if (e.Item.ItemType != ListItemType.Item &&
                    e.Item.ItemType != ListItemType.AlternatingItem)
                    return;

                // Rows from a DataTable source arrive as DataRowView; anything else is skipped.
                DataRowView row = e.Item.DataItem as DataRowView;
                if (row == null)
                    return; // no data row => nothing to bind

                // ---------------------------------------------------
                // 1) Bind DropDownLists for this goal row
                // ---------------------------------------------------

                // Success Factor + Midyear + Year-End (existing)
                BindDDL(
                    e.Item,
                    "ddlSuccessFactor",
                    "SELECT SuccessFactorId, Name FROM dbo.GoalSuccessFactor WHERE IsActive = 1",
                    "Name",
                    "SuccessFactorId"
                );

                // Four dropdowns read the same active rating scale, each with its own query, so
                // with 10 tabs this handler runs 50 lookups per bind.
                BindDDL(
                    e.Item,
                    "ddlMidYearRating",
                    "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                    "RatingText",
                    "RatingId"
                );

                BindDDL(
                    e.Item,
                    "ddlYearEndRating",
                    "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                    "RatingText",
                    "RatingId"
                );

                // Employee Self rating dropdowns (NEW – same ratingtext)
                BindDDL(
                    e.Item,
                    "ddlSelfMidYearRating",
                    "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                    "RatingText",
                    "RatingId"
                );

                BindDDL(
                    e.Item,
                    "ddlSelfYearEndRating",
                    "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                    "RatingText",
                    "RatingId"
                );

                // ---------------------------------------------------
                // 2) Set selected values from DataRowView
                // ---------------------------------------------------

                SetDDL(e.Item, "ddlSuccessFactor", GetRowValue(row, "SuccessFactorId"));

                // Evaluator (manager) values must be loaded from manager columns.
                bool hasEvaluatorMid = row.DataView.Table.Columns.Contains("EvaluatorMidYearRatingId");
                // The choice depends on whether the column exists, not on its value. If
                // EvaluatorMidYearRatingId exists but is null, SetDDL receives DBNull and leaves
                // "-- Select --", and MidYearRatingId is not consulted.
                bool hasEvaluatorEnd = row.DataView.Table.Columns.Contains("EvaluatorYearEndRatingId");

                SetDDL(
                    e.Item,
                    "ddlMidYearRating",
                    hasEvaluatorMid ? GetRowValue(row, "EvaluatorMidYearRatingId") : GetRowValue(row, "MidYearRatingId")
                );

                SetDDL(
                    e.Item,
                    "ddlYearEndRating",
                    hasEvaluatorEnd ? GetRowValue(row, "EvaluatorYearEndRatingId") : GetRowValue(row, "YearEndRatingId")
                );

                // Self ratings
                SetDDL(e.Item, "ddlSelfMidYearRating", GetRowValue(row, "SelfMidYearRatingId"));
                SetDDL(e.Item, "ddlSelfYearEndRating", GetRowValue(row, "SelfYearEndRatingId"));

                // View-only self comments (showed when a rating/comment exists)
                SetText(e.Item, "txtSelfMidYearComment", GetRowValue(row, "SelfMidYearComment"));
                SetText(e.Item, "txtSelfYearEndComment", GetRowValue(row, "SelfYearEndComment"));

                // ---------------------------------------------------
                // Employee Self Rating visibility (MID-YEAR + YEAR-END)
                // Rules:
                // - Hide for Rejected
                // - Show only in Self mode via ManagerId from query/session
                //   and when an evaluator is selected.
                // ---------------------------------------------------
                string approvalStatus = Convert.ToString(GetRowValue(row, "ApprovalStatus")) ?? string.Empty;
                // Self mode needs an evaluator from the URL or ViewState; the hidden fields do not
                // count here, unlike in hasCurrentEvaluatorRow below.
                bool isSelfModeFromQs = QueryStringManagerId.HasValue || SelectedManagerId.HasValue;

                var pnlSelfMidYear = e.Item.FindControl("pnlSelfMidYear") as Panel;
                var pnlSelfYearEnd = e.Item.FindControl("pnlSelfYearEnd") as Panel;

                // Ensure self panel is visible for the selected saved evaluator.
                bool hasCurrentEvaluatorRow =
                    QueryStringManagerId.HasValue ||
                    SelectedManagerId.HasValue ||
                    (!string.IsNullOrWhiteSpace(hfSelectedManagerId.Value) && int.TryParse(hfSelectedManagerId.Value, out _)) ||
                    (!string.IsNullOrWhiteSpace(hfSelectedManagerIds.Value) && hfSelectedManagerIds.Value.Split(new[] { ',' }).Any(x => !string.IsNullOrWhiteSpace(x)));

                // A row is treated as rejected when either its own status or the URL Status says
                // Rejected, ignoring case.
                bool isRejected =
                    approvalStatus.Equals("Rejected", StringComparison.OrdinalIgnoreCase) ||
                    (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("Rejected", StringComparison.OrdinalIgnoreCase);

                // Ratings are visible from Pending onwards: Pending, Approved, any MidYear or
                // YearEnd status, ReadyForHRComments or completed, taken from the row or the URL.
                bool canShowSelfPanels =
                    (approvalStatus.Equals("Pending", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("Pending", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.Equals("Approved", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("Approved", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.StartsWith("MidYear", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().StartsWith("MidYear", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.StartsWith("YearEnd", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().StartsWith("YearEnd", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.Equals("completed", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("completed", StringComparison.OrdinalIgnoreCase));
                // Example: with an evaluator chosen, row status "MidYearSave" and no URL Status,
                // the row is not rejected and MidYear matches, so the section shows. A placeholder
                // row from EnsureGoalRows has no status and shows the section only through the URL
                // Status.
                var pnlRatings = e.Item.FindControl("pnlRatingsSection") as Panel;
                if (pnlRatings != null)
                    pnlRatings.Visible = hasCurrentEvaluatorRow && !isRejected && canShowSelfPanels;
                // Mid-year self input opens at Approved or MidYearSave, from the row or the URL,
                // and only in self mode.
                bool isSelfMidYearGiven =
                    ((Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("MidYearSave", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.Equals("MidYearSave", StringComparison.OrdinalIgnoreCase) ||
                     approvalStatus.Equals("Approved", StringComparison.OrdinalIgnoreCase) ||
                     (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("Approved", StringComparison.OrdinalIgnoreCase)) && isSelfModeFromQs;

                // Year-end self input opens at MidYearApproved or YearEndSave, likewise only in
                // self mode.
                bool isFinalEvaluatorSaved =
                     ((Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("MidYearApproved", StringComparison.OrdinalIgnoreCase) ||
                      approvalStatus.Equals("MidYearApproved", StringComparison.OrdinalIgnoreCase) ||
                      approvalStatus.Equals("YearEndSave", StringComparison.OrdinalIgnoreCase) ||
                      (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim().Equals("YearEndSave", StringComparison.OrdinalIgnoreCase)) && isSelfModeFromQs;

                // Either a rating id or a non-blank comment counts as a given self rating; a
                // missing column reads as DBNull and so counts as nothing.
                bool hasMidSelfRating =
                    (GetRowValue(row, "SelfMidYearRatingId") != DBNull.Value) ||
                    !string.IsNullOrWhiteSpace(Convert.ToString(GetRowValue(row, "SelfMidYearComment")));

                bool hasYearEndSelfRating =
                    (GetRowValue(row, "SelfYearEndRatingId") != DBNull.Value) ||
                    !string.IsNullOrWhiteSpace(Convert.ToString(GetRowValue(row, "SelfYearEndComment")));

                // Statuses from MidYearPending onwards, meaning the mid-year self rating has
                // passed the draft stage; isYearEndSelfDraft does the same from YearEndPending.
                bool isMidSelfDraft = approvalStatus.Equals("MidYearPending", StringComparison.OrdinalIgnoreCase) ||
                                      approvalStatus.Equals("MidYearApproved", StringComparison.OrdinalIgnoreCase) ||
                                      approvalStatus.Equals("YearEndSave", StringComparison.OrdinalIgnoreCase) ||
                                      approvalStatus.Equals("YearEndPending", StringComparison.OrdinalIgnoreCase) ||
                                      approvalStatus.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase) ||
                                      approvalStatus.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                                      approvalStatus.Equals("completed", StringComparison.OrdinalIgnoreCase);

                bool isYearEndSelfDraft = approvalStatus.Equals("YearEndPending", StringComparison.OrdinalIgnoreCase) ||
                                         approvalStatus.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase) ||
                                         approvalStatus.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                                         approvalStatus.Equals("completed", StringComparison.OrdinalIgnoreCase);

                // A panel locks only when data exists and the status has moved on. Example: status
                // MidYearSave with a saved rating stays editable, while MidYearPending with a
                // rating is locked.
                bool isMidSubmitted = hasMidSelfRating && isMidSelfDraft;
                bool isYearEndSubmitted = hasYearEndSelfRating && isYearEndSelfDraft;

                if (pnlSelfMidYear != null)
                {
                    // Visibility and editability are separate: the panel can be shown with every
                    // input disabled by SetPanelEnabled.
                    pnlSelfMidYear.Visible = !isRejected && isSelfModeFromQs && hasCurrentEvaluatorRow;
                    // Lock self panel after submit (buttons disabled), same semantics as TraineeFinalComments.
                    bool isEditableMid = isSelfMidYearGiven && !isMidSubmitted;
                    SetPanelEnabled(pnlSelfMidYear, isEditableMid);
                }

                if (pnlSelfYearEnd != null)
                {
                    pnlSelfYearEnd.Visible = !isRejected && isSelfModeFromQs && hasCurrentEvaluatorRow;
                    // Lock self panel after year-end submit.
                    bool isEditableYearEnd = isFinalEvaluatorSaved && !isYearEndSubmitted;
                    SetPanelEnabled(pnlSelfYearEnd, isEditableYearEnd);
                }

                // Remember whether any goal row allows self rating input.
                if (hfAllowSelfMidYear != null)
                {
                    bool allowMid = isSelfMidYearGiven && !isMidSubmitted;
                    // An OR across all rows: once one row allows input, the flag stays "1" for the
                    // rest of the bind. BindGoalsForSelectedManager resets both flags to "0"
                    // before binding; BindGoals does not.
                    hfAllowSelfMidYear.Value = (hfAllowSelfMidYear.Value == "1" || allowMid) ? "1" : "0";
                }

                if (hfAllowSelfYearEnd != null)
                {
                    bool allowYearEnd = isFinalEvaluatorSaved && !isYearEndSubmitted;
                    hfAllowSelfYearEnd.Value = (hfAllowSelfYearEnd.Value == "1" || allowYearEnd) ? "1" : "0";
                }


                // ---------------------------------------------------
                // 3) Set text fields
                // ---------------------------------------------------

                SetText(e.Item, "txtSmartGoal", GetRowValue(row, "SmartGoalDescription"));
                SetText(e.Item, "txtImportance", GetRowValue(row, "Importance"));
                SetText(e.Item, "txtActions", GetRowValue(row, "Actions"));
                SetText(e.Item, "txtTimeline", GetRowValue(row, "Timeline"));
                SetText(e.Item, "txtMeasurement", GetRowValue(row, "Measurement"));
                SetText(e.Item, "txtResources", GetRowValue(row, "Resources"));

                // Evaluator comments should come from manager columns when available.
                bool hasEvaluatorMidComment = row.DataView.Table.Columns.Contains("EvaluatorMidYearComment");
                // Same column-existence rule as for the ratings: an existing evaluator comment
                // column wins even when empty, and then the box is cleared.
                bool hasEvaluatorEndComment = row.DataView.Table.Columns.Contains("EvaluatorYearEndComment");

                SetText(
                    e.Item,
                    "txtMidReflection",
                    hasEvaluatorMidComment ? GetRowValue(row, "EvaluatorMidYearComment") : GetRowValue(row, "MidYearReflection")
                );

                SetText(
                    e.Item,
                    "txtYearReflection",
                    hasEvaluatorEndComment ? GetRowValue(row, "EvaluatorYearEndComment") : GetRowValue(row, "YearEndReflection")
                );
            }
            catch (Exception ex)
            {
                // Every failing item registers the same toast key, so one toast shows per request
                // however many items fail; the remaining items still bind.
                _ErrorLog.InsertErrorlog(ex);

                // Not a debug alert: always show a clear field/error message to the user.
                string msg = "Something went wrong. Please try again.";
                string safeMsg = HttpUtility.JavaScriptStringEncode(
                    string.IsNullOrWhiteSpace(ex.Message) ? ex.GetType().Name : ex.GetType().Name + " - " + ex.Message);
                string script = "toastr.error('" + msg + ": " + safeMsg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Adds an empty tab. It saves the evaluator selection and works out the next goal number;
        /// within the limit, it raises ForcedGoalTabCount so the rebind shows the new tab as
        /// active. Nothing is written to the goals table here.
        /// </summary>
        protected void btnAddGoal_Click(object sender, EventArgs e)
        {
            try
            {
                if (EditingGoalNo == null)
                {
                    int qsGoalNo;
                    if (int.TryParse(Request.QueryString["GoalNo"], out qsGoalNo))
                        EditingGoalNo = qsGoalNo;
                    else
                    {
                        var latest = GetLatestGoalNoForYear(TargetUserId, SelectedYear);
                        EditingGoalNo = latest ?? _EvaluationClass.GetNextGoalNo(TargetUserId, SelectedYear);
                    }
                    ViewState["GoalNo"] = EditingGoalNo;
                }

                var selectedManagers = ddlManager.Items.Cast<ListItem>()
                                               .Where(i => i.Selected)
                                               .Select(i => i.Value)
                                               .ToList();

                // Keep evaluator selection in sync so goal tabs can show "Manager Section"
                string managerIdsCsv = string.Join(",", selectedManagers);
                // Unlike btnSave_Click, this call runs even when nothing is selected, passing an
                // empty CSV.
                _EvaluationClass.SaveEvaluatorManagers(
                    TargetUserId,
                    SelectedYear,
                    managerIdsCsv
                );


                // Example: ForcedGoalTabCount 5 gives 6. With no forced count and saved goals up
                // to 2, it gives 4, since three tabs always exist.
                int nextGoalNumber = GetNextGoalNumber();

                // HARD LIMIT: max 10 goals per set
                if (nextGoalNumber > MaxGoalsPerGoalSet)
                {
                    // Over the limit, the state is left as it was and the tabs are rebound here.
                    // The return then skips the BindGoals at the end, so binding happens once.
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "MaxGoalsClient",
                        $"toastr.warning('You can add a maximum of {MaxGoalsPerGoalSet} goals only.');",
                        true
                    );

                    // Keep UI sane: refresh bindings.
                    BindGoals();

                    // IMPORTANT: do NOT update EditingGoalNo here, otherwise a new goal set (GoalNo+1)
                    // will be created and you see ~22 goals / huge GoalNo in DB.
                    return;
                }

                // The hidden field and ViewState carry these values, so BindGoals at the end
                // renders the extra placeholder tab and the client opens it.
                hfActiveGoal.Value = nextGoalNumber.ToString();
                // Ensure new tab stays visible even if no row exists yet.
                ForcedGoalTabCount = nextGoalNumber;
            }
            catch (SqlException ex)
            {
                // A SqlException whose message names the goal-number check constraint becomes the
                // same warning. Any other SqlException is rethrown, and other exception types are
                // not caught at all, so both leave this handler unhandled.
                _ErrorLog.InsertErrorlog(ex);

                // If something ever attempts to exceed 10 goals, DB constraint will reject it.
                if (ex.Message.Contains("CK__EmployeeG__GoalN"))
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "MaxGoals",
                        $"toastr.warning('You can add a maximum of {MaxGoalsPerGoalSet} goals only.');",
                        true
                    );
                    // keep UI sane: do not alter active tab or GoalNo here
                }
                else
                {
                    throw;
                }
            }

            // Reached on success and after the constraint warning; rebinds the tabs with the new
            // count.
            BindGoals();
        }

        /// <summary>
        /// Decides whether a tab offers delete. Goals 1 to 3 never do, and a goal number that does
        /// not parse becomes 0 and is refused too. Above 3, only rows with no status or with status
        /// Save or Draft can be deleted. Example: goal 4 "Pending" gives false, and goal 5 with no
        /// status gives true.
        /// </summary>
        protected bool CanDeleteGoal(object goalNumberObj, object approvalStatusObj)
        {
            int gn = 0;
            int.TryParse(Convert.ToString(goalNumberObj), out gn);

            // Core 3 goals rule: delete button must never appear for Goal 1-3.
            if (gn <= 3) return false;

            string approvalStatus = (Convert.ToString(approvalStatusObj) ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(approvalStatus)) return true; // new goal row (no status yet)
            return approvalStatus.Equals("Save", StringComparison.OrdinalIgnoreCase) ||
                   approvalStatus.Equals("Draft", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Saves every non-empty tab, deletes one goal number of the current set through
        /// dbo.sp_DeleteEmployeeGoal, then rebinds.
        /// </summary>
        protected void btnDeleteGoal_Click(object sender, EventArgs e)
        {
            try
            {
                // Before deleting, save the current goals
                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hfGoalNo = item.FindControl("hfGoalNumber") as HiddenField;
                    if (hfGoalNo != null)
                    {
                        int goalNumber = Convert.ToInt32(hfGoalNo.Value);
                        if (!IsGoalEmpty(item))
                        {
                            // Every non-empty tab is written with "Save"; outside the
                            // rejected-resubmission path this sets those master rows'
                            // ApprovalStatus back to Save before the delete.
                            SaveGoal(item, goalNumber, EditingGoalNo, "Save");
                        }
                    }
                }

                LinkButton btn = (LinkButton)sender;
                // The goal number comes from the clicked LinkButton's CommandArgument; a
                // non-numeric value throws into the catch after the saves above.
                int goalNumberToDelete = Convert.ToInt32(btn.CommandArgument);

                // This check comes after the save loop, so those saves already ran with whatever
                // EditingGoalNo held.
                if (EditingGoalNo == null)
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "NoGoalNo",
                        "toastr.error('Goal set not initialized properly.');",
                        true);
                    return;
                }

                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_DeleteEmployeeGoal", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@UserId", TargetUserId);
                    cmd.Parameters.AddWithValue("@GoalYear", SelectedYear);
                    cmd.Parameters.AddWithValue("@GoalNo", EditingGoalNo.Value);
                    cmd.Parameters.AddWithValue("@GoalNumber", goalNumberToDelete);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                // ForcedGoalTabCount is left unchanged, so a tab raised by Add Goal still counts
                // after its goal is deleted and shows as an empty placeholder.
                BindGoals();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string safeMsg = HttpUtility.JavaScriptStringEncode(ex.Message);
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "Err",
                    "toastr.error('Something went wrong: " + safeMsg + "');",
                    true);
            }
        }

        /// <summary>
        /// Binds one evaluator's goal copies into the nested repeater of its accordion item.
        /// Entries without an id, and evaluators with no copies, leave the nested repeater unbound.
        /// </summary>
        protected void rptManagers_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                string managerName = DataBinder.Eval(e.Item.DataItem, "ManagerName").ToString();
                // The as cast unboxes an int to int? and gives null for anything else, which stops
                // the item here.
                int? managerIdObj = DataBinder.Eval(e.Item.DataItem, "ManagerId") as int?;
                if (!managerIdObj.HasValue) return;
                // Reviewer goals for this manager
                DataTable dtGoals = GetEmployeeGoals(
                                TargetUserId,
                                SelectedYear,
                                EditingGoalNo,
                                managerIdObj.Value  // filter
                            );

                if (dtGoals == null || dtGoals.Rows.Count == 0) return;

                // ✅ Prepare lookup names so the nested goals repeater can show readable text
                EnsureEvaluatorDisplayColumns(dtGoals);

                // ======================================
                // HARD DEDUPE FOR REVIEWERS (VISIBLE ONLY)
                // ======================================
                if (dtGoals.Columns.Contains("GoalNumber"))
                {
                    // Keeps the first copy per GoalNumber in query order, which is GoalNumber
                    // order. Field<int> throws if a GoalNumber is DBNull, and CopyToDataTable
                    // keeps the added display columns.
                    dtGoals = dtGoals.AsEnumerable()
                        .GroupBy(r => r.Field<int>("GoalNumber"))
                        .Select(g => g.First())
                        .CopyToDataTable();
                }



                // FindControl on the item finds the nested repeater with ID rptGoals, not the
                // page-level rptGoals field; the direct cast throws if it is missing.
                Repeater rptManagerGoals = (Repeater)e.Item.FindControl("rptGoals");

                rptManagerGoals.DataSource = dtGoals;
                rptManagerGoals.DataBind();
            }
        }

         /// <summary>
         /// Adds string display columns and fills them for each row: success factor name, rating
         /// texts and evaluator comments, so the nested repeater can show text instead of ids.
         /// Existing columns are reused, and a null table is left alone.
         /// </summary>
         private void EnsureEvaluatorDisplayColumns(DataTable dt)
        {
            if (dt == null) return;

            if (!dt.Columns.Contains("SuccessFactor")) dt.Columns.Add("SuccessFactor", typeof(string));
            if (!dt.Columns.Contains("MidYearRating")) dt.Columns.Add("MidYearRating", typeof(string));
            if (!dt.Columns.Contains("YearEndRating")) dt.Columns.Add("YearEndRating", typeof(string));

            // Ensure EDIT box (editable) columns exist and are populated for evaluator managers.
            // In evaluator edit mode, BindRatings may not provide manager-specific text for these fields,
            // so we fill from the manager row (EvaluatorMidYearComment/EvaluatorYearEndComment).
            if (!dt.Columns.Contains("MidYearDescription")) dt.Columns.Add("MidYearDescription", typeof(string));
            if (!dt.Columns.Contains("YearEndDescription")) dt.Columns.Add("YearEndDescription", typeof(string));
            if (!dt.Columns.Contains("RejectionComment")) dt.Columns.Add("RejectionComment", typeof(string));

            // Build lookup maps from ActualGoal tables (single source of id => text)
            var ratingTextMap = GetGoalRatingScaleTextMap();   // RatingId => RatingText
            // Both maps are cached in HttpContext.Items, so every accordion item in the same
            // request reuses a single query for each.
            var successTextMap = GetGoalSuccessFactorTextMap(); // SuccessFactorId => Name

            foreach (DataRow r in dt.Rows)
            {
                // 1) Success Factor: lookup from GoalSuccessFactor.Name using SuccessFactorId
                try
                {
                    int? sfId = null;
                    // A missing, null or inactive success factor id gives an empty string, and any
                    // conversion error is caught and gives the same.
                    if (dt.Columns.Contains("SuccessFactorId") && r["SuccessFactorId"] != DBNull.Value)
                        sfId = Convert.ToInt32(r["SuccessFactorId"]);

                    string sfText;
                    if (sfId.HasValue && successTextMap.TryGetValue(sfId.Value, out sfText))
                        r["SuccessFactor"] = sfText;
                    else
                        r["SuccessFactor"] = string.Empty;
                }
                catch
                {
                    r["SuccessFactor"] = string.Empty;
                }

                // 2) Ratings:
                //    - View box must come from MANAGER rows (Evaluator...RatingId)
                //    - Fallback to raw RatingId only if manager rating id is missing
                int? midRatingId = null;
                int? endRatingId = null;

                // Unlike rptGoals_ItemDataBound, this falls back by value: a null
                // EvaluatorMidYearRatingId falls back to MidYearRatingId. Example: evaluator id
                // null and MidYearRatingId 3 shows the text for rating 3.
                if (dt.Columns.Contains("EvaluatorMidYearRatingId") && r["EvaluatorMidYearRatingId"] != DBNull.Value)
                    midRatingId = Convert.ToInt32(r["EvaluatorMidYearRatingId"]);
                else if (dt.Columns.Contains("MidYearRatingId") && r["MidYearRatingId"] != DBNull.Value)
                    midRatingId = Convert.ToInt32(r["MidYearRatingId"]);

                if (dt.Columns.Contains("EvaluatorYearEndRatingId") && r["EvaluatorYearEndRatingId"] != DBNull.Value)
                    endRatingId = Convert.ToInt32(r["EvaluatorYearEndRatingId"]);
                else if (dt.Columns.Contains("YearEndRatingId") && r["YearEndRatingId"] != DBNull.Value)
                    endRatingId = Convert.ToInt32(r["YearEndRatingId"]);

                string midText;
                string endText;

                // A missing id, or one not in the active scale, shows "-". The out variable is
                // assigned before the ternary reads it.
                midText = (midRatingId.HasValue && ratingTextMap.TryGetValue(midRatingId.Value, out midText)) ? midText : "-";
                endText = (endRatingId.HasValue && ratingTextMap.TryGetValue(endRatingId.Value, out endText)) ? endText : "-";

                r["MidYearRating"] = midText;
                r["YearEndRating"] = endText;

                // 3) Read-only view comments (left box): ONLY evaluator (Manager) comments.
                // Must never fall back to raw employee Self...Comment columns.
                string midComment = null;
                string endComment = null;

                if (dt.Columns.Contains("EvaluatorMidYearComment") && r["EvaluatorMidYearComment"] != DBNull.Value)
                    midComment = Convert.ToString(r["EvaluatorMidYearComment"]);

                if (dt.Columns.Contains("EvaluatorYearEndComment") && r["EvaluatorYearEndComment"] != DBNull.Value)
                    endComment = Convert.ToString(r["EvaluatorYearEndComment"]);

                // Only evaluator comment columns feed these; a missing or null one gives an empty
                // string.
                r["MidYearDescription"] = midComment ?? string.Empty;
                r["YearEndDescription"] = endComment ?? string.Empty;

                // The column always exists by now, so only DBNull values are replaced, with empty
                // strings for display.
                if (dt.Columns.Contains("RejectionComment") && r["RejectionComment"] == DBNull.Value)
                    r["RejectionComment"] = string.Empty;
            }
        }

        /// <summary>
        /// Maps active success factor ids to names once per request. GetInt32 and GetString need
        /// int and string columns. A null name becomes "", and for a repeated id the first row
        /// wins.
        /// </summary>
        private Dictionary<int, string> GetGoalSuccessFactorTextMap()
        {
            // Optional per-request caching via HttpContext.Items
            if (Context != null)
            {
                var cached = Context.Items["__GoalSuccessFactorTextMap"] as Dictionary<int, string>;
                if (cached != null) return cached;
            }

            var map = new Dictionary<int, string>();

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(
                "SELECT SuccessFactorId, Name FROM dbo.GoalSuccessFactor WHERE IsActive = 1",
                con))
            {
                con.Open();

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        int id = dr.GetInt32(0);
                        string name = dr.IsDBNull(1) ? "" : dr.GetString(1);

                        if (!map.ContainsKey(id))
                            map.Add(id, name);
                    }
                }
            }

            if (Context != null)
                Context.Items["__GoalSuccessFactorTextMap"] = map;

            return map;
        }

        /// <summary>
        /// Nulls RejectionComment for one set of a user and year where the row's ManagerId equals
        /// the evaluator, or its EvaluatorId when ManagerId is NULL. Example: a master row with
        /// ManagerId NULL and EvaluatorId 8 is cleared for evaluator 8.
        /// </summary>
        private void ClearRejectionCommentForGoalGroup(int userId, int goalYear, int goalNo, int evaluatorId)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET RejectionComment = NULL
WHERE UserId = @UserId
  AND GoalYear = @GoalYear
  AND GoalNo = @GoalNo
  AND COALESCE(ManagerId, EvaluatorId) = @EvaluatorId;", con))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@GoalYear", goalYear);
                cmd.Parameters.AddWithValue("@GoalNo", goalNo);
                cmd.Parameters.AddWithValue("@EvaluatorId", evaluatorId);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same pattern for the active rating scale, keyed by RatingId and cached per request under
        /// its own key.
        /// </summary>
        private Dictionary<int, string> GetGoalRatingScaleTextMap()
        {
            // Optional per-request caching via HttpContext.Items
            if (Context != null)
            {
                var cached = Context.Items["__GoalRatingScaleTextMap"] as Dictionary<int, string>;
                if (cached != null) return cached;
            }

            var map = new Dictionary<int, string>();

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                con))
            {
                con.Open();

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        int id = dr.GetInt32(0);
                        string name = dr.IsDBNull(1) ? "" : dr.GetString(1);

                        if (!map.ContainsKey(id))
                            map.Add(id, name);
                    }
                }
            }

            if (Context != null)
                Context.Items["__GoalRatingScaleTextMap"] = map;

            return map;
        }

        /// <summary>
        /// The four self-rating buttons share two methods, chosen by the mid-year or year-end flag.
        /// </summary>
        protected void btnSubmitSelfMidYear_Click(object sender, EventArgs e)
        {
            SubmitSelfRating(isMidYear: true);
        }

        protected void btnSubmitSelfYearEnd_Click(object sender, EventArgs e)
        {
            SubmitSelfRating(isMidYear: false);
        }

        protected void btnSaveSelfMidYear_Click(object sender, EventArgs e)
        {
            SaveSelfRating(isMidYear: true);
        }

        protected void btnSaveSelfYearEnd_Click(object sender, EventArgs e)
        {
            SaveSelfRating(isMidYear: false);
        }

        /// <summary>
        /// Saves the employee's self rating and comment as a draft onto the selected evaluator's
        /// copy rows, matched by goal number, then rebinds. ApprovalStatus is not touched; only
        /// ModifiedBy and ModifiedOn are stamped.
        /// </summary>
        private void SaveSelfRating(bool isMidYear)
        {
            // Once set, a later failure during rebinding no longer shows the error toast, because
            // the save already succeeded.
            bool saved = false;
            try
            {
                // Resolve selected evaluator
                if (!SelectedManagerId.HasValue)
                {
                    // Evaluator precedence: ViewState first, then the URL ManagerId, then
                    // hfSelectedManagerId.
                    int qsMgr;
                    if (int.TryParse(Request.QueryString["ManagerId"], out qsMgr))
                        SelectedManagerId = qsMgr;
                    else
                    {
                        int sid;
                        if (int.TryParse(hfSelectedManagerId.Value, out sid))
                            SelectedManagerId = sid;
                    }
                }

                // With no set number anywhere, GetEmployeeGoals below spans every set of the year,
                // and the first copy returned for each goal number is used.
                if (!EditingGoalNo.HasValue)
                {
                    int qsGoal;
                    if (int.TryParse(Request.QueryString["GoalNo"], out qsGoal))
                        EditingGoalNo = qsGoal;
                }
                if (!SelectedManagerId.HasValue)
                {
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "noMgrSave",
                        "toastr.error('Please select an evaluator.');", true);
                    return;
                }

                DataTable dtCopies = GetEmployeeGoals(
                    TargetUserId,
                    SelectedYear,
                    EditingGoalNo,
                    SelectedManagerId.Value
                );

                if (dtCopies == null || dtCopies.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "noCopySave",
                        "toastr.error('No evaluator goal record found to update.');", true);
                    return;
                }

                // Update the SAME evaluator copy rows by EmployeeGoalId + GoalNumber.
                string extraSet = isMidYear
                    ? "SelfMidYearRatingId = @RatingId, SelfMidYearComment = @Comment"
                    : "SelfYearEndRatingId = @RatingId, SelfYearEndComment = @Comment";

                // Maps each goal number to its copy's EmployeeGoalId. Rows with a missing or
                // non-positive number or id are dropped, and the first copy per number wins.
                // Example: copies for goals 1 and 2 with ids 201 and 202 give {1:201, 2:202}.
                var copyIdByGoalNumber = dtCopies.AsEnumerable()
                    .Select(r => new
                    {
                        GoalNumber = dtCopies.Columns.Contains("GoalNumber") && r["GoalNumber"] != DBNull.Value
                                    ? int.TryParse(Convert.ToString(r["GoalNumber"]), out var gn) ? gn : 0
                                    : 0,
                        EmployeeGoalId = dtCopies.Columns.Contains("EmployeeGoalId") && r["EmployeeGoalId"] != DBNull.Value
                                    ? long.TryParse(Convert.ToString(r["EmployeeGoalId"]), out var eg) ? eg : 0L
                                    : 0L
                    })
                    .Where(x => x.GoalNumber > 0 && x.EmployeeGoalId > 0)
                    .GroupBy(x => x.GoalNumber)
                    .ToDictionary(g => g.Key, g => g.First().EmployeeGoalId);

                // The SET text is one of two fixed fragments chosen by the flag; all values go
                // through parameters.
                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET " + extraSet + @",
    ModifiedBy = @ModifiedBy,
    ModifiedOn = GETDATE()
WHERE EmployeeGoalId = @EmployeeGoalId;", con))
                {
                    // Parameters are created once and their values changed for each tab, so one
                    // command serves every row; size -1 means nvarchar(max).
                    var pRating = cmd.Parameters.Add("@RatingId", SqlDbType.Int);
                    var pComment = cmd.Parameters.Add("@Comment", SqlDbType.NVarChar, -1);
                    cmd.Parameters.AddWithValue("@ModifiedBy", CurrentUserId);
                    var pGoalId = cmd.Parameters.Add("@EmployeeGoalId", SqlDbType.BigInt);

                    con.Open();

                    foreach (RepeaterItem item in rptGoals.Items)
                    {
                        HiddenField hfGoalNumber = item.FindControl("hfGoalNumber") as HiddenField;
                        if (hfGoalNumber == null) continue;

                        if (!int.TryParse(hfGoalNumber.Value, out var goalNumber))
                            continue;

                        // Tabs without a copy row for this evaluator, including placeholder tabs,
                        // are skipped.
                        if (!copyIdByGoalNumber.TryGetValue(goalNumber, out var copyGoalId))
                            continue;

                        if (copyGoalId <= 0)
                            continue;

                        int ratingId = 0;
                        object ddlVal = isMidYear
                            ? GetDDLValue(item, "ddlSelfMidYearRating")
                            : GetDDLValue(item, "ddlSelfYearEndRating");

                        // DBNull converts to an empty string, which fails the parse and leaves
                        // ratingId at 0; that is later sent as NULL.
                        int.TryParse(Convert.ToString(ddlVal), out ratingId);

                        string comment = isMidYear
                            ? Convert.ToString(GetTextValue(item, "txtSelfMidYearComment"))
                            : Convert.ToString(GetTextValue(item, "txtSelfYearEndComment"));
                        if (comment != null && comment.Length == 0) comment = null;

                        // Partial save allowed: save whatever exists for this row (rating and/or comment)
                        pRating.Value = ratingId == 0 ? (object)DBNull.Value : ratingId;
                        pComment.Value = !string.IsNullOrWhiteSpace(comment) ? (object)comment : DBNull.Value;
                        pGoalId.Value = copyGoalId;

                        // Every tab with a copy is written even when both inputs are blank, so a
                        // blank tab clears any earlier saved self rating or comment to NULL.
                        cmd.ExecuteNonQuery();
                    }
                }

                // Mark saved (not submitted)
                saved = true;

                ScriptManager.RegisterStartupScript(
                    this, GetType(), "selfSavedDraft",
                    "toastr.success('Self rating saved successfully');", true);

                // Rebind so saved values show after postback (no auto-submit)
                try
                {
                    // Rebinds the goals for the selected evaluator before the accordion so the
                    // saved values show; errors here are only logged.
                    BindGoalsForSelectedManager();
                    BindRatings();
                    RegisterAccordionOpenScript();
                }
                catch (Exception rebindEx)
                {
                    _ErrorLog.InsertErrorlog(rebindEx);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                if (!saved)
                {
                    ScriptManager.RegisterStartupScript(
                        this, GetType(), "selfSaveErr",
                        "toastr.error('Something went wrong.');", true);
                }
            }
        }

        /// <summary>
        /// True only when every positive goal number in the table has at least one row with a self
        /// mid-year rating above 0 or a non-blank comment. Placeholder rows from EnsureGoalRows
        /// carry a goal number but no values, so a set padded to three tabs with two rated goals
        /// gives false. Example: goals 1, 2 and 3 with goal 3 blank gives false.
        /// </summary>
        private static bool HasSelfMidYearForAllGoals(DataTable dt)
        {
            if (dt == null) return false;
            if (!dt.Columns.Contains("GoalNumber")) return false;

            var goalNos = dt.AsEnumerable()
                            .Select(r => r["GoalNumber"] == DBNull.Value ? 0 : Convert.ToInt32(r["GoalNumber"]))
                            .Where(n => n > 0)
                            .Distinct()
                            .ToList();

            if (goalNos.Count == 0) return false;

            bool hasRatingCol = dt.Columns.Contains("SelfMidYearRatingId");
            bool hasCommentCol = dt.Columns.Contains("SelfMidYearComment");
            if (!hasRatingCol && !hasCommentCol) return false;

            return goalNos.All(goalNo =>
            {
                var rows = dt.AsEnumerable().Where(r =>
                    (r["GoalNumber"] == DBNull.Value ? 0 : Convert.ToInt32(r["GoalNumber"])) == goalNo);

                return rows.Any(r =>
                    (hasRatingCol && r["SelfMidYearRatingId"] != DBNull.Value && Convert.ToInt32(r["SelfMidYearRatingId"]) > 0) ||
                    (hasCommentCol && !string.IsNullOrWhiteSpace(Convert.ToString(r["SelfMidYearComment"]))));
            });
        }

        /// <summary>
        /// Same test for the year-end self columns.
        /// </summary>
        private static bool HasSelfYearEndForAllGoals(DataTable dt)
        {
            if (dt == null) return false;
            if (!dt.Columns.Contains("GoalNumber")) return false;

            var goalNos = dt.AsEnumerable()
                            .Select(r => r["GoalNumber"] == DBNull.Value ? 0 : Convert.ToInt32(r["GoalNumber"]))
                            .Where(n => n > 0)
                            .Distinct()
                            .ToList();

            if (goalNos.Count == 0) return false;

            bool hasRatingCol = dt.Columns.Contains("SelfYearEndRatingId");
            bool hasCommentCol = dt.Columns.Contains("SelfYearEndComment");
            if (!hasRatingCol && !hasCommentCol) return false;

            return goalNos.All(goalNo =>
            {
                var rows = dt.AsEnumerable().Where(r =>
                    (r["GoalNumber"] == DBNull.Value ? 0 : Convert.ToInt32(r["GoalNumber"])) == goalNo);

                return rows.Any(r =>
                    (hasRatingCol && r["SelfYearEndRatingId"] != DBNull.Value && Convert.ToInt32(r["SelfYearEndRatingId"]) > 0) ||
                    (hasCommentCol && !string.IsNullOrWhiteSpace(Convert.ToString(r["SelfYearEndComment"]))));
            });
        }

        /// <summary>
        /// Submits the self rating onto the selected evaluator's copies. Every tab with any input
        /// must have both a rating and a comment, or nothing is written. Fewer than three complete
        /// tabs write a save status instead of a pending one, and blank tabs are left untouched.
        /// </summary>
        private void SubmitSelfRating(bool isMidYear)
        {
            bool saved = false;
            try
            {
                // Resolve selected evaluator
                if (!SelectedManagerId.HasValue)
                {
                    int qsMgr;
                    if (int.TryParse(Request.QueryString["ManagerId"], out qsMgr))
                        SelectedManagerId = qsMgr;
                    else
                    {
                        int sid;
                        if (int.TryParse(hfSelectedManagerId.Value, out sid))
                            SelectedManagerId = sid;
                    }
                }

                if (!EditingGoalNo.HasValue)
                {
                    int qsGoal;
                    if (int.TryParse(Request.QueryString["GoalNo"], out qsGoal))
                        EditingGoalNo = qsGoal;
                }
                if (!SelectedManagerId.HasValue)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "noMgr", "toastr.error('Please select an evaluator.');", true);
                    return;
                }

                DataTable dtCopies = GetEmployeeGoals(
                    TargetUserId,
                    SelectedYear,
                    EditingGoalNo,
                    SelectedManagerId.Value
                );

                if (dtCopies == null || dtCopies.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "noCopy", "toastr.error('No evaluator goal record found to update.');", true);
                    return;
                }

                // Example for mid-year: three or more complete tabs set MidYearPending, while one
                // or two set MidYearSave.
                string newStatus = isMidYear ? "MidYearPending" : "YearEndPending";
                // When partial goals are saved/submitted, status must become "Save" so the
                // FinalComment screen stays editable and shows Save/Submit.
                string partialDraftStatus = isMidYear ? "MidYearSave" : "YearEndSave";

                string extraSet = isMidYear
                    ? "SelfMidYearRatingId = @RatingId, SelfMidYearComment = @Comment"
                    : "SelfYearEndRatingId = @RatingId, SelfYearEndComment = @Comment";

                var copyIdByGoalNumber = dtCopies.AsEnumerable()
                    .Select(r => new
                    {
                        GoalNumber = dtCopies.Columns.Contains("GoalNumber") && r["GoalNumber"] != DBNull.Value
                                    ? int.TryParse(Convert.ToString(r["GoalNumber"]), out var gn) ? gn : 0
                                    : 0,
                        EmployeeGoalId = dtCopies.Columns.Contains("EmployeeGoalId") && r["EmployeeGoalId"] != DBNull.Value
                                    ? long.TryParse(Convert.ToString(r["EmployeeGoalId"]), out var eg) ? eg : 0L
                                    : 0L
                    })
                    .Where(x => x.GoalNumber > 0 && x.EmployeeGoalId > 0)
                    .GroupBy(x => x.GoalNumber)
                    .ToDictionary(g => g.Key, g => g.First().EmployeeGoalId);

                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET " + extraSet + @",
    ApprovalStatus = @ApprovalStatus,
    ActionBy = @ActionBy,
    ActionOn = GETDATE()
WHERE EmployeeGoalId = @EmployeeGoalId;", con))
                {
                    var pRating = cmd.Parameters.Add("@RatingId", SqlDbType.Int);
                    var pComment = cmd.Parameters.Add("@Comment", SqlDbType.NVarChar, -1);
                    // Status goes out as varchar(20); the longest value used here, MidYearPending,
                    // fits.
                    var pApproval = cmd.Parameters.Add("@ApprovalStatus", SqlDbType.VarChar, 20);
                    cmd.Parameters.AddWithValue("@ActionBy", CurrentUserId);
                    var pGoalId = cmd.Parameters.Add("@EmployeeGoalId", SqlDbType.BigInt);

                    con.Open();

                    // Pre-read all rows to decide whether this was a TRUE submit
                    // (only when at least 3 goals have a valid rating+comment).
                    var decision = new List<(long GoalId, int RatingId, string Comment)>();
                    foreach (RepeaterItem item in rptGoals.Items)
                    {
                        HiddenField hfGoalNumber = item.FindControl("hfGoalNumber") as HiddenField;
                        if (hfGoalNumber == null) continue;

                        if (!int.TryParse(hfGoalNumber.Value, out var goalNumber))
                            continue;

                        if (!copyIdByGoalNumber.TryGetValue(goalNumber, out var copyGoalId))
                            continue;

                        if (copyGoalId <= 0)
                            continue;

                        int ratingId = 0;
                        object ddlVal = isMidYear
                            ? GetDDLValue(item, "ddlSelfMidYearRating")
                            : GetDDLValue(item, "ddlSelfYearEndRating");

                        int.TryParse(Convert.ToString(ddlVal), out ratingId);

                        string comment = isMidYear
                            ? Convert.ToString(GetTextValue(item, "txtSelfMidYearComment"))
                            : Convert.ToString(GetTextValue(item, "txtSelfYearEndComment"));
                        if (comment != null && comment.Length == 0) comment = null;

                        // A tab with no rating and no comment is skipped and its row is not
                        // written, unlike in SaveSelfRating.
                        bool hasAny = (ratingId > 0) || !string.IsNullOrWhiteSpace(comment);
                        if (!hasAny) continue;

                        // TRUE Submit requires rating + comment
                        if (ratingId <= 0 || string.IsNullOrWhiteSpace(comment))
                        {
                            // Validation runs before any write, so one half-filled tab aborts the
                            // whole submit. Example: goal 1 complete and goal 2 with only a rating
                            // shows the error and writes nothing.
                            ScriptManager.RegisterStartupScript(this, GetType(), "selfVal", "toastr.error('Please select a rating and enter a comment for all goals you are submitting.');", true);
                            return;
                        }

                        decision.Add((copyGoalId, ratingId, comment));
                    }

                    if (decision.Count == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "selfNone", "toastr.error('Please enter at least one goal rating/comment to submit.');", true);
                        return;
                    }

                    // The status is applied only to the rows being written; rows of skipped tabs
                    // keep theirs.
                    string statusToUse = (decision.Count < 3) ? partialDraftStatus : newStatus;

                    foreach (var item in decision)
                    {
                        pRating.Value = item.RatingId <= 0 ? (object)DBNull.Value : item.RatingId;
                        pComment.Value = !string.IsNullOrWhiteSpace(item.Comment) ? (object)item.Comment : DBNull.Value;
                        pGoalId.Value = item.GoalId;
                        pApproval.Value = statusToUse;

                        cmd.ExecuteNonQuery();
                    }

                    // Draft path: warns, rebinds so the drafted values show, and returns before
                    // the success toast.
                    if (decision.Count < 3)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(),
                            "selfDraft",
                            "toastr.warning('Please add at least 3 goals before submitting. Your changes were saved as draft.');", true);
                        saved = true;
                        try
                        {
                            BindGoalsForSelectedManager();
                            BindRatings();
                            RegisterAccordionOpenScript();
                        }
                        catch (Exception rebindEx)
                        {
                            _ErrorLog.InsertErrorlog(rebindEx);
                        }
                        return;
                    }
                }

                // Full submit: the rebind below picks up the new status, which locks the panels
                // through rptGoals_ItemDataBound and BindGoalsForSelectedManager.
                saved = true;
                ScriptManager.RegisterStartupScript(this, GetType(), "selfSaved", "toastr.success('Self rating submitted successfully');", true);

                // Rebind so lock applies after postback (buttons hidden/disabled)
                try
                {
                    BindGoalsForSelectedManager();
                    BindRatings();
                    RegisterAccordionOpenScript();
                }
                catch (Exception rebindEx)
                {
                    _ErrorLog.InsertErrorlog(rebindEx);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                if (!saved)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "selfErr", "toastr.error('Something went wrong.');", true);
                }
            }
        }
        // =========================
        // HELPER PROPERTIES
        // =========================

        private bool IsViewMode
        {
            // Raw comparison without trimming: only a missing, empty or "Save" Status is edit
            // mode, so "Draft" or " Save" count as view mode here.
            get
            {
                // Status missing OR "Save" (Draft) => EDIT MODE
                string status = Request.QueryString["Status"];

                // Missing or Save(Draft) => edit
                if (string.IsNullOrEmpty(status))
                    return false;

                if (string.Equals(status, "Save", StringComparison.OrdinalIgnoreCase))
                    return false;

                // Pending / Approved / Rejected / Submitted => view
                return true;
            }
        }

        /// <summary>
        /// Set number of the goal set being edited, kept in ViewState under "GoalNo" so it survives
        /// postbacks; assigning null removes the value.
        /// </summary>
        private int? EditingGoalNo
        {
            get
            {
                if (ViewState["GoalNo"] == null)
                    return null;

                return (int?)ViewState["GoalNo"];
            }
            set
            {
                ViewState["GoalNo"] = value;
            }
        }

        /// <summary>
        /// Minimum tab count requested by Add Goal, kept in ViewState. The fresh add in Page_Load
        /// and the year change clear it, and the bind methods raise the tab count to it, up to
        /// MaxGoalsPerGoalSet.
        /// </summary>
        private int? ForcedGoalTabCount
        {
            get
            {
                if (ViewState["ForcedGoalTabCount"] == null)
                    return null;

                return (int?)ViewState["ForcedGoalTabCount"];
            }
            set
            {
                ViewState["ForcedGoalTabCount"] = value;
            }
        }

        protected void cvManager_ServerValidate(object source, ServerValidateEventArgs args)
        {
            // Valid when any listbox item is selected or, failing that, the hidden CSV holds a
            // non-blank entry. Example: hidden value " , " splits into one entry of a single
            // space, which is blank, so validation fails.
            bool hasSelected = ddlManager.Items.Cast<ListItem>().Any(i => i.Selected);

            // Multi-evaluator edit flow keeps IDs here; don't falsely fail validation.
            if (!hasSelected && !string.IsNullOrWhiteSpace(hfSelectedManagerIds.Value))
            {
                hasSelected = hfSelectedManagerIds.Value
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Any(x => !string.IsNullOrWhiteSpace(x));
            }

            args.IsValid = hasSelected;
        }


        /// <summary>
        /// Year precedence: a numeric GoalYear in the URL, then the dropdown's selected value, then
        /// the server's current year. The prompt item's empty value skips to the current year. With
        /// GoalYear in the URL, changing the dropdown does not change this value.
        /// </summary>
        private int SelectedYear
        {
            get
            {
                int y;
                if (int.TryParse(Request.QueryString["GoalYear"], out y))
                    return y;
                // Prefer the visible dropdown selection (Add Goals / user changed year).
                // Query string may lag after PostBack or if page was opened before GoalYear filter is applied.
                if (ddlReviewYear != null && ddlReviewYear.SelectedValue != "")
                    return Convert.ToInt32(ddlReviewYear.SelectedValue);
                return DateTime.Now.Year;
            }
        }

        /// <summary>
        /// Handles the "SelectManager" command from an accordion item. It stores the evaluator,
        /// narrows the listbox to it for rejected views, rebinds that evaluator's goals and reopens
        /// its panel.
        /// </summary>
        protected void rptManagers_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (!string.Equals(e.CommandName, "SelectManager", StringComparison.OrdinalIgnoreCase))
                return;

            int managerId;

            // A non-numeric argument clears the selection, which makes BindGoalsForSelectedManager
            // and RegisterAccordionOpenScript do nothing.
            if (int.TryParse(Convert.ToString(e.CommandArgument), out managerId))
            {
                SelectedManagerId = managerId;
                hfSelectedManagerId.Value = managerId.ToString();
            }
            else
            {
                SelectedManagerId = null;
                hfSelectedManagerId.Value = string.Empty;
            }

            // In a rejected view only the clicked evaluator is left selected in the listbox, so a
            // resubmission targets that evaluator.
            if (string.Equals(Request.QueryString["Status"], "Rejected", StringComparison.OrdinalIgnoreCase) && SelectedManagerId.HasValue && ddlManager != null)
            {
                foreach (ListItem item in ddlManager.Items)
                    item.Selected = string.Equals(item.Value, SelectedManagerId.Value.ToString(), StringComparison.OrdinalIgnoreCase);

                ScriptManager.RegisterStartupScript(this, GetType(), "syncManagerSelect2_onAccordionClick", "initManagerSelect2(); syncManagerSelect2();", true);
            }

            BindGoalsForSelectedManager();

            RegisterAccordionOpenScript();
        }

        /// <summary>
        /// Rebinds the goal tabs for the selected evaluator and sets the buttons. In the edit stage
        /// it shows the master rows; otherwise it shows that evaluator's copies whose parent is a
        /// master row of the set. From the shown rows' statuses it decides whether the set counts
        /// as rejected, which self-rating buttons appear and are enabled, and which evaluator
        /// buttons stay.
        /// </summary>
        private void BindGoalsForSelectedManager()
        {
            if (!SelectedManagerId.HasValue) return;

            DataTable dt;
            var status = (Convert.ToString(Request.QueryString["Status"]) ?? string.Empty).Trim();
            bool isEditMode = string.IsNullOrEmpty(status) ||
                              status.Equals("Save", StringComparison.OrdinalIgnoreCase) ||
                              status.Equals("Draft", StringComparison.OrdinalIgnoreCase);

            // IMPORTANT:
            // - Add/Edit (Draft): show ONLY master goals (ManagerId IS NULL)
            // - View (Pending/Submitted/Approved/...): show evaluator copies only
            DataTable dt2 = GetEmployeeGoals(
                TargetUserId,
                SelectedYear,
                EditingGoalNo);

            // The master rows are loaded in both modes because their highest goal number also
            // feeds the tab count.
            dt = !isEditMode
                ? GetEmployeeGoals(TargetUserId, SelectedYear, EditingGoalNo, SelectedManagerId.Value)
                : dt2;

            // ----------------------------
            // VIEW mode: keep only evaluator copies whose parent is a master row
            // ----------------------------
            if (!isEditMode)
            {
                // Drops copies whose parent is not a master row of this set; when nothing would
                // remain, the unfiltered copies are kept.
                dt = FilterEvaluatorCopiesToMasterParents(dt, TargetUserId, SelectedYear, EditingGoalNo);
            }
            dt = DedupGoalsByNumber(dt);

            int maxGoalNumber = (dt != null && dt.Columns.Contains("GoalNumber"))
                ? dt.AsEnumerable().Select(r => r.Field<int?>("GoalNumber") ?? 0).DefaultIfEmpty(0).Max()
                : 0;

            int maxGoalNumber2 = (dt2 != null && dt2.Columns.Contains("GoalNumber"))
                ? dt2.AsEnumerable().Select(r => r.Field<int?>("GoalNumber") ?? 0).DefaultIfEmpty(0).Max()
                : 0;

            // Example: masters up to goal 5 and copies up to goal 4 give 5 tabs; both at 2 give 3.
            int goalCount = Math.Min(MaxGoalsPerGoalSet, Math.Max(3, Math.Max(maxGoalNumber, maxGoalNumber2)));
            if (ForcedGoalTabCount.HasValue)
                goalCount = Math.Min(MaxGoalsPerGoalSet, Math.Max(goalCount, ForcedGoalTabCount.Value));

            dt = EnsureGoalRows(dt, goalCount, TargetUserId, SelectedYear, EditingGoalNo);

            bool isRejectedView = string.Equals(Request.QueryString["Status"], "Rejected", StringComparison.OrdinalIgnoreCase);
            // This flag drives SaveGoal and btnSave_Click. It is "1" when the URL Status is
            // Rejected or any shown row is Rejected. Placeholder rows have a DBNull status, which
            // Convert.ToString turns into an empty string.
            hfRejectedForSelectedManager.Value = isRejectedView || (dt != null && dt.Columns.Contains("ApprovalStatus") && dt.AsEnumerable().Any(r => string.Equals((Convert.ToString(r["ApprovalStatus"]) ?? string.Empty).Trim(), "Rejected", StringComparison.OrdinalIgnoreCase)))
                ? "1"
                : "0";

            // Self-rating section visibility is driven by ApprovalStatus.
            // - Approved / MidYearSave / MidYearPending: MidYear self rating buttons.
            // - MidYearApproved and later: YearEnd self rating buttons.
            // - Completed: none.
            var statuses = dt != null && dt.Columns.Contains("ApprovalStatus")
                ? dt.AsEnumerable().Select(r => (Convert.ToString(r["ApprovalStatus"]) ?? string.Empty).Trim()).Where(s => !string.IsNullOrEmpty(s)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
                : Array.Empty<string>();

            // Mid-year self stage: Approved, MidYearSave or MidYearPending on any shown row.
            bool hasPending = statuses.Any(s =>
                s.Equals("Approved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("MidYearSave", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("MidYearPending", StringComparison.OrdinalIgnoreCase));

            // Year-end self stage: MidYearApproved or any later status on any shown row.
            bool hasApproved = statuses.Any(s =>
                s.Equals("MidYearApproved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndSave", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndPending", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("completed", StringComparison.OrdinalIgnoreCase));


            // Year-end finished: YearEndApproved, ReadyForHRComments or completed; this hides
            // every button below.
            bool hasCompleted = statuses.Any(s =>
                s.Equals("completed", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase));
            // hasMidYearSelfRating and hasYearEndSelfRating mark the statuses reached after each
            // self rating was submitted; they gate the all-goals checks below.
            bool hasMidYearSelfRating = statuses.Any(s =>
                s.Equals("MidYearPending", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("MidYearApproved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndSave", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndPending", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("completed", StringComparison.OrdinalIgnoreCase));

            bool hasYearEndSelfRating = statuses.Any(s =>
                s.Equals("YearEndPending", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                s.Equals("completed", StringComparison.OrdinalIgnoreCase));

            // A phase counts as fully self-rated only when every tab has data and the status shows
            // that it was submitted.
            bool hasAllMidSelfRatings = (dt != null && HasSelfMidYearForAllGoals(dt) && hasMidYearSelfRating);
            bool hasAllYearEndSelfRatings = (dt != null && HasSelfYearEndForAllGoals(dt) && hasYearEndSelfRating);

            if (hasCompleted)
            {
                if (btnSave != null) btnSave.Visible = false;
                if (btnSubmit != null) btnSubmit.Visible = false;
                if (btnUpdate != null) btnUpdate.Visible = false;
                if (btnSaveSelfMidYear != null) btnSaveSelfMidYear.Visible = false;
                if (btnSubmitSelfMidYear != null) btnSubmitSelfMidYear.Visible = false;
                if (btnSaveSelfYearEnd != null) btnSaveSelfYearEnd.Visible = false;
                if (btnSubmitSelfYearEnd != null) btnSubmitSelfYearEnd.Visible = false;

                hfAllowSelfMidYear.Value = "0";
                hfAllowSelfYearEnd.Value = "0";
            }

            // Year-end wins over mid-year, so at most one pair of self buttons shows. Example:
            // statuses {Approved} show the mid-year buttons, while {Approved, MidYearApproved}
            // show only the year-end buttons.
            bool showYearEndSelfButtons = (!hasCompleted) && (hasApproved || hasAllYearEndSelfRatings);
            bool showMidYearSelfButtons = (!hasCompleted) && !showYearEndSelfButtons && (hasPending || hasAllMidSelfRatings);

            if (!hasCompleted)
            {
                // Mid-year self buttons control + disable state:
                if (btnSaveSelfMidYear != null) btnSaveSelfMidYear.Visible = showMidYearSelfButtons;
                // The self buttons stay visible but are disabled once every goal has a submitted
                // self rating for that phase.
                if (btnSaveSelfMidYear != null) btnSaveSelfMidYear.Enabled = showMidYearSelfButtons && !hasAllMidSelfRatings;

                if (btnSubmitSelfMidYear != null) btnSubmitSelfMidYear.Visible = showMidYearSelfButtons;
                if (btnSubmitSelfMidYear != null) btnSubmitSelfMidYear.Enabled = showMidYearSelfButtons && !hasAllMidSelfRatings;

                // Year-end self buttons control + disable state:
                if (btnSaveSelfYearEnd != null) btnSaveSelfYearEnd.Visible = showYearEndSelfButtons;
                if (btnSaveSelfYearEnd != null) btnSaveSelfYearEnd.Enabled = showYearEndSelfButtons && !hasAllYearEndSelfRatings;

                if (btnSubmitSelfYearEnd != null) btnSubmitSelfYearEnd.Visible = showYearEndSelfButtons;
                if (btnSubmitSelfYearEnd != null) btnSubmitSelfYearEnd.Enabled = showYearEndSelfButtons && !hasAllYearEndSelfRatings;
            }

            // While a self-rating phase is showing, the evaluator goal buttons are hidden.
            bool hideEvaluatorButtons = (showMidYearSelfButtons || showYearEndSelfButtons);
            if (!hasCompleted)
            {
                if (btnSave != null) btnSave.Visible = !hideEvaluatorButtons;
                if (btnSubmit != null) btnSubmit.Visible = !hideEvaluatorButtons;
                if (btnUpdate != null) btnUpdate.Visible = !hideEvaluatorButtons;
            }

            // When a different evaluator is selected (rejected path),
            // keep Submit visible on their tab so they can create their own goal set.
            if (!hasCompleted && !hideEvaluatorButtons)
            {
                // Outside the self phases exactly one of Update and Submit shows: Update for a
                // rejected set, Submit otherwise. btnSave keeps its earlier visibility.
                bool isRejectedForSelected = hfRejectedForSelectedManager.Value == "1";
                if (btnUpdate != null) btnUpdate.Visible = isRejectedForSelected;
                if (btnSubmit != null) btnSubmit.Visible = !isRejectedForSelected;
            }

            // Reset right before binding so rptGoals_ItemDataBound can OR each row's permission
            // in, starting from zero.
            hfAllowSelfMidYear.Value = "0";
            hfAllowSelfYearEnd.Value = "0";
            

            rptGoals.DataSource = dt;
            rptGoals.DataBind();

            // Tab headers always come from the master rows, with the first row per goal number,
            // using the same count rules as BindGoals.
            var dt2Tabs = DeduplicateByGoalNumber(GetEmployeeGoals(TargetUserId, SelectedYear, EditingGoalNo));
            int maxGoalNumber2Tabs = (dt2Tabs != null && dt2Tabs.Columns.Contains("GoalNumber"))
                ? dt2Tabs.AsEnumerable().Select(r => r.Field<int?>("GoalNumber") ?? 0).DefaultIfEmpty(0).Max()
                : 0;
            int goalCount2Tabs = Math.Min(MaxGoalsPerGoalSet, Math.Max(3, maxGoalNumber2Tabs));
            if (ForcedGoalTabCount.HasValue)
                goalCount2Tabs = Math.Min(MaxGoalsPerGoalSet, Math.Max(goalCount2Tabs, ForcedGoalTabCount.Value));
            dt2Tabs = EnsureGoalRows(dt2Tabs, goalCount2Tabs, TargetUserId, SelectedYear, EditingGoalNo);

            rptGoalTabs.DataSource = dt2Tabs;
            rptGoalTabs.DataBind();

            // Ensure the source dropdown/listbox reflects the selected manager on each accordion render
            if (string.Equals(Request.QueryString["Status"], "Rejected", StringComparison.OrdinalIgnoreCase) && ddlManager != null)
            {
                // SelectedManagerId has a value here, since the method returned at its start
                // otherwise.
                foreach (ListItem item in ddlManager.Items)
                    item.Selected = string.Equals(item.Value, SelectedManagerId.Value.ToString(), StringComparison.OrdinalIgnoreCase);

                ScriptManager.RegisterStartupScript(this, GetType(), "syncManagerSelect2_onBindGoals", "initManagerSelect2(); syncManagerSelect2();", true);
            }
        }

        /// <summary>
        /// Opens the accordion panel of the selected evaluator once the DOM is ready. It finds the
        /// element in #accordionManagers whose data-managerid matches and shows the collapse named
        /// by its data-target. The id is an int, so only digits enter the script.
        /// </summary>
        private void RegisterAccordionOpenScript()
        {
            if (!SelectedManagerId.HasValue) return;

            string script = @"
$(function () {
    var mgrId = '" + SelectedManagerId.Value.ToString() + @"';
    var $btn = $('#accordionManagers [data-target][data-managerid=""' + mgrId + '""]');
    if ($btn.length) {
        var target = $btn.attr('data-target');
        if (target) { $(target).collapse('show'); }
    }
});";

            ScriptManager.RegisterStartupScript(this, this.GetType(), "openSelectedManagerAccordion", script, true);
        }

        // =========================
        // SELECTED MANAGER (VIEWSTATE)
        // =========================
        private int? SelectedManagerId
        {
            // Evaluator currently in focus, kept in ViewState so it survives postbacks. It is set
            // from the URL ManagerId, the hidden field or an accordion click, and read by the
            // self-rating, rejected-resubmission and accordion logic.
            get
            {
                if (ViewState["SelectedManagerId"] == null)
                    return null;

                return (int?)ViewState["SelectedManagerId"];
            }
            set
            {
                ViewState["SelectedManagerId"] = value;
            }
        }

        /// <summary>
        /// Missing columns and null values both come back as DBNull, so callers handle an absent
        /// column the same way as an empty value.
        /// </summary>
        private static object GetRowValue(DataRowView row, string columnName)
        {
            if (row == null || row.DataView == null || row.DataView.Table == null)
                return DBNull.Value;

            if (!row.DataView.Table.Columns.Contains(columnName))
                return DBNull.Value;

            return row[columnName];
        }

        /// <summary>
        /// Enables or disables all input controls inside a panel. Used to lock
        /// self-rating panels once the employee has submitted.
        /// </summary>
        private static void SetPanelEnabled(Panel panel, bool enabled)
        {
            // Sets Enabled on every WebControl nested inside the panel, at any depth, but not on
            // the panel itself; HTML controls that are not WebControls are left unchanged.
            if (panel == null) return;
            foreach (Control ctrl in panel.Controls)
            {
                if (ctrl is WebControl wc)
                    wc.Enabled = enabled;
                if (ctrl.HasControls())
                    SetPanelEnabledRecursive(ctrl, enabled);
            }
        }

        private static void SetPanelEnabledRecursive(Control parent, bool enabled)
        {
            foreach (Control ctrl in parent.Controls)
            {
                if (ctrl is WebControl wc)
                    wc.Enabled = enabled;
                if (ctrl.HasControls())
                    SetPanelEnabledRecursive(ctrl, enabled);
            }
        }

        /// <summary>
        /// Highest GoalYear on any of the user's rows, master or copy; null when the user has none.
        /// </summary>
        private int? GetLatestGoalYear(int userId)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(@"
        SELECT MAX(GoalYear)
        FROM EmployeeGoals
        WHERE UserId = @UserId", con))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                con.Open();
                object result = cmd.ExecuteScalar();

                if (result == DBNull.Value || result == null)
                    return null;

                return Convert.ToInt32(result);
            }
        }

        // =========================
        // HELPER METHODS
        // =========================

        private bool IsGoalEmpty(RepeaterItem item)
        {
            // A tab is empty only when all eight text boxes are blank, whitespace or missing; the
            // null-conditional covers a missing control. Dropdowns do not count, so a tab with
            // only a success factor chosen is treated as empty and is not saved.
            return string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtSmartGoal"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtImportance"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtActions"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtTimeline"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtMeasurement"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtResources"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtMidReflection"))?.Text)
                && string.IsNullOrWhiteSpace(((TextBox)item.FindControl("txtYearReflection"))?.Text);
        }

        /// <summary>
        /// Next goal number for Add Goal. A forced tab count takes precedence over the database, so
        /// repeated clicks step by one even before anything is saved.
        /// </summary>
        private int GetNextGoalNumber()
        {
            if (EditingGoalNo == null)
            {
                int qsGoalNo;
                if (int.TryParse(Request.QueryString["GoalNo"], out qsGoalNo))
                    EditingGoalNo = qsGoalNo;
            }

            // Example: ForcedGoalTabCount 4 returns 5 even if saved rows go higher.
            if (ForcedGoalTabCount.HasValue && ForcedGoalTabCount.Value >= 1)
                return ForcedGoalTabCount.Value + 1;

            DataTable dt = GetEmployeeGoals(
                TargetUserId,
                SelectedYear,
                EditingGoalNo);

            // At least 3 goal tabs are shown, saved or not: the next goal follows them.
            if (dt == null || dt.Rows.Count == 0)
                return 3 + 1;

            // Null goal numbers count as 0. The table is not deduplicated here, which does not
            // change the maximum.
            int maxGoal = dt.AsEnumerable()
                .Select(r => r.Field<int?>("GoalNumber") ?? 0)
                .DefaultIfEmpty(0)
                .Max();

            // Example: saved goals up to 2 give 4, and saved goals up to 6 give 7.
            return Math.Max(3, maxGoal) + 1;
        }

        /// <summary>
        /// Pads a goal table with placeholder rows so goal numbers 1 to goalCount all exist, then
        /// returns it ordered by goal number. Placeholders get EmployeeGoalId 0 and a NULL status,
        /// manager and parent where those columns exist. A null table becomes one with only
        /// GoalNumber and GoalNo, and existing rows beyond goalCount are kept.
        /// </summary>
        private static DataTable EnsureGoalRows(
            DataTable dt,
            int goalCount,
            int userId,
            int goalYear,
            int? goalNo)
        {
            if (dt == null) dt = new DataTable();

            // Ensure required columns exist
            if (!dt.Columns.Contains("GoalNumber")) dt.Columns.Add("GoalNumber", typeof(int));
            if (!dt.Columns.Contains("GoalNo")) dt.Columns.Add("GoalNo", typeof(int));

            // Add any missing goal rows for tabs 1..goalCount
            for (int goalNumber = 1; goalNumber <= goalCount; goalNumber++)
            {
                // A linear scan for each goal number; at most MaxGoalsPerGoalSet placeholders are
                // ever requested by the callers.
                bool exists = dt.AsEnumerable().Any(r => r.Field<int?>("GoalNumber") == goalNumber);
                if (exists) continue;

                DataRow dr = dt.NewRow();
                dr["GoalNumber"] = goalNumber;

                // Required/grouping keys
                if (dt.Columns.Contains("EmployeeGoalId")) dr["EmployeeGoalId"] = 0;
                if (dt.Columns.Contains("UserId")) dr["UserId"] = userId;
                if (dt.Columns.Contains("GoalYear")) dr["GoalYear"] = goalYear;
                // A column that allows DBNull gets NULL when no set number is known. Otherwise it
                // gets goalNo, or 0 when goalNo is null, so a non-nullable column never receives
                // DBNull.
                if (dt.Columns.Contains("GoalNo"))
                {
                    // Avoid DBNull against non-nullable GoalNo
                    if (dt.Columns["GoalNo"].AllowDBNull && goalNo == null)
                        dr["GoalNo"] = DBNull.Value;
                    else
                        dr["GoalNo"] = goalNo ?? 0;
                }

                // Other sensible defaults used by the ASPX/JS
                if (dt.Columns.Contains("ApprovalStatus")) dr["ApprovalStatus"] = DBNull.Value;
                if (dt.Columns.Contains("ManagerId")) dr["ManagerId"] = DBNull.Value;
                if (dt.Columns.Contains("ParentEmployeeGoalId")) dr["ParentEmployeeGoalId"] = DBNull.Value;

                dt.Rows.Add(dr);
            }

            // Keep order by GoalNumber so the right tab content renders correctly
            if (dt.Rows.Count > 1)
            {
                // CopyToDataTable returns a new table with the same columns, so callers must use
                // the returned table rather than the one they passed in.
                var ordered = dt.AsEnumerable()
                    .OrderBy(r => r.Field<int?>("GoalNumber") ?? 0)
                    .ToList();

                if (ordered.Count > 0)
                    dt = ordered.CopyToDataTable();
            }

            return dt;
        }

        /// <summary>
        /// Keeps one row per positive goal number: the one with the latest ActionOn, then the
        /// highest EmployeeGoalId. Rows with a null or non-positive number are dropped, and GroupBy
        /// keeps first-appearance order, so input in GoalNumber order stays that way. Example: goal
        /// 2 twice with equal ActionOn and ids 40 and 55 keeps 55.
        /// </summary>
        private static DataTable DedupGoalsByNumber(DataTable dt)
        {
            if (dt == null || dt.Rows.Count == 0) return dt;
            if (!dt.Columns.Contains("GoalNumber")) return dt;

            bool hasActionOn = dt.Columns.Contains("ActionOn");
            bool hasEmployeeGoalId = dt.Columns.Contains("EmployeeGoalId");

            var rows = dt.AsEnumerable()
                .Where(r => (r.Field<int?>("GoalNumber") ?? 0) > 0)
                .GroupBy(r => r.Field<int?>("GoalNumber") ?? 0)
                .Select(g =>
                {
                    var ordered = g
                        .OrderByDescending(r => hasActionOn ? (r.Field<DateTime?>("ActionOn") ?? DateTime.MinValue) : DateTime.MinValue);

                    if (hasEmployeeGoalId)
                        ordered = ordered.ThenByDescending(r => r["EmployeeGoalId"] == DBNull.Value ? 0L : Convert.ToInt64(r["EmployeeGoalId"]));

                    return ordered.First();
                })
                .ToList();

            // If every row had a non-positive goal number, the input comes back unchanged, those
            // rows included.
            if (rows.Count == 0) return dt;
            return rows.CopyToDataTable();
        }

        /// <summary>
        /// Keeps copy rows whose ParentEmployeeGoalId is one of the master EmployeeGoalIds of the
        /// same user, year and set. The input comes back unfiltered when it has no parent column,
        /// no master rows exist, or no row would remain. Example: masters 101 and 102 and copies
        /// with parents 101 and 90 keep only the first copy.
        /// </summary>
        private DataTable FilterEvaluatorCopiesToMasterParents(DataTable dt, int userId, int goalYear, int? goalNo)
        {
            if (dt == null || dt.Rows.Count == 0) return dt;

            // Keep only rows that point to a master parent (ParentEmployeeGoalId) to prevent duplicates.
            if (!dt.Columns.Contains("ParentEmployeeGoalId")) return dt;

            // Load master goal rows for the same set so we can validate parent ids
            var masterDt = GetEmployeeGoals(userId, goalYear, goalNo, null);
            if (masterDt == null || masterDt.Rows.Count == 0) return dt;
            if (!masterDt.Columns.Contains("EmployeeGoalId")) return dt;

            var masterIds = new HashSet<long>(
                masterDt.AsEnumerable()
                    .Where(r => r["EmployeeGoalId"] != DBNull.Value)
                    .Select(r => Convert.ToInt64(r["EmployeeGoalId"])));

            var filteredRows = dt.AsEnumerable()
                .Where(r =>
                {
                    if (r["ParentEmployeeGoalId"] == DBNull.Value) return false;

                    long parentId = Convert.ToInt64(r["ParentEmployeeGoalId"]);
                    return masterIds.Contains(parentId);
                })
                .ToList();

            if (filteredRows.Count <= 0) return dt;
            return filteredRows.CopyToDataTable();
        }

        /// <summary>
        /// Returns the selected value as an int, or DBNull for a missing control or the blank "--
        /// Select --" item; a non-numeric value would throw in Convert.ToInt32.
        /// </summary>
        private object GetDDLValue(RepeaterItem item, string id)
        {
            DropDownList ddl = item.FindControl(id) as DropDownList;
            if (ddl == null)
                return DBNull.Value;

            if (!string.IsNullOrWhiteSpace(ddl.SelectedValue))
                return Convert.ToInt32(ddl.SelectedValue);

            return DBNull.Value;
        }

        /// <summary>
        /// Returns the trimmed text, or DBNull when the box is missing or holds only whitespace.
        /// </summary>
        private object GetTextValue(RepeaterItem item, string id)
        {
            TextBox txt = item.FindControl(id) as TextBox;
            if (txt == null)
                return DBNull.Value;

            if (!string.IsNullOrWhiteSpace(txt.Text))
                return txt.Text.Trim();

            return DBNull.Value;
        }
        // On rebind after PostBack, DDL is recreated from the DB; we must put back the value that came from the DB.
        private void SetDDL(RepeaterItem item, string ddlId, object value)
        {
            DropDownList ddl = item.FindControl(ddlId) as DropDownList;
            if (ddl == null)
                return;

            // A null value leaves the current selection, which is the first item after BindDDL. A
            // value not in the list, such as an inactive rating, is ignored silently.
            if (value == null || value == DBNull.Value)
                return; // nothing to select

            string valueStr = value.ToString();
            if (ddl.Items.FindByValue(valueStr) != null)
                ddl.SelectedValue = valueStr;
        }

        private void SetText(RepeaterItem item, string txtId, object value)
        {
            TextBox txt = item.FindControl(txtId) as TextBox;
            if (txt == null)
                return;

            // Unlike SetDDL, a null value clears the box to an empty string.
            txt.Text = (value == null || value == DBNull.Value)
                ? ""
                : value.ToString();
        }
    }
}
