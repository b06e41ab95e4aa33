/*
 * Shows one task's details and its saved feedback, and lets a signed-in user submit three ratings
 * and a note for that task. Page_Load sends users without a session to the login page. On first
 * load it reads TaskID and Success from the query string and fills the task labels and any saved
 * ratings. When a TaskID is given, any Success value other than "1" makes the form read-only. The
 * submit handler reads TaskID from the query string again on postback and reports each outcome
 * through toastr startup scripts.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Task
{
    public partial class TaskFeedback : System.Web.UI.Page
    {
        /// <summary>
        /// These helpers belong to the page instance, and a new page is built for each request, so
        /// they hold no state between requests.
        /// </summary>
        TaskClass _TaskClass = new TaskClass();
        Feedback _Feedback = new Feedback();
        ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionState._User == null)
            {
                // Passing true ends the response here, so the rest of the load does not run for a
                // user without a session.
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // The IsPostBack check keeps the saved values from being reloaded over the user's
            // dropdown choices when the submit button posts back.
            if (!Page.IsPostBack)
            {
                string taskId = Request.QueryString["TaskID"];
                string TaskActionProgress = Request.QueryString["Success"];
                if (!string.IsNullOrEmpty(taskId))
                {
                    if (TaskActionProgress == "1")
                    {
                        string script = "toastr.success('Task Completed Successfully');";
                        ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "showSuccessMessage", script, true);
                    }
                    else
                    {
                        // In read-only mode txtNote is still editable, but nothing can be saved
                        // because the submit button is hidden.
                        btnSubmit.Visible = false;
                        ddlRating1.Enabled = false;
                        ddlRating2.Enabled = false;
                        ddlRating3.Enabled = false;
                    }

                    // Both loads parse the same query value, filling the task labels first and
                    // then the saved ratings.
                    GetTaskByTaskID(Convert.ToInt32(taskId));
                    LoadFeedbackDetails(Convert.ToInt32(taskId));
                }
            }
        }

        private void GetTaskByTaskID(int TaskID)
        {
            var data = _TaskClass.GetTaskByTaskID(TaskID);
            {
                // Only the first row of the first table is used; an empty result leaves the labels
                // as they are in the markup.
                if (data != null && data.Tables[0].Rows.Count > 0)
                {
                    DataRow row = data.Tables[0].Rows[0];
                    lblTaskDes.Text = row["TaskDescription"].ToString();
                    lblClient.Text = row["Client"].ToString();
                    lblEntity.Text = row["Entity"].ToString();
                    // The cast needs deadline to hold a DateTime, which is then shown as a
                    // zero-padded month/day/year.
                    DateTime date = (DateTime)row["deadline"];
                    lblDeadline.Text = date.ToString("MM/dd/yyyy");

                }
            }
        }
        private void LoadFeedbackDetails(int TaskID)
        {
            try
            {
                var data = _Feedback.GetFeedbackByTaskID(TaskID);

                if (data != null && data.Tables[0].Rows.Count > 0)
                {
                    DataRow row = data.Tables[0].Rows[0];

                    // Populate dropdowns and textbox from the saved feedback
                    ddlRating1.SelectedValue = row["Q1_Rating"].ToString();
                    ddlRating2.SelectedValue = row["Q2_Rating"].ToString();
                    ddlRating3.SelectedValue = row["Q3_Rating"].ToString();
                    txtNote.Text = row["Note"].ToString();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and the user sees only a generic message.
                _ErrorLog.InsertErrorlog(ex);
                string script = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnSubmit_Click(object sender, EventArgs e)
        {
            try
            {
                // The postback keeps the page URL, so TaskID is still in the query string.
                int taskID = Convert.ToInt32(Request.QueryString["TaskID"]);
                // int.Parse throws if a dropdown's selected value is not numeric, and that
                // exception goes to the catch below.
                int rating1 = int.Parse(ddlRating1.SelectedValue);
                int rating2 = int.Parse(ddlRating2.SelectedValue);
                int rating3 = int.Parse(ddlRating3.SelectedValue);
                string note = txtNote.Text.Trim();

                // A false result is reported as feedback that already exists for this task.
                if (_Feedback.InsertTaskFeedback(taskID, rating1, rating2, rating3, note))
                {
                    string script = "toastr.success('Feedback submitted successfully!');";
                    ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "showSuccessMessage", script, true);
                }
                else
                {
                    // Notify the user that feedback already exists
                    string script = "toastr.error('Feedback already exist for this task.');";
                    ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "showErrorMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this.Page, this.GetType(), "showErrorMessage", script, true);
            }
        }
    }
}
