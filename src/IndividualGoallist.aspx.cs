/*
 * Lists submitted goals in a repeater, drawing them from the EvaluationUserGoal class, the same
 * class the employee evaluation page reads. Every logged-in user sees the whole first table, with
 * no manager or role filter. Page_Load checks the session and shows the page loader. Only on the
 * first request does it run FirstPos and then BindRepeater, which binds the rows and hides the
 * loader, or logs and reports any failure.
 */
using System;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using System.Data;
using Newtonsoft.Json;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json.Bson;
using static iTextSharp.text.pdf.AcroFields;
using System.Net.NetworkInformation;
using System.Net.Mail;

namespace ElreDor
{
    public partial class IndividualGoallist : System.Web.UI.Page
    {
        #region Variable(s)
        FillControls _FillControls = new FillControls();
        EvaluationUserGoal _EvaluationClass = new EvaluationUserGoal();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        UserClass _UserClass = new UserClass();
        private const string ContactsSessionKey = "Contacts";

        #endregion

        #region Private Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // Requests without a user or role go to the login page before any loader or data work.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            PageLoaderHelper.ShowPageLoader(this);
            if (!IsPostBack)
            {
                FirstPos();
                BindRepeater();
            }
        }
        #endregion

        #region Methods
        private void BindRepeater()
        {
            try
            {
                // user list of who posted their evaluations
                DataSet ds = _EvaluationClass.GetUsersSubmittedGoals();

                // Only Tables[0] is bound; a missing DataSet or table throws into the catch.
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
               
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // This is registered as a startup script, so the toast runs when the page renders
                // in the browser.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('Something went wrong');", true);
            }
        }

        private void FirstPos()
        {
            FillProjectLead();
        }

        private void FillProjectLead()
        {
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
        }
        #endregion
    }
}
