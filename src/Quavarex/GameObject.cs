using System.Collections.Generic;

namespace Quavarex
{
    /// <summary>
    /// One object on the map (player, character, item, NPC), keyed by <see cref="no"/> in
    /// OverlayForm.GameObjectMap(). Tile position OX/OY, view position DX/DY, pixel offsets
    /// PX/PY, walk state (S = step, T = target, V = last sent position) and the 15 part slots
    /// (preorder frame variant, itemColor tint, itemColord tint on/off).
    /// </summary>
    public class GameObject
    {
        public long no;
        public long handle;
        public string type;
        public string name;
        public int level;
        public string itemFilename;
        public int idx;
        public int idxs;
        public int defaultAni;
        public int animationCount;
        public int drawtype;
        public int colorVariant;
        public float scale;
        public bool happycity;
        public bool isBot;
        public int OX;
        public int OY;
        public bool hX;
        public int DX;
        public int DY;
        public int PX;
        public int PY;
        public int RY;
        public int EY;
        public int EOY;
        public int SortY;
        public int SX;
        public int SY;
        public int TX;
        public int TY;
        public bool tHalfX;
        public int VX;
        public int VY;
        public int speed;
        public double moveBudget;
        public int ClickEvent;
        public string saleId;
        public string Chat;
        public string ChatImage;
        public int ChatTime;
        public int[] chatColor;
        public string TypingText;
        public int TypingTime;
        public int[] preorder = new int[15];
        public Dictionary<int, ItemColorTable> itemColor = new Dictionary<int, ItemColorTable>();
        public bool[] itemColord = new bool[15];

        public GameObject()
        {
            for (int i = 0; i < 15; i++)
            {
                itemColor[i] = new ItemColorTable();
            }
        }

        /// <summary>
        /// Screen depth: DY rows of 32 pixels plus PY, the order in which chat bubbles and
        /// objects are stacked.
        /// </summary>
        public int Y => DY * 32 + PY;
    }
}
