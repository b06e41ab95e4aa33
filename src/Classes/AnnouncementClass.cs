/*
 * Reads and writes announcements and notifications through stored procedures, with one private
 * runner for each result shape. Public methods only pick a procedure and add its parameters
 * through a delegate. ReadAnnouncements and ReadNotifications open a connection, stream the rows
 * into model objects and return the list, while Execute runs procedures that return nothing. Every
 * runner logs any exception and rethrows it, so a failed read never hands back a partial list. The
 * insert takes its creator from the session user rather than from a parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// Announcements and notifications, through stored procedures.
    /// </summary>
    public class AnnouncementClass : ErrorLog
    {
        /// <summary>
        /// Instance field, read each time an AnnouncementClass is constructed.
        /// </summary>
        string connectionString = DbConfig.GetConnectionString();

        public List<AnnouncementModel> GetAnnouncementsForUser(long userId)
        {
            return ReadAnnouncements("sp_Announcement_GetForUser", cmd => cmd.Parameters.AddWithValue("@UserId", userId));
        }

        public List<AnnouncementModel> GetAnnouncementsHighPriorityForUser(long userId)
        {
            return ReadAnnouncements("sp_Announcement_GetHighPriorityForUser", cmd => cmd.Parameters.AddWithValue("@UserId", userId));
        }

        public List<AnnouncementModel> GetAllAnnouncements()
        {
            // Passes an empty delegate rather than null, because the runners call addParameters
            // without checking for null.
            return ReadAnnouncements("sp_Announcement_GetAll", cmd => { });
        }

        public AnnouncementModel GetAnnouncementById(int id)
        {
            var list = ReadAnnouncements("sp_Announcement_GetById", cmd => cmd.Parameters.AddWithValue("@Id", id));
            // Returns the first row, or null when no row matches the id; any further rows are
            // ignored.
            return list.Count > 0 ? list[0] : null;
        }

        public void InsertAnnouncement(string title, string message, DateTime endDate, bool isHighPriority)
        {
            Execute("sp_Announcement_Insert", cmd =>
            {
                cmd.Parameters.AddWithValue("@Title", title);
                cmd.Parameters.AddWithValue("@Message", message);
                cmd.Parameters.AddWithValue("@EndDate", endDate);
                cmd.Parameters.AddWithValue("@IsHighPriority", isHighPriority);
                // With no session user, CreatedBy is sent as DBNull instead of throwing.
                // UpdateAnnouncement sends no creator at all.
                cmd.Parameters.AddWithValue("@CreatedBy", SessionState._User == null ? (object)DBNull.Value : SessionState._User.UserId);
            });
        }

        public void UpdateAnnouncement(int id, string title, string message, DateTime endDate, bool isHighPriority)
        {
            Execute("sp_Announcement_Update", cmd =>
            {
                cmd.Parameters.AddWithValue("@Id", id);
                cmd.Parameters.AddWithValue("@Title", title);
                cmd.Parameters.AddWithValue("@Message", message);
                cmd.Parameters.AddWithValue("@EndDate", endDate);
                cmd.Parameters.AddWithValue("@IsHighPriority", isHighPriority);
            });
        }

        public void MarkAnnouncementAsRead(int userId, int announcementId)
        {
            Execute("sp_Announcement_MarkRead", cmd =>
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@AnnouncementId", announcementId);
            });
        }

        public void MarkAllAnnouncementsAsRead(int userId)
        {
            Execute("sp_Announcement_MarkAllRead", cmd => cmd.Parameters.AddWithValue("@UserId", userId));
        }

        public List<NotificationModel> GetNotifications()
        {
            return ReadNotifications("sp_Notification_GetAll", cmd => { });
        }

        public List<NotificationModel> GetNotifications(long userId)
        {
            return ReadNotifications("sp_Notification_GetByUser", cmd => cmd.Parameters.AddWithValue("@UserId", userId));
        }

        /// <summary>
        /// Every procedure routed here must return all seven mapped columns, including IsRead for
        /// the GetAll and GetById calls, since SqlDataReader throws IndexOutOfRangeException for a
        /// missing name. Id must be non-null. A null Title or Message becomes null through the as
        /// cast, null dates become DateTime.MinValue and null flags become false.
        /// </summary>
        private List<AnnouncementModel> ReadAnnouncements(string procedure, Action<SqlCommand> addParameters)
        {
            List<AnnouncementModel> list = new List<AnnouncementModel>();
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(procedure, db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        addParameters(cmd);
                        // The connection is opened only after the parameters are added, so a
                        // delegate that throws never opens it.
                        db.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(new AnnouncementModel
                                {
                                    Id = Convert.ToInt32(reader["Id"]),
                                    Title = reader["Title"] as string,
                                    Message = reader["Message"] as string,
                                    EndDate = reader["EndDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["EndDate"]),
                                    IsHighPriority = reader["IsHighPriority"] != DBNull.Value && Convert.ToBoolean(reader["IsHighPriority"]),
                                    CreatedDate = reader["CreatedDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["CreatedDate"]),
                                    IsRead = reader["IsRead"] != DBNull.Value && Convert.ToBoolean(reader["IsRead"])
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // Rethrowing discards the partly filled list, and the caller gets the exception
                // instead.
                throw;
            }
            return list;
        }

        /// <summary>
        /// Same pattern for notifications, mapping four columns. ID must be non-null, the two text
        /// columns fall back to null and a null CreatedAt becomes DateTime.MinValue.
        /// </summary>
        private List<NotificationModel> ReadNotifications(string procedure, Action<SqlCommand> addParameters)
        {
            List<NotificationModel> list = new List<NotificationModel>();
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(procedure, db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        addParameters(cmd);
                        db.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(new NotificationModel
                                {
                                    ID = Convert.ToInt32(reader["ID"]),
                                    Notification = reader["Notification"] as string,
                                    NotificationType = reader["NotificationType"] as string,
                                    CreatedAt = reader["CreatedAt"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(reader["CreatedAt"])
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

        /// <summary>
        /// Runs a procedure for its side effect and discards the affected-row count, so callers
        /// learn of a failure only through an exception.
        /// </summary>
        private void Execute(string procedure, Action<SqlCommand> addParameters)
        {
            try
            {
                using (SqlConnection db = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand(procedure, db))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        addParameters(cmd);
                        db.Open();
                        cmd.ExecuteNonQuery();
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
