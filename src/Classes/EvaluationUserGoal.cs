/*
 * Reads and writes employee goal sets and the per-evaluator copies made from them, against SQL
 * Server. Stored-procedure reads go through the shared _conn helper and return whatever its DSet
 * holds afterwards, while inline SQL and multi-command writes open their own SqlConnection from
 * _connectionString. A master goal row is copied into child EmployeeGoals rows, one per evaluator,
 * linked by ParentEmployeeGoalId. The two listing queries keep only child rows, so a set appears
 * there only after EnsureEvaluatorGoalCopies has run for it. Each method catches exceptions inside
 * its try block, logs them through the inherited InsertErrorlog and rethrows them with their stack
 * trace intact.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    public class EvaluationUserGoal : ErrorLog
    {
        /// <summary>
        /// Shared by the stored-procedure reads: GetDataSet runs the command and fills DSet, which
        /// is read right after, so the two calls must stay in that order for each command.
        /// </summary>
        private readonly Connection _conn = new Connection();

        /// <summary>
        /// Used by methods that build their own SqlConnection, either to run inline SQL or to run
        /// several commands on one open connection.
        /// </summary>
        private readonly string _connectionString =
            DbConfig.GetConnectionString();


        /// <summary>
        /// Runs the GetUsersSubmittedGoals procedure for the signed-in user, so SessionState._User
        /// must be set before this is called.
        /// </summary>
        public DataSet GetUsersSubmittedGoals(int? goalYear = null)
        {
            try
            {
                using (var cmd = new SqlCommand("GetUsersSubmittedGoals"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The cast to object gives both branches of the conditional a common type,
                    // since int and DBNull share none, and DBNull sends SQL NULL when no year is
                    // given.
                    cmd.Parameters.Add("@GoalYear", SqlDbType.Int).Value =
                        goalYear.HasValue ? goalYear.Value : (object)DBNull.Value;

                    cmd.Parameters.Add("@UserId", SqlDbType.Int).Value =
                        SessionState._User.UserId;

                    _conn.GetDataSet(cmd);
                    return _conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Lists evaluator copies of submitted goal sets, one row per employee, goal year, goal set
        /// number (GoalNo) and evaluator. Admin and HR users see every evaluator's rows, and anyone
        /// else sees only rows where they are the ManagerId.
        /// </summary>
        public DataSet GetUsersWhoSubmittedGoals(int? goalYear = null)
        {
            try
            {
                // Role names are compared ignoring case, so "hr" or "ADMIN" also count; the static
                // string.Equals returns false for a null role instead of throwing.
                bool isAdmin = string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase)
                            || string.Equals(SessionState._User.role, "HR", StringComparison.OrdinalIgnoreCase);
                // Sent as @ManagerId, which both filters rows for non-admins and decides in the
                // SELECT which rows count as the caller's own.
                int sessionManagerId = Convert.ToInt32(SessionState._User.UserId);

                using (var conn = new SqlConnection(_connectionString))
                using (var cmd = new SqlCommand(@"
;WITH EvalBase AS
(
    SELECT
        eg.UserId,
        eg.GoalYear,
        eg.GoalNo,
        eg.ManagerId,
        eg.ApprovalStatus,
        eg.GoalNumber,
        u.user_name,
        u.Preferred_name,
        u.Email_id,
        u.JobTitle,
        mgr.user_name AS EvaluatorName,
        u.LastLoginDate
    FROM dbo.EmployeeGoals eg
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = eg.UserId
    INNER JOIN dbo.ZALREVIA_User mgr ON mgr.user_id = eg.ManagerId
    WHERE
        eg.ManagerId IS NOT NULL
        AND eg.ParentEmployeeGoalId IS NOT NULL
        AND eg.GoalNo IS NOT NULL
        AND (@GoalYear IS NULL OR eg.GoalYear = @GoalYear)
        AND (
            @IsAdmin = 1
            OR eg.ManagerId = @ManagerId
        )
),
EvalGrouped AS
(
    SELECT
        eb.UserId,
        eb.GoalYear,
        eb.GoalNo,
        eb.ManagerId,
        MAX(eb.user_name) AS user_name,
        MAX(eb.Preferred_name) AS Preferred_name,
        MAX(eb.Email_id) AS Email_id,
        MAX(eb.JobTitle) AS JobTitle,
        MAX(eb.EvaluatorName) AS EvaluatorName,
        MAX(eb.LastLoginDate) AS LastLoginDate,
        -- take latest status for this evaluator+goalset
        MAX(CASE WHEN eb.ApprovalStatus IS NULL THEN '' ELSE eb.ApprovalStatus END) AS ApprovalStatus,
        STUFF((
            SELECT ', ' + CAST(x.GoalNumber AS VARCHAR(10))
            FROM (
                SELECT DISTINCT GoalNumber
                FROM EvalBase eb2
                WHERE eb2.UserId = eb.UserId
                  AND eb2.GoalYear = eb.GoalYear
                  AND eb2.GoalNo = eb.GoalNo
                  AND eb2.ManagerId = eb.ManagerId
            ) x
            ORDER BY x.GoalNumber
            FOR XML PATH(''), TYPE
        ).value('.', 'NVARCHAR(MAX)'), 1, 2, '') AS GoalNumbers
    FROM EvalBase eb
    GROUP BY
        eb.UserId,
        eb.GoalYear,
        eb.GoalNo,
        eb.ManagerId
)
SELECT
    ROW_NUMBER() OVER (ORDER BY eg.UserId DESC, eg.GoalYear DESC, eg.GoalNo DESC, eg.ManagerId ASC) AS SN,
    eg.UserId AS user_id,
    eg.user_name,
    eg.Preferred_name,
    eg.Email_id,
    eg.JobTitle,
    eg.GoalYear,
    eg.GoalNo,
    eg.GoalNumbers,
    CASE
        WHEN eg.ManagerId = @ManagerId THEN eg.EvaluatorName
        ELSE eg.EvaluatorName + ' (' + CASE WHEN eg.ApprovalStatus = 'Save' THEN 'Draft' ELSE ISNULL(NULLIF(eg.ApprovalStatus,''),'-') END + ')'
    END AS Evaluator,
    CASE
        WHEN eg.ManagerId = @ManagerId THEN ISNULL(NULLIF(eg.ApprovalStatus,''), '-')
        ELSE ''
    END AS MyApprovalStatus,
    eg.LastLoginDate,
    eg.ManagerId
FROM EvalGrouped eg
ORDER BY
    eg.UserId DESC,
    eg.GoalYear DESC,
    eg.GoalNo DESC,
    eg.ManagerId ASC;", conn))
                {
                    // EvalBase keeps only child copies that have a GoalNo and a ManagerId.
                    // EvalGrouped folds them per employee, year, set and evaluator: GoalNumbers
                    // joins the sorted distinct numbers with ", " (numbers 3, 1, 1 give "1, 3"),
                    // and ApprovalStatus is the string MAX with NULL read as '', so "Pending" and
                    // "Approved" give "Pending".
                    cmd.CommandType = CommandType.Text;

                    cmd.Parameters.Add("@GoalYear", SqlDbType.Int).Value =
                        goalYear.HasValue ? goalYear.Value : (object)DBNull.Value;
                    // Sent as a bit, so any role other than Admin or HR gets 0 and is limited to
                    // its own evaluator rows.
                    cmd.Parameters.Add("@IsAdmin", SqlDbType.Bit).Value = isAdmin ? 1 : 0;
                    // For rows the caller evaluates, Evaluator is the plain name and
                    // MyApprovalStatus is the status or '-'. For other evaluators' rows, which
                    // only admins reach, MyApprovalStatus is '' and the name carries the status,
                    // with 'Save' shown as Draft, e.g. "Name (Draft)".
                    cmd.Parameters.Add("@ManagerId", SqlDbType.Int).Value = sessionManagerId;

                    // Fill opens the closed connection itself and closes it again, which is why no
                    // explicit Open call is made before it.
                    using (var da = new SqlDataAdapter(cmd))
                    {
                        var ds = new DataSet();
                        da.Fill(ds);
                        return ds;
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
        /// Admin/Super view: returns ALL teams (evaluators) + goal numbers for each submitted set.
        /// A "team" is one evaluator row (grouped by UserId + GoalYear + GoalNo + EvaluatorId).
        /// </summary>
        public DataSet GetAllTeamGoalsForManageApprovals(int? goalYear = null)
        {
            // Unlike the method above, there is no role or evaluator filter: every child copy is
            // listed. The evaluator is ManagerId, or EvaluatorId when ManagerId is NULL, and rows
            // where both are NULL drop out of the inner join. Status per group: any Rejected gives
            // Rejected, otherwise any Pending gives Pending, otherwise all Approved gives
            // Approved, otherwise the string MAX, so Approved, Approved, Save gives Save.
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                using (var cmd = new SqlCommand(@"
;WITH Base AS
(
    SELECT
        eg.UserId,
        eg.GoalYear,
        eg.GoalNo,
        eg.GoalNumber,
        COALESCE(eg.ManagerId, eg.EvaluatorId) AS EvaluatorId,
        eg.ApprovalStatus,
        u.user_name,
        u.Preferred_name,
        u.Email_id,
        u.JobTitle,
        mgr.user_name AS EvaluatorName,
        u.LastLoginDate
    FROM dbo.EmployeeGoals eg
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = eg.UserId
    INNER JOIN dbo.ZALREVIA_User mgr ON mgr.user_id = COALESCE(eg.ManagerId, eg.EvaluatorId)
    WHERE
        eg.ParentEmployeeGoalId IS NOT NULL
        AND eg.GoalNo IS NOT NULL
        AND (@GoalYear IS NULL OR eg.GoalYear = @GoalYear)
),
Agg AS
(
    SELECT
        b.UserId,
        b.GoalYear,
        b.GoalNo,
        b.EvaluatorId,
        MAX(b.user_name) AS user_name,
        MAX(b.Preferred_name) AS Preferred_name,
        MAX(b.Email_id) AS Email_id,
        MAX(b.JobTitle) AS JobTitle,
        MAX(b.EvaluatorName) AS EvaluatorName,
        MAX(b.LastLoginDate) AS LastLoginDate,
        STUFF((
            SELECT ', ' + CAST(b2.GoalNumber AS varchar(10))
            FROM Base b2
            WHERE b2.UserId = b.UserId
              AND b2.GoalYear = b.GoalYear
              AND b2.GoalNo = b.GoalNo
              AND b2.EvaluatorId = b.EvaluatorId
            ORDER BY b2.GoalNumber
            FOR XML PATH(''), TYPE
        ).value('.', 'nvarchar(max)'), 1, 2, '') AS GoalNumbers,
        CASE
            WHEN SUM(CASE WHEN b.ApprovalStatus = 'Rejected' THEN 1 ELSE 0 END) > 0 THEN 'Rejected'
            WHEN SUM(CASE WHEN b.ApprovalStatus = 'Pending' THEN 1 ELSE 0 END) > 0 THEN 'Pending'
            WHEN COUNT(*) > 0 AND SUM(CASE WHEN b.ApprovalStatus = 'Approved' THEN 1 ELSE 0 END) = COUNT(*) THEN 'Approved'
            ELSE MAX(b.ApprovalStatus)
        END AS ApprovalStatus
    FROM Base b
    GROUP BY b.UserId, b.GoalYear, b.GoalNo, b.EvaluatorId
)
 SELECT
     ROW_NUMBER() OVER (ORDER BY a.UserId DESC, a.GoalYear DESC, a.GoalNo ASC, a.EvaluatorName ASC) AS SN,
     a.UserId AS user_id,
     a.user_name,
     a.Preferred_name,
     a.Email_id,
     a.JobTitle,
     a.GoalYear,
     a.GoalNo,
     a.GoalNumbers,
     a.EvaluatorId AS ManagerId,
     a.EvaluatorName AS Evaluator,
     a.ApprovalStatus,
     a.LastLoginDate
 FROM Agg a
ORDER BY a.UserId DESC, a.GoalYear DESC, a.GoalNo ASC, a.EvaluatorName ASC;", conn))
                {
                    // AddWithValue infers the SQL type from the value; DBNull makes the year
                    // filter pass every row.
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear.HasValue ? (object)goalYear.Value : DBNull.Value);
                    // not used by the query; all teams are always shown here
                    cmd.Parameters.AddWithValue("@IsAdmin", 1);

                    using (var da = new SqlDataAdapter(cmd))
                    {
                        var ds = new DataSet();
                        da.Fill(ds);
                        return ds;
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
        /// Returns the first column of the first row from sp_GetNextGoalNo, and returns 1 when
        /// there is no DataSet, no table, no row or a NULL value, so a missing result starts
        /// numbering at 1.
        /// </summary>
        public int GetNextGoalNo(int userId, int goalYear)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetNextGoalNo"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear);

                    _conn.GetDataSet(cmd);

                    if (_conn.DSet == null ||
                        _conn.DSet.Tables.Count == 0 ||
                        _conn.DSet.Tables[0].Rows.Count == 0 ||
                        _conn.DSet.Tables[0].Rows[0][0] == DBNull.Value)
                    {
                        return 1;
                    }

                    return Convert.ToInt32(_conn.DSet.Tables[0].Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs the procedure and then a direct UPDATE on one opened connection, one after the
        /// other; if the procedure throws, the UPDATE is skipped and the error is logged and
        /// rethrown.
        /// </summary>
        public void SaveEmployeeGoalEvaluation(
            long employeeGoalId,
            int managerId,
            int? midYearRatingId,
            int? yearEndRatingId,
            string status,
            int actionBy,
            string midYearDescription = null,
            string yearEndDescription = null)
        {
            try
            {
                using (var conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    using (var cmd = new SqlCommand("sp_SaveEmployeeGoalEvaluation", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                        cmd.Parameters.AddWithValue("@ManagerId", managerId);
                        cmd.Parameters.AddWithValue("@MidYearRatingId",
                            midYearRatingId.HasValue ? (object)midYearRatingId.Value : DBNull.Value);
                        cmd.Parameters.AddWithValue("@YearEndRatingId",
                            yearEndRatingId.HasValue ? (object)yearEndRatingId.Value : DBNull.Value);
                        cmd.Parameters.AddWithValue("@ApprovalStatus", status);
                        cmd.Parameters.AddWithValue("@ActionBy", actionBy);

                        // Blank or whitespace-only descriptions are sent as NULL rather than as
                        // empty text.
                        cmd.Parameters.AddWithValue("@MidYearDescription",
                            string.IsNullOrWhiteSpace(midYearDescription)
                                ? (object)DBNull.Value
                                : midYearDescription);

                        cmd.Parameters.AddWithValue("@YearEndDescription",
                            string.IsNullOrWhiteSpace(yearEndDescription)
                                ? (object)DBNull.Value
                                : yearEndDescription);

                        cmd.ExecuteNonQuery();
                    }

                    // Defensive fallback: mirror rating + status changes directly from manager-scoped UPDATE
                    // if SP logic drifts or a trigger/report uses the master row.
                    using (var mirrorCmd = new SqlCommand(@"
UPDATE g
SET
    g.MidYearRatingId = @MidYearRatingId,
    g.YearEndRatingId = @YearEndRatingId,
    g.ApprovalStatus = @ApprovalStatus,
    g.ActionBy = @ActionBy,
    g.ActionOn = GETDATE()
FROM dbo.EmployeeGoals g
WHERE g.ManagerId = @ManagerId
  AND (
        (g.EmployeeGoalId = @EmployeeGoalId AND g.ParentEmployeeGoalId IS NOT NULL)
     OR (g.ParentEmployeeGoalId = @EmployeeGoalId)
  );", conn))
                    {
                        // The UPDATE matches only rows owned by managerId: the given row itself
                        // when it is a child, or any child of it when it is a master. For master
                        // 10 with child 25 owned by manager 7, passing 10 or 25 with manager 7
                        // updates row 25 in both cases. Null ratings are written as NULL and clear
                        // any earlier rating on the matched rows.
                        mirrorCmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                        mirrorCmd.Parameters.AddWithValue("@ManagerId", managerId);
                        mirrorCmd.Parameters.AddWithValue("@MidYearRatingId",
                            midYearRatingId.HasValue ? (object)midYearRatingId.Value : DBNull.Value);
                        mirrorCmd.Parameters.AddWithValue("@YearEndRatingId",
                            yearEndRatingId.HasValue ? (object)yearEndRatingId.Value : DBNull.Value);
                        mirrorCmd.Parameters.AddWithValue("@ApprovalStatus", status);
                        mirrorCmd.Parameters.AddWithValue("@ActionBy", actionBy);
                        mirrorCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        public DataSet GetvaluatorManagerByUserId(int userId, int? goalYear = null)
        {
            try
            {
                // Reads through the shared helper; a null goalYear is sent as DBNull.
                using (SqlCommand cmd = new SqlCommand("GetvaluatorManagerByUserId"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear",
                        goalYear.HasValue ? (object)goalYear.Value : DBNull.Value);
                    _conn.GetDataSet(cmd);
                    return _conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// The manager ids are passed as one string parameter and a null string is sent as NULL;
        /// the procedure reads that string and saves the list for this user and year.
        /// </summary>
        public void SaveEvaluatorManagers(int userId, int goalYear, string managerIdsCsv)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand("SaveEvaluatorManagers", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear);
                    cmd.Parameters.AddWithValue("@ManagerIds", (object)managerIdsCsv ?? DBNull.Value);

                    // Opening just before the call keeps the connection open only for this one
                    // command.
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Guarantees the goal is REVIEWABLE by every selected evaluator.
        ///
        /// Missing EmployeeGoalEvaluation rows are created here (one per selected manager)
        /// so the evaluator can see Rate Goals. Existing rows are left untouched.
        /// </summary>
        public void EnsureEmployeeGoalEvaluations(long employeeGoalId, IEnumerable<int> managerIds, string approvalStatus, long actionBy)
        {
            // A null list returns at once without touching the database or logging anything.
            if (managerIds == null) return;

            // Non-positive ids and duplicates are removed first, so [5, 0, 5, -1, 8] becomes [5,
            // 8]; if nothing is left, the method returns without opening a connection.
            List<int> managers = managerIds.Where(x => x > 0).Distinct().ToList();
            if (managers.Count == 0) return;

            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    // One INSERT per manager on the shared connection, each committed on its own;
                    // if one fails, the rows inserted earlier in the loop stay.
                    foreach (int managerId in managers)
                    {
                        // EmployeeGoalEvaluation compatibility row, inserted only when missing.
                        using (SqlCommand cmd = new SqlCommand(@"
INSERT INTO dbo.EmployeeGoalEvaluation
(
    EmployeeGoalId,
    ManagerId,
    ApprovalStatus,
    ActionBy,
    ActionOn,
    GoalNo
)
SELECT
    @EmployeeGoalId,
    @ManagerId,
    @ApprovalStatus,
    @ActionBy,
    GETDATE(),
    g.GoalNo
FROM dbo.EmployeeGoals g
WHERE g.EmployeeGoalId = @EmployeeGoalId
  AND NOT EXISTS
  (
      SELECT 1
      FROM dbo.EmployeeGoalEvaluation e
      WHERE e.EmployeeGoalId = @EmployeeGoalId
        AND e.ManagerId = @ManagerId
  );", conn))
                        {
                            // The INSERT reads GoalNo from the EmployeeGoals row, so an id with no
                            // such row inserts nothing, and NOT EXISTS skips a goal and manager
                            // pair that already has a row, so repeating the call with the same ids
                            // adds nothing.
                            cmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                            cmd.Parameters.AddWithValue("@ManagerId", managerId);
                            cmd.Parameters.AddWithValue("@ApprovalStatus", (object)approvalStatus ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@ActionBy", actionBy);
                            cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Creates one evaluator copy per selected manager when it does not exist yet.
        ///
        /// Important:
        /// - The Employee Master goal keeps its original ManagerId. Do not overwrite master ManagerId here.
        /// - Each selected manager gets their own child EmployeeGoals row with
        ///   ParentEmployeeGoalId = master.EmployeeGoalId and ManagerId = selected evaluator.
        /// - Child goal numbers always come from the master GoalNo.
        /// </summary>
        public void EnsureEvaluatorGoalCopies(long masterEmployeeGoalId, IEnumerable<int> evaluatorIds, string approvalStatus, long actionBy)
        {
            if (evaluatorIds == null) return;

            // Same filtering as above: non-positive and repeated ids are dropped, and an empty
            // result returns without any database work.
            List<int> managers = evaluatorIds.Where(x => x > 0).Distinct().ToList();
            if (managers.Count == 0) return;

            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    foreach (int managerId in managers)
                    {
                        // Copies the master's content into a new child row. Both ratings start as
                        // NULL, CreatedBy and ActionBy are both actionBy, ParentEmployeeGoalId
                        // points at the master and ManagerId is the selected evaluator. An unknown
                        // master id inserts nothing, and NOT EXISTS skips evaluators that already
                        // have a copy of this master.
                        using (SqlCommand cmd = new SqlCommand(@"
INSERT INTO dbo.EmployeeGoals
(
    UserId,
    GoalYear,
    GoalNumber,
    SuccessFactorId,
    MidYearRatingId,
    YearEndRatingId,
    SmartGoalDescription,
    Importance,
    Actions,
    Timeline,
    Measurement,
    Resources,
    MidYearReflection,
    YearEndReflection,
    CreatedBy,
    CreatedOn,
    ApprovalStatus,
    ActionBy,
    ActionOn,
    GoalNo,
    ParentEmployeeGoalId,
    ManagerId
)
SELECT
    g.UserId,
    g.GoalYear,
    g.GoalNumber,
    g.SuccessFactorId,
    NULL,
    NULL,
    g.SmartGoalDescription,
    g.Importance,
    g.Actions,
    g.Timeline,
    g.Measurement,
    g.Resources,
    g.MidYearReflection,
    g.YearEndReflection,
    @ActionBy,
    GETDATE(),
    @ApprovalStatus,
    @ActionBy,
    GETDATE(),
    g.GoalNo,
    g.EmployeeGoalId,
    @ManagerId
FROM dbo.EmployeeGoals g
WHERE g.EmployeeGoalId = @MasterEmployeeGoalId
  AND NOT EXISTS
  (
      SELECT 1
      FROM dbo.EmployeeGoals c
      WHERE c.ParentEmployeeGoalId = g.EmployeeGoalId
        AND c.ManagerId = @ManagerId
  );", conn))
                        {
                            cmd.Parameters.AddWithValue("@MasterEmployeeGoalId", masterEmployeeGoalId);
                            cmd.Parameters.AddWithValue("@ManagerId", managerId);
                            cmd.Parameters.AddWithValue("@ApprovalStatus", (object)approvalStatus ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@ActionBy", actionBy);
                            cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Updates the status of existing child copies only, one UPDATE per evaluator; missing
        /// copies are not created and the master row is not changed, so EnsureEvaluatorGoalCopies
        /// must run first when copies may not exist yet. A null status is written as NULL.
        /// </summary>
        public void SetEvaluatorGoalCopiesStatus(long masterEmployeeGoalId, IEnumerable<int> evaluatorIds, string approvalStatus, long actionBy)
        {
            if (evaluatorIds == null) return;
            List<int> managers = evaluatorIds.Where(x => x > 0).Distinct().ToList();
            if (managers.Count == 0) return;

            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    foreach (int managerId in managers)
                    {
                        using (SqlCommand cmd = new SqlCommand(@"
UPDATE dbo.EmployeeGoals
SET
    ApprovalStatus = @ApprovalStatus,
    ActionBy = @ActionBy,
    ActionOn = GETDATE()
WHERE ParentEmployeeGoalId = @MasterEmployeeGoalId
  AND ManagerId = @ManagerId;", conn))
                        {
                            cmd.Parameters.AddWithValue("@MasterEmployeeGoalId", masterEmployeeGoalId);
                            cmd.Parameters.AddWithValue("@ManagerId", managerId);
                            cmd.Parameters.AddWithValue("@ApprovalStatus", (object)approvalStatus ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@ActionBy", actionBy);
                            cmd.ExecuteNonQuery();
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

        /// <summary>
        /// Returns the first table from sp_GetEmployeeGoals, or an empty DataTable when no table
        /// came back, so callers never receive null from this method.
        /// </summary>
        public DataTable GetEmployeeGoals(int userId, int goalYear)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetEmployeeGoals"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear);

                    _conn.GetDataSet(cmd);

                    if (_conn.DSet != null && _conn.DSet.Tables.Count > 0)
                    {
                        return _conn.DSet.Tables[0];
                    }

                    return new DataTable();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Each optional filter that has no value is sent as DBNull, so the procedure receives SQL
        /// NULL for it.
        /// </summary>
        public DataSet GetEmployeeGoalRatingsForUser(int userId, int? goalYear = null, int? goalNo = null, int? managerId = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetEmployeeGoalRatingsForUser"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear.HasValue ? (object)goalYear.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@GoalNo", goalNo.HasValue ? (object)goalNo.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@ManagerId", managerId.HasValue ? (object)managerId.Value : DBNull.Value);

                    _conn.GetDataSet(cmd);
                    return _conn.DSet;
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
