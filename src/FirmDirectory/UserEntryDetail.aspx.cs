/*
 * Lists employees in a repeater. Page_Load turns away requests without a session user or role and
 * shows the page loader on every request. On the first load it binds the first table from
 * GetEmployeeDetails to Repeater1 and then hides the loader.
 */
using AjaxControlToolkit;
using ElreDor.Classes;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.FirmDirectory
{
    public partial class UserEntryDetail : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        private ErrorLog _ErrorLog = new ErrorLog();
        private UserClass _UserClass = new UserClass();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            // The loader is shown on every request, postbacks included, but only BindRepeater
            // hides it, after a successful bind.
            PageLoaderHelper.ShowPageLoader(this);

            if (!IsPostBack)
            {
                // Binding happens only on the first load, and postbacks rely on the repeater's
                // view state.
                BindRepeater();
            }
        }
       
        private void BindRepeater()
        {
            try
            {
                // Only the first table of the returned DataSet is bound.
                var ds = _UserClass.GetEmployeeDetails();
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception)
            {
                // On failure a generic toast is registered and the HidePageLoader call above is
                // skipped.
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(
                                this,
                                this.GetType(),
                                "showErrorMessage",
                                errorScript,
                                true
                            );
            }
        }

    }

}
