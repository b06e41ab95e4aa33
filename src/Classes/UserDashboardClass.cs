using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data access for the user dashboard and the master's missing-timesheet prompt.
    /// </summary>
    public class UserDashboardClass : ErrorLog
    {
        Connection conn = new Connection();

        /// <summary>
        /// Any row in the first table means the user has days without a timesheet.
        /// </summary>
        public DataSet GetUsersWithoutTimesheet(long userId)
        {
            return GetDataSet("sp_UserDashboard_GetUsersWithoutTimesheet", userId);
        }

        /// <summary>
        /// One row: TotalCount, Open, Closed, Pending, In Progress, On Hold.
        /// </summary>
        public DataSet GetUserDashboardCountReport(long userId)
        {
            return GetDataSet("sp_UserDashboard_GetCountReport", userId);
        }

        public List<TaskCategoryData> GetUserDashboardDount(long userId)
        {
            DataSet ds = GetDataSet("sp_UserDashboard_GetTaskCategoryDonut", userId);
            if (ds.Tables.Count == 0) return new List<TaskCategoryData>();
            return ds.Tables[0].AsEnumerable().Select(r => new TaskCategoryData
            {
                Category = r["Category"].ToString(),
                Count = Convert.ToInt32(r["Count"])
            }).ToList();
        }

        public List<ClientTaskCount> GetUserDashboardBar(long userId)
        {
            DataSet ds = GetDataSet("sp_UserDashboard_GetClientTaskBar", userId);
            if (ds.Tables.Count == 0) return new List<ClientTaskCount>();
            return ds.Tables[0].AsEnumerable().Select(r => new ClientTaskCount
            {
                ClientName = r["ClientName"].ToString(),
                TaskCount = Convert.ToInt32(r["TaskCount"])
            }).ToList();
        }

        private DataSet GetDataSet(string procedure, long userId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(procedure))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@UserId", userId);
                    conn.GetDataSet(command);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }
    }
}
