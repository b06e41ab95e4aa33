namespace ElreDor.Classes
{
    /// <summary>
    /// An evaluator's mid-year and year-end rating of one stored rating row.
    /// </summary>
    public class Rating
    {
        public long RatingID { get; set; }
        public long EvaluatorID { get; set; }
        public string EvaluatorRatingMidYear { get; set; }
        public string EvaluatorRatingYearEnd { get; set; }
    }
}
