/*
 * Fills a repeater once, on first load, from the first table of the data set returned by
 * GetRemovedUsers. Any error is logged and shown as a toastr message.
 */
using ElreDor.Classes;
using System;
using System.Data;
using ElreDor.Classes.Settings;
using System.Web.UI;

namespace ElreDor.Settings
{

    public partial class RemovedUsers : System.Web.UI.UserControl
    {
        #region "Instance Methods"

        private FillControls _FillControls = new FillControls();
        private ErrorLog _ErrorLog = new ErrorLog();
        private UserClass _UserClass = new UserClass();

        #endregion

        #region "Events"

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.IsPostBack)
            {
                this.BindRepeater();
            }
        }

        #endregion

        #region "Methods"

        private void BindRepeater()
        {
            try
            {
                DataSet ds = _UserClass.GetRemovedUsers();
                // A data set with no tables makes Tables[0] throw; the catch logs that and turns
                // it into the generic error toast.
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        #endregion
    }
}
