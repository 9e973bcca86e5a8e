/*
 * Collects a comment on one item, identified by the id and name given to the constructor, and
 * passes it to Overlay.GameActions.SubmitComment after a confirmation dialog. Typing updates a
 * live character count and enables submit at five or more characters. The submit handler checks
 * the trimmed text again, so padding spaces alone cannot pass. The form ends with DialogResult OK
 * after a submit and Cancel after a cancel.
 */
namespace Dialogs
{
    public class CommentForm : App.Common.BaseForm
    {
        /// <summary>
        /// Kept from the constructor for the submit handler: itemId goes to SubmitComment and
        /// itemName starts the confirmation text.
        /// </summary>
        private int itemId;
        private string itemName;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label headerLabel;
        private System.Windows.Forms.Label warningLabel;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Label captionLabel;
        private System.Windows.Forms.TextBox commentTextBox;
        private System.Windows.Forms.Label charCountLabel;
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.Button submitButton;
        private System.Windows.Forms.Button cancelButton;

        public CommentForm(int a, string b)
        {
            InitializeComponent();
            App.Common.WindowDarkMode.ApplyDarkMode(this);
            itemId = a;
            itemName = b;
            // Replaces the header text set in InitializeComponent, so it must run after that call.
            headerLabel.Text = App.Strings.StringTable.HeaderPrefix() + b + App.Strings.StringTable.HeaderSuffix();
            this.Text = App.Strings.StringTable.TitlePrefix() + b;
        }

        private void HandleCommentTextChanged(object a, System.EventArgs b)
        {
            var range = commentTextBox.Text.Length;
            charCountLabel.Text = $"{range}" + App.Strings.StringTable.CharCountSuffix();
            // Counts raw characters, spaces included, so five spaces enable the button;
            // HandleSubmitClick catches that case by trimming first.
            if (range >= 5)
            {
                submitButton.Enabled = true;
                charCountLabel.ForeColor = System.Drawing.Color.FromArgb(129, 199, 132);
            }
            else
            {
                submitButton.Enabled = false;
                charCountLabel.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            }

        }

        private void HandleSubmitClick(object a, System.EventArgs b)
        {
            // Example: "  abc  " has 7 raw characters but trims to 3, so it gets the warning
            // instead of a confirmation.
            string comment = commentTextBox.Text.Trim();
            if (string.IsNullOrWhiteSpace(comment) || comment.Length < 5)
            {
                MessageDialog.ShowMessage(App.Strings.StringTable.ShortCommentText(), App.Strings.StringTable.WarningCaption());
            }
            else
            {
                // Only the preview is shortened: a 120-character comment shows its first 50
                // characters plus a suffix string, while the full trimmed text is what gets
                // submitted.
                string str = $"{itemName}" + App.Strings.StringTable.ConfirmSeparator() + App.Strings.StringTable.ConfirmCommentPrefix() + $"{(comment.Length > 50 ? comment.Substring(0, 50) + App.Strings.StringTable.GetString253() : comment)}" + App.Strings.StringTable.ConfirmCommentSuffix();
                // Any answer but Yes leaves the form open with the text intact.
                if (MessageDialog.ShowConfirm(str + App.Strings.StringTable.ConfirmQuestion(), App.Strings.StringTable.ConfirmTitle()) == System.Windows.Forms.DialogResult.Yes)
                {
                    Overlay.GameActions.SubmitComment(itemId, comment);
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    Close();
                }
            }

        }

        private void HandleCancelClick(object a, System.EventArgs b)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool a)
        {
            if (a && components != null)
            {
                components.Dispose();
            }

            base.Dispose(a);
        }

