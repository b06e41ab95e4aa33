using System.Collections.Generic;

namespace ElreDor.Classes
{
    /// <summary>
    /// One day of an admin dashboard trend chart, with the employees behind its value.
    /// </summary>
    public class DashboardTrendPoint
    {
        public string Label { get; set; }
        public decimal Value { get; set; }
        public List<DashboardTrendEmployee> Employees { get; set; }
    }
}
