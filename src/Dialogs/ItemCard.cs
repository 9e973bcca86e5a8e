using System;
using System.Drawing;
using System.Windows.Forms;
using App.Strings;

namespace Dialogs
{
    /// <summary>
    /// Card of one item in the management window's item list: its title and unit price. A gold
    /// frame marks the selected card; a flagged card (picked in multi-select mode) shows its chosen
    /// quantity in a badge.
    /// </summary>
    public class ItemCard : Panel
    {
        private readonly Label titleLabel;
        private readonly Label priceLabel;
        private ItemData item;
        private bool isHighlighted;
        private bool isFlagged;
        private int badgeCount = 1;

        public ItemCard()
        {
            Size = new Size(195, 75);
            BackColor = Color.FromArgb(40, 50, 70);
            Cursor = Cursors.Hand;
            DoubleBuffered = true;
            titleLabel = new Label { Font = new Font(StringTable.GetString101(), 9, FontStyle.Bold), ForeColor = Color.White, Location = new Point(6, 8), Size = new Size(150, 20), BackColor = Color.Transparent };
            priceLabel = new Label { Font = new Font(StringTable.GetString101(), 9), ForeColor = Color.LightGray, Location = new Point(6, 42), AutoSize = true, BackColor = Color.Transparent };
            Controls.Add(titleLabel);
            Controls.Add(priceLabel);
        }

        public ItemData Item => item;

        public bool IsHighlighted
        {
            get { return isHighlighted; }
            set { isHighlighted = value; Invalidate(); }
        }

        public bool IsFlagged
        {
            get { return isFlagged; }
            set { isFlagged = value; Invalidate(); }
        }

        public int BadgeCount
        {
            get { return badgeCount; }
            set { badgeCount = value; Invalidate(); }
        }

        public void SetItem(ItemData value)
        {
            item = value;
            titleLabel.Text = value.Title;
            priceLabel.Text = $"{value.Previous:N0}{StringTable.GetString1344()}";
        }

        /// <summary>
        /// The labels cover most of the card, so they pass their clicks on as clicks of the card.
        /// </summary>
        public void AddClicked(Action<ItemCard> handler)
        {
            EventHandler onClick = (sender, e) => handler(this);
            Click += onClick;
            foreach (Control child in Controls)
            {
                child.Click += onClick;
            }
        }

        public void AddDoubleClicked(Action<ItemCard> handler)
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
            if (isFlagged)
            {
                Rectangle badge = new Rectangle(Width - 32, 6, 26, 18);
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(220, 140, 40)))
                {
                    e.Graphics.FillRectangle(brush, badge);
                }
                TextRenderer.DrawText(e.Graphics, badgeCount.ToString(), titleLabel.Font, badge, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }
}
