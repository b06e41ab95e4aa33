/*
 * Lists tax forms for signed-in users. A request without a user, or with a user whose role is
 * empty, is sent to the login page. Otherwise the page loader is shown on every request, and on
 * the first load the forms are fetched and their first table is bound to the repeater. Any failure
 * during binding is logged and shown as a toast.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public class GlobalTaxForms : System.Web.UI.Page
    {
        readonly FillControls _FillControls = new FillControls();
        readonly StateTaxFormsClass _StateTaxFormsClass = new StateTaxFormsClass();
        readonly ErrorLog _ErrorLog = new ErrorLog();
        protected HtmlGenericControl DivError;
        protected Repeater Repeater1;


        protected void Page_Load(object sender, EventArgs e)
        {
            // A user object with an empty role counts as not signed in, the same as having no user
            // at all.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // Passing true ends the response, so nothing after this runs for the redirected
                // request.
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

                DataSet ds = _StateTaxFormsClass.GetTaxForms();
              
                // A null result, or one with no tables, clears the repeater rather than leaving
                // earlier items bound.
                if (ds != null && ds.Tables.Count > 0)
                {
                    _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                }
                else
                {
                    Repeater1.DataSource = null;
                    Repeater1.DataBind();
                }              

                // Reached only when binding finished without an exception; the catch path leaves
                // the loader as it was.
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errMsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errMsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
    }  

}
