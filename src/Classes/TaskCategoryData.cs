namespace ElreDor.Classes
{
    /// <summary>
    /// One slice of the user dashboard's task-category donut.
    /// </summary>
    public class TaskCategoryData
    {
        public string Category { get; set; }
        public int Count { get; set; }
    }
}
