using System.Collections.Generic;

namespace Overlay
{
    /// <summary>
    /// A tile set read by ResourceLoader.GetTileSet: the frames of each set index, in file order.
    /// </summary>
    public class SpriteSheet
    {
        private readonly Dictionary<uint, List<RgbBitmap>> frames = new Dictionary<uint, List<RgbBitmap>>();

        /// <summary>Appends a frame to set <paramref name="a"/>.</summary>
        public void AddFrame(uint a, RgbBitmap b)
        {
            if (!frames.TryGetValue(a, out List<RgbBitmap> list))
            {
                list = new List<RgbBitmap>();
                frames[a] = list;
            }
            list.Add(b);
        }

        /// <summary>Frame <paramref name="b"/> of set <paramref name="a"/>.</summary>
        public RgbBitmap GetFrame(uint a, int b)
        {
            return frames[a][b];
        }
    }
}
