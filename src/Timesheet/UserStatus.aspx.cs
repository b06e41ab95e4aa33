/*
 * Lists every user's availability in a repeater, bound on each request from the first table of the
 * availability data set. FormatAvailabilityStatus joins a status with its time window, and
 * ExtractClassName takes the part of a class value after its first hyphen.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Timesheet
{
    public class UserStatus : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        EmployeeAvailabilityClass dal = new EmployeeAvailabilityClass();

        protected Repeater Repeater1;

        protected void Page_Load(object sender, EventArgs e)
        {

            // Binding on postbacks too means the list is reloaded from the data set on every
            // request.
            BindRepeater();
        }


        /// <summary>
        /// The window is shown only when both times are present and neither is "00:00". For
        /// example, "09:00" and "17:00" give "status &lt;br/&gt; 09:00 - 17:00", while "09:00" and
        /// "00:00" give the status alone.
        /// </summary>
        protected string FormatAvailabilityStatus(object availabilityStatus, string fromTime, string toTime)
        {
            // Check if fromTime and toTime have values, and are not "00:00"
            if (!string.IsNullOrEmpty(fromTime) && !string.IsNullOrEmpty(toTime))
            {
                if (fromTime != "00:00" && toTime != "00:00")
                {
                    return string.Format("{0} <br/> {1} - {2}", availabilityStatus, fromTime, toTime);
                }
                else
                {
                    return availabilityStatus.ToString(); // Only return availabilityStatus
                }
            }
            else
            {
                return availabilityStatus.ToString(); // Only return availabilityStatus
            }
        }




        public string ExtractClassName(object className)
        {
            string classValue = className.ToString();
            // Only the first hyphen counts: "stat-success" gives "success" and "a-b-c" gives
            // "b-c".
            int hyphenIndex = classValue.IndexOf('-');

            if (hyphenIndex == -1)
            {
                return classValue; // If no hyphen, return the whole string.
            }
            else
            {
                return classValue.Substring(hyphenIndex + 1); // Extract everything after the hyphen.
            }
        }
        private void BindRepeater()
        {
            try
            {
                DataSet ds = dal.GetAllUsersAvailabilityGrid();

                // Only the first table of the data set is bound; any others are ignored.
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);

                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception)
            {
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }


    }
}
