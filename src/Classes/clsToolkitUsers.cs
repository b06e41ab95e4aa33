/*
 * Reads toolkit users and roles and changes a user's role in the database named by the
 * ToolkitConnectionString entry. It bypasses the Connection class. Each method resolves that
 * string through ToolkitDbConfig, opens its own SqlConnection in a using block, and maps
 * SqlDataReader rows into the ToolkitUser, ToolkitRole or ToolkitRoleUpdateResult DTOs. No method
 * catches exceptions, so configuration, connection and SQL errors reach the caller. DBNull text
 * columns become empty strings, and DBNull dates become null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// Loads toolkit users (Master_User where TypeID = 102) and their roles,
    /// and updates a user's role.
    /// </summary>
    public class ToolkitUserClass : ErrorLog
    {
        private const int ToolkitUserTypeId = 102;

        /// <summary>All Master_User rows with TypeID = 102, ordered by full name, joined with Master_Status.</summary>
        public List<ToolkitUser> GetToolkitUsers()
        {
            List<ToolkitUser> users = new List<ToolkitUser>();

            // Both name parts are wrapped in ISNULL so one missing part does not null the whole
            // FullName: "Ann" and NULL give "Ann ", which the mapping trims to "Ann". The INNER
            // JOIN drops users whose StatusID has no Master_Status row. ORDER BY can use the
            // FullName alias.
            string query = @"
SELECT
    Master_User.UserID,
    ISNULL(NameofIndividual1,'') + ' ' + ISNULL(NameofIndividual2,'') AS FullName,
    Master_User.UserName,
    Master_User.Email_ID,
    Master_User.Country,
    Master_User.RequestDate,
    Master_User.ExpiryDate,
    Master_User.Role,
    Master_User.PhoneNumber,
    Master_Status.StatusName
FROM Master_User
INNER JOIN Master_Status ON Master_User.StatusID = Master_Status.StatusID
WHERE Master_User.TypeID = @TypeID
ORDER BY FullName;";

            using (SqlConnection conn = new SqlConnection(ToolkitDbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.Add("@TypeID", SqlDbType.Int).Value = ToolkitUserTypeId;
                conn.Open();

                using (SqlDataReader dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        // UserID is converted without a DBNull check, so a null UserID would make
                        // Convert.ToInt32 throw. Every other column is null-checked individually.
                        users.Add(new ToolkitUser
                        {
                            UserId = Convert.ToInt32(dataReader["UserID"]),
                            FullName = dataReader["FullName"] == DBNull.Value ? "" : dataReader["FullName"].ToString().Trim(),
                            UserName = dataReader["UserName"] == DBNull.Value ? "" : dataReader["UserName"].ToString(),
                            Email = dataReader["Email_ID"] == DBNull.Value ? "" : dataReader["Email_ID"].ToString(),
                            PhoneNumber = dataReader["PhoneNumber"] == DBNull.Value ? "" : dataReader["PhoneNumber"].ToString(),
                            RequestDate = dataReader["RequestDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dataReader["RequestDate"]),
                            ExpiryDate = dataReader["ExpiryDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dataReader["ExpiryDate"]),
                            Role = dataReader["Role"] == DBNull.Value ? "" : dataReader["Role"].ToString(),
                            StatusName = dataReader["StatusName"] == DBNull.Value ? "" : dataReader["StatusName"].ToString()
                        });
                    }
                }
            }

            return users;
        }

        /// <summary>Master_Roles rows (ID + Role) except IDs 1 and 4, used to populate the role dropdown.</summary>
        public List<ToolkitRole> GetToolkitRoles()
        {
            List<ToolkitRole> roles = new List<ToolkitRole>();

            using (SqlConnection conn = new SqlConnection(ToolkitDbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("SELECT Role, ID FROM Master_Roles WHERE ID NOT IN (1, 4) ORDER BY ID", conn))
            {
                conn.Open();

                using (SqlDataReader dataReader = cmd.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        roles.Add(new ToolkitRole
                        {
                            Id = Convert.ToInt32(dataReader["ID"]),
                            Role = dataReader["Role"] == DBNull.Value ? "" : dataReader["Role"].ToString()
                        });
                    }
                }
            }

            return roles;
        }

        /// <summary>
        /// Updates the role for the given UserID and returns the old and new role
        /// (or 0 rows updated when no row is returned).
        /// </summary>
        public ToolkitRoleUpdateResult UpdateToolkitUserRole(int userId, string newRole)
        {
            using (SqlConnection conn = new SqlConnection(ToolkitDbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpdateToolkitUserRole", conn))
            {
                // With a typed NVarChar(100) parameter, ADO.NET cuts a longer role string to 100
                // characters.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                cmd.Parameters.Add("@Role", SqlDbType.NVarChar, 100).Value = newRole;

                conn.Open();

                using (SqlDataReader dataReader = cmd.ExecuteReader())
                {
                    // Only the first result row is read. RowsUpdated is set to 1 because a row
                    // came back, not from a SQL row count.
                    if (dataReader.Read())
                    {
                        // Returning inside the using blocks still disposes the reader and the
                        // connection.
                        return new ToolkitRoleUpdateResult
                        {
                            RowsUpdated = 1,
                            OldRole = dataReader["OldRole"] == DBNull.Value ? "" : dataReader["OldRole"].ToString(),
                            NewRole = dataReader["NewRole"] == DBNull.Value ? "" : dataReader["NewRole"].ToString()
                        };
                    }
                }
            }

            // No row returned means no update. OldRole and NewRole stay null here, not empty.
            return new ToolkitRoleUpdateResult { RowsUpdated = 0 };
        }
    }

    /// <summary>
    /// Rows from GetToolkitUsers never leave the string properties null. The dates are nullable
    /// because the source columns may be NULL.
    /// </summary>
    public class ToolkitUser
    {
        public int UserId { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime? RequestDate { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string Role { get; set; }
        public string StatusName { get; set; }
    }

    public class ToolkitRole
    {
        public int Id { get; set; }
        public string Role { get; set; }
    }

    /// <summary>
    /// Callers should test RowsUpdated before reading OldRole or NewRole, which are null when it is
    /// 0.
    /// </summary>
    public class ToolkitRoleUpdateResult
    {
        public int RowsUpdated { get; set; }
        public string OldRole { get; set; }
        public string NewRole { get; set; }
    }

    /// <summary>
    /// Connection-string resolver for the toolkit database.
    /// </summary>
    public static class ToolkitDbConfig
    {
        /// <summary>
        /// Reads the configuration on every call and throws InvalidOperationException when the
        /// entry is absent or blank. The throw happens before any connection is created.
        /// </summary>
        public static string GetConnectionString()
        {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["ToolkitConnectionString"];
            if (cs == null || String.IsNullOrWhiteSpace(cs.ConnectionString))
            {
                throw new InvalidOperationException("Connection string 'ToolkitConnectionString' is not configured in Web.config.");
            }
            return cs.ConnectionString;
        }
    }
}
