using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Script.Serialization;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data access for the admin dashboard and the admin task views.
    /// </summary>
    public class AdminDashboardClass : ErrorLog
    {
        Connection conn = new Connection();

        /// <summary>
        /// Task rows of all projects; a null or "Select" project name or client means no filter.
        /// </summary>
        public DataSet GetAdminDashboard(string projectName = null, string client = null)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetAdminDashboard"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ProjectName", (object)projectName ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Client", (object)client ?? DBNull.Value);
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

        /// <summary>
        /// Three result sets: client counts, entity counts, this month's task counts by status.
        /// </summary>
        public DataSet GetAdminDashboardCountReport()
        {
            return GetDataSet("GetAdminDashboardCountReport");
        }

        public DataSet GetFedralTaskViewForAdmin()
        {
            return GetDataSet("GetFedralTaskViewForAdmin");
        }

        public DataSet GetTaskViewForAdmin()
        {
            return GetDataSet("GetTaskViewForAdmin");
        }

        /// <summary>
        /// Project services per service name as a JSON array of {Service, Count}.
        /// </summary>
        public string GetProjectsByServiceJson()
        {
            DataTable dt = GetDataSet("GetProjectsByService").Tables[0];
            var list = dt.AsEnumerable().Select(r => new
            {
                Service = r["Service"].ToString(),
                Count = Convert.ToInt32(r["Count"])
            }).ToList();
            return new JavaScriptSerializer().Serialize(list);
        }

        /// <summary>
        /// New clients per year of creation.
        /// </summary>
        public List<ClientData> GetClientDataByYear()
        {
            DataTable dt = GetDataSet("GetClientDataByYear").Tables[0];
            return dt.AsEnumerable().Select(r => new ClientData
            {
                Year = r["Year"].ToString(),
                Count = Convert.ToInt32(r["Count"])
            }).ToList();
        }

        private DataSet GetDataSet(string procedure)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(procedure))
                {
                    command.CommandType = CommandType.StoredProcedure;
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
