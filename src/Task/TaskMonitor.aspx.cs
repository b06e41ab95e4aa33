/*
 * Lists all tasks for an administrator in a repeater, but only for a session user that has a role.
 * Page_Load sends anyone else to the login page, shows the page loader on every request and binds
 * only on first load. BindRepeater hides the loader only after a successful bind, and a failure is
 * logged and shown as an error toast.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Task
{
    public partial class TaskMonitor : Page
    {
        private const string ContactsSessionKey = "Contacts";
        FillControls _FillControls = new FillControls();
        protected HtmlGenericControl DivError;
        AdminDashboardClass _AdminClass = new AdminDashboardClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        protected void Page_Load(object sender, EventArgs e)
        {

            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // Passing true ends the response, so nothing below runs for a user without a role.
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            PageLoaderHelper.ShowPageLoader(this);
            if (!IsPostBack)
            {
                BindRepeater();
            }

        }
        private void BindRepeater()
        {
            try
            {
                var taskView = _AdminClass.GetTaskViewForAdmin();
                // Only the first table of the returned data set is bound.
                _FillControls.FillRepeater(Repeater1, taskView.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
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
