/*
 * On the first request with a TaskID query value, shows a toastr success notice when Success is
 * "1" or hides the submit button otherwise. It then fetches the task by its integer ID and, when a
 * row comes back, shows that row's Service value in lblTaskDes.
 */
using ElreDor.Classes;
using System;
using System.Data;

namespace ElreDor
{
    public partial class ProjectFeedbackTaxManager : System.Web.UI.Page
    {
        TaskClass _TaskClass = new TaskClass();
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                string TaskID = Request.QueryString["TaskID"];
                string Success = Request.QueryString["Success"]; // Get Success param

                if (!string.IsNullOrEmpty(TaskID))
                {
                    // Show success message if success = 1, otherwise hide submit button
                    if (Success == "1")
                    {
                        string msg = "toastr.success('Status Completed Successfully');";
                        System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", msg, true);
                    }
                    else
                    {
                        btnSubmit.Visible = false;
                    }

                    // The string is converted only after the empty check, but text like "12a"
                    // still throws during conversion.
                    GetTaskByTaskID(Convert.ToInt32(TaskID));
                }
            }
        }

        private void GetTaskByTaskID(int TaskID)
        {
            DataSet ds = _TaskClass.GetTaskByTaskID(TaskID);
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                // Only the first row is read, and a DBNull Service value shows as an empty label
                // because its ToString returns an empty string.
                lblTaskDes.Text = dr["Service"].ToString();
            }
        }
    }
}
