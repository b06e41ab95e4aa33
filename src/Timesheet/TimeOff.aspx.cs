/*
 * Guards the time-off page behind a signed-in user with a role. It also exposes a page method that
 * returns the default and employee leave values for a user and leave category.
 */
using ElreDor.Classes;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
namespace ElreDor.Timesheet
{
    public partial class TimeOff : System.Web.UI.Page
    {
        /// <summary>
        /// Callers with no session user or role are redirected to login. The first load selects the
        /// "#userperm" tab, and later postbacks keep whatever hfActiveTab holds.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Page.Response.Redirect("~/Login.aspx", true); // Redirect to Login
                return;
            }

            if (!IsPostBack)
            {
                hfActiveTab.Value = "#userperm";
            }

        }

        [System.Web.Services.WebMethod(EnableSession = true)]

        public static object GetLeaveBalance(long userId, long leaveCategoryId)

        {

            // Callers may query only their own id unless their role acts for other employees. A
            // refusal, an empty result or fewer than two columns all return "0" for both values.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role)
                || (userId != SessionState._User.UserId && !GenericHelper.ActsForOtherEmployees(SessionState._User.role)))

            {

                return new { Default = "0", Employee = "0" };

            }

            TimeOffClass timeOffClass = new TimeOffClass();

            DataTable dt = timeOffClass.GetEmployeeLeaveComparison(userId, leaveCategoryId);

            if (dt == null || dt.Rows.Count == 0 || dt.Columns.Count < 2)

            {

                return new { Default = "0", Employee = "0" };

            }

            // Column 0 is returned as Default and column 1 as Employee, both as strings.
            DataRow row = dt.Rows[0];

            return new

            {

                Default = row[0].ToString(),

                Employee = row[1].ToString()

            };

        }

    }
}
