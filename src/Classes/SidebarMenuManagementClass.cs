/*
 * Reads and writes sidebar menu data for an admin page by running stored procedures against the
 * database named by the global connection string. Every method opens and disposes its own
 * connection, so calls share no state beyond that string and can run in any order. The read
 * methods return either a DataTable filled by a data adapter or a list of role names taken from a
 * reader. The two save methods send one menu's fields or its set of roles. Menu and role saves are
 * separate calls, each with its own connection and no shared transaction, so a caller saving both
 * makes two independent round trips.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using GlobalVars;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data-access class for the Sidebar Menu Management admin page.
    /// </summary>
    public class SidebarMenuManagementClass : ErrorLog
    {
        /// <summary>
        /// The value is read once when the instance is created, so a later change to the global
        /// value affects only instances created after it.
        /// </summary>
        private readonly string _connectionString = GlobalVariables.Globals.conn;

        /// <summary>
        /// Returns all sidebar menu records for the grid.
        /// </summary>
        public DataTable GetSidebarMenus()
        {
            // The procedure takes no parameters, so it goes through the shared GetDataTable
            // helper.
            return GetDataTable("GetSidebarMenuAdminGrid");
        }

        /// <summary>
        /// Returns the sidebar menu definition.
        /// </summary>
        public DataTable GetSidebarMenuDefinition()
        {
            return GetDataTable("GetSidebarMenuDefinition");
        }

        /// <summary>
        /// Returns a single sidebar menu record as a DataTable.
        /// </summary>
        public DataTable GetSidebarMenuById(string menuId)
        {
            using (SqlConnection objConn = new SqlConnection(_connectionString))
            {
                using (SqlCommand objCmd = new SqlCommand("GetSidebarMenuById", objConn))
                {
                    using (SqlDataAdapter objSda = new SqlDataAdapter(objCmd))
                    {
                        objCmd.CommandType = CommandType.StoredProcedure;
                        // A null id is sent as an empty string rather than DB NULL, so the
                        // procedure always receives a value. The adapter opens and closes the
                        // connection itself during Fill, which is why no Open call appears here.
                        objCmd.Parameters.AddWithValue("@MenuId", menuId ?? string.Empty);

                        DataTable objDT = new DataTable();
                        objSda.Fill(objDT);
                        return objDT;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the application roles that can be assigned to sidebar menus.
        /// </summary>
        public DataTable GetAvailableRoles()
        {
            return GetDataTable("GetAvailableRoles");
        }

        /// <summary>
        /// Returns the role names currently assigned to a specific sidebar menu.
        /// </summary>
        public List<string> GetSidebarMenuRoles(string menuId)
        {
            using (SqlConnection objConn = new SqlConnection(_connectionString))
            {
                using (SqlCommand objCmd = new SqlCommand("GetSidebarMenuRoleAccess", objConn))
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.Parameters.AddWithValue("@MenuId", menuId ?? string.Empty);

                    objConn.Open();
                    using (SqlDataReader objReader = objCmd.ExecuteReader())
                    {
                        List<string> lstRoles = new List<string>();
                        while (objReader.Read())
                        {
                            // A NULL RoleName becomes an empty string through Convert.ToString.
                            // Names are kept in reader order and are not deduplicated.
                            lstRoles.Add(Convert.ToString(objReader["RoleName"]));
                        }

                        return lstRoles;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts or updates a sidebar menu record via stored procedure.
        /// </summary>
        public void SaveSidebarMenu(
            string menuId,
            string parentMenuId,
            string menuTitle,
            string menuUrl,
            string iconClass,
            string cssClass,
            int sortOrder,
            bool isActive,
            bool openInNewTab,
            bool requiresPermission)
        {
            using (SqlConnection objConn = new SqlConnection(_connectionString))
            {
                using (SqlCommand objCmd = new SqlCommand("SaveSidebarMenu", objConn))
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.Parameters.AddWithValue("@MenuId", menuId ?? string.Empty);
                    // The optional text fields share one rule: null, empty or whitespace-only
                    // input is stored as DB NULL, and anything else is trimmed first, so "
                    // fa-home " is saved as "fa-home" and "   " as NULL. Required fields such as
                    // the title are not trimmed, and a null one becomes an empty string.
                    objCmd.Parameters.AddWithValue("@ParentMenuId",
                        string.IsNullOrWhiteSpace(parentMenuId) ? (object)DBNull.Value : parentMenuId.Trim());
                    objCmd.Parameters.AddWithValue("@MenuTitle", menuTitle ?? string.Empty);
                    objCmd.Parameters.AddWithValue("@MenuUrl",
                        string.IsNullOrWhiteSpace(menuUrl) ? (object)DBNull.Value : menuUrl.Trim());
                    objCmd.Parameters.AddWithValue("@IconClass",
                        string.IsNullOrWhiteSpace(iconClass) ? (object)DBNull.Value : iconClass.Trim());
                    objCmd.Parameters.AddWithValue("@CssClass",
                        string.IsNullOrWhiteSpace(cssClass) ? (object)DBNull.Value : cssClass.Trim());
                    objCmd.Parameters.AddWithValue("@SortOrder", sortOrder);
                    objCmd.Parameters.AddWithValue("@IsActive", isActive);
                    objCmd.Parameters.AddWithValue("@OpenInNewTab", openInNewTab);
                    objCmd.Parameters.AddWithValue("@RequiresPermission", requiresPermission);

                    objConn.Open();
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Replaces role access rows for a sidebar menu.
        /// </summary>
        public void SaveSidebarMenuRoleAccess(string menuId, IEnumerable<string> roleNames)
        {
            // Builds one comma-separated list for the procedure. Blank entries are dropped, the
            // rest are trimmed, and duplicates that differ only by case are removed, keeping the
            // first spelling. For example [" Admin", "admin", "", "HR "] becomes "Admin,HR". A
            // null or all-blank input yields an empty string, which is still sent to the
            // procedure.
            string rolesCsv = string.Join(",", (roleNames ?? Enumerable.Empty<string>())
                .Where(r => !string.IsNullOrWhiteSpace(r))
                .Select(r => r.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase));

            using (SqlConnection objConn = new SqlConnection(_connectionString))
            {
                using (SqlCommand objCmd = new SqlCommand("SaveSidebarMenuRoleAccess", objConn))
                {
                    objCmd.CommandType = CommandType.StoredProcedure;
                    objCmd.Parameters.AddWithValue("@MenuId", menuId ?? string.Empty);
                    objCmd.Parameters.AddWithValue("@RolesCsv", rolesCsv);

                    objConn.Open();
                    objCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Runs a parameterless stored procedure and returns its first result set as a table. Fill
        /// opens and closes the closed connection on its own, and the using blocks dispose
        /// everything even if Fill throws.
        /// </summary>
        private DataTable GetDataTable(string storedProcedure)
        {
            using (SqlConnection objConn = new SqlConnection(_connectionString))
            {
                using (SqlCommand objCmd = new SqlCommand(storedProcedure, objConn))
                {
                    using (SqlDataAdapter objSda = new SqlDataAdapter(objCmd))
                    {
                        objCmd.CommandType = CommandType.StoredProcedure;

                        DataTable objDT = new DataTable();
                        objSda.Fill(objDT);
                        return objDT;
                    }
                }
            }
        }
    }
}
