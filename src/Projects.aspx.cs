/*
 * Lists every project in a repeater for signed-in users. The list is fetched and bound on every
 * request. A failure is logged, and a toastr error message is shown instead of an error page.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public class Projects : System.Web.UI.Page
    {
        private const string ContactsSessionKey = "Contacts";

        protected HtmlGenericControl DivError;
        protected Repeater Repeater1;

        #region Class object
        FillControls _FillControls = new FillControls();
        ProjectClass _ProjectClass = new ProjectClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // Users without a session user or role are redirected, and the response ends.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
            }
            else
            {
                PageLoaderHelper.ShowPageLoader(this);
                // Binding is not guarded by IsPostBack, so the list is fetched again on every
                // postback.
                BindRepeater();
            }
        }
        private void BindRepeater()
        {
            try
            {
                DataSet objResult = _ProjectClass.GetProjects();

                // A result with no tables throws here, and the catch below handles it.
                DataTable objResultTable = objResult.Tables[0];
                Repeater1.DataSource = objResultTable;

                Repeater1.DataBind();


            }
            catch (Exception ex)
            {
             
                // Any failure is logged first. The startup script is then registered under one
                // key, so the toast is added at most once per response.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = " toastr.error('" + message + "');";

                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {

        }
        protected void btnApplyColumnChanges_Click(object sender, EventArgs e)
        {
       

        }

    }
}
