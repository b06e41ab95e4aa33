/*
 * Lets the signed-in user fill in a set of goals for a review year, choose the managers who will
 * evaluate them, and save or submit the set. A set is identified by EditingGoalNo. On first load
 * it comes from the GoalNo query value or from GetNextGoalNo, and ViewState carries it across
 * postbacks; each goal inside the set has its own GoalNumber. BindGoals loads the set through
 * sp_GetEmployeeGoals into two repeaters, and rptGoals_ItemDataBound fills each goal's dropdowns
 * and text boxes. The add and delete handlers first write every non-empty goal through SaveGoal,
 * then run their own stored procedure and rebind; the save handler instead creates evaluation rows
 * per goal and, on submit, emails managers. When a GoalYear query value is present, BindRatings
 * groups existing ratings by manager name for rptManagers.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using static System.Linq.Enumerable;

namespace ElreDor.Evaluation
{
    public partial class EmployeeGoals : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        /// <summary>
        /// Used for manager lists, saved evaluator managers and evaluation rows, while
        /// _EvaluationClass below handles goal set numbers and ratings.
        /// </summary>
        EvaluationUser _evaluatorClass = new EvaluationUser();
        EvaluationUser _EvaluationClass = new EvaluationUser();
        Common _CommonClass = new Common();
        private readonly UserClass _userClass = new UserClass();
        /// <summary>
        /// Set by SaveGoal from the stored procedure's output parameter and reset to 0 at the start
        /// of each save. It is a plain field, so it holds only within one request.
        /// </summary>
        private long employeeGoalId;
        SendMail _SendMail = new SendMail();
        private int CurrentUserId => Convert.ToInt32(SessionState._User.UserId);
        /// <summary>
        /// Fetched on every access; each database call opens its own connection with it.
        /// </summary>
        private string CS => DbConfig.GetConnectionString();

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs on postbacks too, so the client flag always follows the current Status
                // query value.
                hfIsViewMode.Value = IsViewMode ? "1" : "0";

                // First load only; on postbacks the set number comes back from ViewState and the
                // controls restore their own state.
                if (!IsPostBack)
                {
                    // Initialize Goal No
                    int goalNoFromQuery;
                    // A numeric GoalNo opens an existing set; a missing or non-numeric value takes
                    // the else branch and starts a new set for SelectedYear.
                    if (int.TryParse(Request.QueryString["GoalNo"], out goalNoFromQuery))
                    {
                        EditingGoalNo = goalNoFromQuery;
                    }
                    else
                    {
                        // New goal set
                        EditingGoalNo = _EvaluationClass.GetNextGoalNo(CurrentUserId, SelectedYear);
                    }

                    // 🔥 Persist it in ViewState so it survives postbacks
                    ViewState["GoalNo"] = EditingGoalNo;

                    // Load page data (dropdowns, profile, etc.)
                    PagloadFunctionCall();

                    // GoalYear marks a set opened for review, so only then is the ratings box
                    // shown and filled. SelectedYear also reads this same query value.
                    if (!string.IsNullOrEmpty(Request.QueryString["GoalYear"]))
                    {
                        divBox.Visible = true;

                        // Load existing/previous ratings for Current goal
                        BindRatings();
                    }
                    else
                    {
                        divBox.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures during first load are logged and shown as a toast instead of an error
                // page.
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        /// <summary>
        /// Order matters. BindReviewYears must fill the year list before BindGoals selects
        /// SelectedYear in it, and FillManagerEvaluator must fill the manager list before
        /// BindRatings, called after this in Page_Load, marks entries as selected.
        /// </summary>
        public void PagloadFunctionCall()
        {
            txtEmployeeName.Text = SessionState._User.UserName;
            txtFullTimeHireDate.Text = SessionState._User.HiringDate;
            txtLastPromotionDate.Text = SessionState._User.lastPromotionDate;
            txtPosition.Text = SessionState._User.Position;

            BindReviewYears();
            BindGoals();
            FillManagerEvaluator();
            // Tab 1 starts active. btnSave_Click picks its validation group from this value, and
            // btnAddGoal_Click moves it to the new goal.
            hfActiveGoal.Value = "1";
        }
        /// <summary>
        /// Emits a jQuery startup script that shows the tab whose href is "#goal" plus the
        /// hfActiveGoal number. A value of "3" shows #goal3; a non-numeric value falls back to tab
        /// 1.
        /// </summary>
        private void RestoreActiveTab()
        {
            int active;
            if (!int.TryParse(hfActiveGoal.Value, out active))
                active = 1;

            string script = $@"
        $(function(){{
            $('#settingsTabs a[href=""#goal{active}""]').tab('show');
        }});";

            ScriptManager.RegisterStartupScript(this, GetType(), "restoreTab", script, true);
        }
        private void FillManagerEvaluator()
        {
            // The first table of the manager dataset fills the multi-select list, with Name as
            // text and Id as value.
            DataTable dt = _CommonClass.GetManagerUsersDDL().Tables[0];
            _FillControls.FillListBoxMulti(ddlManager, dt, "Name", "Id", true);
        }
        /// <summary>
        /// Clears the list first, so only managers saved for this user and SelectedYear end up
        /// selected. Matching compares ManagerId as a string with each item's Value.
        /// </summary>
        private void LoadUserManagers()
        {
            ddlManager.ClearSelection();

            // Get saved managers for this user
            DataTable saved = _evaluatorClass.GetvaluatorManagerByUserId(Convert.ToInt32(SessionState._User.UserId),SelectedYear).Tables[0];
            List<string> savedManagerIds = new List<string>();
            // Select saved managers
            foreach (DataRow row in saved.Rows)
            {
                savedManagerIds.Add(row["ManagerId"].ToString());
            }
            foreach (ListItem item in ddlManager.Items)
            {
                if (savedManagerIds.Contains(item.Value))
                {
                    item.Selected = true;
                }
            }
        }
        /// <summary>
        /// Both repeaters bind to the same table, so tab headers and goal panels line up one per
        /// row. It also reselects the year in the list, which matters when SelectedYear came from
        /// the query string.
        /// </summary>
        void BindGoals()
        {
            try
            {
                int reviewYear = SelectedYear;
                // FindByValue returns null when the year is not listed, for example a GoalYear
                // outside the six listed years or 0. The current selection then stays unchanged.
                var yearItem = ddlReviewYear.Items.FindByValue(reviewYear.ToString());
                if (yearItem != null)
                {
                    ddlReviewYear.ClearSelection();
                    yearItem.Selected = true;
                }

                DataTable dt = GetEmployeeGoals(
                    CurrentUserId,
                    SelectedYear,
                    EditingGoalNo);

                if (dt.Rows.Count > 0)
                {
                 string approvalStatus = Convert.ToString(dt.Rows[0]["ApprovalStatus"]);
                }

                rptGoals.DataSource = dt;
                rptGoals.DataBind();
                rptGoalTabs.DataSource = dt;
                rptGoalTabs.DataBind();
            }
            catch (Exception ex)
            {
                // The error is logged and shown as a toast; the repeaters keep whatever they were
                // bound to before.
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('Something went wrong');", true);
            }
        }
        /// <summary>
        /// A null goalNo is sent as DBNull, and the stored procedure decides what that filters.
        /// SqlDataAdapter.Fill opens and closes the connection itself, so no explicit Open is
        /// needed.
        /// </summary>
        private DataTable GetEmployeeGoals(
    int userId,
    int year,
    int? goalNo = null)
        {
            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand("dbo.sp_GetEmployeeGoals", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@GoalYear", year);

                // 👇 Filter by specific goal set (Goal No) if available
                cmd.Parameters.AddWithValue("@GoalNo", goalNo.HasValue ? (object)goalNo.Value : DBNull.Value);


                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }
    

        // BIND DROPDOWNS FROM DB
        void BindDDL(RepeaterItem item, string ddlId, string sql, string textField, string valueField)
        {
            // Finds the dropdown inside one repeater row; a row without that control is skipped
            // silently.
            DropDownList ddl = item.FindControl(ddlId) as DropDownList;
            if (ddl == null) return;

            using (SqlConnection con = new SqlConnection(CS))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                con.Open();
                // The list binds straight from the data reader, so DataBind must finish inside
                // this using block while the reader is still open.
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    ddl.DataSource = dr;
                    ddl.DataTextField = textField;
                    ddl.DataValueField = valueField;
                    ddl.DataBind();
                }
            }

            // Inserted after DataBind because DataBind replaces the items. Its empty value is what
            // GetDDLValue turns into DBNull.
            ddl.Items.Insert(0, new ListItem("-- Select --", ""));
        }


        /// <summary>
        /// Lists six years after the placeholder: for a current year Y, the entries run from Y to
        /// Y+5.
        /// </summary>
        void BindReviewYears()
        {
            ddlReviewYear.Items.Clear();
            ddlReviewYear.Items.Add(new ListItem("-- Please select --", ""));

            int currentYear = DateTime.Now.Year;

            for (int year = currentYear; year <= currentYear + 5; year++)
            {
                ddlReviewYear.Items.Add(new ListItem(year.ToString(), year.ToString()));
            }

            // With the placeholder selected, SelectedYear returns 0 until the user picks a year,
            // unless GoalYear is in the query string.
            ddlReviewYear.SelectedIndex = 0;
        }

        private void BindRatings()
        {
            try
            {
                int userId = Convert.ToInt32(SessionState._User.UserId);
                int? reviewYear = SelectedYear;

                // use current goalNo for this employee+year
                int? goalNo = EditingGoalNo;
                int? goalNumber = null;   // show all goals in this goal set

                var ds = _EvaluationClass.GetEmployeeGoalRatingsForUser(
                         userId, reviewYear, goalNo, goalNumber);

                // With no rows, the manager repeater is cleared and the method returns before
                // RatingsTable is stored.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    // no ratings yet for this goal set
                    rptManagers.DataSource = null;
                    rptManagers.DataBind();
                    return;
                }

                DataTable dt = ds.Tables[0];
                // Must be stored before rptManagers.DataBind below, because each item's binding
                // reads this table back.
                ViewState["RatingsTable"] = dt;   // used by rptManagers_ItemDataBound

                if (dt != null && dt.Rows.Count > 0)
                {
                    // One entry per distinct ManagerName, sorted by name. Rows rated by A, B and A
                    // give two items, A and B.
                    var managers = dt.AsEnumerable()
                        .GroupBy(r => r.Field<string>("ManagerName"))
                        .Select(g => new
                        {
                            ManagerName = g.Key
                        })
                        .OrderBy(x => x.ManagerName)
                        .ToList();

                    rptManagers.DataSource = managers;
                    rptManagers.DataBind();

                    // Select the managers who rated this goal set
                    ddlManager.ClearSelection();
                    // Matches on the list items' display Text, not their ids, so names are trimmed
                    // and compared case-insensitively. A manager whose list text differs from the
                    // rating's name stays unselected.
                    var ratedManagerNames = managers
                        .Select(m => m.ManagerName.Trim())
                        .ToHashSet(StringComparer.OrdinalIgnoreCase);

                    foreach (ListItem item in ddlManager.Items)
                    {
                        if (ratedManagerNames.Contains(item.Text.Trim()))
                        {
                            item.Selected = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logged, with no toast, so the page still shows, just without ratings.
                _ErrorLog.InsertErrorlog(ex);
            }
        }



        /// <summary>
        /// Only the set number changes for the newly chosen year. The repeaters keep their content
        /// until BindGoals runs again.
        /// </summary>
        protected void ddlReviewYear_SelectedIndexChanged(object sender, EventArgs e)
        {

            // 🔥 NEW goal set based on selected year
            EditingGoalNo = _EvaluationClass.GetNextGoalNo(
    CurrentUserId,
    SelectedYear);

            // Keep goal set id in ViewState so it survives postbacks
            ViewState["GoalNo"] = EditingGoalNo;

        }


        // SAVE ALL GOALS

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // One handler serves both buttons; the sender's ID decides. "btnSubmit" submits, and
            // any other ID saves with status "Save".
            try
            {
                var btn = (System.Web.UI.WebControls.Button)sender;
                bool isSubmit = btn.ID == "btnSubmit";

                // Save managers
                var selectedManagers = ddlManager.Items
                    .Cast<ListItem>()
                    .Where(i => i.Selected)
                    .Select(i => i.Value)
                    .ToList();


                // Managers are stored only when at least one is selected. This happens before
                // validation, so they persist even when validation fails below.
                if (selectedManagers.Any())
                {
                    // Ids are joined with commas; selecting ids 4 and 7 sends "4,7".
                    string managerIds = string.Join(",", selectedManagers);
                    _evaluatorClass.SaveEvaluatorManagers(CurrentUserId, SelectedYear, managerIds);
                }

                int activeGoalNumber;
                if (!int.TryParse(hfActiveGoal.Value, out activeGoalNumber))
                    activeGoalNumber = 1;

                // Only the active tab's validation group is checked; for example, hfActiveGoal "2"
                // validates group "Goal2". Goals on other tabs are saved without being validated.
                Page.Validate("Goal" + activeGoalNumber);
                if (!Page.IsValid)
                    return;

                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hf = item.FindControl("hfGoalNumber") as HiddenField;
                    if (hf != null)
                    {
                        int goalNumber = Convert.ToInt32(hf.Value);

                        // A goal is skipped when all eight text boxes are blank; a dropdown choice
                        // alone does not count as content.
                        if (IsGoalEmpty(item))
                        {
                            // nothing to save here
                            continue;
                        }
                        SaveGoal(item, goalNumber, EditingGoalNo);
                        // SaveGoal has already logged the error and shown a toast. Returning stops
                        // the later goals and the success or submit steps, but goals saved earlier
                        // in this loop stay saved.
                        if (employeeGoalId == 0)
                            return;
                        // Creates one evaluation call per saved goal, with status "Pending" on
                        // submit and "Save" otherwise.
                        _evaluatorClass.CreateEmployeeGoalEvaluations(employeeGoalId, isSubmit ? "Pending" : "Save");
                    }
                }

                if (isSubmit)
                {
                    // The link in the mail is built from the current request's scheme and host, so
                    // it points at the same site the user is on.
                    string baseUrl = Request.Url.Scheme + "://" + Request.Url.Authority;
                    string redirectUrl = baseUrl + "/Evaluation/EmployeeGoalsDetail.aspx";
                    string fromName = SessionState._User.UserName;
                    string requestReason = $"Goal submitted by {fromName}";

                    // Get emails for the managers
                    List<string> managerEmails = _userClass.GetAllEvaluatorMangerRecipientEmails(SelectedYear);


                    // Mail goes out only when recipients are found, but the success toast and
                    // redirect run either way. Recipients are looked up by SelectedYear only.
                    if (managerEmails.Count > 0)
                    {
                        _SendMail.GoalSubmit(fromName, SelectedYear.ToString(), requestReason,
                                             managerEmails, Server.MapPath("~/Template/"), redirectUrl);
                    }
                    // Shows a success toast, then the browser moves to IndividualGoal.aspx after
                    // 2000 ms.
                    ScriptManager.RegisterStartupScript(this, GetType(), "SubmittedRedirect",
                        "toastr.success('Goals submitted successfully'); setTimeout(()=>location.href='" +
                        ResolveUrl("~/Evaluation/IndividualGoal.aspx") + "',2000);", true);
                }

                else
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "Saved",
                        "toastr.success('Goals saved successfully');", true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "Error", "toastr.error('Something went wrong');", true);
            }
        }

        /// <summary>
        /// goalNumber is the goal's position inside the set, and goalNo identifies the set. Errors
        /// are logged and shown here, not rethrown; a failed save leaves employeeGoalId at 0.
        /// </summary>
        void SaveGoal(RepeaterItem item, int goalNumber, int? goalNo)
        {
            // Reset first, so a failure at any point, even before the call, leaves 0 for the
            // caller.
            employeeGoalId = 0;
            try
            {
                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_SaveEmployeeGoal", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", CurrentUserId);
                    cmd.Parameters.AddWithValue("@GoalYear", SelectedYear);
                    if (goalNo.HasValue)
                        cmd.Parameters.AddWithValue("@GoalNo", goalNo.Value);
                    else
                        cmd.Parameters.AddWithValue("@GoalNo", DBNull.Value);
                    cmd.Parameters.AddWithValue("@GoalNumber", goalNumber);
                    // The helpers turn blank inputs into DBNull and send trimmed text otherwise.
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
                    // Output param for EmployeeGoalId
                    SqlParameter outParam = new SqlParameter("@EmployeeGoalId", SqlDbType.BigInt)
                    {
                        Direction = ParameterDirection.Output
                    };
                    cmd.Parameters.Add(outParam);
                    con.Open();
                    cmd.ExecuteNonQuery();

                    // A missing output value is treated as a failure. It is thrown here so the
                    // catch below logs it like any other error, and employeeGoalId stays 0.
                    if (outParam.Value != DBNull.Value && outParam.Value != null)
                    {
                        employeeGoalId = Convert.ToInt64(outParam.Value);
                    }
                    else
                    {
                        throw new Exception("EmployeeGoalId was not returned from sp_SaveEmployeeGoal.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here, not rethrown. Only btnSave_Click checks
                // employeeGoalId afterwards; the add and delete handlers go on regardless.
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        protected void rptGoals_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                // Header, footer and separator templates carry no data row, so they are skipped.
                if (e.Item.ItemType != ListItemType.Item &&
                    e.Item.ItemType != ListItemType.AlternatingItem)
                    return;

                // The source is a DataTable, so each data item arrives as a DataRowView; anything
                // else is skipped.
                DataRowView rowView = e.Item.DataItem as DataRowView;
                if (rowView == null)
                    return;

                // 1) Bind dropdown lists first
                BindDDL(e.Item, "ddlSuccessFactor",
                    "SELECT SuccessFactorId, Name FROM dbo.GoalSuccessFactor WHERE IsActive = 1",
                    "Name", "SuccessFactorId");

                // Both rating dropdowns use the same query. Each BindDDL call opens its own
                // connection, so every goal row costs three queries.
                BindDDL(e.Item, "ddlMidYearRating",
                    "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                    "RatingText", "RatingId");

                BindDDL(e.Item, "ddlYearEndRating",
                    "SELECT RatingId, RatingText FROM dbo.GoalRatingScale WHERE IsActive = 1",
                    "RatingText", "RatingId");

                // 2) Set dropdown selected values
                //    (use the same aliases you return in GetEmployeeGoals SP:
                //     SuccessFactorId, MidYearRatingId, YearEndRatingId)

                SetDDL(e.Item, "ddlSuccessFactor", rowView["SuccessFactorId"]);
                // Must run after BindDDL, because SetDDL selects only a value already present in
                // the list.
                SetDDL(e.Item, "ddlMidYearRating", rowView["MidYearRatingId"]);
                SetDDL(e.Item, "ddlYearEndRating", rowView["YearEndRatingId"]);

                // 3) Set textbox values
                //    (aliases also from SP: SmartGoalDescription, Importance, Actions,
                //     Timeline, Measurement, Resources, MidYearReflection, YearEndReflection)
                SetText(e.Item, "txtSmartGoal", rowView["SmartGoalDescription"]);
                // Null or DBNull columns become empty text boxes.
                SetText(e.Item, "txtImportance", rowView["Importance"]);
                SetText(e.Item, "txtActions", rowView["Actions"]);
                SetText(e.Item, "txtTimeline", rowView["Timeline"]);
                SetText(e.Item, "txtMeasurement", rowView["Measurement"]);
                SetText(e.Item, "txtResources", rowView["Resources"]);
                SetText(e.Item, "txtMidReflection", rowView["MidYearReflection"]);
                SetText(e.Item, "txtYearReflection", rowView["YearEndReflection"]);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        // ADD GOAL
        protected void btnAddGoal_Click(object sender, EventArgs e)
        {
            // Unlike btnSave_Click, this stores the managers even when none are selected, passing
            // an empty string.
            try
            {
                var selectedManagers = ddlManager.Items
                       .Cast<ListItem>()
                       .Where(i => i.Selected)
                       .Select(i => i.Value)
                       .ToList();

                string managerIds = string.Join(",", selectedManagers);
                _evaluatorClass.SaveEvaluatorManagers(CurrentUserId, SelectedYear, managerIds);

                // FIRST SAVE ANY EXISTING GOALS
                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hf = item.FindControl("hfGoalNumber") as HiddenField;
                    if (hf != null)
                    {
                        int goalNumber = Convert.ToInt32(hf.Value);
                        if (IsGoalEmpty(item))
                        {
                            // nothing to save here
                            continue;
                        }
                        // Saves current edits so they survive the rebind below; the save results
                        // are not checked here.
                        SaveGoal(item, goalNumber, EditingGoalNo);
                    }
                }

                // Reads the set again after the saves above. With goals 1 and 2 stored, the new
                // goal gets number 3.
                int nextGoal = GetNextGoalNumber();

                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_AddEmployeeGoal", con))
                {

                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", CurrentUserId);
                    cmd.Parameters.AddWithValue("@GoalYear", SelectedYear);
                    cmd.Parameters.AddWithValue("@GoalNumber", nextGoal);
                    cmd.Parameters.AddWithValue("@CreatedBy", CurrentUserId);
                    // EditingGoalNo must hold a value here; .Value on a null int? throws
                    // InvalidOperationException. That is not a SqlException, so it leaves this
                    // handler.
                    cmd.Parameters.AddWithValue("@GoalNo", EditingGoalNo.Value);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                hfActiveGoal.Value = nextGoal.ToString();
            }
            catch (SqlException ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // A message containing this constraint text is treated as the goal-count limit and
                // shown as a warning. The page is not left in an error state.
                if (ex.Message.Contains("CK__EmployeeG__GoalN"))
                {
                    ScriptManager.RegisterStartupScript(
                     this,
                     this.GetType(),
                     "MaxGoals",
                     "toastr.warning('You can add a maximum of 5 goals only.');",
                     true
                    );
                }
                else
                {
                    // Any other SQL error is rethrown, and the BindGoals below is skipped.
                    throw; // rethrow if it's another exception
                }
            }

            // Sits outside the try block, so it runs after a successful add and after the limit
            // warning.
            BindGoals();
        }

        // DELETE GOAL
        // DELETE GOAL (only for the specific Goal Set / EditingGoalNo)
        protected void btnDeleteGoal_Click(object sender, EventArgs e)
        {
            // Saves unsaved edits first, so the rebind after the delete does not wipe text typed
            // into the remaining goals.
            try
            {
                // 🔥 SAVE existing goals first (including unsaved new fields)
                foreach (RepeaterItem item in rptGoals.Items)
                {
                    HiddenField hf = item.FindControl("hfGoalNumber") as HiddenField;
                    if (hf != null)
                    {
                        int goalNumber = Convert.ToInt32(hf.Value);
                        if (IsGoalEmpty(item))
                        {
                            // nothing to save here
                            continue;
                        }
                        SaveGoal(item, goalNumber, EditingGoalNo);
                    }
                }
                LinkButton btn = (LinkButton)sender;
                // The button's CommandArgument carries the GoalNumber of the goal to delete within
                // the current set.
                int no = Convert.ToInt32(btn.CommandArgument);

                // Use the current Goal Set from ViewState instead of "latest year"
                // (this is what GetEmployeeGoals also uses)
                if (EditingGoalNo == null)
                {
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "NoGoalNo",
                        "toastr.error('Goal set not initialized properly.');",
                        true);
                    // Any non-empty goals were already saved above, before this check.
                    return;
                }

                using (SqlConnection con = new SqlConnection(CS))
                using (SqlCommand cmd = new SqlCommand("dbo.sp_DeleteEmployeeGoal", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", CurrentUserId);
                    cmd.Parameters.AddWithValue("@GoalYear", SelectedYear);

                    // 👇 Pass the active Goal Set / Goal No
                    cmd.Parameters.AddWithValue("@GoalNo", EditingGoalNo.Value);

                    // 👇 And the specific GoalNumber to delete from that set
                    cmd.Parameters.AddWithValue("@GoalNumber", no);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                BindGoals();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "Err",
                    "toastr.error('Something went wrong');",
                    true);
            }
        }
        /// <summary>
        /// Binds a nested repeater per manager with only that manager's rating rows from the table
        /// BindRatings stored.
        /// </summary>
        protected void rptManagers_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (ViewState["RatingsTable"] == null)
                return;

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataTable dt = (DataTable)ViewState["RatingsTable"];

                // Assuming your Repeater is binding to the unique managers
                string managerName = DataBinder.Eval(e.Item.DataItem, "ManagerName").ToString();

                // Filter goals for this manager
                var filteredRows = dt.AsEnumerable()
                                     .Where(r => r.Field<string>("ManagerName") == managerName);

                // Guarded because CopyToDataTable throws on an empty sequence.
                if (filteredRows.Any())
                {
                    // This is the nested repeater inside the manager item, not the page-level
                    // rptGoals field.
                    Repeater rptGoals = (Repeater)e.Item.FindControl("rptGoals");

                    // Convert filtered EnumerableRowCollection to DataTable
                    DataTable managerDt = filteredRows.CopyToDataTable();

                    rptGoals.DataSource = managerDt;
                    rptGoals.DataBind();
                }
            }
        }



        /// <summary>
        /// No Status means edit mode. Any Status other than "Save", compared case-insensitively,
        /// means view mode; Status=Pending gives "1".
        /// </summary>
        private bool IsViewMode
        {
            get
            {
                string status = Request.QueryString["Status"];
                if (string.IsNullOrEmpty(status)) return false;

                return !string.Equals(status, "Save", StringComparison.OrdinalIgnoreCase);
            }
        }
        /// <summary>
        /// Backed by ViewState, so it is null until Page_Load sets it on the first request, and it
        /// survives postbacks after that.
        /// </summary>
        private int? EditingGoalNo
        {
            get => ViewState["GoalNo"] as int?;
            set => ViewState["GoalNo"] = value;
        }

        /// <summary>
        /// Valid only when at least one manager is selected in the list.
        /// </summary>
        protected void cvManager_ServerValidate(object source, ServerValidateEventArgs args)
        {
            args.IsValid = ddlManager.Items.Cast<ListItem>().Any(i => i.Selected);
        }

        /// <summary>
        /// A numeric GoalYear query value wins over the dropdown. With neither, for example the
        /// placeholder selected, the result is 0.
        /// </summary>
        private int SelectedYear
        {
            get
            {
                int yr;
                // 1) If we are editing a specific goal-set from dashboard, use that year
                if (int.TryParse(Request.QueryString["GoalYear"], out yr))
                    return yr;
                //2) Otherwise use the year selector
                if (ddlReviewYear != null && ddlReviewYear.SelectedValue != "")
                    return Convert.ToInt32(ddlReviewYear.SelectedValue);
                return 0;
            }
        }

        /// <summary>
        /// Returns the user's highest GoalYear, or null when the user has no rows, since MAX over
        /// no rows comes back as DBNull.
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

                var result = cmd.ExecuteScalar();
                return result == DBNull.Value || result == null
                    ? (int?)null
                    : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// A text box that is not found reads as null through ?. and counts as blank. Dropdown
        /// selections are ignored.
        /// </summary>
        private bool IsGoalEmpty(RepeaterItem item)
        {
            string smart = ((TextBox)item.FindControl("txtSmartGoal"))?.Text;
            string importance = ((TextBox)item.FindControl("txtImportance"))?.Text;
            string actions = ((TextBox)item.FindControl("txtActions"))?.Text;
            string timeline = ((TextBox)item.FindControl("txtTimeline"))?.Text;
            string measurement = ((TextBox)item.FindControl("txtMeasurement"))?.Text;
            string resources = ((TextBox)item.FindControl("txtResources"))?.Text;
            string midRef = ((TextBox)item.FindControl("txtMidReflection"))?.Text;
            string yearRef = ((TextBox)item.FindControl("txtYearReflection"))?.Text;

            // If all fields are blank → treat as empty
            return string.IsNullOrWhiteSpace(smart) &&
                   string.IsNullOrWhiteSpace(importance) &&
                   string.IsNullOrWhiteSpace(actions) &&
                   string.IsNullOrWhiteSpace(timeline) &&
                   string.IsNullOrWhiteSpace(measurement) &&
                   string.IsNullOrWhiteSpace(resources) &&
                   string.IsNullOrWhiteSpace(midRef) &&
                   string.IsNullOrWhiteSpace(yearRef);
        }
        /// <summary>
        /// GoalNumber is read as a non-null int. Goals numbered 1, 2 and 4 give 5.
        /// </summary>
        int GetNextGoalNumber()
        {
            // Pass Goal No (current goal-set instance) to GetEmployeeGoals
            DataTable dt = GetEmployeeGoals(
                CurrentUserId,
                SelectedYear,
                EditingGoalNo);

            // A set with no goal rows yet starts at 1.
            return dt.AsEnumerable().Select(r => r.Field<int>("GoalNumber")).DefaultIfEmpty(0).Max() + 1;
        }
        // Helpers
        object GetDDLValue(RepeaterItem item, string id)
        {
            // The placeholder's empty value and a missing control both become DBNull; any other
            // value is parsed as an int.
            var ddl = item.FindControl(id) as DropDownList;
            if (ddl == null) return DBNull.Value;
            return string.IsNullOrWhiteSpace(ddl.SelectedValue)
                ? (object)DBNull.Value
                : Convert.ToInt32(ddl.SelectedValue);
        }

        object GetTextValue(RepeaterItem item, string id)
        {
            // Whitespace-only or missing input becomes DBNull; other text is trimmed, so "  x " is
            // stored as "x".
            var tb = item.FindControl(id) as TextBox;
            if (tb == null) return DBNull.Value;
            return string.IsNullOrWhiteSpace(tb.Text)
                ? (object)DBNull.Value
                : tb.Text.Trim();
        }
        /// <summary>
        /// Leaves the current selection, normally the placeholder, when the value is null or not
        /// among the list's items, such as an id the active-only query no longer returns.
        /// </summary>
        void SetDDL(RepeaterItem item, string ddlId, object value)
        {
            var ddl = item.FindControl(ddlId) as DropDownList;
            if (ddl == null) return;

            if (value == null || value == DBNull.Value)
                return;

            string val = value.ToString();
            if (ddl.Items.FindByValue(val) != null)
                ddl.SelectedValue = val;
        }

        void SetText(RepeaterItem item, string txtId, object value)
        {
            // Always overwrites the text box, so null data clears any previous text.
            var txt = item.FindControl(txtId) as TextBox;
            if (txt == null) return;

            txt.Text = value == null || value == DBNull.Value
                ? ""
                : value.ToString();
        }
    }
}
