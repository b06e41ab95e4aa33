/*
 * Writes exception records and audit entries to the database through one shared Connection, whose
 * GetDataTable runs each command as a stored procedure. InsertErrorlog first redacts key/value
 * secrets, email addresses and SSN-like numbers from the message and stack trace, and trims the
 * trace to ten lines. InsertAuditLog sends nullable fields as DBNull. Connection disposes and
 * nulls its SqlConnection after every call and recreates it on the next one, so connObj can be
 * reused across calls. Database failures land in connObj.IsSuccess and Message rather than being
 * thrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Data;
using System.Threading;
using System.Text.RegularExpressions;

namespace ElreDor.Classes
{
    public class ErrorLog
    {
        /// <summary>
        /// Shared by both methods; after each call, its Data holds the result table, which is a
        /// fresh empty table if the fill failed.
        /// </summary>
        Connection connObj = new Connection();

        private static readonly Regex EmailRegex = new Regex(@"[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.[a-zA-Z]{2,}", RegexOptions.Compiled);
        /// <summary>
        /// Matches either the dashed 3-2-4 form such as 123-45-6789 or any standalone run of
        /// exactly nine digits, such as 123456789.
        /// </summary>
        private static readonly Regex SsnRegex = new Regex(@"\b\d{3}-\d{2}-\d{4}\b|\b\d{9}\b", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 keeps the keyword and the whole value after it is replaced, and the separator
        /// becomes "=": "Pwd: abc123" becomes "Pwd=[REDACTED]".
        /// </summary>
        private static readonly Regex PasswordKeyValueRegex = new Regex(@"(password|pwd|secret|token|apikey|api_key)\s*[=:]\s*\S+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Key/value secrets are replaced first, then emails, then SSN-like numbers; null or empty
        /// input yields an empty string, so null never reaches a parameter.
        /// </summary>
        private string Sanitize(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            string sanitized = input;
            sanitized = PasswordKeyValueRegex.Replace(sanitized, "$1=[REDACTED]");
            sanitized = EmailRegex.Replace(sanitized, "[EMAIL]");
            sanitized = SsnRegex.Replace(sanitized, "[SSN]");
            return sanitized;
        }

        public DataTable InsertErrorlog(Exception ex)
        {
            try
            {
                // Nothing is logged for a thread abort, and callers get null instead of a table.
                if (ex is ThreadAbortException)
                {
                    return null;
                }

                string sanitizedMessage = Sanitize(ex.Message);
                string sanitizedStackTrace = ex.StackTrace;
                if (!string.IsNullOrEmpty(sanitizedStackTrace))
                {
                    // Splitting on both CR and LF with empty entries removed keeps a CRLF line
                    // break from counting as two lines.
                    string[] lines = sanitizedStackTrace.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length > 10)
                    {
                        // A trace of 25 lines keeps its first 10, followed by "... (15 more frames
                        // truncated)".
                        sanitizedStackTrace = string.Join(Environment.NewLine, lines.Take(10)) + Environment.NewLine + string.Format("... ({0} more frames truncated)", lines.Length - 10);
                    }
                    // Sanitizing after truncation scans only the kept lines and the summary line.
                    sanitizedStackTrace = Sanitize(sanitizedStackTrace);
                }

                // No CommandType is set here because Connection.GetDataTable forces
                // StoredProcedure.
                using (SqlCommand cmd = new SqlCommand("Insert_Errorlog"))
                {
                    cmd.Parameters.AddWithValue("@ErrorMessage", sanitizedMessage);
                    cmd.Parameters.AddWithValue("@StackTrace", sanitizedStackTrace ?? string.Empty);
                    // The null-conditional access covers both a missing session user and a missing
                    // name, and either case logs an empty string.
                    cmd.Parameters.AddWithValue("@UserName", string.IsNullOrEmpty(SessionState._User?.UserName) ? string.Empty : SessionState._User.UserName);
                    connObj.GetDataTable(cmd);
                    return connObj.Data;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// fieldName, oldValue, newValue and actionBy may be null and are stored as DBNull.
        /// tableName and actionType are passed through unchanged. The result table is ignored and
        /// success is not checked.
        /// </summary>
        public void InsertAuditLog(string tableName, long recordId, string fieldName, string oldValue, string newValue, string actionType, long? actionBy)
        {
            using (SqlCommand cmd = new SqlCommand("InsertAuditLogEntry"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TableName", tableName);
                cmd.Parameters.AddWithValue("@RecordId", recordId);
                cmd.Parameters.AddWithValue("@FieldName", (object)fieldName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@OldValue", (object)oldValue ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@NewValue", (object)newValue ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ActionType", actionType);
                cmd.Parameters.AddWithValue("@ActionBy", (object)actionBy ?? DBNull.Value);
                connObj.GetDataTable(cmd);
            }
        }
    }
}
