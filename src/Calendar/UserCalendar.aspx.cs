/*
 * Shows one employee's availability calendar. On first load it writes the name of the user given
 * in the Userid query value and the signed-in user's ID into two page elements. A page method
 * returns that employee's availability records as JSON text.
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
    public partial class UserCalendar : System.Web.UI.Page
    {
        // DAL instance for employee availability
        EmployeeAvailabilityClass dal = new EmployeeAvailabilityClass();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                string userIdStr = Request.QueryString["Userid"];
                // A missing or non-integer Userid leaves both elements untouched instead of
                // failing.
                if (!string.IsNullOrEmpty(userIdStr) && int.TryParse(userIdStr, out int userId))
                {
                    string fullName = dal.GetUserNameById(userId);
                    step2.InnerText = fullName;
                    // step3 gets the signed-in user's ID, which differs from the shown employee's
                    // ID whenever someone views another person's calendar.
                    step3.InnerText = SessionState._User.UserId.ToString();
                }
            }
        }

        /// <summary>
        /// WebMethod to be called from JavaScript to get availability records
        /// </summary>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public static string GetAvailabilityRecords(long userId)
        {


            try
            {
                EmployeeAvailabilityClass availabilityClass = new EmployeeAvailabilityClass();
                List<AvailabilityRecord> data = availabilityClass.GetAvailabilityRecords(userId);
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                return serializer.Serialize(data);
            }

            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);

                // Errors return an object with an error field rather than an array, the same shape
                // the calendar page's holiday method uses.
                return new JavaScriptSerializer().Serialize(new { error = ex.Message });
            }
            
        }

    }
}
