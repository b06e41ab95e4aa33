namespace ElreDor.Classes
{
    /// <summary>
    /// One state tax form with its due dates; dates are kept as strings.
    /// </summary>
    public class FormDetail
    {
        public string FormType { get; set; }
        public string FormName { get; set; }
        public string DueDates { get; set; }
        public string NewDueDates { get; set; }
        public string ExtendedDueDates { get; set; }
        public string ExtendedMonth { get; set; }
        public string ExtensionDueDate { get; set; }
    }
}
