/*
 * Collects project feedback ratings. On first load it binds the feedback categories, and for each
 * category it binds that category's questions. Through nested repeaters it binds one rating
 * dropdown per user assigned to the project, next to a matching list of user names. The project
 * service's task, client, entity and deadline fill the header labels. On submit the page walks the
 * same nested repeaters and stores one feedback row per category, question and user, pairing users
 * with dropdowns by position. The rating options are loaded on every request and shared with the
 * dropdown binding handler.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.HtmlControls;

namespace ElreDor
{
    public class ProjectFeedback : System.Web.UI.Page
    {
        /// <summary>
        /// Rating options, read from the Name and Id columns of the first table; filled in
        /// Page_Load before any binding so rptUserDropdowns_ItemDataBound can read it.
        /// </summary>
        DataSet ratingDS;
        /// <summary>
        /// Latest assigned-user result; each category and question bind overwrites it, so it only
        /// holds the most recent query.
        /// </summary>
        DataSet DsetAssignUsers;

        protected Label lblTaskDes;
        protected Label lblClient;
        protected Label lblEntity;
        protected Label lblDeadline;
        protected Repeater rptCategories;
        protected Button btnSubmit;

        #region Local Variables
        readonly TaskClass _TaskClass = new TaskClass();
        readonly ErrorLog _ErrorLog = new ErrorLog();
        readonly FillControls _FillControls = new FillControls();

        Common _CommonClass = new Common();
        readonly EvaluationUser _EvaluationClass = new EvaluationUser();
        readonly Feedback _FeedbackClass = new Feedback();


        /// <summary>
        /// Refilled from the query string inside the item handlers; Page_Load declares its own
        /// local of the same name.
        /// </summary>
        string ProjectId = "";
        string TaskCategory = "";
       

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // Loaded before BindCategories, because binding the categories cascades into the
            // dropdown handler that reads ratingDS.
            ratingDS = _CommonClass.GetRatingQuestion();

            if (!Page.IsPostBack)
            {
                string projectServiceId = Request.QueryString["projectServiceId"];
                string ProjectId = Request.QueryString["ProjectId"];
                string success = Request.QueryString["Success"];

                // Categories are bound even when projectServiceId is missing, so the form still
                // shows, without task details.
                BindCategories();

                if (!string.IsNullOrEmpty(projectServiceId))
                {
                    // Only a Success value of exactly 1 keeps the submit button; any other value,
                    // including none, hides it.
                    if (success == "1")
                    {
                        string script = "toastr.success('Status Completed Successfully');";
                        ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);
                    }
                    else
                    {
                        btnSubmit.Visible = false;
                    }

                    // Convert.ToInt32 turns a missing ProjectId into 0 but throws FormatException
                    // on non-numeric text, which is not caught in Page_Load.
                    GetTaskByTaskID(Convert.ToInt32(projectServiceId), Convert.ToInt32(ProjectId));
                }
            }
        }

        // Method to fetch the deadline details of the project service
        private void GetTaskByTaskID(int projectServiceId, int ProjectId)
        {
            // Only the first row of the first table is used; the Tables[0] access assumes the
            // result contains at least one table.
            DataSet deadlineDs = _TaskClass.GetTaskDeadlinedeatils(projectServiceId, ProjectId);
            if (deadlineDs != null && deadlineDs.Tables[0].Rows.Count > 0)
            {
                DataRow deadlineDr = deadlineDs.Tables[0].Rows[0];

                lblTaskDes.Text = deadlineDr["Service"].ToString();
                lblClient.Text = deadlineDr["Client"].ToString();
                lblEntity.Text = deadlineDr["Entity"].ToString();
                // A direct cast, so a DBNull deadline throws InvalidCastException instead of
                // leaving the label empty.
                DateTime deadline = (DateTime)deadlineDr["deadline"];
                // In a custom format the slash is the current culture's date separator, so the
                // output follows month, day, four-digit year order with that separator.
                lblDeadline.Text = deadline.ToString("MM/dd/yyyy");
            }
        }

        // Method to fetch distinct categories and bind them to the Repeater
        private void BindCategories()
        {
            try
            {
                DataSet dsCategory = _FeedbackClass.GetFeedBackQuestionsByCategory();
                // With no DataMember set, the Repeater binds the DataSet's first table, which is
                // why the item handler receives DataRowView items.
                rptCategories.DataSource = dsCategory;
                rptCategories.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errMsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errMsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        // Method to bind the nested Repeaters when a category is data-bound
        protected void rptCategories_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                // Header, footer and separator items carry no data row and are skipped.
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DataRowView drv = (DataRowView)e.Item.DataItem;
                    string category = drv["Category"].ToString();


                    Repeater rptQuestions = (Repeater)e.Item.FindControl("rptQuestions");
                    if (rptQuestions != null)
                    {
                        // One database call per category row. Binding here fires
                        // rptQuestions_ItemDataBound for every question before this handler
                        // continues.
                        DataSet dsQuestions = _FeedbackClass.GetProjectFeedbackQuestionsByCategory(category); 
                        rptQuestions.DataSource = dsQuestions;
                        rptQuestions.DataBind();
                    }

                    // Controls are found by index-suffixed IDs: item 2 looks for heading2 and
                    // collapse2. If either is missing, the attribute block below is skipped.
                    HtmlGenericControl headingControl = (HtmlGenericControl)e.Item.FindControl("heading" + e.Item.ItemIndex.ToString());
                    HtmlGenericControl collapseControl = (HtmlGenericControl)e.Item.FindControl("collapse" + e.Item.ItemIndex.ToString());

                    // Ensure unique IDs are set
                    if (headingControl != null && collapseControl != null)
                    {
                        // Links each collapse panel to its own heading through aria-labelledby, so
                        // every category's expand and collapse pair refers to the right header.
                        headingControl.Attributes["id"] = "heading" + e.Item.ItemIndex.ToString();
                        collapseControl.Attributes["id"] = "collapse" + e.Item.ItemIndex.ToString();
                        collapseControl.Attributes["aria-labelledby"] = "heading" + e.Item.ItemIndex.ToString();
                    }

                    ProjectId = Request.QueryString["ProjectId"];
                    TaskCategory = Request.QueryString["TaskCategory"];
                    // Without TaskCategory no user names are bound, and btnSubmit_Click then finds
                    // no users and inserts nothing for that category.
                    if (!string.IsNullOrEmpty(TaskCategory))
                    {
                        Repeater rptUserNames = (Repeater)e.Item.FindControl("rptUserNames");
                        // Same query as the dropdown binding, so rptUserNames and every
                        // rptUserDropdowns list the users in the same order. btnSubmit_Click
                        // relies on that order to match names with ratings.
                        DsetAssignUsers = _FeedbackClass.GetProjectAssignUser(TaskCategory, Convert.ToInt32(ProjectId));                        
                        // An empty result leaves rptUserNames unbound.
                        if (DsetAssignUsers != null && DsetAssignUsers.Tables[0].Rows.Count > 0)
                        {                            
                            rptUserNames.DataSource = DsetAssignUsers.Tables[0];
                            rptUserNames.DataBind();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure here, such as a non-numeric ProjectId, is logged and reported for this
                // item only; the remaining categories still bind.
                _ErrorLog.InsertErrorlog(ex);
                string errMsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errMsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void rptQuestions_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    Repeater rptUserDropdowns = (Repeater)e.Item.FindControl("rptUserDropdowns");
                    if (rptUserDropdowns != null)
                    {
                        ProjectId = Request.QueryString["ProjectId"];
                        TaskCategory = Request.QueryString["TaskCategory"];
                        // Runs once per question, so a category with five questions makes five
                        // calls with the same arguments. There is no null check, so a null result
                        // throws and lands in the catch.
                        DsetAssignUsers = _FeedbackClass.GetProjectAssignUser(TaskCategory, Convert.ToInt32(ProjectId));
                        rptUserDropdowns.DataSource = DsetAssignUsers.Tables[0];
                        rptUserDropdowns.DataBind();
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errMsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errMsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void rptUserDropdowns_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DropDownList ddlEmployeeRating = (DropDownList)e.Item.FindControl("ddlEmployeeRating");
                    if (ddlEmployeeRating != null)
                    {
                        // Each user's dropdown gets the rating options, showing Name and posting
                        // Id.
                        ddlEmployeeRating.DataSource = ratingDS.Tables[0];
                        ddlEmployeeRating.DataTextField = "Name";
                        ddlEmployeeRating.DataValueField = "Id";
                        ddlEmployeeRating.DataBind();
                        // Inserted after DataBind, which replaces the item list. The empty-valued
                        // placeholder is selected by default, so an untouched dropdown posts an
                        // empty SelectedValue.
                        ddlEmployeeRating.Items.Insert(0, new ListItem("Please select", ""));

                        Literal litQuestion = (Literal)e.Item.FindControl("LiteralQuestion");
                        Label lblUserName = (Label)e.Item.FindControl("lblUserName");
                        if (litQuestion != null && lblUserName != null)
                        {
                            string questionText = litQuestion.Text;
                            string userName = lblUserName.Text;                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errMsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errMsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                string Category = "";
               

                // Iterate through categories
                foreach (RepeaterItem categoryItem in rptCategories.Items)
                {
                    // Page_Load does not rebind on postback, so these repeaters hold the items
                    // bound on first load, restored from view state.
                    Repeater rptQuestions = (Repeater)categoryItem.FindControl("rptQuestions");
                    Repeater rptUserNames = (Repeater)categoryItem.FindControl("rptUserNames");
                    Literal litCategory = (Literal)categoryItem.FindControl("LiteralCategory");
                    if (litCategory == null)
                    {
                        // Thrown so the outer catch logs it and the whole submission stops with
                        // the generic error toast.
                        throw new Exception("LiteralCategory not found in RepeaterItem");
                    }
                    Category = litCategory.Text;

                    // Extract the user IDs and names once from rptUserNames
                    List<UserInfo> users = new List<UserInfo>();
                    foreach (RepeaterItem userItem in rptUserNames.Items)
                    {
                        Label lblUserName = (Label)userItem.FindControl("lblUserName");
                        Label lblUserId = (Label)userItem.FindControl("lblUserID");
                        if (lblUserName != null && lblUserId != null)
                        {
                            // Convert.ToInt64 throws on a non-numeric user ID label, which also
                            // stops the submission.
                            users.Add(new UserInfo
                            {
                                UserID = Convert.ToInt64(lblUserId.Text),
                                UserName = lblUserName.Text
                            });
                        }
                    }

                    // Iterate through each question in the category
                    foreach (RepeaterItem questionItem in rptQuestions.Items)
                    {
                        Literal litQuestion = (Literal)questionItem.FindControl("LiteralQuestion");
                        // A question item without LiteralQuestion throws NullReferenceException
                        // into the catch.
                        string questionText = litQuestion.Text;

                        // Inner loop: For each user, find the corresponding repeater inside the current question
                        Repeater rptUserDropdowns = (Repeater)questionItem.FindControl("rptUserDropdowns");

                        // Loop through each user in the users list and corresponding repeater items
                        for (int i = 0; i < users.Count; i++)
                        {
                            UserInfo user = users[i];
                            // Position i pairs users[i] with the i-th dropdown. If a question has
                            // fewer dropdown items than there are users, the indexer throws
                            // ArgumentOutOfRangeException.
                            RepeaterItem dropdownItem = rptUserDropdowns.Items[i]; // Match user with corresponding dropdown

                            DropDownList ddlUserRating = (DropDownList)dropdownItem.FindControl("ddlEmployeeRating");
                            string rating = ddlUserRating.SelectedValue;
                            // When nothing was chosen, SelectedItem is the placeholder, giving an
                            // empty rating and the text Please select.
                            string ratingText = ddlUserRating.SelectedItem.Text;

                            // Insert the user feedback into the database
                            _FeedbackClass.InsertProjectFeedback(Convert.ToInt64(Request.QueryString["ProjectId"]), lblTaskDes.Text, questionText, rating, ratingText, user.UserID, user.UserName, Category);
                        }
                    }
                }

                // Show success message
                string script = @"
    toastr.success('Feedback submitted successfully');
    setTimeout(function() {
        window.location.href = '/Project/UserProjects.aspx';
    }, 1000);";
                // The browser redirects one second after the success toast appears.
                ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);
            }
            catch (Exception ex)
            {
                // Log the error and show a user-friendly message
                _ErrorLog.InsertErrorlog(ex);
                string errMsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errMsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
    }

}
