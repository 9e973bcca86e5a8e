/*
 * Shows an always-on-top list of Phrase objects that the owner supplies through SetPhrases,
 * narrowed by an All/Favorites tab and a search box. The user can star entries and act on the
 * selected one. RefreshList rebuilds the ListBox from the phrases field whenever the filter, the
 * search text or the list changes, so the ListBox only holds a filtered view. Each row is
 * owner-drawn with an active dot, the text and a star. A mouse-down on the star flips IsFavorite
 * on that Phrase and reports it to GameActions. The bottom buttons pass the selected phrase's Text
 * to GameActions or the help form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Overlay;
using App.Common;
using App.Strings;
using Quavarex;

namespace Dialogs
{
    public class PhrasePicker : BaseForm
    {
        /// <summary>
        /// Side of the star in pixels. OnDrawItem and OnListMouseDown both place the star with
        /// StarSize and StarMargin, so the drawn star and its click box stay aligned.
        /// </summary>
        private const int StarSize = 14;
        private const int StarMargin = 8;
        
        private Button allButton;
        private Button favoritesButton;
        private TextBox searchBox;
        /// <summary>
        /// The full, unfiltered list. The ListBox holds the same Phrase references, so a favorite
        /// toggled in the list changes the object the caller passed in.
        /// </summary>
        private List<Phrase> phrases = new List<Phrase>();
        private string searchText = StringTable.GetString31();
        /// <summary>
        /// Starts as Filter.All, the enum's zero member.
        /// </summary>
        private Filter filter;
        private System.ComponentModel.IContainer components;
        public ListBox PhraseList;
        private Button helpButton;
        private Button firstSendButton;
        private Button secondSendButton;
        private Button deleteButton;

        public PhrasePicker()
        {
            // PhraseList is created here, so this call must come before SetupListDrawing and
            // CreateFilterBar, which modify it.
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
            SetupListDrawing();
            CreateFilterBar();
            // Lets the form see Escape before the focused control handles it.
            KeyPreview = true;
            KeyDown += HandleKeyDown;
        }
        private void HandleKeyDown(object a, KeyEventArgs b)
        {
            if (b.KeyCode == Keys.Escape)
            {
                Visible = false;
            }
        }
        private void CreateFilterBar()
        {
            // Makes room for a 24-pixel bar above the list. The list moves down by 28 (the bar
            // plus a 4-pixel gap) and shrinks by 28, so its bottom edge stays put. With the
            // designer values Top 12 and Height 256, it ends at Top 40 and Height 228.
            int a = PhraseList.Top;
            int b = 24;
            PhraseList.Top = a + b + 4;
            PhraseList.Height = PhraseList.Height - (b + 4);
            allButton = CreateTabButton(StringTable.GetAllTabText(), PhraseList.Left, a, 56, b, ShowAll);
            favoritesButton = CreateTabButton(StringTable.GetFavoritesTabText(), PhraseList.Left + 60, a, 70, b, ShowFavorites);
            int e = 90;
            // Right-aligns the 90-pixel search box with the list: 12 + 259 - 90 = 181.
            int g = PhraseList.Left + PhraseList.Width - e;
            searchBox = new TextBox
            {
                Location = new Point(g, a + 2),
                Size = new Size(e, b - 4),
                BackColor = Color.FromArgb(50, 50, 50),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular, GraphicsUnit.Point, 129)
            };
            searchBox.PlaceholderText = Program.IsSecondaryLanguage() ? StringTable.GetSearchPlaceholderSecondary() : StringTable.GetSearchPlaceholder();
            searchBox.TextChanged += OnSearchTextChanged;
            // The bar's controls join the list's parent so they share its coordinates; if the list
            // has no parent, the form is used.
            Control control = (PhraseList.Parent ?? this);
            control.Controls.Add(allButton);
            control.Controls.Add(favoritesButton);
            control.Controls.Add(searchBox);
            // Highlights the tab for the starting filter.
            UpdateFilterButtons();
        }
        /// <summary>
        /// Builds a flat, borderless tab at (b, e), g wide and k high, that runs r on click.
        /// TabStop false keeps it out of keyboard tabbing.
        /// </summary>
        private Button CreateTabButton(string a, int b, int e, int g, int k, Action r)
        {
            Button x = new Button
            {
                Text = a,
                Location = new Point(b, e),
                Size = new Size(g, k),
                FlatStyle = FlatStyle.Flat,
                ForeColor = Color.White,
                BackColor = Color.FromArgb(50, 50, 50),
                Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold, GraphicsUnit.Point, 129),
                Cursor = Cursors.Hand,
                TabStop = false,
                FlatAppearance = { BorderSize = 0 }
            };
            x.Click += delegate
            {
                r();
            };
            return x;
        }
        private void SetFilter(Filter a)
        {
            // Clicking the tab that is already active returns here without rebuilding the list.
            if (filter == a)
            {
                return;
            }
            filter = a;
            UpdateFilterButtons();
            RefreshList();
        }
        private void UpdateFilterButtons()
        {
            // The active tab gets the lighter gray; the inactive one matches the search box
            // background.
            allButton.BackColor = filter == Filter.All ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
            favoritesButton.BackColor = filter == Filter.Favorites ? Color.FromArgb(80, 80, 80) : Color.FromArgb(50, 50, 50);
        }
        public void SetPhrases(List<Phrase> a)
        {
            // A null argument becomes an empty list, so RefreshList, HasItems and the name getters
            // never see null.
            phrases = a ?? new List<Phrase>();
            RefreshList();
        }
        /// <summary>
        /// Distinct non-empty Text values of every phrase, ignoring the current filter and search;
        /// duplicate texts collapse in the set.
        /// </summary>
        public HashSet<string> GetAllNames()
        {
            HashSet<string> hashSet = new HashSet<string>();
            foreach (Phrase item in phrases)
            {
                if (!string.IsNullOrEmpty(item.Text))
                {
                    hashSet.Add(item.Text);
                }
            }
            return hashSet;
        }
        public bool HasItems
        {
            get
            {
                return phrases.Count > 0;
            }
        }
        public HashSet<string> GetFavoriteNames()
        {
            HashSet<string> hashSet = new HashSet<string>();
            foreach (Phrase item in phrases)
            {
                if (item.IsFavorite && !string.IsNullOrEmpty(item.Text))
                {
                    hashSet.Add(item.Text);
                }
            }
            return hashSet;
        }
        private void RefreshList()
        {
            // Clearing and re-adding drops the current selection on every refresh.
            PhraseList.Items.Clear();
            IEnumerable<Phrase> enumerable = phrases;
            if (filter == Filter.Favorites)
            {
                enumerable = enumerable.Where((Phrase a) => a.IsFavorite);
            }
            // An empty or null search term skips text matching, so only the tab filter applies.
            if (!string.IsNullOrEmpty(searchText))
            {
                enumerable = enumerable.Where(MatchesSearch);
            }
            foreach (Phrase item in enumerable)
            {
                PhraseList.Items.Add(item);
            }
        }
        private void SetupListDrawing()
        {
            // Fixed 32-pixel rows hand all painting to OnDrawItem. MouseDown is hooked so clicks
            // on the star can be detected.
            PhraseList.DrawMode = DrawMode.OwnerDrawFixed;
            PhraseList.ItemHeight = 32;
            PhraseList.DrawItem += OnDrawItem;
            PhraseList.MouseDown += OnListMouseDown;
        }
        private void OnDrawItem(object a, DrawItemEventArgs b)
        {
            // A negative index means there is no item to paint.
            if (b.Index < 0)
            {
                return;
            }
            b.DrawBackground();
            object obj = PhraseList.Items[b.Index];
            Phrase phrase = obj as Phrase;
            Phrase phrase2 = obj as Phrase;
            bool active;
            if (!(obj is Phrase))
            {
                active = false;
            }
            else
            {
                active = phrase2.IsActive;
            }
            bool flag = active;
            bool flag2 = phrase?.IsFavorite ?? false;
            string obj2;
            if (phrase == null)
            {
                obj2 = null;
            }
            else
            {
                obj2 = phrase.Text;
            }
            // An item that is not a Phrase is drawn inactive and unstarred, using its ToString
            // text.
            string text = obj2 ?? obj.ToString();
            int num;
            using (SolidBrush brush = new SolidBrush((b.State & DrawItemState.Selected) == DrawItemState.Selected ? Color.FromArgb(60, 60, 60) : Color.FromArgb(45, 45, 45)))
            {
                b.Graphics.FillRectangle(brush, b.Bounds);
            }
            // The status dot is 10 pixels wide, 8 pixels from the left and vertically centred: in
            // a 32-pixel row, y = Y + 11. It is green when active and gray otherwise.
            num = 10;
            int x = b.Bounds.X + 8;
            int y = b.Bounds.Y + (b.Bounds.Height - num) / 2;
            using (SolidBrush brush2 = new SolidBrush(flag ? Color.FromArgb(76, 175, 80) : Color.FromArgb(120, 120, 120)))
            {
                b.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                b.Graphics.FillEllipse(brush2, x, y, num, num);
            }
            Color color = (flag ? Color.White : Color.FromArgb(180, 180, 180));
            int num2 = 30;
            // Text starts 10 pixels right of the dot. Its width leaves 30 pixels on the right for
            // the star, so a 240-pixel row gets 240 - 10 - 20 - 30 = 180.
            Rectangle layoutRectangle = new Rectangle(x + num + 10, b.Bounds.Y, b.Bounds.Width - num - 20 - num2, b.Bounds.Height);
            TextRenderer.DrawText(b.Graphics, text, b.Font, layoutRectangle, color, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            // Star's left edge is Right - 14 - 8, and its top is Y + 9 in a 32-pixel row.
            // OnListMouseDown repeats this formula.
            int num3 = b.Bounds.Right - StarSize - StarMargin;
            int num4 = b.Bounds.Y + (b.Bounds.Height - StarSize) / 2;
            DrawStar(b.Graphics, num3, num4, StarSize, flag2);
            using (Pen pen = new Pen(Color.FromArgb(60, 60, 60)))
            {
                b.Graphics.DrawLine(pen, b.Bounds.X, b.Bounds.Bottom - 1, b.Bounds.Right, b.Bounds.Bottom - 1);
            }
        }
        /// <summary>
        /// Draws a five-pointed star in the g-by-g square at (b, e). Ten vertices alternate between
        /// outer radius g/2 and inner radius 0.4 of that, starting straight up (-π/2) and stepping
        /// π/5. For g = 14 the radii are 7 and 2.8. The star is filled gold when k is true, and the
        /// outline is always drawn.
        /// </summary>
        private static void DrawStar(Graphics a, int b, int e, int g, bool k)
        {
            a.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            float num = (float)b + (float)g / 2f;
            float num2 = (float)e + (float)g / 2f;
            float num3 = (float)g / 2f;
            float num4 = num3 * 0.4f;
            using (System.Drawing.Drawing2D.GraphicsPath graphicsPath = new System.Drawing.Drawing2D.GraphicsPath())
            {
                PointF[] points = new PointF[10];
                for (int i = 0; i < 10; i++)
                {
                    double num5 = -Math.PI / 2.0 + (double)i * Math.PI / 5.0;
                    float num6 = ((i % 2 == 0) ? num3 : num4);
                    points[i] = new PointF((float)((double)num + (double)num6 * Math.Cos(num5)), (float)((double)num2 + (double)num6 * Math.Sin(num5)));
                }
                graphicsPath.AddPolygon(points);
                if (k)
                {
                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, 196, 0)))
                    {
                        a.FillPath(brush, graphicsPath);
                    }
                }
                using Pen pen = new Pen(Color.FromArgb(220, 180, 0), 1.2f);
                a.DrawPath(pen, graphicsPath);
            }
        }
        private void OnListMouseDown(object a, MouseEventArgs b)
        {
            // IndexFromPoint gives a negative value below the last item; the range check drops
            // such clicks.
            int num = PhraseList.IndexFromPoint(b.Location);
            if (num < 0 || num >= PhraseList.Items.Count)
            {
                return;
            }
            Phrase phrase = PhraseList.Items[num] as Phrase;
            if (phrase != null)
            {
                Rectangle itemRectangle = PhraseList.GetItemRectangle(num);
                int num2 = itemRectangle.Right - StarSize - StarMargin;
                int num3 = itemRectangle.Y + (itemRectangle.Height - StarSize) / 2;
                // Recomputes the star's position as OnDrawItem does, then widens it by 2 pixels on
                // each side to an 18-pixel square. Clicks elsewhere in the row only select it.
                Rectangle rectangle = new Rectangle(num2 - 2, num3 - 2, 18, 18);
                if (rectangle.Contains(b.Location))
                {
                    bool flag = !phrase.IsFavorite;
                    phrase.IsFavorite = flag;
                    // Repaints just this row. The list is not rebuilt, so under the Favorites tab
                    // an unstarred row stays visible until the next RefreshList.
                    PhraseList.Invalidate(itemRectangle);
                    GameActions.SetFavorite(phrase.Text, flag);
                }
            }
        }
        private Phrase GetSelectedPhrase()
        {
            // Null when nothing is selected or the item is not a Phrase; each button handler then
            // does nothing.
            return PhraseList.SelectedItem as Phrase;
        }
        private void OnDeleteClick(object a, EventArgs b)
        {
            Phrase phrase = GetSelectedPhrase();
            if (phrase != null)
            {
                GameActions.DeletePhrase(phrase.Text);
            }
        }
        private void OnHelpClick(object a, EventArgs b)
        {
            Phrase phrase = GetSelectedPhrase();
            if (phrase != null)
            {
                // Restores the help form before OpenThread receives the selected text.
                OverlayForm.RestoreWindow(OverlayForm.GetHelpForm());
                OverlayForm.GetHelpForm().OpenThread(phrase.Text);
            }
        }
        private void OnFirstSendClick(object a, EventArgs b)
        {
            Phrase phrase = GetSelectedPhrase();
            if (phrase != null)
            {
                // Sends the first prefix joined to the phrase text; the second send button differs
                // only in its prefix.
                GameActions.SendText(StringTable.GetFirstSendPrefix() + phrase.Text);
            }
        }
        private void OnSecondSendClick(object a, EventArgs b)
        {
            Phrase phrase = GetSelectedPhrase();
            if (phrase != null)
            {
                GameActions.SendText(StringTable.GetSecondSendPrefix() + phrase.Text);
            }
        }
        private void HandleFormClosing(object a, FormClosingEventArgs b)
        {
            // When the user closes the form, closing is cancelled and the form is hidden, so the
            // instance and its state survive to be shown again. Escape does the same through HandleKeyDown.
            if (b.CloseReason != CloseReason.UserClosing)
            {
                return;
            }
            Visible = false;
            b.Cancel = true;
        }
        protected override void Dispose(bool a)
        {
            if (a && components != null)
            {
                components.Dispose();
            }
            base.Dispose(a);
        }
        /// <summary>
        /// The buttons sit in one 26-pixel row at y 270, spanning x 12 to 271 to match the list's
        /// width. Closing is routed to HandleFormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            PhraseList = new ListBox();
            helpButton = new Button();
            firstSendButton = new Button();
            secondSendButton = new Button();
            deleteButton = new Button();
            SuspendLayout();
            PhraseList.BackColor = Color.FromArgb(37, 37, 37);
            PhraseList.ForeColor = Color.White;
            PhraseList.BorderStyle = BorderStyle.None;
            PhraseList.Font = new Font(StringTable.GetString101(), 12f, FontStyle.Regular, GraphicsUnit.Point, 129);
            PhraseList.FormattingEnabled = true;
            PhraseList.Location = new Point(12, 12);
            PhraseList.Name = StringTable.GetPhraseListName();
            PhraseList.ScrollAlwaysVisible = true;
            PhraseList.Size = new Size(259, 256);
            PhraseList.TabIndex = 7;
            helpButton.BackColor = Color.FromArgb(70, 70, 70);
            helpButton.FlatAppearance.BorderSize = 0;
            helpButton.FlatStyle = FlatStyle.Flat;
            helpButton.ForeColor = Color.White;
            helpButton.Location = new Point(12, 270);
            helpButton.Name = StringTable.GetString130();
            helpButton.Size = new Size(63, 26);
            helpButton.TabIndex = 6;
            helpButton.Text = StringTable.GetHelpButtonText();
            helpButton.UseVisualStyleBackColor = false;
            helpButton.Cursor = Cursors.Hand;
            helpButton.Click += OnHelpClick;
            firstSendButton.BackColor = Color.FromArgb(70, 70, 70);
            firstSendButton.FlatAppearance.BorderSize = 0;
            firstSendButton.FlatStyle = FlatStyle.Flat;
            firstSendButton.ForeColor = Color.White;
            firstSendButton.Location = new Point(81, 270);
            firstSendButton.Name = StringTable.GetString128();
            firstSendButton.Size = new Size(68, 26);
            firstSendButton.TabIndex = 8;
            firstSendButton.Text = StringTable.GetFirstSendButtonText();
            firstSendButton.UseVisualStyleBackColor = false;
            firstSendButton.Cursor = Cursors.Hand;
            firstSendButton.Click += OnFirstSendClick;
            secondSendButton.BackColor = Color.FromArgb(70, 70, 70);
            secondSendButton.FlatAppearance.BorderSize = 0;
            secondSendButton.FlatStyle = FlatStyle.Flat;
            secondSendButton.ForeColor = Color.White;
            secondSendButton.Location = new Point(155, 270);
            secondSendButton.Name = StringTable.GetString126();
            secondSendButton.Size = new Size(57, 26);
            secondSendButton.TabIndex = 9;
            secondSendButton.Text = StringTable.GetSecondSendButtonText();
            secondSendButton.UseVisualStyleBackColor = false;
            secondSendButton.Cursor = Cursors.Hand;
            secondSendButton.Click += OnSecondSendClick;
            deleteButton.BackColor = Color.FromArgb(244, 67, 54);
            deleteButton.FlatAppearance.BorderSize = 0;
            deleteButton.FlatStyle = FlatStyle.Flat;
            deleteButton.ForeColor = Color.White;
            deleteButton.Location = new Point(218, 270);
            deleteButton.Name = StringTable.GetString124();
            deleteButton.Size = new Size(53, 26);
            deleteButton.TabIndex = 10;
            deleteButton.Text = StringTable.GetDeleteButtonText();
            deleteButton.UseVisualStyleBackColor = false;
            deleteButton.Cursor = Cursors.Hand;
            deleteButton.Click += OnDeleteClick;
            base.AutoScaleDimensions = new SizeF(7f, 15f);
            base.AutoScaleMode = AutoScaleMode.Font;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(37, 37, 37);
            base.ClientSize = new Size(284, 306);
            base.Controls.Add(deleteButton);
            base.Controls.Add(secondSendButton);
            base.Controls.Add(firstSendButton);
            base.Controls.Add(PhraseList);
            base.Controls.Add(helpButton);
            base.MinimizeBox = false;
            base.Name = StringTable.GetPhrasePickerFormName();
            base.StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.GetPhrasePickerTitle();
            base.TopMost = true;
            base.FormClosing += HandleFormClosing;
            ResumeLayout(false);
        }
        private void ShowAll()
        {
            SetFilter(Filter.All);
        }
        private void ShowFavorites()
        {
            SetFilter(Filter.Favorites);
        }
        private void OnSearchTextChanged(object s, EventArgs a)
        {
            // Trims the box's text, with a fallback string if it is null. Each keystroke rebuilds
            // the list.
            string text = searchBox.Text?.Trim() ?? StringTable.GetString31();
            searchText = text;
            RefreshList();
        }
        /// <summary>
        /// Runs only when searchText is non-empty. Matching is left to HangulText.ContainsInitials
        /// on the phrase text.
        /// </summary>
        private bool MatchesSearch(Phrase a)
        {
            return HangulText.ContainsInitials(a.Text, searchText);
        }

        /// <summary>
        /// All is 0, so it is the default value of the filter field.
        /// </summary>
        private enum Filter
        {
            All = 0,
            Favorites = 1
        }
    }
}
