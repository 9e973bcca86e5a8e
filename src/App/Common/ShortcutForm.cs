/*
 * Shows a fixed set of shortcut tiles in a top-most window, runs one when it is clicked, lets the
 * user reorder them by dragging, and stores that order in a text file under the user's application
 * data folder. The constructor reads the saved order into items, and the Load event turns each
 * item into an outer frame panel holding an inner panel with either an image and caption or a
 * coloured text label. Hover highlighting goes through SetHighlight, which finds a tile's inner
 * controls by their position and uses originalColors. A drop moves the tile in itemsPanel.Controls
 * and in items to the same index, then writes the new order back. Escape, a tile click or a user
 * close hides the window instead of disposing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Strings;
using Overlay;
using Quavarex.Properties;

namespace App.Common
{
    public class ShortcutForm : BaseForm
    {
        /// <summary>
        /// An immutable triple: the key used for ordering, image lookup and running the shortcut,
        /// the caption shown on the tile, and the colour used for the tile's highlight and as a
        /// fallback background.
        /// </summary>
        private class ShortcutItem
        {
            private readonly string key;  // 代码
            private readonly string title;  // 名称
            private readonly Color accentColor;  // 边框颜色

            public string GetKey() => key;
            public string GetTitle() => title;
            public Color GetAccentColor() => accentColor;

            public ShortcutItem(string key, string title, Color accentColor)
            {
                this.key = key;
                this.title = title;
                this.accentColor = accentColor;
            }
        }

        // 常驻的系统预设列表
        private static readonly List<ShortcutItem> PresetItems = new()
        {
            new(StringTable.llq(), StringTable.lmo(), Color.FromArgb(239, 83, 80)),
            new(StringTable.llu(), StringTable.lmp(), Color.FromArgb(255, 167, 38)),
            new(StringTable.llx(), StringTable.lmq(), Color.FromArgb(156, 204, 101)),
            new(StringTable.lma(), StringTable.lmr(), Color.FromArgb(171, 71, 188)),
            new(StringTable.lmc(), StringTable.lms(), Color.FromArgb(66, 165, 245)),
            new(StringTable.lmf(), StringTable.lmt(), Color.FromArgb(236, 64, 122)),
            new(StringTable.llr(), StringTable.lmu(), Color.FromArgb(129, 199, 132)),
            new(StringTable.lmd(), StringTable.lmv(), Color.FromArgb(255, 138, 128)),
            new(StringTable.lmh(), StringTable.lmw(), Color.FromArgb(255, 213, 79)),
            new(StringTable.lmi(), StringTable.lmx(), Color.FromArgb(102, 187, 106)),
            new(StringTable.lls(), StringTable.lmy(), Color.FromArgb(100, 181, 246)),
            new(StringTable.llv(), StringTable.lmz(), Color.FromArgb(255, 138, 101)),
            new(StringTable.lly(), StringTable.lna(), Color.FromArgb(38, 198, 218)),
            new(StringTable.lmb(), StringTable.lnb(), Color.FromArgb(224, 224, 224)),
            new(StringTable.lme(), StringTable.lnc(), Color.FromArgb(244, 143, 177)),
            new(StringTable.lmg(), StringTable.lnd(), Color.FromArgb(77, 208, 225)),
            new(StringTable.llt(), StringTable.lne(), Color.FromArgb(174, 213, 129)),
            new(StringTable.llw(), StringTable.lnf(), Color.FromArgb(76, 175, 80)),
            new(StringTable.llz(), StringTable.lng(), Color.FromArgb(144, 202, 249))
        };

        /// <summary>
        /// The working display order, which always holds the same ShortcutItem instances as
        /// PresetItems. Once the tiles are built, position i here matches position i in
        /// itemsPanel.Controls, and Panel_DragDrop relies on that match.
        /// </summary>
        private List<ShortcutItem> items;
        /// <summary>
        /// Resolved against the roaming ApplicationData folder plus two StringTable path segments.
        /// The file holds one item key per line.
        /// </summary>
        private static readonly string OrderFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.ljj(), StringTable.lnh());

        /// <summary>
        /// Keys are panel instances, so the dictionary is cleared whenever the tiles are rebuilt.
        /// Outer panels always map to the dark base colour. Inner panels get an entry only for
        /// tiles without an image, and SetHighlight uses that entry's presence to choose the
        /// no-image path.
        /// </summary>
        private readonly Dictionary<Panel, Color> originalColors = new();

        /// <summary>
        /// InitializeComponent must run first so the controls exist. LoadOrder must fill items
        /// before the Load event calls BuildItems.
        /// </summary>
        public ShortcutForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);

            // 初始化地址顺序
            LoadOrder();

            // 启用键盘事件捕获（用于 ESC 关闭）
            KeyPreview = true;
            KeyDown += ShortcutForm_KeyDown;

            // 窗口显示时恢复所有按钮的原始颜色（防止拖拽后颜色未重置）
            VisibleChanged += ShortcutForm_VisibleChanged;
        }

        /// <summary>
        /// Runs on both show and hide but acts only when shown, putting every tile back to its
        /// resting colours so that no hover or drag colour survives from the previous showing.
        /// </summary>
        private void ShortcutForm_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // 恢复所有按钮为原始颜色
                foreach (var control in itemsPanel.Controls)
                {
                    if (control is Panel panel)
                    {
                        SetHighlight(panel, false);
                    }
                }
            }
        }

        /// <summary>
        /// Because KeyPreview is set, the form sees Escape before the focused child control does,
        /// so Escape hides the window from anywhere in it.
        /// </summary>
        private void ShortcutForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Visible = false;
            }
        }

        /// <summary>
        /// The tiles are built here rather than in the constructor, so items is already loaded by
        /// the time they are created.
        /// </summary>
        private void ShortcutForm_Load(object sender, EventArgs e)
        {
            BuildItems();
        }


        /// <summary>
        /// Starts from a copy of PresetItems and overwrites it only when the file yields at least
        /// one non-blank line. Any exception while reading restores the default copy.
        /// </summary>
        private void LoadOrder()
        {
            // 默认使用硬编码列表
            items = new List<ShortcutItem>(PresetItems);

            // 如果文件存在且有效，使用文件中保存的顺序
            try
            {
                if (File.Exists(OrderFilePath))
                {
                    var lines = File.ReadAllLines(OrderFilePath)
                        .Where(line => !string.IsNullOrWhiteSpace(line))
                        .ToList();

                    // Saved keys are matched against the presets in file order. Unknown keys and
                    // repeated keys are skipped, and presets missing from the file are appended in
                    // preset order. For example, the lines "Z, K3, K1, K3" give K3, K1, then the
                    // remaining presets.
                    if (lines.Count > 0)
                    {
                        var ordered = new List<ShortcutItem>();
                        foreach (var line in lines)
                        {
                            var item = PresetItems.FirstOrDefault(preset => preset.GetKey() == line);
                            if (item != null && !ordered.Contains(item))
                            {
                                ordered.Add(item);
                            }
                        }

                        // 添加未出现在文件中的元素
                        foreach (var preset in PresetItems)
                        {
                            if (!ordered.Contains(preset))
                            {
                                ordered.Add(preset);
                            }
                        }

                        items = ordered;
                    }
                }
            }
            catch
            {
                items = new List<ShortcutItem>(PresetItems);
            }
        }


        /// <summary>
        /// Creates the folder if needed and writes one key per line in the current order. Any
        /// exception is discarded, so a failed write leaves the new order only in memory for this
        /// run.
        /// </summary>
        private void SaveOrder()
        {
            try
            {
                string directory = Path.GetDirectoryName(OrderFilePath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // 保存代码列表（用于识别顺序）
                var keys = items.Select(item => item.GetKey()).ToArray();
                File.WriteAllLines(OrderFilePath, keys);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Recreates every tile from items. originalColors is cleared with the controls because its
        /// keys are the old panel instances.
        /// </summary>
        private void BuildItems()
        {
            itemsPanel.Controls.Clear();
            originalColors.Clear();

            foreach (var item in items)
            {
                var panel = CreateItemPanel(item);
                itemsPanel.Controls.Add(panel);
            }
        }

        /// <summary>
        /// Builds one tile. The 113×98 outer panel has 3 pixels of padding around the 107×92 inner
        /// panel at (3,3), so only a 3-pixel frame of the outer panel shows; that frame is what
        /// lights up on hover. The outer Tag holds the ShortcutItem, which SetHighlight needs,
        /// while every inner control's Tag holds the key string, which Item_Click needs.
        /// </summary>
        private Panel CreateItemPanel(ShortcutItem item)
        {
            // 外层面板 - 用于拖拽
            var outerPanel = new Panel
            {
                Size = new Size(113, 98),
                BackColor = Color.FromArgb(37, 37, 37),
                Margin = new Padding(3),
                Padding = new Padding(3),
                Tag = item
            };

            // 内层面板 - 地址按钮
            var innerPanel = new Panel
            {
                Size = new Size(107, 92),
                BackColor = Color.FromArgb(55, 55, 55),
                Location = new Point(3, 3),
                Cursor = Cursors.Hand,
                Tag = item.GetKey()
            };

            // 保存外层面板的原始颜色到字典
            originalColors[outerPanel] = Color.FromArgb(37, 37, 37);

            // 根据代码加载对应图片
            var image = GetItemImage(item.GetKey());
            // With an image, the PictureBox is the first child of the inner panel, and
            // SetHighlight recognises the image case by checking that Controls[0] is a PictureBox.
            if (image != null)
            {
                // 有图片：图片覆盖全按钮，文字作为子控件置于底部
                var pictureBox = new PictureBox
                {
                    Size = new Size(107, 92),
                    Location = new Point(0, 0),
                    SizeMode = PictureBoxSizeMode.StretchImage,
                    Image = image,
                    Tag = item.GetKey(),
                    Cursor = Cursors.Hand
                };
                pictureBox.Click += Item_Click;
                pictureBox.MouseEnter += Item_MouseEnter;
                pictureBox.MouseLeave += Item_MouseLeave;
                // Every child forwards MouseDown and MouseMove to the outer panel, so a drag can
                // start from any point on the tile, and dragSource always refers to an outer
                // panel.
                pictureBox.MouseDown += (s, args) => BeginDragTracking(outerPanel, args);
                pictureBox.MouseMove += (s, args) => ContinueDrag(outerPanel, args);
                innerPanel.Controls.Add(pictureBox);

                // 文字标签作为图片的子控件，覆盖在图片底部
                var captionLabel = new Label
                {
                    Text = item.GetTitle(),
                    ForeColor = Color.White,
                    BackColor = Color.FromArgb(120, 0, 0, 0),
                    Font = new Font(StringTable.GetString101(), 9, FontStyle.Bold),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Size = new Size(107, 26),
                    Location = new Point(0, 66),
                    Tag = item.GetKey(),
                    Cursor = Cursors.Hand
                };
                captionLabel.Click += Item_Click;
                captionLabel.MouseEnter += Item_MouseEnter;
                captionLabel.MouseLeave += Item_MouseLeave;
                captionLabel.MouseDown += (s, args) => BeginDragTracking(outerPanel, args);
                captionLabel.MouseMove += (s, args) => ContinueDrag(outerPanel, args);
                // Parenting the caption to the PictureBox rather than to the inner panel lets its
                // semi-transparent background paint over the image. Its 26-pixel height at y 66
                // fills the bottom of the 92-pixel picture.
                captionLabel.Parent = pictureBox;
                captionLabel.BringToFront();
            }
            else
            {
                // 无图片：设置背景色，直接在面板上显示文字
                innerPanel.BackColor = item.GetAccentColor();
                // Recording the accent colour here is what later marks this inner panel as a
                // no-image tile and lets it be restored after highlighting.
                originalColors[innerPanel] = item.GetAccentColor();

                var textLabel = new Label
                {
                    Text = item.GetTitle(),
                    ForeColor = Color.White,
                    BackColor = Color.Transparent,
                    Font = new Font(StringTable.GetString101(), 9, FontStyle.Bold),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Size = new Size(107, 92),
                    Location = new Point(0, 0),
                    Tag = item.GetKey(),
                    Cursor = Cursors.Hand
                };
                textLabel.Click += Item_Click;
                textLabel.MouseEnter += Item_MouseEnter;
                textLabel.MouseLeave += Item_MouseLeave;
                textLabel.MouseDown += (s, args) => BeginDragTracking(outerPanel, args);
                textLabel.MouseMove += (s, args) => ContinueDrag(outerPanel, args);
                innerPanel.Controls.Add(textLabel);
            }

            // 为内层面板添加点击事件
            innerPanel.Click += Item_Click;
            innerPanel.MouseEnter += Item_MouseEnter;
            innerPanel.MouseLeave += Item_MouseLeave;

            // 将内层面板添加到外层面板
            outerPanel.Controls.Add(innerPanel);

            // 为外层面板添加悬停效果
            outerPanel.MouseEnter += Panel_MouseEnter;
            outerPanel.MouseLeave += Panel_MouseLeave;

            // 启用拖拽功能
            outerPanel.AllowDrop = true;
            outerPanel.MouseDown += (s, args) => BeginDragTracking(outerPanel, args);
            outerPanel.MouseMove += (s, args) => ContinueDrag(outerPanel, args);

            // 拖放目标事件
            outerPanel.DragEnter += Panel_DragEnter;
            outerPanel.DragLeave += Panel_DragLeave;
            outerPanel.DragDrop += Panel_DragDrop;
            outerPanel.DragOver += Panel_DragOver;
            outerPanel.GiveFeedback += Panel_GiveFeedback;

            // 内层面板也需要拖拽支持
            innerPanel.MouseDown += (s, args) => BeginDragTracking(outerPanel, args);
            innerPanel.MouseMove += (s, args) => ContinueDrag(outerPanel, args);

            return outerPanel;
        }


        /// <summary>
        /// Only controls whose Tag is a string act as a click target, which means the inner panel,
        /// picture, caption or text label. The highlight is reset before the window hides so the
        /// tile is not left lit the next time it is shown. The key is then passed to
        /// GameActions.RunShortcut.
        /// </summary>
        private void Item_Click(object sender, EventArgs e)
        {
            if (sender is Control control && control.Tag is string key)
            {
                // 首先恢复卡片的本色
                var panel = FindItemPanel(control);
                if (panel != null)
                {
                    SetHighlight(panel, false);
                }

                GameActions.RunShortcut(key);
                Visible = false;
            }
        }

        private void Item_MouseEnter(object sender, EventArgs e)
        {
            if (sender is Control control)
            {
                var panel = FindItemPanel(control);
                if (panel != null)
                {
                    SetHighlight(panel, true);
                }
            }
        }

        /// <summary>
        /// Moving between overlapping children, such as from the caption onto the picture, raises
        /// MouseLeave on the child the cursor came from. The cursor is therefore tested against the
        /// whole outer panel, and the highlight is removed only when the cursor is really outside
        /// the tile.
        /// </summary>
        private void Item_MouseLeave(object sender, EventArgs e)
        {
            if (sender is Control control)
            {
                var panel = FindItemPanel(control);
                if (panel != null)
                {
                    // 检验鼠标是否真的离开了按钮区域
                    Point cursorPoint = panel.PointToClient(Cursor.Position);
                    if (!panel.ClientRectangle.Contains(cursorPoint))
                    {
                        SetHighlight(panel, false);
                    }
                }
            }
        }

        private void Panel_MouseEnter(object sender, EventArgs e)
        {
            if (sender is Panel panel)
            {
                SetHighlight(panel, true);
            }
        }

        private void Panel_MouseLeave(object sender, EventArgs e)
        {
            if (sender is Panel panel)
            {
                SetHighlight(panel, false);
            }
        }

        /// <summary>
        /// Acts only on outer panels, since only they carry a ShortcutItem Tag. When highlighted,
        /// the frame takes the accent colour. An image tile's caption changes to the accent colour
        /// at alpha 180, and a no-image inner panel is lightened from its stored colour. When not
        /// highlighted, both return to their resting colours.
        /// </summary>
        private void SetHighlight(Panel panel, bool highlighted)
        {
            if (panel.Tag is ShortcutItem item)
            {
                if (highlighted)
                {
                    // 鼠标进入：外层面板变为强调色
                    panel.BackColor = item.GetAccentColor();

                    if (panel.Controls.Count > 0 && panel.Controls[0] is Panel innerPanel)
                    {
                        if (innerPanel.Controls.Count > 0 && innerPanel.Controls[0] is PictureBox pictureBox)
                        {
                            // 有图片：文字背景使用半透明强调色
                            foreach (var child in pictureBox.Controls)
                            {
                                if (child is Label label)
                                {
                                    label.BackColor = Color.FromArgb(180, item.GetAccentColor().R, item.GetAccentColor().G, item.GetAccentColor().B);
                                }
                            }
                        }
                        else if (originalColors.ContainsKey(innerPanel))
                        {
                            // 无图片：设置内层面板为原始颜色的浅色版本，文字保持可见
                            innerPanel.BackColor = Lighten(originalColors[innerPanel], 30);
                        }
                    }
                }
                else
                {
                    // 鼠标离开：按钮恢复深色背景，内层面板恢复原始颜色
                    panel.BackColor = Color.FromArgb(37, 37, 37);

                    if (panel.Controls.Count > 0 && panel.Controls[0] is Panel innerPanel2)
                    {
                        if (innerPanel2.Controls.Count > 0 && innerPanel2.Controls[0] is PictureBox pictureBox)
                        {
                            // 有图片：将所有文字子层设置回半透明
                            foreach (var child in pictureBox.Controls)
                            {
                                if (child is Label label)
                                {
                                    label.BackColor = Color.FromArgb(120, 0, 0, 0);
                                }
                            }
                        }
                        else if (originalColors.ContainsKey(innerPanel2))
                        {
                            // 无图片：恢复原始背景色
                            innerPanel2.BackColor = originalColors[innerPanel2];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the same amount to each RGB channel, clamps each at 255 and keeps alpha. For
        /// example, (239,83,80) lightened by 30 becomes (255,113,110).
        /// </summary>
        private Color Lighten(Color color, int amount)
        {
            return Color.FromArgb(color.A, Math.Min(255, color.R + amount), Math.Min(255, color.G + amount), Math.Min(255, color.B + amount));
        }

        /// <summary>
        /// Walks up the parent chain to the control whose direct parent is itemsPanel. For a
        /// caption label the path is label, then PictureBox, then inner panel, then the outer panel
        /// that is returned. It returns null for itemsPanel itself or for any control outside it.
        /// </summary>
        private Panel FindItemPanel(Control control)
        {
            // 通过父级链查找外层 Panel
            while (control != null && control != itemsPanel)
            {
                if (control.Parent == itemsPanel)
                {
                    return control as Panel;
                }
                control = control.Parent;
            }
            return null;
        }

        /// <summary>
        /// Maps each preset key to its embedded image resource. Any other key gives null, and
        /// CreateItemPanel then builds a coloured text tile instead.
        /// </summary>
        private Image GetItemImage(string key)
        {
            // 根据代码加载对应图片（使用 Properties.Resources，通过属性访问）
            if (key == StringTable.llq()) return Resources.Bus_00100;
            if (key == StringTable.llu()) return Resources.Bus_00101;
            if (key == StringTable.llx()) return Resources.Bus_00102;
            if (key == StringTable.lma()) return Resources.Bus_00103;
            if (key == StringTable.lmc()) return Resources.Bus_00104;
            if (key == StringTable.lmf()) return Resources.Bus_00105;
            if (key == StringTable.llr()) return Resources.Bus_00200;
            if (key == StringTable.lmd()) return Resources.Bus_01004;
            if (key == StringTable.lmh()) return Resources.Bus_01006;
            if (key == StringTable.lmi()) return Resources.Bus_01007;
            if (key == StringTable.lls()) return Resources.Bus_02100;
            if (key == StringTable.llv()) return Resources.Bus_02101;
            if (key == StringTable.lly()) return Resources.Bus_02102;
            if (key == StringTable.lmb()) return Resources.Bus_02103;
            if (key == StringTable.lme()) return Resources.Bus_02104;
            if (key == StringTable.lmg()) return Resources.Bus_02105;
            if (key == StringTable.llt()) return Resources.Bus_02200;
            if (key == StringTable.llw()) return Resources.Bus_03001;
            if (key == StringTable.llz()) return Resources.Bus_03002;
            return null;
        }


        /// <summary>
        /// Records only left-button presses. The location is in the coordinates of whichever child
        /// received the press.
        /// </summary>
        private void BeginDragTracking(Panel panel, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                dragStart = e.Location;
                dragSource = panel;
            }
        }

        /// <summary>
        /// Movements of up to 10 pixels on both axes from the press are ignored, so a normal click
        /// does not start a drag. For example, from (5,5), a move to (14,12) is ignored but a move
        /// to (16,5) starts the drag. DoDragDrop does not return until the drop or cancel, after
        /// which the source colour and dragSource are reset.
        /// </summary>
        private void ContinueDrag(Panel panel, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dragSource == panel)
            {
                if (Math.Abs(e.X - dragStart.X) <= 10 && Math.Abs(e.Y - dragStart.Y) <= 10)
                {
                    return;
                }

                // 拖拽开始
                panel.BackColor = Color.FromArgb(100, 100, 200);
                Cursor.Current = Cursors.Hand;

                panel.DoDragDrop(panel, DragDropEffects.Move);

                // 拖拽结束
                panel.BackColor = Color.FromArgb(37, 37, 37);
                dragSource = null;
            }
        }

        /// <summary>
        /// Turning off the default drag cursors lets the hand cursor stay visible while dragging.
        /// </summary>
        private void Panel_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // 拖拽过程中显示手形光标
            e.UseDefaultCursors = false;
            Cursor.Current = Cursors.Hand;
        }

        /// <summary>
        /// Only drags that carry a Panel are accepted. The target under the cursor is shaded grey,
        /// but the source keeps its drag colour.
        /// </summary>
        private void Panel_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(Panel)))
            {
                e.Effect = DragDropEffects.Move;

                // 视觉反馈：拖拽目标高亮
                if (sender is Panel panel && panel != dragSource)
                {
                    panel.BackColor = Color.FromArgb(80, 80, 80);
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void Panel_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(Panel)))
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        private void Panel_DragLeave(object sender, EventArgs e)
        {
            // 恢复原始颜色
            if (sender is Panel panel && panel != dragSource)
            {
                panel.BackColor = Color.FromArgb(37, 37, 37);
            }
        }

        /// <summary>
        /// The tile's position in itemsPanel gives its index in items. For example, with A..F,
        /// moving B from 1 to 4 removes B to get A,C,D,E,F, then inserts it at 4 to get
        /// A,C,D,E,B,F. SetChildIndex produces the same control order, so the two lists stay
        /// aligned.
        /// </summary>
        private void Panel_DragDrop(object sender, DragEventArgs e)
        {
            if (sender is Panel panel)
            {
                // 恢复原始颜色
                panel.BackColor = Color.FromArgb(37, 37, 37);
            }

            if (sender is Panel target)
            {
                Panel dragged = e.Data.GetData(typeof(Panel)) as Panel;

                if (dragged != null)
                {
                    if (dragged == target)
                    {
                        return;
                    }

                    dragged.BackColor = Color.FromArgb(37, 37, 37);

                    // 获取拖拽项和目标的索引
                    int fromIndex = itemsPanel.Controls.IndexOf(dragged);
                    int toIndex = itemsPanel.Controls.IndexOf(target);

                    if (fromIndex < 0 || toIndex < 0)
                    {
                        return;
                    }

                    // 移动位置
                    itemsPanel.Controls.SetChildIndex(dragged, toIndex);

                    // 更新地址数据顺序
                    var movedItem = items[fromIndex];
                    items.RemoveAt(fromIndex);
                    if (fromIndex < toIndex)
                        items.Insert(toIndex, movedItem);
                    else
                        items.Insert(toIndex, movedItem);

                    // 保存顺序
                    SaveOrder();
                }
            }

            dragSource = null;
        }


        /// <summary>
        /// Disposes the designer container, if one exists, before the base form cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// A user's close is cancelled and the form is hidden instead, so the window and its loaded
        /// order live for the whole application run.
        /// </summary>
        private void ShortcutForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Visible = false;
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
        }

        /// <summary>
        /// Creates the header labels, the filling FlowLayoutPanel that holds the tiles, and the
        /// fixed-size, top-most, centred window, and wires the Load and FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            headerPanel = new Panel();
            hintLabel = new Label();
            titleLabel = new Label();
            itemsPanel = new FlowLayoutPanel();
            headerPanel.SuspendLayout();
            SuspendLayout();

            headerPanel.BackColor = Color.FromArgb(37, 37, 37);
            headerPanel.Controls.Add(titleLabel);
            headerPanel.Dock = DockStyle.Top;
            headerPanel.Location = new Point(0, 0);
            headerPanel.Name = StringTable.leo();
            headerPanel.Size = new Size(620, 40);
            headerPanel.TabIndex = 0;

            hintLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            hintLabel.Font = new Font(StringTable.GetString101(), 8F);
            hintLabel.ForeColor = Color.FromArgb(150, 150, 150);
            hintLabel.Location = new Point(420, 14);
            hintLabel.Name = StringTable.lmj();
            hintLabel.Size = new Size(190, 17);
            hintLabel.TabIndex = 1;
            hintLabel.Text = StringTable.lmk();
            hintLabel.TextAlign = ContentAlignment.MiddleRight;

            titleLabel.AutoSize = true;
            titleLabel.Font = new Font(StringTable.GetString101(), 12F, FontStyle.Bold, GraphicsUnit.Point, 129);
            titleLabel.ForeColor = Color.FromArgb(100, 181, 246);
            titleLabel.Location = new Point(12, 10);
            titleLabel.Name = StringTable.leu();
            titleLabel.Size = new Size(199, 21);
            titleLabel.TabIndex = 0;
            titleLabel.Text = StringTable.lml();

            itemsPanel.AutoScroll = false;
            itemsPanel.BackColor = Color.FromArgb(37, 37, 37);
            itemsPanel.Dock = DockStyle.Fill;
            itemsPanel.Location = new Point(0, 0);
            itemsPanel.Name = StringTable.lmm();
            itemsPanel.Padding = new Padding(10);
            itemsPanel.Size = new Size(620, 470);
            itemsPanel.TabIndex = 1;

            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(620, 440);

            Controls.Add(itemsPanel);

            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = StringTable.lmn();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.jyg();
            TopMost = true;

            FormClosing += ShortcutForm_FormClosing;
            Load += ShortcutForm_Load;

            headerPanel.ResumeLayout(false);
            headerPanel.PerformLayout();
            ResumeLayout(false);
        }

        private IContainer components;
        private Panel headerPanel;
        private Label titleLabel;
        private Label hintLabel;
        private FlowLayoutPanel itemsPanel;
        /// <summary>
        /// The outer panel of a pending or active drag, set on a left press and cleared when a drag
        /// ends.
        /// </summary>
        private Panel dragSource;
        /// <summary>
        /// The press position that ContinueDrag measures the 10-pixel drag threshold against.
        /// </summary>
        private Point dragStart;
    }
}
