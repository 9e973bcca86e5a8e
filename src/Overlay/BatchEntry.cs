namespace Overlay
{
    /// <summary>
    /// Cache key of one layer bitmap: kind, sheet path, sheet and image, the cut rectangle, the
    /// tint (blue, green, red; -1 for none) and the colour variant. Equal fields give equal keys.
    /// </summary>
    public readonly record struct BatchEntry(int Kind, string Path, uint Sheet, uint Image, int Left, int Top, int Width, int Height, int TintBlue, int TintGreen, int TintRed, int ColorVariant);
}
