namespace Quavarex
{
    /// <summary>Tint of one part slot of a <see cref="GameObject"/>.</summary>
    public class ItemColorTable
    {
        public int r;
        public int g;
        public int b;
    }
}
