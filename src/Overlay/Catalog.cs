namespace Overlay
{
    /// <summary>
    /// The maps behind ResourceLoader.MapLoader, by map name. The map last asked for is read from
    /// the data folder once (LoadTileMap also refills OverlayForm.PixelRows with its rows) and kept
    /// until another name is asked for; a map that cannot be read is kept as null, so the frame
    /// loop does not read the file again on every frame.
    /// </summary>
    public class Catalog
    {
        private string loadedName;
        private TileGrid loadedGrid;

        public bool Contains(string name)
        {
            return Load(name) != null;
        }

        public TileGrid Load(string name)
        {
            if (name != loadedName)
            {
                loadedGrid = ResourceLoader.LoadTileMap(ResourceLoader.DataFolder + name);
                loadedName = name;
            }
            return loadedGrid;
        }
    }
}
