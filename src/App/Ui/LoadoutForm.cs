/*
 * Defines a topmost dialog with one item slot, a preview control, a repair label and a save
 * button. Reset prepares the slot and refreshes the label. The button builds a JSON object from a
 * template string, adding entries for each used preview position. It saves that JSON under the
 * slot item's num, then closes. Closing clears the slot, may update that item's state in
 * OverlayForm.GameItems and refreshes the settings form's candidates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text.Json;
using System.Collections.Generic;
using App.Common;
using App.Strings;
using Overlay;
using Quavarex;

namespace App.Ui
{
    public class LoadoutForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;


        public GamePreviewControl Slots;

        private Button button1;
        private ItemSlot item;
        private Label lblRepair;

        public LoadoutForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }


        /// <summary>
        /// Returns a new one-element array that refers to the form's own slot control.
        /// </summary>
        public ItemSlot[] GetSlots()
        {
            return new ItemSlot[] { item };
        }

        /// <summary>
        /// Configures the slot (mode 5, no source, placement allowed) and redraws it before the
        /// label reads its item.
        /// </summary>
        public void Reset()
        {
            item.Mode = 5;
            item.SourceId = 0;
            item.AllowPlace = true;
            item.RefreshSlot();

            // 修理度を表示
            RefreshRepairLabel();
        }

        /// <summary>
        /// 修理度表示を更新
        /// </summary>
        public void RefreshRepairLabel()
        {
            var gameItem = item?.Item;
            // A missing item or an empty id counts as no item: only the text changes and the
            // previous colour stays.
            if (gameItem == null || string.IsNullOrEmpty(gameItem.id))
            {
                lblRepair.Text = StringTable.GetString31();
                return;
            }

            lblRepair.Text = $"{StringTable.mgg()}{gameItem.repair}{StringTable.mgh()}";
            // A repair value of zero or below is shown in OrangeRed.
            lblRepair.ForeColor = gameItem.repair > 0 ? Color.White : Color.OrangeRed;
        }

        /// <summary>
        /// A user's close is cancelled and the form only hidden, so the same instance and its
        /// controls are reused on the next show.
        /// </summary>
        private void setc_Close(object sender, FormClosingEventArgs e)
        {
            if (item.Item != null)
            {
                // The item's state is overwritten unless it already holds one particular table
                // string.
                if (OverlayForm.GameItems[item.Item.num].state != StringTable.GetString53())
                {
                    OverlayForm.GameItems[item.Item.num].state = StringTable.GetString31();
                }
            }
            item.Item = null;
            OverlayForm.GetSettingsForm().Candidates.Refresh();
            this.Visible = false;
            // Any other close reason lets the close go ahead once this clean-up has run.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void button1_Click(object sender, EventArgs e)
        {

            // Add throws if a generated key already exists in this template.
            Dictionary<string, object> jsonObj = JsonSerializer.Deserialize<Dictionary<string, object>>(StringTable.mgi());

            string json_Str = StringTable.GetString31();

            // Checks indices 0–14 and skips any zero entry. With preorder {3,0,7,…}, four keys
            // each are written for indices 0 and 2.
            for (int i = 0; i < 15; i++)
            {
                if (Slots.CurrentObject.preorder[i] != 0)
                {
                    jsonObj.Add(StringTable.GetString114() + i.ToString() + StringTable.GetString115(), Slots.CurrentObject.preorder[i].ToString());
                    jsonObj.Add(StringTable.GetString116() + i.ToString() + StringTable.GetString115(), Slots.CurrentObject.itemColor[i].r.ToString());
                    jsonObj.Add(StringTable.GetString117() + i.ToString() + StringTable.GetString115(), Slots.CurrentObject.itemColor[i].g.ToString());
                    jsonObj.Add(StringTable.GetString118() + i.ToString() + StringTable.GetString115(), Slots.CurrentObject.itemColor[i].b.ToString());
                }
            }

            json_Str = System.Text.Json.JsonSerializer.Serialize(jsonObj);

            // The loadout is saved only when a slot item is present; the form closes either way.
            if (item.Item != null)
                GameActions.SaveLoadout(item.Item.num, json_Str);
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Slots = new GamePreviewControl();
            button1 = new System.Windows.Forms.Button();
            item = new ItemSlot();
            lblRepair = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // Slots
            // 
            Slots.Location = new Point(12, 56);
            Slots.Name = StringTable.mgj();
            Slots.Size = new Size(212, 315);
            Slots.TabIndex = 8;
            // 
            // button1
            // 
            button1.BackColor = Color.FromArgb(70, 70, 70);
            button1.FlatAppearance.BorderSize = 0;
            button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            button1.ForeColor = System.Drawing.Color.White;
            button1.Location = new Point(86, 348);
            button1.Name = StringTable.GetString130();
            button1.Size = new Size(75, 23);
            button1.TabIndex = 10;
            button1.Text = StringTable.liv();
            button1.Cursor = System.Windows.Forms.Cursors.Hand;
            button1.Click += new EventHandler(button1_Click);
            // 
            // item
            // 
            item.AllowDrop = true;
            item.BackColor = System.Drawing.Color.Black;
            item.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            item.Location = new Point(100, 12);
            item.Name = StringTable.lan();
            item.Size = new Size(36, 36);
            item.TabIndex = 11;
            // 
            // lblRepair
            // 
            lblRepair.AutoSize = false;
            lblRepair.ForeColor = Color.White;
            lblRepair.BackColor = Color.Transparent;
            lblRepair.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            lblRepair.Location = new Point(12, 26);
            lblRepair.Size = new Size(82, 22);
            lblRepair.Name = StringTable.mgk();
            lblRepair.Font = new Font(StringTable.GetString101(), 9F);
            lblRepair.Text = StringTable.GetString31();
            // 
            // LoadoutForm
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            ClientSize = new Size(235, 383);
            Controls.Add(lblRepair);
            Controls.Add(item);
            Controls.Add(button1);
            Controls.Add(Slots);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.mgl();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.liv();
            TopMost = true;
            FormClosing += new FormClosingEventHandler(setc_Close);
            ResumeLayout(false);
        }
    }
}
