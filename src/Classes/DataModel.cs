namespace ElreDor.Classes
{
    /// <summary>Imported with <c>using static</c> by the expense claim detail page; it holds no members.</summary>
    public static class DataModel
    {
    }
}

namespace ElreDor.Classes.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace ElreDor.Backoffice
{
    internal static class NamespaceMarker
    {
    }
}
