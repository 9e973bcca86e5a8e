using System;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Dialogs
{
    /// <summary>
    /// Card of one profile entry on the management window's second tab: its title and current
    /// value. A gold frame marks the selected card.
    /// </summary>
    public class ReportPanel : Panel
    {
        private readonly Label titleLabel;
        private readonly Label valueLabel;
        private EntryRecord entry;
        private bool isHighlighted;

        public ReportPanel()
        {
            Size = new Size(195, 75);
            BackColor = Color.FromArgb(40, 50, 70);
            Cursor = Cursors.Hand;
            DoubleBuffered = true;
            titleLabel = new Label { Font = new Font(StringTable.GetString101(), 9, FontStyle.Bold), ForeColor = Color.White, Location = new Point(6, 8), Size = new Size(180, 20), BackColor = Color.Transparent };
            valueLabel = new Label { Font = new Font(StringTable.GetString101(), 9), ForeColor = Color.LightGray, Location = new Point(6, 42), AutoSize = true, BackColor = Color.Transparent };
            Controls.Add(titleLabel);
            Controls.Add(valueLabel);
        }

        public EntryRecord Entry => entry;

        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set { isHighlighted = value; Invalidate(); }
        }

        public void SetEntry(EntryRecord value)
        {
            entry = value;
            titleLabel.Text = value.Title;
            valueLabel.Text = $"{value.Latest:N0}{StringTable.GetString1344()}";
        }

        /// <summary>
        /// The labels cover most of the card, so they pass their clicks on as clicks of the card.
        /// </summary>
        public void AddClicked(Action<ReportPanel> handler)
        {
            EventHandler onClick = (sender, e) => handler(this);
            Click += onClick;
            foreach (Control child in Controls)
            {
                child.Click += onClick;
            }
        }

        public void AddDoubleClicked(Action<ReportPanel> handler)
        {
            EventHandler onDoubleClick = (sender, e) => handler(this);
            DoubleClick += onDoubleClick;
            foreach (Control child in Controls)
            {
                child.DoubleClick += onDoubleClick;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (isHighlighted)
            {
                using (Pen pen = new Pen(Color.Gold, 2f))
                {
                    e.Graphics.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);
                }
            }
        }
    }
}
