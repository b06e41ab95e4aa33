using ElreDor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;

namespace ElreDor.Classes
{
    /// <summary>
    /// Each Get* call resets IsSuccess, fills Data or DSet, and sets Message to "success" or the
    /// exception text. It then disposes the SqlConnection and sets it to null.
    /// </summary>
    public class Connection : CommonProp
    {
        SqlConnection conn;

        public static string GetConnectionString()
        {
            return DbConfig.GetConnectionString();
        }




        /// <summary>
        /// A new table replaces this at the start of each GetDataTable call, so a reference taken
        /// earlier still holds the old result.
        /// </summary>
        public DataTable Data = new DataTable();
        public DataSet DSet = new DataSet();

        // Constructor to initialize the SqlConnection object
        public Connection()
        {
            // Initialize the SqlConnection with the connection string
            this.conn = new SqlConnection(GetConnectionString());
        }

        // Check if the connection is not null and initialize it if needed
        private void CheckConnection()
        {
            // Needed because every Get* method disposes and nulls conn in its finally block.
            // Without it, a second call on the same instance would throw NullReferenceException.
            if (this.conn == null)
            {
                this.conn = new SqlConnection(GetConnectionString());
            }
        }

        // This can be used when the table is Single Record or Stored Procedure excute
        public void GetDataTable(SqlCommand cmd)
        {
            // Check if conn is not null
            CheckConnection();

            // Reset before the fill so a failed call leaves IsSuccess false and Message holding
            // ex.ToString().
            IsSuccess = false;
            Data = new DataTable();
            // Overwrites whatever the caller set, so CommandText must be a stored procedure name.
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = this.conn;
            SqlDataAdapter adp = new SqlDataAdapter(cmd);
            try
            {
                this.conn.Open();
                adp.Fill(Data);
                this.conn.Close();
                IsSuccess = true;


                Message = "success";

                cmd = null;
            }
            catch (Exception ex)
            {
                // Only this overload writes failures to ZALREVIA_ErrorLog. It reuses this.conn, which
                // is still open if Open succeeded and Fill threw.
                InsertErrorLogToDatabase(ex);
                Message = ex.ToString();
            }
            finally
            {
                if (this.conn != null)
                {
                    // Closing an already closed connection is harmless. Disposing and nulling it
                    // makes the next call start from a new SqlConnection.
                    this.conn.Close();
                    this.conn.Dispose();
                    this.conn = null;
                }
            }
        }

        // This can be used to convert into Dataset
        public void GetDataSet(SqlCommand cmd)
        {
            // Check if conn is not null
            CheckConnection();

            IsSuccess = false;
            DSet = new DataSet();
            // A Text command is treated as a procedure name when its trimmed text has no
            // whitespace and does not start with a DML keyword. For example, "GetUsers" becomes
            // StoredProcedure, while "SELECT * FROM T" stays Text. Null or empty text also becomes
            // StoredProcedure.
            if (cmd.CommandType == CommandType.Text)
            {
                string cmdText = cmd.CommandText ?? string.Empty;
                cmdText = cmdText.TrimStart();
                bool hasSpaceOrNewline = cmdText.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) >= 0;

                if (!hasSpaceOrNewline &&
                    !cmdText.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase) &&
                    !cmdText.StartsWith("WITH", StringComparison.OrdinalIgnoreCase) &&
                    !cmdText.StartsWith("INSERT", StringComparison.OrdinalIgnoreCase) &&
                    !cmdText.StartsWith("UPDATE", StringComparison.OrdinalIgnoreCase) &&
                    !cmdText.StartsWith("DELETE", StringComparison.OrdinalIgnoreCase))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                }
            }
            cmd.Connection = this.conn;
            SqlDataAdapter adp = new SqlDataAdapter(cmd);
            try
            {
                this.conn.Open();
                adp.Fill(DSet);
                this.conn.Close();
                IsSuccess = true;

                Message = "success";

                cmd = null;
            }
            catch (Exception ex)
            {
                // Unlike GetDataTable(SqlCommand), a failure here is only reported through Message
                // and IsSuccess. Nothing is logged.
                Message = ex.ToString();
            }
            finally
            {
                if (this.conn != null)
                {
                    this.conn.Close();
                    this.conn.Dispose();
                    this.conn = null;
                }
            }
        }

        // This can be used when DB Table is Two or more than two records
        public void GetDataTable(string query)
        {
            // Check if conn is not null
            CheckConnection();

            IsSuccess = false;
            Data = new DataTable();
            // The query runs as plain text with no parameters.
            SqlDataAdapter adp = new SqlDataAdapter(query, this.conn);
            try
            {
                this.conn.Open();
                adp.Fill(Data);
                this.conn.Close();
                IsSuccess = true;
                Message = "success";
            }
            catch (Exception ex)
            {
                Message = ex.ToString();
            }
            finally
            {
                if (this.conn != null)
                {
                    this.conn.Close();
                    this.conn.Dispose();
                    this.conn = null;
                }
            }
        }

        // This can be used for Trigger SQL Query
        public void GetDataSet(string query)
        {
            // Check if conn is not null
            CheckConnection();

            IsSuccess = false;
            SqlDataAdapter adp = new SqlDataAdapter(query, conn);
            DSet = new DataSet();
            try
            {
                this.conn.Open();
                adp.Fill(DSet);
                this.conn.Close();
                IsSuccess = true;

                Message = "success";
            }
            catch (Exception ex)
            {
                Message = ex.ToString();
            }
            finally
            {
                if (this.conn != null)
                {
                    this.conn.Close();
                    this.conn.Dispose();
                    this.conn = null;
                }
            }
        }

        public bool CheckSessionUser(string SessionId)
        {
            return true;
        }

        /// <summary>
        /// Writes directly to ZALREVIA_ErrorLog. Any exception during logging is discarded, so calling
        /// this from a catch block never raises a second exception.
        /// </summary>
        public void InsertErrorLogToDatabase(Exception ex)
        {
            try
            {
                // Check if conn is not null
                CheckConnection();

                string query = "INSERT INTO ZALREVIA_ErrorLog (ErrorDate, ErrorMessage, StackTrace) VALUES (@ErrorDate, @ErrorMessage, @StackTrace)";

                // Create a SqlCommand using the SQL query
                using (SqlCommand cmd = new SqlCommand(query, this.conn))
                {
                    // Add parameters to the SqlCommand
                    cmd.Parameters.AddWithValue("@ErrorDate", System.DateTime.Now);
                    cmd.Parameters.AddWithValue("@ErrorMessage", ex.Message);
                    cmd.Parameters.AddWithValue("@StackTrace", ex.StackTrace);

                    // Check if the connection is open before executing the command
                    if (this.conn.State == ConnectionState.Open)
                    {
                        // SqlConnection.Open throws InvalidOperationException on an already open
                        // connection, so it is closed first.
                        this.conn.Close(); // Close the connection before opening it
                    }

                    // Open the SqlConnection
                    this.conn.Open();

                    // Execute the command
                    cmd.ExecuteNonQuery();

                    // Close the SqlConnection
                    this.conn.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
