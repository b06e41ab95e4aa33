using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Evaluation
{
    public partial class EmployeeGoalsApproval : System.Web.UI.Page
    {
        private ElreDor.Classes.ErrorLog _ErrorLog = new Classes.ErrorLog();
        private ElreDor.Classes.EvaluationUserGoal _evaluatorClass = new Classes.EvaluationUserGoal();
        private ElreDor.Classes.Common _CommonClass = new Classes.Common();
        private ElreDor.Classes.UserClass _UserClass = new Classes.UserClass();
        private ElreDor.Classes.FillControls _FillControls = new Classes.FillControls();

        private int CurrentUserId
        {
            get { return Convert.ToInt32(Classes.SessionState._User.UserId); }
        }
        private bool IsAdminOrHr
        {
            get
            {
                return Classes.SessionState._User != null &&
                       (string.Equals(Classes.SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(Classes.SessionState._User.role, "HR", StringComparison.OrdinalIgnoreCase));
            }
        }
        private int QUserId
        {
            get { return (int)(ViewState["QUserId"] ?? 0); }
            set { ViewState["QUserId"] = value; }
        }

        private int QGoalYear
        {
            get { return (int)(ViewState["QGoalYear"] ?? 0); }
            set { ViewState["QGoalYear"] = value; }
        }

        private int QGoalNo
        {
            get { return (int)(ViewState["QGoalNo"] ?? 0); }
            set { ViewState["QGoalNo"] = value; }
        }

        private int QManagerId
        {
            get { return (int)(ViewState["QManagerId"] ?? 0); }
            set { ViewState["QManagerId"] = value; }
        }
        private string CS
        {

            get { return Classes.DbConfig.GetConnectionString(); }
        }
     
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!TryReadQueryString()) return;

                if (!IsPostBack)
                {
                    PagloadFunctionCall();
                    hfActiveGoal.Value = "1";
                }
                else
                {
                    RestoreActiveTab();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                // Surface real error in the browser console when debugging is enabled.
                try
                {
                    if (Context.IsDebuggingEnabled)
                    System.Web.UI.ScriptManager.RegisterStartupScript(
                        this,
                        this.GetType(),
                        "showErrorDetails_EmployeeGoalsApproval",
                        "console.error('EmployeeGoalsApproval error:', " + HttpUtility.JavaScriptStringEncode(ex.ToString(), true) + ");",
                        true
                    );
                }
                catch { }

                System.Web.UI.ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "showErrorMessage",
                    "toastr.error('Something went wrong');",
                    true
                );
            }
        }

        private bool TryReadQueryString()
        {
            int userId, goalYear, goalNo;

            if (!int.TryParse(Request.QueryString["UserId"], out userId) ||
                !int.TryParse(Request.QueryString["GoalYear"], out goalYear) ||
                !int.TryParse(Request.QueryString["GoalNo"], out goalNo))
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(
                    this, this.GetType(), "qsErr",
                    "toastr.error('Invalid goal link.');", true);
                return false;
            }

            int managerId = 0;
            int tmpMgr;
            if (int.TryParse(Request.QueryString["ManagerId"], out tmpMgr) && (IsAdminOrHr || tmpMgr == CurrentUserId))
            {
                managerId = tmpMgr;
            }
            else if (!IsAdminOrHr)
            {
                // Manager/evaluator context is mandatory (while ManagerId can be null in API).
                managerId = CurrentUserId;
            }
            else
            {
                managerId = GetApprovalContextManagerId(userId, goalYear, goalNo);
            }

            QUserId = userId;
            QGoalYear = goalYear;
            QGoalNo = goalNo;
            QManagerId = managerId;

            return true;
        }

        private void RestoreActiveTab()
        {
            int activeGoal;
            if (!int.TryParse(hfActiveGoal.Value, out activeGoal))
                activeGoal = 1;

            string script = $@"
        $(function(){{
            $('#settingsTabs a[href=""#goal{activeGoal}""]').tab('show');
        }});";

            System.Web.UI.ScriptManager.RegisterStartupScript(
                this, this.GetType(), "restoreTab", script, true);
        }

        private void BindGoals()
        {
            int userId = QUserId;
            int year = QGoalYear;
            int goalNo = QGoalNo;

            int? managerFilter = (QManagerId > 0) ? QManagerId : (int?)null;
            DataTable masters = GetEmployeeGoalMasters(userId, year, goalNo, managerFilter);

            int? evaluatorId = QManagerId > 0
                ? QManagerId
                : (IsAdminOrHr ? GetApprovalContextManagerId(QUserId, QGoalYear, QGoalNo) : (int?)CurrentUserId);
            DataTable copies = GetEmployeeGoalEvaluatorCopies(QUserId, QGoalYear, QGoalNo, evaluatorId);

            // Bind from MASTER rows (visible by default), but overlay evaluator status + copy values when copies exist.
            DataTable dt = BuildApprovalBindTable(masters, copies);
            EnsureApprovalColumns(dt);

            if ((copies == null || copies.Rows.Count == 0) && (masters == null || masters.Rows.Count == 0))
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "noGoalsFound",
                    "toastr.warning('No goals found for this GoalNo.');", true);
            }

            bool hasEvaluatorRows = (copies != null && copies.Rows.Count > 0);
            bool anyPending = false;
            bool anyRejected = false;
            bool anyApproved = false;
            bool anyEvaluatorCompleted = false;

            bool anyMidPending = false;
            bool anyYearPending = false;
            bool anySelfMidSaved = false;
            bool anySelfYearSaved = false;
            bool anyEvalMidSaved = false;
            bool anyEvalYearSaved = false;

            if (copies != null)
            {
                foreach (DataRow r in copies.Rows)
                {
                    string st = (Convert.ToString(r["ApprovalStatus"]) ?? string.Empty).Trim();
                    anyPending |= st.Equals("Pending", StringComparison.OrdinalIgnoreCase) ||
                                  st.Equals("Save", StringComparison.OrdinalIgnoreCase) ||
                                  st.Equals("Draft", StringComparison.OrdinalIgnoreCase);
                    anyRejected |= st.Equals("Rejected", StringComparison.OrdinalIgnoreCase);
                    anyApproved |= st.Equals("Approved", StringComparison.OrdinalIgnoreCase);
                    anyEvaluatorCompleted |= st.Equals("completed", StringComparison.OrdinalIgnoreCase) ||
                                            st.Equals("ReadyForHRComments", StringComparison.OrdinalIgnoreCase) ||
                                            st.Equals("YearEndApproved", StringComparison.OrdinalIgnoreCase);

                    anyMidPending |= IsMidYearPending(st);
                    anyYearPending |= IsYearEndPending(st);
                    bool selfMidSaved = (copies.Columns.Contains("SelfMidYearRatingId") && r["SelfMidYearRatingId"] != DBNull.Value && Convert.ToInt32(r["SelfMidYearRatingId"]) > 0) ||
                                        !string.IsNullOrWhiteSpace(Convert.ToString(r["SelfMidYearComment"]));
                    bool selfYearSaved = (copies.Columns.Contains("SelfYearEndRatingId") && r["SelfYearEndRatingId"] != DBNull.Value && Convert.ToInt32(r["SelfYearEndRatingId"]) > 0) ||
                                         !string.IsNullOrWhiteSpace(Convert.ToString(r["SelfYearEndComment"]));
                    bool evalMidSaved = (copies.Columns.Contains("EvaluatorMidYearRatingId") && r["EvaluatorMidYearRatingId"] != DBNull.Value && Convert.ToInt32(r["EvaluatorMidYearRatingId"]) > 0) ||
                                        !string.IsNullOrWhiteSpace(Convert.ToString(r["EvaluatorMidYearComment"]));
                    bool evalYearSaved = (copies.Columns.Contains("EvaluatorYearEndRatingId") && r["EvaluatorYearEndRatingId"] != DBNull.Value && Convert.ToInt32(r["EvaluatorYearEndRatingId"]) > 0) ||
                                         !string.IsNullOrWhiteSpace(Convert.ToString(r["EvaluatorYearEndComment"]));

                    anySelfMidSaved |= selfMidSaved;
                    anySelfYearSaved |= selfYearSaved;
                    anyEvalMidSaved |= evalMidSaved;
                    anyEvalYearSaved |= evalYearSaved;
                }
            }

            // If evaluator window is completed now, force read-only for everything.
            if (anyEvaluatorCompleted)
            {
                if (btnApprove != null) btnApprove.Visible = false;
                if (btnReject != null) btnReject.Visible = false;
                if (btnSubmitEvaluation != null) btnSubmitEvaluation.Visible = false;
            }

            bool legacyPendingState = !anyEvaluatorCompleted && hasEvaluatorRows && anyPending && !anyRejected && !anyApproved;

            // Button visibility: show both Save + Submit in active manager windows.
            bool canEvalMidSaveSubmit = !anyEvaluatorCompleted && hasEvaluatorRows &&
                                        (anyMidPending || (anySelfMidSaved && !anyEvalMidSaved) || (anyEvalMidSaved && !anySelfYearSaved));
            bool canActOnSelfMidContext = hasEvaluatorRows &&
                                          (anyMidPending || (anySelfMidSaved && !anyEvalMidSaved) || (anyEvalMidSaved && !anySelfYearSaved));

            bool canEvalYearSaveSubmit = !anyEvaluatorCompleted && hasEvaluatorRows && (anyYearPending || (anySelfYearSaved && !anyEvalYearSaved) || anyEvalYearSaved);
            bool canActOnSelfYearContext = hasEvaluatorRows && (anyYearPending || anySelfYearSaved);

            bool inYearEndStage = canEvalYearSaveSubmit && (anyYearPending || anySelfYearSaved || anyEvalYearSaved);
            bool inMidYearStage = !inYearEndStage && canEvalMidSaveSubmit;
            bool showEvaluationButtons = inMidYearStage || inYearEndStage;

            // Self-submitted context: evaluator fills ratings/comments, then submit/save.
            if (btnSubmitEvaluation != null)
            {
                btnSubmitEvaluation.Visible = hasEvaluatorRows && showEvaluationButtons;
                btnSubmitEvaluation.Text = inYearEndStage ? "Submit Year-End" : "Submit Mid-Year";
                btnSubmitEvaluation.Enabled = inYearEndStage ? canActOnSelfYearContext : canActOnSelfMidContext;
            }
            if (btnSaveEvaluation != null)
            {
                btnSaveEvaluation.Visible = hasEvaluatorRows && showEvaluationButtons;
                btnSaveEvaluation.Text = inYearEndStage ? "Save Year-End" : "Save Mid-Year";
                btnSaveEvaluation.Enabled = btnSaveEvaluation.Visible;
            }

            btnApprove.Visible = legacyPendingState && !showEvaluationButtons;
            btnReject.Visible = legacyPendingState && !showEvaluationButtons;

            btnApprove.Enabled = btnApprove.Visible;
            btnReject.Enabled = btnReject.Visible;

            if ((btnApprove.Visible && btnReject.Visible) && hasEvaluatorRows && dt != null && dt.Columns.Contains("ApprovalStatus"))
            {
                bool hasPending = dt.AsEnumerable().Any(r =>
                {
                    string v = Convert.ToString(r["ApprovalStatus"]) ?? string.Empty;
                    return v.Equals("Pending", StringComparison.OrdinalIgnoreCase);
                });

                string from = Convert.ToString(Request.QueryString["From"]) ?? string.Empty;
                if (from.Equals("Manage", StringComparison.OrdinalIgnoreCase))
                {
                    // Manager list discussion step: read-only.
                    btnApprove.Enabled = false;
                    btnReject.Enabled = false;
                }
                else if (from.Equals("Detail", StringComparison.OrdinalIgnoreCase))
                {
                    // Detail click: user lands directly in active editable stage.
                    bool canAct = dt.AsEnumerable().Any(r =>
                    {
                        string s = (Convert.ToString(r["ApprovalStatus"]) ?? string.Empty).Trim();
                        return s.Equals("Pending", StringComparison.OrdinalIgnoreCase) ||
                               IsMidYearPending(s) ||
                               IsYearEndPending(s);
                    });
                    btnApprove.Enabled = canAct;
                    btnReject.Enabled = canAct;
                }
                else
                {
                    btnApprove.Enabled = hasPending;
                    btnReject.Enabled = hasPending;
                }
            }

            rptGoals.DataSource = dt;
            rptGoals.DataBind();
            rptGoalTabs.DataSource = dt;
            rptGoalTabs.DataBind();
        }

        private DataTable GetEmployeeGoalMasters(int userId, int year, int goalNo, int? managerId = null)
        {
            using (SqlConnection con = new SqlConnection(CS))
            {
                const string q = @"
SELECT
    g.EmployeeGoalId,
    g.UserId,
    g.GoalYear,
    g.GoalNo,
    g.GoalNumber,
    g.SuccessFactorId,
    sf.Name AS SuccessFactor,
    g.SmartGoalDescription,
    g.Importance,
    g.Actions,
    g.Timeline,
    g.Measurement,
    g.Resources,
    g.MidYearReflection,
    g.YearEndReflection,
    g.ApprovalStatus,
    g.ActionBy,
    g.ActionOn,
    g.ManagerId,
    g.EvaluatorId,
    g.ParentEmployeeGoalId
FROM dbo.EmployeeGoals g
LEFT JOIN dbo.GoalSuccessFactor sf ON sf.SuccessFactorId = g.SuccessFactorId
WHERE g.UserId = @UserId
  AND g.GoalYear = @GoalYear
  AND g.GoalNo = @GoalNo
  AND g.ParentEmployeeGoalId IS NULL
  AND (@ManagerId IS NULL OR g.ManagerId = @ManagerId OR g.EvaluatorId = @ManagerId)
ORDER BY g.GoalNumber;";

                using (SqlCommand cmd = new SqlCommand(q, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", year);
                    cmd.Parameters.AddWithValue("@GoalNo", goalNo);
                    cmd.Parameters.AddWithValue("@ManagerId", managerId.HasValue ? (object)managerId.Value : DBNull.Value);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        private DataTable GetEmployeeGoalEvaluatorCopies(int userId, int year, int goalNo, int? evaluatorId)
        {
            using (SqlConnection con = new SqlConnection(CS))
            {
                const string q = @"
SELECT
    g.EmployeeGoalId,
    g.UserId,
    g.GoalYear,
    g.GoalNo,
    g.GoalNumber,
    g.SuccessFactorId,
    sf.Name AS SuccessFactor,
    g.SmartGoalDescription,
    g.Importance,
    g.Actions,
    g.Timeline,
    g.Measurement,
    g.Resources,
    g.MidYearReflection,
    g.YearEndReflection,
    g.ApprovalStatus,
    g.ActionBy,
    g.ActionOn,
    g.ManagerId,
    g.EvaluatorId,
    g.ParentEmployeeGoalId,
    g.SelfMidYearRatingId,
    g.SelfMidYearComment,
    g.SelfYearEndRatingId,
    g.SelfYearEndComment,
    g.EvaluatorMidYearRatingId,
    g.EvaluatorMidYearComment,
    g.EvaluatorYearEndRatingId,
    g.EvaluatorYearEndComment,
    g.RejectionComment
FROM dbo.EmployeeGoals g
LEFT JOIN dbo.GoalSuccessFactor sf ON sf.SuccessFactorId = g.SuccessFactorId
WHERE g.UserId = @UserId
  AND g.GoalYear = @GoalYear
  AND g.GoalNo = @GoalNo
  AND g.ParentEmployeeGoalId IS NOT NULL
  AND (@EvaluatorId IS NULL OR COALESCE(g.ManagerId, g.EvaluatorId) = @EvaluatorId)
ORDER BY g.GoalNumber;";

                using (SqlCommand cmd = new SqlCommand(q, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", year);
                    cmd.Parameters.AddWithValue("@GoalNo", goalNo);
                    cmd.Parameters.AddWithValue("@EvaluatorId", evaluatorId.HasValue ? (object)evaluatorId.Value : DBNull.Value);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        DataTable dt = new DataTable();
                        da.Fill(dt);
                        return dt;
                    }
                }
            }
        }

        private DataTable BuildApprovalBindTable(DataTable masters, DataTable copies)
        {
            DataTable dt = masters != null ? masters.Copy() : new DataTable();
            if (masters == null || masters.Rows.Count == 0)
            {
                if (copies != null) dt = copies.Copy();
            }

            // Build quick lookup by GoalNumber for evaluator copy rows.
            var copyByGoalNumber = new System.Collections.Generic.Dictionary<int, DataRow>();
            if (copies != null)
            {
                foreach (DataRow r in copies.Rows)
                {
                    int gn = r["GoalNumber"] == DBNull.Value ? 0 : Convert.ToInt32(r["GoalNumber"]);
                    if (gn <= 0) continue;
                    if (!copyByGoalNumber.ContainsKey(gn))
                        copyByGoalNumber[gn] = r;
                }
            }

            // Ensure columns exist for UI bindings even when overlay is from copies.
            if (!dt.Columns.Contains("SelfMidYearRatingId")) dt.Columns.Add("SelfMidYearRatingId", typeof(int));
            if (!dt.Columns.Contains("SelfMidYearComment")) dt.Columns.Add("SelfMidYearComment", typeof(string));
            if (!dt.Columns.Contains("SelfYearEndRatingId")) dt.Columns.Add("SelfYearEndRatingId", typeof(int));
            if (!dt.Columns.Contains("SelfYearEndComment")) dt.Columns.Add("SelfYearEndComment", typeof(string));

            if (!dt.Columns.Contains("EvaluatorMidYearRatingId")) dt.Columns.Add("EvaluatorMidYearRatingId", typeof(int));
            if (!dt.Columns.Contains("EvaluatorMidYearComment")) dt.Columns.Add("EvaluatorMidYearComment", typeof(string));
            if (!dt.Columns.Contains("EvaluatorYearEndRatingId")) dt.Columns.Add("EvaluatorYearEndRatingId", typeof(int));
            if (!dt.Columns.Contains("EvaluatorYearEndComment")) dt.Columns.Add("EvaluatorYearEndComment", typeof(string));
            if (!dt.Columns.Contains("RejectionComment")) dt.Columns.Add("RejectionComment", typeof(string));

            // Overlay statuses/feedback onto master rows using GoalNumber.
            foreach (DataRow m in dt.Rows)
            {
                int gn = m["GoalNumber"] == DBNull.Value ? 0 : Convert.ToInt32(m["GoalNumber"]);
                if (gn <= 0) continue;

                if (copyByGoalNumber.TryGetValue(gn, out DataRow c))
                {
                    // Hidden id used by Save/Submit actions for copy row.
                    m["EmployeeGoalId"] = c["EmployeeGoalId"];

                    // Display status from copy when the copy carries one.
                    m["ApprovalStatus"] = (c.Table.Columns.Contains("ApprovalStatus") ? c["ApprovalStatus"] : m["ApprovalStatus"]);

                    m["SelfMidYearRatingId"] = c.Table.Columns.Contains("SelfMidYearRatingId") ? c["SelfMidYearRatingId"] : DBNull.Value;
                    m["SelfMidYearComment"] = c.Table.Columns.Contains("SelfMidYearComment") ? c["SelfMidYearComment"] : DBNull.Value;
                    m["SelfYearEndRatingId"] = c.Table.Columns.Contains("SelfYearEndRatingId") ? c["SelfYearEndRatingId"] : DBNull.Value;
                    m["SelfYearEndComment"] = c.Table.Columns.Contains("SelfYearEndComment") ? c["SelfYearEndComment"] : DBNull.Value;

                    m["EvaluatorMidYearRatingId"] = c.Table.Columns.Contains("EvaluatorMidYearRatingId") ? c["EvaluatorMidYearRatingId"] : DBNull.Value;
                    m["EvaluatorMidYearComment"] = c.Table.Columns.Contains("EvaluatorMidYearComment") ? c["EvaluatorMidYearComment"] : DBNull.Value;
                    m["EvaluatorYearEndRatingId"] = c.Table.Columns.Contains("EvaluatorYearEndRatingId") ? c["EvaluatorYearEndRatingId"] : DBNull.Value;
                    m["EvaluatorYearEndComment"] = c.Table.Columns.Contains("EvaluatorYearEndComment") ? c["EvaluatorYearEndComment"] : DBNull.Value;
                    m["RejectionComment"] = c.Table.Columns.Contains("RejectionComment") ? c["RejectionComment"] : DBNull.Value;
                }
                else
                {
                    // No copy yet: keep master values (already present in dt), without a copy id.
                    m["EmployeeGoalId"] = DBNull.Value;
                }
            }

            return dt;
        }

        private void EnsureApprovalColumns(DataTable dt)
        {
            if (dt == null) return;

            if (!dt.Columns.Contains("EvaluatorMidYearRatingId")) dt.Columns.Add("EvaluatorMidYearRatingId", typeof(int));
            if (!dt.Columns.Contains("EvaluatorMidYearComment")) dt.Columns.Add("EvaluatorMidYearComment", typeof(string));
            if (!dt.Columns.Contains("EvaluatorYearEndRatingId")) dt.Columns.Add("EvaluatorYearEndRatingId", typeof(int));
            if (!dt.Columns.Contains("EvaluatorYearEndComment")) dt.Columns.Add("EvaluatorYearEndComment", typeof(string));

            if (!dt.Columns.Contains("ApprovalStatus")) dt.Columns.Add("ApprovalStatus", typeof(string));
        }
        private DataTable GetEmployeeGoals(int userId, int year, int? goalNo = null, int? managerId = null)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_GetEmployeeGoals", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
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

        protected void rptGoals_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;

            DataRowView drv = e.Item.DataItem as DataRowView;
            if (drv == null) return;

            // Bind dropdowns
            BindDDL(e.Item, "ddlSuccessFactor",
                "SELECT SuccessFactorId, Name FROM dbo.GoalSuccessFactor WHERE IsActive = 1",
                "Name", "SuccessFactorId");

            BindDDL(e.Item, "ddlMidYearRating",
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                "RatingText", "RatingId");

            BindDDL(e.Item, "ddlYearEndRating",
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                "RatingText", "RatingId");

            BindDDL(e.Item, "ddlEmployeeSelfMidYearRating",
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                "RatingText", "RatingId");

            BindDDL(e.Item, "ddlEmployeeSelfYearEndRating",
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                "RatingText", "RatingId");

            BindDDL(e.Item, "ddlEvaluatorMidYearRating",
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                "RatingText", "RatingId");

            BindDDL(e.Item, "ddlEvaluatorYearEndRating",
                "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                "RatingText", "RatingId");

            // Preselect evaluator ratings (DB may not have values yet after Save, so read manager copy)
            long employeeGoalId = drv["EmployeeGoalId"] == DBNull.Value ? 0 : Convert.ToInt64(drv["EmployeeGoalId"]);
            if (employeeGoalId > 0)
            {
                DataRow m = GetEmployeeGoalById(employeeGoalId);
                if (m != null)
                {
                    // Evaluator mid/year
                    SetDDL(e.Item, "ddlMidYearRating", m.Table.Columns.Contains("EvaluatorMidYearRatingId") ? m["EvaluatorMidYearRatingId"] : DBNull.Value);
                    SetDDL(e.Item, "ddlYearEndRating", m.Table.Columns.Contains("EvaluatorYearEndRatingId") ? m["EvaluatorYearEndRatingId"] : DBNull.Value);
                    SetDDL(e.Item, "ddlEvaluatorMidYearRating", m.Table.Columns.Contains("EvaluatorMidYearRatingId") ? m["EvaluatorMidYearRatingId"] : DBNull.Value);
                    SetDDL(e.Item, "ddlEvaluatorYearEndRating", m.Table.Columns.Contains("EvaluatorYearEndRatingId") ? m["EvaluatorYearEndRatingId"] : DBNull.Value);

                    var txtEvalMidYear = e.Item.FindControl("txtEvaluatorMidYearComment") as TextBox;
                    if (txtEvalMidYear != null && string.IsNullOrWhiteSpace(txtEvalMidYear.Text))
                        txtEvalMidYear.Text = Convert.ToString(m["EvaluatorMidYearComment"]) ?? string.Empty;

                    var txtEvalYearEnd = e.Item.FindControl("txtEvaluatorYearEndComment") as TextBox;
                    if (txtEvalYearEnd != null && string.IsNullOrWhiteSpace(txtEvalYearEnd.Text))
                        txtEvalYearEnd.Text = Convert.ToString(m["EvaluatorYearEndComment"]) ?? string.Empty;

                    // Employee self (read-only display)
                    SetDDL(e.Item, "ddlEmployeeSelfMidYearRating", m.Table.Columns.Contains("SelfMidYearRatingId") ? m["SelfMidYearRatingId"] : DBNull.Value);
                    var txtSelfMid = e.Item.FindControl("txtEmployeeSelfMidYearComment") as TextBox;
                    if (txtSelfMid != null) txtSelfMid.Text = Convert.ToString(m["SelfMidYearComment"]) ?? string.Empty;

                    SetDDL(e.Item, "ddlEmployeeSelfYearEndRating", m.Table.Columns.Contains("SelfYearEndRatingId") ? m["SelfYearEndRatingId"] : DBNull.Value);
                    var txtSelfYear = e.Item.FindControl("txtEmployeeSelfYearEndComment") as TextBox;
                    if (txtSelfYear != null) txtSelfYear.Text = Convert.ToString(m["SelfYearEndComment"]) ?? string.Empty;

                    // Steps are evaluator-controlled via stored self-values + status:
                    // - MidYear is editable when evaluator is expected to rate mid-year.
                    // - YearEnd is editable while actively rating year-end.
                    string status = Convert.ToString(m["ApprovalStatus"]) ?? string.Empty;
                    bool midPending = IsMidYearPending(status);
                    bool yearPending = IsYearEndPending(status);

                    bool selfMidSaved = m.Table.Columns.Contains("SelfMidYearRatingId") && (m["SelfMidYearRatingId"] != DBNull.Value) ||
                                        !string.IsNullOrWhiteSpace(Convert.ToString(m["SelfMidYearComment"]));
                    bool selfYearSaved = m.Table.Columns.Contains("SelfYearEndRatingId") && (m["SelfYearEndRatingId"] != DBNull.Value) ||
                                         !string.IsNullOrWhiteSpace(Convert.ToString(m["SelfYearEndComment"]));
                    bool evalMidSaved = m.Table.Columns.Contains("EvaluatorMidYearRatingId") && (m["EvaluatorMidYearRatingId"] != DBNull.Value) ||
                                        !string.IsNullOrWhiteSpace(Convert.ToString(m["EvaluatorMidYearComment"]));
                    bool evalYearSaved = m.Table.Columns.Contains("EvaluatorYearEndRatingId") && (m["EvaluatorYearEndRatingId"] != DBNull.Value) ||
                                         !string.IsNullOrWhiteSpace(Convert.ToString(m["EvaluatorYearEndComment"]));

                    string normalized = NormalizeStatus(status);
                    bool midSaveFlow = normalized == "midyearsave";
                    bool yearSaveFlow = normalized == "yearendsave";

                    bool midSubmitted = midPending || midSaveFlow || IsMidYearApproved(status) || selfMidSaved;
                    bool yearSubmitted = yearPending || yearSaveFlow || IsYearEndApproved(status) || selfYearSaved;

                    var pnlGoalActions = e.Item.FindControl("pnlGoalActions") as Panel;
                    var btnApprove = e.Item.FindControl("btnApproveGoal") as LinkButton;
                    var btnReject = e.Item.FindControl("btnRejectGoal") as LinkButton;

                    bool actionOn = (NormalizeStatus(status) == "pending" || midPending || yearPending);
                    if (pnlGoalActions != null) pnlGoalActions.Visible = actionOn;

                    if (btnApprove != null)
                    {
                        btnApprove.Text = yearPending ? "Approve Year-End" : (midPending ? "Approve Mid-Year" : "Approve");
                    }
                    if (btnReject != null)
                    {
                        btnReject.Text = "Reject";
                    }

                    var pnlMidEval = e.Item.FindControl("pnlMidYearRatingWrap") as Panel;
                    var pnlYearEval = e.Item.FindControl("pnlYearEndRatingWrap") as Panel;
                    var pnlSelfMid = e.Item.FindControl("pnlSelfMidWrap") as Panel;
                    var pnlSelfYear = e.Item.FindControl("pnlSelfYearWrap") as Panel;
                    var pnlMidReflection = e.Item.FindControl("pnlMidReflectionWrap") as Panel;
                    var pnlYearReflection = e.Item.FindControl("pnlYearReflectionWrap") as Panel;
                    var pnlRatingsSection = e.Item.FindControl("pnlRatingsSection") as Panel;
                    if (pnlRatingsSection != null) pnlRatingsSection.Visible = midSubmitted || yearSubmitted;
                    if (pnlMidEval != null) pnlMidEval.Visible = midSubmitted || yearSubmitted;
                    if (pnlMidReflection != null) pnlMidReflection.Visible = midSubmitted || yearSubmitted;
                    if (pnlSelfMid != null) pnlSelfMid.Visible = midSubmitted || yearSubmitted;
                    if (pnlYearEval != null) pnlYearEval.Visible = midSubmitted || yearSubmitted;
                    if (pnlYearReflection != null) pnlYearReflection.Visible = midSubmitted || yearSubmitted;
                    if (pnlSelfYear != null) pnlSelfYear.Visible = midSubmitted || yearSubmitted;
                    bool editableMid = !selfYearSaved && (midSaveFlow || midPending || IsMidYearApproved(status));

                    var ddlMidEvalFinal = e.Item.FindControl("ddlMidYearRating") as DropDownList;
                    var txtMidReflectionFinal = e.Item.FindControl("txtMidReflection") as TextBox;
                    var ddlYearEvalFinal = e.Item.FindControl("ddlYearEndRating") as DropDownList;
                    var txtYearReflectionFinal = e.Item.FindControl("txtYearReflection") as TextBox;

                    // Evaluator gets fresh editable inputs only at active step:
                    // - Sub stage (yearPending) or mid stage after mid approval/editable mode.
                    if (ddlMidEvalFinal != null) ddlMidEvalFinal.Enabled = editableMid;
                    if (txtMidReflectionFinal != null) txtMidReflectionFinal.Enabled = editableMid;

                    bool editableYear = (yearSaveFlow || yearPending) || (selfYearSaved && !IsYearEndApproved(status));
                    if (ddlYearEvalFinal != null) ddlYearEvalFinal.Enabled = editableYear;
                    if (txtYearReflectionFinal != null) txtYearReflectionFinal.Enabled = editableYear;

                    // Ensure ASP.NET RequiredFieldValidators inside Repeater item are in sync
                    // with which step inputs are actually editable.
                    foreach (var bv in GetAllValidators(e.Item))
                    {
                        var rf = bv as RequiredFieldValidator;
                        if (rf == null) continue;

                        string vc = (rf.ControlToValidate ?? string.Empty).Trim();
                        if (vc.Equals("ddlYearEndRating", StringComparison.OrdinalIgnoreCase) ||
                            vc.Equals("txtYearReflection", StringComparison.OrdinalIgnoreCase))
                        {
                            rf.Enabled = editableYear;
                        }
                        else if (vc.Equals("ddlMidYearRating", StringComparison.OrdinalIgnoreCase) ||
                                 vc.Equals("txtMidReflection", StringComparison.OrdinalIgnoreCase))
                        {
                            rf.Enabled = editableMid;
                        }
                    }

                    // Employee out of this approval/rating window:
                    // hide evaluator rating sections (manager side rating controls are edit candidates).
                    var pnlEvalMid = e.Item.FindControl("pnlEvaluatorMidYear") as Panel;
                    var pnlEvalYear = e.Item.FindControl("pnlEvaluatorYearEnd") as Panel;
                    if (pnlEvalMid != null) pnlEvalMid.Visible = false;
                    if (pnlEvalYear != null) pnlEvalYear.Visible = false;

                    var ddlEvalMid = e.Item.FindControl("ddlEvaluatorMidYearRating") as DropDownList;
                    var txtEvalMid = e.Item.FindControl("txtEvaluatorMidYearComment") as TextBox;
                    var ddlEvalYear = e.Item.FindControl("ddlEvaluatorYearEndRating") as DropDownList;
                    var txtEvalYear = e.Item.FindControl("txtEvaluatorYearEndComment") as TextBox;

                    if (ddlEvalMid != null) ddlEvalMid.Enabled = editableMid;
                    if (txtEvalMid != null) txtEvalMid.Enabled = editableMid;
                    if (ddlEvalYear != null) ddlEvalYear.Enabled = editableYear;
                    if (txtEvalYear != null) txtEvalYear.Enabled = editableYear;
                }
            }

            // Fill rest values
            SetLabel(e.Item, "lblSuccessFactor", drv["SuccessFactor"]);
            SetLabel(e.Item, "lblMidReflection", drv["MidYearReflection"]);
            SetLabel(e.Item, "lblYearReflection", drv["YearEndReflection"]);
            SetLabel(e.Item, "lblSmartGoal", drv["SmartGoalDescription"]);
            SetLabel(e.Item, "lblImportance", drv["Importance"]);
            SetLabel(e.Item, "lblActions", drv["Actions"]);
            SetLabel(e.Item, "lblTimeline", drv["Timeline"]);
            SetLabel(e.Item, "lblMeasurement", drv["Measurement"]);
            SetLabel(e.Item, "lblResources", drv["Resources"]);

            // Editable fields: prefill from evaluator comments
            SetText(e.Item, "txtMidReflection", drv.Row.Table.Columns.Contains("EvaluatorMidYearComment") ? drv["EvaluatorMidYearComment"] : DBNull.Value);
            SetText(e.Item, "txtYearReflection", drv.Row.Table.Columns.Contains("EvaluatorYearEndComment") ? drv["EvaluatorYearEndComment"] : DBNull.Value);
        }

        /// <summary>
        /// Recursively collects all ASP.NET validator controls under <paramref name="root"/>
        /// (needed to sync repeater item validators with the editable rating inputs).
        /// </summary>
        private static System.Collections.Generic.IEnumerable<BaseValidator> GetAllValidators(Control root)
        {
            if (root == null) yield break;
            var bv = root as BaseValidator;
            if (bv != null) yield return bv;
            foreach (Control child in root.Controls)
            {
                foreach (var v in GetAllValidators(child))
                    yield return v;
            }
        }
        protected void rptGoals_ItemCommand(object sender, RepeaterCommandEventArgs e)
        {
            if (e.CommandName != "ApproveGoal" && e.CommandName != "RejectGoal") return;

            try
            {
                long employeeGoalId;
                if (!long.TryParse(Convert.ToString(e.CommandArgument), out employeeGoalId) || employeeGoalId <= 0)
                    return;

                // Keep the same goal tab active after postback (same as manage UX)
                HiddenField hfGoalNumber = e.Item.FindControl("hfGoalNumber") as HiddenField;
                if (hfGoalNumber != null && !string.IsNullOrWhiteSpace(hfGoalNumber.Value))
                    hfActiveGoal.Value = hfGoalNumber.Value;

                DataRow gm = GetEmployeeGoalById(employeeGoalId);
                if (gm == null) return;

                string currentStatus = Convert.ToString(gm["ApprovalStatus"]) ?? string.Empty;
                bool isMidPending = IsMidYearPending(currentStatus);
                bool isYearPending = IsYearEndPending(currentStatus);

                if (e.CommandName == "RejectGoal")
                {
                    // Status-only explicit reject (does not change manager ratings)
                    UpdateApprovalStatusOnly(employeeGoalId, "Rejected");
                    BindGoals();
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "rej", "toastr.warning('Goal rejected successfully');", true);
                    return;
                }

                // APPROVE
                if (isMidPending)
                {
                    int? ratingId = GetDDLValue(e.Item.FindControl("ddlMidYearRating") as DropDownList);
                    string comment = Convert.ToString(GetTextValue(e.Item, "txtMidReflection")); // reuse reflection as comment box
                    UpdateEvaluatorRating(employeeGoalId, isMidYear: true, ratingId, comment, newStatus: "MidYearApproved");
                    BindGoals();
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "midok", "toastr.success('Mid-Year evaluation approved');", true);
                    return;
                }

                if (isYearPending)
                {
                    int? ratingId = GetDDLValue(e.Item.FindControl("ddlYearEndRating") as DropDownList);
                    string comment = Convert.ToString(GetTextValue(e.Item, "txtYearReflection")); // reuse reflection as comment box
                    UpdateEvaluatorRating(employeeGoalId, isMidYear: false, ratingId, comment, newStatus: "completed");
                    BindGoals();
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "yearok", "toastr.success('Year-End evaluation completed');", true);
                    return;
                }

                // Fallback: no active evaluation flags => just approve status
                if (NormalizeStatus(currentStatus) == "pending")
                {
                    UpdateApprovalStatusOnly(employeeGoalId, "Approved");
                    BindGoals();
                    System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "app", "toastr.success('Goal approved successfully');", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "err",
                    "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        private void SetLabel(RepeaterItem item, string id, object value)
        {
            var lbl = item.FindControl(id) as Label;
            if (lbl != null && value != DBNull.Value)
                lbl.Text = Server.HtmlEncode(value.ToString()).Replace("\n", "<br />");
        }

        private void BindDDL(RepeaterItem item, string ddlId, string sql, string textField, string valueField)
        {
            var ddl = item.FindControl(ddlId) as DropDownList;
            if (ddl == null) return;

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                con.Open();
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    ddl.DataSource = rdr;
                    ddl.DataTextField = textField;
                    ddl.DataValueField = valueField;
                    ddl.DataBind();
                }
            }
            ddl.Items.Insert(0, new ListItem("-- Select --", ""));
        }

        protected void btnApprove_Click(object sender, EventArgs e)
        {
            try
            {
                BulkUpdateGoalGroupStatus("Approved", null);

                var mail = new Classes.SendMail();
                mail.GoalApprovedMail(
                    txtEmployeeName.Text,
                    "Goal Submission Approved",
                    hdnEmail.Value,
                    Server.MapPath("~/Template/"),
                    "Goal Submission"
                );

                BindGoals();

                string script = @"
            toastr.success('All goals approved successfully');
            setTimeout(function () {
                window.location.href = '/Evaluation/EmployeeGoalsDetail.aspx';
            }, 1000);
        ";

                System.Web.UI.ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "rejectRedirect",
                    script,
                    true);

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "err",
                    "toastr.error('Something went wrong');", true);
            }
        }

        protected void btnSubmitEvaluation_Click(object sender, EventArgs e)
        {
            try
            {
                SaveOrSubmitEvaluation(isSubmit: true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "submitErr",
                    "toastr.error('Something went wrong');", true);
            }
        }

        protected void btnSaveEvaluation_Click(object sender, EventArgs e)
        {
            try
            {
                SaveOrSubmitEvaluation(isSubmit: false);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "saveEvalErr",
                    "toastr.error('Something went wrong');", true);
            }
        }

        private void SaveOrSubmitEvaluation(bool isSubmit)
        {
            // PRIORITY: if YearEnd is pending/in-edit for ANY goal, all Save/Submit actions must save Year-End ratings/comments.
            bool phaseIsYearEnd = false;
            foreach (RepeaterItem it in rptGoals.Items)
            {
                int gn = GetGoalNumberFromItem(it);
                if (gn <= 0) continue;

                long employeeGoalId = GetEmployeeGoalIdFromItem(it);
                if (employeeGoalId <= 0) continue;

                DataRow gm = GetEmployeeGoalById(employeeGoalId);
                if (gm == null) continue;

                string status = Convert.ToString(gm["ApprovalStatus"]) ?? string.Empty;
                bool yearPending = IsYearEndPending(status);
                bool selfYearSaved = (gm.Table.Columns.Contains("SelfYearEndRatingId") && gm["SelfYearEndRatingId"] != DBNull.Value) ||
                                     !string.IsNullOrWhiteSpace(Convert.ToString(gm["SelfYearEndComment"]));
                bool evalYearSaved = (gm.Table.Columns.Contains("EvaluatorYearEndRatingId") && gm["EvaluatorYearEndRatingId"] != DBNull.Value) ||
                                     !string.IsNullOrWhiteSpace(Convert.ToString(gm["EvaluatorYearEndComment"]));
                if (yearPending || selfYearSaved)
                {
                    phaseIsYearEnd = true;
                    break;
                }
            }

            string draftStatus = phaseIsYearEnd ? "YearEndSave" : "MidYearSave";
            string submitStatus = phaseIsYearEnd ? "completed" : "MidYearApproved";

            int validatedSelected = 0;
            var updateItems = new System.Collections.Generic.List<Tuple<long, int?, string, string, bool>>();
            foreach (RepeaterItem item in rptGoals.Items)
            {
                int goalNumber = GetGoalNumberFromItem(item);
                if (goalNumber <= 0) continue;

                long employeeGoalId = GetEmployeeGoalIdFromItem(item);
                if (employeeGoalId <= 0) continue;

                DataRow gm = GetEmployeeGoalById(employeeGoalId);
                string itemStatus = gm != null ? (Convert.ToString(gm["ApprovalStatus"]) ?? string.Empty) : string.Empty;
                bool itemSelfYearSaved = gm != null &&
                                         ((gm.Table.Columns.Contains("SelfYearEndRatingId") && gm["SelfYearEndRatingId"] != DBNull.Value) ||
                                          !string.IsNullOrWhiteSpace(Convert.ToString(gm["SelfYearEndComment"])));

                int? ratingId;
                string comment;

                if (phaseIsYearEnd)
                {
                    ratingId = GetDDLValue(item.FindControl("ddlYearEndRating") as DropDownList);
                    comment = Convert.ToString(GetTextValue(item, "txtYearReflection"));

                    if (ratingId.HasValue && ratingId.Value > 0 && !string.IsNullOrWhiteSpace(comment))
                        validatedSelected++;
                }
                else
                {
                    ratingId = GetDDLValue(item.FindControl("ddlMidYearRating") as DropDownList);
                    comment = Convert.ToString(GetTextValue(item, "txtMidReflection"));

                    if (ratingId.HasValue && ratingId.Value > 0)
                        validatedSelected++;
                }

                updateItems.Add(Tuple.Create(employeeGoalId, ratingId, comment, itemStatus, itemSelfYearSaved));
            }

            bool allFilled = (validatedSelected == updateItems.Count);

            // If user submits but not all are filled, still save as draft.
            string targetStatus = isSubmit && allFilled ? submitStatus : draftStatus;

            foreach (var u in updateItems)
            {
                string updateTargetStatus = targetStatus;

                // legacy/stale Mid-year data: keep mid-year evaluation UI in non-edit mode
                // after self-year submit; do not edit DB back into MidYear.
                if (!phaseIsYearEnd && IsMidYearApproved(u.Item4) && !u.Item5)
                {
                    updateTargetStatus = "MidYearApproved";
                }

                // For save: preserve an already approved year-end state.
                if (!isSubmit && phaseIsYearEnd && IsYearEndApproved(u.Item4))
                {
                    updateTargetStatus = u.Item4;
                }

                int rows = UpdateEvaluatorRating(u.Item1, !phaseIsYearEnd, u.Item2, u.Item3, updateTargetStatus);
                if (rows == 0)
                    throw new InvalidOperationException($"No rows updated for EmployeeGoalId={u.Item1}. Ensure the page is bound to evaluator rows.");
            }

            if (isSubmit && !allFilled)
            {
                // Re-bind so the UI re-renders based on the latest DB values/statuses.
                BindGoals();
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "evalDraftWarn",
                    "toastr.warning('Please rate all  goals before submitting. Your changes were saved as draft.');", true);
                return;
            }

            BindGoals();
            System.Web.UI.ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "evalSaveOk",
                isSubmit
                    ? @"toastr.success('Evaluation submitted successfully');
                        try {
                          // Lock stage inputs/buttons after successful submit (UI-only; DB already updated)
                          var root = document.querySelector('.goal-card') || document;
                          root.querySelectorAll('input, select, textarea, button').forEach(function(el){
                            if (el && el.id && el.id.indexOf('btnReject') !== -1) return;
                            if (el && el.id && el.id.indexOf('btnApprove') !== -1) return;
                            el.disabled = true;
                          });
                        } catch(e) {}
                        setTimeout(function(){ window.location.href = '/Evaluation/EmployeeGoalsDetail.aspx'; }, 900);"
                    : "toastr.success('Evaluation saved successfully');",
                true);
        }

        private static int GetGoalNumberFromItem(RepeaterItem item)
        {
            HiddenField hf = item.FindControl("hfGoalNumber") as HiddenField;
            if (hf == null || string.IsNullOrWhiteSpace(hf.Value)) return 0;
            int val;
            return int.TryParse(hf.Value, out val) ? val : 0;
        }

        private static long GetEmployeeGoalIdFromItem(RepeaterItem item)
        {
            HiddenField hf = item.FindControl("hfEmployeeGoalId") as HiddenField;
            if (hf == null || string.IsNullOrWhiteSpace(hf.Value)) return 0;
            long val;
            return long.TryParse(hf.Value, out val) ? val : 0;
        }

        private long GetEvaluatorCopyGoalId(int goalNumber)
        {
            int evaluatorId = QManagerId > 0 ? QManagerId : CurrentUserId;
            const string q = @"
 SELECT TOP 1 EmployeeGoalId
 FROM dbo.EmployeeGoals
 WHERE UserId = @UserId
   AND GoalYear = @GoalYear
   AND GoalNo = @GoalNo
   AND GoalNumber = @GoalNumber
   AND (@EvaluatorId IS NULL OR ManagerId = @EvaluatorId OR EvaluatorId = @EvaluatorId)
   AND ParentEmployeeGoalId IS NOT NULL
 ORDER BY ActionOn DESC, EmployeeGoalId DESC;";

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(q, con))
            {
                cmd.Parameters.AddWithValue("@UserId", QUserId);
                cmd.Parameters.AddWithValue("@GoalYear", QGoalYear);
                cmd.Parameters.AddWithValue("@GoalNo", QGoalNo);
                cmd.Parameters.AddWithValue("@GoalNumber", goalNumber);
                cmd.Parameters.AddWithValue("@EvaluatorId", evaluatorId > 0 ? (object)evaluatorId : DBNull.Value);
                con.Open();
                var scalar = cmd.ExecuteScalar();
                return scalar == null || scalar == DBNull.Value ? 0 : Convert.ToInt64(scalar);
            }
        }

        protected void btnReject_Click(object sender, EventArgs e)
        {
            try
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "openRejectModal",
                    "showRejectModal();",
                    true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "err",
                    "toastr.error('Something went wrong');", true);
            }
        }
        protected void btnConfirmReject_Click(object sender, EventArgs e)
        {
            try
            {
                string remarks = (txtRejectionComment.Text ?? string.Empty).Trim();

                if (string.IsNullOrWhiteSpace(remarks))
                {
                    System.Web.UI.ScriptManager.RegisterStartupScript(
                        this, GetType(), "rejReq", 
                        "toastr.error('Rejection comment is required');showRejectModal();", true);
                    return;
                }

                // PRIORITY: If any goal is pending at Mid-Year OR Year-End checkpoint,
                // status should be 'Rejected' regardless of which stage we're rejecting.
                BulkUpdateGoalGroupStatus("Rejected", remarks);

                var mail = new Classes.SendMail();
                mail.GoalRejectmail(
                    txtEmployeeName.Text,
                    "Goal Submission Rejected",
                    hdnEmail.Value,
                    Server.MapPath("~/Template/"),
                    "Goal Submission"
                );

                BindGoals();

                string script = @"
                    hideRejectModal();
                    toastr.warning('Goals rejected successfully');
                    setTimeout(function () {
                        window.location.href = '/Evaluation/EmployeeGoalsDetail.aspx';
                    }, 1000);
                ";

                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "rejDone", script, true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "rejErr",
                    "toastr.error('Something went wrong');$('#rejectModal').modal('hide');", true);
            }
        }
        private void BulkUpdateGoalGroupStatus(string newStatus, string rejectionComment)
        {
            int userId = QUserId;
            int year = QGoalYear;
            int goalNo = QGoalNo;
            int evaluatorId = QManagerId > 0 ? QManagerId : CurrentUserId;

            if (userId <= 0 || year <= 0 || goalNo <= 0)
                throw new InvalidOperationException("Missing goal context for bulk update.");

            const string q = @"
UPDATE dbo.EmployeeGoals
SET
    ApprovalStatus = @ApprovalStatus,
    RejectionComment = CASE WHEN @ApprovalStatus = 'Rejected' THEN @RejectionComment ELSE NULL END,
    ActionBy = @ActionBy,
    ActionOn = GETDATE(),
    ModifiedBy = @ActionBy,
    ModifiedOn = GETDATE()
WHERE UserId = @UserId
  AND GoalYear = @GoalYear
  AND GoalNo = @GoalNo
  AND COALESCE(ManagerId, EvaluatorId) = @EvaluatorId;";

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(q, con))
            {
                cmd.Parameters.AddWithValue("@ApprovalStatus", newStatus);
                cmd.Parameters.AddWithValue("@RejectionComment", (object)rejectionComment ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ActionBy", CurrentUserId);
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@GoalYear", year);
                cmd.Parameters.AddWithValue("@GoalNo", goalNo);
                cmd.Parameters.AddWithValue("@EvaluatorId", evaluatorId);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private string GetEmployeeGoalStatus(long employeeGoalId)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand("SELECT ApprovalStatus FROM dbo.EmployeeGoals WHERE EmployeeGoalId = @Id", con))
            {
                cmd.Parameters.AddWithValue("@Id", employeeGoalId);
                con.Open();
                object o = cmd.ExecuteScalar();
                return Convert.ToString(o) ?? string.Empty;
            }
        }

        protected void btnApproveMidYear_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hfEmployeeGoalId = item.FindControl("hfEmployeeGoalId") as HiddenField;
                    if (hfEmployeeGoalId == null || string.IsNullOrWhiteSpace(hfEmployeeGoalId.Value)) continue;

                    long employeeGoalId = Convert.ToInt64(hfEmployeeGoalId.Value);
                    string currentStatus = GetEmployeeGoalStatus(employeeGoalId);

                    if (!IsMidYearPending(currentStatus)) continue;

                    int? ratingId = GetDDLValue(item.FindControl("ddlEvaluatorMidYearRating") as DropDownList);
                    string comment = (item.FindControl("txtEvaluatorMidYearComment") as TextBox)?.Text?.Trim();

                    UpdateEvaluatorRating(employeeGoalId, isMidYear: true, ratingId, comment, newStatus: "MidYearApproved");
                }

                BindGoals();
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "midOk", "toastr.success('Mid-year evaluation approved successfully');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "midErr", "toastr.error('Something went wrong');", true);
            }
        }

        protected void btnApproveYearEnd_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hfEmployeeGoalId = item.FindControl("hfEmployeeGoalId") as HiddenField;
                    if (hfEmployeeGoalId == null || string.IsNullOrWhiteSpace(hfEmployeeGoalId.Value)) continue;

                    long employeeGoalId = Convert.ToInt64(hfEmployeeGoalId.Value);
                    string currentStatus = GetEmployeeGoalStatus(employeeGoalId);

                    if (!IsYearEndPending(currentStatus)) continue;

                    int? ratingId = GetDDLValue(item.FindControl("ddlEvaluatorYearEndRating") as DropDownList);
                    string comment = (item.FindControl("txtEvaluatorYearEndComment") as TextBox)?.Text?.Trim();

                    UpdateEvaluatorRating(employeeGoalId, isMidYear: false, ratingId, comment, newStatus: "completed");
                }

                BindGoals();
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "yrOk", "toastr.success('Year-end evaluation approved successfully');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "yrErr", "toastr.error('Something went wrong');", true);
            }
        }
        private DataRow GetEmployeeGoalById(long employeeGoalId)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand("SELECT TOP 1 * FROM dbo.EmployeeGoals WHERE EmployeeGoalId = @Id", con))
            {
                cmd.Parameters.AddWithValue("@Id", employeeGoalId);
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                }
            }
        }

        private int GetApprovalContextManagerId(int userId, int goalYear, int goalNo)
        {
            const string q = @"
SELECT TOP 1 COALESCE(g.ManagerId, g.EvaluatorId) AS ManagerId
FROM dbo.EmployeeGoals g
WHERE g.UserId = @UserId
  AND g.GoalYear = @GoalYear
  AND g.GoalNo = @GoalNo
  AND g.ParentEmployeeGoalId IS NOT NULL
  AND COALESCE(g.ManagerId, g.EvaluatorId) IS NOT NULL
ORDER BY g.GoalNumber, g.ActionOn DESC, g.EmployeeGoalId DESC;";

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(q, con))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@GoalYear", goalYear);
                cmd.Parameters.AddWithValue("@GoalNo", goalNo);
                con.Open();
                object scalar = cmd.ExecuteScalar();
                return scalar == null || scalar == DBNull.Value ? 0 : Convert.ToInt32(scalar);
            }
        }

        /// <summary>
        /// Keeps an update of one goal row (by the EmployeeGoalId the page posts) to the goal set and
        /// evaluator the page was opened for, as BulkUpdateGoalGroupStatus does for a whole set.
        /// </summary>
        private const string OpenedSetFilter = @"
  AND UserId = @UserId
  AND GoalYear = @GoalYear
  AND GoalNo = @GoalNo
  AND COALESCE(ManagerId, EvaluatorId) = @EvaluatorId";

        private void AddOpenedSetParameters(SqlCommand cmd)
        {
            cmd.Parameters.AddWithValue("@UserId", QUserId);
            cmd.Parameters.AddWithValue("@GoalYear", QGoalYear);
            cmd.Parameters.AddWithValue("@GoalNo", QGoalNo);
            cmd.Parameters.AddWithValue("@EvaluatorId", QManagerId > 0 ? QManagerId : CurrentUserId);
        }

        private void UpdateApprovalStatusOnly(long employeeGoalId, string newStatus)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET ApprovalStatus = @Status,
    ActionBy = @ActionBy,
    ActionOn = GETDATE()
