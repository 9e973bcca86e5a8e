using System;

using System.Windows.Forms;
using System.Drawing;

using App.Common;
using App.Strings;
using Dialogs;
using Overlay;

namespace App.Ui
{
    /// <summary>
    /// Small dialog that is hidden instead of closed, so the same instance is reused each time it
    /// is shown again.
    /// </summary>
    public class NumberEntryForm : BaseForm
    {
        #region Style
            private System.ComponentModel.IContainer components = null;

            private System.Windows.Forms.Panel headerPanel = null;

            private System.Windows.Forms.Label titleLabel = null;

            private System.Windows.Forms.Panel entryPanel = null;

            private System.Windows.Forms.Label entryTitleLabel = null;

            private System.Windows.Forms.Label entryHintLabel = null;

            public System.Windows.Forms.TextBox InputBox = null;

            private System.Windows.Forms.Button submitButton = null;

            private System.Windows.Forms.Panel actionsPanel = null;

            private System.Windows.Forms.Label actionsTitleLabel = null;

            private System.Windows.Forms.Button shopButton = null;

            private System.Windows.Forms.Button confirmButton = null;
        #endregion
            public NumberEntryForm()
            {
                this.InitializeComponent();

                WindowDarkMode.ApplyDarkMode(this);
            }

            private void OnSubmitClick(object sender, EventArgs e)
            {
                // TryParse fails on empty text and on values above int.MaxValue (for example
                // "99999999999"), so nothing is sent and the form stays open. The KeyPress filter
                // does not stop pasted text, so this check is still needed.
                if (!int.TryParse(this.InputBox.Text, out int value))
                {
                    return;
                }

                GameActions.SubmitNumber(value);

                // The form is hidden only after a parsed value has been passed on.
                base.Visible = false;
            }

            private void OnShopClick(object sender, EventArgs e)
            {
                OverlayForm.GetShopForm().Visible = true;
            }

            private void OnFormLoad(object sender, EventArgs e)
            {
                // Load runs once, so the handler is attached here. The shop button label is then
                // refreshed every time the form is shown again.
                base.VisibleChanged += this.OnVisibleChanged;

                this.UpdateShopButtonText();
            }

            private void UpdateShopButtonText()
            {
                // A missing options panel or a null RankValue both yield null, which counts as no text,
                // so the button shows the mid() label.
                bool hasText = !String.IsNullOrEmpty((OverlayForm.GetOptionsPanel() ?. RankValue) ?.Text);
                this.shopButton.Text = (hasText ? StringTable.mie() : StringTable.mid());
            }

            private void OnFormClosing(object sender, FormClosingEventArgs e)
            {
                // Cancelling a user's close and hiding keeps the instance and its controls alive for
                // the next show.
                this.Visible = false; e.Cancel = e.CloseReason == CloseReason.UserClosing;
            }

            private void OnInputKeyPress(object sender, KeyPressEventArgs e)
            {
                // Only digits and Backspace get through. Char.IsDigit also accepts non-ASCII
                // digits, which TryParse can reject at submit.
                if (Char.IsDigit(e.KeyChar) == false && e.KeyChar != Convert.ToChar(Keys.Back))
                {
                    e.Handled = true;
                }
            }

