namespace ElreDor.Classes
{
    /// <summary>
    /// One question's rating on the older evaluation form, written by InsertEmployeeEvaluationRating.
    /// </summary>
    public class EmployeeEvaluationRating
    {
        public int EvaluationID { get; set; }
        public string Position { get; set; }
        public string Category { get; set; }
        public string Question { get; set; }
        public string EmployeeRatingText { get; set; }
        public string EmployeeRating { get; set; }
        public long EvaluatorID { get; set; }
        public string Evaluator { get; set; }
        public string ReviewPeriod { get; set; }
        public string Note { get; set; }
    }
}
