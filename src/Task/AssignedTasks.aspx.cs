/*
 * Shows the signed-in user the tasks assigned to them in a repeater. Page_Load turns away requests
 * that have no user role, shows the page loader, and binds only on the first load. BindRepeater
 * fetches the user's tasks, fills the repeater from the first table and hides the loader. On any
 * failure it logs the exception and shows a generic error toast.
 */
using System;
using System.Data;
using ElreDor.Classes;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Task
{
    public partial class AssignedTasks : Page
    {
        private FillControls _FillControls = new FillControls();
        private TaskClass _TaskClass = new TaskClass();
        private ErrorLog _ErrorLog = new ErrorLog();
        private Common _CommonClass = new Common();
        private const string ContactsSessionKey = "Contacts";

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the browser to the login page, and endResponse
            // true stops the request here.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            PageLoaderHelper.ShowPageLoader(this);

            if (!IsPostBack)
            {
                // Only the first load binds, so postbacks do not fetch the tasks again.
                BindRepeater();
            }
        }

        private void BindRepeater()
        {
            try
            {
                DataSet ds = _TaskClass.GetTaskByUserID(SessionState._User.UserId);
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                // This is reached only when the bind succeeds, so after a failure the loader stays
                // shown.
                PageLoaderHelper.HidePageLoader(this);

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(),
                    "showErrorMessage", script, true);
            }
        }

    }
}
