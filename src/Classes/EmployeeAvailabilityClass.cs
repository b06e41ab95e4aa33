/*
 * Reads and writes employee availability and leave data through SQL Server stored procedures. Most
 * methods open their own SqlConnection from the configured connection string. Five of them instead
 * pass a command to the shared Connection object and read its DSet afterwards. The current session
 * user supplies location, role and id to several calls. Time strings are anchored to today's date
 * by their time of day, and the location's end time is looked up when no end is given. Every
 * method except DeleteAvailability and DeleteEmployeeLeave logs a failure through the inherited
 * InsertErrorlog and rethrows it. AvailabilityRecord carries rows back to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

namespace ElreDor.Classes
{
    /// <summary>
    /// Inherits InsertErrorlog from ErrorLog. Each catch block calls it before rethrowing, so
    /// callers still see the failure after it has been logged.
    /// </summary>
    public class EmployeeAvailabilityClass : ErrorLog //Error Log Class
    {
        /// <summary>
        /// Read once when the instance is created and reused by every method that builds its own
        /// SqlConnection.
        /// </summary>
        string connectionString = DbConfig.GetConnectionString();
        /// <summary>
        /// Shared by GetLocationEndTime, GetAllUsersAvailabilityGrid, GetUserLeaveStatusByUserId,
        /// GetAllUserLeaves and sp_GetLeaveBalancePivot. Each of them calls GetDataSet and then
        /// reads conn.DSet, so results pass through this one instance.
        /// </summary>
        Connection conn = new Connection();

        /// <summary>
        /// Stores a status for the user over a time window. Both ends of the window are resolved to
        /// full DateTime values on today's date before the procedure runs.
        /// </summary>
        public void SaveAvailability(long UserId, string availabilityStatus, string fromTime, string toTime)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("SaveEmployeeAvailability", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", UserId);
                        cmd.Parameters.AddWithValue("@AvailabilityStatus", availabilityStatus);
                        string location = SessionState._User.Location;
                       


                        // Current date + provided FromTime
                        DateTime Frmtime = !string.IsNullOrEmpty(fromTime)
                            ? DateTime.Now.Date.Add(DateTime.Parse(fromTime).TimeOfDay)
                            : DateTime.Now;  // default when null

                        // Both ends keep only the time of day from the input strings. For example,
                        // a fromTime of "09:15" becomes today at 09:15:00, and any date part in
                        // the string is dropped. An empty fromTime uses the current moment,
                        // seconds included. A string DateTime.Parse cannot read throws
                        // FormatException, which is logged and rethrown below.
                        DateTime Totime;
                        if (string.IsNullOrEmpty(toTime))
                        {
                            // Get end time from DB table based on Usersetup.Location
                            TimeSpan locationEndTime = GetLocationEndTime();
                            // With no toTime, the window ends at the session location's end time.
                            // For example, an EndTime of "18:00:00" gives today at 18:00. If the
                            // location has no row, GetLocationEndTime throws, and that exception
                            // is logged there and again in this method's catch.
                            Totime = DateTime.Now.Date.Add(locationEndTime);
                        }
                        else
                        {
                            // Same rule as GetToDateTime: today's date plus the parsed time of
                            // day.
                            Totime = DateTime.Now.Date.Add(DateTime.Parse(toTime).TimeOfDay);
                        }

                        // Date + FromTime
                        cmd.Parameters.AddWithValue("@FromTime", Frmtime);
                        // Date + ToTime
                        cmd.Parameters.AddWithValue("@ToTime", Totime);

                        // The connection opens only after both times are resolved. The end-time
                        // lookup goes through conn rather than db, so it has already finished by
                        // this point.
                        db.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        public DateTime GetToDateTime(string toTime)
        {
            try
            {
                DateTime Totime;
                if (string.IsNullOrEmpty(toTime))
                {
                    // Get end time from DB table based on Usersetup.Location
                    TimeSpan locationEndTime = GetLocationEndTime();
                    Totime = DateTime.Now.Date.Add(locationEndTime);
                }
                else
                {
                    Totime = DateTime.Now.Date.Add(DateTime.Parse(toTime).TimeOfDay);
                }
                return Totime;
            }
            catch (Exception ex)
            {
                // Log error here
                this.InsertErrorlog(ex);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }




        /// <summary>
        /// Looks up the end of the working day for the session user's location. The EndTime column
        /// must hold text that TimeSpan.Parse accepts, such as "17:30:00".
        /// </summary>
        public TimeSpan GetLocationEndTime()
        {
            try
            {
                string locationName = SessionState._User.Location;
                using (SqlCommand cmd = new SqlCommand("GetLocationEndTime"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@LocationName", locationName);
                    // The result is not returned from this call. It is read from conn.DSet on the
                    // next line.
                    conn.GetDataSet(cmd);
                }
                DataSet ds = conn.DSet;
                // A null DataSet, no tables and an empty first table are all treated as "not
                // found".
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the first row is used if the procedure returns several for the same
                    // location name.
                    return TimeSpan.Parse(ds.Tables[0].Rows[0]["EndTime"].ToString());
                }
                else
                {
                    // This exception is caught by the catch just below, logged and rethrown, so
                    // callers receive it after it has been logged.
                    throw new Exception($"End time not found for location: {locationName}");
                }

            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Submits a leave request with its category, display options, balance figures and approval
        /// status in a single procedure call.
        /// </summary>
        public void InsertEmployeeAvailabilityForApproval(long userId, string fromTime, string toTime, DateTime createdAt, bool IsFullDay, bool isDirect,
            string approvalStatus, int categoryId, string CategoryName, int showTimeAsId, string ShowTimeAsName, string subject, string description ,
            decimal AvailableBalance , decimal AppliedLeaves , decimal NewBalance,string PTOType,string useremail)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("InsertEmployeeLeave", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@UserId", userId);

                        DateTime Frmtime;
                        DateTime Totime;
                        if (IsFullDay == true)
                        {
                            Frmtime = DateTime.Parse(fromTime);
                            Totime = DateTime.Parse(fromTime);
                        }
                        else
                        {
                            Frmtime = !string.IsNullOrEmpty(fromTime)
                                    ? DateTime.Now.Date.Add(DateTime.Parse(fromTime).TimeOfDay)
                                    : DateTime.Now;  // default if null
                            // ToTime with default +9 hours if null
                            Totime = !string.IsNullOrEmpty(toTime)
                                ? DateTime.Now.Date.Add(DateTime.Parse(toTime).TimeOfDay)
                                : DateTime.Now.AddHours(9);
                        }

                        cmd.Parameters.AddWithValue("@FromTime", fromTime);
                        cmd.Parameters.AddWithValue("@ToTime", toTime);
                        cmd.Parameters.AddWithValue("@CreatedAt", createdAt);
                        cmd.Parameters.AddWithValue("@IsFullDay", IsFullDay);
                        cmd.Parameters.AddWithValue("@IsDirect", isDirect);
                        cmd.Parameters.AddWithValue("@ApprovalStatus", approvalStatus);
                        cmd.Parameters.AddWithValue("@CategoryId", categoryId);
                        cmd.Parameters.AddWithValue("@CategoryName", CategoryName);
                        cmd.Parameters.AddWithValue("@ShowTimeAsId", showTimeAsId);
                        cmd.Parameters.AddWithValue("@ShowTimeAsName", ShowTimeAsName);
                        cmd.Parameters.AddWithValue("@Subject", subject);
                        cmd.Parameters.AddWithValue("@Description", description);
                        cmd.Parameters.AddWithValue("@EmpAvailableBalance", AvailableBalance);
                        cmd.Parameters.AddWithValue("@EmpAppliedLeaves", AppliedLeaves);
                        cmd.Parameters.AddWithValue("@EmpNewBalance", NewBalance);
                        cmd.Parameters.AddWithValue("@UserEmail", useremail);
                        cmd.Parameters.AddWithValue("@PTOType", PTOType);
                        // The submitter is the session user, not the userId argument, so the two
                        // differ when one user files a request for another.
                        cmd.Parameters.AddWithValue("@SubmittedBy", SessionState._User.UserId);   

                        db.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception Ex)
            {
                InsertErrorlog(Ex);
                throw Ex;
            }
        }


        /// <summary>
        /// Builds one AvailabilityRecord per row for the user in the order the procedure returns
        /// them. It returns an empty list when there are no rows.
        /// </summary>
        public List<AvailabilityRecord> GetAvailabilityRecords(long userId)
        {
            try
            {
                List<AvailabilityRecord> records = new List<AvailabilityRecord>();

                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("GetEmployeeAvailabilityRecords", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", userId);

                        db.Open();
                        SqlDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            // Parse FromTime and ToTime as strings
                            string fromTimeStr = reader["FromTime"] as string ?? string.Empty;
                            // The "as string" cast gives null for a database NULL or a non-string
                            // column, and that null is then replaced by an empty string.
                            string toTimeStr = reader["ToTime"] as string ?? string.Empty;

                            // If both FromTime and ToTime are empty strings, default to CreatedAt in "HH:mm"
                            DateTime createdAt = (DateTime)reader["CreatedAt"];
                            // Only when both times are empty does FromTime fall back to the
                            // creation time. For example, a row created at 08:05 with no times
                            // yields FromTime "08:05" and an empty ToTime.
                            if (string.IsNullOrEmpty(fromTimeStr) && string.IsNullOrEmpty(toTimeStr))
                            {
                                fromTimeStr = createdAt.ToString("HH:mm");
                            }

                            // The direct casts require Id to be int, UserId to be bigint and
                            // AvailabilityStatus to be non-null. Any other value throws
                            // InvalidCastException, which is logged and rethrown.
                            AvailabilityRecord record = new AvailabilityRecord
                            {
                                Id = (int)reader["Id"],
                                UserId = (long)reader["UserId"],
                                AvailabilityStatus = (string)reader["AvailabilityStatus"],
                                FromTime = fromTimeStr,
                                ToTime = toTimeStr,
                                CreatedAt = createdAt
                            };

                            records.Add(record);
                        }
                    }
                }
                return records;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Unlike most methods here, this has no catch, so failures reach the caller without being
        /// logged.
        /// </summary>
        public void DeleteAvailability(long userId, DateTime date)
        {
            using (SqlConnection db = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("DeleteEmployeeAvailability", db))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@Date", date);

                    db.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Returns true only when the procedure's first column of the first row is a positive int.
        /// For example, 0 gives false and 2 gives true.
        /// </summary>
        public bool CheckIfAvailable(long userId, DateTime date)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("CheckIfAvailable", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", userId);
                        cmd.Parameters.AddWithValue("@Date", date);

                        db.Open();
                        object result = cmd.ExecuteScalar();

                        // ExecuteScalar returns null when there are no rows, which gives false. A
                        // database NULL or a non-int value would fail the int cast and be logged.
                        return result != null && (int)result > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads up to two result sets. The first holds the user's own latest entry; the second is
        /// used only when the first is empty. Only status and times are filled, so Id, UserId and
        /// CreatedAt keep their defaults.
        /// </summary>
        public AvailabilityRecord GetLatestAvailability(long userId)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("GetLatestAvailability", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", userId);

                        db.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // ToString on a database NULL yields an empty string, so missing times
                            // come back as "" rather than null.
                            if (reader.Read())
                            {
                                // Found latest for the UserId directly
                                return new AvailabilityRecord
                                {
                                    AvailabilityStatus = reader["AvailabilityStatus"].ToString(),
                                    FromTime = reader["FromTime"].ToString(),
                                    ToTime = reader["ToTime"].ToString()
                                };
                            }
                            else
                            {
                                // Found latest for EID of UserId fallback
                                if (reader.NextResult() && reader.Read())
                                {
                                    // NextResult moves the reader to the second result set. This
                                    // branch runs only when that set exists and has a row.
                                    return new AvailabilityRecord
                                    {
                                        AvailabilityStatus = reader["AvailabilityStatus"].ToString(),
                                        FromTime = reader["FromTime"].ToString(),
                                        ToTime = reader["ToTime"].ToString()
                                    };
                                }
                            }
                        }
                    }
                }
                // Reached when neither result set has a row. Callers must check for null.
                return null; // no record found
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps every row to a record with user id, status and times. Convert.ToInt64 accepts
        /// either an int or a bigint UserId, and a NULL status or time becomes an empty string.
        /// </summary>
        public List<AvailabilityRecord> GetAllUsersAvailability()
        {
            try
            {
                List<AvailabilityRecord> records = new List<AvailabilityRecord>();

                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("GetAllUsersAvailability", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        db.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                records.Add(new AvailabilityRecord
                                {
                                    UserId = Convert.ToInt64(reader["UserId"]),
                                    AvailabilityStatus = reader["AvailabilityStatus"].ToString(),
                                    FromTime = reader["FromTime"].ToString(),
                                    ToTime = reader["ToTime"].ToString()
                                });
                            }
                        }
                    }
                }
                return records;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Calls the same procedure as GetAllUsersAvailability but returns the raw DataSet through
        /// conn, for controls that bind to tables directly.
        /// </summary>
        public DataSet GetAllUsersAvailabilityGrid()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetAllUsersAvailability"))
                {
                    // No parameters to add

                    conn.GetDataSet(cmd);
                    // Returns whatever conn.DSet holds after the call, which may be null. No table
                    // check is made here.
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
        /// Returns null when the procedure yields no row. It returns an empty string when the first
        /// value is a database NULL, because DBNull.ToString gives "".
        /// </summary>
        public string GetUserNameById(long userId)
        {
            try
            {
                string fullName = string.Empty;

                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("GetUserNameById", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", userId);

                        db.Open();
                        fullName = cmd.ExecuteScalar()?.ToString();
                    }
                }

                return fullName;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Passes the user id to conn and returns its DataSet unchanged. Callers handle a missing
        /// or empty table themselves.
        /// </summary>
        public DataSet GetUserLeaveStatusByUserId(long UserId)
        {
            
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUserLeaveStatusByUserId"))
                {
                    cmd.Parameters.AddWithValue("@UserId", UserId);
                    conn.GetDataSet(cmd);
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
        /// Scopes the leave list by the session role. Admins see all leaves, and everyone else sees
        /// the leaves where they are the manager.
        /// </summary>
        public DataSet GetAllUserLeaves()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetAllUserLeaves"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The comparison ignores case, so "admin" and "ADMIN" also take the admin
                    // branch.
                    if (!string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase))
                    {
                        // Non-admin: pass current user's ID as ManagerID
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = SessionState._User.UserId;
                    }
                    else
                    {
                        // Admin: pass NULL for ManagerID
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = DBNull.Value;
                    }

                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        

        /// <summary>
        /// Sets the status, approver and optional rejection reason on one leave row.
        /// </summary>
        public bool UpdateApprovalStatus(int id, string status, string approvedBy , string rejectionReason = null)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UpdateLeaveApprovalStatus", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Id", id);
                        cmd.Parameters.AddWithValue("@Status", status);
                        cmd.Parameters.AddWithValue("@ApprovedBy", approvedBy);
                        // A null reason is sent as DBNull.Value so the parameter reaches SQL
                        // Server as NULL. A parameter whose Value is plain null would not be sent
                        // at all.
                        cmd.Parameters.AddWithValue("@RejectionReason", rejectionReason ?? (object)DBNull.Value);


                        db.Open();
                        int result = cmd.ExecuteNonQuery();
                        // Reports success whenever the procedure runs without throwing, even if it
                        // affected no rows. Failures surface only as exceptions.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Same parameters as UpdateApprovalStatus but a different procedure, and success depends
        /// on the affected row count.
        /// </summary>
        public bool UpdateApprovalTimesheet(int id, string status, string approvedBy, string rejectionReason = null)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UpdateLeaveApprovalStatusx", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Id", id);
                        cmd.Parameters.AddWithValue("@Status", status);
                        cmd.Parameters.AddWithValue("@ApprovedBy", approvedBy);
                        cmd.Parameters.AddWithValue("@RejectionReason", rejectionReason ?? (object)DBNull.Value);

                        db.Open();
                        int result = cmd.ExecuteNonQuery();
                        // If the procedure suppresses row counts, ExecuteNonQuery returns -1 and
                        // this returns false even after a successful update.
                        return result > 0; // If result > 0 then only update is success
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }



        /// <summary>
        /// Returns false when no row matched the id, and the same -1 row-count rule as above
        /// applies.
        /// </summary>
        public bool DeleteTimesheetRecords(int id)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("DeleteApprovedLeaveTimeSheet", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Id", id);
                        db.Open();
                        int result = cmd.ExecuteNonQuery();
                        return result > 0; // If result > 0 then deletion is successful
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Unlike the other approval updates, this one takes a rejectionReason argument but sends
        /// no rejection reason to the procedure.
        /// </summary>
        public bool UpdatePaidApprovalStatus(int id, string status, string approvedBy, string rejectionReason = null)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("UpdatePaidLeaveApproval", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Id", id);
                        cmd.Parameters.AddWithValue("@Status", status);
                        cmd.Parameters.AddWithValue("@ApprovedBy", approvedBy);

                        db.Open();
                        int result = cmd.ExecuteNonQuery();
                        // A count of zero, or -1 when row counts are suppressed, returns false.
                        return result > 0; // Success if row(s) updated
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Failures propagate without logging, because this method has no catch.
        /// </summary>
        public void DeleteEmployeeLeave(int leaveId)
        {
            using (SqlConnection db = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("UpdateEmployeeLeaveBalanceByUserID", db);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserID", leaveId);
                db.Open();
                cmd.ExecuteNonQuery();
                // The using block would also close the connection when it exits. This explicit
                // call closes it first.
                db.Close();
            }
        }

        /// <summary>
        /// Returns the first table from the pivot procedure for the given year. A null UserId is
        /// sent as SQL NULL.
        /// </summary>
        public DataTable sp_GetLeaveBalancePivot(int Year, int? UserId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("[dbo].[sp_GetLeaveBalancePivot]"))
                {
                    cmd.Parameters.AddWithValue("@Year", Year);
                    // Casting to object before ?? lets a null int? become DBNull.Value, and lets
                    // any other value pass through as its boxed int.
                    cmd.Parameters.AddWithValue("@UserId", (object)UserId ?? DBNull.Value);

                    conn.GetDataSet(cmd);
                }

                if (conn.DSet != null && conn.DSet.Tables.Count > 0)
                {
                    return conn.DSet.Tables[0];
                }
                else
                {
                    // An empty DataTable with no columns is returned instead of null, so callers
                    // can bind or count rows without a null check.
                    return new DataTable();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

    }

    /// <summary>
    /// Plain row holder shared by the read methods. Which properties are filled depends on the
    /// method: GetLatestAvailability sets only status and times, and GetAllUsersAvailability also
    /// sets UserId.
    /// </summary>
    public class AvailabilityRecord
    {
        // Uniquely identifies the record
         public int Id { get; set; }
        public long UserId { get; set; }
        public string AvailabilityStatus { get; set; }
        /// <summary>
        /// Held as text in the form the database or a fallback produced, such as "HH:mm". It is not
        /// parsed back into DateTime here.
        /// </summary>
        public string FromTime { get; set; }
        public string ToTime { get; set; }
        public string className { get; set; }
        /// <summary>
        /// Set only by GetAvailabilityRecords. Records from the other methods keep
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CreatedAt { get; set; }
    }
}
