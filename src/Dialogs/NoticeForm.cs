using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Dialogs
{
    /// <summary>
    /// The notice window (OverlayForm.GetNoticeModel()): paged notices with previous and next
    /// menu items, OK and Retry buttons, and a wait panel, up from the start, whose label shows
    /// the count the server sends while the client waits. The server's messages set these parts:
    /// the wait count, the end of the wait, and the link message that enables both buttons again
    /// and goes back to the first page. It is hidden rather than closed.
    /// </summary>
    public class NoticeForm : BaseForm
    {
        /// <summary>Index of the notice page shown; 0 is the first.</summary>
        public int PageIndex;
        private MenuStrip pageMenu;
        public ToolStripMenuItem PrevMenuItem;
        public ToolStripMenuItem NextMenuItem;
        public Panel WaitPanel;
        public Label CountLabel;
        public Button OkButton;
        public Button RetryButton;

        public NoticeForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void InitializeComponent()
        {
            pageMenu = new MenuStrip();
            PrevMenuItem = new ToolStripMenuItem();
            NextMenuItem = new ToolStripMenuItem();
            WaitPanel = new Panel();
            CountLabel = new Label();
            OkButton = new Button();
            RetryButton = new Button();
            pageMenu.SuspendLayout();
            WaitPanel.SuspendLayout();
            SuspendLayout();
            PrevMenuItem.Enabled = false;
            PrevMenuItem.Text = StringTable.NoticePrevText();
            NextMenuItem.Enabled = false;
            NextMenuItem.Text = StringTable.NoticeNextText();
            pageMenu.BackColor = Color.FromArgb(45, 45, 45);
            pageMenu.ForeColor = Color.White;
            pageMenu.Items.AddRange(new ToolStripItem[] { PrevMenuItem, NextMenuItem });
            pageMenu.Location = new Point(0, 0);
            pageMenu.Size = new Size(300, 24);
            pageMenu.TabIndex = 0;
            CountLabel.Font = new Font(StringTable.GetString101(), 10F);
            CountLabel.ForeColor = Color.White;
            CountLabel.Location = new Point(10, 30);
            CountLabel.Size = new Size(256, 24);
            CountLabel.TabIndex = 0;
            CountLabel.TextAlign = ContentAlignment.MiddleCenter;
            WaitPanel.BackColor = Color.FromArgb(50, 50, 50);
            WaitPanel.Controls.Add(CountLabel);
            WaitPanel.Location = new Point(12, 36);
            WaitPanel.Size = new Size(276, 84);
            WaitPanel.TabIndex = 1;
            OkButton.BackColor = Color.FromArgb(80, 140, 80);
            OkButton.FlatAppearance.BorderSize = 0;
            OkButton.FlatStyle = FlatStyle.Flat;
            OkButton.ForeColor = Color.White;
            OkButton.Location = new Point(40, 134);
            OkButton.Size = new Size(100, 32);
            OkButton.TabIndex = 2;
            OkButton.Text = StringTable.NoticeOkText();
            OkButton.UseVisualStyleBackColor = false;
            RetryButton.BackColor = Color.FromArgb(100, 100, 100);
            RetryButton.FlatAppearance.BorderSize = 0;
            RetryButton.FlatStyle = FlatStyle.Flat;
            RetryButton.ForeColor = Color.White;
            RetryButton.Location = new Point(160, 134);
            RetryButton.Size = new Size(100, 32);
            RetryButton.TabIndex = 3;
            RetryButton.Text = StringTable.NoticeRetryText();
            RetryButton.UseVisualStyleBackColor = false;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(300, 180);
            Controls.Add(WaitPanel);
            Controls.Add(OkButton);
            Controls.Add(RetryButton);
            Controls.Add(pageMenu);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MainMenuStrip = pageMenu;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.NoticeFormTitle();
            FormClosing += OnFormClosing;
            pageMenu.ResumeLayout(false);
            pageMenu.PerformLayout();
            WaitPanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
