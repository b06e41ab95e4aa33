/*
 * Reads and writes task feedback and project feedback through stored procedures, in two styles.
 * The read methods build a command with no connection, hand it to the shared Connection object and
 * return the DataSet it leaves in DSet, logging any error before rethrowing it. The two inserts
 * open their own connection, take the creator from the session user and have no try block, so
 * their failures reach the caller without being logged. Task feedback carries three ratings and a
 * note per task, while project feedback is written one call per question and user.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data access for task feedback (three ratings and a note) and project service feedback
    /// (one rating per question and assigned user).
    /// </summary>
    public class Feedback : ErrorLog
    {
        /// <summary>
        /// Every read method passes its command to this object and reads its DSet property right
        /// after GetDataSet, so each result comes from state held on this one shared instance.
        /// </summary>
        Connection conn = new Connection();

        public DataSet GetFeedbackByTaskID(int taskId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetFeedbackByTaskID"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@TaskID", taskId);
                    conn.GetDataSet(command);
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
        /// False when the task already has feedback.
        /// </summary>
        public bool InsertTaskFeedback(int taskId, int rating1, int rating2, int rating3, string note)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("InsertTaskFeedback", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                cmd.Parameters.AddWithValue("@Q1_Rating", rating1);
                cmd.Parameters.AddWithValue("@Q2_Rating", rating2);
                cmd.Parameters.AddWithValue("@Q3_Rating", rating3);
                cmd.Parameters.AddWithValue("@Note", (object)note ?? DBNull.Value);
                // Throws NullReferenceException when no user is in the session; AnnouncementClass
                // sends DBNull in that case instead.
                cmd.Parameters.AddWithValue("@CreatedBy", SessionState._User.UserId);
                con.Open();
                object result = cmd.ExecuteScalar();
                // True only when the first returned value converts to 1. No row gives null and so
                // false, and any other number, such as 0, also gives false.
                return result != null && Convert.ToInt32(result) == 1;
            }
        }

        public DataSet GetFeedBackQuestionsByCategory()
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetFeedBackQuestionsByCategory"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    conn.GetDataSet(command);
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
        /// The category string is passed as given, with no DBNull mapping for null.
        /// </summary>
        public DataSet GetProjectFeedbackQuestionsByCategory(string category)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjectFeedbackQuestionsByCategory"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Category", category);
                    conn.GetDataSet(command);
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
        /// Takes the same two parameters as GetProjectFeedback, so both lookups are keyed by task
        /// category and project id.
        /// </summary>
        public DataSet GetProjectAssignUser(string taskCategory, int projectId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjectAssignUser"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@TaskCategory", taskCategory);
                    command.Parameters.AddWithValue("@ProjectId", projectId);
                    conn.GetDataSet(command);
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
        /// The rating arrives as a string next to its text form. Every string is sent as DBNull
        /// when null, while both ids and the creator are always sent.
        /// </summary>
        public void InsertProjectFeedback(long projectId, string service, string question, string rating, string ratingText, long userId, string userName, string category)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("InsertProjectFeedback", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ProjectId", projectId);
                cmd.Parameters.AddWithValue("@Service", (object)service ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Question", (object)question ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Rating", (object)rating ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@RatingText", (object)ratingText ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@UserID", userId);
                cmd.Parameters.AddWithValue("@UserName", (object)userName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Category", (object)category ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CreatedBy", SessionState._User.UserId);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public DataSet GetProjectFeedback(string taskCategory, int projectId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjectFeedback"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@TaskCategory", taskCategory);
                    command.Parameters.AddWithValue("@ProjectId", projectId);
                    conn.GetDataSet(command);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }
    }
}
