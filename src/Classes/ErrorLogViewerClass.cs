using GlobalVars;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data access layer for the Error Log Viewer page, built on the existing ErrorLog class.
    /// </summary>
    public class ErrorLogViewerClass : ErrorLog
    {
        /// <summary>
        /// User names returned by the GetErrorLogUsers stored procedure, used to populate the user filter.
        /// </summary>
        public DataTable GetErrorLogUsers()
        {
            using (SqlConnection connection = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand command = new SqlCommand("GetErrorLogUsers", connection))
            {
                command.CommandType = CommandType.StoredProcedure;
                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataTable users = new DataTable();
                    // Fill opens the closed connection itself and closes it again afterwards, so
                    // there is no explicit Open call.
                    adapter.Fill(users);
                    return users;
                }
            }
        }

        /// <summary>
        /// Returns ErrorLog rows matching the supplied filters.
        ///
        /// • Dates are optional (null = no bound on that side)
        /// • userNames: optional list of user names to restrict to (null/empty = all users)
        /// • searchText: optional keyword (blank = no keyword filter)
        /// </summary>
        public DataTable GetErrorLogs(DateTime? startDate, DateTime? endDate, IEnumerable<string> userNames, string searchText)
        {
            using (SqlConnection connection = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand command = new SqlCommand("GetErrorLogs", connection))
            {
                command.CommandType = CommandType.StoredProcedure;

                // The cast to object lets a null date become DBNull, which means no bound on that
                // side.
                command.Parameters.AddWithValue("@StartDate", (object)startDate ?? DBNull.Value);
                command.Parameters.AddWithValue("@EndDate", (object)endDate ?? DBNull.Value);
                // DBNull is passed when no usable names remain, so the procedure applies no user
                // filter.
                command.Parameters.AddWithValue("@UserNamesCsv", BuildCsv(userNames));
                // Whitespace-only text counts as no keyword. Any other text is sent trimmed.
                command.Parameters.AddWithValue("@SearchText",
                    string.IsNullOrWhiteSpace(searchText) ? DBNull.Value : (object)searchText.Trim());

                using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                {
                    DataTable results = new DataTable();
                    adapter.Fill(results);
                    return results;
                }
            }
        }

        /// <summary>
        /// Helper: drop empty strings, trim the rest and return either a comma-delimited string
        /// or DBNull.Value if nothing remains (so the SP receives NULL, "no filter").
        /// </summary>
        private static object BuildCsv(IEnumerable<string> values)
        {
            // A null list means all users.
            if (values == null)
                return DBNull.Value;

            // Blank and null names are removed and the rest trimmed. For example, ["  a ", "",
            // null, "b"] gives "a,b".
            var joined = string.Join(",", values
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Select(v => v.Trim()));

            // The joined string is empty only when every name was blank, and that case is treated
            // the same as null.
            return string.IsNullOrWhiteSpace(joined) ? (object)DBNull.Value : joined;
        }
    }
}
