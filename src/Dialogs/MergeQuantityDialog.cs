/*
 * Asks the user for an amount to move from one game item onto another and passes it to
 * GameActions.MergeItems. The caller sets FirstItemId and SecondItemId before showing the form. On
 * Shown, the box is prefilled from OverlayForm.GameItems. Pressing Enter in the box runs the same
 * check as the button. That check rejects amounts outside 1 to 20 and, when both items are
 * mergeable, any amount above the source count or one that would push the target past 20. Success
 * and user closes both hide the form, so one instance is reused.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    public class MergeQuantityDialog: BaseForm
    {
        /// <summary>
        /// Keys into OverlayForm.GameItems, read on Shown and on confirm; the first key is indexed
        /// directly there, so it must exist.
        /// </summary>
        public int FirstItemId;
        public int SecondItemId;
        private IContainer components;
        private Panel contentPanel;
        private Label titleLabel;
        private Label hintLabel;
        public TextBox QuantityBox;
        private Button confirmButton;

        public MergeQuantityDialog()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
            base.Shown += MergeQuantityDialog_Shown;
        }

        private void MergeQuantityDialog_Shown(object sender, EventArgs e)
        {
            Quavarex.GameItem item;
            // The box is prefilled only when the source is found with a count of at least one;
            // otherwise it keeps its current text, such as the value reset in FormClosing.
            if (OverlayForm.GameItems.TryGetValue(FirstItemId, out item) && item.cnt > 0)
            {
                QuantityBox.Text = item.cnt.ToString();
                QuantityBox.SelectAll();
            }
        }

        private void QuantityBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                e.Handled = true;
                ConfirmButton_Click(sender, e);
                return;
            }
            // Only digits and Backspace reach the box; every other typed character is swallowed.
            if (!char.IsDigit(e.KeyChar) && e.KeyChar != Convert.ToChar(Keys.Back))
            {
                e.Handled = true;
            }
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            int quantity;
            // Empty text or 0 returns here silently, and 25 returns at the next check, also with
            // no message.
            if (!int.TryParse(QuantityBox.Text, out quantity) || quantity < 1)
                return;
            if (int.Parse(QuantityBox.Text) > 20)
                return;
            // Stack-count checks apply only when both items are mergeable; otherwise the amount
            // goes through after the range check alone. A move into an empty slot has no second
            // item in GameItems.
            if (OverlayForm.GameItems[FirstItemId].merge && OverlayForm.GameItems.TryGetValue(SecondItemId, out Quavarex.GameItem target) && target.merge)
            {
                // With 5 in the source, asking for 7 stops here; with 15 in the target, adding 6
                // gives 21 and stops at the next check.
                if (OverlayForm.GameItems[FirstItemId].cnt < int.Parse(QuantityBox.Text))
                {
                    MessageDialog.ShowMessage(StringTable.GetString2539(), StringTable.GetString529());
                    return;
                }
                if (20 < OverlayForm.GameItems[SecondItemId].cnt + int.Parse(QuantityBox.Text))
                {
                    MessageDialog.ShowMessage(StringTable.GetString2540(), StringTable.GetString529());
                    return;
                }
            }
            GameActions.MergeItems(FirstItemId, SecondItemId, int.Parse(QuantityBox.Text));
            base.Visible = false;
        }

        private void MergeQuantityDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// A user's close only hides the form, resetting the amount, so the same instance can be shown
        /// again.
        /// </summary>
        private void MergeQuantityDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            QuantityBox.Text = StringTable.GetString159();
            base.Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null){components.Dispose();}
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            contentPanel = new Panel();
            titleLabel = new Label();
            hintLabel = new Label();
            QuantityBox = new TextBox();
            confirmButton = new Button();
            contentPanel.SuspendLayout();
            base.SuspendLayout();
            contentPanel.BackColor = System.Drawing.Color.FromArgb(50, 50, 50);
            contentPanel.Controls.Add(titleLabel);
            contentPanel.Controls.Add(hintLabel);
            contentPanel.Controls.Add(QuantityBox);
            contentPanel.Controls.Add(confirmButton);
            contentPanel.Location = new System.Drawing.Point(12, 12);
            contentPanel.Size = new System.Drawing.Size(276, 95);
            titleLabel.AutoSize = true;
            titleLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 10F, System.Drawing.FontStyle.Bold);
            titleLabel.ForeColor = System.Drawing.Color.FromArgb(100, 181, 246);
            titleLabel.Location = new System.Drawing.Point(10, 10);
            titleLabel.Text = StringTable.GetString2541();
            hintLabel.AutoSize = true;
            hintLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 8F);
            hintLabel.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            hintLabel.Location = new System.Drawing.Point(10, 32);
            hintLabel.Text = StringTable.GetString2542();
            QuantityBox.BackColor = System.Drawing.Color.FromArgb(60, 60, 60);
            QuantityBox.BorderStyle = BorderStyle.FixedSingle;
            QuantityBox.Font = new System.Drawing.Font(StringTable.GetString101(), 10F);
            QuantityBox.ForeColor = System.Drawing.Color.White;
            QuantityBox.Location = new System.Drawing.Point(12, 55);
            QuantityBox.Size = new System.Drawing.Size(165, 25);
            QuantityBox.Text = StringTable.GetString159();
            QuantityBox.KeyPress += QuantityBox_KeyPress;
            confirmButton.BackColor = System.Drawing.Color.FromArgb(76, 175, 80);
            confirmButton.Cursor = Cursors.Hand;
            confirmButton.FlatAppearance.BorderSize = 0;
            confirmButton.FlatStyle = FlatStyle.Flat;
            confirmButton.Font = new System.Drawing.Font(StringTable.GetString101(), 9F, System.Drawing.FontStyle.Bold);
            confirmButton.ForeColor = System.Drawing.Color.White;
            confirmButton.Location = new System.Drawing.Point(185, 55);
            confirmButton.Size = new System.Drawing.Size(78, 25);
            confirmButton.Text = StringTable.GetString848();
            confirmButton.Click += ConfirmButton_Click;
            base.AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            base.ClientSize = new System.Drawing.Size(300, 119);
            base.Controls.Add(contentPanel);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = StringTable.GetString2543();
            base.StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.GetString2544();
            base.TopMost = true;
            base.FormClosing += MergeQuantityDialog_FormClosing;
            base.FormClosed += MergeQuantityDialog_FormClosed;
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
