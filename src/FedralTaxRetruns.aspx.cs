/*
 * Shows an admin view of federal task data in a repeater. The page loader overlay is switched on
 * at every load, and on the first request BindRepeater fetches the dataset, binds its first table
 * and hides the loader. Any failure is logged and reported to the user as a toastr error rather
 * than raised as an unhandled exception.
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
    public partial class FedralTaxRetruns : System.Web.UI.Page
    {
        private const string ContactsSessionKey = "Contacts";
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        #region Classes
        FillControls _FillControls = new FillControls();
        AdminDashboardClass _AdminClass = new AdminDashboardClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        #endregion Classes

        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            // The loader is shown on every request, postbacks included, but only BindRepeater
            // hides it, and only after binding succeeds.
            PageLoaderHelper.ShowPageLoader(this);
            if (!IsPostBack)
            {
                // Bound only on the first request; on postbacks the repeater is rebuilt from view
                // state.
                BindRepeater();
            }
        }
        #endregion
        #region Data
        #region BindRepeater
        private void BindRepeater()
        {
            try
            {
                DataSet dt = _AdminClass.GetFedralTaskViewForAdmin();
                // Only the first table of the returned set is used; any further tables are
                // ignored.
                _FillControls.FillRepeater(Repeater1, dt.Tables[0]);

                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                // HidePageLoader is skipped on this path, and the fixed message is sent to the
                // browser instead of the exception details.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }

        }
        #endregion BindRepeater
        #endregion Data
    }
}
