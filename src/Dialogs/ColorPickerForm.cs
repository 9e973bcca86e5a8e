using System;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Dialogs
{
    /// <summary>
    /// Picks a colour with one slider per channel. Every move raises ColorChanged, so the caller
    /// can preview it; ShowDialog answers OK or Cancel.
    /// </summary>
    public class ColorPickerForm : BaseForm
    {
        private readonly TrackBar redBar;
        private readonly TrackBar greenBar;
        private readonly TrackBar blueBar;
        private readonly Panel preview;
        private bool updating;

        public event Action<Color> ColorChanged;

        public Color SelectedColor
        {
            get => Color.FromArgb(redBar.Value, greenBar.Value, blueBar.Value);
            set
            {
                updating = true;
                redBar.Value = value.R;
                greenBar.Value = value.G;
                blueBar.Value = value.B;
                updating = false;
                preview.BackColor = SelectedColor;
            }
        }

        public ColorPickerForm()
        {
            Text = StringTable.ColorPickerTitle();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.FromArgb(45, 45, 45);
            ForeColor = Color.White;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(320, 200);

            redBar = CreateBar(12, Color.FromArgb(200, 60, 60));
            greenBar = CreateBar(52, Color.FromArgb(60, 160, 60));
            blueBar = CreateBar(92, Color.FromArgb(60, 90, 200));
            preview = new Panel
            {
                Bounds = new Rectangle(256, 12, 52, 116),
                BorderStyle = BorderStyle.FixedSingle,
                BackColor = Color.Black
            };
            Controls.Add(preview);

            Button okButton = CreateButton(StringTable.kiq(), DialogResult.OK, 132);
            Button cancelButton = CreateButton(StringTable.mol(), DialogResult.Cancel, 222);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            WindowDarkMode.ApplyDarkMode(this);
        }

        private TrackBar CreateBar(int top, Color color)
        {
            TrackBar bar = new TrackBar
            {
                Minimum = 0,
                Maximum = 255,
                TickStyle = TickStyle.None,
                Bounds = new Rectangle(12, top, 232, 36),
                BackColor = color
            };
            bar.ValueChanged += OnBarChanged;
            Controls.Add(bar);
            return bar;
        }

        private Button CreateButton(string text, DialogResult result, int left)
        {
            Button button = new Button
            {
                Text = text,
                DialogResult = result,
                Bounds = new Rectangle(left, 152, 86, 30),
                BackColor = Color.FromArgb(70, 70, 70),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            button.FlatAppearance.BorderSize = 0;
            Controls.Add(button);
            return button;
        }

        private void OnBarChanged(object sender, EventArgs e)
        {
            if (updating)
            {
                return;
            }
            Color color = SelectedColor;
            preview.BackColor = color;
            ColorChanged?.Invoke(color);
        }
    }
}
