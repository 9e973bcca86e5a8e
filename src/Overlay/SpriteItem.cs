namespace Overlay
{
    /// <summary>
    /// Cache key of one object sprite bitmap: kind, owner number, frame, layer, width and image
    /// index. Equal fields give equal keys.
    /// </summary>
    public readonly record struct SpriteItem(int Kind, long Owner, uint Frame, long Layer, long Width, uint Image);
}
