using System.Collections.Generic;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// A sprite index as ResourceLoader.LoadEntryIndex reads it: each entry, keyed by its start
    /// index, names the sheet (FrameCount) and the image in it (Duration).
    /// </summary>
    public class CachedBitmap
    {
        private readonly Dictionary<uint, SpriteSource> sources = new Dictionary<uint, SpriteSource>();

        public void SetSource(uint index, SpriteSource source)
        {
            sources[index] = source;
        }

        public bool Contains(uint index)
        {
            return sources.ContainsKey(index);
        }

        /// <summary>The entry stored under index, or null.</summary>
        public SpriteSource GetSource(uint index)
        {
            return sources.TryGetValue(index, out SpriteSource source) ? source : null;
        }

        /// <summary>The indexes of all entries, in the order they were read.</summary>
        public IEnumerable<uint> Tiles()
        {
            return sources.Keys;
        }

        /// <summary>
        /// Readies the image of one entry for drawing: its sheet is read into
        /// ResourceLoader.StreetMapsById (where the board looks for it) and the image decoded. A
        /// missing sheet is kept as null, as the board keeps it.
        /// </summary>
        public void PaintTile(uint index)
        {
            SpriteSource source = GetSource(index);
            if (source == null)
            {
                return;
            }
            if (!ResourceLoader.StreetMapsById.TryGetValue(source.FrameCount, out SpriteSheet2 sheet))
            {
                sheet = ResourceLoader.LoadStreetMap($"{ResourceLoader.DataFolder}{StringTable.GetString670()}{source.FrameCount.ToString(StringTable.GetString430())}{StringTable.GetString607()}", 0u);
                ResourceLoader.StreetMapsById[source.FrameCount] = sheet;
            }
            sheet?.GetImage(source.Duration);
        }
    }
}
