namespace Overlay
{
    /// <summary>The value type of the main window's cacheEntries; nothing reads into it.</summary>
    public class CacheEntry
    {
    }
}
