/*
 * Lets the user pick one of three slots and type a name, then asks for confirmation showing the
 * fixed cost and passes the name and slot to GameActions.SetSlotName. The name is trimmed and must
 * be 2 to 10 characters long. Confirm, Cancel and a user's close all hide the form instead of
 * closing it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    public class SlotNameDialog: BaseForm
    {
        /// <summary>
        /// This price only feeds the cost label and the confirmation text; SetSlotName never
        /// receives it.
        /// </summary>
        private const int SlotCost = 3000000;
        private IContainer components;
        private Label titleLabel;
        private Label slotLabel;
        private ComboBox slotComboBox;
        private Label nameLabel;
        private TextBox nameTextBox;
        private Label costLabel;
        private Label noticeLabel;
        private Button confirmButton;
        private Button cancelButton;

        public SlotNameDialog()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        private void SlotNameDialog_Load(object sender, EventArgs e)
        {
            // Load fires before the first showing only, so because the form is merely hidden,
            // reopening the same instance keeps the previous slot choice and typed name.
            slotComboBox.Items.Clear();
            slotComboBox.Items.Add(StringTable.GetString2545());
            slotComboBox.Items.Add(StringTable.GetString2546());
            slotComboBox.Items.Add(StringTable.GetString2547());
            slotComboBox.SelectedIndex = 0;
            costLabel.Text = $"{StringTable.GetString70()}{SlotCost.ToString(StringTable.GetString758())}{StringTable.GetString1367()}";
            nameTextBox.Text = StringTable.GetString31();
            nameTextBox.Focus();
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            string name = nameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                MessageDialog.ShowMessage(StringTable.GetString2548(), StringTable.GetString1955());
                nameTextBox.Focus();
            }
            else
            {
                // Length is counted after trimming, so " a " counts as 1 and is rejected.
                if (name.Length < 2 || name.Length > 10)
                {
                    MessageDialog.ShowMessage(StringTable.GetString2549(), StringTable.GetString1955());
                    nameTextBox.Focus();
                    return;
                }
                // Slot numbers are 1-based: the first list entry gives 1 and the third gives 3.
                int slot = slotComboBox.SelectedIndex + 1;
                if (MessageDialog.ShowConfirm($"{SlotCost.ToString(StringTable.GetString758())}{StringTable.GetString2550()}{name}{StringTable.GetString2551()}", StringTable.GetString1955()) == DialogResult.Yes)
                {
                    GameActions.SetSlotName(name, slot);
                    // Answering anything but Yes leaves the form visible with the name kept for
                    // editing.
                    base.Visible = false;
                }
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            base.Visible = false;
        }

        /// <summary>
        /// Cancelling a user's close keeps the instance alive for reuse; the form is only hidden.
        /// </summary>
        private void SlotNameDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            base.Visible = false;
            // Closes for other reasons, such as application shutdown, are not cancelled, so the
            // form can still be disposed.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null){components.Dispose();}
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            titleLabel = new Label();
            slotLabel = new Label();
            slotComboBox = new ComboBox();
            nameLabel = new Label();
            nameTextBox = new TextBox();
            costLabel = new Label();
            noticeLabel = new Label();
            confirmButton = new Button();
            cancelButton = new Button();
            base.SuspendLayout();
            titleLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 14F, System.Drawing.FontStyle.Bold);
            titleLabel.ForeColor = System.Drawing.Color.FromArgb(220, 200, 150);
            titleLabel.Location = new System.Drawing.Point(0, 15);
            titleLabel.Name = StringTable.GetString1424();
            titleLabel.Size = new System.Drawing.Size(350, 30);
            titleLabel.TabIndex = 0;
            titleLabel.Text = StringTable.GetString2552();
            titleLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            slotLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 10F, System.Drawing.FontStyle.Bold);
            slotLabel.ForeColor = System.Drawing.Color.White;
            slotLabel.Location = new System.Drawing.Point(20, 60);
            slotLabel.Name = StringTable.GetString2553();
            slotLabel.Size = new System.Drawing.Size(100, 25);
            slotLabel.TabIndex = 1;
            slotLabel.Text = StringTable.GetString2554();
            slotLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            slotComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            slotComboBox.Font = new System.Drawing.Font(StringTable.GetString101(), 10F);
            slotComboBox.Location = new System.Drawing.Point(20, 88);
            slotComboBox.Name = StringTable.GetString2555();
            slotComboBox.Size = new System.Drawing.Size(310, 28);
            slotComboBox.TabIndex = 2;
            nameLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 10F, System.Drawing.FontStyle.Bold);
            nameLabel.ForeColor = System.Drawing.Color.White;
            nameLabel.Location = new System.Drawing.Point(20, 130);
            nameLabel.Name = StringTable.GetString2556();
            nameLabel.Size = new System.Drawing.Size(100, 25);
            nameLabel.TabIndex = 3;
            nameLabel.Text = StringTable.GetString2557();
            nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            nameTextBox.Font = new System.Drawing.Font(StringTable.GetString101(), 11F);
            nameTextBox.Location = new System.Drawing.Point(20, 158);
            nameTextBox.MaxLength = 10;
            nameTextBox.Name = StringTable.GetString2558();
            nameTextBox.Size = new System.Drawing.Size(310, 29);
            nameTextBox.TabIndex = 4;
            costLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 12F, System.Drawing.FontStyle.Bold);
            costLabel.ForeColor = System.Drawing.Color.FromArgb(255, 200, 100);
            costLabel.Location = new System.Drawing.Point(20, 200);
            costLabel.Name = StringTable.GetString2559();
            costLabel.Size = new System.Drawing.Size(310, 25);
            costLabel.TabIndex = 5;
            costLabel.Text = StringTable.GetString2560();
            costLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            noticeLabel.Font = new System.Drawing.Font(StringTable.GetString101(), 9F);
            noticeLabel.ForeColor = System.Drawing.Color.FromArgb(180, 180, 180);
            noticeLabel.Location = new System.Drawing.Point(20, 230);
            noticeLabel.Name = StringTable.GetString2561();
            noticeLabel.Size = new System.Drawing.Size(310, 40);
            noticeLabel.TabIndex = 6;
            noticeLabel.Text = StringTable.GetString2562();
            noticeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            confirmButton.BackColor = System.Drawing.Color.FromArgb(80, 140, 80);
            confirmButton.Cursor = Cursors.Hand;
            confirmButton.FlatAppearance.BorderSize = 0;
            confirmButton.FlatStyle = FlatStyle.Flat;
            confirmButton.Font = new System.Drawing.Font(StringTable.GetString101(), 11F, System.Drawing.FontStyle.Bold);
            confirmButton.ForeColor = System.Drawing.Color.White;
            confirmButton.Location = new System.Drawing.Point(50, 280);
            confirmButton.Name = StringTable.GetString2563();
            confirmButton.Size = new System.Drawing.Size(110, 38);
            confirmButton.TabIndex = 7;
            confirmButton.Text = StringTable.GetString2564();
            confirmButton.UseVisualStyleBackColor = false;
            confirmButton.Click += ConfirmButton_Click;
            cancelButton.BackColor = System.Drawing.Color.FromArgb(100, 100, 100);
            cancelButton.Cursor = Cursors.Hand;
            cancelButton.FlatAppearance.BorderSize = 0;
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.Font = new System.Drawing.Font(StringTable.GetString101(), 11F, System.Drawing.FontStyle.Bold);
            cancelButton.ForeColor = System.Drawing.Color.White;
            cancelButton.Location = new System.Drawing.Point(190, 280);
            cancelButton.Name = StringTable.GetString2565();
            cancelButton.Size = new System.Drawing.Size(110, 38);
            cancelButton.TabIndex = 8;
            cancelButton.Text = StringTable.GetString2351();
            cancelButton.UseVisualStyleBackColor = false;
            cancelButton.Click += CancelButton_Click;
            base.AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.Color.FromArgb(45, 55, 45);
            base.ClientSize = new System.Drawing.Size(350, 340);
            base.Controls.Add(titleLabel);
            base.Controls.Add(slotLabel);
            base.Controls.Add(slotComboBox);
            base.Controls.Add(nameLabel);
            base.Controls.Add(nameTextBox);
            base.Controls.Add(costLabel);
            base.Controls.Add(noticeLabel);
            base.Controls.Add(confirmButton);
            base.Controls.Add(cancelButton);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = StringTable.GetString2566();
            base.StartPosition = FormStartPosition.CenterParent;
            Text = StringTable.GetString2552();
            base.FormClosing += SlotNameDialog_FormClosing;
            base.Load += SlotNameDialog_Load;
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