WHERE EmployeeGoalId = @EmployeeGoalId" + OpenedSetFilter + ";", con))
            {
                cmd.Parameters.AddWithValue("@Status", newStatus);
                cmd.Parameters.AddWithValue("@ActionBy", CurrentUserId);
                cmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                AddOpenedSetParameters(cmd);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private int UpdateEvaluatorRating(long employeeGoalId, bool isMidYear, int? ratingId, string comment, string newStatus)
        {
            string ratingSql = isMidYear
                ? "EvaluatorMidYearRatingId = @RatingId, EvaluatorMidYearComment = @Comment"
                : "EvaluatorYearEndRatingId = @RatingId, EvaluatorYearEndComment = @Comment";

            string sql = $@"
UPDATE dbo.EmployeeGoals
SET {ratingSql},
    ApprovalStatus = @Status,
    ActionBy = @ActionBy,
    ActionOn = GETDATE()
WHERE EmployeeGoalId = @EmployeeGoalId{OpenedSetFilter};";

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@RatingId", (object)ratingId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Comment", string.IsNullOrWhiteSpace(comment) ? (object)DBNull.Value : comment);
                cmd.Parameters.AddWithValue("@Status", newStatus);
                cmd.Parameters.AddWithValue("@ActionBy", CurrentUserId);
                cmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                AddOpenedSetParameters(cmd);
                con.Open();
                return cmd.ExecuteNonQuery();
            }
        }
        private static string NormalizeStatus(string status)
        {
            if (string.IsNullOrWhiteSpace(status)) return string.Empty;
            // Strip non-letter/digit chars and lower-case => "Mid-Year Pending" -> "midyearpending"
            char[] filtered = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(status, char.IsLetterOrDigit));
            return new string(filtered).ToLowerInvariant();
        }

        private static bool IsMidYearPending(string status)
        {
            string s = NormalizeStatus(status);
            return s == "midyearpending" || (s.Contains("midyear") && s.Contains("pending"));
        }

        private static bool IsMidYearApproved(string status)
        {
            string s = NormalizeStatus(status);
            return s == "midyearapproved" || (s.Contains("midyear") && s.Contains("approved"));
        }

        private static bool IsYearEndPending(string status)
        {
            string s = NormalizeStatus(status);
            return s == "yearendpending" || (s.Contains("yearend") && s.Contains("pending"));
        }

        private static bool IsYearEndApproved(string status)
        {
            string s = NormalizeStatus(status);
            return s == "yearendapproved" || s == "completed" || (s.Contains("yearend") && s.Contains("approved"));
        }

        private void SaveGoal(RepeaterItem item, int goalNumber)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_SaveEmployeeGoal", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserId", QUserId);
                cmd.Parameters.AddWithValue("@GoalYear", QGoalYear);
                cmd.Parameters.AddWithValue("@GoalNumber", goalNumber);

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

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private object GetDDLValue(RepeaterItem item, string id)
        {
            var ddl = item.FindControl(id) as DropDownList;
            if (ddl == null) return DBNull.Value;
            return string.IsNullOrWhiteSpace(ddl.SelectedValue) ? (object)DBNull.Value : Convert.ToInt32(ddl.SelectedValue);
        }

        private int? GetDDLValue(DropDownList ddl)
        {
            if (ddl == null || string.IsNullOrWhiteSpace(ddl.SelectedValue)) return null;
            int val;
            return int.TryParse(ddl.SelectedValue, out val) ? (int?)val : null;
        }

        private object GetTextValue(RepeaterItem item, string id)
        {
            var txt = item.FindControl(id) as TextBox;
            if (txt == null) return DBNull.Value;
            return string.IsNullOrWhiteSpace(txt.Text) ? (object)DBNull.Value : txt.Text.Trim();
        }

        private void SetDDL(RepeaterItem item, string ddlId, object value)
        {
            var ddl = item.FindControl(ddlId) as DropDownList;
            if (ddl == null) return;

            if (value == null || value == DBNull.Value) return;

            string selected = value.ToString();
            if (ddl.Items.FindByValue(selected) != null)
                ddl.SelectedValue = selected;
        }

        private void SetText(RepeaterItem item, string txtId, object value)
        {
            var txt = item.FindControl(txtId) as TextBox;
            if (txt == null) return;
            txt.Text = (value == null || value == DBNull.Value) ? "" : value.ToString();
        }

        private int SelectedYear
        {
            get
            {
                int y;
                if (int.TryParse(Request.QueryString["GoalYear"], out y))
                    return y;
                return DateTime.Now.Year;
            }
        }

        public void PagloadFunctionCall()
        {

            string username = Convert.ToString(Request.QueryString["UserName"]) ?? string.Empty;
            if (string.IsNullOrWhiteSpace(username))
            {
                return;
            }
            // USER FIRST (needed for emails and header)
            DataTable dt;
            try
            {
                dt = _UserClass.LogSecureUser(username);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "errUser", "toastr.error('Unable to load user info.');", true);
                return;
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "noUser", "toastr.error('User not found.');", true);
                return;
            }
            if (dt.Rows.Count > 0)
            {
                txtEmployeeName.Text = username;
                txtFullTimeHireDate.Text = dt.Rows[0]["HiringDate"] != DBNull.Value ? Convert.ToDateTime(dt.Rows[0]["HiringDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty;
                txtLastPromotionDate.Text = dt.Rows[0]["lastPromotionDate"] != DBNull.Value ? Convert.ToDateTime(dt.Rows[0]["lastPromotionDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty;
                txtPosition.Text = Convert.ToString(dt.Rows[0]["JobTitle"]);
                hdnEmail.Value = Convert.ToString(dt.Rows[0]["Email"]);
            }
            try
            {
                BindReviewYears();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "errYears", "toastr.error('Unable to load review years.');", true);
            }
            try
            {
                BindGoals();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                System.Web.UI.ScriptManager.RegisterStartupScript(this, GetType(), "errGoals", "toastr.error('Unable to load goals.');", true);
            }
            try
            {
                FillManagerEvaluator();
            }
            catch { }

            try
            {
                LoadUserManagers();
            }
            catch { }
            hfActiveGoal.Value = "1";
        }
        private void BindReviewYears()
        {
            ddlReviewYear.Items.Clear();
            int currentYear = DateTime.Now.Year;
            for (int year = currentYear; year <= currentYear + 5; year++)
            {
                ddlReviewYear.Items.Add(new ListItem(year.ToString(), year.ToString()));
            }
            ddlReviewYear.SelectedValue = Convert.ToString(SelectedYear);
        }
        private void FillManagerEvaluator()
        {
            DataTable dsManager = _CommonClass.GetManagerUsersDDL().Tables[0];
            _FillControls.FillListBoxMulti(ddlManager, dsManager, "Name", "Id", true);
        }
        private void LoadUserManagers()
        {
            ddlManager.ClearSelection();
            try
            {
                DataSet ds = _evaluatorClass.GetvaluatorManagerByUserId(QUserId, SelectedYear);
                DataTable managers = ds.Tables[0];
                var managerIds = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (DataRow row in managers.Rows)
                {
                    managerIds.Add(Convert.ToString(row["ManagerId"]) ?? string.Empty);
                }
                foreach (ListItem i in ddlManager.Items)
                {
                    i.Selected = managerIds.Contains(i.Value);
                }
            }
            catch
            {
            }
        }

        protected void cvManager_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = ddlManager.Items.Cast<ListItem>().Any(i => i.Selected);
        }
    }
}
