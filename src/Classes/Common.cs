/*
 * Wraps SQL Server stored procedures in C# methods. Most of them are lookups that return a
 * DataSet, and a few are writes that return nothing. Each method builds a SqlCommand named after
 * its procedure, adds any parameters, and hands the command to the shared Connection field's
 * GetDataSet. Reads then return whatever that Connection exposes as DSet. Every call on one Common
 * instance goes through that single Connection object. Failures are always rethrown to the caller;
 * some methods first record them through the inherited InsertErrorlog, and the rest rethrow
 * without logging. GetNextMasterTaskId is the one method with logic of its own: it derives a
 * numeric task ID from a category code's first character and a procedure's result.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using System.Security.Cryptography;


namespace ElreDor.Classes
{
    /// <summary>
    /// Derives from ErrorLog, which supplies InsertErrorlog. There is no constructor here, so
    /// building an instance only creates the conn field.
    /// </summary>
    public class Common : ErrorLog
    {
        /// <summary>
        /// One Connection per Common instance, created with the instance and used by every method
        /// below. Reads take their result from this field's DSet, not from the command, so two
        /// calls running at once on the same instance would both go through this one object.
        /// </summary>
        Connection conn = new Connection();

        /// <summary>
        /// Runs procedure GetLifeCycleStage with no parameters. The command carries only the
        /// procedure name and its CommandType is not set here, so how it is executed is left to
        /// GetDataSet.
        /// </summary>
        public DataSet GetLifeCycleStage()
        {
            try
            {
                // The using block disposes the command after the return value has been read. An
                // ADO.NET DataSet is an in-memory copy, so the caller can keep using it after the
                // command is gone.
                using (SqlCommand cmd = new SqlCommand("GetLifeCycleStage"))
                {

                    // GetDataSet is called for its effect on conn, and the next line reads the
                    // outcome from conn.DSet. The two steps must stay in this order and on the
                    // same Connection.
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller without writing to the error log. The other getters that
                // have no InsertErrorlog call do the same.
                throw ex;
            }
        }

        /// <summary>
        /// Follows the GetLifeCycleStage pattern against procedure GetCountry, with no parameters.
        /// </summary>
        public DataSet GetCountry()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetCountry"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetCountryCodeByName(string Country)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetCountryCodeByName"))
                {
                    cmd.Parameters.AddWithValue("@Country", Country);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetCountryCode(int Id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetCountryCode"))
                {
                    cmd.Parameters.AddWithValue("@Id", Id);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetCountryCode()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetCountryCode"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetIRSSitelink(string State)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetIRSSitelink"))
                {
                    cmd.Parameters.AddWithValue("@State", State);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// GetState and the GetStateFull below call two separate procedures, and neither takes
        /// parameters.
        /// </summary>
        public DataSet GetState()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetState"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetStateFull()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetStateFull"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Calls procedure GetEntityType with no parameters and does not log on failure.
        /// </summary>
        public DataSet GetEntityType()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEntityType"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetIndustry()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetIndustry"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// First of the getters that log. On failure the exception goes to InsertErrorlog and is
        /// then rethrown, so the caller still receives it.
        /// </summary>
        public DataSet GetClientsDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetClientsDDL"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                // Logging runs before the rethrow. If InsertErrorlog itself threw, that exception
                // would reach the caller in place of the original one.
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The method name keeps the procedure's sp_ prefix, unlike the getters around it.
        /// </summary>
        public DataSet sp_GetAllClientsWithEntities()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetAllClientsWithEntities"))
                {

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

        public DataSet GetProjectStatusDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetProjectStatusDDL"))
                {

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

        public DataSet GetLocation()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetLocation"))
                {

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

        public DataSet GetUsersDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUsersDDL"))
                {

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

        public DataSet GetProjectusersddltier(string projectIds)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetProjectusersddltier"))
                {
                    // This overload sets CommandType to StoredProcedure explicitly, while the int
                    // overload leaves it unset.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ProjectIds", projectIds);

                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // A bare throw rethrows the same exception object and keeps its original stack
                // trace.
                throw;
            }
        }
        /// <summary>
        /// Method and procedure names differ: this calls procedure GetLeaveEntitlementType.
        /// </summary>
        public DataSet GetLeaveEntitlementDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetLeaveEntitlementType"))
                {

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

        public DataSet GetUsersDDLTier(int ProjectId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUsersDDLTier"))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", ProjectId);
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
        /// Int overload of GetProjectusersddltier; the string overload above explains how the two
        /// differ.
        /// </summary>
        public DataSet GetProjectusersddltier(int ProjectId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetProjectusersddltier"))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", ProjectId);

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
        /// Calls procedure GetAllUsersDDL with no parameters, logging before rethrow.
        /// </summary>
        public DataSet GetAllUsersDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetAllUsersDDL"))
                {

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

        public DataSet GetManagerUsersDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetManagerUsersDDL"))
                {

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

        public DataSet GetManagers()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetManagers"))
                {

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
        /// Sends UserId to GetManagersByUserId. Here the parameter name is written as "UserId",
        /// without the @ used elsewhere in the file.
        /// </summary>
        public DataSet GetManagersByUserId(int UserId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetManagersByUserId"))
                {
                    cmd.Parameters.AddWithValue("UserId", UserId);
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
        /// Calls procedure GetRatingQuestion with no parameters, logging before rethrow.
        /// </summary>
        public DataSet GetRatingQuestion()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetRatingQuestion"))
                {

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

        public DataSet GetUserEmails()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUserEmails"))
                {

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

        public DataSet GetProjectName()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetProjectName"))
                {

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
        /// From here through GetSupportSubCategory, the getters rethrow without logging.
        /// </summary>
        public DataSet GetExternalStatus()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetExternalStatus"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetTaskStatus()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetTaskStatus"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public DataSet GetLeaveCategory()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetLeaveCategory"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetLeaveCategoryByUserID(int UserId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetLeaveCategoryByUserID"))
                {
                    cmd.Parameters.AddWithValue("@UserId", UserId);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetLeaveShowTime()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetLeaveShowTime"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public DataSet GetPosition()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetPosition"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public DataSet GetEmploymentType()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmploymentType"))
                {

                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetStateTaxDetails(int ClientID, int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetStateTaxDetails"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public DataSet GetFormDetails(int ClientID, int EntityID, string State)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetFormDetails"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
                    cmd.Parameters.AddWithValue("@State", State);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Calls procedure GetDateRangeTimeSheet with no parameters.
        /// </summary>
        public DataSet GetDateRangeTimeSheet()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetDateRangeTimeSheet"))
                {
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetTaskByCategory(string TaskCategory)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetTaskByCategory"))
                {
                    cmd.Parameters.AddWithValue("@TaskCategory", TaskCategory);
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Takes no arguments and sends no parameters, with CommandType set to StoredProcedure.
        /// </summary>
        public DataSet GetSupportCategoryByName()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetSupportCategoryByName"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    conn.GetDataSet(cmd);
                    return conn.DSet;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetSupportSubCategory(int SupportCategoryID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetSupportSubCategory"))
                {
                    cmd.Parameters.AddWithValue("@SupportCategoryID", SupportCategoryID);
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Logs and then rethrows with a bare throw, as the task methods below do.
        /// </summary>
        public DataSet GetInvoiceStatusDDL()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetInvoiceStatusDDL"))
                {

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

        // ============ TASK MANAGEMENT METHODS ============

        // Master Task Methods
        public DataSet GetMasterTasks()
        {
            try
            {
                // Every task-management procedure below has the sp_Common_ prefix, and every one
                // of these methods sets CommandType to StoredProcedure explicitly.
                using (SqlCommand cmd = new SqlCommand("sp_Common_GetMasterTasks"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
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

        public DataSet GetMasterTaskById(int taskId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_GetMasterTaskById"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Declares @TaskID with an explicit SqlDbType.Int and then sets Value, rather
                    // than letting AddWithValue infer the type. For an int argument the parameter
                    // type comes out the same.
                    cmd.Parameters.Add("@TaskID", SqlDbType.Int).Value = taskId;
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
        /// Calls sp_Common_GetTaskCategoryCodes with no parameters.
        /// </summary>
        public DataSet GetTaskCategoryCodes()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_GetTaskCategoryCodes"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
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

        public DataSet GetTaskCategoryById(int categoryId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_GetTaskCategoryById"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CategoryID", categoryId);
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
        /// originalCategoryId is nullable while categoryId is not, so a caller can send an old ID
        /// and a new ID together, or no old ID at all. Whether a NULL original means an insert or
        /// an update is decided by the procedure, not here.
        /// </summary>
        public void SaveTaskCategory(int? originalCategoryId, int categoryId, string categoryName)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_SaveTaskCategory"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The cast to object lets ?? combine a boxed int? with DBNull. A null int?
                    // boxes to a null reference, so the expression yields DBNull.Value and the
                    // procedure receives SQL NULL. For example, null gives DBNull.Value and 12
                    // gives a boxed 12.
                    cmd.Parameters.AddWithValue("@OriginalCategoryID", (object)originalCategoryId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CategoryID", categoryId);
                    cmd.Parameters.AddWithValue("@CategoryName", categoryName);
                    // Goes through GetDataSet even though nothing is returned, and any result set
                    // is ignored. A failure still surfaces as an exception, which is logged and
                    // rethrown.
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes by category ID through the same no-result call.
        /// </summary>
        public void DeleteTaskCategory(int categoryId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_DeleteTaskCategory"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@CategoryID", categoryId);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        // Task Dependency Methods
        public DataSet GetTaskDependencies()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_GetTaskDependencies"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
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

        public DataSet GetTaskDependencyById(int dependencyId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_GetTaskDependencyById"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DependencyID", dependencyId);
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
        /// A null dependencyId is sent as SQL NULL through the same object cast that
        /// SaveTaskCategory uses; companyBucket is sent as given.
        /// </summary>
        public void SaveTaskDependency(int? dependencyId, string companyBucket)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_SaveTaskDependency"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DependencyID", (object)dependencyId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CompanyBucket", companyBucket);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes by dependency ID; only an exception signals failure.
        /// </summary>
        public void DeleteTaskDependency(int dependencyId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_DeleteTaskDependency"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@DependencyID", dependencyId);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Uses the same original/new ID pair as SaveTaskCategory: originalTaskId may be null,
        /// taskId may not. dependencyId is a plain int, so it is always sent as a number and never
        /// as NULL. isActive is a bool, which AddWithValue sends as Bit.
        /// </summary>
        public void SaveMasterTask(int? originalTaskId, int taskId, string categoryCode, string taskDescription, int dependencyId, bool isActive)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Common_SaveMasterTask"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@OriginalTaskID", (object)originalTaskId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@TaskID", taskId);
                    cmd.Parameters.AddWithValue("@CategoryCode", categoryCode);
                    cmd.Parameters.AddWithValue("@TaskDescription", taskDescription);
                    cmd.Parameters.AddWithValue("@DependencyID", dependencyId);
                    // The name @Is_Active, with its underscore, has to match the procedure's own
                    // parameter name.
                    cmd.Parameters.AddWithValue("@Is_Active", isActive);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }


        // Handling New Task IDs
        public int GetNextMasterTaskId(string categoryCode)
        {
            // The argument check sits inside the try, so a missing code is also written through
            // InsertErrorlog before being rethrown.
            try
            {
                // Rejects null, empty and all-whitespace codes. Without this check, Trim would
                // throw on null and Substring(0, 1) would throw on an empty trimmed string.
                if (string.IsNullOrWhiteSpace(categoryCode))
                {
                    throw new ArgumentException("Category code is required.", nameof(categoryCode));
                }

                // Only the first non-blank character is used: " 4XY" trims to "4XY" and gives
                // prefix "4".
                var prefix = categoryCode.Trim().Substring(0, 1);

                using (SqlCommand cmd = new SqlCommand("sp_Common_GetNextMasterTaskId"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The procedure receives that single character, not the full category code.
                    cmd.Parameters.AddWithValue("@CategoryPrefix", prefix);
                    conn.GetDataSet(cmd);

                    // Reads the first column of the first row of the first table. If the procedure
                    // returns no rows, the indexing throws, and that is logged and rethrown like
                    // any other failure.
                    object result = conn.DSet.Tables[0].Rows[0][0];
                    // The DBNull check covers a SQL NULL result, and the null check covers a null
                    // cell value.
                    if (result == DBNull.Value || result == null)
                    {
                        // With no existing ID, the result is the prefix followed by "001": prefix
                        // "4" gives "4001", which converts to 4001. Convert.ToInt32 parses the
                        // string, so a non-digit prefix such as "A" makes "A001" throw
                        // FormatException instead of returning an ID.
                        return Convert.ToInt32(prefix + "001");
                    }

                    // Otherwise the next ID is the returned value plus one, so a result of 4017
                    // gives 4018. The value is not checked against the prefix here.
                    return Convert.ToInt32(result) + 1;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        // Leave Management Methods
        public DataSet GetEmployeeLeaveBalances()
        {
            // Calls GetEmployeeLeaveBalances with no parameters, logging before rethrow.
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeLeaveBalances"))
                {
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

        public void UpdateEmployeeLeaveBalance(string email_id, decimal vacation, decimal bereavement, decimal juryDuty, decimal sick, decimal unpaid, decimal management, decimal NYUnpaidSickLeave)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("UpdateEmployeeLeaveBalance"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EmailId", email_id);
                    cmd.Parameters.AddWithValue("@Vacation", vacation);
                    cmd.Parameters.AddWithValue("@Bereavement", bereavement);
                    cmd.Parameters.AddWithValue("@JuryDuty", juryDuty);
                    cmd.Parameters.AddWithValue("@SickTimeOff", sick);
                    cmd.Parameters.AddWithValue("@UnpaidTimeOff", unpaid);
                    cmd.Parameters.AddWithValue("@PaidTimeoffManagement", management);
                    cmd.Parameters.AddWithValue("@NYUnpaidSickLeave",NYUnpaidSickLeave);
                    // The result is discarded; only an exception signals failure.
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception)
            {
                // Unlike the other write methods, this one rethrows without calling
                // InsertErrorlog.
                throw;
            }
        }

    }
}
