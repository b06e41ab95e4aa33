/*
 * Fetches team goal rows from GetAllTeamGoalsForManageApprovals and shows them in Repeater1, only
 * for a session user who has a role. Page_Load sends everyone else to the login page, shows the
 * page loader, and binds only on the first request; postbacks rebuild the repeater from its own
 * state.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor.Evaluation
{
    public class ManageTeamGoal : Page
    {
        private readonly FillControls _FillControls = new FillControls();
        private readonly EvaluationUserGoal _EvaluationClass = new EvaluationUserGoal();
        private readonly ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
           if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // Passing true ends the response here, so the return only keeps the compiler and
                // readers from assuming execution continues.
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

                DataSet ds = _EvaluationClass.GetAllTeamGoalsForManageApprovals();
                // A null data set or one with no tables becomes a null table, which FillRepeater
                // receives as is.
                DataTable dt = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
                _FillControls.FillRepeater(Repeater1, dt);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // Logs the exception and shows a generic toastr error; HidePageLoader is not
                // called on this path.
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('Something went wrong');", true);
            }
        }

        protected System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected System.Web.UI.WebControls.Repeater Repeater1;
    }
}
