/*
 * Carries one evaluation header as plain settable properties with no logic.
 */
using System;

namespace ElreDor.Classes
{
    /// <summary>
    /// Header of one evaluation (one employee, one review period), as read by GetEvaluationByID and
    /// written by InsertEmployeeEvaluation.
    /// </summary>
    public class EmployeeEvaluation
    {
        /// <summary>
        /// The id types differ: the evaluation and evaluator ids are int, while the employee id is
        /// long.
        /// </summary>
        public int EvaluationID { get; set; }
        public string EmployeeName { get; set; }
        public long Employee_Id { get; set; }
        public string Position { get; set; }
        public string ReviewPeriod { get; set; }
        /// <summary>
        /// The three dates are non-nullable DateTime values, so an unset date reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime FullTimeHireDate { get; set; }
        public DateTime LastPromotionDate { get; set; }
        public DateTime DateOfReview { get; set; }
        public decimal HoursWorked { get; set; }
        public string Engagements { get; set; }
        public string ChargeabilityGoal { get; set; }
        public string ActualChargeability { get; set; }
        public string WorkflowState { get; set; }
        /// <summary>
        /// An unset link id reads as Guid.Empty.
        /// </summary>
        public Guid UniqueLinkID { get; set; }
        public int Evaluator_Id { get; set; }
        public string EvaluatorName { get; set; }
    }
}
