/*
 * Reads the combined holiday and leave calendar, and adds or removes holidays, through stored
 * procedures. Each method opens its own connection from the connection string held on the
 * instance, and every exception is written to the error log and rethrown, so callers see the
 * original failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// Holidays and leaves for the calendar pages, through stored procedures.
    /// </summary>
    public class HolidayClass : ErrorLog
    {
        string connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Maps every row of GetHolidaysLeaves, and all nine columns must be present. Id and Date
        /// must be non-null, since Convert throws on DBNull, while a null UserId becomes null and
        /// null text columns fall back to null through the as cast.
        /// </summary>
        public List<Holidays> GetHolidaysLeave()
        {
            List<Holidays> list = new List<Holidays>();
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("GetHolidaysLeaves", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        db.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(new Holidays
                                {
                                    Id = Convert.ToInt32(reader["Id"]),
                                    Location = reader["Location"] as string,
                                    Date = Convert.ToDateTime(reader["Date"]),
                                    Description = reader["Description"] as string,
                                    EventType = reader["EventType"] as string,
                                    UserId = reader["UserId"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["UserId"]),
                                    EmployeeName = reader["EmployeeName"] as string,
                                    CategoryName = reader["CategoryName"] as string,
                                    ApprovalStatus = reader["ApprovalStatus"] as string
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
            return list;
        }

        public int InsertHoliday(DateTime date, string country, string notes)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("InsertHoliday", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Date", date);
                        // The country argument goes to @Location and the notes go to @Description,
                        // the same names GetHolidaysLeave reads back.
                        cmd.Parameters.AddWithValue("@Location", country);
                        cmd.Parameters.AddWithValue("@Description", notes);
                        db.Open();
                        // Returns the rows-affected count the procedure reports, which ADO.NET
                        // gives as -1 when the procedure suppresses counts with SET NOCOUNT ON.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        public bool DeleteHolidayById(int id)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("DeleteHolidayById", db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Id", id);
                        db.Open();
                        // True only when the reported count is above zero, so an unknown id gives
                        // false, and so does a count of -1 from a procedure that suppresses
                        // counts.
                        return cmd.ExecuteNonQuery() > 0;
                    }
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
