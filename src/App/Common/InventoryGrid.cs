/*
 * Shows a 6-column by 5-row grid of 30 ItemSlot controls and fills them from the shared
 * OverlayForm.GameItems dictionary. InitializeComponent builds and places the slots, and the
 * constructor then collects them in slot order into _presetSlots, which the lookup and highlight
 * methods search. Refresh stamps slot numbers, loads each slot's item by its number as a long key,
 * and hands the slots the Owner panel. It then redraws them and restores the selection highlight.
 * Owner and selectedIndex are public fields that callers set before calling Refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Overlay;
using App.Strings;


namespace App.Common
{
    public class InventoryGrid : UserControl
    {
        /// <summary>
        /// Holds the 30 slots in order 0 to 29, so list position equals slot number once SlotNumber
        /// has been assigned by the Load handler or Refresh.
        /// </summary>
        private List<ItemSlot> _presetSlots;
        /// <summary>
        /// Copied into every slot's InfoPanel on each Refresh, so a change here reaches the slots
        /// only at the next Refresh.
        /// </summary>
        public InfoPanel Owner;
        /// <summary>
        /// Nothing in this class assigns it, so it stays null and Dispose goes straight to the base
        /// class.
        /// </summary>
        private IContainer _components = null;
        private ItemSlot _slot0, _slot1, _slot2, _slot3, _slot4, _slot5, _slot6, _slot7;
        private ItemSlot _slot8, _slot9, _slot10, _slot11, _slot12, _slot13, _slot14, _slot15, _slot16, _slot17;
        private ItemSlot _slot18, _slot19, _slot20, _slot21, _slot22, _slot23, _slot24, _slot25, _slot26, _slot27;
        private ItemSlot _slot28;
        private ItemSlot _slot29;
        /// <summary>
        /// Read only by Refresh; -1 matches no SlotNumber from 0 to 29, so Refresh then updates no
        /// info text and clears every highlight.
        /// </summary>
        public int selectedIndex = -1;

        public InventoryGrid()
        {
            // Must run first: the slot fields are null until InitializeComponent creates them, and
            // the loop below would throw on a null slot.
            InitializeComponent();
            _presetSlots = new List<ItemSlot> { _slot0, _slot1, _slot2, _slot3, _slot4, _slot5, _slot6, _slot7, _slot8, _slot9, _slot10, _slot11, _slot12, _slot13, _slot14, _slot15, _slot16, _slot17, _slot18, _slot19, _slot20, _slot21, _slot22, _slot23, _slot24, _slot25, _slot26, _slot27, _slot28, _slot29 };
            // Gives each slot a back-reference to this grid.
            foreach (var slot in _presetSlots) slot.Container = this;
        }


        /// <summary>
        /// Returns the slot numbered index, else the first empty slot, else slot 0. For example,
        /// index 40 with slots 0 to 2 filled and slot 3 empty returns slot 3. Matching by number
        /// depends on SlotNumber having been set by the Load handler or Refresh.
        /// </summary>
        public ItemSlot FindSlot(int index)
        {
            if (_presetSlots == null) return null;
            foreach (var slot in _presetSlots)
                if (slot != null && slot.SlotNumber == index) return slot;
            // A slot counts as empty when it has no item or the item's id is null or empty.
            foreach (var slot in _presetSlots)
                if (slot != null && (slot.Item == null || string.IsNullOrEmpty(slot.Item.id)))
                    return slot;
            // Last fallback when every slot is full, so the result is null only if the list is
            // empty.
            return _presetSlots.Count > 0 ? _presetSlots[0] : null;
        }

        /// <summary>
        /// Uses the same emptiness test as FindSlot but returns null when the grid is full instead
        /// of falling back to slot 0.
        /// </summary>
        public ItemSlot FindEmptySlot()
        {
            if (_presetSlots == null) return null;
            foreach (var slot in _presetSlots)
                if (slot != null && (slot.Item == null || string.IsNullOrEmpty(slot.Item.id)))
                    return slot;
            return null;
        }

        /// <summary>
        /// The parameter hides the field of the same name, so this call does not change the stored
        /// selection. It turns on the highlight of every slot whose number matches and turns it off
        /// on all others. It does not check for a null list, unlike the two lookups.
        /// </summary>
        public void SelectIndex(int selectedIndex)
        {
            foreach (var slot in _presetSlots)
                slot.SetHighlight(slot.SlotNumber == selectedIndex);
        }
        /// <summary>
        /// Hides Control.Refresh rather than overriding it, so this version runs only through a
        /// reference typed as InventoryGrid. The steps run in order: numbers, items, panel, redraw,
        /// info text, highlight. Any exception ends the update silently, and slots past the failing
        /// step keep their earlier state.
        /// </summary>
        public new void Refresh()
        {
            try
            {
                // Reassigned on every refresh so that number-based matching works even if the Load
                // event has not fired yet.
                _slot0.SlotNumber = 0; _slot1.SlotNumber = 1; _slot2.SlotNumber = 2; _slot3.SlotNumber = 3; _slot4.SlotNumber = 4;
                _slot5.SlotNumber = 5; _slot6.SlotNumber = 6; _slot7.SlotNumber = 7; _slot8.SlotNumber = 8; _slot9.SlotNumber = 9;
                _slot10.SlotNumber = 10; _slot11.SlotNumber = 11; _slot12.SlotNumber = 12; _slot13.SlotNumber = 13; _slot14.SlotNumber = 14;
                _slot15.SlotNumber = 15; _slot16.SlotNumber = 16; _slot17.SlotNumber = 17; _slot18.SlotNumber = 18; _slot19.SlotNumber = 19;
                _slot20.SlotNumber = 20; _slot21.SlotNumber = 21; _slot22.SlotNumber = 22; _slot23.SlotNumber = 23; _slot24.SlotNumber = 24;
                _slot25.SlotNumber = 25; _slot26.SlotNumber = 26; _slot27.SlotNumber = 27; _slot28.SlotNumber = 28; _slot29.SlotNumber = 29;

                // Keys are longs equal to the slot number. When a key is missing, TryGetValue
                // yields the default value, so a slot whose entry was removed is cleared rather
                // than keeping its old item.
                OverlayForm.GameItems.TryGetValue(0L, out var game0); _slot0.Item = game0;
                OverlayForm.GameItems.TryGetValue(1L, out var game1); _slot1.Item = game1;
                OverlayForm.GameItems.TryGetValue(2L, out var game2); _slot2.Item = game2;
                OverlayForm.GameItems.TryGetValue(3L, out var game3); _slot3.Item = game3;
                OverlayForm.GameItems.TryGetValue(4L, out var game4); _slot4.Item = game4;
                OverlayForm.GameItems.TryGetValue(5L, out var game5); _slot5.Item = game5;
                OverlayForm.GameItems.TryGetValue(6L, out var game6); _slot6.Item = game6;
                OverlayForm.GameItems.TryGetValue(7L, out var game7); _slot7.Item = game7;
                OverlayForm.GameItems.TryGetValue(8L, out var game8); _slot8.Item = game8;
                OverlayForm.GameItems.TryGetValue(9L, out var game9); _slot9.Item = game9;
                OverlayForm.GameItems.TryGetValue(10L, out var game10); _slot10.Item = game10;
                OverlayForm.GameItems.TryGetValue(11L, out var game11); _slot11.Item = game11;
                OverlayForm.GameItems.TryGetValue(12L, out var game12); _slot12.Item = game12;
                OverlayForm.GameItems.TryGetValue(13L, out var game13); _slot13.Item = game13;
                OverlayForm.GameItems.TryGetValue(14L, out var game14); _slot14.Item = game14;
                OverlayForm.GameItems.TryGetValue(15L, out var game15); _slot15.Item = game15;
                OverlayForm.GameItems.TryGetValue(16L, out var game16); _slot16.Item = game16;
                OverlayForm.GameItems.TryGetValue(17L, out var game17); _slot17.Item = game17;
                OverlayForm.GameItems.TryGetValue(18L, out var game18); _slot18.Item = game18;
                OverlayForm.GameItems.TryGetValue(19L, out var game19); _slot19.Item = game19;
                OverlayForm.GameItems.TryGetValue(20L, out var game20); _slot20.Item = game20;
                OverlayForm.GameItems.TryGetValue(21L, out var game21); _slot21.Item = game21;
                OverlayForm.GameItems.TryGetValue(22L, out var game22); _slot22.Item = game22;
                OverlayForm.GameItems.TryGetValue(23L, out var game23); _slot23.Item = game23;
                OverlayForm.GameItems.TryGetValue(24L, out var game24); _slot24.Item = game24;
                OverlayForm.GameItems.TryGetValue(25L, out var game25); _slot25.Item = game25;
                OverlayForm.GameItems.TryGetValue(26L, out var game26); _slot26.Item = game26;
                OverlayForm.GameItems.TryGetValue(27L, out var game27); _slot27.Item = game27;
                OverlayForm.GameItems.TryGetValue(28L, out var game28); _slot28.Item = game28;
                OverlayForm.GameItems.TryGetValue(29L, out var game29); _slot29.Item = game29;

                // Set before RefreshSlot and UpdateInfoText below, so both see the current Owner.
                _slot0.InfoPanel = Owner;
                _slot1.InfoPanel = Owner;
                _slot2.InfoPanel = Owner;
                _slot3.InfoPanel = Owner;
                _slot4.InfoPanel = Owner;
                _slot5.InfoPanel = Owner;
                _slot6.InfoPanel = Owner;
                _slot7.InfoPanel = Owner;
                _slot8.InfoPanel = Owner;
                _slot9.InfoPanel = Owner;
                _slot10.InfoPanel = Owner;
                _slot11.InfoPanel = Owner;
                _slot12.InfoPanel = Owner;
                _slot13.InfoPanel = Owner;
                _slot14.InfoPanel = Owner;
                _slot15.InfoPanel = Owner;
                _slot16.InfoPanel = Owner;
                _slot17.InfoPanel = Owner;
                _slot18.InfoPanel = Owner;
                _slot19.InfoPanel = Owner;
                _slot20.InfoPanel = Owner;
                _slot21.InfoPanel = Owner;
                _slot22.InfoPanel = Owner;
                _slot23.InfoPanel = Owner;
                _slot24.InfoPanel = Owner;
                _slot25.InfoPanel = Owner;
                _slot26.InfoPanel = Owner;
                _slot27.InfoPanel = Owner;
                _slot28.InfoPanel = Owner;
                _slot29.InfoPanel = Owner;

                // Runs after Item and InfoPanel are assigned, so each slot redraws from the values
                // just loaded.
                _slot0.RefreshSlot();
                _slot1.RefreshSlot();
                _slot2.RefreshSlot();
                _slot3.RefreshSlot();
                _slot4.RefreshSlot();
                _slot5.RefreshSlot();
                _slot6.RefreshSlot();
                _slot7.RefreshSlot();
                _slot8.RefreshSlot();
                _slot9.RefreshSlot();
                _slot10.RefreshSlot();
                _slot11.RefreshSlot();
                _slot12.RefreshSlot();
                _slot13.RefreshSlot();
                _slot14.RefreshSlot();
                _slot15.RefreshSlot();
                _slot16.RefreshSlot();
                _slot17.RefreshSlot();
                _slot18.RefreshSlot();
                _slot19.RefreshSlot();
                _slot20.RefreshSlot();
                _slot21.RefreshSlot();
                _slot22.RefreshSlot();
                _slot23.RefreshSlot();
                _slot24.RefreshSlot();
                _slot25.RefreshSlot();
                _slot26.RefreshSlot();
                _slot27.RefreshSlot();
                _slot28.RefreshSlot();
                _slot29.RefreshSlot();

                // Only the slot whose number equals selectedIndex updates its info text; -1 or any
                // value above 29 updates none.
                if (selectedIndex == 0) _slot0.UpdateInfoText();
                if (selectedIndex == 1) _slot1.UpdateInfoText();
                if (selectedIndex == 2) _slot2.UpdateInfoText();
                if (selectedIndex == 3) _slot3.UpdateInfoText();
                if (selectedIndex == 4) _slot4.UpdateInfoText();
                if (selectedIndex == 5) _slot5.UpdateInfoText();
                if (selectedIndex == 6) _slot6.UpdateInfoText();
                if (selectedIndex == 7) _slot7.UpdateInfoText();
                if (selectedIndex == 8) _slot8.UpdateInfoText();
                if (selectedIndex == 9) _slot9.UpdateInfoText();
                if (selectedIndex == 10) _slot10.UpdateInfoText();
                if (selectedIndex == 11) _slot11.UpdateInfoText();
                if (selectedIndex == 12) _slot12.UpdateInfoText();
                if (selectedIndex == 13) _slot13.UpdateInfoText();
                if (selectedIndex == 14) _slot14.UpdateInfoText();
                if (selectedIndex == 15) _slot15.UpdateInfoText();
                if (selectedIndex == 16) _slot16.UpdateInfoText();
                if (selectedIndex == 17) _slot17.UpdateInfoText();
                if (selectedIndex == 18) _slot18.UpdateInfoText();
                if (selectedIndex == 19) _slot19.UpdateInfoText();
                if (selectedIndex == 20) _slot20.UpdateInfoText();
                if (selectedIndex == 21) _slot21.UpdateInfoText();
                if (selectedIndex == 22) _slot22.UpdateInfoText();
                if (selectedIndex == 23) _slot23.UpdateInfoText();
                if (selectedIndex == 24) _slot24.UpdateInfoText();
                if (selectedIndex == 25) _slot25.UpdateInfoText();
                if (selectedIndex == 26) _slot26.UpdateInfoText();
                if (selectedIndex == 27) _slot27.UpdateInfoText();
                if (selectedIndex == 28) _slot28.UpdateInfoText();
                if (selectedIndex == 29) _slot29.UpdateInfoText();

                // This applies highlighting for the selection kept across the refresh.
                SelectIndex(selectedIndex);
            }
            catch { }
        }




        /// <summary>
        /// Numbers the slots 0 to 29 when the control first loads; Refresh repeats the same
        /// assignments.
        /// </summary>
        private void InventoryGrid_Load(object sender, EventArgs e)
        {
            _slot0.SlotNumber = 0;
            _slot1.SlotNumber = 1;
            _slot2.SlotNumber = 2;
            _slot3.SlotNumber = 3;
            _slot4.SlotNumber = 4;
            _slot5.SlotNumber = 5;
            _slot6.SlotNumber = 6;
            _slot7.SlotNumber = 7;
            _slot8.SlotNumber = 8;
            _slot9.SlotNumber = 9;
            _slot10.SlotNumber = 10;
            _slot11.SlotNumber = 11;
            _slot12.SlotNumber = 12;
            _slot13.SlotNumber = 13;
            _slot14.SlotNumber = 14;
            _slot15.SlotNumber = 15;
            _slot16.SlotNumber = 16;
            _slot17.SlotNumber = 17;
            _slot18.SlotNumber = 18;
            _slot19.SlotNumber = 19;
            _slot20.SlotNumber = 20;
            _slot21.SlotNumber = 21;
            _slot22.SlotNumber = 22;
            _slot23.SlotNumber = 23;
            _slot24.SlotNumber = 24;
            _slot25.SlotNumber = 25;
            _slot26.SlotNumber = 26;
            _slot27.SlotNumber = 27;
            _slot28.SlotNumber = 28;
            _slot29.SlotNumber = 29;
        }

        /// <summary>
        /// Releases _components when disposing and always passes the call on to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (_components != null)) _components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the 30 slots and lays them out on a 42-pixel pitch: x = 3 + 42 × column and y =
        /// 3 + 42 × row, with six per row. For example, slot 8 is column 2, row 1, giving (87, 45).
        /// Each slot is a 36-pixel black square with drag-and-drop enabled, and control names come
        /// from StringTable calls. The grid is 254 by 213 pixels, and layout is suspended until
        /// every slot is added. The Load handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this._slot0 = new ItemSlot();
            this._slot1 = new ItemSlot();
            this._slot2 = new ItemSlot();
            this._slot3 = new ItemSlot();
            this._slot4 = new ItemSlot();
            this._slot5 = new ItemSlot();
            this._slot6 = new ItemSlot();
            this._slot7 = new ItemSlot();
            this._slot8 = new ItemSlot();
            this._slot9 = new ItemSlot();
            this._slot10 = new ItemSlot();
            this._slot11 = new ItemSlot();
            this._slot12 = new ItemSlot();
            this._slot13 = new ItemSlot();
            this._slot14 = new ItemSlot();
            this._slot15 = new ItemSlot();
            this._slot16 = new ItemSlot();
            this._slot17 = new ItemSlot();
            this._slot18 = new ItemSlot();
            this._slot19 = new ItemSlot();
            this._slot20 = new ItemSlot();
            this._slot21 = new ItemSlot();
            this._slot22 = new ItemSlot();
            this._slot23 = new ItemSlot();
            this._slot24 = new ItemSlot();
            this._slot25 = new ItemSlot();
            this._slot26 = new ItemSlot();
            this._slot27 = new ItemSlot();
            this._slot28 = new ItemSlot();
            this._slot29 = new ItemSlot();
            this.SuspendLayout();
            // 
            // _slot0
            // 
            this._slot0.AllowDrop = true;
            this._slot0.BackColor = System.Drawing.Color.Black;
            this._slot0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot0.Location = new System.Drawing.Point(3, 3);
            this._slot0.Name = StringTable.lan();
            this._slot0.Size = new System.Drawing.Size(36, 36);
            this._slot0.TabIndex = 0;
            // 
            // _slot1
            // 
            this._slot1.AllowDrop = true;
            this._slot1.BackColor = System.Drawing.Color.Black;
            this._slot1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot1.Location = new System.Drawing.Point(45, 3);
            this._slot1.Name = StringTable.lao();
            this._slot1.Size = new System.Drawing.Size(36, 36);
            this._slot1.TabIndex = 1;
            // 
            // _slot2
            // 
            this._slot2.AllowDrop = true;
            this._slot2.BackColor = System.Drawing.Color.Black;
            this._slot2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot2.Location = new System.Drawing.Point(87, 3);
            this._slot2.Name = StringTable.lap();
            this._slot2.Size = new System.Drawing.Size(36, 36);
            this._slot2.TabIndex = 2;
            // 
            // _slot3
            // 
            this._slot3.AllowDrop = true;
            this._slot3.BackColor = System.Drawing.Color.Black;
            this._slot3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot3.Location = new System.Drawing.Point(129, 3);
            this._slot3.Name = StringTable.laq();
            this._slot3.Size = new System.Drawing.Size(36, 36);
            this._slot3.TabIndex = 3;
            // 
            // _slot4
            // 
            this._slot4.AllowDrop = true;
            this._slot4.BackColor = System.Drawing.Color.Black;
            this._slot4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot4.Location = new System.Drawing.Point(171, 3);
            this._slot4.Name = StringTable.lar();
            this._slot4.Size = new System.Drawing.Size(36, 36);
            this._slot4.TabIndex = 4;
            // 
            // _slot5
            // 
            this._slot5.AllowDrop = true;
            this._slot5.BackColor = System.Drawing.Color.Black;
            this._slot5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot5.Location = new System.Drawing.Point(213, 3);
            this._slot5.Name = StringTable.las();
            this._slot5.Size = new System.Drawing.Size(36, 36);
            this._slot5.TabIndex = 5;
            // 
            // _slot6
            // 
            this._slot6.AllowDrop = true;
            this._slot6.BackColor = System.Drawing.Color.Black;
            this._slot6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot6.Location = new System.Drawing.Point(3, 45);
            this._slot6.Name = StringTable.lat();
            this._slot6.Size = new System.Drawing.Size(36, 36);
            this._slot6.TabIndex = 6;
            // 
            // _slot7
            // 
            this._slot7.AllowDrop = true;
            this._slot7.BackColor = System.Drawing.Color.Black;
            this._slot7.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot7.Location = new System.Drawing.Point(45, 45);
            this._slot7.Name = StringTable.lau();
            this._slot7.Size = new System.Drawing.Size(36, 36);
            this._slot7.TabIndex = 7;
            // 
            // _slot8
            // 
            this._slot8.AllowDrop = true;
            this._slot8.BackColor = System.Drawing.Color.Black;
            this._slot8.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot8.Location = new System.Drawing.Point(87, 45);
            this._slot8.Name = StringTable.lav();
            this._slot8.Size = new System.Drawing.Size(36, 36);
            this._slot8.TabIndex = 8;
            // 
            // _slot9
            // 
            this._slot9.AllowDrop = true;
            this._slot9.BackColor = System.Drawing.Color.Black;
            this._slot9.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot9.Location = new System.Drawing.Point(129, 45);
            this._slot9.Name = StringTable.law();
            this._slot9.Size = new System.Drawing.Size(36, 36);
            this._slot9.TabIndex = 8;
            // 
            // _slot10
            // 
            this._slot10.AllowDrop = true;
            this._slot10.BackColor = System.Drawing.Color.Black;
            this._slot10.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot10.Location = new System.Drawing.Point(171, 45);
            this._slot10.Name = StringTable.lax();
            this._slot10.Size = new System.Drawing.Size(36, 36);
            this._slot10.TabIndex = 9;
            // 
            // _slot11
            // 
            this._slot11.AllowDrop = true;
            this._slot11.BackColor = System.Drawing.Color.Black;
            this._slot11.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot11.Location = new System.Drawing.Point(213, 45);
            this._slot11.Name = StringTable.lay();
            this._slot11.Size = new System.Drawing.Size(36, 36);
            this._slot11.TabIndex = 10;
            // 
            // _slot12
            // 
            this._slot12.AllowDrop = true;
            this._slot12.BackColor = System.Drawing.Color.Black;
            this._slot12.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot12.Location = new System.Drawing.Point(3, 87);
            this._slot12.Name = StringTable.laz();
            this._slot12.Size = new System.Drawing.Size(36, 36);
            this._slot12.TabIndex = 11;
            // 
            // _slot13
            // 
            this._slot13.AllowDrop = true;
            this._slot13.BackColor = System.Drawing.Color.Black;
            this._slot13.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot13.Location = new System.Drawing.Point(45, 87);
            this._slot13.Name = StringTable.lba();
            this._slot13.Size = new System.Drawing.Size(36, 36);
            this._slot13.TabIndex = 12;
            // 
            // _slot14
            // 
            this._slot14.AllowDrop = true;
            this._slot14.BackColor = System.Drawing.Color.Black;
            this._slot14.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot14.Location = new System.Drawing.Point(87, 87);
            this._slot14.Name = StringTable.lbb();
            this._slot14.Size = new System.Drawing.Size(36, 36);
            this._slot14.TabIndex = 13;
            // 
            // _slot15
            // 
            this._slot15.AllowDrop = true;
            this._slot15.BackColor = System.Drawing.Color.Black;
            this._slot15.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot15.Location = new System.Drawing.Point(129, 87);
            this._slot15.Name = StringTable.lbc();
            this._slot15.Size = new System.Drawing.Size(36, 36);
            this._slot15.TabIndex = 14;
            // 
            // _slot16
            // 
            this._slot16.AllowDrop = true;
            this._slot16.BackColor = System.Drawing.Color.Black;
            this._slot16.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot16.Location = new System.Drawing.Point(171, 87);
            this._slot16.Name = StringTable.lbd();
            this._slot16.Size = new System.Drawing.Size(36, 36);
            this._slot16.TabIndex = 15;
            // 
            // _slot17
            // 
            this._slot17.AllowDrop = true;
            this._slot17.BackColor = System.Drawing.Color.Black;
            this._slot17.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot17.Location = new System.Drawing.Point(213, 87);
            this._slot17.Name = StringTable.lbe();
            this._slot17.Size = new System.Drawing.Size(36, 36);
            this._slot17.TabIndex = 16;
            // 
            // _slot18
            // 
            this._slot18.AllowDrop = true;
            this._slot18.BackColor = System.Drawing.Color.Black;
            this._slot18.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot18.Location = new System.Drawing.Point(3, 129);
            this._slot18.Name = StringTable.lbf();
            this._slot18.Size = new System.Drawing.Size(36, 36);
            this._slot18.TabIndex = 17;
            // 
            // _slot19
            // 
            this._slot19.AllowDrop = true;
            this._slot19.BackColor = System.Drawing.Color.Black;
            this._slot19.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot19.Location = new System.Drawing.Point(45, 129);
            this._slot19.Name = StringTable.lbg();
            this._slot19.Size = new System.Drawing.Size(36, 36);
            this._slot19.TabIndex = 18;
            // 
            // _slot20
            // 
            this._slot20.AllowDrop = true;
            this._slot20.BackColor = System.Drawing.Color.Black;
            this._slot20.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot20.Location = new System.Drawing.Point(87, 129);
            this._slot20.Name = StringTable.lbh();
            this._slot20.Size = new System.Drawing.Size(36, 36);
            this._slot20.TabIndex = 19;
            // 
            // _slot21
            // 
            this._slot21.AllowDrop = true;
            this._slot21.BackColor = System.Drawing.Color.Black;
            this._slot21.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot21.Location = new System.Drawing.Point(129, 129);
            this._slot21.Name = StringTable.lbi();
            this._slot21.Size = new System.Drawing.Size(36, 36);
            this._slot21.TabIndex = 20;
            // 
            // _slot22
            // 
            this._slot22.AllowDrop = true;
            this._slot22.BackColor = System.Drawing.Color.Black;
            this._slot22.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot22.Location = new System.Drawing.Point(171, 129);
            this._slot22.Name = StringTable.lbj();
            this._slot22.Size = new System.Drawing.Size(36, 36);
            this._slot22.TabIndex = 21;
            // 
            // _slot23
            // 
            this._slot23.AllowDrop = true;
            this._slot23.BackColor = System.Drawing.Color.Black;
            this._slot23.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot23.Location = new System.Drawing.Point(213, 129);
            this._slot23.Name = StringTable.lbk();
            this._slot23.Size = new System.Drawing.Size(36, 36);
            this._slot23.TabIndex = 22;
            // 
            // _slot24
            // 
            this._slot24.AllowDrop = true;
            this._slot24.BackColor = System.Drawing.Color.Black;
            this._slot24.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot24.Location = new System.Drawing.Point(3, 171);
            this._slot24.Name = StringTable.lbl();
            this._slot24.Size = new System.Drawing.Size(36, 36);
            this._slot24.TabIndex = 28;
            // 
            // _slot25
            // 
            this._slot25.AllowDrop = true;
            this._slot25.BackColor = System.Drawing.Color.Black;
            this._slot25.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot25.Location = new System.Drawing.Point(45, 171);
            this._slot25.Name = StringTable.lbm();
            this._slot25.Size = new System.Drawing.Size(36, 36);
            this._slot25.TabIndex = 27;
            // 
            // _slot26
            // 
            this._slot26.AllowDrop = true;
            this._slot26.BackColor = System.Drawing.Color.Black;
            this._slot26.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot26.Location = new System.Drawing.Point(87, 171);
            this._slot26.Name = StringTable.lbn();
            this._slot26.Size = new System.Drawing.Size(36, 36);
            this._slot26.TabIndex = 26;
            // 
            // _slot27
            // 
            this._slot27.AllowDrop = true;
            this._slot27.BackColor = System.Drawing.Color.Black;
            this._slot27.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot27.Location = new System.Drawing.Point(129, 171);
            this._slot27.Name = StringTable.lbo();
            this._slot27.Size = new System.Drawing.Size(36, 36);
            this._slot27.TabIndex = 25;
            // 
            // _slot28
            // 
            this._slot28.AllowDrop = true;
            this._slot28.BackColor = System.Drawing.Color.Black;
            this._slot28.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot28.Location = new System.Drawing.Point(171, 171);
            this._slot28.Name = StringTable.lbp();
            this._slot28.Size = new System.Drawing.Size(36, 36);
            this._slot28.TabIndex = 24;
            // 
            // _slot29
            // 
            this._slot29.AllowDrop = true;
            this._slot29.BackColor = System.Drawing.Color.Black;
            this._slot29.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._slot29.Location = new System.Drawing.Point(213, 171);
            this._slot29.Name = StringTable.lbq();
            this._slot29.Size = new System.Drawing.Size(36, 36);
            this._slot29.TabIndex = 23;
            // 
            // InventoryGrid
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._slot24);
            this.Controls.Add(this._slot25);
            this.Controls.Add(this._slot26);
            this.Controls.Add(this._slot27);
            this.Controls.Add(this._slot28);
            this.Controls.Add(this._slot29);
            this.Controls.Add(this._slot23);
            this.Controls.Add(this._slot22);
            this.Controls.Add(this._slot21);
            this.Controls.Add(this._slot20);
            this.Controls.Add(this._slot19);
            this.Controls.Add(this._slot18);
            this.Controls.Add(this._slot17);
            this.Controls.Add(this._slot16);
            this.Controls.Add(this._slot15);
            this.Controls.Add(this._slot14);
            this.Controls.Add(this._slot13);
            this.Controls.Add(this._slot12);
            this.Controls.Add(this._slot11);
            this.Controls.Add(this._slot10);
            this.Controls.Add(this._slot9);
            this.Controls.Add(this._slot8);
            this.Controls.Add(this._slot7);
            this.Controls.Add(this._slot6);
            this.Controls.Add(this._slot5);
            this.Controls.Add(this._slot4);
            this.Controls.Add(this._slot3);
            this.Controls.Add(this._slot2);
            this.Controls.Add(this._slot1);
            this.Controls.Add(this._slot0);
            this.Name = StringTable.lbr();
            this.Size = new System.Drawing.Size(254, 213);
            this.Load += new System.EventHandler(this.InventoryGrid_Load);
            this.ResumeLayout(false);

        }
    }
}
