using System.Collections.Generic;

namespace Overlay
{
    /// <summary>
    /// A bank of sprite sets as ResourceLoader.LoadImageSet reads them. Each set id holds its part
    /// records and its frame sequences. A part's Width is the frame it belongs to and its Height
    /// the slot (layer) it fills in that frame.
    /// </summary>
    public class AudioBank
    {
        private readonly Dictionary<uint, List<SpriteData>> parts = new Dictionary<uint, List<SpriteData>>();
        private readonly Dictionary<(uint, uint), List<SpriteData>> partsByFrame = new Dictionary<(uint, uint), List<SpriteData>>();
        private readonly Dictionary<uint, List<Frame>> frames = new Dictionary<uint, List<Frame>>();

        public void AddPart(uint setId, SpriteData part)
        {
            if (!parts.TryGetValue(setId, out List<SpriteData> list))
            {
                list = new List<SpriteData>();
                parts[setId] = list;
            }
            list.Add(part);
            if (!partsByFrame.TryGetValue((setId, part.Width), out List<SpriteData> frameParts))
            {
                frameParts = new List<SpriteData>();
                partsByFrame[(setId, part.Width)] = frameParts;
            }
            frameParts.Add(part);
        }

        public void AddFrame(uint setId, Frame frame)
        {
            if (!frames.TryGetValue(setId, out List<Frame> list))
            {
                list = new List<Frame>();
                frames[setId] = list;
            }
            list.Add(frame);
        }

        public bool Contains(uint setId)
        {
            return parts.ContainsKey(setId);
        }

        /// <summary>All part records of a set in file order, or null for an unknown set.</summary>
        public List<SpriteData> GetParts(uint setId)
        {
            return parts.TryGetValue(setId, out List<SpriteData> list) ? list : null;
        }

        /// <summary>The index-th part record of a set, or null when there is none.</summary>
        public SpriteData GetPart(uint setId, int index)
        {
            List<SpriteData> list = GetParts(setId);
            return list != null && index >= 0 && index < list.Count ? list[index] : null;
        }

        /// <summary>The frame sequences (animations) of a set, or null for an unknown set.</summary>
        public List<Frame> GetFrames(uint setId)
        {
            return frames.TryGetValue(setId, out List<Frame> list) ? list : null;
        }

        /// <summary>The parts drawn for one frame of a set, one per slot, or null.</summary>
        public List<SpriteData> GetSprites(uint setId, uint frameId)
        {
            return partsByFrame.TryGetValue((setId, frameId), out List<SpriteData> list) ? list : null;
        }
    }
}
