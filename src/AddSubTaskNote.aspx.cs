/*
 * Shows a parent task's details beside one of its sub-tasks, and lets the user change that
 * sub-task's internal status and note and post comments on it. On the first load, the status
 * dropdown is filled before GetTaskByTaskID sets its selected value from the sub-task row, so that
 * order matters. Comments are then bound by the SubTaskID query value. Both query values are read
 * again on every postback, so the page URL must keep carrying them. Saving a status and posting a
 * comment each report the outcome with a client-side toastr script and log any exception through
 * the shared error log.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;


namespace ElreDor
{
    public partial class AddSubTaskNote : System.Web.UI.Page
    {
        /// <summary>
        /// Helper objects are created fresh with each page instance, and ASP.NET makes a new page
        /// instance for every request.
        /// </summary>
        FillControls _FillControls = new FillControls();
        TaskClass _TaskClass = new TaskClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();

        protected void Page_Load(object sender, EventArgs e)
        {

            // Runs only on the first request, because on postbacks view state keeps the control
            // values. Rebinding here would overwrite the user's dropdown and note edits before the
            // click handlers read them.
            if (!this.Page.IsPostBack)
            {
                // The dropdown must be filled before GetTaskByTaskID assigns SelectedValue, or
                // there would be no items to match.
                FirstPos();
                string TaskID = Request.QueryString["TaskID"];
                string SubTaskID = Request.QueryString["SubTaskID"];
                if (!string.IsNullOrEmpty(TaskID))
                {
                    // The click handler reads the task id back from CommandArgument, which view
                    // state keeps across the postback.
                    btnTaskNote.CommandArgument = TaskID;
                    GetTaskByTaskID(Convert.ToInt32(TaskID));
                    // SubTaskID is not checked here; comments are keyed by the sub-task, not the
                    // task.
                    BindComments(Convert.ToInt32(SubTaskID));
                }
            }
        }
        private void GetTaskByTaskID(int TaskID)
        {
            DataSet dataSet = _TaskClass.GetTaskByTaskID(TaskID);

            // Only the first row of the first table is used. With no rows, the labels keep their
            // markup defaults and the sub-task fields are not loaded either.
            if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
            {
                DataRow row = dataSet.Tables[0].Rows[0];

                // Assign values to controls
                btnTaskNote.Text = row["TaskDescription"].ToString();
                lblClient.Text = row["Client"].ToString();
                lblEntity.Text = row["Entity"].ToString();
                Label1.Text = row["Service"].ToString();
                // The direct cast needs deadline to be a non-null DateTime; a DBNull value throws
                // InvalidCastException.
                DateTime deadlineDate = (DateTime)row["deadline"];
                lblDeadline.Text = deadlineDate.ToString("MM/dd/yyyy");
                lblAssignTo.Text = row["AssignUser"].ToString();
                lblPrjectName.Text = row["projectname"].ToString();
                lblProjectOwner.Text = row["ProjectOwner"].ToString();
                lblProjectLead.Text = row["ProjectLead"].ToString();
                lblLocation.Text = row["Location"].ToString();
                // Unlike deadline, the external and internal deadlines are shown with plain
                // ToString and no fixed format.
                lblExternalDeadline.Text = row["ExternalDeadline"].ToString();
                lblInternalDeadline.Text = row["InternalDeadline"].ToString();

                DataRow currentDataSet = _TaskClass.GetSubTasksBySubTaskID(Convert.ToInt32(Request.QueryString["SubTaskID"]));
                if (currentDataSet != null)
                {
                    lblTaskDes.Text = currentDataSet["SubTaskDescription"].ToString();
                    // The value must match one of the Id values loaded by GetTaskStatus for the
                    // selection to apply.
                    ddlInternalstatus.SelectedValue = currentDataSet["InternalStatusID"].ToString();
                    txtInternalNote.Value = currentDataSet["InternalStatusNote"].ToString();  
                }
            }
        }
        private void FirstPos()
        {
            GetTaskStatus();
        }

        private void BindComments(long taskId)
        {
            DataTable dataTable = _TaskClass.GetSubTaskComments(taskId);
            rptComments.DataSource = dataTable;
            rptComments.DataBind();
        }
        private void GetTaskStatus()
        {
            DataTable taskStatusTable = _CommonClass.GetTaskStatus().Tables[0];
            // Name becomes each item's text and Id its value; btnSaveAction_Click relies on both.
            _FillControls.FillDropDownList(ddlInternalstatus, taskStatusTable, "Name", "Id", "", "", "");
        }

        protected void btnTaskNote_Click(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            string TaskID = button.CommandArgument;

            if (!string.IsNullOrEmpty(TaskID))
            {
                // Goes to the task-level note page for the parent task; Response.Redirect ends the
                // current response.
                string url = "AddTaskNote.aspx?TaskID=" + TaskID;
                Response.Redirect(url);
            }
        }

        protected void btnSaveAction_Click(object sender, EventArgs e)
        {
            try
            {                
                // Get the SubTaskID from the query string
                Int64 subTaskId = Convert.ToInt64(Request.QueryString["SubTaskID"]);

                // Convert.ToInt64 throws on a non-numeric value, and the catch below handles that.
                Int64 selectedStatusValue = Convert.ToInt64(ddlInternalstatus.SelectedValue);
                // Both the status id and its display text are passed, so the update receives the
                // name as well as the key.
                string selectedStatusName = ddlInternalstatus.SelectedItem.Text; 
                string statusNote = txtInternalNote.Value;

                _TaskClass.UpdateSubTaskAction(subTaskId, selectedStatusValue, selectedStatusName, statusNote);

                // The script runs in the browser after the postback, so toastr must be loaded on
                // the page.
                ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", "toastr.success('Task updated successfully!');", true);
            }
            catch (Exception ex)
            {
                // The exception details go only to the error log; the user sees a generic message.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void SubmitBtn_Click(object sender, EventArgs e)
        {
            try { 
            // Trimming makes a whitespace-only comment count as empty.
            var comment = editor.Text.Trim();
            var createdDate = DateTime.Now.ToString("g");


            if (!string.IsNullOrEmpty(comment))
            {
                    Int64 subTaskId = Convert.ToInt64(Request.QueryString["SubTaskID"]);
                    // The commenter's id and name come from the session user, not from the form.
                    Int64 CommentedBy = SessionState._User.UserId;
                    string CommentedByName = SessionState._User.UserName;
                    string TaskNote = comment;                    
                _TaskClass.SaveSubTaskComment(subTaskId, CommentedBy, CommentedByName, TaskNote);
                // Clearing the editor and rebinding in the same response makes the new comment
                // appear at once.
                editor.Text = "";
                BindComments(subTaskId);
            }
            else
            {
                ClientScript.RegisterStartupScript(GetType(), "Alert", "alert('Comment cannot be empty.');", true);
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
}
