/*
 * Lists employee evaluations in a repeater. A page loader is shown on every request, and the first
 * request fills the employee drop-down from the users list and then binds the repeater. The bind
 * passes the selected employee and optional start and end dates to GetEmployeeEvaluations, and it
 * hides the loader after filling the repeater. Any exception is logged and reported through a
 * toastr error.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;

namespace ElreDor
{
    public partial class TeamEvaluation : System.Web.UI.Page
    {
        private FillControls _FillControls = new FillControls();
        private EvaluationUser _EvaluationClass = new EvaluationUser();
        private ErrorLog _ErrorLog = new ErrorLog();
        private Common _CommonClass = new Common();
        protected void Page_Load(object sender, EventArgs e)
        {
            // Because this runs before the IsPostBack check, the loader is shown on postbacks too.
            PageLoaderHelper.ShowPageLoader(this);
            if (!IsPostBack)
            {
                // The drop-down must be filled first because BindRepeater reads
                // ddlEmployee.SelectedValue as its employee filter.
                FirstPos();
                BindRepeater(); // Initial bind
            }
        }
        private void BindRepeater()
        {
            try
            {
                // Pick values from filters
                string empId = ddlEmployee.SelectedValue;
                // An empty box gives null, meaning no lower bound, while text that is not a date
                // makes DateTime.Parse throw. That exception lands in the catch below.
                DateTime? startDate = string.IsNullOrEmpty(txtStartDate.Text) ? (DateTime?)null : DateTime.Parse(txtStartDate.Text);
                DateTime? endDate = string.IsNullOrEmpty(txtEndDate.Text) ? (DateTime?)null : DateTime.Parse(txtEndDate.Text);

                // Get filtered data
                DataSet ds = _EvaluationClass.GetEmployeeEvaluations(empId, startDate, endDate);

                // Bind repeater
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);

            }
            catch (Exception ex)
            {
                // The exception detail goes only to the error log, and the user sees a fixed
                // message.
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + msg + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        private void FirstPos()
        {
            FillProjectLead();
        }
        private void FillProjectLead()
        {
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
            // The rows' Name and Id columns are passed along with the "Select" and "0" arguments
            // used for the list's default entry.
            _FillControls.FillDropDownList(ddlEmployee, dt, "Name", "Id", "Select", "0", "0");
        }
    }
}
