/*
 * Prepares the filter list boxes for a user leave calendar. On first load, FirstPos fills the
 * project lead and location list boxes from the first table of datasets returned by Common, using
 * Name as text and Id as value. Failures are logged and shown as a toastr message.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Timesheet
{
    public partial class UserLeaveCalendar : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!this.Page.IsPostBack)
                {
                    FirstPos();
                }
            }
            catch (Exception ex)
            {
                
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        #region Custom Methods
        private void FirstPos()
        {
            FillProjectLead();
            FillLocation();
        }

        private void FillProjectLead()
        {
        
            // Only the first table of the returned set is read, and it must have Name and Id
            // columns for FillListBox.
            var ds = _CommonClass.GetUsersDDL();
            DataTable dt = ds.Tables[0];
            _FillControls.FillListBox(ddlProjectLead, dt, "Name", "Id", " ", "0", "-1");
        }

        private void FillLocation()
        {
            var ds = _CommonClass.GetLocation();
            DataTable dt = ds.Tables[0];
            _FillControls.FillListBox(ddlLocation, dt, "Name", "Id", " ", "0", "-1");
        }

        #endregion
        #region Classes
        /// <summary>
        /// Same shape as the DTOs in LeaveCalendar; the lowercase names match the JSON field names
        /// as written.
        /// </summary>
        public class EmployeeResource
        {
            public int key { get; set; }
            public string name { get; set; }
            public string title { get; set; }
        }

        public class LeaveEvent
        {
            public int id { get; set; }
            public int resource_id { get; set; }
            public string category { get; set; }
            public string status { get; set; }
            public string start_date { get; set; }
            public string end_date { get; set; }
        }

        #endregion


        private FillControls _FillControls = new FillControls();
        private Common _CommonClass = new Common();
        private ErrorLog _ErrorLog = new ErrorLog();
    }
}
