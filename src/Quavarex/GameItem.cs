using System;
using App.Strings;

namespace Quavarex
{
    /// <summary>
    /// One inventory item, keyed by <see cref="num"/> in OverlayForm.GameItems. An id equal to
    /// StringTable.GetString31() marks an empty slot.
    /// </summary>
    public class GameItem : ICloneable
    {
        public string id = StringTable.GetString31();
        public int num;
        public string name = StringTable.GetString31();
        public string state = StringTable.GetString31();
        public int type;
        public int cnt;
        public int wear;
        public bool merge;
        public string fileName = StringTable.GetString31();
        public int fileNum;
        public bool happycity;
        public int idx;
        public int idxs;
        public string detail = StringTable.GetString31();
        public string description = StringTable.GetString31();
        public long price;
        public int hp;
        public int exp;
        public long bn;
        public int hit;
        public int fuel;
        public int quality;
        public int qualityMax;
        public int repair;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