            private void OnConfirmClick(object sender, EventArgs e)
            {
                // ConfirmNumber runs only when the user answers Yes.
                if (MessageDialog.ShowConfirm((StringTable.mif()), StringTable.lzh()) == DialogResult.Yes)
                {
                    GameActions.ConfirmNumber();
                }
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
                this.headerPanel = new System.Windows.Forms.Panel();
                this.titleLabel = new System.Windows.Forms.Label();
                this.entryPanel = new System.Windows.Forms.Panel();
                this.entryTitleLabel = new System.Windows.Forms.Label();
                this.entryHintLabel = new System.Windows.Forms.Label();
                this.InputBox = new System.Windows.Forms.TextBox();
                this.submitButton = new System.Windows.Forms.Button();
                this.actionsPanel = new System.Windows.Forms.Panel();
                this.actionsTitleLabel = new System.Windows.Forms.Label();
                this.shopButton = new System.Windows.Forms.Button();
                this.confirmButton = new System.Windows.Forms.Button();
                this.headerPanel.SuspendLayout();
                this.entryPanel.SuspendLayout();
                this.actionsPanel.SuspendLayout();
                this.SuspendLayout();

                this.headerPanel.BackColor = Color.FromArgb(37, 37, 37);
                this.headerPanel.Controls.Add(this.titleLabel);
                this.headerPanel.Dock = DockStyle.Top;
                this.headerPanel.Location = new System.Drawing.Point(0, 0);
                this.headerPanel.Size = new System.Drawing.Size(320, 45);

                this.titleLabel.AutoSize = true;
                this.titleLabel.Font = new Font(StringTable.GetString101(), 12f, System.Drawing.FontStyle.Bold);
                this.titleLabel.ForeColor = (Color.FromArgb(100, 181, 246));
                this.titleLabel.Location = new Point(12, 12);
                this.titleLabel.Text = (StringTable.mig());

                this.entryPanel.BackColor = (Color.FromArgb(50, 50, 50));
                this.entryPanel.Controls.Add(this.entryTitleLabel);
                this.entryPanel.Controls.Add(this.entryHintLabel);
                this.entryPanel.Controls.Add(this.InputBox);
                this.entryPanel.Controls.Add(this.submitButton);
                this.entryPanel.Location = new Point(12, 8);
                this.entryPanel.Size = new System.Drawing.Size(296, 85);

                this.entryTitleLabel.AutoSize = true;
                this.entryTitleLabel.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.entryTitleLabel.ForeColor = (Color.FromArgb(129, 199, 132));
                this.entryTitleLabel.Location = new Point(10, 10);
                this.entryTitleLabel.Text = (StringTable.mih());

                this.entryHintLabel.AutoSize = true;
                this.entryHintLabel.Font = new Font(StringTable.GetString101(), 8f);
                this.entryHintLabel.ForeColor = (Color.FromArgb(150, 150, 150));
                this.entryHintLabel.Location = new Point(10, 32);
                this.entryHintLabel.Text = (StringTable.mii());

                this.InputBox.BackColor = (Color.FromArgb(60, 60, 60));
                this.InputBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                this.InputBox.Font = new Font(StringTable.GetString101(), 10f);
                this.InputBox.ForeColor = (Color.White);
                this.InputBox.Location = new Point(12, 52);
                this.InputBox.Size = new System.Drawing.Size(180, 25);
                this.InputBox.KeyPress += this.OnInputKeyPress;

                this.submitButton.BackColor = (Color.FromArgb(76, 175, 80));
                this.submitButton.Cursor = System.Windows.Forms.Cursors.Hand;
                this.submitButton.FlatAppearance.BorderSize = 0;
                this.submitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.submitButton.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.submitButton.ForeColor = (Color.White);
                this.submitButton.Location = new Point(200, 52);
                this.submitButton.Size = new System.Drawing.Size(84, 25);
                this.submitButton.Text = (StringTable.mij());
                this.submitButton.Click += this.OnSubmitClick;

                this.actionsPanel.BackColor = (Color.FromArgb(50, 50, 50));
                this.actionsPanel.Controls.Add(this.actionsTitleLabel);
                this.actionsPanel.Controls.Add(this.shopButton);
                this.actionsPanel.Controls.Add(this.confirmButton);
                this.actionsPanel.Location = new Point(12, 101);
                this.actionsPanel.Size = new System.Drawing.Size(296, 100);

                this.actionsTitleLabel.AutoSize = true;
                this.actionsTitleLabel.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.actionsTitleLabel.ForeColor = (Color.FromArgb(255, 183, 77));
                this.actionsTitleLabel.Location = new Point(10, 10);
                this.actionsTitleLabel.Text = (StringTable.mik());

                this.shopButton.BackColor = (Color.FromArgb(66, 165, 245));
                this.shopButton.Cursor = System.Windows.Forms.Cursors.Hand;
                this.shopButton.FlatAppearance.BorderSize = 0;
                this.shopButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.shopButton.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.shopButton.ForeColor = (Color.White);
                this.shopButton.Location = new Point(12, 35);
                this.shopButton.Size = new System.Drawing.Size(272, 28);
                this.shopButton.Text = (StringTable.mid());
                this.shopButton.Click += this.OnShopClick;

                this.confirmButton.BackColor = (Color.FromArgb(255, 167, 38));
                this.confirmButton.Cursor = System.Windows.Forms.Cursors.Hand;
                this.confirmButton.FlatAppearance.BorderSize = 0;
                this.confirmButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                this.confirmButton.Font = new Font(StringTable.GetString101(), 9f, System.Drawing.FontStyle.Bold);
                this.confirmButton.ForeColor = (Color.White);
                this.confirmButton.Location = new Point(12, 67);
                this.confirmButton.Size = new System.Drawing.Size(272, 28);
                this.confirmButton.Text = (StringTable.mil());
                this.confirmButton.Click += this.OnConfirmClick;

                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
                this.BackColor = (Color.FromArgb(37, 37, 37));
                this.ClientSize = new System.Drawing.Size(320, 213);
                this.Controls.Add(this.entryPanel);
                this.Controls.Add(this.actionsPanel);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                this.MaximizeBox = false;
                this.Name = (StringTable.mim());
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.Text = (StringTable.ljd());

                base.FormClosing += this.OnFormClosing;
                this.Load += this.OnFormLoad;

                this.headerPanel.ResumeLayout(false);
                this.headerPanel.PerformLayout();
                this.entryPanel.ResumeLayout(false);
                this.entryPanel.PerformLayout();
                this.actionsPanel.ResumeLayout(false);
                this.actionsPanel.PerformLayout();
                this.ResumeLayout(false);
            }

            private void OnVisibleChanged(object sender, EventArgs e)
            {
                if (base.Visible)
                {
                    this.UpdateShopButtonText();
                }
            }
    }
}
