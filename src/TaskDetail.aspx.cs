/*
 * Shows admin dashboard rows in a repeater that the user can filter by project and client. On the
 * first request, the repeater is bound with no filters and both drop-down lists are filled. Later
 * postbacks leave the bindings alone, so only the button handlers rebind the repeater. Submit
 * sends the selected list items as filters. Reset puts both lists back to their first item and
 * rebinds without filters.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public partial class TaskDetail : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        AdminDashboardClass _AdminDashboardClass = new AdminDashboardClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request binds. Postbacks keep the user's drop-down selections, which
            // the click handlers then read.
            if (!IsPostBack)
            {
                BindRepeater();
                FirstPos();
            }
        }

        private void BindRepeater()
        {
            try
            {
                DataSet ds = _AdminDashboardClass.GetAdminDashboard(null, null);
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
            }
            catch (Exception ex)
            {
                // A failure is logged and shown as a generic toastr error through a startup
                // script, and the repeater stays unbound.
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        private void FirstPos()
        {
            FillClients();
            FillProjectName();
        }

        private void FillProjectName()
        {
            DataTable dt = _CommonClass.GetProjectName().Tables[0];
            _FillControls.FillDropDownList(ddProjectName, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillClients()
        {
            DataTable dt = _CommonClass.GetClientsDDL().Tables[0];
            _FillControls.FillDropDownList(ddlClient, dt, "Name", "Id", "Select", "0", "0");
        }

        protected void btn_submit_Click(object sender, EventArgs e)
        {
            // Each filter is the selected item's display text, not its Id value.
            DataSet ds = _AdminDashboardClass.GetAdminDashboard(ddProjectName.SelectedItem.Text, ddlClient.SelectedItem.Text);
            _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
        }

        protected void btn_reset_Click(object sender, EventArgs e)
        {
            ddlClient.SelectedIndex = 0;
            ddProjectName.SelectedIndex = 0;
            // Null filters fetch the same unfiltered data as the first load.
            DataSet ds = _AdminDashboardClass.GetAdminDashboard(null, null);
            _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
        }
    }
}
