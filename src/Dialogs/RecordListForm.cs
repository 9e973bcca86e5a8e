using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Dialogs
{
    /// <summary>
    /// The record list window (OverlayForm.GetListPanel()), opened from the status window's List
    /// button and by the server. The server's list message replaces its rows: one row per record of
    /// the message's list, one column per value of the record, in the order the record gives them.
    /// </summary>
    public class RecordListForm : BaseForm
    {
        private ListView recordList;

        public RecordListForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }

        public void LoadRecords(JsonElement payload)
        {
            recordList.BeginUpdate();
            recordList.Items.Clear();
            recordList.Columns.Clear();
            if (payload.TryGetProperty(StringTable.ListKey(), out JsonElement records))
            {
                foreach (JsonElement record in records.EnumerateArray())
                {
                    ListViewItem item = null;
                    int column = 0;
                    foreach (JsonProperty value in record.EnumerateObject())
                    {
                        // A record with more values than the ones before it adds the columns it
                        // needs.
                        if (column == recordList.Columns.Count)
                        {
                            recordList.Columns.Add(StringTable.GetString31(), 110);
                        }
                        if (item == null)
                        {
                            item = new ListViewItem(value.Value.ToString());
                        }
                        else
                        {
                            item.SubItems.Add(value.Value.ToString());
                        }
                        column++;
                    }
                    if (item != null)
                    {
                        recordList.Items.Add(item);
                    }
                }
            }
            recordList.EndUpdate();
        }

        private void InitializeComponent()
        {
            recordList = new ListView();
            SuspendLayout();
            recordList.BackColor = Color.FromArgb(45, 45, 45);
            recordList.BorderStyle = BorderStyle.FixedSingle;
            recordList.Dock = DockStyle.Fill;
            recordList.ForeColor = Color.White;
            recordList.FullRowSelect = true;
            recordList.HeaderStyle = ColumnHeaderStyle.None;
            recordList.TabIndex = 0;
            recordList.View = View.Details;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(460, 360);
            Controls.Add(recordList);
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.RecordListTitle();
            ResumeLayout(false);
        }
    }
}
