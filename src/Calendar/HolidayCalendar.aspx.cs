/*
 * Lets Admin and Hr users add a holiday (date, country and notes) through a server-side form, and
 * lets script delete a holiday by ID. The holiday and leave list is read through the calendar
 * page's method. Page_Load reveals the admin panel and sets the hidden flag, and the save handler
 * posts back and reports the outcome as a toastr message. The delete page method checks the role
 * itself, because a static page method runs without the page life cycle.
 */
using AjaxControlToolkit.HTMLEditor;
using ElreDor.Classes;
using ElreDor.Classes.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.Script.Services;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;

using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static ElreDor.Classes.HolidayClass;

namespace ElreDor.Calendar
{
    public partial class HolidayCalendar : System.Web.UI.Page
    {
        // DAL instance for holidays
        private HolidayClass holidayDAL = new HolidayClass();
        /// <summary>
        /// Only the save handler uses this logger; the static delete method builds its own, because
        /// it cannot reach instance fields.
        /// </summary>
        private ErrorLog _ErrorLog = new ErrorLog();
        


        protected void Page_Load(object sender, EventArgs e)
        {
            // Only Admin and Hr see the add form, and setting hdn_Admin to "1" passes the same
            // fact to the page's client script.
            if (SessionState._User.role == "Admin" || SessionState._User.role == "Hr")
            {
                pnl_Admin.Visible = true;
                hdn_Admin.Value = "1";
            }


        }

        protected void btnSave_Click(object sender, EventArgs e)
            {
            try
            {
                // DateTime.Parse uses the current culture and throws FormatException on empty or
                // unreadable text. That exception lands in the catch and shows the generic error
                // toast.
                DateTime date = DateTime.Parse(txtK1Deadline.Text);
                string country = DropDownListCountry.SelectedValue;
                string notes = txtNotes.Text;

                int result = holidayDAL.InsertHoliday(date, country, notes);

                // A positive count from InsertHoliday means a row was written; zero or less shows
                // the error toast without logging anything.
                if (result > 0)
                {
                    var successMessage = "Added successfully.";
                    string script = "toastr.success('" + successMessage + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                    
                }
                else
                {
                   
                    var errorMessage = "Something went wrong. Please try again.";
                    string script = "toastr.error('" + errorMessage + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                }
                
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                var errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// WebMethod to be called from JavaScript to get holidays and leaves
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public static string GetHolidaysLeaves()
        {
            // The same holidays and leaves as the calendar page gives.
            return Calendar.GetHolidaysLeaves();
        }

        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public static string DeleteHolidayEvent(int id)
        {
            // Page methods are static and skip Page_Load, so the Admin or Hr check is made again
            // here against the session user, and a missing user counts as not authorized.
            try
            {
                var user = SessionState._User;
                if (user == null || (user.role != "Admin" && user.role != "Hr"))
                {
                    return new JavaScriptSerializer().Serialize(
                        new { success = false, message = "Not authorized." });
                }

                var dal = new ElreDor.Classes.HolidayClass();
                bool deleted = dal.DeleteHolidayById(id);

                // A false result and an exception both give success false, but with different
                // messages, so the script can tell them apart.
                if (deleted)
                {
                    return new JavaScriptSerializer().Serialize(
                        new { success = true, message = "Holiday deleted successfully." });
                }
                else
                {
                    return new JavaScriptSerializer().Serialize(
                        new { success = false, message = "No record deleted." });
                }
            }
            catch (Exception ex)
            {
                new ElreDor.Classes.ErrorLog().InsertErrorlog(ex);
                return new JavaScriptSerializer().Serialize(
                    new { success = false, message = "Error occurred while deleting." });
            }
        }



    }
}
