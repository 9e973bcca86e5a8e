/*
 * Shows a five-slot dialog over a picture. Confirming or closing the dialog clears every slot,
 * sends an encoded two-entry message through the overlay's ValidateAsync and hides the form
 * instead of disposing it. On load, InitializeSlots gives each slot mode 2, a source index from 0
 * to 4 and permission to place, then refreshes it. GetSlots returns the slots in that same index
 * order. Closing also resets item states and refreshes the settings form's candidate list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Quavarex;
using Overlay;
namespace Dialogs
{

    public class ResellForm : BaseForm
    {
        private IContainer components;
        public Label messageLabel;
        public Button confirmButton;
        private ItemSlot slot1;
        private ItemSlot slot2;
        private ItemSlot slot3;
        private ItemSlot slot4;
        private ItemSlot slot5;
        private PictureBox resellBoxPicture;

        public ResellForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        public void OnConfirmClick(object sender, EventArgs e)
        {
            this.slot1.Item = null;
            this.slot2.Item = null;
            this.slot3.Item = null;
            this.slot4.Item = null;
            this.slot5.Item = null;
            // This message differs from the one sent on closing only in the value under the first
            // key.
            var message = new Dictionary<string, string>
            {
        [StringTable.GetString426()] = StringTable.nhl(),
        [StringTable.lzm()] = StringTable.kkg()
            };

            // The call's result is not kept, so the form hides straight after it.
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(message));
            this.Visible = false;
        }

        public void ResetSlots()
        {
            this.slot1.Item = null;
            this.slot2.Item = null;
            this.slot3.Item = null;
            this.slot4.Item = null;
            this.slot5.Item = null;
        }

        /// <summary>
        /// A new array is built on each call, in the same order as the SourceId values 0 to 4.
        /// </summary>
        public ItemSlot[] GetSlots()
        {
            return new ItemSlot[5]
            {
        this.slot1,
        this.slot2,
        this.slot3,
        this.slot4,
        this.slot5
            };
        }

        /// <summary>
        /// Load fires only on the first show, so showing the hidden form again does not rerun this.
        /// RefreshSlot is called after all three settings are in place.
        /// </summary>
        public void InitializeSlots()
        {
            this.slot1.Mode = 2;
            this.slot2.Mode = 2;
            this.slot3.Mode = 2;
            this.slot4.Mode = 2;
            this.slot5.Mode = 2;
            this.slot1.SourceId = 0;
            this.slot2.SourceId = 1;
            this.slot3.SourceId = 2;
            this.slot4.SourceId = 3;
            this.slot5.SourceId = 4;
            this.slot1.AllowPlace = true;
            this.slot2.AllowPlace = true;
            this.slot3.AllowPlace = true;
            this.slot4.AllowPlace = true;
            this.slot5.AllowPlace = true;
            this.slot1.RefreshSlot();
            this.slot2.RefreshSlot();
            this.slot3.RefreshSlot();
            this.slot4.RefreshSlot();
            this.slot5.RefreshSlot();
        }

        /// <summary>
        /// A user's close is cancelled and the form is only hidden, so the same instance and its
        /// slots survive to be shown again. Items not already in the excluded state get their state
        /// reset, the overlay is told the dialog closed, and the settings form is notified.
        /// </summary>
        public void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            foreach (KeyValuePair<long, GameItem> item in OverlayForm.GameItems)
            {
                if (item.Value.state != StringTable.GetString53())
                {
                    item.Value.state = StringTable.GetString31();
                }
            }

            this.slot1.Item = null;
            this.slot2.Item = null;
            this.slot3.Item = null;
            this.slot4.Item = null;
            this.slot5.Item = null;
            var message = new Dictionary<string, string>
            {
        [StringTable.GetString426()] = StringTable.nhm(),
        [StringTable.lzm()] = StringTable.kkg()
            };

            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(message));
            OverlayForm.GetSettingsForm().Candidates.Refresh();
            this.Visible = false;
            // Only a user's close is cancelled. Any other close reason lets the form close after
            // the same cleanup and message.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            this.InitializeSlots();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.messageLabel = new Label();
            this.confirmButton = new Button();
            this.slot1 = new ItemSlot();
            this.slot2 = new ItemSlot();
            this.slot3 = new ItemSlot();
            this.slot4 = new ItemSlot();
            this.slot5 = new ItemSlot();
            this.resellBoxPicture = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)this.resellBoxPicture).BeginInit();
            SuspendLayout();
            this.messageLabel.AutoSize = true;
            this.messageLabel.ForeColor = System.Drawing.Color.White;
            this.messageLabel.Location = new System.Drawing.Point(27, 235);
            this.messageLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.messageLabel.Name = StringTable.mck();
            this.messageLabel.Size = new System.Drawing.Size(0, 15);
            this.messageLabel.TabIndex = 5;
            this.confirmButton.BackColor = System.Drawing.Color.White;
            this.confirmButton.ForeColor = System.Drawing.Color.Black;
            this.confirmButton.Location = new System.Drawing.Point(148, 229);
            this.confirmButton.Margin = new System.Windows.Forms.Padding(2);
            this.confirmButton.Name = StringTable.GetString130();
            this.confirmButton.Size = new System.Drawing.Size(73, 20);
            this.confirmButton.TabIndex = 6;
            this.confirmButton.Text = StringTable.nhn();
            this.confirmButton.UseVisualStyleBackColor = false;
            this.confirmButton.Click += new EventHandler(OnConfirmClick);
            this.slot1.AllowDrop = true;
            this.slot1.BackColor = System.Drawing.Color.Black;
            this.slot1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.slot1.Location = new System.Drawing.Point(17, 180);
            this.slot1.Name = StringTable.lan();
            this.slot1.Size = new System.Drawing.Size(36, 36);
            this.slot1.TabIndex = 7;
            this.slot2.AllowDrop = true;
            this.slot2.BackColor = System.Drawing.Color.Black;
            this.slot2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.slot2.Location = new System.Drawing.Point(59, 180);
            this.slot2.Name = StringTable.lao();
            this.slot2.Size = new System.Drawing.Size(36, 36);
            this.slot2.TabIndex = 8;
            this.slot3.AllowDrop = true;
            this.slot3.BackColor = System.Drawing.Color.Black;
            this.slot3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.slot3.Location = new System.Drawing.Point(101, 180);
            this.slot3.Name = StringTable.lap();
            this.slot3.Size = new System.Drawing.Size(36, 36);
            this.slot3.TabIndex = 9;
            this.slot4.AllowDrop = true;
            this.slot4.BackColor = System.Drawing.Color.Black;
            this.slot4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.slot4.Location = new System.Drawing.Point(143, 180);
            this.slot4.Name = StringTable.laq();
            this.slot4.Size = new System.Drawing.Size(36, 36);
            this.slot4.TabIndex = 10;
            this.slot5.AllowDrop = true;
            this.slot5.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.slot5.BackColor = System.Drawing.Color.Black;
            this.slot5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.slot5.Location = new System.Drawing.Point(185, 180);
            this.slot5.Name = StringTable.lar();
            this.slot5.Size = new System.Drawing.Size(36, 36);
            this.slot5.TabIndex = 11;
            this.resellBoxPicture.Image = global::Quavarex.Properties.Resources.resellBox;
            this.resellBoxPicture.Location = new System.Drawing.Point(17, -9);
            this.resellBoxPicture.Name = StringTable.mjv();
            this.resellBoxPicture.Size = new System.Drawing.Size(213, 182);
            this.resellBoxPicture.TabIndex = 12;
            this.resellBoxPicture.TabStop = false;
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            BackColor = System.Drawing.Color.FromArgb(23, 59, 21);
            ClientSize = new System.Drawing.Size(240, 265);
            Controls.Add(this.slot5);
            Controls.Add(this.slot4);
            Controls.Add(this.slot3);
            Controls.Add(this.slot2);
            Controls.Add(this.slot1);
            Controls.Add(this.confirmButton);
            Controls.Add(this.messageLabel);
            Controls.Add(this.resellBoxPicture);
            Margin = new System.Windows.Forms.Padding(2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.nho();
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = StringTable.nhp();
            TopMost = true;
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(OnFormClosing);
            Load += new EventHandler(OnFormLoad);
            ((System.ComponentModel.ISupportInitialize)this.resellBoxPicture).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
