using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs
{
    /// <summary>
    /// The player lists window (OverlayForm.GetSkillForm()): shows the lists of the server's last
    /// list message, one or two, each record as position, name, description and notes, and comes
    /// to the front. It is hidden rather than closed.
    /// </summary>
    public class PlayerListForm : BaseForm
    {
        private ListView firstList;
        private ListView secondList;

        public PlayerListForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        public void ShowLists(List<SearchRecord> first, List<SearchRecord> second)
        {
            FillList(firstList, first);
            FillList(secondList, second);
            OverlayForm.RestoreWindow(this);
        }

        /// <summary>A message with one list leaves the second list empty.</summary>
        public void ShowLists(List<SearchRecord> items)
        {
            ShowLists(items, new List<SearchRecord>());
        }

        private static void FillList(ListView list, List<SearchRecord> records)
        {
            list.BeginUpdate();
            list.Items.Clear();
            foreach (SearchRecord record in records)
            {
                ListViewItem item = new ListViewItem(record.GetPosition().ToString());
                item.SubItems.Add(record.GetTitle());
                item.SubItems.Add(record.GetDescription());
                item.SubItems.Add(record.GetNotes());
                list.Items.Add(item);
            }
            list.EndUpdate();
        }

        private static void SetUpList(ListView list, int top)
        {
            list.BackColor = Color.FromArgb(45, 45, 45);
            list.BorderStyle = BorderStyle.FixedSingle;
            list.Columns.Add(StringTable.PlayerListPositionHeader(), 50);
            list.Columns.Add(StringTable.PlayerListTitleHeader(), 110);
            list.Columns.Add(StringTable.PlayerListDescriptionHeader(), 130);
            list.Columns.Add(StringTable.PlayerListNotesHeader(), 130);
            list.ForeColor = Color.White;
            list.FullRowSelect = true;
            list.Location = new Point(12, top);
            list.Size = new Size(436, 180);
            list.View = View.Details;
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        private void InitializeComponent()
        {
            firstList = new ListView();
            secondList = new ListView();
            SuspendLayout();
            SetUpList(firstList, 12);
            firstList.TabIndex = 0;
            SetUpList(secondList, 204);
            secondList.TabIndex = 1;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(460, 396);
            Controls.Add(firstList);
            Controls.Add(secondList);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.PlayerListTitle();
            FormClosing += OnFormClosing;
            ResumeLayout(false);
        }
    }
}
