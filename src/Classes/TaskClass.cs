/*
 * Each public method runs one stored procedure. Lookups pass a SqlCommand to the shared Connection
 * helper and return the DataSet or DataTable it leaves behind, logging and rethrowing any failure.
 * Writes, and the report query in GetDashboardData, run on a connection opened and disposed per
 * call and have no catch, so their exceptions reach the caller unlogged. GetDashboardData alone
 * computes: it loads the filtered report rows once, turns each deadline into whole days from
 * today, and derives the summary counts and three top-ten chart series in memory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data access for task assignments, their comments and subtasks, and the task report.
    /// Reads go through the shared Connection field; writes open their own SqlConnection.
    /// </summary>
    public class TaskClass : ErrorLog
    {
        /// <summary>
        /// One helper per TaskClass instance, reused by every lookup; each lookup returns conn.DSet
        /// or conn.Data as read immediately after its own call.
        /// </summary>
        Connection conn = new Connection();

        public DataSet GetTaskByTaskID(int taskID)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetTaskByTaskID"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@TaskID", taskID);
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

        public DataSet GetTaskByUserID(long userId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetTaskByUserID"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@UserID", userId);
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
        /// Both ids are always sent; which tasks match either or both is left to the procedure.
        /// </summary>
        public DataSet GetTaskByLeadCoLeadID(long projectLeadId, long projectCoLeadId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetTaskByLeadCoLeadID"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ProjectLeadID", projectLeadId);
                    command.Parameters.AddWithValue("@ProjectCoLeadID", projectCoLeadId);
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

        public DataSet GetTaskDeadlinedeatils(int projectServiceId, int projectId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetTaskDeadlinedeatils"))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Id", projectServiceId);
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
        /// This and the other DataTable lookups call conn.GetDataTable and return conn.Data instead
        /// of a DataSet.
        /// </summary>
        public DataTable GetTaskComments(long taskId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetTaskComments"))
                {
                    command.Parameters.AddWithValue("@TaskID", taskId);
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Each status goes as both id and name, passed as given; the ids are always sent, while a
        /// null name or note becomes SQL NULL.
        /// </summary>
        public void UpdateTaskAction(long taskId, long externalStatusId, long internalStatusId, string internalStatus, string externalStatus, string externalStatusNote, string internalStatusNote)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpdateTaskAction", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                cmd.Parameters.AddWithValue("@ExternalStatusID", externalStatusId);
                cmd.Parameters.AddWithValue("@InternalStatusID", internalStatusId);
                cmd.Parameters.AddWithValue("@InternalStatus", (object)internalStatus ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ExternalStatus", (object)externalStatus ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ExternalStatusNote", (object)externalStatusNote ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@InternalStatusNote", (object)internalStatusNote ?? DBNull.Value);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public void SaveTaskComment(long taskId, long createdByUserId, string createdByName, string taskComment)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("SaveTaskComment", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                cmd.Parameters.AddWithValue("@CreatedByUserId", createdByUserId);
                cmd.Parameters.AddWithValue("@CreatedByName", (object)createdByName ?? DBNull.Value);
                // Unlike the name, the comment text is not mapped to DBNull, so pass a non-null
                // string.
                cmd.Parameters.AddWithValue("@TaskComment", taskComment);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the number of comments changed; 0 when the comment is not the user's own.
        /// </summary>
        public int UpdateTaskComment(long commentId, string commentText, int loggedInUserId)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpdateTaskComment", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@CommentID", commentId);
                cmd.Parameters.AddWithValue("@TaskComment", commentText);
                cmd.Parameters.AddWithValue("@UserId", loggedInUserId);
                con.Open();
                // The scalar is read through ToString and TryParse: a returned 1 gives 1, while no
                // row (null) or a NULL value (DBNull, whose text is empty) gives 0.
                object result = cmd.ExecuteScalar();
                return result != null && int.TryParse(result.ToString(), out int rows) ? rows : 0;
            }
        }

        /// <summary>
        /// Returns the number of comments deleted; 0 when the comment is not the user's own.
        /// </summary>
        public int DeleteTaskComment(long commentId, int loggedInUserId)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("DeleteTaskComment", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@CommentID", commentId);
                cmd.Parameters.AddWithValue("@UserId", loggedInUserId);
                con.Open();
                // Parsed the same way as in UpdateTaskComment, so a missing or non-numeric result
                // counts as 0 deleted.
                object result = cmd.ExecuteScalar();
                return result != null && int.TryParse(result.ToString(), out int rows) ? rows : 0;
            }
        }

        public void UpsertSubTask(long? subTaskId, long taskId, string subTaskDescription, string createdDate, string action)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpsertSubTask", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // A null subTaskId is sent as NULL; the procedure receives it together with the
                // action string, which is passed unchanged.
                cmd.Parameters.AddWithValue("@SubTaskID", (object)subTaskId ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                cmd.Parameters.AddWithValue("@SubTaskDescription", (object)subTaskDescription ?? DBNull.Value);
                // Both null and an empty string become NULL here; any other text is passed as is,
                // with no date parsing in this method.
                cmd.Parameters.AddWithValue("@CreatedDate", string.IsNullOrEmpty(createdDate) ? (object)DBNull.Value : createdDate);
                cmd.Parameters.AddWithValue("@Action", action);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public DataTable GetSubTasksByTaskID(long taskId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetSubTasksByTaskID"))
                {
                    command.Parameters.AddWithValue("@TaskID", taskId);
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The subtask's row, or null when there is none.
        /// </summary>
        public DataRow GetSubTasksBySubTaskID(long subTaskId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetSubTasksBySubTaskID"))
                {
                    command.Parameters.AddWithValue("@SubTaskID", subTaskId);
                    conn.GetDataTable(command);
                    // Only the first row is used; any further rows the procedure returns are
                    // ignored.
                    return conn.Data.Rows.Count > 0 ? conn.Data.Rows[0] : null;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        public void DeleteSubTask(long subTaskId)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("DeleteSubTask", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SubTaskID", subTaskId);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public void UpdateSubTaskAction(long subTaskId, long statusId, string statusName, string statusNote)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpdateSubTaskAction", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SubTaskID", subTaskId);
                // The subtask status is written through the internal-status parameters; no
                // external status is sent for subtasks.
                cmd.Parameters.AddWithValue("@InternalStatusID", statusId);
                cmd.Parameters.AddWithValue("@InternalStatus", (object)statusName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@InternalStatusNote", (object)statusNote ?? DBNull.Value);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        public DataTable GetSubTaskComments(long subTaskId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetSubTaskComments"))
                {
                    command.Parameters.AddWithValue("@SubTaskID", subTaskId);
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        public void SaveSubTaskComment(long subTaskId, long commentedBy, string commentedByName, string taskNote)
        {
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("SaveSubTaskComment", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SubTaskID", subTaskId);
                cmd.Parameters.AddWithValue("@CommentedBy", commentedBy);
                cmd.Parameters.AddWithValue("@CommentedByName", (object)commentedByName ?? DBNull.Value);
                // As with SaveTaskComment, the note text is not mapped to DBNull.
                cmd.Parameters.AddWithValue("@TaskNote", taskNote);
                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// One row per task with the user it goes back to (FromUserID); call before RevertTaskUser.
        /// </summary>
        public DataTable GetRevertTaskEmailData(string idParam)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetRevertTaskEmailData"))
                {
                    // All ids go as one string, neither split nor checked here; its format is
                    // whatever the procedure expects.
                    command.Parameters.AddWithValue("@TaskIds", idParam);
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        public DataTable GetInProgressTaskDeadlines()
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetInProgressTaskDeadlines"))
                {
                    // No parameters are sent, so the result does not depend on the caller.
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        public DataTable GetTaskReportAssignees()
        {
            // The three filter lists share GetReportList, which sends no parameters and logs and
            // rethrows like the other lookups.
            return GetReportList("GetTaskReportAssignees");
        }

        public DataTable GetTaskReportClients()
        {
            return GetReportList("GetTaskReportClients");
        }

        public DataTable GetTaskReportInternalStatuses()
        {
            return GetReportList("GetTaskReportInternalStatuses");
        }

        private DataTable GetReportList(string procedure)
        {
            try
            {
                using (SqlCommand command = new SqlCommand(procedure))
                {
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the filtered task rows once (GetTaskReportData) and builds the counters and chart
        /// series from them. Buckets by days to deadline: below 0 overdue, up to 7, up to 30, later.
        /// </summary>
        public TaskDashboardData GetDashboardData(TaskReportFilter filter)
        {
            // A null filter is replaced with a new one, so the property reads below cannot throw a
            // NullReferenceException.
            filter = filter ?? new TaskReportFilter();
            DataTable detail;
            // Unlike the lookups, the report query fills its own table on its own connection, so
            // the result never passes through conn.
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("GetTaskReportData", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@AssigneeIds", ToCsv(filter.AssigneeIds));
                cmd.Parameters.AddWithValue("@ClientIds", ToCsv(filter.ClientIds));
                cmd.Parameters.AddWithValue("@TaskIds", ToCsv(filter.TaskIds));
                // Statuses are joined with | rather than a comma, e.g. In Progress and On Hold
                // become "In Progress|On Hold"; a null or empty list sends NULL.
                cmd.Parameters.AddWithValue("@Statuses", filter.Statuses != null && filter.Statuses.Count > 0 ? (object)string.Join("|", filter.Statuses) : DBNull.Value);
                cmd.Parameters.AddWithValue("@FromDate", (object)filter.FromDate ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ToDate", (object)filter.ToDate ?? DBNull.Value);
                // UserId and IsAdmin are sent on every call, unlike the filters, which become NULL
                // when unset.
                cmd.Parameters.AddWithValue("@UserId", filter.UserId);
                cmd.Parameters.AddWithValue("@IsAdmin", filter.IsAdmin);
                detail = new DataTable();
                // Fill opens the closed connection and closes it again, which is why there is no
                // con.Open(); the filled table outlives the using blocks.
                new SqlDataAdapter(cmd).Fill(detail);
            }

            // Taken once, so every row is measured from the same day even if the query runs across
            // midnight.
            DateTime today = DateTime.Today;
            // Each row is projected to client, assignee, status and days; a NULL text column
            // becomes an empty string, which TopItems later leaves out. Days is the deadline's
            // date minus today in whole days, with the time dropped: a deadline yesterday gives -1
            // (overdue); today gives 0 and seven days on gives 7, both due within 7; 8 to 30 fall
            // in the 30-day bucket; 31 or more count as later. A NULL deadline gives null, so the
            // row counts in TotalTasks but in no bucket.
            var rows = detail.AsEnumerable().Select(r => new
            {
                Client = r["Client"] == DBNull.Value ? "" : r["Client"].ToString(),
                Assignee = r["Assignee"] == DBNull.Value ? "" : r["Assignee"].ToString(),
                Status = r["InternalStatus"] == DBNull.Value ? "" : r["InternalStatus"].ToString(),
                Days = r["Deadline"] == DBNull.Value ? (int?)null : (int)(Convert.ToDateTime(r["Deadline"]).Date - today).TotalDays
            }).ToList();

            // The four deadline counts are disjoint, so with undated rows their sum can be below
            // TotalTasks. InProgress matches the status "In Progress" ignoring case: "in progress"
            // counts, "InProgress" does not.
            var summary = new TaskDashboardSummary
            {
                TotalTasks = rows.Count,
                Overdue = rows.Count(r => r.Days.HasValue && r.Days < 0),
                DueIn7Days = rows.Count(r => r.Days.HasValue && r.Days >= 0 && r.Days <= 7),
                DueIn30Days = rows.Count(r => r.Days.HasValue && r.Days > 7 && r.Days <= 30),
                Later = rows.Count(r => r.Days.HasValue && r.Days > 30),
                InProgress = rows.Count(r => string.Equals(r.Status, "In Progress", StringComparison.OrdinalIgnoreCase))
            };

            return new TaskDashboardData
            {
                Summary = summary,
                TopClientsOverdue = TopItems(rows.Where(r => r.Days.HasValue && r.Days < 0).Select(r => r.Client)),
                TopClientsOnTime = TopItems(rows.Where(r => !r.Days.HasValue || r.Days >= 0).Select(r => r.Client)),
                WorkloadByAssignee = TopItems(rows.Select(r => r.Assignee)),
                DetailTable = detail
            };
        }

        /// <summary>
        /// Drops empty labels, counts exact case-sensitive matches, sorts by count descending with
        /// ties broken by label, and keeps at most ten: A×3, C×2, B×2 gives A 3, B 2, C 2.
        /// </summary>
        private static List<TaskChartItem> TopItems(IEnumerable<string> labels)
        {
            return labels.Where(l => !string.IsNullOrEmpty(l))
                .GroupBy(l => l)
                .Select(g => new TaskChartItem { Label = g.Key, Value = g.Count() })
                .OrderByDescending(i => i.Value).ThenBy(i => i.Label)
                .Take(10)
                .ToList();
        }

        /// <summary>
        /// Null and empty lists both send NULL; [3, 7, 12] sends "3,7,12".
        /// </summary>
        private static object ToCsv(List<int> ids)
        {
            return ids != null && ids.Count > 0 ? (object)string.Join(",", ids) : DBNull.Value;
        }
    }
}
