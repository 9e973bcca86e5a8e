/*
 * Shows a single scrollable column of award rows, each built from an AwardData with an icon, a
 * title that may carry progress counts, and a word-wrapped description. ShowAwardsAsync clears the
 * rows and reorders the data by the last saved order. It then adds visible rows; in edit mode it
 * also adds a separator and the hidden rows after it. In edit mode, rows are moved by dragging or
 * through a right-click menu. After each change, every row's Hidden flag is re-read from its
 * position relative to the separator, then the order is stored in savedOrder and passed to
 * GameActions.SaveAwardOrder. Icons are downloaded, near-black pixels are turned white, and the
 * result is kept in a static cache shared by every panel.
 */
using App.Common;
using App.Strings;
using Quavarex.Component;
using Overlay;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dialogs
{
    /// <summary>
    /// The order of Controls is the display order, and the reorder code derives both the saved
    /// order and the Hidden flags from it; ShowAwardsAsync adds at most one separator among the
    /// rows.
    /// </summary>
    public class AwardPanel : DoubleBufferedFlowPanel
    {
        /// <summary>
        /// One client serves every panel. The 10-second timeout bounds each icon download, and a
        /// timed-out request ends in SET_IMG's catch like any other failure.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        /// <summary>
        /// Keyed by the image name before any suffix is added. Rows show the cached bitmap instance
        /// itself, so one entry can be displayed by many PictureBoxes at once.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Image> imageCache = new ConcurrentDictionary<string, Image>();

        /// <summary>
        /// Row pressed with the left button; set by ControlDrag and reset to null by DragEnd, and
        /// ControlMove does nothing while it is null.
        /// </summary>
        private Panel draggingPanel;
        /// <summary>
        /// Only the Y value is used, to test whether the pointer has moved more than 5 pixels since
        /// the press.
        /// </summary>
        private Point dragStartPoint;
        private int dragStartIndex;
        /// <summary>
        /// Stays false for a press and release without that movement, so a plain left click neither
        /// recolours the row nor saves anything.
        /// </summary>
        private bool isDragging = false;
        /// <summary>
        /// Null until ShowAwardsAsync runs in edit mode; the menu actions return early while it is
        /// null.
        /// </summary>
        private Panel hiddenHintPanel;

        private const string HIDDEN_MARKER_TOKEN = "__SEPARATOR__";
        /// <summary>
        /// Starts empty, so the first ShowAwardsAsync keeps the incoming order; only SaveOrder
        /// writes it, and the next ShowAwardsAsync applies it.
        /// </summary>
        private List<(string id, bool hidden)> savedOrder = new List<(string id, bool hidden)>();
        private bool isEditMode = false;

        private static string ImageBaseUrl => AppPaths.GetAssetBaseUrl();

        /// <summary>
        /// Read when rows are built (cursor, handlers, separator) and again inside each handler, so
        /// turning it off disables existing rows' editing, while turning it on affects only rows
        /// built afterwards.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public bool EditMode { get => isEditMode; set => isEditMode = value; }

        /// <summary>
        /// Rebuilt from the order of Controls after each edit, so it matches what is on screen
        /// rather than the order of the caller's list.
        /// </summary>
        private List<AwardData> currentDataList = new List<AwardData>();

        public AwardPanel()
        {
            this.AutoScroll = true;
            this.FlowDirection = FlowDirection.TopDown;
            // TopDown without wrapping stacks rows in one column; GetIndexFromPoint depends on
            // that vertical stacking in Controls order.
            this.WrapContents = false;
            this.BackColor = Color.FromArgb(50, 50, 50);
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Padding = new Padding(5);
            this.AllowDrop = true;
        }

        public void ClearPanels()
        {
            // ToList takes a copy first because disposing a child also removes it from Controls,
            // which would change the collection during enumeration.
            foreach (Control ctrl in this.Controls.Cast<Control>().ToList())
            {
                ctrl.Dispose();
            }
            this.Controls.Clear();
            currentDataList.Clear();
            // Reset so the menu actions stop working until a new separator is added.
            hiddenHintPanel = null;
        }

        public async Task ShowAwardsAsync(List<AwardData> dataList)
        {
            Console.WriteLine($"{StringTable.LoadString3501()}{dataList.Count}{StringTable.LoadString3502()}{isEditMode}");

            ClearPanels();
            // The list is copied, but the AwardData objects are shared with the caller, and their
            // Hidden flags are overwritten by ApplySavedOrder and by later edits.
            currentDataList = dataList.ToList();

            if (savedOrder != null && savedOrder.Count > 0)
            {
                currentDataList = ApplySavedOrder(currentDataList);
            }

            // Both filters keep relative order, so the reordered list is split into visible and
            // hidden groups without reshuffling either.
            var visibleItems = currentDataList.Where(x => !x.Hidden).ToList();
            var hiddenItems = currentDataList.Where(x => x.Hidden).ToList();

            // AddAwardAsync completes without waiting for its icon, so rows appear in order while
            // icon loads run in the background.
            foreach (var data in visibleItems)
            {
                await AddAwardAsync(data);
            }

            // Outside edit mode, no controls are created for hidden items, although
            // currentDataList still holds them.
            if (isEditMode)
            {
                AddHiddenHintPanel();
                foreach (var data in hiddenItems)
                {
                    await AddAwardAsync(data);
                }
            }
        }

        private void AddHiddenHintPanel()
        {
            // The Tag string is what RefreshCurrentListHiddenStatesFromPanels compares against to
            // find the boundary between visible and hidden rows.
            hiddenHintPanel = new System.Windows.Forms.Panel
            {
                Size = new System.Drawing.Size(this.Width - 30, 30),
                BackColor = System.Drawing.Color.FromArgb(40, 40, 40),
                Margin = new System.Windows.Forms.Padding(2),
                Tag = StringTable.GetSeparatorTag()
            };

            var hintLabel = new System.Windows.Forms.Label
            {
                Text = StringTable.GetHiddenHintText(),
                Font = new System.Drawing.Font(StringTable.GetString101(), 9),
                ForeColor = System.Drawing.Color.Gray,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Dock = System.Windows.Forms.DockStyle.Fill,
                BackColor = System.Drawing.Color.Transparent
            };

            hiddenHintPanel.Controls.Add(hintLabel);
            this.Controls.Add(hiddenHintPanel);
        }

        /// <summary>
        /// Appends one row at the end of Controls, so a direct call in edit mode places the row
        /// after the separator, where the next refresh marks it hidden.
        /// </summary>
        public async Task AddAwardAsync(AwardData data)
        {
            var col = GET_COLORS(data);
            // A Max of 0 or below counts as maxed, because Hit only has to reach Max.
            bool isMaxed = data.Hit >= data.Max;

            var panel = new Panel
            {
                Size = new Size(this.Width - 30, 50),
                BackColor = col,
                Margin = new Padding(2),
                Cursor = isEditMode ? Cursors.SizeAll : Cursors.Hand,
                Tag = data
            };

            var icon = new PictureBox
            {
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(8, 8),
                Size = new Size(34, 34),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(icon);

            string title = data.Title;
            // Progress text appears only when ShowProgress is set and Max > 1. For example, Hit 3
            // and Max 10 give the title, the progress opener, 3, a joiner, 10 and a closer. A
            // maxed row with a next tier shows the next title with Hit over NextMax instead.
            if (data.ShowProgress && data.Max > 1)
            {
                if (isMaxed)
                {
                    if (data.NextMax > 0 && !string.IsNullOrEmpty(data.NextTitle))
                    {
                        title = $"{data.Title}{StringTable.LoadString3497()}{data.NextTitle}{StringTable.GetProgressOpen()}{data.Hit}{StringTable.GetString80()}{data.NextMax}{StringTable.GetString182()}";
                    }
                    else
                    {
                        title = data.Title + StringTable.LoadString3498();
                    }
                }
                else
                {
                    title = $"{data.Title}{StringTable.GetProgressOpen()}{data.Hit}{StringTable.GetString80()}{data.Max}{StringTable.GetString182()}";
                }
            }

            var titleLabel = new Label
            {
                Text = title,
                Font = new Font(StringTable.GetString101(), 9, FontStyle.Bold),
                ForeColor = data.Hidden ? Color.DarkGray : (isMaxed ? Color.White : Color.Gray),
                Location = new Point(50, 6),
                Size = new Size(panel.Width - 60, 18),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(titleLabel);

            var descLabel = new Label
            {
                Text = data.Description,
                Font = new Font(StringTable.GetString101(), 8),
                ForeColor = data.Hidden ? Color.DimGray : (isMaxed ? Color.LightGray : Color.DarkGray),
                Location = new Point(50, 26),
                Size = new Size(panel.Width - 60, 18),
                BackColor = Color.Transparent
            };
            panel.Controls.Add(descLabel);

            // The text is measured with word wrap at the label's width, with a minimum of 18. One
            // line gives 18, so bottomY = 26 + 18 + 8 = 52 and every row grows from 50 to at least
            // 52; three lines of about 14 px give 42 and a row height of 76.
            int textHeight = Math.Max(18, TextRenderer.MeasureText(descLabel.Text, descLabel.Font, new Size(descLabel.Width, int.MaxValue), TextFormatFlags.WordBreak).Height);
            descLabel.Height = textHeight;

            int bottomY = descLabel.Top + textHeight + 8;
            if (panel.Height < bottomY)
            {
                panel.Height = bottomY;
            }

            // The hover colour brightens each channel by 20, capped at 255. It starts from the
            // row's current colour, so it stays right after hide or show changes BackColor.
            panel.MouseEnter += (s, a) => { Color ogiColor = GET_COLORS(data); panel.BackColor = Color.FromArgb(Math.Min(255, ogiColor.R + 20), Math.Min(255, ogiColor.G + 20), Math.Min(255, ogiColor.B + 20)); };
            panel.MouseLeave += (s, a) => panel.BackColor = GET_COLORS(data);

            // Every handler targets the row panel, so pressing the icon or a label drags or opens
            // the menu for the whole row.
            if (isEditMode)
            {
                panel.MouseDown += (s, a) => ControlDrag(panel, a);
                panel.MouseMove += (s, a) => ControlMove(panel, a);
                panel.MouseUp += (s, a) => DragEnd(panel, a);
                panel.MouseClick += (s, a) => ShowContextMenu(panel, a);
            }

            // Children get the same handlers because mouse events over a child go to that child,
            // not to the row. Without them, hovering a label would end the row's highlight.
            foreach (Control child in panel.Controls)
            {
                child.MouseEnter += (s, a) => { Color ogiColor = GET_COLORS(data); panel.BackColor = Color.FromArgb(Math.Min(255, ogiColor.R + 20), Math.Min(255, ogiColor.G + 20), Math.Min(255, ogiColor.B + 20)); };
                child.MouseLeave += (s, a) => panel.BackColor = GET_COLORS(data);
                if (isEditMode)
                {
                    child.MouseDown += (s, a) => ControlDrag(panel, a);
                    child.MouseMove += (s, a) => ControlMove(panel, a);
                    child.MouseUp += (s, a) => DragEnd(panel, a);
                    child.MouseClick += (s, a) => ShowContextMenu(panel, a);
                }
            }

            this.Controls.Add(panel);

            // Img is used when it is set; otherwise the row's Id names the image.
            string imgName = !string.IsNullOrEmpty(data.Img) ? data.Img : data.Id;
            // The task is discarded; SET_IMG catches and logs its own failures, so nothing is
            // awaited or observed here.
            _ = SET_IMG(icon, imgName);
        }

        private void ShowContextMenu(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Handles only right clicks in edit mode; the label and icon forward their clicks with
            // the row as the sender.
            if (!isEditMode || sender is not System.Windows.Forms.Panel clickedPanel || e.Button != MouseButtons.Right) return;
            if (clickedPanel.Tag is not AwardData dataItem) return;

            // A new menu is built on each click, so its Show or Hide entry matches the row's
            // Hidden flag at that moment.
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.BackColor = Color.FromArgb(45, 45, 45);
            menu.ForeColor = Color.White;
            menu.Renderer = new DarkMenuRenderer();

            var moveTopItem = new ToolStripMenuItem(StringTable.GetMoveToTopText());
            moveTopItem.Click += (s, a) => HT_UPDATE_ORDER(clickedPanel, dataItem);
            menu.Items.Add(moveTopItem);

            var moveBottomItem = new ToolStripMenuItem(StringTable.GetMoveToBottomText());
            moveBottomItem.Click += (s, a) => MOVE_TO_BOTTOM(clickedPanel, dataItem);
            menu.Items.Add(moveBottomItem);

            menu.Items.Add(new ToolStripSeparator());

            if (dataItem.Hidden)
            {
                var showItem = new ToolStripMenuItem(StringTable.GetShowText());
                showItem.Click += (s, a) => SET_TO_SHOW(clickedPanel, dataItem);
                menu.Items.Add(showItem);
            }
            else
            {
                var hideItem = new ToolStripMenuItem(StringTable.GetHideText());
                hideItem.Click += (s, a) => SET_TO_HIDE(clickedPanel, dataItem);
                menu.Items.Add(hideItem);
            }

            menu.Show(clickedPanel, e.Location);
        }

        /// <summary>
        /// Moves the row to the top of its own section. A hidden row goes just below the separator
        /// (separator at 4 puts the row at 5), and a visible row goes to index 0.
        /// </summary>
        private void HT_UPDATE_ORDER(System.Windows.Forms.Panel clickedPanel, AwardData data)
        {
            if (hiddenHintPanel == null) return;

            if (data.Hidden)
            {
                int index = this.Controls.IndexOf(hiddenHintPanel);
                this.Controls.SetChildIndex(clickedPanel, index + 1);
            }
            else
            {
                this.Controls.SetChildIndex(clickedPanel, 0);
            }

            RefreshCurrentListHiddenStatesFromPanels();
            SaveOrder();
        }

        /// <summary>
        /// Moves the row to the end of its own section. For a visible row, the separator shifts up
        /// by one once the row is taken out, so index - 1 lands just above it. For example, rows 0
        /// to 3 and the separator at 4: moving row 1 to index 3 leaves the separator last.
        /// </summary>
        private void MOVE_TO_BOTTOM(System.Windows.Forms.Panel clickedPanel, AwardData data)
        {
            if (hiddenHintPanel == null) return;

            if (data.Hidden)
            {
                this.Controls.SetChildIndex(clickedPanel, this.Controls.Count - 1);
            }
            else
            {
                int index = this.Controls.IndexOf(hiddenHintPanel);
                this.Controls.SetChildIndex(clickedPanel, index > 0 ? index - 1 : 0);
            }

            RefreshCurrentListHiddenStatesFromPanels();
            SaveOrder();
        }

        /// <summary>
        /// Sets the flag, puts the row last (the bottom of the hidden section) and recolours it;
        /// the refresh then confirms Hidden from that position.
        /// </summary>
        private void SET_TO_HIDE(Panel panel, AwardData data)
        {
            if (hiddenHintPanel == null) return;

            data.Hidden = true;

            int index = this.Controls.IndexOf(hiddenHintPanel);
            this.Controls.SetChildIndex(panel, this.Controls.Count - 1);

            panel.BackColor = GET_COLORS(data);
            SYNC_COLORS(panel, data);
            RefreshCurrentListHiddenStatesFromPanels();
            SaveOrder();
        }

        /// <summary>
        /// Places the row just above the separator, among the visible rows; when the separator is
        /// at index 0 (no visible rows), the row goes to the top.
        /// </summary>
        private void SET_TO_SHOW(Panel panel, AwardData data)
        {
            if (hiddenHintPanel == null) return;

            data.Hidden = false;

            int index = this.Controls.IndexOf(hiddenHintPanel);
            this.Controls.SetChildIndex(panel, index > 0 ? index - 1 : 0);

            panel.BackColor = GET_COLORS(data);
            SYNC_COLORS(panel, data);
            RefreshCurrentListHiddenStatesFromPanels();
            SaveOrder();
        }

        /// <summary>
        /// The title is found only by its bold font, so any other bold label in a row would take
        /// title colours.
        /// </summary>
        private void SYNC_COLORS(Panel panel, AwardData data)
        {
            // True when Hit has reached Max, the same test as isMaxed in AddAwardAsync.
            bool shuld_show_progress = data.Hit >= data.Max;

            foreach (Control ctrl in panel.Controls)
            {
                if (ctrl is Label label)
                {
                    bool is_title = label.Font.Bold;

                    if (is_title)
                    {
                        label.ForeColor = data.Hidden ? Color.DarkGray :
                                          shuld_show_progress ? Color.White : Color.Gray;
                    }
                    else
                    {
                        label.ForeColor = data.Hidden ? Color.DimGray :
                                          shuld_show_progress ? Color.LightGray : Color.DarkGray;
                    }
                }
            }
        }

        /// <summary>
        /// Records the press only; the drag itself starts in ControlMove once the pointer moves far
        /// enough.
        /// </summary>
        private void ControlDrag(object sender, MouseEventArgs e)
        {
            if (!isEditMode) return;
            if (sender is not Panel p || e.Button != MouseButtons.Left) return;

            draggingPanel = p;
            dragStartPoint = e.Location;
            dragStartIndex = this.Controls.IndexOf(p);
        }

        private void ControlMove(object sender, MouseEventArgs e)
        {
            if (!isEditMode) return;

            if (draggingPanel == null || e.Button != MouseButtons.Left) return;

            // The first move beyond 5 pixels vertically starts the drag and tints the row; that
            // move returns without reordering.
            if (!isDragging)
            {
                if (Math.Abs(e.Y - dragStartPoint.Y) > 5)
                {
                    isDragging = true;
                    draggingPanel.BackColor = Color.FromArgb(80, 80, 120);
                }
                return;
            }

            // AutoScrollPosition.Y is zero or negative, so subtracting it gives a position in the
            // scrolled content. For example, scrolled 100 px with the pointer at client y 40 gives
            // content y 140.
            Point p = this.PointToClient(draggingPanel.PointToScreen(e.Location));
            int newIndex = GetIndexFromPoint(p.Y - this.AutoScrollPosition.Y);
            int currentIndex = this.Controls.IndexOf(draggingPanel);

            // Rows shift live while the pointer moves, and dragging past the separator is how a
            // drag changes a row's Hidden flag.
            if (newIndex != currentIndex && newIndex >= 0)
            {
                this.Controls.SetChildIndex(draggingPanel, newIndex);
            }
        }

        private void DragEnd(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!isEditMode) return;
            if (draggingPanel == null) return;

            if (isDragging)
            {
                // The row's colour is restored from its data before the refresh, so a row dragged
                // across the separator keeps its old shade until it is next recoloured.
                draggingPanel.BackColor = GET_COLORS(draggingPanel.Tag as AwardData);
                RefreshCurrentListHiddenStatesFromPanels();
                SaveOrder();
            }

            draggingPanel = null;
            isDragging = false;
        }

        /// <summary>
        /// Adds up each control's height plus vertical margin and returns the first control whose
        /// midpoint lies below y. With rows 52 high and margin 2 (4 vertical), the first threshold
        /// is 56 - 26 = 30 and the second is 112 - 26 = 86, so y = 40 gives index 1. Past every
        /// midpoint, it returns the last index.
        /// </summary>
        private int GetIndexFromPoint(int y)
        {
            int idx = 0;
            int h = 0;
            foreach (Control c in this.Controls)
            {
                h += c.Height + c.Margin.Vertical;
                if (y < h - (c.Height / 2)) return idx;
                idx++;
            }
            return this.Controls.Count - 1;
        }

        /// <summary>
        /// A null data value gets the maxed grey. Hidden rows are 35, unfinished rows 45 and maxed
        /// rows 60; hover adds 20, so an unfinished row shows 65.
        /// </summary>
        private Color GET_COLORS(AwardData data)
        {
            if (data == null) return Color.FromArgb(60, 60, 60);
            if (data.Hidden) return Color.FromArgb(35, 35, 35);
            return data.Hit < data.Max ? Color.FromArgb(45, 45, 45) : Color.FromArgb(60, 60, 60);
        }

        /// <summary>
        /// Walks Controls in order: rows before the separator become visible and rows after it
        /// hidden. With no separator present, every row is marked visible.
        /// </summary>
        private void RefreshCurrentListHiddenStatesFromPanels()
        {
            currentDataList.Clear();
            bool marker = false;

            foreach (Control ctrl in this.Controls)
            {
                if (ctrl.Tag is string s && s == StringTable.GetSeparatorTag())
                {
                    marker = true;
                    continue;
                }

                if (ctrl.Tag is AwardData data)
                {
                    data.Hidden = marker;
                    currentDataList.Add(data);
                }
            }
        }

        private void SaveOrder()
        {
            // Saves nothing outside edit mode or when the list is empty, so savedOrder then keeps
            // its previous contents.
            if (!isEditMode || currentDataList.Count == 0) return;
            savedOrder = currentDataList.Select(d => (d.Id, d.Hidden)).ToList();
            // The same id and hidden pairs are passed on as dictionaries whose keys come from
            // StringTable.
            GameActions.SaveAwardOrder(currentDataList.Select(d => new Dictionary<string, object>
                {
                    {StringTable.GetIdKey(), d.Id},
                    {StringTable.GetString52(), d.Hidden}
                }).ToList());
        }

        /// <summary>
        /// Saved entries come first, in saved order and with saved Hidden flags; saved ids with no
        /// matching item are skipped. For example, saved [(b, hidden), (a, shown)] with items a, b
        /// and c gives b hidden, a shown, then c with its own flag. Items with a repeated Id
        /// collapse to the last one.
        /// </summary>
        private List<AwardData> ApplySavedOrder(List<AwardData> dataList)
        {
            var dict = new Dictionary<string, AwardData>();
            foreach (var item in dataList) dict[item.Id] = item;

            var ordered = new List<AwardData>();

            foreach (var savedItem in savedOrder)
            {
                (string id, bool hidden) tup = savedItem;

                if (dict.TryGetValue(tup.id, out var data))
                {
                    data.Hidden = tup.hidden;
                    ordered.Add(data);
                    dict.Remove(tup.id);
                }
            }

            // 把沒出現在 saved list 的項目加到尾端
            ordered.AddRange(dict.Values);
            return ordered;
        }

        /// <summary>
        /// Rows cleared while a download is in flight are disposed, hence the IsDisposed checks
        /// before the image is assigned.
        /// </summary>
        private async Task SET_IMG(PictureBox image, string img_name)
        {
            Console.WriteLine(StringTable.LoadString3499() + img_name);
            try
            {
                if (imageCache.TryGetValue(img_name, out Image cachedImg))
                {
                    if (!image.IsDisposed) SET_INV_IMG(image, cachedImg);
                    return;
                }

                // The suffix is added unless the name already ends with it, ignoring case; the
                // cache key stays the unsuffixed name.
                string url = img_name.EndsWith(StringTable.GetString247(), StringComparison.OrdinalIgnoreCase) ? ImageBaseUrl + img_name :
                                       ImageBaseUrl + img_name + StringTable.GetString247();

                byte[] imageBytes = await httpClient.GetByteArrayAsync(url);

                using (var ms = new MemoryStream(imageBytes))
                {
                    Image rawImage = Image.FromStream(ms);

                    // The decoded image is recoloured into a new bitmap, so the original can be
                    // disposed right away.
                    Bitmap processedBitmap = HT_COLOR((Bitmap)rawImage);
                    rawImage.Dispose();

                    // At 256 entries, the whole cache is emptied rather than one entry being
                    // evicted. TryAdd keeps an entry that another load for the same name added
                    // first, while this bitmap is still shown on this row.
                    if (imageCache.Count >= 256) imageCache.Clear();
                    imageCache.TryAdd(img_name, processedBitmap);

                    if (!image.IsDisposed)
                    {
                        SET_INV_IMG(image, processedBitmap);
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(StringTable.LoadString3500() + img_name + StringTable.LoadString3492() + ex.Message); }
        }

        private static void SET_INV_IMG(PictureBox pb, Image img)
        {
            if (pb.IsDisposed) return;
            // The assignment is marshalled to the UI thread when called from another thread and
            // the handle exists; otherwise the image is set directly.
            if (pb.InvokeRequired && pb.IsHandleCreated)
                pb.Invoke(() => pb.Image = img);
            else
                pb.Image = img;
        }

        /// <summary>
        /// Copies the image as 32-bit ARGB, whose bytes lie in B, G, R, A order. A pixel whose R, G
        /// and B are all 50 or less and whose alpha is above zero becomes white with the same
        /// alpha. For example, (R30, G40, B20, A255) becomes white, while (R60, G40, B20) is copied
        /// unchanged and fully transparent black stays transparent.
        /// </summary>
        private static unsafe System.Drawing.Bitmap HT_COLOR(System.Drawing.Bitmap original)
        {
            var outputBitmap = new System.Drawing.Bitmap(original.Width, original.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var rect = new System.Drawing.Rectangle(0, 0, original.Width, original.Height);
            var originalData = original.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var outputData = outputBitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            byte* ptrOriginal = (byte*)originalData.Scan0;
            byte* ptrOutput = (byte*)outputData.Scan0;

            int bytesPerPixel = 4;
            int heightInPixels = original.Height;
            // The loop walks the whole locked buffer, Stride bytes per row, 4 bytes at a time,
            // with the same offset in both bitmaps because they share size and format.
            int widthInBytes = originalData.Stride * heightInPixels;

            for (int i = 0; i < widthInBytes; i += bytesPerPixel)
            {
                byte B = ptrOriginal[i];
                byte G = ptrOriginal[i + 1];
                byte R = ptrOriginal[i + 2];
                byte A = ptrOriginal[i + 3];

                if (R <= 50 && G <= 50 && B <= 50 && A > 0)
                {
                    ptrOutput[i] = 255;
                    ptrOutput[i + 1] = 255;
                    ptrOutput[i + 2] = 255;
                    ptrOutput[i + 3] = A;
                }
                else
                {
                    ptrOutput[i] = B;
                    ptrOutput[i + 1] = G;
                    ptrOutput[i + 2] = R;
                    ptrOutput[i + 3] = A;
                }
            }

            original.UnlockBits(originalData);
            outputBitmap.UnlockBits(outputData);

            return outputBitmap;
        }

        /// <summary>
        /// 清除所有圖片快取
        /// </summary>
        public static void ClearImageCache()
        {
            // The disposed bitmaps may still be the Image of live rows, because rows display the
            // cached instances themselves.
            foreach (var img in imageCache.Values)
            {
                img?.Dispose();
            }
            imageCache.Clear();
        }
    }
}
