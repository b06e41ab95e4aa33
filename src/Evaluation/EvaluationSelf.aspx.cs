/*
 * Renders and saves a performance evaluation form in one of three modes, chosen by query-string
 * flags: an employee's self evaluation (IsEvaluation=1), an HR view that forwards the evaluation
 * to a line manager (IshrView=1), and a manager view that records evaluator ratings
 * (IsManagerView=1). On the first request Page_Load fills the header fields and dropdowns and
 * copies the mode flags into hidden fields. It then binds a category repeater whose nested
 * question repeater builds a row of rating lists per question from a ratings table kept in
 * ViewState. Postbacks do not rebind, so the submit handlers read the rows rebuilt from ViewState
 * with the user's posted selections and write one rating per question. Rating-list change handlers
 * turn each row's note validator on or off using GetRatingValue's numeric scale, and
 * ValidateNotesOnSubmit repeats a note rule on the server before manager ratings are saved.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor.Evaluation
{
    public partial class EvaluationSelf : Page
    {
        /// <summary>
        /// Evaluation records, evaluator rows and per-question ratings are read and written through
        /// this instance.
        /// </summary>
        EvaluationUser _EvaluationClass = new EvaluationUser();
        /// <summary>
        /// Each catch block in the page passes its exception here before registering a client
        /// toast.
        /// </summary>
        ErrorLog _ErrorLog = new ErrorLog();
        FillControls _FillControls = new FillControls();
        Common _CommonClass = new Common();

        /// <summary>
        /// These fields belong to one page instance and so last for one request; the mode flags the
        /// row handlers need are therefore copied into the hidden fields hdn_Employee and
        /// hdn_Manager.
        /// </summary>
        string IsManagerView = "";
        string IshrView = "";
        /// <summary>
        /// Holds the raw EvaluationID query-string text, not a parsed number;
        /// rptQuestions_ItemDataBound1 reassigns it for each row it binds.
        /// </summary>
        string EvaluationID = "";
        string IsEmployee = "";
        UserClass _UserClass = new UserClass();
        string EmployeePosition = "";
        /// <summary>
        /// Holds the result of GetRatingQuestion, the rating choices bound into every rating list.
        /// It is set in Page_Load on the first request and read by the question-row handlers during
        /// the binding that follows in the same request, so it is null on postbacks.
        /// </summary>
        DataSet users;
        DataSet employeeevaluationdata;
        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs before the IsPostBack check, so the project-lead block is hidden on every
            // request, postbacks included.
            divProjectLeads.Visible = false;
            try
            {
                // Everything below runs on the first request only; on postbacks the repeaters and
                // dropdowns are restored from ViewState, so the posted selections survive for the
                // click handlers. Without a user in session nothing is bound.
                if (!this.Page.IsPostBack && SessionState._User != null)
                {

                    // This runs before LoadEmployeeEvaluation binds rptCategories, so it acts on
                    // whatever category items exist at this point; the row handlers hide the note
                    // cells again as each row is bound.
                    HideNoteColumn();
                    txtHoursWorkedMidYear.Enabled = true;
                    txtFullTimeHireDate.Enabled = false;
                    txtLastPromotionDate.Enabled = false;
                    // The default hours follow the period radio buttons: 1000 for mid-year and
                    // 2000 for year-end. If neither is checked, the box keeps its rendered text.
                    // LoadEvaluationForm may change the radios later, but this text is not
                    // recomputed.
                    if (rbMidYear.Checked)
                    {
                        txtHoursWorkedMidYear.Text = "1000";
                    }
                    else if (rbYearEnd.Checked)
                    {
                        txtHoursWorkedMidYear.Text = "2000";
                    }

                    // This must run before LoadEmployeeEvaluation, because the question rows bound
                    // there read `users` to fill their rating lists.
                    users = _CommonClass.GetRatingQuestion();
                    // The header defaults come from the session user; LoadEvaluationForm
                    // overwrites them when it finds an evaluation record.
                    txtEmployeeName.Text = SessionState._User.UserName;
                    txtFullTimeHireDate.Text = SessionState._User.HiringDate;
                    txtLastPromotionDate.Text = SessionState._User.lastPromotionDate;
                    // Both dropdowns are filled before LoadEvaluationForm, which sets
                    // ddlEvaluator's selected value and needs its items to be present.
                    BindPositions();
                    FillEvaluator();
                    EvaluationID = Request.QueryString["EvaluationID"];
                    int evaluationIDForLead = 0;
                    // TryParse leaves evaluationIDForLead at 0 when the parameter is missing or
                    // not a number, so both branches reach BindProjectLead, and 0 makes it load
                    // the user's default leads. For example, "EvaluationID=42" loads the
                    // evaluators stored on evaluation 42.
                    if (int.TryParse(Request.QueryString["EvaluationID"], out evaluationIDForLead))
                    {
                        BindProjectLead(evaluationIDForLead);
                    }
                    else
                    {
                        // New evaluation → use the user's default Evaluator(s)
                        BindProjectLead(evaluationIDForLead);
                    }
                    // This call is made on every first request. The mode blocks below call it
                    // again, and each call re-reads the record and can reset Session["Status"].
                    LoadEvaluationForm(EvaluationID);

                    IsEmployee = Request.QueryString["IsEvaluation"];

                    // Self-evaluation mode. The flag is copied into hdn_Employee before the
                    // repeaters are bound, because the ItemDataBound handlers decide which cells
                    // to hide from the hidden field, not from the query string.
                    if (!String.IsNullOrEmpty(IsEmployee) && IsEmployee == "1")
                    {
                        hdn_Employee.Value = IsEmployee;
                        if (!String.IsNullOrEmpty(EvaluationID))
                        {
                            // Status is preset to Draft because LoadEvaluationForm leaves the
                            // session untouched for states other than "Submitted" and "In
                            // Progress". For example, a record in state "Forwarded to Line
                            // Manager" keeps Draft, and btndiv stays visible.
                            Session["Status"] = "Draft";
                            LoadEvaluationForm(EvaluationID);
                            if (Session["Status"].ToString() == "Submitted")
                            {
                                btndiv.Visible = false;
                            }
                            else if (Session["Status"].ToString() == "Draft")
                            {
                                btndiv.Visible = true;
                            }
                        }
                        lbHeading.Text = "Self Evaluation";
                    }
                    // HR mode shows the HR button bar and hides the employee's buttons. When
                    // several flags are "1", the blocks run in this order, and later blocks
                    // override the heading and btndiv.
                    IshrView = Request.QueryString["IshrView"];
                    if (!String.IsNullOrEmpty(IshrView) && IshrView == "1")
                    {
                        if (!String.IsNullOrEmpty(EvaluationID))
                        {
                            btnHRdiv.Visible = true;
                            btndiv.Visible = false;
                            LoadEvaluationForm(EvaluationID);
                            lbHeading.Text = "Team Member Evaluation";

                        }
                    }
                    IsManagerView = Request.QueryString["IsManagerView"];
                    // The manager flag must also reach hdn_Manager before LoadEmployeeEvaluation,
                    // so that the question rows hide the employee column and its required check.
                    if (!String.IsNullOrEmpty(IsManagerView) && IsManagerView == "1")
                    {
                        hdn_Manager.Value = IsManagerView;
                        if (!String.IsNullOrEmpty(EvaluationID))
                        {
                            btnManagerdiv.Visible = true;
                            btndiv.Visible = false;
                            LoadEvaluationForm(EvaluationID);
                            lbHeading.Text = "Team Member Evaluation";

                        }
                    }

                    // Convert.ToInt32 returns 0 for a missing parameter, so a new evaluation loads
                    // the rating table for ID 0. A non-numeric value throws FormatException, which
                    // the catch below logs before any questions are bound.
                    long iEvaluationID = Convert.ToInt32(Request.QueryString["EvaluationID"]);


                    // This comes last so that `users`, the hidden mode flags and ddlEvaluator's
                    // selection are all in place when the per-row ItemDataBound handlers run.
                    LoadEmployeeEvaluation(iEvaluationID);




                }
            }
            catch (Exception ex)
            {
                // Controls bound before the failure keep their values; the user sees a generic
                // toast, and the details go to the error log.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Walks every question row under every category, hiding its note cell and disabling its
        /// note validator, so a hidden, empty note cannot block validation. FindControl results are
        /// null-checked; a control of another type under those IDs would throw on the cast.
        /// </summary>
        private void HideNoteColumn()
        {
            foreach (RepeaterItem category in rptCategories.Items)
            {
                Repeater rptQuestions = (Repeater)category.FindControl("rptQuestions");
                foreach (RepeaterItem question in rptQuestions.Items)
                {
                    var tdNote = (HtmlTableCell)question.FindControl("tdNote");
                    if (tdNote != null)
                        tdNote.Visible = false;

                    var rfvNote = (RequiredFieldValidator)question.FindControl("rfvNote");
                    if (rfvNote != null)
                        rfvNote.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Copies one evaluation record into the header controls; a null result leaves the controls
        /// as they are. It also records the record's workflow state in Session["Status"], which
        /// Page_Load reads afterwards to decide whether the save buttons show.
        /// </summary>
        private void LoadEvaluationForm(string EvaluationID)
        {
            try
            {

                EmployeeEvaluation objEvaluation = _EvaluationClass.GetEvaluationByID(EvaluationID);

                if (objEvaluation != null)
                {
                    txtEmployeeName.Text = objEvaluation.EmployeeName;
                    ddlEvaluator.SelectedItem.Text = objEvaluation.EvaluatorName;
                    ddlPositions.SelectedItem.Text = objEvaluation.Position;


                    // Any period containing "Mid Year" checks mid-year; every other value,
                    // including an empty one, checks year-end. A null period throws and is caught
                    // below.
                    string reviewPeriod = objEvaluation.ReviewPeriod;
                    if (reviewPeriod.Contains("Mid Year"))
                    {
                        rbMidYear.Checked = true;
                        rbYearEnd.Checked = false;
                    }
                    else
                    {
                        rbMidYear.Checked = false;
                        rbYearEnd.Checked = true;
                    }


                    // Dates are written as MM/dd/yyyy; btnSubmit_Click reads these boxes back with
                    // DateTime.Parse, so the text must stay parseable under the server's culture.
                    txtFullTimeHireDate.Text = objEvaluation.FullTimeHireDate.ToString("MM/dd/yyyy");
                    txtLastPromotionDate.Text = objEvaluation.LastPromotionDate.ToString("MM/dd/yyyy");
                    txtDateOfReview.Text = objEvaluation.DateOfReview.ToString("MM/dd/yyyy");
                    txtChargeabilityGoal.Text = objEvaluation.ChargeabilityGoal;
                    // The chargeability boxes are hidden but still receive their values, and
                    // btnSubmit_Click copies their Text into the saved record.
                    txtChargeabilityGoal.Visible = false;
                    txtActualChargeability.Visible = false;
                    txtActualChargeability.Text = objEvaluation.ActualChargeability;

                    ddlEvaluator.SelectedValue = objEvaluation.Evaluator_Id.ToString();
                    // Maps the state to the session status: "Submitted" becomes "Submitted" and
                    // "In Progress" becomes "Draft"; any other state leaves Session["Status"]
                    // unchanged.
                    if (objEvaluation.WorkflowState == "Submitted")
                    {
                        Session["Status"] = "Submitted";
                    }
                    else if (objEvaluation.WorkflowState == "In Progress")
                    {
                        Session["Status"] = "Draft";
                    }


                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Binds rptProjectLeads to a list of tuples whose Item2 is the name compared with the user
        /// name. A positive evaluationID loads the evaluators stored on that evaluation; 0 or less
        /// loads the session user's default leads, with a fallback row for the user's manager.
        /// </summary>
        private void BindProjectLead(int evaluationID = 0)
        {
            try
            {
                List<Tuple<long, string, string, string>> leads;

                if (evaluationID > 0)
                {
                    // load whatever’s on file
                    leads = _EvaluationClass.GetEvaluationEvaluators(evaluationID);
                    // Manager view keeps only the rows whose Item2 equals the signed-in user name,
                    // ignoring case; a manager not listed gets an empty repeater.
                    if (Request.QueryString["IsManagerView"] == "1")
                    {
                        string currentUsername = SessionState._User.UserName;
                        leads = leads
                            .Where(p => p.Item2.Equals(currentUsername, StringComparison.OrdinalIgnoreCase))
                            .ToList();
                    }
                    rptProjectLeads.DataSource = leads;
                    rptProjectLeads.DataBind();
                }
                else
                {
                    // empty → pull defaults
                    leads = _EvaluationClass.GetProjectLeadsForUser(SessionState._User.UserId);
                    rptProjectLeads.DataSource = leads;
                    rptProjectLeads.DataBind();
                    // With no default leads, a single row for the session user's manager is bound
                    // instead. Its columns are named Item1–Item4 after the Tuple properties, so
                    // name-based bindings in the item template resolve against either source.
                    // Item3 is blank and Item4 is "100%".
                    if (leads.Count == 0)
                    {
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
                        rptProjectLeads.DataSource = ds; rptProjectLeads.DataBind();
                    }
                }


            }
            catch (Exception ex)
            {
                // Every exception caught here, whatever its cause, produces this "no manager
                // assigned" toast.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Unable to proceed — no manager assigned. Please notify your admin team.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);

            }
        }

        /// <summary>
        /// Fills ddlPositions from table 0 of GetPosition ("Name" as text, "Id" as value) after a
        /// "Select" placeholder with value "0", then preselects and locks it according to the mode
        /// and the session user's position.
        /// </summary>
        private void BindPositions()
        {
            try
            {
                DataTable dtPositions = _CommonClass.GetPosition().Tables[0];
                _FillControls.FillDropDownList(ddlPositions, dtPositions, "Name", "Id", "Select", "0", "0");
                // Manager view disables the list without preselecting; the position shown is set
                // later by LoadEvaluationForm, which runs after this method.
                if (Request.QueryString["IsManagerView"] == "1")
                {

                    // Disable the control
                    ddlPositions.Enabled = false;
                    return;
                }

                // FindByText needs an exact text match. If the user's position is not among the
                // items, the placeholder stays selected and the list stays enabled, so a position
                // can still be chosen.
                if (!string.IsNullOrEmpty(SessionState._User.Position))
                {
                    // User has a position → preselect & disable
                    var item = ddlPositions.Items.FindByText(SessionState._User.Position);
                    if (item != null)
                    {
                        ddlPositions.ClearSelection();
                        item.Selected = true;
                        ddlPositions.Enabled = false;
                    }
                }
                else
                {
                    // No position for user → default to “Admin / Corp Other” & disable
                    var item = ddlPositions.Items.FindByText("Admin / Corp Other");
                    ddlPositions.ClearSelection();
                    item.Selected = true;
                    ddlPositions.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        protected void ddlPositions_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Reads table 0 of the rating rows for the evaluation, keeps it in ViewState, and binds
        /// one category item per distinct Category value. That binding raises
        /// rptCategories_ItemDataBound for each category, which filters the stored table to that
        /// category's questions. ToTable(true, ...) keeps distinct values in order of first
        /// appearance, so rows in categories A, B, A produce items A, B.
        /// </summary>
        private void LoadEmployeeEvaluation(long EvaluationID)
        {
            try
            {
                DataSet ds = _EvaluationClass.GetEmployeeEvaluationRating_New(EvaluationID);

                DataTable dtRatings = ds.Tables[0];
                // ViewState serializes the table into the page, so it travels with each postback
                // and adds to the page size.
                ViewState["EvaluationData"] = dtRatings;  // Store for later use in rptQuestions

                // Get distinct categories
                DataView dv = new DataView(dtRatings);
                DataTable categories = dv.ToTable(true, "Category");

                rptCategories.DataSource = categories;
                rptCategories.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// There is no catch here, so a failure propagates to Page_Load's catch. The "Select"
        /// placeholder's value "0" is what btnSubmit_Click saves as the evaluator ID if nothing is
        /// chosen.
        /// </summary>
        private void FillEvaluator()
        {
            DataTable dtUsers = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlEvaluator, dtUsers, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// Header and footer items carry no data item and are skipped. For each category, this
        /// hides the note header in self-evaluation mode and the employee header in manager view,
        /// then binds the nested question repeater to that category's stored rating rows.
        /// </summary>
        protected void rptCategories_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                return;

            bool isEmployee = hdn_Employee.Value == "1";
            bool isManager = hdn_Manager.Value == "1";

            // Optionally hide columns at header level (if used)
            var thEmployee = e.Item.FindControl("thEmployee") as HtmlTableCell;
            var thNote = e.Item.FindControl("thNote") as HtmlTableCell;

            if (isEmployee && thNote != null) thNote.Visible = false;
            if (isManager && thEmployee != null) thEmployee.Visible = false;

            Repeater rptQuestions = e.Item.FindControl("rptQuestions") as Repeater;
            if (rptQuestions != null)
            {
                // The data item is a row of the distinct-category table built in
                // LoadEmployeeEvaluation.
                string category = DataBinder.Eval(e.Item.DataItem, "Category")?.ToString();
                DataTable dtRatings = (DataTable)ViewState["EvaluationData"];

                if (dtRatings != null)
                {
                    DataView dv = new DataView(dtRatings);
                    // Single quotes are doubled to fit RowFilter's literal syntax; for example,
                    // "Client's Needs" becomes Category = 'Client''s Needs'. Without a table in
                    // ViewState, the question repeater is left unbound.
                    dv.RowFilter = $"Category = '{category.Replace("'", "''")}'";
                    rptQuestions.DataSource = dv;
                    rptQuestions.DataBind();
                }
            }
        }
        /// <summary>
        /// Fills a question row's four rating lists from `users` and, when an evaluation ID is in
        /// the query string, preselects the mid-year lists from GetRatingsByQuestion. That result
        /// holds rating text in columns named after the employee and the evaluator. Each cell's
        /// text is matched against the list item text.
        /// </summary>
        protected void rptQuestions_ItemDataBound1(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    EvaluationID = Request.QueryString["EvaluationID"];
                    Literal literalQuestion = (Literal)e.Item.FindControl("LiteralQuestion");
                    // The template's binding fills LiteralQuestion before this event fires; its
                    // text is the key passed to GetRatingsByQuestion.
                    string Question = literalQuestion.Text;
                    string EmployeeName = "";
                    string EvaluatorName = "";

                    if (hdn_Employee.Value == "1")
                    {
                        var tdNote = (HtmlTableCell)e.Item.FindControl("tdNote");
                        if (tdNote != null)
                            tdNote.Visible = false;

                        var rfvNote = (RequiredFieldValidator)e.Item.FindControl("rfvNote");
                        if (rfvNote != null)
                            rfvNote.Enabled = false;
                    }
                    // EmployeeName comes from the query string, and EvaluatorName from
                    // ddlEvaluator's selected text as set earlier in the request. Without an
                    // evaluation ID both stay empty, and no ratings are looked up.
                    if (!String.IsNullOrEmpty(EvaluationID))
                    {
                        EmployeeName = Request.QueryString["EmployeeName"];

                        EvaluatorName = ddlEvaluator.SelectedItem.Text;
                    }

                    DropDownList ddlEmployeeRatingMidYear = (DropDownList)e.Item.FindControl("ddlEmployeeRatingMidYear");
                    DropDownList ddlEvaluatorRatingMidYear = (DropDownList)e.Item.FindControl("ddlEvaluatorRatingMidYear");

                    DropDownList ddlEmployeeRatingMidYear1 = (DropDownList)e.Item.FindControl("ddlEmployeeRatingYear");
                    DropDownList ddlEvaluatorRatingMidYear1 = (DropDownList)e.Item.FindControl("ddlEvaluatorRatingYear");

                    if (ddlEmployeeRatingMidYear != null && ddlEvaluatorRatingMidYear != null)
                    {
                        ddlEmployeeRatingMidYear.DataSource = users.Tables[0];
                        ddlEmployeeRatingMidYear.DataTextField = "Name";
                        ddlEmployeeRatingMidYear.DataValueField = "Id";
                        ddlEmployeeRatingMidYear.DataBind();
                        // Every list gets "Please select" with an empty value at index 0. The note
                        // handlers treat an empty SelectedValue as no rating, and GetRatingValue
                        // maps that text to 0.
                        ddlEmployeeRatingMidYear.Items.Insert(0, new ListItem("Please select", ""));

                        ddlEmployeeRatingMidYear1.DataSource = users.Tables[0];
                        ddlEmployeeRatingMidYear1.DataTextField = "Name";
                        ddlEmployeeRatingMidYear1.DataValueField = "Id";
                        ddlEmployeeRatingMidYear1.DataBind();
                        ddlEmployeeRatingMidYear1.Items.Insert(0, new ListItem("Please select", ""));


                        ddlEvaluatorRatingMidYear.DataSource = users.Tables[0];
                        ddlEvaluatorRatingMidYear.DataTextField = "Name";
                        ddlEvaluatorRatingMidYear.DataValueField = "Id";
                        ddlEvaluatorRatingMidYear.DataBind();
                        ddlEvaluatorRatingMidYear.Items.Insert(0, new ListItem("Please select", ""));


                        ddlEvaluatorRatingMidYear1.DataSource = users.Tables[0];
                        ddlEvaluatorRatingMidYear1.DataTextField = "Name";
                        ddlEvaluatorRatingMidYear1.DataValueField = "Id";
                        ddlEvaluatorRatingMidYear1.DataBind();
                        ddlEvaluatorRatingMidYear1.Items.Insert(0, new ListItem("Please select", ""));



                        if (!String.IsNullOrEmpty(EvaluationID))
                        {


                            DataSet ds = _EvaluationClass.GetRatingsByQuestion(Question, EmployeeName, EvaluatorName, EvaluationID);
                            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                            {
                                DataTable dt = ds.Tables[0];

                                string employeeColumnName = EmployeeName;
                                string evaluatorColumnName = EvaluatorName;

                                if (employeeColumnName != null && evaluatorColumnName != null)
                                {
                                    if (!String.IsNullOrEmpty(EvaluationID))
                                    {

                                        // For example, with EmployeeName=X in the query string,
                                        // the cell Rows[0]["X"] holds text such as "Fully
                                        // Satisfactory", which selects the item with that text.
                                        // Text that matches no item leaves "Please select"
                                        // selected.
                                        string ratingValue = dt.Rows[0][employeeColumnName].ToString();
                                        ListItem itemToSelect = ddlEmployeeRatingMidYear.Items
                                                                    .FindByText(ratingValue);

                                        if (itemToSelect != null)
                                        {
                                            ddlEmployeeRatingMidYear.SelectedValue = itemToSelect.Value;
                                            // In manager view a prefilled employee rating is
                                            // disabled, so the self-rating is shown but cannot be
                                            // changed.
                                            if (!String.IsNullOrEmpty(Request.QueryString["IsManagerView"]))
                                            {
                                                ddlEmployeeRatingMidYear.Enabled = false;
                                            }
                                        }
                                    }
                                    // Unlike the employee column, the evaluator column is read
                                    // only after checking that it exists.
                                    if (!String.IsNullOrEmpty(EvaluationID) && dt.Columns.Contains(evaluatorColumnName))
                                    {
                                        string ratingValue = dt.Rows[0][evaluatorColumnName].ToString();

                                        ListItem itemToSelect = ddlEvaluatorRatingMidYear.Items
                                                                    .FindByText(ratingValue);

                                        if (itemToSelect != null)
                                        {
                                            ddlEvaluatorRatingMidYear.SelectedValue = itemToSelect.Value;
                                        }

                                    }
                                }


                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Hides cells by mode, fills the rating lists from `users`, and preselects each list and
        /// the note from the row's DataRowView by matching stored rating text to item text.
        /// Employee mode hides the evaluator cell and the note. Manager mode hides the employee
        /// cell and turns off the required check on the employee's mid-year rating, since that cell
        /// is not shown.
        /// </summary>
        protected void rptQuestions_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType != ListItemType.Item && e.Item.ItemType != ListItemType.AlternatingItem)
                    return;

                bool isEmployee = hdn_Employee.Value == "1";
                bool isManager = hdn_Manager.Value == "1";

                // Locate UI controls
                var tdEmployee = e.Item.FindControl("tdEmployee") as HtmlTableCell;
                var tdEvaluator = e.Item.FindControl("tdEvaluator") as HtmlTableCell;
                var tdNote = e.Item.FindControl("tdNote") as HtmlTableCell;

                var ddlEmpMidYear = e.Item.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                var ddlEmpYear = e.Item.FindControl("ddlEmployeeRatingYear") as DropDownList;
                var ddlEvalMidYear = e.Item.FindControl("ddlEvaluatorRatingMidYear") as DropDownList;
                var ddlEvalYear = e.Item.FindControl("ddlEvaluatorRatingYear") as DropDownList;

                var txtNote = e.Item.FindControl("txtNote") as TextBox;
                var rfvEmployeeRatingMidYear = e.Item.FindControl("rfvEmployeeRatingMidYear") as RequiredFieldValidator;
                var rfvEvaluatorRating = e.Item.FindControl("rfvEvaluatorRatingMidYear") as RequiredFieldValidator;
                var rfvNote = e.Item.FindControl("rfvNote") as RequiredFieldValidator;

                // Hide or prefill controls as needed
                if (isEmployee)
                {
                    if (tdEvaluator != null) tdEvaluator.Visible = false;
                    if (tdNote != null) tdNote.Visible = false;
                    if (rfvNote != null) rfvNote.Enabled = false;
                }
                else if (isManager)
                {
                    if (tdEmployee != null) tdEmployee.Visible = false;
                    if (rfvEmployeeRatingMidYear != null) rfvEmployeeRatingMidYear.Enabled = false;
                }

                // Bind dropdowns
                if (ddlEmpMidYear != null)
                {
                    // The year list is assumed present whenever the mid-year employee list is. The
                    // evaluator lists are not filled in self-evaluation mode, so there they have
                    // no items.
                    ddlEmpMidYear.DataSource = users.Tables[0];
                    ddlEmpMidYear.DataTextField = "Name";
                    ddlEmpMidYear.DataValueField = "Id";
                    ddlEmpMidYear.DataBind();
                    ddlEmpMidYear.Items.Insert(0, new ListItem("Please select", ""));

                    ddlEmpYear.DataSource = users.Tables[0];
                    ddlEmpYear.DataTextField = "Name";
                    ddlEmpYear.DataValueField = "Id";
                    ddlEmpYear.DataBind();
                    ddlEmpYear.Items.Insert(0, new ListItem("Please select", ""));
                }

                if (ddlEvalMidYear != null && !isEmployee)
                {
                    ddlEvalMidYear.DataSource = users.Tables[0];
                    ddlEvalMidYear.DataTextField = "Name";
                    ddlEvalMidYear.DataValueField = "Id";
                    ddlEvalMidYear.DataBind();
                    ddlEvalMidYear.Items.Insert(0, new ListItem("Please select", ""));

                    ddlEvalYear.DataSource = users.Tables[0];
                    ddlEvalYear.DataTextField = "Name";
                    ddlEvalYear.DataValueField = "Id";
                    ddlEvalYear.DataBind();
                    ddlEvalYear.Items.Insert(0, new ListItem("Please select", ""));
                }

                // Data bind current row if exists
                var drv = e.Item.DataItem as DataRowView;
                // Rows bound from the DataView in rptCategories_ItemDataBound arrive as
                // DataRowView; any other data item ends here with the lists left at "Please
                // select".
                if (drv == null) return;

                // A DBNull column is skipped so the placeholder stays selected; non-null text that
                // matches no item also leaves the placeholder.
                if (ddlEmpMidYear != null && drv["EmployeeRatingText_MY"] != DBNull.Value)
                {
                    var item = ddlEmpMidYear.Items.FindByText(drv["EmployeeRatingText_MY"].ToString());
                    if (item != null) ddlEmpMidYear.SelectedValue = item.Value;
                }
                // The note shows the employee's mid-year note in self-evaluation mode and the
                // evaluator's mid-year note otherwise. A DBNull value becomes an empty string
                // through ToString.
                if (txtNote != null && isEmployee)
                {
                    txtNote.Text = drv["ENote_MY"]?.ToString();
                }

                if (ddlEmpYear != null && drv["EmployeeRatingText_Y"] != DBNull.Value)
                {
                    var item = ddlEmpYear.Items.FindByText(drv["EmployeeRatingText_Y"].ToString());
                    if (item != null) ddlEmpYear.SelectedValue = item.Value;
                }

                if (ddlEvalMidYear != null && !isEmployee && drv["EvaluatorRating_MY"] != DBNull.Value)
                {
                    var item = ddlEvalMidYear.Items.FindByText(drv["EvaluatorRating_MY"].ToString());
                    if (item != null) ddlEvalMidYear.SelectedValue = item.Value;
                }
                if (txtNote != null && !isEmployee)
                {
                    txtNote.Text = drv["EvaluatorNote_MY"]?.ToString();
                }

                if (ddlEvalYear != null && !isEmployee && drv["EvaluatorRating_Y"] != DBNull.Value)
                {
                    var item = ddlEvalYear.Items.FindByText(drv["EvaluatorRating_Y"].ToString());
                    if (item != null) ddlEvalYear.SelectedValue = item.Value;
                }
                if (txtNote != null && !isEmployee)
                {
                    txtNote.Text = drv["EvaluatorNote_MY"]?.ToString();
                }

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "err", "toastr.error('Something went wrong');", true);
            }
        }

        /// <summary>
        /// Saves the employee's evaluation as a new record. It inserts the header, registers the
        /// evaluator chosen in ddlEvaluator, and then inserts one rating per question row. The
        /// button's CommandArgument sets the state: "Submit" becomes "Submitted", "Draft" becomes
        /// "In Progress", and anything else saves an empty state.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {

            try
            {
                PageLoaderHelper.ShowPageLoader(this);

                int iResult = 0;

                string ReviewPeriod = "";
                if (rbMidYear.Checked)
                {
                    ReviewPeriod = rbMidYear.Text;
                }
                else if (rbYearEnd.Checked)
                {
                    ReviewPeriod = rbYearEnd.Text;
                }
                string workflowState = "";
                // The sender must be a Button; any other control throws InvalidCastException
                // before anything is saved, and the catch below reports it.
                Button clickedButton = (Button)sender;
                if (clickedButton.CommandArgument == "Submit")
                {
                    workflowState = "Submitted";
                }
                else if (clickedButton.CommandArgument == "Draft")
                {
                    workflowState = "In Progress";
                }

                EmployeeEvaluation objEvaluaiton = new EmployeeEvaluation();
                objEvaluaiton.EmployeeName = txtEmployeeName.Text;
                objEvaluaiton.Employee_Id = SessionState._User.UserId;
                objEvaluaiton.Position = ddlPositions.SelectedItem.Text;
                objEvaluaiton.ReviewPeriod = ReviewPeriod;
                objEvaluaiton.FullTimeHireDate = DateTime.Parse(txtFullTimeHireDate.Text);
                // A blank promotion date falls back to the hire date, so both fields store the
                // same value. An empty hire or review date makes DateTime.Parse throw
                // FormatException, and nothing is inserted.
                objEvaluaiton.LastPromotionDate = string.IsNullOrWhiteSpace(txtLastPromotionDate.Text) ? objEvaluaiton.FullTimeHireDate : DateTime.Parse(txtLastPromotionDate.Text);
                objEvaluaiton.DateOfReview = DateTime.Parse(txtDateOfReview.Text);
                objEvaluaiton.Engagements = "";
                objEvaluaiton.ChargeabilityGoal = txtChargeabilityGoal.Text;
                objEvaluaiton.ActualChargeability = txtActualChargeability.Text;
                objEvaluaiton.WorkflowState = workflowState;
                // The "Select" placeholder has value "0", so saving without choosing an evaluator
                // stores evaluator ID 0.
                objEvaluaiton.Evaluator_Id = Convert.ToInt32(ddlEvaluator.SelectedValue);
                objEvaluaiton.EvaluatorName = ddlEvaluator.SelectedItem.Text;
                // eResult is the new evaluation's ID; the evaluator row and every rating below are
                // linked to it.
                int eResult = _EvaluationClass.InsertEvaluation(objEvaluaiton);
                _EvaluationClass.InsertEvaluationEvaluators(eResult, Convert.ToInt32(ddlEvaluator.SelectedValue),ddlEvaluator.SelectedItem.Text, "", "");
                if (eResult > 0)
                {
                    // A reopened draft is replaced by the evaluation just saved.
                    if (long.TryParse(Request.QueryString["EvaluationID"], out long draftId))
                        _EvaluationClass.DeleteEmployeeEvaluationDraft(draftId, SessionState._User.UserId);
                    // The review period picks which of the employee's rating lists is saved.
                    string employeeRatingListId = rbYearEnd.Checked ? "ddlEmployeeRatingYear" : "ddlEmployeeRatingMidYear";
                    // These are the items rebuilt from ViewState, since Page_Load does not rebind
                    // on postback; their dropdowns and note boxes carry the posted values.
                    foreach (RepeaterItem cat in rptCategories.Items)
                    {
                        string category = ((Literal)cat.FindControl("LiteralCategory")).Text;
                        Repeater rptQuestions = (Repeater)cat.FindControl("rptQuestions");

                        foreach (RepeaterItem question in rptQuestions.Items)
                        {
                            EmployeeEvaluationRating objRating = new EmployeeEvaluationRating
                            {
                                EvaluationID = eResult,
                                Position = ddlPositions.SelectedItem.Text,
                                Category = category,
                                Question = ((Literal)question.FindControl("LiteralQuestion")).Text,
                                Evaluator = ddlEvaluator.SelectedItem.Text,
                                EvaluatorID = Convert.ToInt32(ddlEvaluator.SelectedValue),
                                ReviewPeriod = ReviewPeriod,
                                EmployeeRatingText = ((DropDownList)question.FindControl(employeeRatingListId)).SelectedItem.Text,
                                EmployeeRating = ((DropDownList)question.FindControl(employeeRatingListId)).SelectedValue,
                                Note = ((TextBox)question.FindControl("txtNote")).Text
                            };


                            // iResult keeps only the last insert's result, so the success message
                            // depends on the final row. With no question rows it stays 0, and no
                            // success script is registered.
                            iResult = _EvaluationClass.InsertEvaluationRating(objRating);
                        }
                    }




                    if (iResult > 0)
                    {
                        // The braces are doubled because this is an interpolated string. The
                        // browser hides the loader, shows the toast and navigates to
                        // EmployeeEvaluationDetail.aspx after 500 ms.
                        string script = $@"
                                    $('#loader').hide(); 
                                    toastr.success('Submitted successfully!');
                                    setTimeout(function() {{
                                        window.location.href = '/Evaluation/EmployeeEvaluationDetail.aspx';
                                    }}, 500);";

                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);


                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                // The loader is hidden here too, because ShowPageLoader displayed it at the start
                // of the handler.
                string script = $"$('#loader').hide(); toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// When the user's role fails ActsForOtherEmployees, the handler returns with no change and
        /// no message. Otherwise the evaluation's state becomes "Forwarded to Line Manager" and its
        /// evaluator is replaced with ddlEvaluator's selection. The success toast appears when both
        /// updates report true.
        /// </summary>
        protected void btnHr_Click(object sender, EventArgs e)
        {
            if (!GenericHelper.ActsForOtherEmployees(SessionState._User?.role)) return;

            try
            {


                // A missing ID converts to 0, and a non-numeric one throws.
                int EvaluationID = Convert.ToInt32(Request.QueryString["EvaluationID"]);

                // The state change and the evaluator update are separate calls, so a failure in
                // the second leaves the state already changed.
                bool iResult = _EvaluationClass.UpdateWorkflowState(EvaluationID, "Forwarded to Line Manager");
                EmployeeEvaluation objEvaluaiton = new EmployeeEvaluation();
                objEvaluaiton.EvaluatorName = ddlEvaluator.SelectedItem.Text;
                objEvaluaiton.Evaluator_Id = Convert.ToInt32(ddlEvaluator.SelectedValue);
                objEvaluaiton.EvaluationID = EvaluationID;
                bool evaluatorNameUpdated = _EvaluationClass.UpdateEvaluatorName(objEvaluaiton);

                if (iResult && evaluatorNameUpdated)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(),
            "showSuccessMessage",
            "toastr.success('Successfully forwarded to line manager');",
            true);


                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                // After logging and registering the toast, the exception is rethrown, so it leaves
                // this handler instead of being absorbed as in the other handlers.
                throw;
            }
        }
        /// <summary>
        /// Saves the signed-in manager's ratings. Page.IsValid reflects the page's validators, and
        /// ValidateNotesOnSubmit then applies the note rules on the server. The existing ratings
        /// for this evaluation and user are deleted before one rating per question is inserted, so
        /// resubmitting replaces rather than adds.
        /// </summary>
        protected void btnManager_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                try
                {
                    if (!ValidateNotesOnSubmit())
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "noteError", "toastr.error('Please provide notes where required.');", true);
                        return;
                    }


                    string ReviewPeriod = "";

                    if (rbMidYear.Checked)
                    {
                        ReviewPeriod = rbMidYear.Text;
                    }
                    else if (rbYearEnd.Checked)
                    {
                        ReviewPeriod = rbYearEnd.Text;
                    }
                    int iResult = 0;
                    // A missing or zero ID skips the save, and no message is shown.
                    int EvaluationID = Convert.ToInt32(Request.QueryString["EvaluationID"]);
                    if (EvaluationID > 0)
                    {

                        // Delete existing ratings for this evaluation
                        _EvaluationClass.DeleteEmployeeEvaluationRating(EvaluationID, SessionState._User.UserId);
                        // The review period picks which of the evaluator's rating lists is saved.
                        string evaluatorRatingListId = rbYearEnd.Checked ? "ddlEvaluatorRatingYear" : "ddlEvaluatorRatingMidYear";
                        foreach (RepeaterItem cat in rptCategories.Items)
                        {
                            string category = ((Literal)cat.FindControl("LiteralCategory")).Text;
                            Repeater rptQuestions = (Repeater)cat.FindControl("rptQuestions");

                            foreach (RepeaterItem question in rptQuestions.Items)
                            {
                                // The evaluator's choice goes into the EmployeeRating fields of
                                // the record, with Evaluator and EvaluatorID set to the signed-in
                                // user rather than to ddlEvaluator.
                                EmployeeEvaluationRating objRating = new EmployeeEvaluationRating
                                {
                                    EvaluationID = EvaluationID,
                                    Position = ddlPositions.SelectedItem.Text,
                                    Category = category,
                                    Question = ((Literal)question.FindControl("LiteralQuestion")).Text,
                                    Evaluator = SessionState._User.UserName,
                                    EvaluatorID = SessionState._User.UserId,
                                    ReviewPeriod = ReviewPeriod,
                                    EmployeeRatingText = ((DropDownList)question.FindControl(evaluatorRatingListId)).SelectedItem.Text,
                                    EmployeeRating = ((DropDownList)question.FindControl(evaluatorRatingListId)).SelectedValue,
                                    Note = ((TextBox)question.FindControl("txtNote")).Text
                                };

                                iResult = _EvaluationClass.InsertEvaluationRating(objRating);
                                // This runs once for each question row, with the same arguments
                                // each time.
                                _EvaluationClass.UpdatEvaluatorsStatus(SessionState._User.UserId, EvaluationID);
                            }
                        }
                        



                        if (iResult > 0)
                        {
                            // The browser hides the loader, shows the toast and navigates to
                            // EvaluationForm.aspx after 2000 ms.
                            string script = $@"
                                    $('#loader').hide(); 
                                    toastr.success('Submitted successfully!');
                                    setTimeout(function() {{
                                        window.location.href = '/Evaluation/EvaluationForm.aspx';
                                    }}, 2000);";

                            ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _ErrorLog.InsertErrorlog(ex);
                    string errorMessage = "Something went wrong. Please try again.";
                    string script = $"toastr.error('{errorMessage}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                }
            }
        }

        /// <summary>
        /// Handles a change to a rating list inside a question row. The list's NamingContainer is
        /// the RepeaterItem, so FindControl finds that row's note and validator. "Unsatisfactory"
        /// turns the note validator on, both on the server and in the browser through
        /// ValidatorEnable; any other choice turns it off. The row's update panel is refreshed when
        /// present.
        /// </summary>
        protected void ddlRating_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DropDownList ddlEmployeeRatingMidYear = sender as DropDownList;

                if (ddlEmployeeRatingMidYear != null)
                {
                    // Get the parent RepeaterItem container (since ddl is inside the row)
                    RepeaterItem container = ddlEmployeeRatingMidYear.NamingContainer as RepeaterItem;

                    if (container != null)
                    {
                        // Locate the controls inside the same repeater row
                        TextBox txtNote = container.FindControl("txtNote") as TextBox;
                        RequiredFieldValidator rfvNote = container.FindControl("rfvNote") as RequiredFieldValidator;
                        UpdatePanel upEmployeeMyRating = container.FindControl("upEmployeeRating") as UpdatePanel;
                        if (txtNote != null && rfvNote != null)
                        {
                            if (ddlEmployeeRatingMidYear.SelectedItem.Text == "Unsatisfactory")
                            {
                                rfvNote.Enabled = true;
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "enableValidator",
                                    $"ValidatorEnable(document.getElementById('{rfvNote.ClientID}'), true);", true);
                            }
                            else
                            {
                                rfvNote.Enabled = false;
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "disableValidator",
                                    $"ValidatorEnable(document.getElementById('{rfvNote.ClientID}'), false);", true);
                            }

                            upEmployeeMyRating?.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Requires a note when the employee picks "Unsatisfactory", or rates at least 2 above the
        /// row's mid-year evaluator rating on GetRatingValue's scale. The validator is switched on
        /// the server and in the browser, with a script key that includes the row index. When no
        /// note is required, any typed note is cleared.
        /// </summary>
        protected void ddlRating_SelectedIndexChanged1(object sender, EventArgs e)
        {
            try
            {
                DropDownList ddlEmployeeRating = sender as DropDownList;
                if (ddlEmployeeRating == null) return;

                RepeaterItem container = ddlEmployeeRating.NamingContainer as RepeaterItem;
                if (container == null) return;

                // Controls inside row
                TextBox txtNote = container.FindControl("txtNote") as TextBox;
                RequiredFieldValidator rfvNote = container.FindControl("rfvNote") as RequiredFieldValidator;
                UpdatePanel upEmployeeMyRating = container.FindControl("upEmployeeRating") as UpdatePanel;
                DropDownList ddlEvaluatorRatingMidYear = container.FindControl("ddlEvaluatorRatingMidYear") as DropDownList;

                if (txtNote == null || rfvNote == null) return;

                // Determine if Note is required
                bool requireNote = false;

                // Case 1: Employee selection is Unsatisfactory
                if (ddlEmployeeRating.SelectedItem.Text == "Unsatisfactory")
                {
                    requireNote = true;
                }

                // Case 2: Employee rating exceeds Evaluator rating by 2 or more
                if (ddlEvaluatorRatingMidYear != null && !string.IsNullOrEmpty(ddlEvaluatorRatingMidYear.SelectedValue))
                {
                    // For example, employee "Highly Successful" (4) against evaluator "Needs
                    // Development" (2) gives 2 and requires a note; the reverse gives -2 and does
                    // not. "Not Applicable" counts as 6, so employee N/A against "Fully
                    // Satisfactory" (3) gives 3 and requires a note.
                    int employeeRatingVal = GetRatingValue(ddlEmployeeRating.SelectedItem.Text);
                    int evaluatorRatingVal = GetRatingValue(ddlEvaluatorRatingMidYear.SelectedItem.Text);

                    if (employeeRatingVal - evaluatorRatingVal >= 2)
                    {
                        requireNote = true;
                    }
                }

                // Enable/disable validator
                rfvNote.Enabled = requireNote;

                // Client-side enable/disable
                ScriptManager.RegisterStartupScript(
                    this, this.GetType(),
                    "toggleNoteValidator_" + container.ItemIndex,
                    $"ValidatorEnable(document.getElementById('{rfvNote.ClientID}'), {(requireNote ? "true" : "false")});",
                    true
                );

                // Clear note if not required
                if (!requireNote) txtNote.Text = string.Empty;

                // Refresh UI
                upEmployeeMyRating?.Update();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('Something went wrong');", true);
            }
        }

        /// <summary>
        /// Applies the employee-side rules to every question row: a note is required when the
        /// mid-year employee rating is "Unsatisfactory" or exceeds the mid-year evaluator rating by
        /// 2 or more. It returns false at the first row whose required note is missing or
        /// whitespace, and true otherwise, including when there are no rows. The mid-year lists are
        /// the ones checked, whichever period is selected.
        /// </summary>
        private bool ValidateNotesOnSubmit()
        {
            foreach (RepeaterItem catItem in rptCategories.Items)
            {
                Repeater rptQuestions = catItem.FindControl("rptQuestions") as Repeater;
                if (rptQuestions == null) continue;

                foreach (RepeaterItem qItem in rptQuestions.Items)
                {
                    DropDownList ddlEmployeeRating = qItem.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                    DropDownList ddlEvaluatorRating = qItem.FindControl("ddlEvaluatorRatingMidYear") as DropDownList;
                    TextBox txtNote = qItem.FindControl("txtNote") as TextBox;

                    if (ddlEmployeeRating == null) continue;

                    bool requireNote = false;

                    // Rule 1: Employee rating is Unsatisfactory
                    if (ddlEmployeeRating.SelectedItem?.Text == "Unsatisfactory")
                    {
                        requireNote = true;
                    }

                    // Rule 2: Difference >= 2 between Employee and Evaluator ratings
                    if (ddlEvaluatorRating != null && !string.IsNullOrEmpty(ddlEvaluatorRating.SelectedValue))
                    {
                        int empRatingVal = GetRatingValue(ddlEmployeeRating.SelectedItem.Text);
                        int evalRatingVal = GetRatingValue(ddlEvaluatorRating.SelectedItem.Text);

                        if (empRatingVal - evalRatingVal >= 2)
                        {
                            requireNote = true;
                        }
                    }

                    if (requireNote)
                    {
                        if (txtNote == null || string.IsNullOrWhiteSpace(txtNote.Text))
                        {
                            // If any row requires a note but doesn’t have one → invalid
                            return false;
                        }
                    }
                }
            }

            return true; // ✅ All rows pass validation
        }


        /// <summary>
        /// A note is required when the mid-year ratings differ by 3 or more in either direction, or
        /// when the evaluator picks "Unsatisfactory". hdn_Emp_Manager is set to "1" or "0" to
        /// match, and the row's evaluator update panel is refreshed.
        /// </summary>
        protected void ddlRatingEvaluator_SelectedIndexChanged1(object sender, EventArgs e)
        {
            try
            {
                DropDownList ddlEvaluatorRating = sender as DropDownList;

                if (ddlEvaluatorRating != null)
                {
                    // Get the parent RepeaterItem container (since ddl is inside the row)
                    RepeaterItem container = ddlEvaluatorRating.NamingContainer as RepeaterItem;

                    if (container != null)
                    {
                        // Locate the controls inside the same repeater row
                        DropDownList ddlEmployee = container.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                        TextBox txtNote = container.FindControl("txtNote") as TextBox;
                        RequiredFieldValidator rfvNote = container.FindControl("rfvNote") as RequiredFieldValidator;
                        UpdatePanel upEmployeeRating = container.FindControl("upEvaluatorRating") as UpdatePanel;
                        if (ddlEmployee != null && txtNote != null && rfvNote != null)
                        {
                            // Logic: Enable note if ratings differ by 3 or more, or evaluator = Unsatisfactory
                            int employeeRatingValue = GetRatingValue(ddlEmployee.SelectedItem.Text);
                            int evaluatorRatingValue = GetRatingValue(ddlEvaluatorRating.SelectedItem.Text);
                            // For example, employee 5 and evaluator 2, or employee 2 and evaluator
                            // 5, give 3 and require a note. An employee still at "Please select"
                            // counts as 0, so an evaluator choice of "Fully Satisfactory" (3)
                            // alone gives 3 and requires one.
                            if (Math.Abs(employeeRatingValue - evaluatorRatingValue) >= 3 || evaluatorRatingValue ==1)
                            {
                                rfvNote.Enabled = true;
                                hdn_Emp_Manager.Value = "1";
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "enableValidator",
                                    $"ValidatorEnable(document.getElementById('{rfvNote.ClientID}'), true);", true);
                            }
                            else
                            {
                                rfvNote.Enabled = false;
                                hdn_Emp_Manager.Value = "0";
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "disableValidator",
                                    $"ValidatorEnable(document.getElementById('{rfvNote.ClientID}'), false);", true);
                            }

                            upEmployeeRating?.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// A note is required only when the employee's mid-year rating exceeds the evaluator's by 2
        /// or more. The validator is switched on the server and in the browser, hdn_Emp_Manager
        /// mirrors the result, and the note is cleared when no note is required.
        /// </summary>
        protected void ddlRatingEvaluator_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                DropDownList ddlEvaluatorRating = sender as DropDownList;
                if (ddlEvaluatorRating == null) return;

                RepeaterItem container = ddlEvaluatorRating.NamingContainer as RepeaterItem;
                if (container == null) return;

                // Locate controls within repeater row
                DropDownList ddlEmployee = container.FindControl("ddlEmployeeRatingMidYear") as DropDownList;
                TextBox txtNote = container.FindControl("txtNote") as TextBox;
                RequiredFieldValidator rfvNote = container.FindControl("rfvNote") as RequiredFieldValidator;
                UpdatePanel upEmployeeRating = container.FindControl("upEvaluatorRating") as UpdatePanel;

                if (ddlEmployee == null || txtNote == null || rfvNote == null)
                    return;

                // If either rating is empty, do nothing
                if (string.IsNullOrEmpty(ddlEmployee.SelectedValue) || string.IsNullOrEmpty(ddlEvaluatorRating.SelectedValue))
                {
                    // Only the server-side validator is turned off here. No client script is
                    // registered, and the note text and hdn_Emp_Manager keep their values.
                    rfvNote.Enabled = false;
                    return;
                }

                // Convert ratings to numeric
                int employeeRatingValue = GetRatingValue(ddlEmployee.SelectedItem.Text);
                int evaluatorRatingValue = GetRatingValue(ddlEvaluatorRating.SelectedItem.Text);

                // Enable only when the employee rating exceeds the evaluator rating by 2 or more
                bool requireNote = employeeRatingValue - evaluatorRatingValue >= 2;

                // For example, employee 4 and evaluator 2 give 2 and require a note; employee 2
                // and evaluator 4 give -2, so no note is required and it is cleared.
                rfvNote.Enabled = requireNote;
                hdn_Emp_Manager.Value = requireNote ? "1" : "0";

                ScriptManager.RegisterStartupScript(
                    this, this.GetType(),
                    "toggleNoteValidator_" + container.ItemIndex,
                    $"ValidatorEnable(document.getElementById('{rfvNote.ClientID}'), {(requireNote ? "true" : "false")});",
                    true
                );

                if (!requireNote)
                    txtNote.Text = string.Empty;

                upEmployeeRating?.Update();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        // Function to assign numeric value to ratings
        private int GetRatingValue(string ratingText)
        {
            // The rating scale runs from 1 to 5, "Not Applicable" is 6, and any other text is 0. A
            // C# string switch matches exactly and is case-sensitive, so the Name values from
            // GetRatingQuestion must be spelled exactly like these cases. Because "Not Applicable"
            // is 6, it ranks above "Exceptional" in every difference computed by the handlers.
            switch (ratingText)
            {
                case "Unsatisfactory": return 1;
                case "Needs Development": return 2;
                case "Fully Satisfactory": return 3;
                case "Highly Successful": return 4;
                case "Exceptional": return 5;
                case "Not Applicable": return 6;
                default: return 0; // For empty or "Please select"
            }
        }




    }
}
