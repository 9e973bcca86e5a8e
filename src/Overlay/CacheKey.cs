namespace Overlay
{
    /// <summary>The key type of the main window's cacheEntries (and its LRU order list); nothing reads into it.</summary>
    public class CacheKey
    {
    }
}
