using System.Collections.Concurrent;

namespace Overlay
{
    /// <summary>
    /// One sprite sheet file as ResourceLoader.LoadStreetMap reads it. Images are decoded on first
    /// use with ResourceLoader.DecodeFrame and kept.
    /// </summary>
    public class SpriteSheet2
    {
        private byte[] data;
        private uint[] frameOffsets;
        private uint kind;
        private string name;
        private readonly ConcurrentDictionary<uint, PixelImage> images = new ConcurrentDictionary<uint, PixelImage>();

        public void SetData(byte[] data, uint[] frameOffsets, uint kind, string name)
        {
            this.data = data;
            this.frameOffsets = frameOffsets;
            this.kind = kind;
            this.name = name;
            images.Clear();
        }

        /// <summary>An offset of 0 marks a frame with no data, so it counts as no image.</summary>
        public bool HasImage(uint index)
        {
            return frameOffsets != null && index < frameOffsets.Length && frameOffsets[index] != 0;
        }

        public PixelImage GetImage(uint index)
        {
            if (!HasImage(index))
            {
                return null;
            }
            return images.GetOrAdd(index, i => ResourceLoader.DecodeFrame(data, frameOffsets, (int)i, kind, name));
        }
    }
}
