/*
 * Two static web methods return the data for a leave calendar: a list of employees keyed by user
 * id, and a list of leave and holiday events that point back to those employees. GetEmployees
 * reads every user not marked 'Removed'. GetLeaveEvents reads approved or pending leaves and
 * location-matched holidays within a date range, optionally narrowed by employee ids and location
 * names. It turns each row into a LeaveEvent whose category text carries a duration label. Both
 * methods write any exception to ErrorLog and throw a generic message instead, so the caller never
 * sees the underlying error.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Timesheet
{
    public partial class LeaveCalendar : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        #region Ajax Methods
        [System.Web.Services.WebMethod]
        public static List<EmployeeResource> GetEmployees()
        {
            try
            {
                var list = new List<EmployeeResource>();
                string connStr = DbConfig.GetConnectionString();

                // ISNULL turns a missing job title into an empty string, so the title is never
                // null.
                string query = @"
        SELECT 
            user_id           AS UserId,
            user_name    AS PreferredName,
            ISNULL(JobTitle,'') AS JobTitle
        FROM ZALREVIA_User
        WHERE role <> 'Removed'
        ORDER BY Preferred_name";

                using (SqlConnection conn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    conn.Open();

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Each user becomes one resource, and its key is the value that
                            // LeaveEvent.resource_id refers to.
                            list.Add(new EmployeeResource
                            {
                                key = Convert.ToInt32(dr["UserId"]),
                                name = dr["PreferredName"].ToString(),
                                title = dr["JobTitle"].ToString()
                            });
                        }
                    }
                }

                return list;
            }catch(Exception ex)
            {
                var errorLog = new ErrorLog();
                errorLog.InsertErrorlog(ex);

                throw new Exception("Something went wrong. Please try again.");
            }
        }

        /// <summary>
        /// The range covers whole days from fromDate through toDate, whatever times are passed in.
        /// An empty or null employeeIds or locationNames list means that filter is not applied.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static List<LeaveEvent> GetLeaveEvents(
            DateTime fromDate,
            DateTime toDate,
            List<int> employeeIds,
            List<string> locationNames)
        {
            try
            {
                List<LeaveEvent> list = new List<LeaveEvent>();
                string connStr = DbConfig.GetConnectionString();

                DateTime startDate = fromDate.Date;
                // The end is exclusive, one midnight past toDate. For example, toDate 15:45 on day
                // E gives End = 00:00 on E+1, so leaves that start any time on E still match
                // FromTime < @End.
                DateTime endDate = toDate.Date.AddDays(1);

                // The ids are sent as one comma-separated string for STRING_SPLIT in the query.
                // The empty string is only a placeholder, because @HasEmployees = 0 then skips
                // that condition.
                string employeeIdList =
                    employeeIds != null && employeeIds.Any()
                        ? string.Join(",", employeeIds)
                        : "";

                string locationNameList =
                    locationNames != null && locationNames.Any()
                        ? string.Join(",", locationNames)
                        : "";

                // The first SELECT returns leaves that overlap [Start, End). The second expands
                // each holiday into one row per user whose derived location matches. A trimmed,
                // case-insensitive BusinessAddress of 'islamabad' maps to 'Pakistan', and anything
                // else maps to 'USA'. Holiday rows end at 23:59:59 on their own day.
                string query = $@"
 SELECT DISTINCT
    el.Id,
    el.UserId,
    el.FromTime,
    el.ToTime,
    el.CategoryName,
    el.ApprovalStatus
FROM ZALREVIA_EmployeeLeaves el
INNER JOIN Zalrevia_User u
    ON u.user_id = el.UserId
WHERE el.ApprovalStatus IN ('Approved','Pending')
  AND el.FromTime < @End
  AND el.ToTime   >= @Start
  AND (
        @HasEmployees = 0
        OR el.UserId IN (
            SELECT CAST(value AS INT)
            FROM STRING_SPLIT(@EmployeeIds, ',')
        )
      )
  AND (
        @HasLocations = 0
        OR (CASE WHEN LOWER(LTRIM(RTRIM(u.BusinessAddress))) = 'islamabad' THEN 'Pakistan' ELSE 'USA' END) IN (
            SELECT value
            FROM STRING_SPLIT(@LocationNames, ',')
        )
      )

UNION ALL

-- 🔹 Location-aware Holidays (PER USER)
SELECT
    h.ID,
    u.user_id AS UserId,   -- 🔹 attach holiday to each matching user
    CAST(h.[Date] AS DATETIME) AS FromTime,

    -- ✅ same-day end
    DATEADD(SECOND, -1, DATEADD(DAY, 1, CAST(h.[Date] AS DATETIME))) AS ToTime,

    h.Description + ' (' + h.Location + ')' AS CategoryName,
    'Holiday' AS ApprovalStatus
FROM ZALREVIA_Holidays h
INNER JOIN Zalrevia_User u
    ON (
        CASE
            WHEN LOWER(LTRIM(RTRIM(u.BusinessAddress))) = 'islamabad'
                THEN 'Pakistan'
            ELSE 'USA'
        END
    ) = h.Location
WHERE h.[Date] BETWEEN @Start AND DATEADD(DAY, -1, @End)
  AND (
        @HasEmployees = 0
        OR u.user_id IN (
            SELECT CAST(value AS INT)
            FROM STRING_SPLIT(@EmployeeIds, ',')
        )
      )
  AND (
        @HasLocations = 0
        OR h.Location IN (
            SELECT value
            FROM STRING_SPLIT(@LocationNames, ',')
        )
      );


        ";

                using (SqlConnection conn = new SqlConnection(connStr))
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    // Add parameters properly
                    cmd.Parameters.Add("@Start", System.Data.SqlDbType.DateTime).Value = startDate;
                    cmd.Parameters.Add("@End", System.Data.SqlDbType.DateTime).Value = endDate;
                    cmd.Parameters.Add("@EmployeeIds", System.Data.SqlDbType.VarChar).Value = employeeIdList;

                    cmd.Parameters.Add("@LocationNames", System.Data.SqlDbType.VarChar).Value = locationNameList;

                    // These bits switch the list filters on and off, so a missing list means "all"
                    // instead of "none".
                    cmd.Parameters.Add("@HasEmployees", System.Data.SqlDbType.Bit).Value =
                        employeeIds != null && employeeIds.Any();

                    cmd.Parameters.Add("@HasLocations", System.Data.SqlDbType.Bit).Value =
                        locationNames != null && locationNames.Any();

                    conn.Open();

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            int userId = Convert.ToInt32(dr["UserId"]);
                            DateTime fromTime = Convert.ToDateTime(dr["FromTime"]);
                            DateTime toTime = Convert.ToDateTime(dr["ToTime"]);

                            string categoryName = dr["CategoryName"].ToString();
                            string subject = categoryName;

                            // Full-day logic
                            if (fromTime.TimeOfDay == TimeSpan.Zero &&
                                toTime.TimeOfDay == TimeSpan.Zero)
                            {
                                // When both ends fall exactly at midnight, the row counts as a
                                // full day and always gets an 8-hour label, whatever the span. For
                                // example, 00:00 to 00:00 three days later still shows "(8
                                // hours)".
                                subject = categoryName + " (8 hours)";
                            }
                            else
                            {
                                // Partial days show their times and hours to one decimal. For
                                // example, 9:00 AM to 1:30 PM gives "(9:00 AM-1:30 PM | 4.5
                                // hours)". Holidays land here too, because they end at 23:59:59:
                                // 23.9997 hours prints as "24".
                                double totalHours = (toTime - fromTime).TotalHours;

                                string fromFormatted = fromTime.ToString("h:mm tt");
                                string toFormatted = toTime.ToString("h:mm tt");

                                subject = $"{categoryName} ({fromFormatted}-{toFormatted} | {totalHours:0.#} hours)";
                            }

                            list.Add(new LeaveEvent
                            {
                                id = Convert.ToInt32(dr["Id"]),
                                resource_id = userId == 0 ? -1 : userId,
                                start_date = fromTime.ToString("yyyy-MM-dd HH:mm"),
                                end_date = toTime.ToString("yyyy-MM-dd HH:mm"),
                                category = subject,
                                status = dr["ApprovalStatus"].ToString()
                            });
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {

                // Same handling as GetEmployees: the real exception is logged and the caller gets
                // only the generic message.
                var errorLog = new ErrorLog();
                errorLog.InsertErrorlog(ex);

                throw new Exception("Something went wrong. Please try again.");
            }
        }

        #endregion


        #region Private Methods
        /// <summary>
        /// Returns "category - subject" when the record's Subject is non-null and not blank, and
        /// otherwise the category alone. The record must contain both a CategoryName and a Subject
        /// column.
        /// </summary>
        private static string BuildEventText(System.Data.IDataRecord dr)
        {
            string category = dr["CategoryName"].ToString();
            string subject = dr["Subject"] != DBNull.Value
                ? dr["Subject"].ToString()
                : string.Empty;

            if (!string.IsNullOrWhiteSpace(subject))
            {
                return category + " - " + subject;
            }
            return category;
        }

        #endregion
        #region Classes
        /// <summary>
        /// The lowercase property names are the field names the web method returns to the client.
        /// </summary>
        public class EmployeeResource
        {
            public int key { get; set; }
            public string name { get; set; }
            public string title { get; set; }
        }

        /// <summary>
        /// resource_id matches an EmployeeResource.key. The start and end values are preformatted
        /// strings rather than DateTime values, and status is 'Approved', 'Pending' or 'Holiday'.
        /// </summary>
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
    }
}
