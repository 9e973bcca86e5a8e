namespace Overlay
{
    /// <summary>
    /// What one tile-map pass draws: the map cells and the column and row where the visible range
    /// ends (exclusive).
    /// </summary>
    public struct DrawArgs
    {
        public Tile[,] Cells;
        public int MaxColumn;
        public int MaxRow;
    }
}
