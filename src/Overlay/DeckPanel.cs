using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using Quavarex;

namespace Overlay
{
    /// <summary>
    /// The window of a game item that holds other items: one deck slot (ItemSlot mode 6) per place,
    /// filled from the items by slot number. OverlayForm.OpenGameItemWindow shows it and keeps it in
    /// OverlayForm.GameItemWindows under its key; a new item list for that key reloads it through ShowItems.
    /// </summary>
    public class DeckPanel : BaseForm
    {
        /// <summary>The slots, index = slot number.</summary>
        public ItemSlot[] Slots;

        /// <summary>The key in OverlayForm.GameItemWindows, sent with every move in or out of this window.</summary>
        public string Key;

        /// <summary>Id of the item whose window this is.</summary>
        public string ItemId;

        /// <summary>The items shown, by slot number.</summary>
        public Dictionary<int, GameItem> Items = new Dictionary<int, GameItem>();

        public DeckPanel(string key, string itemId, string caption, Dictionary<int, GameItem> items, int count)
        {
            Key = key;
            ItemId = itemId;
            Slots = new ItemSlot[count];
            SuspendLayout();
            // Five slots of 44 pixels to a row, 8 pixels apart, as in the other slot windows.
            for (int i = 0; i < count; i++)
            {
                ItemSlot slot = new ItemSlot();
                slot.AllowDrop = true;
                slot.BackColor = Color.FromArgb(30, 30, 30);
                slot.BorderStyle = BorderStyle.FixedSingle;
                slot.Location = new Point(12 + i % 5 * 52, 12 + i / 5 * 52);
                slot.Size = new Size(44, 44);
                slot.SlotNumber = i;
                slot.Mode = 6;
                Slots[i] = slot;
                Controls.Add(slot);
            }
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(24 + 5 * 52 - 8, 24 + (count + 4) / 5 * 52 - 8);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = caption;
            ResumeLayout(false);
            WindowDarkMode.ApplyDarkMode(this);
            ShowItems(items);
        }

        /// <summary>
        /// Shows the items: each slot takes the item stored under its number, or none.
        /// </summary>
        public void ShowItems(Dictionary<int, GameItem> items)
        {
            Items = items;
            foreach (ItemSlot slot in Slots)
            {
                slot.Item = Items.TryGetValue(slot.SlotNumber, out GameItem item) ? item : null;
                slot.RefreshSlot();
            }
        }
    }
}
