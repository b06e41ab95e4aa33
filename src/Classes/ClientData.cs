namespace ElreDor.Classes
{
    /// <summary>
    /// One point of the admin dashboard's clients-by-year chart.
    /// </summary>
    public class ClientData
    {
        public string Year { get; set; }
        public int Count { get; set; }
    }
}
