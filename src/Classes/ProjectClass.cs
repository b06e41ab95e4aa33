/*
 * Wraps the project-side database calls: project master rows, per-category project services, task
 * tiers, and bulk lead, co-lead, tier and assignee changes. Most methods build a SqlCommand that
 * names a procedure, fill its parameters, pass it to the shared conn field, and return whatever
 * conn.Data or conn.DSet holds after that call. The status, bulk and revert methods instead open
 * their own SqlConnection from connectionString and return the ExecuteNonQuery count. Nullable
 * arguments are nearly always swapped for DBNull.Value, so the parameter is still sent with a
 * database NULL. Failures are written with InsertErrorlog from ErrorLog and then rethrown, except
 * in DeleteTaskAssignmentTier, which returns false, and BulkAssigneeUpdate, which has no handler.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    public class ProjectClass : ErrorLog
    {
        /// <summary>
        /// Read once, when the instance is built. Only the methods that open their own
        /// SqlConnection use it; the methods that go through conn never read it.
        /// </summary>
        private string connectionString = DbConfig.GetConnectionString();
        /// <summary>
        /// One Connection per ProjectClass instance, shared by every conn-based method, so each
        /// method reads conn.Data or conn.DSet straight after its own GetDataTable or GetDataSet
        /// call.
        /// </summary>
        private Connection conn = new Connection();

        /// <summary>
        /// Inserts or updates the ProjectService row for the given ProjectID, TaskCategory
        /// and DeadlineDate.
        /// </summary>
        /// <param name="ProjectID">Primary key of the related Zalrevia_ProjectMaster row.</param>
        /// <param name="TaskCategory">Task category name.</param>
        /// <param name="DeadlineDate">Deadline date.</param>
        /// <returns>The rows returned by the database.</returns>
        public DataTable InsertProjectServices(int ProjectID, string TaskCategory, DateTime? DeadlineDate)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("InsertOrUpdateProjectService"))
                {
                    // Sends the same procedure name and the same three parameters as
                    // UpdateProjectServiceDeadline, so the two methods issue identical calls for
                    // identical arguments.
                    command.Parameters.AddWithValue("@ProjectID", ProjectID);
                    command.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    // A missing deadline goes as DBNull.Value rather than null. SqlClient leaves
                    // out a parameter whose Value is a plain null, so the procedure would get no
                    // @DeadlineDate at all.
                    if (DeadlineDate.HasValue) { command.Parameters.AddWithValue("@DeadlineDate", DeadlineDate.Value); }
                    else { command.Parameters.AddWithValue("@DeadlineDate", DBNull.Value); }
                    // The result comes back through conn rather than as a return value, so
                    // conn.Data has to be read after this call and not before it.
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
        /// Removes the service row for one project and category and returns whatever table conn
        /// holds after the call.
        /// </summary>
        public DataTable DeleteProjectService(int ProjectID, string TaskCategory)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("DeleteProjectService"))
                {
                    command.Parameters.AddWithValue("@ProjectID", ProjectID);
                    command.Parameters.AddWithValue("@TaskCategory", TaskCategory);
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
        /// Reports success as a flag. It returns true once the call completes without an exception,
        /// and false after logging any exception; the rows from the database are never read.
        /// </summary>
        public bool DeleteTaskAssignmentTier(int projectId, string tierLevel, int userId)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("DeleteTaskAssignmentTier"))
                {
                    command.Parameters.AddWithValue("@ProjectID", projectId);
                    command.Parameters.AddWithValue("@TierLevel", tierLevel);
                    command.Parameters.AddWithValue("@UserID", userId);
                    // The table filled by this call is ignored; only reaching the next line
                    // matters.
                    conn.GetDataTable(command);
                    return true;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // The exception is swallowed here, so a caller only sees false and must check it.
                return false;
            }
        }

        /// <summary>
        /// Uses InsertOrUpdateProjectService with the same arguments as InsertProjectServices, so
        /// changing a deadline and adding a service go through the same procedure.
        /// </summary>
        public DataTable UpdateProjectServiceDeadline(int ProjectID, string TaskCategory, DateTime? DeadlineDate)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("InsertOrUpdateProjectService"))
                {
                    command.Parameters.AddWithValue("@ProjectID", ProjectID);
                    command.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    if (DeadlineDate.HasValue) { command.Parameters.AddWithValue("@DeadlineDate", DeadlineDate.Value); }
                    else { command.Parameters.AddWithValue("@DeadlineDate", DBNull.Value); }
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
        /// Retrieves Zalrevia_ProjectService rows filtered by ProjectID and TaskCategory.
        /// </summary>
        /// <param name="ProjectID">Primary key of the related Zalrevia_ProjectMaster row.</param>
        /// <param name="TaskCategory">Task category name filter.</param>
        /// <returns>Zalrevia_ProjectService rows matching the given ProjectID and TaskCategory.</returns>
        public DataTable GetProjectServiceByProjectIDAndTaskCategory(int ProjectID, string TaskCategory)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjectServiceByProjectIDAndTaskCategory"))
                {
                    // Both filters are sent as given; a null TaskCategory is not converted to
                    // DBNull here.
                    command.Parameters.AddWithValue("@ProjectID", ProjectID);
                    command.Parameters.AddWithValue("@TaskCategory", TaskCategory);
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
        /// Runs InsertProjectForAll for the given project and optional entity IDs.
        /// </summary>
        /// <param name="ProjectID">Primary key of the related Zalrevia_ProjectMaster row.</param>
        /// <param name="EntityIDs">Optional list of entity IDs.</param>
        /// <returns>The rows returned by the database.</returns>
        public DataTable InsertProjectForAll(int ProjectID, string EntityIDs = null)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("InsertProjectForAll"))
                {
                    // The parameter is named @Project_id here, not @ProjectID as in the service
                    // methods.
                    command.Parameters.AddWithValue("@Project_id", ProjectID);
                    // Unlike most nullable arguments in this class, a null EntityIDs is passed as
                    // is and not swapped for DBNull.Value, so the parameter carries a null Value.
                    command.Parameters.AddWithValue("@EntityIDs", EntityIDs);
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
        /// Retrieves the child EntityID values of the supplied EntityID.
        /// </summary>
        /// <param name="EntityID">Primary key of the parent Zalrevia_EntityMaster row.</param>
        /// <returns>Child EntityID values.</returns>
        public DataTable GetChildEntityIDs(int EntityID)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetChildEntityIDs"))
                {
                    // Returns the rows that conn holds after the call: the children of the given
                    // parent EntityID.
                    command.Parameters.AddWithValue("@EntityID", EntityID);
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
        /// Retrieves the Zalrevia_ProjectMaster data for the given Project_id.
        /// </summary>
        /// <param name="Project_id">Primary key of the Zalrevia_ProjectMaster row.</param>
        /// <returns>The DataSet returned by the database.</returns>
        public DataSet GetProjectsById(int Project_id)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjectsById"))
                {
                    command.Parameters.AddWithValue("@Project_id", Project_id);
                    // Uses GetDataSet, so the caller gets every result set the procedure returns,
                    // read from conn.DSet.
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
        /// Assigns a user to a tier of a project.
        /// </summary>
        /// <param name="projectID">The project ID.</param>
        /// <param name="userId">The ID of the user to assign to the tier.</param>
        /// <param name="tierLevel">The tier level to assign the user to.</param>
        /// <param name="createdBy">Who should be credited as the creator.</param>
        /// <returns>The rows returned by the database.</returns>
        public DataTable AssignTasksToUser(int projectID, int userId, string tierLevel, string createdBy)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("AssignTasksToUser"))
                {
                    // Marks the command as a stored procedure here, before it is handed to conn.
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ProjectID", projectID);
                    command.Parameters.AddWithValue("@UserId", userId);
                    command.Parameters.AddWithValue("@TierLevel", tierLevel);
                    command.Parameters.AddWithValue("@CreatedBy", createdBy);
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // Rethrows with a bare throw after logging, so the caller still gets the failure.
                throw;
            }
        }

        /// <summary>
        /// Records which user is assigned to a specific tier and under which project.
        /// </summary>
        /// <param name="projectID">The project ID.</param>
        /// <param name="userId">The ID of the user to assign to the tier.</param>
        /// <param name="tierLevel">The tier level to assign the user to.</param>
        /// <returns>The rows returned by the database.</returns>
        public DataTable InsertTaskTier(int projectID, int userId, string tierLevel)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("InsertTaskTier"))
                {
                    // Same parameter set as AssignTasksToUser, minus @CreatedBy.
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ProjectID", projectID);
                    command.Parameters.AddWithValue("@UserId", userId);
                    command.Parameters.AddWithValue("@TierLevel", tierLevel);
                    conn.GetDataTable(command);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Passes arguments to create a new or update an existing Zalrevia_ProjectMaster row.
        /// </summary>
        /// <param name="ProjectIdString">Primary key of the Zalrevia_ProjectMaster row to update; null or empty to insert.</param>
        /// <param name="projectName">Name of the project.</param>
        /// <param name="clientId">Primary key of the client.</param>
        /// <param name="client">Name of the client.</param>
        /// <param name="entityId">Primary key of the entity.</param>
        /// <param name="entity">Name of the entity.</param>
        /// <param name="LocationID">Primary key of the location.</param>
        /// <param name="location">Name of the location.</param>
        /// <param name="ProjectLeadID">User ID of the project lead.</param>
        /// <param name="projectLead">Name of the project lead.</param>
        /// <param name="leadDeadline">Project lead deadline.</param>
        /// <param name="ProjectCoLeadID">User ID of the project co-lead.</param>
        /// <param name="projectCoLead">Name of the project Co-lead.</param>
        /// <param name="coLeadDeadline">Project Co-lead deadline.</param>
        /// <param name="federalTaxReturn">Federal tax return status.</param>
        /// <param name="extension">Extension.</param>
        /// <param name="dueDate">Due date.</param>
        /// <param name="externalDeadline">External deadline.</param>
        /// <param name="internalDeadline">Internal deadline.</param>
        /// <param name="ProjectOwnerID">User ID of the project owner.</param>
        /// <param name="ProjectOwner">Name of the project owner.</param>
        /// <returns>Inserted or updated Zalrevia_ProjectMaster row.</returns>
        public DataTable InsertOrUpdateProject(
            string ProjectIdString, string projectName, long? clientId, string client,
            long? entityId, string entity, long? LocationID, string location,
            long? ProjectLeadID, string projectLead, DateTime? leadDeadline,
            long? ProjectCoLeadID, string projectCoLead, DateTime? coLeadDeadline,
            string federalTaxReturn, bool extension,
            DateTime? dueDate, DateTime? externalDeadline, DateTime? internalDeadline,
            long? ProjectOwnerID, string ProjectOwner)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("InsertOrUpdateProject"))
                {
                    // Becomes null unless the text parses as an int. For example "42" is sent as
                    // 42, while "", null or "abc" are all sent as DBNull, exactly as for a new
                    // project.
                    int? projectId = null;
                    if (!string.IsNullOrEmpty(ProjectIdString) && int.TryParse(ProjectIdString, out int parsedId))
                        projectId = parsedId;

                    // The cast to object is needed because ?? needs a common type, and int? and
                    // DBNull have none. Boxing lets ?? fall back to DBNull.Value; the nullable
                    // arguments below use the same pattern.
                    command.Parameters.AddWithValue("@Project_id", (object)projectId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectName", (object)projectName ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ClientID", (object)clientId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Client", (object)client ?? DBNull.Value);
                    command.Parameters.AddWithValue("@EntityID", (object)entityId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Entity", (object)entity ?? DBNull.Value);
                    command.Parameters.AddWithValue("@LocationID", (object)LocationID ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Location", (object)location ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectLeadID", (object)ProjectLeadID ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectLead", (object)projectLead ?? DBNull.Value);
                    command.Parameters.AddWithValue("@LeadDeadline", (object)leadDeadline ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectCoLeadID", (object)ProjectCoLeadID ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectCoLead", (object)projectCoLead ?? DBNull.Value);
                    command.Parameters.AddWithValue("@CoLeadDeadline", (object)coLeadDeadline ?? DBNull.Value);
                    command.Parameters.AddWithValue("@FederalTaxReturn", (object)federalTaxReturn ?? DBNull.Value);
                    // A plain bool, so @Extension is always sent as true or false and never as
                    // NULL.
                    command.Parameters.AddWithValue("@Extension", extension);
                    command.Parameters.AddWithValue("@DueDate", (object)dueDate ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ExternalDeadline", (object)externalDeadline ?? DBNull.Value);
                    command.Parameters.AddWithValue("@InternalDeadline", (object)internalDeadline ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectOwnerID", (object)ProjectOwnerID ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectOwner", (object)ProjectOwner ?? DBNull.Value);

                    // The inserted or updated row is read from conn.Data after the call.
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
        /// Retrieves the task categories.
        /// </summary>
        /// <returns>Task category rows.</returns>
        public DataSet GetTaskCategory()
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetTaskCategory"))
                {
                    // No parameters; the category list comes back as a DataSet from conn.DSet.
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
        /// Retrieves all Zalrevia_ProjectMaster rows system-wide.
        /// </summary>
        /// <returns>All Zalrevia_ProjectMaster rows.</returns>
        public DataSet GetProjects()
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjects"))
                {
                    // No filter parameters, so the procedure decides which project rows come back.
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
        /// Retrieves all Zalrevia_ProjectStatus rows.
        /// For FE project details selector to show options
        /// </summary>
        /// <returns>All Zalrevia_ProjectStatus rows.</returns>
        public DataSet GetProjectStatus()
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetProjectStatus"))
                {
                    // No parameters; the status rows are returned as a DataSet for the caller to
                    // bind.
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
        /// Retrieves Zalrevia_ProjectMaster rows for the supplied lead, co-lead and assigned user.
        /// </summary>
        /// <param name="ProjectLeadID">User identifier to filter on ProjectLeadID; null passes DBNull.</param>
        /// <param name="ProjectCoLeadID">User identifier to filter on ProjectCoLeadID; null passes DBNull.</param>
        /// <param name="AssignedTo">User identifier passed as @UserID; null passes DBNull.</param>
        /// <returns>Zalrevia_ProjectMaster rows matching the supplied criteria.</returns>
        public DataSet GetLeadColeadProjects_Test(long? ProjectLeadID, long? ProjectCoLeadID, long? AssignedTo)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetLeadColeadProjects_Test"))
                {
                    // Each of the three IDs may be null on its own and is then sent as DBNull.
                    // DeactivateReassignClass passes the same user ID for all three.
                    command.Parameters.AddWithValue("@ProjectLeadID", (object)ProjectLeadID ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectCoLeadID", (object)ProjectCoLeadID ?? DBNull.Value);
                    // AssignedTo is sent under the name @UserID, not under its own name.
                    command.Parameters.AddWithValue("@UserID", (object)AssignedTo ?? DBNull.Value);
                    conn.GetDataSet(command);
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
        /// Retrieves Zalrevia_ProjectMaster rows filtered by ProjectLeadID and/or ProjectCoLeadID.
        /// </summary>
        /// <param name="ProjectLeadID">User identifier to filter on ProjectLeadID; null passes DBNull.</param>
        /// <param name="ProjectCoLeadID">User identifier to filter on ProjectCoLeadID; null passes DBNull.</param>
        /// <returns>Zalrevia_ProjectMaster rows matching the supplied criteria.</returns>
        public DataSet GetLeadColeadProjects(long? ProjectLeadID, long? ProjectCoLeadID)
        {
            try
            {
                using (SqlCommand command = new SqlCommand("GetLeadColeadProjects"))
                {
                    // Same lead and co-lead parameters as GetLeadColeadProjects_Test, without
                    // @UserID.
                    command.Parameters.AddWithValue("@ProjectLeadID", (object)ProjectLeadID ?? DBNull.Value);
                    command.Parameters.AddWithValue("@ProjectCoLeadID", (object)ProjectCoLeadID ?? DBNull.Value);
                    conn.GetDataSet(command);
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
        /// Updates a service's status and optional receiving and invoice fields. It returns true
        /// only when the database reports at least one affected row.
        /// </summary>
        public bool UpdateProjectServiceStatus(string TaskCategory, string status, string UpdateBy, string Id, DateTime? ReceivingDate = null, string InvoiceNumber = null, DateTime? InvoiceDate = null)
        {
            try
            {
                // This method uses its own connection rather than conn. The using blocks close and
                // dispose the connection and command even when an exception is thrown.
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand("UpdateProjectServiceStatus", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    command.Parameters.AddWithValue("@Status", status);
                    command.Parameters.AddWithValue("@UpdateBy", UpdateBy);
                    // Id arrives as text. Convert.ToInt32 turns null into 0 and throws
                    // FormatException for non-numeric text, which the catch below logs and
                    // rethrows.
                    command.Parameters.AddWithValue("@Id", Convert.ToInt32(Id));
                    // The three optional arguments default to null and so are sent as DBNull
                    // unless the caller supplies them.
                    command.Parameters.AddWithValue("@ReceivingDate", (object)ReceivingDate ?? DBNull.Value);
                    command.Parameters.AddWithValue("@InvoiceNumber", (object)InvoiceNumber ?? DBNull.Value);
                    command.Parameters.AddWithValue("@InvoiceDate", (object)InvoiceDate ?? DBNull.Value);
                    // The connection is opened only after all parameters are set and stays open
                    // only for this single call.
                    connection.Open();
                    int rowsAffected = command.ExecuteNonQuery();
                    // ExecuteNonQuery returns -1 when the procedure suppresses row counts, and
                    // that case also yields false.
                    return rowsAffected > 0;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Updates lead and co-lead fields on many projects in one UPDATE. Each of the four update
        /// flags chooses whether its columns take the new value or keep their current one. It
        /// returns the number of project rows changed.
        /// </summary>
        public int BulkUpdateLeadCoLead(
            System.Collections.Generic.List<long> projectIds,
            bool updateLead, long? leadId, string leadName, bool updateLeadDeadline, DateTime? leadDeadline,
            bool updateCoLead, long? coLeadId, string coLeadName, bool updateCoLeadDeadline, DateTime? coLeadDeadline)
        {
            // A null or empty list returns 0 at once, so no connection is opened and the IN clause
            // is never left empty.
            if (projectIds == null || projectIds.Count == 0) return 0;
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // {0} is a placeholder for the generated parameter names, filled in by
                    // string.Format once the ID parameters exist. The SQL holds no other braces,
                    // so Format touches nothing else.
                    using (SqlCommand command = new SqlCommand(@"
UPDATE Zalrevia_ProjectMaster
SET
    ProjectLeadID = CASE WHEN @UpdateLead = 1 THEN @ProjectLeadID ELSE ProjectLeadID END,
    ProjectLead = CASE WHEN @UpdateLead = 1 THEN @ProjectLead ELSE ProjectLead END,
    LeadDeadline = CASE WHEN @UpdateLeadDeadline = 1 THEN @LeadDeadline ELSE LeadDeadline END,
    ProjectCoLeadID = CASE WHEN @UpdateCoLead = 1 THEN @ProjectCoLeadID ELSE ProjectCoLeadID END,
    ProjectCoLead = CASE WHEN @UpdateCoLead = 1 THEN @ProjectCoLead ELSE ProjectCoLead END,
    CoLeadDeadline = CASE WHEN @UpdateCoLeadDeadline = 1 THEN @CoLeadDeadline ELSE CoLeadDeadline END
WHERE Project_id IN ({0});", connection))
                    {
                        // Flags are sent as 1 or 0 for the CASE tests. With 0 the column is set to
                        // itself, so its value does not change.
                        command.Parameters.AddWithValue("@UpdateLead", updateLead ? 1 : 0);
                        // With updateLead true and leadId null, ProjectLeadID is set to NULL. With
                        // updateLead false, leadId and leadName are sent but ignored.
                        command.Parameters.AddWithValue("@ProjectLeadID", (object)leadId ?? DBNull.Value);
                        command.Parameters.AddWithValue("@ProjectLead", (object)leadName ?? DBNull.Value);
                        
                        // The deadline flag is independent of the lead flag, so a lead deadline
                        // can change without changing the lead.
                        command.Parameters.AddWithValue("@UpdateLeadDeadline", updateLeadDeadline ? 1 : 0);
                        command.Parameters.AddWithValue("@LeadDeadline", (object)leadDeadline ?? DBNull.Value);
                        
                        command.Parameters.AddWithValue("@UpdateCoLead", updateCoLead ? 1 : 0);
                        command.Parameters.AddWithValue("@ProjectCoLeadID", (object)coLeadId ?? DBNull.Value);
                        command.Parameters.AddWithValue("@ProjectCoLead", (object)coLeadName ?? DBNull.Value);
                        
                        command.Parameters.AddWithValue("@UpdateCoLeadDeadline", updateCoLeadDeadline ? 1 : 0);
                        command.Parameters.AddWithValue("@CoLeadDeadline", (object)coLeadDeadline ?? DBNull.Value);

                        // Each project ID becomes its own parameter, so IDs never appear as
                        // literal text in the SQL.
                        var paramNames = new System.Collections.Generic.List<string>();
                        for (int i = 0; i < projectIds.Count; i++)
                        {
                            // Names run @ProjectId0, @ProjectId1 and on, following the list order.
                            string p = "@ProjectId" + i;
                            paramNames.Add(p);
                            command.Parameters.AddWithValue(p, projectIds[i]);
                        }
                        // For example, IDs [10, 20, 30] produce WHERE Project_id IN (@ProjectId0,
                        // @ProjectId1, @ProjectId2). SQL Server accepts at most 2100 parameters
                        // per command, and 10 are fixed above, so the list can hold at most 2090
                        // IDs.
                        command.CommandText = string.Format(command.CommandText, string.Join(", ", paramNames));

                        // Counts updated rows. A repeated ID still matches its row once, so
                        // duplicates do not raise the count.
                        return command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends up to three tier assignments with deadlines for many projects to one procedure and
        /// returns the affected row count it reports. Any tier's user or deadline may be null and
        /// is then sent as DBNull.
        /// </summary>
        public int BulkUpsertProjectTier(
            System.Collections.Generic.List<long> projectIds,
            long? tier1UserId, DateTime? tier1Deadline,
            long? tier2UserId, DateTime? tier2Deadline,
            long? tier3UserId, DateTime? tier3Deadline)
        {
            try
            {
                // Starts at 0 and is only set inside the using block, after the call has run.
                int rowsAffected = 0;
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand("SP_BulkUpsertProjectTier", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;

                    // For example [5, 7] becomes "5,7". An empty list sends "", and a null list
                    // makes string.Join throw ArgumentNullException, which is logged and rethrown.
                    string projectIdsCsv = string.Join(",", projectIds);
                    command.Parameters.AddWithValue("@ProjectIds", projectIdsCsv);
                    command.Parameters.AddWithValue("@Tier1UserId", (object)tier1UserId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Tier1Deadline", (object)tier1Deadline ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Tier2UserId", (object)tier2UserId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Tier2Deadline", (object)tier2Deadline ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Tier3UserId", (object)tier3UserId ?? DBNull.Value);
                    command.Parameters.AddWithValue("@Tier3Deadline", (object)tier3Deadline ?? DBNull.Value);

                    connection.Open();
                    rowsAffected = command.ExecuteNonQuery();
                }
                return rowsAffected;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Reassigns many tasks in one procedure call and returns the affected row count it
        /// reports. It has no try block, so any exception reaches the caller without
        /// InsertErrorlog.
        /// </summary>
        public int BulkAssigneeUpdate(System.Collections.Generic.List<long> taskIds, long? newUserId, string newUserName, DateTime? newDeadline)
        {
            int rowsAffected = 0;
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlCommand command = new SqlCommand("sp_BulkUpdateTaskAssignee", connection))
            {
                command.CommandType = CommandType.StoredProcedure;

                // Task IDs go as one comma-separated string, for example [101, 102] becomes
                // "101,102"; a null list throws here.
                string taskIdsCsv = string.Join(",", taskIds);
                command.Parameters.AddWithValue("@taskIds", taskIdsCsv);
                // A null new user, name or deadline is sent as DBNull, leaving its handling to the
                // procedure.
                command.Parameters.AddWithValue("@NewUserId", (object)newUserId ?? DBNull.Value);
                command.Parameters.AddWithValue("@NewUserName", (object)newUserName ?? DBNull.Value);
                command.Parameters.AddWithValue("@NewDeadline", (object)newDeadline ?? DBNull.Value);

                // The user credited with the change comes from SessionState._User, so that value
                // must be set before this method is called.
                command.Parameters.AddWithValue("@ChangeById", SessionState._User.UserId);
                command.Parameters.AddWithValue("@ChangeByUserName", SessionState._User.UserName);

                connection.Open();
                rowsAffected = command.ExecuteNonQuery();
            }
            return rowsAffected;
        }

        /// <summary>
        /// Runs RevertTaskUser for the given text and returns the row count the database reports.
        /// </summary>
        public int RevertTaskUser(string taskId)
        {
            try
            {
                int rowsAffected = 0;
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand("RevertTaskUser", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The argument is passed unchanged under the plural name @TaskIds, so its
                    // format is whatever the procedure accepts.
                    command.Parameters.AddWithValue("@TaskIds", taskId);
                    connection.Open();
                    rowsAffected = command.ExecuteNonQuery();
                }
                return rowsAffected;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

    }
}
