using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Quavarex;

namespace Overlay
{
    /// <summary>
    /// Lets the player pick one of the items a server message offers (its title, and its items by
    /// slot number). OK sends the picked item's slot number back under the same message type;
    /// Cancel sends nothing.
    /// </summary>
    public class ItemPickerForm : BaseForm
    {
        private readonly ListBox itemList;
        private readonly List<int> slotNumbers = new List<int>();

        public ItemPickerForm(JsonElement payload)
        {
            Dictionary<int, GameItem> items = payload.TryGetProperty(StringTable.ListKey(), out JsonElement list)
                ? list.Deserialize<Dictionary<int, GameItem>>(new JsonSerializerOptions { IncludeFields = true })
                : new Dictionary<int, GameItem>();
            Text = JsonPropertyReader.GetStringOrNull(payload, StringTable.TitleKey()) ?? StringTable.GetString31();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.FromArgb(45, 45, 45);
            ForeColor = Color.White;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            AutoScaleMode = AutoScaleMode.None;

            itemList = new ListBox
            {
                Location = new Point(20, 15),
                Size = new Size(260, 200),
                Font = new Font(StringTable.GetString101(), 10f),
                BackColor = Color.FromArgb(60, 60, 60),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            foreach (KeyValuePair<int, GameItem> entry in items)
            {
                slotNumbers.Add(entry.Key);
                itemList.Items.Add(entry.Value.name);
            }
            Controls.Add(itemList);

            Button okButton = new Button
            {
                Text = StringTable.kiq(),
                Size = new Size(80, 30),
                Location = new Point(65, 225),
                BackColor = Color.FromArgb(70, 70, 70),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                DialogResult = DialogResult.OK
            };
            okButton.FlatAppearance.BorderSize = 0;
            okButton.Click += OnOkClick;
            Controls.Add(okButton);

            Button cancelButton = new Button
            {
                Text = StringTable.mol(),
                Size = new Size(80, 30),
                Location = new Point(155, 225),
                BackColor = Color.FromArgb(70, 70, 70),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                DialogResult = DialogResult.Cancel
            };
            cancelButton.FlatAppearance.BorderSize = 0;
            Controls.Add(cancelButton);

            ClientSize = new Size(300, 270);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            WindowDarkMode.ApplyDarkMode(this);
        }

        /// <summary>
        /// With nothing selected OK only closes the window.
        /// </summary>
        private void OnOkClick(object sender, System.EventArgs e)
        {
            if (itemList.SelectedIndex < 0)
            {
                return;
            }
            Dictionary<string, string> choice = new Dictionary<string, string>
            {
                { StringTable.GetString426(), StringTable.ItemPickerType() },
                { StringTable.GetString428(), slotNumbers[itemList.SelectedIndex].ToString() }
            };
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(choice));
        }
    }
}
