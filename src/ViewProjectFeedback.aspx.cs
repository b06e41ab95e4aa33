/*
 * Shows the feedback recorded for a project's tasks in a grid, with header labels that describe
 * one task. Each load switches on the page loader and fetches the rating-question set into
 * ratingDS. On the first request BindGrid reads ProjectID and TaskCategory from the query string.
 * When projectServiceId is present, GetTaskByTaskID fills the service, client, entity and deadline
 * labels.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public partial class ViewProjectFeedback : System.Web.UI.Page
    {
        #region classes
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        Feedback _FeedbackClass = new Feedback();
        TaskClass _TaskClass = new TaskClass();
        private DataSet ratingDS;
        #endregion classes
        #region Protected variables
        protected global::System.Web.UI.WebControls.Label lblTaskDes;
        protected global::System.Web.UI.WebControls.Label lblClient;
        protected global::System.Web.UI.WebControls.Label lblEntity;
        protected global::System.Web.UI.WebControls.Label lblDeadline;
        protected GridView GridView1;
        #endregion Protected variables
        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            PageLoaderHelper.ShowPageLoader(this);
            // Fetched on every request, postbacks included.
            ratingDS = _CommonClass.GetRatingQuestion();

            if (!Page.IsPostBack)
            {
                string projectServiceId = Request.QueryString["projectServiceId"];
                string projectId = Request.QueryString["ProjectId"];
                string success = Request.QueryString["Success"];
                BindGrid();
                if (!string.IsNullOrEmpty(projectServiceId))
                {
                    // Convert.ToInt32 turns a missing ProjectId into 0, while a non-numeric value
                    // throws FormatException.
                    GetTaskByTaskID(Convert.ToInt32(projectServiceId), Convert.ToInt32(projectId));
                }
            }
        }
        #endregion Page_Load
        #region GetTaskByTaskID
        private void GetTaskByTaskID(int projectServiceId, int ProjectId)
        {
            DataSet ds = _TaskClass.GetTaskDeadlinedeatils(projectServiceId, ProjectId);
            // Tables[0] is read directly, so the dataset must hold at least one table.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow row = ds.Tables[0].Rows[0];
                lblTaskDes.Text = row["Service"].ToString();
                lblClient.Text = row["Client"].ToString();
                lblEntity.Text = row["Entity"].ToString();
                // The direct cast needs a real DateTime in deadline; DBNull raises
                // InvalidCastException.
                DateTime date = (DateTime)row["deadline"];
                lblDeadline.Text = date.ToString("MM/dd/yyyy");
            }
        }
        #endregion GetTaskByTaskID
        #region BindGrid
        private void BindGrid()
        {
            try
            {
                // ASP.NET reads query keys case-insensitively, so "ProjectID" here and "ProjectId"
                // in Page_Load return the same value; a missing value converts to 0.
                string projectID = Request.QueryString["ProjectID"];
                string taskCategory = Request.QueryString["TaskCategory"];

                DataSet ds = _FeedbackClass.GetProjectFeedback(taskCategory, Convert.ToInt32(projectID));
                GridView1.DataSource = ds.Tables[0];
                GridView1.DataBind();
                // The loader is hidden only after a successful bind.
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        #endregion BindGrid
    }
}
