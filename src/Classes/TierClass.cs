/*
 * Data access for task assignments, recurrence settings, tier saves and task state forms, with
 * each operation calling a named SQL Server stored procedure. Lookup methods hand a parameterised
 * command to the shared Connection field and return the DataTable from its Data property, logging
 * any error through the inherited InsertErrorlog before rethrowing. Write methods instead open
 * their own SqlConnection per call, and that local variable shadows the field inside them.
 * SaveTierData is the batch path: it opens one connection, inserts an assignment per task id
 * through the private overload, then writes the tier's state forms against each returned id.
 * Several writes read the logged-in user from SessionState.
 */
using static ElreDor.Project.Tier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    public class TierClass:ErrorLog
    {
        /// <summary>
        /// Shared by the lookup methods, which run GetDataTable on it and return its Data; methods
        /// that declare a local conn use their own SqlConnection instead.
        /// </summary>
        Connection conn = new Connection();
        /// <summary>
        /// Adds one assignment through the InsertTaskAssignment procedure, stamping creator name
        /// and id from SessionState._User, so a logged-in user is required or the property access
        /// throws NullReferenceException. Optional recurrence arguments left null are sent as
        /// DBNull so the procedure receives SQL NULL rather than treating the parameter as not
        /// supplied. There is no try block, so errors reach the caller without being logged.
        /// </summary>
        public void InsertTaskAssignment(
    int projectId,
    int userId,
    int taskId,
    string taskDescription,
    string taskCategory,
    DateTime deadline,
    bool isRecurring = false,
    string recurrenceType = null,
    int? dayOfPeriod = null,
    DateTime? startDate = null,
    DateTime? endDate = null)
        {
            string connString = DbConfig.GetConnectionString();
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand cmd = new SqlCommand("InsertTaskAssignment", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ProjectID", projectId);
                cmd.Parameters.AddWithValue("@UserID", userId);
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                cmd.Parameters.AddWithValue("@TaskDescription", taskDescription);
                cmd.Parameters.AddWithValue("@TaskCategory", taskCategory);
                cmd.Parameters.AddWithValue("@Deadline", deadline);
                cmd.Parameters.AddWithValue("@CreatedBy", SessionState._User.UserName);
                cmd.Parameters.AddWithValue("@CreatedBy_Id", Convert.ToInt32(SessionState._User.UserId));
                cmd.Parameters.AddWithValue("@IsRecurring", isRecurring);
                cmd.Parameters.AddWithValue("@RecurrenceType", (object)recurrenceType ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@DayOfPeriod", (object)dayOfPeriod ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@StartDate", (object)startDate ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@EndDate", (object)endDate ?? DBNull.Value);

                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Rewrites one assignment's recurrence settings using explicitly typed parameters; here
        /// dayOfPeriod is required, while start and end dates may still be null.
        /// </summary>
        public void UpdateTaskRecurring(int taskAssignmentId, string recurrenceType, int dayOfPeriod, DateTime? startDate, DateTime? endDate)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("UpdateTaskRecurring", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TaskAssignmentID", SqlDbType.BigInt).Value = taskAssignmentId;
                cmd.Parameters.Add("@RecurrenceType", SqlDbType.NVarChar, 50).Value = (object)recurrenceType ?? DBNull.Value;
                cmd.Parameters.Add("@DayOfPeriod", SqlDbType.Int).Value = dayOfPeriod;
                cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = (object)startDate ?? DBNull.Value;
                cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = (object)endDate ?? DBNull.Value;
                // With no session user the creator is sent as NULL instead of throwing, unlike
                // InsertTaskAssignment.
                cmd.Parameters.Add("@CreatedBy", SqlDbType.BigInt).Value = SessionState._User != null ? (object)SessionState._User.UserId : DBNull.Value;

                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns the first column of the first row the procedure selects, converted to int, or -1
        /// when no row comes back and ExecuteScalar yields null.
        /// </summary>
        public int DeleteTaskRecurring(int taskAssignmentId)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("DeleteTaskRecurring", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TaskAssignmentID", taskAssignmentId);

                conn.Open();
                object result = cmd.ExecuteScalar();
                return result != null ? Convert.ToInt32(result) : -1;
            }
        }




        /// <summary>
        /// Filters by project id and task category rather than by a task id, and returns the
        /// resulting table.
        /// </summary>
        public DataTable GetTaskAssignmentsByProjectAndTaskId(int ProjectId, string TaskCategory)
        {
            try
            {
                using (SqlCommand coms = new SqlCommand("GetTaskAssignmentsByProjectAndTaskId"))
                {
                    coms.Parameters.AddWithValue("@ProjectId", ProjectId);
                    coms.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    conn.GetDataTable(coms);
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
        /// Same lookup pattern, keyed by project id and service id.
        /// </summary>
        public DataTable GetProjectDetails(int Project_id, int ServiceId)
        {
            try
            {
                using (SqlCommand coms = new SqlCommand("GetProjectDetails"))
                {
                    coms.Parameters.AddWithValue("@Project_id", Project_id);
                    coms.Parameters.AddWithValue("@ServiceId", ServiceId);
                    conn.GetDataTable(coms);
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
        /// The scalar is parsed from its text form, so a missing row or any value that does not
        /// parse as int yields -1; a result of 42 returns 42.
        /// </summary>
        public int DeleteTaskAssignment(int taskId)
        {
            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            using (SqlCommand cmd = new SqlCommand("DeleteTaskAssignment", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                conn.Open();

                object result = cmd.ExecuteScalar();
                return result != null && int.TryParse(result.ToString(), out int deleteTaskId) ? deleteTaskId : -1;
            }
        }
        /// <summary>
        /// Reassigns the assignment row identified by ID to userId with a new deadline.
        /// </summary>
        public void UpdateTaskAssignment(int ID, int userId, DateTime deadline)
        {
            string connString = DbConfig.GetConnectionString();
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand cmd = new SqlCommand("UpdateTaskAssignment", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", ID);
                cmd.Parameters.AddWithValue("@UserId", userId);  // New User ID
                cmd.Parameters.AddWithValue("@Deadline", deadline);

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }


        public DataTable GetTaskDescription(string TaskCategory, string projectid)
        {
            try
            {
                using (SqlCommand coms = new SqlCommand("GetTaskDescription"))
                {
                    coms.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    // projectid arrives as a string: null converts to 0, and non-numeric text
                    // throws FormatException, which the catch logs and rethrows.
                    coms.Parameters.AddWithValue("@Projectid", Convert.ToInt32(projectid));
                    conn.GetDataTable(coms);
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
        /// Lookup by project id and task category, with the same log-and-rethrow handling.
        /// </summary>
        public DataTable GetProjectDetailForTier(int project_id, string TaskCategory)
        {
            try
            {
                using (SqlCommand coms = new SqlCommand("GetProjectDetailForTier"))
                {
                    coms.Parameters.AddWithValue("@project_id", project_id);
                    coms.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    conn.GetDataTable(coms);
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
        /// For every tier and every task id in its Task list, inserts one assignment and then all
        /// of that tier's state forms against the new assignment id. A tier with 2 task ids and 3
        /// state forms therefore writes 2 assignments and 6 state-form rows. Any exception stops
        /// the remaining rows and is logged, then rethrown with its original stack.
        /// </summary>
        public void SaveTierData(List<Project.Tier.TierData> tiersData)
        {
            try
            {
                string connString = DbConfig.GetConnectionString();
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    // Opened once here because the private helpers receive the connection already
                    // open and never open it themselves.
                    conn.Open();

                    foreach (var tierData in tiersData)
                    {
                        foreach (var taskId in tierData.Task)
                        {
                            long taskAssignmentId = InsertTaskAssignment(conn, tierData, taskId);

                            foreach (var stateForm in tierData.StateForms)
                            {
                                InsertStateForm(conn, taskAssignmentId, stateForm);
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
        }
        private long InsertTaskAssignment(SqlConnection conn, Project.Tier.TierData tierData, string taskId)
        {
            using (SqlCommand cmd = new SqlCommand("InsertOrUpdateTaskAssignment", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", DBNull.Value);
                cmd.Parameters.AddWithValue("@TaskID", Convert.ToInt64(taskId));
                cmd.Parameters.AddWithValue("@UserId", Convert.ToInt64(tierData.User));
                cmd.Parameters.AddWithValue("@TierLevel", tierData.TierLevel);
                cmd.Parameters.AddWithValue("@Deadline", Convert.ToDateTime(tierData.Deadline));
                cmd.Parameters.AddWithValue("@ProjectId", tierData.ProjectID);
                cmd.Parameters.AddWithValue("@CreatedBy", tierData.CreatedBy);
                // Stamped with the local clock of the machine running this code, not a value from
                // the caller.
                cmd.Parameters.AddWithValue("@AssignedDate", DateTime.Now);
                cmd.Parameters.AddWithValue("@EntityID", tierData.EntityID);
                cmd.Parameters.AddWithValue("@ClientID", tierData.ClientID);
                cmd.Parameters.AddWithValue("@LocationID", tierData.LocationID);
                cmd.Parameters.AddWithValue("@ServiceId", tierData.ServiceId);

                SqlParameter outputIdParam = new SqlParameter("@InsertedID", SqlDbType.BigInt)
                {
                    Direction = ParameterDirection.Output
                };
                cmd.Parameters.Add(outputIdParam);
                cmd.ExecuteNonQuery();
                // The procedure must set @InsertedID; a NULL comes back as DBNull, and this
                // unboxing cast then throws InvalidCastException.
                return (long)outputIdParam.Value;
            }
        }
        private void InsertStateForm(SqlConnection conn, long taskId, Project.Tier.StateFormData stateForm)
        {
            using (SqlCommand cmd = new SqlCommand("InsertTaskStateForm", conn))
            {
                var formType = stateForm.FormType_Name.Split('-')[0].Trim();
                var type = stateForm.FormType_Name.Split('-')[1].Trim();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@TaskID", taskId);
                cmd.Parameters.AddWithValue("@State", stateForm.StateName);
                cmd.Parameters.AddWithValue("@FormType_Name", stateForm.FormType_Name);
                cmd.Parameters.AddWithValue("@FormName", formType);
                cmd.Parameters.AddWithValue("@FormType", type);
                // Every state form created in the batch starts with status To Do.
                cmd.Parameters.AddWithValue("@Status", "To Do");

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Writes a single state row outside the tier batch through SaveTaskState on its own
        /// connection. Here the caller supplies form type, form name and status directly instead of
        /// having them split from one combined string.
        /// </summary>
        public void SaveStateForm(long taskId, string state, string formType, string formName, string status)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
                using (SqlCommand cmd = new SqlCommand("SaveTaskState", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@TaskID", taskId);
                    cmd.Parameters.AddWithValue("@State", state);
                    cmd.Parameters.AddWithValue("@FormType", formType);
                    cmd.Parameters.AddWithValue("@FormName", formName);
                    cmd.Parameters.AddWithValue("@Status", status);
                    conn.Open();
                    cmd.ExecuteNonQuery();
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