        private void InitializeComponent()
        {
            headerPanel = new System.Windows.Forms.Panel();
            headerLabel = new System.Windows.Forms.Label();
            warningLabel = new System.Windows.Forms.Label();
            contentPanel = new System.Windows.Forms.Panel();
            captionLabel = new System.Windows.Forms.Label();
            commentTextBox = new System.Windows.Forms.TextBox();
            charCountLabel = new System.Windows.Forms.Label();
            buttonPanel = new System.Windows.Forms.Panel();
            submitButton = new System.Windows.Forms.Button();
            cancelButton = new System.Windows.Forms.Button();
            headerPanel.SuspendLayout();
            contentPanel.SuspendLayout();
            buttonPanel.SuspendLayout();
            SuspendLayout();
            headerPanel.BackColor = System.Drawing.Color.FromArgb(198, 40, 40);
            headerPanel.Controls.Add(headerLabel);
            headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            headerPanel.Location = new System.Drawing.Point(0, 0);
            headerPanel.Name = App.Strings.StringTable.HeaderPanelName();
            headerPanel.Size = new System.Drawing.Size(380, 50);
            headerPanel.TabIndex = 0;
            headerLabel.AutoSize = false;
            headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            headerLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 12f, System.Drawing.FontStyle.Bold);
            headerLabel.ForeColor = System.Drawing.Color.White;
            headerLabel.Name = App.Strings.StringTable.HeaderLabelName();
            headerLabel.Text = App.Strings.StringTable.HeaderLabelText();
            headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            warningLabel.BackColor = System.Drawing.Color.FromArgb(50, 50, 50);
            warningLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 9f);
            warningLabel.ForeColor = System.Drawing.Color.FromArgb(255, 183, 77);
            warningLabel.Location = new System.Drawing.Point(12, 58);
            warningLabel.Name = App.Strings.StringTable.WarningLabelName();
            warningLabel.Size = new System.Drawing.Size(356, 36);
            warningLabel.Text = App.Strings.StringTable.WarningLabelText();
            warningLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            contentPanel.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            contentPanel.Controls.Add(captionLabel);
            contentPanel.Controls.Add(commentTextBox);
            contentPanel.Controls.Add(charCountLabel);
            contentPanel.Location = new System.Drawing.Point(12, 102);
            contentPanel.Name = App.Strings.StringTable.ContentPanelName();
            contentPanel.Size = new System.Drawing.Size(356, 165);
            contentPanel.TabIndex = 1;
            captionLabel.AutoSize = true;
            captionLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 10f, System.Drawing.FontStyle.Bold);
            captionLabel.ForeColor = System.Drawing.Color.White;
            captionLabel.Location = new System.Drawing.Point(12, 10);
            captionLabel.Name = App.Strings.StringTable.CaptionLabelName();
            captionLabel.Text = App.Strings.StringTable.CaptionLabelText();
            commentTextBox.BackColor = System.Drawing.Color.FromArgb(55, 55, 55);
            commentTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            commentTextBox.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 10f);
            commentTextBox.ForeColor = System.Drawing.Color.White;
            commentTextBox.Location = new System.Drawing.Point(12, 35);
            commentTextBox.MaxLength = 500;
            commentTextBox.Multiline = true;
            commentTextBox.Name = App.Strings.StringTable.CommentTextBoxName();
            commentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            commentTextBox.Size = new System.Drawing.Size(332, 100);
            commentTextBox.TabIndex = 0;
            commentTextBox.TextChanged += new System.EventHandler(HandleCommentTextChanged);
            charCountLabel.AutoSize = true;
            charCountLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 9f);
            charCountLabel.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            charCountLabel.Location = new System.Drawing.Point(280, 140);
            charCountLabel.Name = App.Strings.StringTable.CharCountLabelName();
            charCountLabel.Text = App.Strings.StringTable.CharCountLabelText();
            buttonPanel.BackColor = System.Drawing.Color.Transparent;
            buttonPanel.Controls.Add(submitButton);
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Location = new System.Drawing.Point(12, 275);
            buttonPanel.Name = App.Strings.StringTable.ButtonPanelName();
            buttonPanel.Size = new System.Drawing.Size(356, 40);
            buttonPanel.TabIndex = 2;
            submitButton.BackColor = System.Drawing.Color.FromArgb(198, 40, 40);
            submitButton.Cursor = System.Windows.Forms.Cursors.Hand;
            submitButton.Enabled = false;
            submitButton.FlatAppearance.BorderSize = 0;
            submitButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(229, 57, 53);
            submitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            submitButton.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 10f, System.Drawing.FontStyle.Bold);
            submitButton.ForeColor = System.Drawing.Color.White;
            submitButton.Location = new System.Drawing.Point(0, 0);
            submitButton.Name = App.Strings.StringTable.SubmitButtonName();
            submitButton.Size = new System.Drawing.Size(170, 38);
            submitButton.TabIndex = 1;
            submitButton.Text = App.Strings.StringTable.SubmitButtonText();
            submitButton.Click += new System.EventHandler(HandleSubmitClick);
            cancelButton.BackColor = System.Drawing.Color.FromArgb(97, 97, 97);
            cancelButton.Cursor = System.Windows.Forms.Cursors.Hand;
            cancelButton.FlatAppearance.BorderSize = 0;
            cancelButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(117, 117, 117);
            cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            cancelButton.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 10f);
            cancelButton.ForeColor = System.Drawing.Color.White;
            cancelButton.Location = new System.Drawing.Point(186, 0);
            cancelButton.Name = App.Strings.StringTable.CancelButtonName();
            cancelButton.Size = new System.Drawing.Size(170, 38);
            cancelButton.TabIndex = 2;
            cancelButton.Text = App.Strings.StringTable.CancelButtonText();
            cancelButton.Click += new System.EventHandler(HandleCancelClick);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            base.ClientSize = new System.Drawing.Size(380, 325);
            base.Controls.Add(headerPanel);
            base.Controls.Add(warningLabel);
            base.Controls.Add(contentPanel);
            base.Controls.Add(buttonPanel);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = App.Strings.StringTable.CommentFormName();
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = App.Strings.StringTable.CommentFormTitle();
            headerPanel.ResumeLayout(false);
            contentPanel.ResumeLayout(false);
            contentPanel.PerformLayout();
            buttonPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
