/*
 * Reads and writes employee evaluations, evaluator assignments, responses, engagements and goal
 * evaluations, all through stored procedures. Most public methods open their own SqlConnection
 * from the stored connection string, run one procedure, and return a DataSet, DataTable, tuple
 * list, entity or scalar. Multi-step writes keep one open connection and one SqlTransaction and
 * pass both to private static helpers, so either every step commits or none does. A second group
 * of methods hands a connectionless command to the shared Connection field and reads its DSet
 * afterwards. Some readers combine several result sets in memory, such as the evaluator status
 * fallback, the response fallback and the report matrix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    public class EvaluationUser : ErrorLog
    {
        /// <summary>
        /// Shared by every method that calls GetDataSet on it. Those methods build a command with
        /// no connection of their own, pass it in, and return whatever the DSet property holds
        /// right after the call. That makes DSet state owned by this instance and reused across
        /// calls.
        /// </summary>
        Connection conn = new Connection();
        /// <summary>
        /// Read once when the instance is created. Every method that builds its own SqlConnection
        /// uses this value, so all of them reach the same database.
        /// </summary>
        string connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Retrieves distinct categories for a position, filtered to those used by EMPLOYEE questions only
        /// </summary>
        /// <param name="position">The position to filter by</param>
        /// <returns>DataSet containing CategoryName and CategoryId</returns>
        public DataSet GetCategoriesByPosition(string position)
        {
            // The procedure called here is GetQuestionsByCategory with only @Position. Whatever
            // result sets it returns become the tables of the DataSet, in order.
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("GetQuestionsByCategory", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Position", position);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                // Fill opens the closed connection itself and closes it again, which is why no
                // Open call appears. The using block disposes the connection once the DataSet has
                // been returned.
                da.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// Retrieves questions for a specific category and position, filtered to EMPLOYEE questions only
        /// </summary>
        /// <param name="category">The category ID to filter by</param>
        /// <param name="position">The position to filter by</param>
        /// <returns>DataSet containing QuestionID, Question, CategoryID, and Category</returns>
        public DataSet GetQuestionsByCategoryAndPosition(string category, string position)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("GetQuestionsByCategoryAndPosition", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // The category is sent as the string it arrives as. No parsing or trimming happens
                // here, so a numeric ID and its text form reach the procedure unchanged.
                cmd.Parameters.AddWithValue("@Category", category);
                cmd.Parameters.AddWithValue("@Position", position);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// Retrieves ratings for a specific evaluation with questions grouped by category
        /// </summary>
        /// <param name="EvaluationID">The evaluation ID to filter by</param>
        /// <returns>DataSet containing Category, Question, CreatedOn, CreatedBy, UpdatedOn, UpdatedBy, EmployeeRating, and EvaluatorRating</returns>
        public DataSet GetEmployeeEvaluationRating_New(long EvaluationID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("GetEmployeeEvaluationRating_New", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // The ID is typed long here, while several other methods take the evaluation ID as
                // int or string. Callers must convert to the type each method expects.
                cmd.Parameters.AddWithValue("@EvaluationID", EvaluationID);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// Takes no parameters and returns the procedure's result sets as they come. Fill manages
        /// opening and closing the connection.
        /// </summary>
        public DataSet GetAllPositions()
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("sp_Evaluation_GetAllPositions", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
        }

        public string GetUtilizationGoalPerPosition(string jobTitle)
        {
            // A null, empty or whitespace-only title returns an empty string without any database
            // call. Callers therefore see the same value for "no title" as for "no goal found".
            if (string.IsNullOrWhiteSpace(jobTitle))
            {
                return string.Empty;
            }

            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetUtilizationGoalPerPosition", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                // The title is trimmed before it is sent, so "  Senior " is looked up as "Senior".
                cmd.Parameters.AddWithValue("@JobTitle", jobTitle.Trim());
                con.Open();
                var result = cmd.ExecuteScalar();
                // ExecuteScalar gives null when no row comes back and DBNull when the first column
                // is NULL; both become an empty string. Any other value passes through
                // Convert.ToString with the current culture, so a decimal 75.5 comes back as
                // "75.5" under an invariant-like culture.
                return result == null || result == DBNull.Value ? string.Empty : Convert.ToString(result) ?? string.Empty;
            }
        }

        /// <summary>
        /// Retrieves all evaluators assigned to an evaluation
        /// </summary>
        /// <param name="evaluationID">The evaluation ID</param>
        /// <returns>List of evaluator tuples (ID, Name, EngagementConsidered, InvolvementPercentage)</returns>
        public System.Collections.Generic.List<System.Tuple<long, string, string, string>> GetEvaluationEvaluators(int evaluationID)
        {
            var evaluators = new System.Collections.Generic.List<System.Tuple<long, string, string, string>>();

            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetEvaluationEvaluators", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    con.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position and column 0 is skipped. Column 1 must
                            // be a non-null bigint, because GetInt64 throws for NULL or another
                            // type. Column 2 must be a non-null string. Columns 3 and 4 may be
                            // NULL and then become empty strings.
                            long evaluatorID = reader.GetInt64(1);
                            string evaluatorName = reader.GetString(2);
                            string engagement = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                            string involvement = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);
                            // Each row becomes (EvaluatorID, Name, EngagementConsidered,
                            // InvolvementPercentage), in reader order. An evaluation with no
                            // evaluators yields an empty list, not null.
                            evaluators.Add(new System.Tuple<long, string, string, string>(evaluatorID, evaluatorName, engagement, involvement));
                        }
                    }
                }
            }

            return evaluators;
        }

        /// <summary>
        /// Mutable holder filled by GetEvaluationEvaluatorsInfo. Status has a setter so the
        /// fallback pass can fill it in after the first reader has been closed. The string
        /// properties start as empty strings, never null.
        /// </summary>
        private sealed class EvaluatorInfo
        {
            public long EvaluatorId { get; set; }
            public string EvaluatorName { get; set; } = string.Empty;
            public string EngagementConsidered { get; set; } = string.Empty;
            public string InvolvementPercentage { get; set; } = string.Empty;
            public string Status { get; set; } = string.Empty;
        }

        /// <summary>
        /// Calls the same procedure as GetEvaluationEvaluators and also looks for a Status column.
        /// When the result set has no such column, a second procedure supplies statuses keyed by
        /// evaluator ID. These are merged into the list before it is returned.
        /// </summary>
        private System.Collections.Generic.List<EvaluatorInfo> GetEvaluationEvaluatorsInfo(int evaluationID)
        {
            var evaluators = new System.Collections.Generic.List<EvaluatorInfo>();
            // Set only when the Status column is absent from the result set. It decides after the
            // first connection is disposed whether the fallback round trip is needed.
            bool missingStatus = false;

            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("GetEvaluationEvaluators", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                con.Open();

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    int? statusOrdinal = null;
                    try
                    {
                        // GetOrdinal throws IndexOutOfRangeException when no column of that name
                        // exists. Catching it turns a schema difference into the missingStatus
                        // flag instead of a failure. The lookup runs once, before Read, because
                        // the schema is fixed for the whole result set.
                        statusOrdinal = reader.GetOrdinal("Status");
                    }
                    catch (IndexOutOfRangeException)
                    {
                        missingStatus = true;
                    }

                    while (reader.Read())
                    {
                        long evaluatorID = reader.GetInt64(1);
                        string evaluatorName = reader.GetString(2);
                        string engagement = reader.IsDBNull(3) ? string.Empty : reader.GetString(3);
                        string involvement = reader.IsDBNull(4) ? string.Empty : reader.GetString(4);

                        string status = string.Empty;
                        // When the column exists but holds NULL for a row, Status stays empty.
                        // Because missingStatus is false in that case, the fallback does not run,
                        // and that evaluator keeps an empty status.
                        if (statusOrdinal.HasValue && !reader.IsDBNull(statusOrdinal.Value))
                        {
                            status = Convert.ToString(reader.GetValue(statusOrdinal.Value)) ?? string.Empty;
                        }

                        evaluators.Add(new EvaluatorInfo
                        {
                            EvaluatorId = evaluatorID,
                            EvaluatorName = evaluatorName,
                            EngagementConsidered = engagement,
                            InvolvementPercentage = involvement,
                            Status = status
                        });
                    }
                }
            }

            // The fallback runs only when the column was missing and at least one evaluator was
            // read. An empty evaluator list skips the second database call entirely.
            if (missingStatus && evaluators.Count > 0)
            {
                var statusByEvaluatorId = new System.Collections.Generic.Dictionary<long, string>();

                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluatorStatusFallback", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    con.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL ID reads as 0 and is dropped by the check below. Values are
                            // converted with Convert rather than typed getters, so an int or
                            // bigint column both work.
                            long evaluatorId = reader.IsDBNull(0) ? 0 : Convert.ToInt64(reader.GetValue(0));
                            string status = reader.IsDBNull(1) ? string.Empty : (Convert.ToString(reader.GetValue(1)) ?? string.Empty);
                            if (evaluatorId > 0)
                            {
                                // Indexer assignment means a later row for the same evaluator
                                // overwrites an earlier one. For rows (5, "1") then (5, "2"),
                                // evaluator 5 ends up with "2".
                                statusByEvaluatorId[evaluatorId] = status;
                            }
                        }
                    }
                }

                foreach (var e in evaluators)
                {
                    // Only blank statuses are filled. In the fallback case every Status is still
                    // blank, so each evaluator whose ID appears in the map gets a value, and
                    // unmatched evaluators keep an empty status.
                    if (string.IsNullOrWhiteSpace(e.Status) && statusByEvaluatorId.TryGetValue(e.EvaluatorId, out var status))
                    {
                        e.Status = status ?? string.Empty;
                    }
                }
            }

            return evaluators;
        }

        public System.Collections.Generic.List<System.Tuple<long, string, string, string>> GetProjectLeadsForUser(long userId)
        {
            // Uses the same four-item tuple shape as GetEvaluationEvaluators, so leads and
            // evaluators can be handled by the same code. Here Item2 carries the CreatedBy value.
            var projectLeads = new System.Collections.Generic.List<System.Tuple<long, string, string, string>>();

            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetProjectLeadsForUser", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    con.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by name. Convert.ToInt64 throws on a NULL user_id.
                            // ToString turns a NULL CreatedBy or InvolvementPercentage into an
                            // empty string.
                            long leadId = Convert.ToInt64(reader["user_id"]);
                            string createdBy = reader["CreatedBy"].ToString();
                            string involvement = reader["InvolvementPercentage"].ToString();

                            // Empty string assigned for the engagement consideration to data format evaluators and project leads.
                            projectLeads.Add(new System.Tuple<long, string, string, string>(leadId, createdBy, "", involvement));
                        }
                    }
                }
            }

            return projectLeads;
        }

        public int InsertEvaluation(EmployeeEvaluation evaluation)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("InsertEmployeeEvaluation", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EmployeeName", evaluation.EmployeeName);
                cmd.Parameters.AddWithValue("@Employee_Id", evaluation.Employee_Id);
                cmd.Parameters.AddWithValue("@Position", evaluation.Position);
                cmd.Parameters.AddWithValue("@ReviewPeriod", evaluation.ReviewPeriod);
                cmd.Parameters.AddWithValue("@FullTimeHireDate", evaluation.FullTimeHireDate);
                cmd.Parameters.AddWithValue("@LastPromotionDate", evaluation.LastPromotionDate);
                cmd.Parameters.AddWithValue("@HoursWorked", evaluation.HoursWorked);
                cmd.Parameters.AddWithValue("@DateOfReview", evaluation.DateOfReview);
                cmd.Parameters.AddWithValue("@Engagements", evaluation.Engagements);
                cmd.Parameters.AddWithValue("@ChargeabilityGoal", evaluation.ChargeabilityGoal);
                cmd.Parameters.AddWithValue("@ActualChargeability", evaluation.ActualChargeability);
                cmd.Parameters.AddWithValue("@WorkflowState", evaluation.WorkflowState);
                cmd.Parameters.AddWithValue("@Evaluator", evaluation.Evaluator_Id);

                con.Open();
                // The result is the first column of the first row the procedure returns. If no row
                // comes back, ExecuteScalar yields null and Convert.ToInt32 turns that into 0. A
                // NULL value would throw instead.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Adds one evaluator mapping per call with the name and percentages exactly as given.
        /// DeleteEvaluationEvaluators removes mappings by evaluation ID alone, with no evaluator
        /// filter.
        /// </summary>
        public void InsertEvaluationEvaluators(long evaluationID, long evaluatorID, string EvaluatorName, string EngagementConsidered, string InvolvementPercentage)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("InsertEvaluationEvaluators", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    cmd.Parameters.AddWithValue("@EvaluatorName", EvaluatorName);
                    cmd.Parameters.AddWithValue("@EngagementConsidered", EngagementConsidered);
                    cmd.Parameters.AddWithValue("@InvolvementPercentage", InvolvementPercentage);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void DeleteEvaluationEvaluators(int evaluationID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_DeleteEvaluators", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Scoped to one evaluator within one evaluation, unlike DeleteEvaluationEvaluators, which
        /// takes only the evaluation ID.
        /// </summary>
        public void DeleteEmployeeEvaluationRating(int EvaluationID, long EvaluatorID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("DeleteEmployeeEvaluationRating", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    
                    // Add the parameters required by the stored procedure
                    cmd.Parameters.AddWithValue("@EvaluationID", EvaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", EvaluatorID);

                    // Open the connection and execute the stored procedure
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the procedure's scalar as an int. As with InsertEvaluation, a missing row gives
        /// 0 and a NULL value throws.
        /// </summary>
        public int InsertEvaluationRating(EmployeeEvaluationRating rating)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("InsertEmployeeEvaluationRating", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", rating.EvaluationID);
                cmd.Parameters.AddWithValue("@Position", rating.Position);
                cmd.Parameters.AddWithValue("@Category", rating.Category);
                cmd.Parameters.AddWithValue("@Question", rating.Question);
                cmd.Parameters.AddWithValue("@EmployeeRatingText", rating.EmployeeRatingText);
                cmd.Parameters.AddWithValue("@EmployeeRating", rating.EmployeeRating);
                cmd.Parameters.AddWithValue("@EvaluatorID", rating.EvaluatorID);
                cmd.Parameters.AddWithValue("@Evaluator", rating.Evaluator);
                cmd.Parameters.AddWithValue("@ReviewPeriod", rating.ReviewPeriod);
                // An empty or null note is passed through unchanged. Any other note is wrapped as
                // evaluator, colon, note, comma: Evaluator "Lead" with Note "On time" is stored as
                // "Lead: On time,".
                cmd.Parameters.AddWithValue("@Note", string.IsNullOrEmpty(rating.Note) ? rating.Note : rating.Evaluator + ": " + rating.Note + ",");

                con.Open();
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        public void UpsertEmployeeEvaluationResponse(long evaluationId, int questionId, int employeeId, 
                                                    long? evaluatorId, int? ratingValue, string ratingText, string note)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("UpsertEmployeeEvaluationResponse", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmd.Parameters.AddWithValue("@QuestionID", questionId);
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                    // The (object)x ?? DBNull.Value pattern turns a C# null into SQL NULL. A plain
                    // null value would leave the parameter unsent, and a procedure that requires
                    // it would reject the call.
                    cmd.Parameters.AddWithValue("@EvaluatorID", (object)evaluatorId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RatingValue", (object)ratingValue ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RatingText", (object)ratingText ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Note", (object)note ?? DBNull.Value);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Both lookups share one connection object. Each Fill opens and closes it around its own
        /// query, so no explicit Open is needed.
        /// </summary>
        public DataTable GetEmployeeEvaluationResponses(long evaluationId, int employeeId, long? evaluatorId = null)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                DataTable dt = new DataTable();

                using (SqlCommand cmd = new SqlCommand("GetEmployeeEvaluationResponses", con))
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                    cmd.Parameters.AddWithValue("@EvaluatorID", (object)evaluatorId ?? DBNull.Value);

                    da.Fill(dt);
                }

                // Fallback: if evaluator responses are missing (possible after assigning a new evaluator mid-year),
                // serve employee responses so Draft/Submit fields can be pre-filled.
                if (dt.Rows.Count > 0 || evaluatorId == null)
                {
                    return dt;
                }

                // This second query drops the evaluator filter and asks only by evaluation and
                // employee. Its table is returned in place of the empty first one, so callers
                // cannot tell from the result which query produced it.
                using (SqlCommand cmd2 = new SqlCommand("sp_Evaluation_GetEmployeeResponseFallback", con))
                using (SqlDataAdapter da2 = new SqlDataAdapter(cmd2))
                {
                    cmd2.CommandType = CommandType.StoredProcedure;
                    cmd2.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmd2.Parameters.AddWithValue("@EmployeeID", employeeId);

                    DataTable dt2 = new DataTable();
                    da2.Fill(dt2);
                    return dt2;
                }
            }
        }

        /// <summary>
        /// Unlike the employee upsert, the evaluator ID here is a required int, while rating value,
        /// text and note may be null and are then sent as SQL NULL.
        /// </summary>
        public void UpsertEvaluatorEvaluationResponse(long evaluationId, int questionId, int evaluatorId, int? ratingValue, string ratingText, string note)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("UpsertEvaluatorEvaluationResponse", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmd.Parameters.AddWithValue("@QuestionID", questionId);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);
                    cmd.Parameters.AddWithValue("@RatingValue", (object)ratingValue ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@RatingText", (object)ratingText ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Note", (object)note ?? DBNull.Value);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// No fallback here: an evaluator with no stored responses gets an empty table.
        /// </summary>
        public DataTable GetEvaluatorEvaluationResponses(long evaluationId, int evaluatorId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluatorResponses", con))
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);

                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        public DataRow GetExistingEmployeeEvaluationForPeriod(long employeeId, string reviewPeriod, int year, long? excludeEvaluationId = null)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetExistingForPeriod", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EmployeeId", employeeId);
                    // A null review period is sent as an empty string rather than SQL NULL. A null
                    // excludeEvaluationId is sent as SQL NULL.
                    cmd.Parameters.AddWithValue("@ReviewPeriod", reviewPeriod ?? string.Empty);
                    cmd.Parameters.AddWithValue("@Year", year);
                    cmd.Parameters.AddWithValue("@ExcludeEvaluationId", (object)excludeEvaluationId ?? DBNull.Value);

                    DataTable dt = new DataTable();
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }

                    // Only the first row is returned and any further rows are discarded. No row
                    // gives null, so callers must null-check before reading columns.
                    return dt.Rows.Count > 0 ? dt.Rows[0] : null;
                }
            }
        }

        public DateTime? GetEmployeeEvaluationResponseFirstCreatedOn(long evaluationId, long employeeId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEmployeeResponseFirstCreatedOn", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@EmployeeID", employeeId);

                con.Open();
                object obj = cmd.ExecuteScalar();
                // Both "no row" (null) and a NULL value map to a null result rather than a default
                // date.
                if (obj == null || obj == DBNull.Value)
                    return null;

                // stored proc returns DateTime, but convert robustly.
                if (DateTime.TryParse(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture), 
                    System.Globalization.CultureInfo.InvariantCulture, 
                    System.Globalization.DateTimeStyles.None, 
                    out DateTime dt))
                    return dt;

                // fallback parsing for non-invariant formats
                try { return Convert.ToDateTime(obj, System.Globalization.CultureInfo.InvariantCulture); }
                catch { return null; }
            }
        }

        /// <summary>
        /// Same conversion path as the employee version: null or NULL gives null, an invariant
        /// round trip comes first, then Convert.ToDateTime, and any remaining failure gives null.
        /// </summary>
        public DateTime? GetEvaluatorEvaluationResponseFirstCreatedOn(long evaluationId, long evaluatorId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluatorResponseFirstCreatedOn", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);

                con.Open();
                object obj = cmd.ExecuteScalar();
                if (obj == null || obj == DBNull.Value)
                    return null;

                if (DateTime.TryParse(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture), 
                    System.Globalization.CultureInfo.InvariantCulture, 
                    System.Globalization.DateTimeStyles.None, 
                    out DateTime dt))
                    return dt;

                try { return Convert.ToDateTime(obj, System.Globalization.CultureInfo.InvariantCulture); }
                catch { return null; }
            }
        }

        /// <summary>
        /// Both values are non-nullable, so the procedure always receives concrete hours and a
        /// concrete date, never SQL NULL.
        /// </summary>
        public void UpdateEvaluationHoursWorkedAndDateOfReview(long evaluationId, decimal hoursWorked, DateTime dateOfReview)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateHoursAndDateOfReview", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@HoursWorked", hoursWorked);
                cmd.Parameters.AddWithValue("@DateOfReview", dateOfReview);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores manager-entered evaluation meta fields (Hours worked, Date of review,
        /// Engagements considered, Actual chargeability) on dbo.Employee_Evaluation.
        ///
        /// Mirrors previous tool behavior: Manager edits these on the rating page, the
        /// Employee sees them read-only on evaluation.aspx and reports, rankings, and
        /// outstanding-evaluations screens. All fields are optional and may be empty.
        /// </summary>
        public void UpdateEvaluationManagerMetaFields(long evaluationId, decimal hoursWorked, DateTime dateOfReview,
            string engagementsConsidered, string actualChargeability)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateManagerMetaFields", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@HoursWorked", hoursWorked);
                cmd.Parameters.AddWithValue("@DateOfReview", dateOfReview);
                // Null strings are sent as empty strings, so these columns receive "" rather than
                // SQL NULL. This differs from UpdateEvaluationEvaluatorMetaFields, which sends
                // NULL for blanks.
                cmd.Parameters.AddWithValue("@EngagementsConsidered", engagementsConsidered ?? string.Empty);
                cmd.Parameters.AddWithValue("@ActualChargeability", actualChargeability ?? string.Empty);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reassigns a new evaluator for both Mid-Year and Year-End evaluations of the selected employee/year.
        /// Existing questions/ratings authored by the old evaluator are cloned to the new evaluator first,
        /// then the evaluator references are updated across review headers, evaluator mappings, ratings, goal ratings, and notifications.
        /// This preserves prior evaluator work so it is not deleted during reassignment.
        /// </summary>
        public void AssignEvaluatorWithResponseCloning(long employeeId, int year, long newEvaluatorId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                // The connection must be open before BeginTransaction. Every command below is
                // given tx, because SqlClient refuses a command on a connection with a pending
                // local transaction unless that transaction is attached.
                con.Open();
                using (SqlTransaction tx = con.BeginTransaction())
                {
                    try
                    {
                        long midYearEvaluationId = 0;
                        long yearEndEvaluationId = 0;

                        // 1) Resolve both evaluation IDs for the same employee/year.
                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluationIdForPeriod", con, tx))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                            cmd.Parameters.AddWithValue("@ReviewPeriod", "Mid Year");
                            cmd.Parameters.AddWithValue("@Year", year);
                            object obj = cmd.ExecuteScalar();
                            if (obj != null && obj != DBNull.Value)
                            {
                                // A value that does not parse leaves the out variable at 0, so
                                // non-numeric output is treated the same as "not found". A scalar
                                // of 845 gives "845" and then 845.
                                long.TryParse(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture), out midYearEvaluationId);
                            }
                        }

                        // A missing Mid Year evaluation is fatal. Throwing inside the try sends
                        // control to the catch, which rolls back, logs and rethrows.
                        if (midYearEvaluationId <= 0)
                        {
                            throw new Exception("Mid Year evaluation not found for the specified employee and year.");
                        }

                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluationIdForPeriod", con, tx))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                            cmd.Parameters.AddWithValue("@ReviewPeriod", "Year End");
                            cmd.Parameters.AddWithValue("@Year", year);
                            object obj = cmd.ExecuteScalar();
                            if (obj != null && obj != DBNull.Value)
                            {
                                long.TryParse(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture), out yearEndEvaluationId);
                            }
                        }

                        // 2) Ensure new evaluator exists for both evaluations, clone response fields, reset status.
                        UpsertEvaluationEvaluator(con, tx, midYearEvaluationId, newEvaluatorId);
                        // The same three steps run for each evaluation in the same order: make
                        // sure the evaluator mapping exists, copy responses to the new evaluator,
                        // then set the workflow to "In Progress". All run inside tx, so a failure
                        // in any step undoes the earlier ones.
                        CloneEmployeeResponsesForEvaluator(con, tx, midYearEvaluationId, newEvaluatorId);
                        UpdateWorkflowStateInternal(con, tx, midYearEvaluationId, "In Progress");

                        // Year End is optional. When its ID is 0 or negative, only the Mid Year
                        // evaluation is changed and the transaction still commits.
                        if (yearEndEvaluationId > 0)
                        {
                            UpsertEvaluationEvaluator(con, tx, yearEndEvaluationId, newEvaluatorId);
                            CloneEmployeeResponsesForEvaluator(con, tx, yearEndEvaluationId, newEvaluatorId);
                            UpdateWorkflowStateInternal(con, tx, yearEndEvaluationId, "In Progress");
                        }

                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A failing rollback is swallowed so that the original exception is the
                        // one logged and rethrown. The bare throw keeps its stack trace.
                        try { tx.Rollback(); } catch { }
                        InsertErrorlog(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// These helpers never open, commit or roll back. They rely on the caller's open connection
        /// and transaction, which is why they take both as parameters.
        /// </summary>
        private static void UpsertEvaluationEvaluator(SqlConnection conn, SqlTransaction tx, long evaluationId, long evaluatorId)
        {
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpsertEvaluator", conn, tx))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@NewEvaluatorID", evaluatorId);
                cmd.ExecuteNonQuery();
            }
        }

        private static void CloneEmployeeResponsesForEvaluator(SqlConnection conn, SqlTransaction tx, long evaluationId, long newEvaluatorId)
        {
            // Stays 0 when the lookup returns no row, NULL or a non-numeric value. That 0 is still
            // passed to the clone procedure below.
            long templateEvaluatorId = 0;

            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_FindEmployeeResponseTemplateEvaluator", conn, tx))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                object obj = cmd.ExecuteScalar();
                if (obj != null && obj != DBNull.Value)
                {
                    long.TryParse(Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture), out templateEvaluatorId);
                }
            }

            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_CloneEmployeeResponses", conn, tx))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                cmd.Parameters.AddWithValue("@TemplateEvaluatorID", templateEvaluatorId);
                cmd.Parameters.AddWithValue("@NewEvaluatorID", newEvaluatorId);
                cmd.ExecuteNonQuery();
            }
        }

        private static void UpdateWorkflowStateInternal(SqlConnection conn, SqlTransaction tx, long evaluationId, string workflowState)
        {
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateWorkflowState", conn, tx))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                // A null state is sent as an empty string.
                cmd.Parameters.AddWithValue("@WorkflowState", workflowState ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets count of active evaluators for an evaluation.
        /// </summary>
        /// <param name="evaluationId">The evaluation ID</param>
        /// <returns>Number of active evaluators</returns>
        public int GetEvaluationEvaluatorCount(long evaluationId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluatorCount", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    con.Open();
                    // Convert.ToInt32 turns a null scalar (no row) into 0. A NULL value in the
                    // first column throws instead.
                    return Convert.ToInt32(cmd.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Gets count of active evaluators that have not completed rating.
        /// Used to determine if Admin can remove the last evaluator.
        /// </summary>
        /// <param name="evaluationId">The evaluation ID</param>
        /// <returns>Number of incomplete evaluators</returns>
        public int GetIncompleteEvaluatorCount(long evaluationId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetIncompleteEvaluatorCount", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    con.Open();
                    // Same conversion as GetEvaluationEvaluatorCount: no row gives 0, and the
                    // value is read with the invariant culture.
                    return Convert.ToInt32(cmd.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Gets count of active evaluators that have not completed rating, excluding a specific evaluator.
        /// Used to check if OTHER evaluators are incomplete when trying to delete this evaluator.
        /// </summary>
        /// <param name="evaluationId">The evaluation ID</param>
        /// <param name="evaluatorIdToExclude">The evaluator ID to exclude from the check</param>
        /// <returns>Number of incomplete evaluators (excluding the specified one)</returns>
        public int GetIncompleteEvaluatorCountExcluding(long evaluationId, long evaluatorIdToExclude)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetIncompleteEvaluatorCountExcluding", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmd.Parameters.AddWithValue("@ExcludeEvaluatorID", evaluatorIdToExclude);
                    con.Open();
                    // The excluded evaluator is passed as its own parameter, so the count covers
                    // every other evaluator on the evaluation.
                    return Convert.ToInt32(cmd.ExecuteScalar(), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Deletes an evaluator from an evaluation (soft delete).
        /// Uses the sp_Evaluation_DeleteEvaluatorFromEvaluation stored procedure.
        /// </summary>
        /// <param name="evaluationId">The evaluation ID</param>
        /// <param name="evaluatorId">The evaluator ID to remove</param>
        /// <returns>True if successful</returns>
        public bool DeleteEvaluatorFromEvaluation(long evaluationId, long evaluatorId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();
                using (SqlTransaction tx = con.BeginTransaction())
                {
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_DeleteEvaluatorFromEvaluation", con, tx))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                            cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorId);
                            // The only statement inside the transaction. It still runs under tx so
                            // that a failure inside the procedure is rolled back before false is
                            // returned.
                            cmd.ExecuteNonQuery();
                        }

                        tx.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure is logged and turned into false, so callers never see an
                        // exception from this method, only the boolean.
                        try { tx.Rollback(); } catch { }
                        InsertErrorlog(ex);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes an employee-owned self-evaluation draft row and related employee/goal response rows.
        /// Does not remove evaluator assignments. Uses one transaction.
        /// </summary>
        /// <returns>True when draft existed and deletes completed; false when no draft row for this evaluation + employee.</returns>
        public bool DeleteEmployeeEvaluationDraft(long evaluationId, long employeeId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();
                using (SqlTransaction tx = con.BeginTransaction())
                {
                    try
                    {
                        using (SqlCommand check = new SqlCommand("sp_Evaluation_CheckDraftExists", con, tx))
                        {
                            check.CommandType = CommandType.StoredProcedure;
                            check.Parameters.AddWithValue("@EvaluationID", evaluationId);
                            check.Parameters.AddWithValue("@EmployeeId", employeeId);
                            // Convert.ToInt32 of a null scalar gives 0, so "no row" is treated the
                            // same as a count of zero.
                            int n = Convert.ToInt32(check.ExecuteScalar());
                            if (n == 0)
                            {
                                // The transaction is rolled back explicitly before the early
                                // return; nothing has been written at this point, and false tells
                                // the caller no draft was found.
                                tx.Rollback();
                                return false;
                            }
                        }

                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_DeleteDraft", con, tx))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@EvaluationID", evaluationId);
                            cmd.Parameters.AddWithValue("@EmployeeId", employeeId);
                            cmd.ExecuteNonQuery();
                        }

                        tx.Commit();
                        return true;
                    }
                    catch
                    {
                        try { tx.Rollback(); } catch { }
                        // Unlike DeleteEvaluatorFromEvaluation, errors are not logged here; they
                        // are rethrown to the caller after the rollback attempt.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Updates status of all active evaluators for an evaluation.
        /// Used for employee submission (updates all) vs single evaluator submission (updates one).
        /// </summary>
        /// <param name="evaluationID">The evaluation ID</param>
        /// <param name="status">The status to set (ApproveState: 0=Not Required, 1=In Progress, 2=Completed)</param>
        public void UpdateEvaluationEvaluatorsStatus(long evaluationID, string status)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateEvaluatorsStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    // The status goes out as the string given, with null turned into an empty
                    // string. No mapping between the numeric and text forms happens in this
                    // method.
                    cmd.Parameters.AddWithValue("@Status", status ?? string.Empty);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Employee submit (draft or final) should not leave all evaluators in a misleading "Completed" state.
        /// If all active evaluator rows are "Completed", move them back to "In Progress" so managers can reopen/edit.
        /// </summary>
        public void NormalizeEvaluationEvaluatorsStatusOnEmployeeSubmit(long evaluationID)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_NormalizeEvaluatorsStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    conn.Open();
                    // A single procedure call with only the evaluation ID. Whatever adjusting of
                    // evaluator statuses takes place happens inside the procedure.
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Updates status of a specific evaluator for an evaluation.
        /// Used when a single evaluator submits their review.
        /// </summary>
        /// <param name="evaluationID">The evaluation ID</param>
        /// <param name="evaluatorID">The specific evaluator ID</param>
        /// <param name="status">The status to set (ApproveState: 0=Not Required, 1=In Progress, 2=Completed)</param>
        public void UpdateSingleEvaluatorStatus(long evaluationID, long evaluatorID, string status)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateSingleEvaluatorStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    // As in UpdateEvaluationEvaluatorsStatus, null is sent as an empty string
                    // rather than SQL NULL.
                    cmd.Parameters.AddWithValue("@Status", status ?? string.Empty);
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public void UpdateEvaluationEvaluatorMetaFields(long evaluationID, long evaluatorID, decimal? hoursWorked, string actualChargeability)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateEvaluatorMetaFields", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    // A null hours value becomes SQL NULL rather than zero.
                    cmd.Parameters.AddWithValue("@HoursWorked", hoursWorked.HasValue ? (object)hoursWorked.Value : DBNull.Value);
                    // A blank or whitespace chargeability becomes SQL NULL, and any other value is
                    // trimmed, so " 82% " is stored as "82%".
                    cmd.Parameters.AddWithValue("@ActualChargeability", string.IsNullOrWhiteSpace(actualChargeability) ? (object)DBNull.Value : actualChargeability.Trim());
                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public Tuple<decimal?, string> GetEvaluationEvaluatorMetaFields(long evaluationID, long evaluatorID)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluatorMetaFields", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    conn.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            // No row gives (null, ""), the same shape a row of NULLs would
                            // produce, so callers cannot tell the two apart.
                            return new Tuple<decimal?, string>(null, string.Empty);
                        }

                        decimal? hoursWorked = null;
                        if (!reader.IsDBNull(0))
                        {
                            try
                            {
                                // A value that cannot be converted to decimal is ignored and
                                // leaves hours as null, instead of failing the whole read.
                                hoursWorked = Convert.ToDecimal(reader.GetValue(0), System.Globalization.CultureInfo.InvariantCulture);
                            }
                            catch
                            {
                            }
                        }

                        // Column 1 uses the current culture through Convert.ToString, while column
                        // 0 uses the invariant culture.
                        string actualChargeability = reader.IsDBNull(1)
                            ? string.Empty
                            : (Convert.ToString(reader.GetValue(1)) ?? string.Empty);

                        return new Tuple<decimal?, string>(hoursWorked, actualChargeability);
                    }
                }
            }
        }

        public void ReplaceEvaluationEngagements(long evaluationID, long evaluatorID, System.Collections.Generic.IEnumerable<long> clientIds)
        {
            // A null sequence counts as empty; non-positive IDs are dropped and duplicates
            // removed. For {3, 0, 3, -1, 7} the list becomes [3, 7].
            var ids = (clientIds ?? Enumerable.Empty<long>())
                .Where(x => x > 0)
                .Distinct()
                .ToList();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                using (SqlTransaction tx = conn.BeginTransaction())
                {
                    try
                    {
                        // Existing engagements for this evaluation and evaluator are always
                        // deleted first, so an empty list clears them all. The delete and the
                        // inserts share tx and commit or roll back together.
                        using (SqlCommand del = new SqlCommand("sp_Evaluation_DeleteEngagements", conn, tx))
                        {
                            del.CommandType = CommandType.StoredProcedure;
                            del.Parameters.AddWithValue("@EvaluationID", evaluationID);
                            del.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                            del.ExecuteNonQuery();
                        }

                        if (ids.Count > 0)
                        {
                            using (SqlCommand ins = new SqlCommand("sp_Evaluation_InsertEngagement", conn, tx))
                            {
                                ins.CommandType = CommandType.StoredProcedure;
                                ins.Parameters.AddWithValue("@EvaluationID", evaluationID);
                                ins.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                                // One command is reused for every insert. Only this BigInt
                                // parameter's value changes per execution, and the two ID
                                // parameters stay fixed.
                                var pId = ins.Parameters.Add("@TsClientID", SqlDbType.BigInt);

                                foreach (var cid in ids)
                                {
                                    pId.Value = cid;
                                    ins.ExecuteNonQuery();
                                }
                            }
                        }

                        tx.Commit();
                    }
                    catch
                    {
                        try { tx.Rollback(); } catch { }
                        // The exception is rethrown without logging after the rollback attempt, so
                        // callers must handle it.
                        throw;
                    }
                }
            }
        }

        public System.Collections.Generic.List<long> GetEvaluationEngagementClientIds(long evaluationID, long evaluatorID)
        {
            var ids = new System.Collections.Generic.List<long>();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEngagementClientIds", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    conn.Open();

                    using (SqlDataReader r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // NULLs, values that fail conversion, and IDs of 0 or below are
                            // skipped silently. Order follows the reader and duplicates are kept.
                            if (!r.IsDBNull(0))
                            {
                                try
                                {
                                    long id = Convert.ToInt64(r.GetValue(0), System.Globalization.CultureInfo.InvariantCulture);
                                    if (id > 0)
                                        ids.Add(id);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }

            return ids;
        }

        public DataTable GetClientTimesheetsByIds(System.Collections.Generic.IEnumerable<long> clientIds)
        {
            var ids = (clientIds ?? Enumerable.Empty<long>())
                .Where(x => x > 0)
                .Distinct()
                .ToList();

            // The two columns are declared before any query, so even the early return for no IDs
            // gives a table with the expected schema. Fill matches result columns by name and adds
            // any others it finds.
            var dt = new DataTable();
            dt.Columns.Add("ID", typeof(long));
            dt.Columns.Add("ClientTimesheet", typeof(string));

            if (ids.Count == 0)
            {
                return dt;
            }

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetClientTimesheetsByIds", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // IDs are sent as one comma-separated string: [3, 7] becomes "3,7". Filtering
                    // and de-duplication above keep zeros, negatives and repeats out of it.
                    cmd.Parameters.AddWithValue("@ClientIdsCsv", string.Join(",", ids));
                    // Here conn is the local SqlConnection, which hides the shared Connection
                    // field. Fill leaves an already-open connection open, and the using block
                    // closes it.
                    conn.Open();

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Gets the status of a specific evaluator for an evaluation.
        /// Returns the ApproveState value (0=Not Required, 1=In Progress, 2=Completed) or empty if not found.
        /// </summary>
        /// <param name="evaluationID">The evaluation ID</param>
        /// <param name="evaluatorID">The specific evaluator ID to check</param>
        /// <returns>The status string or empty if not found</returns>
        public string GetSingleEvaluatorStatus(long evaluationID, long evaluatorID)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetSingleEvaluatorStatus", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    // No row or a NULL value gives an empty string. Any other value is converted
                    // with the current culture.
                    return result != null && result != DBNull.Value ? Convert.ToString(result) ?? string.Empty : string.Empty;
                }
            }
        }

        /// <summary>
        /// All rating values and texts are sent exactly as given, with no conversion or null
        /// handling.
        /// </summary>
        public void InsertRatingEvaluators(long ratingID, long evaluatorID, long EvaluationID, string evaluatorRatingMidYear, string evaluatorRatingYearEnd, string EvaluatorRatingMidYearText, string EvaluatorRatingYearEndText, string EvaluatorName)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("InsertRatingEvaluators", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RatingID", ratingID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    cmd.Parameters.AddWithValue("@EvaluationID",EvaluationID);
                    cmd.Parameters.AddWithValue("@EvaluatorRatingMidYear", evaluatorRatingMidYear);
                    cmd.Parameters.AddWithValue("@EvaluatorRatingYearEnd", evaluatorRatingYearEnd);
                    cmd.Parameters.AddWithValue("@EvaluatorRatingMidYearText", EvaluatorRatingMidYearText);
                    cmd.Parameters.AddWithValue("@EvaluatorRatingYearEndText", EvaluatorRatingYearEndText);
                    cmd.Parameters.AddWithValue("@EvaluatorName", EvaluatorName);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public bool UpdateEvaluatorName(EmployeeEvaluation evaluation)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("UpdateEvaluatorName", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluation.EvaluationID);
                cmd.Parameters.AddWithValue("@Evaluator_Id", evaluation.Evaluator_Id);
                cmd.Parameters.AddWithValue("@EvaluatorName", evaluation.EvaluatorName);

                con.Open();
                // ExecuteNonQuery returns the number of rows affected, so true means at least one
                // row changed. If the procedure suppresses row counts it returns -1, which also
                // reads as false.
                int result = cmd.ExecuteNonQuery();

                return result > 0;
            }
        }

        /// <summary>
        /// The evaluation ID is an int here, while UpdateWorkflowStateInternal takes a long. The
        /// result follows the same rows-affected rule as UpdateEvaluatorName.
        /// </summary>
        public bool UpdateWorkflowState(int evaluationID, string workflowState)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("UpdateEvaluationWorkflowState", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", evaluationID);
                cmd.Parameters.AddWithValue("@WorkflowState", workflowState);

                con.Open();
                int result = cmd.ExecuteNonQuery();

                return result > 0;
            }
        }

        public void UpdateEmployeeEvaluationHeader(EmployeeEvaluation evaluation)
        {
            // A null evaluation or an ID of 0 or below returns silently without touching the
            // database.
            if (evaluation == null || evaluation.EvaluationID <= 0)
                return;

            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_UpdateEmployeeEvaluationHeader", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", evaluation.EvaluationID);
                    cmd.Parameters.AddWithValue("@HoursWorked", evaluation.HoursWorked);
                    cmd.Parameters.AddWithValue("@DateOfReview", evaluation.DateOfReview);
                    // Only hours, date of review and workflow state are sent. A null workflow
                    // state goes out as an empty string.
                    cmd.Parameters.AddWithValue("@WorkflowState", evaluation.WorkflowState ?? string.Empty);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public EmployeeEvaluation GetEvaluationByID(string EvaluationID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("GetEvaluationByID", con);
                cmd.CommandType = CommandType.StoredProcedure;
                // The string ID goes through Convert.ToInt32: null becomes 0 and non-numeric text
                // throws FormatException before any query runs.
                cmd.Parameters.AddWithValue("@EvaluationID", Convert.ToInt32(EvaluationID));

                con.Open();
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                       
                        // Only the first row is mapped. Employee_Id and HoursWorked fall back to 0
                        // when NULL. The three dates throw on NULL. UniqueLinkID must be text
                        // Guid.Parse accepts, and the Evaluator column must hold integer text, or
                        // the read throws.
                        return new EmployeeEvaluation
                        {
                            EvaluationID = Convert.ToInt32(rdr["EvaluationID"]),
                            EmployeeName = rdr["EmployeeName"].ToString(),
                            Employee_Id = rdr["Employee_Id"] != DBNull.Value ? Convert.ToInt64(rdr["Employee_Id"]) : 0,
                            Position = rdr["Position"].ToString(),
                            ReviewPeriod = rdr["ReviewPeriod"].ToString(),
                            FullTimeHireDate = Convert.ToDateTime(rdr["FullTimeHireDate"]),
                            LastPromotionDate = Convert.ToDateTime(rdr["LastPromotionDate"]),
                            HoursWorked = rdr["HoursWorked"] == DBNull.Value ? 0m : Convert.ToDecimal(rdr["HoursWorked"]),
                            DateOfReview = Convert.ToDateTime(rdr["DateOfReview"]),
                            Engagements = rdr["Engagements"].ToString(),
                            ChargeabilityGoal = rdr["ChargeabilityGoal"].ToString(),
                            ActualChargeability = rdr["ActualChargeability"].ToString(),
                            WorkflowState = rdr["WorkflowState"].ToString(),
                            UniqueLinkID = Guid.Parse(rdr["UniqueLinkID"].ToString()),
                            Evaluator_Id = Convert.ToInt32(rdr["Evaluator"].ToString()),
                            EvaluatorName = rdr["EvaluatorName"].ToString()

                        };
                    }
                }
            }
            // Reached when the procedure returns no row, so callers must check for null.
            return null;
        }

        public DataSet GetEmployeeEvaluations(string employeeName,DateTime? startDate, DateTime? endDate)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeEvaluations"))
                {
                    // The sentinel "0" means "all employees" and is sent as SQL NULL. Missing
                    // start and end dates are also sent as NULL.
                    cmd.Parameters.AddWithValue("@EmployeeName", employeeName == "0" ? (object)DBNull.Value : employeeName);
                    cmd.Parameters.AddWithValue("@StartDate", startDate.HasValue ? (object)startDate.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@EndDate", endDate.HasValue ? (object)endDate.Value : DBNull.Value);
                    // The command has no connection of its own. The shared Connection field
                    // executes it, and the result is read from its DSet straight afterwards.
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // Failures are logged through the inherited InsertErrorlog before the exception
                // leaves the method.
                throw ex;
            }
        }

        public DataSet GetEmployeeEvaluationsForManager(long EvaluatorID, string employeeName, DateTime? startDate, DateTime? endDate)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeEvaluationsForManager_V2"))
                {
                    // Same filters as GetEmployeeEvaluations, plus the evaluator ID, and run
                    // through the shared Connection field.
                    cmd.Parameters.AddWithValue("@EvaluatorID", EvaluatorID);
                    cmd.Parameters.AddWithValue("@EmployeeName", employeeName == "0" ? (object)DBNull.Value : employeeName);
                    cmd.Parameters.AddWithValue("@StartDate", startDate.HasValue ? (object)startDate.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@EndDate", endDate.HasValue ? (object)endDate.Value : DBNull.Value);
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
        /// Retrieves employee evaluations for a specific employee filtered by start and end dates.
        /// </summary>
        public DataSet GetSelfEmployeeEvaluations(long Employee_Id, DateTime? startDate, DateTime? endDate)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetSelfEmployeeEvaluations"))
                {
                    // Filters by employee ID rather than by name, so no "0" sentinel applies here;
                    // missing dates go out as SQL NULL.
                    cmd.Parameters.AddWithValue("@Employee_Id", Employee_Id);
                    cmd.Parameters.AddWithValue("@StartDate", startDate.HasValue ? (object)startDate.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@EndDate", endDate.HasValue ? (object)endDate.Value : DBNull.Value);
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
        /// Retrieves employee evaluations for Admins/HR - shows ALL evaluations regardless of evaluation workflow state.
        /// Uses GetEmployeeEvaluationsForAdmin stored procedure.
        /// </summary>
        public DataSet GetEmployeeEvaluationsForAdmin(string employeeName, DateTime? startDate, DateTime? endDate)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeEvaluationsForAdmin"))
                {
                    // Same parameter rules as GetEmployeeEvaluations: "0" means no name filter,
                    // and absent dates become SQL NULL.
                    cmd.Parameters.AddWithValue("@EmployeeName", employeeName == "0" ? (object)DBNull.Value : employeeName);
                    cmd.Parameters.AddWithValue("@StartDate", startDate.HasValue ? (object)startDate.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@EndDate", endDate.HasValue ? (object)endDate.Value : DBNull.Value);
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

        public DataSet GetEmployeeEvaluationReport(string EvaluationID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetReport"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The string ID is converted with Convert.ToInt32, so non-numeric text throws
                    // inside the try and is logged before it propagates.
                    cmd.Parameters.AddWithValue("@EvaluationID", Convert.ToInt32(EvaluationID));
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

        public DataTable GetEmployeeEvaluationReportMatrix(long evaluationId)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // One open connection serves all five queries. Each adapter leaves it open, so the
                // round trips reuse it, and the using block closes it at the end.
                conn.Open();

                // 1) Get evaluation header
                DataTable header = new DataTable();
                using (SqlCommand cmdH = new SqlCommand("sp_Evaluation_GetMatrixEvaluationHeader", conn))
                {
                    cmdH.CommandType = CommandType.StoredProcedure;
                    cmdH.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmdH))
                    {
                        da.Fill(header);
                    }
                }

                // With no header row, an empty table with no columns is returned; callers get
                // neither the fixed columns nor the evaluator columns.
                if (header.Rows.Count == 0)
                    return new DataTable();

                string position = Convert.ToString(header.Rows[0]["Position"]);
                // Position and Employee_Id from the header drive the next two queries. A NULL
                // Employee_Id makes Convert.ToInt32 throw.
                int employeeId = Convert.ToInt32(header.Rows[0]["Employee_Id"]);

                // 2) Get questions for that position (EMPLOYEE questions only)
                DataTable questions = new DataTable();
                using (SqlCommand cmdQ = new SqlCommand("sp_Evaluation_GetMatrixQuestions", conn))
                {
                    cmdQ.CommandType = CommandType.StoredProcedure;
                    cmdQ.Parameters.AddWithValue("@Position", position ?? string.Empty);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmdQ))
                    {
                        da.Fill(questions);
                    }
                }

                // 3) Get EmployeeEvaluationRating rows for that employee/evaluation
                DataTable empRatings = new DataTable();
                using (SqlCommand cmdE = new SqlCommand("sp_Evaluation_GetMatrixEmployeeResponses", conn))
                {
                    cmdE.CommandType = CommandType.StoredProcedure;
                    cmdE.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    cmdE.Parameters.AddWithValue("@EmployeeID", employeeId);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmdE))
                    {
                        da.Fill(empRatings);
                    }
                }

                // ✅ Build lookup once (no LINQ inside loops)
                // QuestionID -> row
                var empByQid = empRatings.AsEnumerable()
                    .GroupBy(r => Convert.ToInt32(r["QuestionID"]))
                    .ToDictionary(g => g.Key, g => g.First());

                // 4) Get evaluators + extra info (from EvaluationEvaluators)
                DataTable evaluators = new DataTable();
                using (SqlCommand cmdEv = new SqlCommand("sp_Evaluation_GetMatrixEvaluators", conn))
                {
                    cmdEv.CommandType = CommandType.StoredProcedure;
                    cmdEv.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmdEv))
                    {
                        da.Fill(evaluators);
                    }
                }

                // 5) Get evaluator ratings altogether (one SP)
                DataTable evalRatings = new DataTable();
                using (SqlCommand cmdER = new SqlCommand("sp_Evaluation_GetMatrixEvaluatorResponses", conn))
                {
                    cmdER.CommandType = CommandType.StoredProcedure;
                    cmdER.Parameters.AddWithValue("@EvaluationID", evaluationId);
                    using (SqlDataAdapter da = new SqlDataAdapter(cmdER))
                    {
                        da.Fill(evalRatings);
                    }
                }

                // ✅ Build lookup once (no LINQ inside loops)
                // Key: (EvaluatorID, QuestionID)
                var evalByKey = evalRatings.AsEnumerable()
                    .GroupBy(r => Tuple.Create(Convert.ToInt32(r["EvaluatorID"]), Convert.ToInt32(r["QuestionID"])))
                    .ToDictionary(g => g.Key, g => g.First());

                // 6) Build final output table (same shape)
                DataTable report = new DataTable();
                // These four columns always come first. The per-evaluator rating and note columns
                // follow in the order evaluators were returned.
                report.Columns.Add("Category", typeof(string));
                report.Columns.Add("Question", typeof(string));
                report.Columns.Add("EmployeeRating", typeof(string));
                report.Columns.Add("EmployeeNote", typeof(string));

                // Create per-evaluator columns
                var evsList = new System.Collections.Generic.List<Tuple<int, string, string, string>>(); // (EvalId, Name, RatingCol, NoteCol)
                foreach (DataRow ev in evaluators.Rows)
                {
                    int evId = Convert.ToInt32(ev["EvaluatorID"]);
                    string evName = Convert.ToString(ev["EvaluatorName"]) ?? string.Empty;

                    // Column names come from the evaluator's display name, so two evaluators with
                    // the same name would collide without the suffix loop below.
                    string baseRating = evName + " Rating";
                    string baseNote = evName + " Note";

                    string ratingCol = baseRating;
                    int k = 2;
                    // A clashing name gets the next free number: a second "Lead" yields "Lead
                    // Rating (2)", and a third yields "Lead Rating (3)". The note column is
                    // numbered separately by the same rule.
                    while (report.Columns.Contains(ratingCol))
                    {
                        ratingCol = baseRating + " (" + k + ")";
                        k++;
                    }

                    string noteCol = baseNote;
                    k = 2;
                    while (report.Columns.Contains(noteCol))
                    {
                        noteCol = baseNote + " (" + k + ")";
                        k++;
                    }

                    report.Columns.Add(ratingCol, typeof(string));
                    report.Columns.Add(noteCol, typeof(string));

                    evsList.Add(Tuple.Create(evId, evName, ratingCol, noteCol));
                }

                // Add question rows
                foreach (DataRow q in questions.Rows)
                {
                    int qid = Convert.ToInt32(q["QuestionID"]);
                    DataRow outRow = report.NewRow();

                    outRow["Category"] = Convert.ToString(q["Category"]);
                    outRow["Question"] = Convert.ToString(q["Question"]);

                    // When the employee has no response for a question, EmployeeRating and
                    // EmployeeNote are left unset and stay DBNull.
                    if (empByQid.TryGetValue(qid, out DataRow empRow))
                    {
                        outRow["EmployeeRating"] = Convert.ToString(empRow["RatingText"]);
                        outRow["EmployeeNote"] = Convert.ToString(empRow["Note"]);
                    }

                    foreach (var evs in evsList)
                    {
                        int evId = evs.Item1;
                        string ratingCol = evs.Item3;
                        string noteCol = evs.Item4;

                        var key = Tuple.Create(evId, qid);
                        if (evalByKey.TryGetValue(key, out DataRow evRow))
                        {
                            outRow[ratingCol] = Convert.ToString(evRow["RatingText"]);
                            outRow[noteCol] = Convert.ToString(evRow["Note"]);
                        }
                        else
                        {
                            // Missing evaluator responses are written as empty strings, unlike the
                            // employee cells, which stay DBNull, so consumers should handle both
                            // forms.
                            outRow[ratingCol] = string.Empty;
                            outRow[noteCol] = string.Empty;
                        }
                    }

                    report.Rows.Add(outRow);
                }

                return report;
            }
        }

        public DataSet GetRatingsByQuestion(string question, string employeeName, string evaluatorName, string EvaluationID)
        {
            DataSet ds = new DataSet();

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                // Only the evaluation ID is sent. The question filtering happens in memory after
                // the whole result has been loaded.
                SqlCommand cmd = new SqlCommand("GetEmployeeEvaluation", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EvaluationID", Convert.ToInt32(EvaluationID));

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(ds);
            }
            // Now filter the DataSet based on the question
            DataSet filteredDataSet = new DataSet();
            // Clone copies the schema only, so the filtered table starts empty with the same
            // columns as result table 0. At least one result set is required.
            DataTable filteredTable = ds.Tables[0].Clone(); // Clone the structure of the original table

            // Escape single quotes in the question string to prevent injection attacks
            string escapedQuestion = question.Replace("'", "''");

            // Select rows where the question matches the specified question
            DataRow[] rowsToImport = ds.Tables[0].Select($"Question = '{escapedQuestion}'");

            // Import selected rows into the filtered table
            foreach (DataRow row in rowsToImport)
            {
                // ImportRow copies values and row state into the filtered table, because a row
                // cannot belong to two tables at once.
                filteredTable.ImportRow(row);
            }

            filteredDataSet.Tables.Add(filteredTable); // Add the filtered table to the filtered DataSet
            return filteredDataSet; // Return the filtered DataSet
        }

        public List<int> GetRatingIDsByEvaluationID(int evaluationID)
        {
            var ratingIDs = new List<int>();

            string query = "GetRatingIDsByEvaluationID";
            SqlParameter[] parameters = {
        new SqlParameter("@EvaluationID", evaluationID)
    };

            // Disposing this reader also closes its connection, because the helper opens the
            // reader with CommandBehavior.CloseConnection.
            using (SqlDataReader reader = ExecuteReader(query, CommandType.StoredProcedure, parameters))
            {
                while (reader.Read())
                {
                    // The first column is parsed through its text form. NULLs and values that do
                    // not parse as int are skipped silently.
                    if (!reader.IsDBNull(0) && int.TryParse(reader[0].ToString(), out int ratingID))
                    {
                        ratingIDs.Add(ratingID);
                    }
                }
            }

            return ratingIDs;
        }



        /// <summary>
        /// Returns an open reader that owns its connection. The connection stays open until the
        /// caller disposes the reader, which is why there is no using block here. A null parameter
        /// array is allowed.
        /// </summary>
        private SqlDataReader ExecuteReader(string commandText, CommandType commandType, SqlParameter[] parameters)
        {
            var connection = new SqlConnection(connectionString);
            var command = new SqlCommand(commandText, connection)
            {
                CommandType = commandType
            };

            if (parameters != null)
            {
                command.Parameters.AddRange(parameters);
            }

            connection.Open();
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Only the update path exists: when GetExistingRating finds no row, the call does nothing.
        /// The lookup and the update use separate connections with no transaction between them.
        /// </summary>
        public void InsertOrUpdateRatingEvaluators(int ratingID, long evaluatorID, string evaluatorRatingMidYear, string evaluatorRatingYearEnd)
        {
            //Check if the rating already exists
            var existingRating = GetExistingRating(ratingID, evaluatorID);

            if (existingRating != null)
            {
                // If the rating record exists, update it
                UpdateRatingEvaluators(ratingID, evaluatorID, evaluatorRatingMidYear, evaluatorRatingYearEnd);
            }
        }

        private Rating GetExistingRating(int ratingID, long evaluatorID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("GetExistingRating", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RatingID", ratingID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new Rating
                            {
                                RatingID = (long)reader["RatingID"],
                                EvaluatorID = (long)reader["EvaluatorID"],
                                EvaluatorRatingMidYear = reader["EvaluatorRatingMidYear"] as string,
                                EvaluatorRatingYearEnd = reader["EvaluatorRatingYearEnd"] as string,
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Called only after an existing row has been found. Both rating strings are sent as given.
        /// </summary>
        private void UpdateRatingEvaluators(int ratingID, long evaluatorID, string evaluatorRatingMidYear, string evaluatorRatingYearEnd)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("UpdateRatingEvaluators", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@RatingID", ratingID);
                    cmd.Parameters.AddWithValue("@EvaluatorID", evaluatorID);
                    cmd.Parameters.AddWithValue("@EvaluatorRatingMidYear", evaluatorRatingMidYear);
                    cmd.Parameters.AddWithValue("@EvaluatorRatingYearEnd", evaluatorRatingYearEnd);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Sends the evaluator and evaluation IDs to UpdatevaluatorsStatus; no status value is
        /// passed, so the procedure decides what to set.
        /// </summary>
        public void UpdatEvaluatorsStatus(long EvaluatorID, long EvaluationID)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("UpdatevaluatorsStatus", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluatorID", EvaluatorID);
                    cmd.Parameters.AddWithValue("@EvaluationID", EvaluationID);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
        }

        public DataSet GetUsersWhoSubmittedGoals(int? goalYear = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUsersWhoSubmittedGoals"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@GoalYear", SqlDbType.Int).Value = goalYear.HasValue ? (object)goalYear.Value : DBNull.Value;
                    // The role check ignores case, so "admin" and "ADMIN" also count as Admin. It
                    // reads the session user, so a user must be set in SessionState before this
                    // runs.
                    if (!string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase))
                    {
                        // A non-admin sees only rows for which the current user is the manager,
                        // passed as a typed Int parameter.
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = SessionState._User.UserId;
                    }
                    else
                    {
                        // Admin users should see ALL users' submitted goals, including self-evaluations
                        cmd.Parameters.Add("@ManagerID", SqlDbType.Int).Value = DBNull.Value;
                    }
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception e)
            {
                InsertErrorlog(e);
                throw;
            }
        }

        public DataSet GetUsersSubmittedGoals(int? goalYear = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUsersSubmittedGoals"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@GoalYear", SqlDbType.Int).Value = goalYear.HasValue ? (object)goalYear.Value : DBNull.Value;
                    // Always filters by the current session user, whatever the role.
                    cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = SessionState._User.UserId;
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
        /// Get next goal number for a user in a year (for add-another-goal flow).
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
                    conn.GetDataSet(cmd);
                    // Any empty outcome (no DataSet, no table, no row, or NULL) starts numbering
                    // at 1. Otherwise the first cell is used, so a procedure result of 3 returns
                    // 3.
                    if (conn.DSet == null || conn.DSet.Tables.Count == 0 || conn.DSet.Tables[0].Rows.Count == 0 ||
                        conn.DSet.Tables[0].Rows[0][0] == DBNull.Value)
                        return 1;
                    return Convert.ToInt32(conn.DSet.Tables[0].Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        public void SaveEmployeeGoalEvaluation(long employeeGoalId, int managerId, int? midYearRatingId, int? yearEndRatingId, string status, int actionBy, string midYearDescription = null, string yearEndDescription = null)
        {
            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    using (SqlCommand cmd = new SqlCommand("sp_SaveEmployeeGoalEvaluation", cn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                        cmd.Parameters.AddWithValue("@ManagerId", managerId);
                        // Absent rating IDs and blank or whitespace descriptions are sent as SQL
                        // NULL. Status and action-by values are sent as given.
                        cmd.Parameters.AddWithValue("@MidYearRatingId", midYearRatingId.HasValue ? (object)midYearRatingId.Value : DBNull.Value);
                        cmd.Parameters.AddWithValue("@YearEndRatingId", yearEndRatingId.HasValue ? (object)yearEndRatingId.Value : DBNull.Value);
                        cmd.Parameters.AddWithValue("@ApprovalStatus", status);
                        cmd.Parameters.AddWithValue("@ActionBy", actionBy);
                        cmd.Parameters.AddWithValue("@MidYearDescription", string.IsNullOrWhiteSpace(midYearDescription) ? (object)DBNull.Value : midYearDescription);
                        cmd.Parameters.AddWithValue("@YearEndDescription", string.IsNullOrWhiteSpace(yearEndDescription) ? (object)DBNull.Value : yearEndDescription);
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

        public DataSet GetvaluatorManagerByUserId(int UserId, int? goalYear = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetvaluatorManagerByUserId"))
                {
                    cmd.Parameters.AddWithValue("UserId", UserId);
                    // A missing goal year is sent as SQL NULL, and the command runs through the
                    // shared Connection field.
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear.HasValue ? (object)goalYear.Value : DBNull.Value);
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

        public void SaveEvaluatorManagers(int userId, int goalYear, string managerIds)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("SaveEvaluatorManagers"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear);
                    cmd.Parameters.AddWithValue("@ManagerIds", managerIds);
                    // Runs through GetDataSet only for its side effect; DSet is not read. The
                    // manager IDs are passed as one string exactly as given.
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>Ensure evaluation records exist per assigned evaluator (call before UserRating page load).</summary>
        public void CreateEmployeeGoalEvaluations(long employeeGoalId, string approvalStatus)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_CreateEmployeeGoalEvaluations"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EmployeeGoalId", employeeGoalId);
                    cmd.Parameters.AddWithValue("@ApprovalStatus", approvalStatus);
                    // Executed for its side effect only, like SaveEvaluatorManagers; no result is
                    // read back.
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
        /// Multi-evaluator support: ensure an evaluation row exists for each specified manager id.
        ///
        /// This DOES NOT copy the employee's goal as the manager's goal (duplication is not desired).
        /// It only creates the evaluation record so the manager can open UserRating and capture
        /// their own Approve/Reject/Comments decision for the selected goal.
        ///
        /// Intended usage: after the employee submits goals, call with the evaluator ids selected
        /// on the employee side (from evaluatorManagerByUserId).
        /// </summary>
        public void EnsureEmployeeGoalEvaluations(long employeeGoalId, IEnumerable<int> managerIds, string approvalStatus, long actionBy)
        {
            if (managerIds == null)
                return;

            // Non-positive and duplicate IDs are removed, so [4, 0, 4, 9] becomes [4, 9]. An empty
            // result returns before any connection is opened.
            var ids = managerIds.Where(x => x > 0).Distinct().ToList();
            if (ids.Count == 0)
                return;

            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    // One connection, one procedure call per manager, and no transaction. If the
                    // call for the second ID fails, the first ID's row remains, and the error is
                    // logged and rethrown.
                    foreach (int managerId in ids)
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_EnsureGoalEvaluationExists", cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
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

        public void EnsureEvaluatorGoalCopies(long masterEmployeeGoalId, IEnumerable<int> evaluatorIds, string approvalStatus, long actionBy)
        {
            if (evaluatorIds == null)
                return;

            // Same filtering as EnsureEmployeeGoalEvaluations: a null sequence or no positive IDs
            // returns early without touching the database.
            var ids = evaluatorIds.Where(x => x > 0).Distinct().ToList();
            if (ids.Count == 0)
                return;

            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    foreach (int managerId in ids)
                    {
                        // Each distinct evaluator gets its own call keyed by the master goal ID.
                        // Calls are not wrapped in a transaction, so earlier ones stay applied if
                        // a later one fails.
                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_EnsureEvaluatorGoalCopy", cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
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

        public void SetEvaluatorGoalCopiesStatus(long masterEmployeeGoalId, IEnumerable<int> evaluatorIds, string approvalStatus, long actionBy)
        {
            if (evaluatorIds == null)
                return;

            // IDs are filtered and de-duplicated the same way before any connection is opened.
            var ids = evaluatorIds.Where(x => x > 0).Distinct().ToList();
            if (ids.Count == 0)
                return;

            try
            {
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    foreach (int managerId in ids)
                    {
                        using (SqlCommand cmd = new SqlCommand("sp_Evaluation_SetEvaluatorGoalCopyStatus", cn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@MasterEmployeeGoalId", masterEmployeeGoalId);
                            cmd.Parameters.AddWithValue("@ManagerId", managerId);
                            // A null status is sent as SQL NULL, which is not the same as an empty
                            // string for the procedure.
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

        public DataTable GetEmployeeGoals(int userId, int goalYear)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetEmployeeGoals"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear);
                    conn.GetDataSet(cmd);
                    // Returns the first table when one exists, or a new empty table, so callers
                    // never receive null.
                    if (conn.DSet != null && conn.DSet.Tables.Count > 0)
                        return conn.DSet.Tables[0];
                    return new DataTable();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        public DataSet GetEmployeeGoalRatingsForUser(int userId, int? goalYear = null, int? goalNo = null, int? managerId = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetEmployeeGoalRatingsForUser"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    // Each optional filter absent from the call is sent as SQL NULL.
                    cmd.Parameters.AddWithValue("@GoalYear", goalYear.HasValue ? (object)goalYear.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@GoalNo", goalNo.HasValue ? (object)goalNo.Value : DBNull.Value);
                    cmd.Parameters.AddWithValue("@ManagerId", managerId.HasValue ? (object)managerId.Value : DBNull.Value);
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
    }
}
