using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace App.Ui
{
    /// <summary>
    /// Window of one game table (OverlayForm.GetChatModel()): its name in the title, the players at
    /// it, whether it is private, ranked and open to spectators, and the time left until its
    /// deadline. The server opens it with the table's data and later moves or clears the deadline.
    /// It is hidden rather than closed, so the same instance is shown again.
    /// </summary>
    public class ReminderForm : BaseForm
    {
        /// <summary>One player at the table, as the server lists it.</summary>
        public class ReminderItem
        {
            public string Name;
        }

        /// <summary>
        /// Id of the table shown. The deadline messages carry the id of their table and change
        /// the deadline only when it matches.
        /// </summary>
        public int ParentId;
        private DateTime deadline;
        private IContainer components;
        private ListBox playerList;
        private CheckBox privateCheckBox;
        private CheckBox rankedCheckBox;
        private CheckBox spectatorsCheckBox;
        private Label deadlineLabel;
        private Timer deadlineTimer;

        public ReminderForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        /// <summary>
        /// Shows the table: a table without a deadline shows no time left.
        /// </summary>
        public new void Load(int id, string name, List<ReminderItem> players, bool isPrivate, bool isRanked, bool allowSpectators, DateTime? startTime)
        {
            ParentId = id;
            Text = name;
            playerList.BeginUpdate();
            playerList.Items.Clear();
            foreach (ReminderItem player in players)
            {
                playerList.Items.Add(player.Name);
            }
            playerList.EndUpdate();
            privateCheckBox.Checked = isPrivate;
            rankedCheckBox.Checked = isRanked;
            spectatorsCheckBox.Checked = allowSpectators;
            if (startTime.HasValue)
            {
                SetDeadline(startTime.Value);
            }
            else
            {
                ClearDeadline();
            }
        }

        public void SetDeadline(DateTime date)
        {
            deadline = date;
            ShowTimeLeft();
            deadlineTimer.Start();
        }

        public void ClearDeadline()
        {
            deadlineTimer.Stop();
            deadlineLabel.Text = StringTable.GetString31();
        }

        /// <summary>
        /// Minutes and seconds until the deadline; at the deadline the count stops at zero.
        /// </summary>
        private void ShowTimeLeft()
        {
            TimeSpan left = deadline - (deadline.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now);
            if (left <= TimeSpan.Zero)
            {
                left = TimeSpan.Zero;
                deadlineTimer.Stop();
            }
            deadlineLabel.Text = string.Format(StringTable.ReminderTimeFormat(), (int)left.TotalMinutes, left.Seconds);
        }

        private void OnDeadlineTimerTick(object sender, EventArgs e)
        {
            ShowTimeLeft();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            playerList = new ListBox();
            privateCheckBox = new CheckBox();
            rankedCheckBox = new CheckBox();
            spectatorsCheckBox = new CheckBox();
            deadlineLabel = new Label();
            deadlineTimer = new Timer(components);
            SuspendLayout();
            playerList.BackColor = Color.FromArgb(45, 45, 45);
            playerList.BorderStyle = BorderStyle.FixedSingle;
            playerList.Font = new Font(StringTable.GetString101(), 10F);
            playerList.ForeColor = Color.White;
            playerList.Location = new Point(12, 12);
            playerList.Size = new Size(236, 160);
            playerList.TabIndex = 0;
            privateCheckBox.AutoCheck = false;
            privateCheckBox.ForeColor = Color.White;
            privateCheckBox.Location = new Point(12, 180);
            privateCheckBox.Size = new Size(236, 22);
            privateCheckBox.TabIndex = 1;
            privateCheckBox.Text = StringTable.ReminderPrivateText();
            rankedCheckBox.AutoCheck = false;
            rankedCheckBox.ForeColor = Color.White;
            rankedCheckBox.Location = new Point(12, 204);
            rankedCheckBox.Size = new Size(236, 22);
            rankedCheckBox.TabIndex = 2;
            rankedCheckBox.Text = StringTable.ReminderRankedText();
            spectatorsCheckBox.AutoCheck = false;
            spectatorsCheckBox.ForeColor = Color.White;
            spectatorsCheckBox.Location = new Point(12, 228);
            spectatorsCheckBox.Size = new Size(236, 22);
            spectatorsCheckBox.TabIndex = 3;
            spectatorsCheckBox.Text = StringTable.ReminderSpectatorsText();
            deadlineLabel.Font = new Font(StringTable.GetString101(), 11F, FontStyle.Bold);
            deadlineLabel.ForeColor = Color.FromArgb(255, 200, 100);
            deadlineLabel.Location = new Point(12, 256);
            deadlineLabel.Size = new Size(236, 24);
            deadlineLabel.TabIndex = 4;
            deadlineLabel.TextAlign = ContentAlignment.MiddleCenter;
            deadlineTimer.Interval = 1000;
            deadlineTimer.Tick += OnDeadlineTimerTick;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(260, 292);
            Controls.Add(playerList);
            Controls.Add(privateCheckBox);
            Controls.Add(rankedCheckBox);
            Controls.Add(spectatorsCheckBox);
            Controls.Add(deadlineLabel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            FormClosing += OnFormClosing;
            ResumeLayout(false);
        }
    }
}
