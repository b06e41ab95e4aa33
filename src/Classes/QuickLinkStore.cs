/*
 * Loads the quick-link list by calling one stored procedure and returning its rows as a table;
 * failures are passed to the inherited InsertErrorlog and rethrown.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    public class QuickLinkStore : ErrorLog
    {
        public DataTable GetQuickLinks()
        {
            try
            {
                using (var conn = new SqlConnection(DbConfig.GetConnectionString()))
                using (var cmd = new SqlCommand("dbo.Zalrevia_GetQuickLinks", conn))
                using (var da = new SqlDataAdapter(cmd))
                {
                    // This must be set before Fill runs; Fill then opens and closes the connection
                    // itself.
                    cmd.CommandType = CommandType.StoredProcedure;
                    var dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }
    }
}
