/*
 * Serves an audit-log viewer. One call returns the distinct values for each filter list, and
 * another returns the audit rows that match the chosen filters and a free-text search. Each query
 * uses a dbo stored procedure of the same name when one exists on the server, and otherwise falls
 * back to inline SQL, passing the same parameters either way. Filter lists are flattened into
 * comma-separated strings, and a null or empty list turns its filter off. Errors are not caught
 * here and reach the caller directly.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
	public class AuditLogViewerClass : ErrorLog
	{
		/// <summary>
		/// With the inline SQL this returns four tables in this order: table names, field names,
		/// action types and users, each distinct, non-blank and sorted.
		/// </summary>
		public DataSet GetAuditLogFilterOptions()
		{
			// StoredProcedureExists opens the connection while the command is built; Fill then
			// leaves it open as it found it, and the using block closes it.
			using (SqlConnection conn = new SqlConnection(GlobalVars.GlobalVariables.Globals.conn))
			using (SqlCommand cmd = CreateFilterOptionsCommand(conn))
			using (SqlDataAdapter da = new SqlDataAdapter(cmd))
			{
				DataSet ds = new DataSet();
				da.Fill(ds);
				return ds;
			}
		}

		/// <summary>
		/// Rows come back newest first, with ties broken by the higher AuditId.
		/// </summary>
		public DataTable GetAuditLogs(IEnumerable<string> tableNames, IEnumerable<string> fieldNames, IEnumerable<string> actionTypes, IEnumerable<string> actionBy, string searchText)
		{
			using (SqlConnection conn = new SqlConnection(GlobalVars.GlobalVariables.Globals.conn))
			using (SqlCommand cmd = CreateAuditLogsCommand(conn, tableNames, fieldNames, actionTypes, actionBy, searchText))
			using (SqlDataAdapter da = new SqlDataAdapter(cmd))
			{
				DataTable dt = new DataTable();
				da.Fill(dt);
				return dt;
			}
		}

		private static SqlCommand CreateFilterOptionsCommand(SqlConnection conn)
		{
			if (StoredProcedureExists(conn, "GetAuditLogFilterOptions"))
			{
				SqlCommand spCommand = new SqlCommand("GetAuditLogFilterOptions", conn);
				spCommand.CommandType = CommandType.StoredProcedure;
				return spCommand;
			}

			SqlCommand cmd = new SqlCommand(@"
SELECT DISTINCT TableName
FROM dbo.AuditLog
WHERE ISNULL(LTRIM(RTRIM(TableName)), '') <> ''
ORDER BY TableName;

SELECT DISTINCT FieldName
FROM dbo.AuditLog
WHERE ISNULL(LTRIM(RTRIM(FieldName)), '') <> ''
ORDER BY FieldName;

SELECT DISTINCT ActionType
FROM dbo.AuditLog
WHERE ISNULL(LTRIM(RTRIM(ActionType)), '') <> ''
ORDER BY ActionType;

SELECT DISTINCT ActionBy
FROM dbo.AuditLog
WHERE ISNULL(LTRIM(RTRIM(ActionBy)), '') <> ''
ORDER BY ActionBy;", conn);
			cmd.CommandType = CommandType.Text;
			return cmd;
		}

		private static SqlCommand CreateAuditLogsCommand(SqlConnection conn, IEnumerable<string> tableNames, IEnumerable<string> fieldNames, IEnumerable<string> actionTypes, IEnumerable<string> actionBy, string searchText)
		{
			if (StoredProcedureExists(conn, "GetAuditLogs"))
			{
				SqlCommand spCommand = new SqlCommand("GetAuditLogs", conn);
				spCommand.CommandType = CommandType.StoredProcedure;
				spCommand.Parameters.AddWithValue("@TableNamesCsv", BuildCsv(tableNames));
				spCommand.Parameters.AddWithValue("@FieldNamesCsv", BuildCsv(fieldNames));
				spCommand.Parameters.AddWithValue("@ActionTypesCsv", BuildCsv(actionTypes));
				spCommand.Parameters.AddWithValue("@ActionByCsv", BuildCsv(actionBy));
				// Blank search text becomes NULL, which the query treats as no search.
				spCommand.Parameters.AddWithValue("@SearchText", string.IsNullOrWhiteSpace(searchText) ? (object)DBNull.Value : searchText.Trim());
				return spCommand;
			}

			// Each list filter is skipped when its CSV is NULL; otherwise STRING_SPLIT breaks it
			// on commas and the column must equal one trimmed token, so a stored value that itself
			// contains a comma can never match. The search is a substring LIKE over every column,
			// with the ids and ActionTime converted to text (style 120, yyyy-mm-dd hh:mi:ss), and
			// any % or _ in the search text acts as a wildcard.
			SqlCommand cmd = new SqlCommand(@"
SELECT
    AuditId,
    TableName,
    RecordId,
    FieldName,
    OldValue,
    NewValue,
    ActionType,
    ActionBy,
    ActionTime
FROM dbo.AuditLog
WHERE (@TableNamesCsv IS NULL OR EXISTS (
        SELECT 1
        FROM STRING_SPLIT(@TableNamesCsv, ',') t
        WHERE LTRIM(RTRIM(t.value)) = ISNULL(AuditLog.TableName, '')
    ))
  AND (@FieldNamesCsv IS NULL OR EXISTS (
        SELECT 1
        FROM STRING_SPLIT(@FieldNamesCsv, ',') f
        WHERE LTRIM(RTRIM(f.value)) = ISNULL(AuditLog.FieldName, '')
    ))
  AND (@ActionTypesCsv IS NULL OR EXISTS (
        SELECT 1
        FROM STRING_SPLIT(@ActionTypesCsv, ',') a
        WHERE LTRIM(RTRIM(a.value)) = ISNULL(AuditLog.ActionType, '')
    ))
  AND (@ActionByCsv IS NULL OR EXISTS (
        SELECT 1
        FROM STRING_SPLIT(@ActionByCsv, ',') u
        WHERE LTRIM(RTRIM(u.value)) = ISNULL(AuditLog.ActionBy, '')
    ))
  AND (
        @SearchText IS NULL
        OR CONVERT(nvarchar(50), AuditId) LIKE '%' + @SearchText + '%'
        OR ISNULL(TableName, '') LIKE '%' + @SearchText + '%'
        OR CONVERT(nvarchar(50), RecordId) LIKE '%' + @SearchText + '%'
        OR ISNULL(FieldName, '') LIKE '%' + @SearchText + '%'
        OR ISNULL(OldValue, '') LIKE '%' + @SearchText + '%'
        OR ISNULL(NewValue, '') LIKE '%' + @SearchText + '%'
        OR ISNULL(ActionType, '') LIKE '%' + @SearchText + '%'
        OR ISNULL(ActionBy, '') LIKE '%' + @SearchText + '%'
        OR CONVERT(nvarchar(30), ActionTime, 120) LIKE '%' + @SearchText + '%'
      )
ORDER BY ActionTime DESC, AuditId DESC;", conn);
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.AddWithValue("@TableNamesCsv", BuildCsv(tableNames));
			cmd.Parameters.AddWithValue("@FieldNamesCsv", BuildCsv(fieldNames));
			cmd.Parameters.AddWithValue("@ActionTypesCsv", BuildCsv(actionTypes));
			cmd.Parameters.AddWithValue("@ActionByCsv", BuildCsv(actionBy));
			cmd.Parameters.AddWithValue("@SearchText", string.IsNullOrWhiteSpace(searchText) ? (object)DBNull.Value : searchText.Trim());
			return cmd;
		}

		/// <summary>
		/// Looks only in the dbo schema and only for objects of type P; it opens the connection if
		/// needed and costs one extra round trip on every call.
		/// </summary>
		private static bool StoredProcedureExists(SqlConnection conn, string procedureName)
		{
			using (SqlCommand cmd = new SqlCommand("SELECT COUNT(1) FROM sys.objects WHERE object_id = OBJECT_ID(@ProcedureName) AND type = 'P';", conn))
			{
				cmd.Parameters.AddWithValue("@ProcedureName", "dbo." + procedureName);
				if (conn.State != ConnectionState.Open)
				{
					conn.Open();
				}
				return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
			}
		}

		/// <summary>
		/// Example: [" A ", "", null, "B"] gives "A,B"; a null list, or one with only blank
		/// entries, gives DBNull, which turns the matching filter off.
		/// </summary>
		private static object BuildCsv(IEnumerable<string> values)
		{
			if (values == null)
			{
				return DBNull.Value;
			}

			string csv = string.Join(",",
				values.Where(value => !string.IsNullOrWhiteSpace(value))
					  .Select(value => value.Trim()));

			return string.IsNullOrWhiteSpace(csv) ? (object)DBNull.Value : csv;
		}
	}
}
