namespace Overlay
{
    /// <summary>The item type of the main window's textItems list, which nothing reads into.</summary>
    public class LogEntry
    {
    }
}
