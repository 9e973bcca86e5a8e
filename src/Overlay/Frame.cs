using System;
using System.Collections.Generic;

namespace Overlay
{
    /// <summary>
    /// One frame sequence of a sprite set: the frame ids in play order, and for merged frames the
    /// frame ids listed per part position.
    /// </summary>
    public class Frame
    {
        private readonly List<uint> ids = new List<uint>();
        private readonly Dictionary<int, List<uint>> positions = new Dictionary<int, List<uint>>();
        private uint[] idArray = Array.Empty<uint>();

        public void AddId(uint id)
        {
            ids.Add(id);
            idArray = ids.ToArray();
        }

        public void AddFrameId(int position, uint id)
        {
            if (!positions.TryGetValue(position, out List<uint> list))
            {
                list = new List<uint>();
                positions[position] = list;
            }
            list.Add(id);
        }

        /// <summary>The frame ids in play order. The array is shared; callers must not change it.</summary>
        public uint[] GetIds()
        {
            return idArray;
        }

        public int GetFrameCount(int position)
        {
            return positions.TryGetValue(position, out List<uint> list) ? list.Count : 0;
        }

        public uint[] GetFrameIds(int position)
        {
            return positions.TryGetValue(position, out List<uint> list) ? list.ToArray() : Array.Empty<uint>();
        }
    }
}
