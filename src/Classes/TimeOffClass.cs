/*
 * Loads and updates employee leave data through stored procedures. The two instance query methods
 * go through a shared connection helper and read its DSet after each call. The static update
 * instead opens its own connection from the configured connection string. The balance lookup
 * builds on the comparison query by reading one cell of its first row.
 */
using System;
using System.Data.SqlClient;
using GlobalVars;
using System.Data;

namespace ElreDor.Classes
{
    public class TimeOffClass:ErrorLog
    {
        /// <summary>
        /// Each instance has one helper. Its DSet holds the result of the latest query run through
        /// it, so the query methods read it immediately after calling GetDataSet.
        /// </summary>
        Connection conn = new Connection();
        private string connectionString = DbConfig.GetConnectionString();

        public System.Data.DataSet LoadLeaveEntitlements()
        {
            try
            {
                using (var cmd = new SqlCommand("sp_GetLeaveEntitlements_Pivot"))
                {
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Static, so it needs no instance and uses its own connection instead of the helper. A
        /// null description is sent as DB NULL.
        /// </summary>
        public static void UpdateLeaveTimeOnly(long leaveId, DateTime newFrom, DateTime newTo, decimal oldApplied, decimal newApplied, string description)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpdateLeaveBalanceByAdmin", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@LeaveId", leaveId);
                cmd.Parameters.AddWithValue("@NewFrom", newFrom);
                cmd.Parameters.AddWithValue("@NewTo", newTo);
                cmd.Parameters.AddWithValue("@OldApplied", oldApplied);
                cmd.Parameters.AddWithValue("@NewApplied", newApplied);
                cmd.Parameters.AddWithValue("@Description", (object)description ?? DBNull.Value);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        public DataTable GetEmployeeLeaveComparison(long userId, long leaveCategoryId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeLeaveComparison"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Pass parameters
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.Add("@LeaveCategoryId", SqlDbType.BigInt).Value = leaveCategoryId;

                    // Use connection helper to fetch dataset
                    conn.GetDataSet(cmd);

                    // Returning an empty table instead of null lets callers read Rows.Count
                    // directly, as GetEmployeeLeaveBalance does.
                    if (conn.DSet != null && conn.DSet.Tables.Count > 0)
                    {
                        return conn.DSet.Tables[0]; // Return first table
                    }
                    else
                    {
                        return new DataTable(); // Empty table if no result
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The employee's balance of the category: the second column of GetEmployeeLeaveComparison, 0 when none is stored.
        /// </summary>
        public decimal GetEmployeeLeaveBalance(long userId, long leaveCategoryId)
        {
            DataTable dt = GetEmployeeLeaveComparison(userId, leaveCategoryId);
            // TryParse leaves balance at 0 when the text doesn't parse. A DB NULL cell becomes an
            // empty string through Convert.ToString and so yields 0, as does a table with fewer
            // than two columns. Parsing uses the current culture.
            decimal.TryParse(dt.Rows.Count > 0 && dt.Columns.Count > 1 ? Convert.ToString(dt.Rows[0][1]) : "0", out decimal balance);
            return balance;
        }
    }
}
