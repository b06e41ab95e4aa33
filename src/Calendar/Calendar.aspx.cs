/*
 * Gives the calendar page's script its holidays and leaves as JSON text. It returns an empty array
 * when no user is in the session and an error object when loading fails.
 */
using ElreDor.Classes;
using ElreDor.Classes.Settings;
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Web.Services;

namespace ElreDor.Calendar
{
    public partial class Calendar : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// WebMethod to be called from JavaScript to get holidays and leaves
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public static string GetHolidaysLeaves()
        {
            // Without a session user the caller gets an empty list rather than an error, so the
            // calendar shows nothing.
            if (SessionState._User == null)
                return "[]";


            try
            {
                HolidayClass holidayClass = new HolidayClass();
                List<Holidays> data = holidayClass.GetHolidaysLeave();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // With the JSON response format, the client receives this text as a JSON string
                // value and must parse it again.
                return serializer.Serialize(data);
            }

            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);

                // A failure yields an object with an error field instead of an array, so the
                // script must check the shape it gets back.
                return new JavaScriptSerializer().Serialize(new { error = ex.Message });
            }

        }
    }
}
