namespace ElreDor.Classes
{
    /// <summary>
    /// One folder entry in a list; only IndentName carries display indentation.
    /// </summary>
    public class FolderItem
    {
        public string Name { get; set; }          // folder/subfolder name (clean)
        public string RelativePath { get; set; }  // relative path for href (used by header only)
        public string IndentName { get; set; }    // display string with indentation
    }
}
