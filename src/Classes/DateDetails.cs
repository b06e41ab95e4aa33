/*
 * Carries due date and extended due date strings, plus an optional extended month.
 */
namespace ElreDor.Classes
{
    public class DateDetails
    {
        public string DueDate { get; set; }
        public string ExtendedDueDate { get; set; }
        public int? ExtendedMonth { get; set; }
    }
}
