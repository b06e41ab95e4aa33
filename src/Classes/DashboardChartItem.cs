namespace ElreDor.Classes
{
    /// <summary>
    /// One bar or slice of an admin dashboard chart.
    /// </summary>
    public class DashboardChartItem
    {
        public string Label { get; set; }
        public decimal Value { get; set; }
    }
}
