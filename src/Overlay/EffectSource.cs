namespace Overlay
{
    /// <summary>
    /// A clickable map cell on the board: its top-left corner in board pixels (relative to the
    /// first visible tile) and its size.
    /// </summary>
    public class EffectSource
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;

        public EffectSource(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public bool HitTest(int x, int y)
        {
            return x >= Left && x < Left + Width && y >= Top && y < Top + Height;
        }
    }
}
