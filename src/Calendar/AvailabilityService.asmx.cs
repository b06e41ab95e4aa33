/*
 * Exposes a greeting test method and a lookup that passes a user ID to EmployeeAvailabilityClass
 * and returns the availability records it produces. Each request builds its own data-access
 * object, and the service keeps no state of its own.
 */
using ElreDor.Classes;
using System.Collections.Generic;
using System.Web.Script.Services;
using System.Web.Services;

namespace ElreDor.Calendar
{
    /// <summary>
    /// ASMX web service that exposes employee availability data
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class AvailabilityService : System.Web.Services.WebService
    {
        /// <summary>
        /// Sample "Hello World" web service method
        /// </summary>
        [WebMethod]
        public string HelloWorld()
        {
            return "Hello World";
        }

        /// <summary>
        /// Web method that returns a list of employee availability records
        /// </summary>
        /// <param name="userId">Logged-in user's ID</param>
        /// <returns>List of AvailabilityRecord objects</returns>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public List<AvailabilityRecord> GetAvailabilityRecords(long userId)
        {
            // A fresh instance is made on every call, and this service has no fields of its own.
            EmployeeAvailabilityClass availabilityClass = new EmployeeAvailabilityClass();
            // The list is returned as is and the web-service framework serializes it, unlike the
            // page methods in this folder, which serialize to a string themselves.
            return availabilityClass.GetAvailabilityRecords(userId);

        }
    }
}
