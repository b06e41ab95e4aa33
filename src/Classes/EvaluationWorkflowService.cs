using System;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// Mid Year / Year End pairing of one employee's evaluations for a year: which record the
    /// employee opens, the Mid Year evaluators' status, and forwarding to another evaluator.
    /// </summary>
    public class EvaluationWorkflowService : ErrorLog
    {
        string connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Adds the evaluator to the employee's Mid Year (and Year End) evaluation of the year,
        /// copying the employee's answers for that evaluator.
        /// </summary>
        public void ForwardToEvaluator(long employeeId, int year, long evaluatorId)
        {
            new EvaluationUser().AssignEvaluatorWithResponseCloning(employeeId, year, evaluatorId);
        }

        public EvaluationCycleSnapshot GetCycleSnapshot(long employeeId, int year)
        {
            EvaluationCycleSnapshot snapshot = new EvaluationCycleSnapshot();
            try
            {
                long midYearEvaluationId = GetEvaluationIdForPeriod(employeeId, "Mid Year", year);
                if (midYearEvaluationId <= 0)
                {
                    return snapshot;
                }

                snapshot.MidYearEvaluation = new EvaluationCycleEvaluation { EvaluationId = midYearEvaluationId };
                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("GetEvaluationEvaluators", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EvaluationID", (int)midYearEvaluationId);
                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        int statusOrdinal = reader.GetOrdinal("Status");
                        while (reader.Read())
                        {
                            snapshot.MidYearEvaluators.Add(new EvaluationCycleEvaluator
                            {
                                Status = reader.IsDBNull(statusOrdinal) ? string.Empty : Convert.ToString(reader.GetValue(statusOrdinal))
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
            }
            return snapshot;
        }

        /// <summary>
        /// The Year End record once every Mid Year evaluator has completed and it exists, else the
        /// Mid Year record; 0 when the employee has none for the year.
        /// </summary>
        public long ResolveEmployeeViewEvaluationId(long employeeId, int year)
        {
            EvaluationCycleSnapshot snapshot = GetCycleSnapshot(employeeId, year);
            if (snapshot.MidYearEvaluation == null)
            {
                return GetEvaluationIdForPeriod(employeeId, "Year End", year);
            }

            bool midCompleted = snapshot.MidYearEvaluators.Count > 0
                && snapshot.MidYearEvaluators.TrueForAll(e => string.Equals(e.Status, "Completed", StringComparison.OrdinalIgnoreCase));
            if (midCompleted)
            {
                long yearEndEvaluationId = GetEvaluationIdForPeriod(employeeId, "Year End", year);
                if (yearEndEvaluationId > 0)
                {
                    return yearEndEvaluationId;
                }
            }
            return snapshot.MidYearEvaluation.EvaluationId;
        }

        private long GetEvaluationIdForPeriod(long employeeId, string reviewPeriod, int year)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Evaluation_GetEvaluationIdForPeriod", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@EmployeeID", employeeId);
                cmd.Parameters.AddWithValue("@ReviewPeriod", reviewPeriod);
                cmd.Parameters.AddWithValue("@Year", year);
                con.Open();
                object obj = cmd.ExecuteScalar();
                return obj == null || obj == DBNull.Value ? 0 : Convert.ToInt64(obj);
            }
        }
    }
}
