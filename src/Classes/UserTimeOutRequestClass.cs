/*
 * Data access for leave requests and related user data. Each method opens its own SqlConnection
 * and calls one stored procedure by name with parameters. Read methods return a filled DataTable,
 * a string or a bool, and write methods run ExecuteNonQuery and return nothing. The only state the
 * methods share is the connection string, so they can be called in any order.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    public class UserTimeOutRequestClass : ErrorLog
    {
        /// <summary>
        /// Read once per instance when it is constructed, and every method builds a fresh
        /// connection from it.
        /// </summary>
        private string connectionString = DbConfig.GetConnectionString();

        public DataTable GetHolidayDates(int userId)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_Leave_GetHolidayDates", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@UserId", userId);
                // Fill opens and closes the connection itself, so no Open call is needed here;
                // when no rows come back, the table is empty rather than null.
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    return table;
                }
            }
        }

        public DataTable GetLeaveDetails(int applicationId)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_Leave_GetDetails", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@ApplicationId", applicationId);
                // As in GetHolidayDates, Fill manages the connection, and an unknown id yields an
                // empty table.
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    return table;
                }
            }
        }

        public void WithdrawLeaveApplication(int applicationId)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_Leave_Withdraw", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@ApplicationId", applicationId);
                // Open is needed here because ExecuteNonQuery, unlike the adapter's Fill, requires
                // a connection that is already open.
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public void UpdateLeaveBalance(int userId, int leaveCategoryId, decimal hours)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_LeaveBalance_Update", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@UserId", userId);
                command.Parameters.AddWithValue("@LeaveCategoryId", leaveCategoryId);
                // AddWithValue infers the SQL type from the .NET value, so hours is sent as a
                // decimal with the precision of the value passed.
                command.Parameters.AddWithValue("@Hours", hours);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public string GetUserEmail(int userId)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_User_GetEmailById", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@UserId", userId);
                connection.Open();
                var result = command.ExecuteScalar();
                // A missing row gives null, which returns an empty string; a database null also
                // becomes an empty string through ToString, so callers cannot tell the two apart.
                return result != null ? result.ToString() : string.Empty;
            }
        }

        public bool HasConflictingLeave(int userId, DateTime checkDate)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_Leave_GetConflictingDates", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@UserId", userId);
                // .Date drops the time part, so a value at 14:30 is sent as midnight of that same
                // day.
                command.Parameters.AddWithValue("@CheckDate", checkDate.Date);
                connection.Open();
                var result = command.ExecuteScalar();
                // ExecuteScalar returns null only when no row comes back, so any row makes this
                // true, even one whose first column is database null.
                return result != null;
            }
        }

        public DataTable GetLeaveDetailsWithUser(long leaveId)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("sp_Leave_GetDetailsWithUser", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                // leaveId is a long, so AddWithValue sends @Id as a 64-bit integer, unlike the int
                // ids in the other methods.
                command.Parameters.AddWithValue("@Id", leaveId);
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataTable table = new DataTable();
                    adapter.Fill(table);
                    return table;
                }
            }
        }
    }
}
