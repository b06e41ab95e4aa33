namespace ElreDor.Classes
{
    /// <summary>
    /// One employee's share of a trend point.
    /// </summary>
    public class DashboardTrendEmployee
    {
        public string Name { get; set; }
        public decimal Value { get; set; }
    }
}
