/*
 * Builds a fixed-size dark window with two matching panels of five item slots each, an inventory
 * grid and a shared info panel. The left side is editable: its slots accept placement, and its
 * amount box reformats typed input and sends the bare digits to GameActions, while the left button
 * confirms that amount. The right side is display-only: LoadSlots fills it from
 * OverlayForm.GameItemIndex, and outside callers update it through SetRightAmount and
 * SetButtonState. When the user closes the form, it resets item states, reloads the slots, sends
 * an encoded message through OverlayForm and hides itself instead of being destroyed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Common;
using Overlay;
using App.Strings;
using Quavarex;

namespace Dialogs
{
    public class SlotAssignForm : BaseForm
    {
        public int FibonacciValue;
        /// <summary>
        /// Set while leftAmountBox_TextChanged rewrites the box text, because assigning Text raises
        /// TextChanged again and would otherwise re-enter the handler.
        /// </summary>
        private bool isFormatting = false;
        private IContainer components = null;

        private Panel leftPanel;
        private Panel rightPanel;
        private Label leftTitleLabel;
        private Label rightTitleLabel;

        private Label leftAmountLabel;
        private Label rightAmountLabel;

        public TextBox leftCaptionBox;
        public TextBox leftAmountBox;
        public TextBox rightAmountBox;
        public TextBox rightCaptionBox;

        public Button leftButton;
        public Button rightButton;

        private InventoryGrid inventoryGrid;

        private InfoPanel infoPanel;

        private ItemSlot leftSlot0;
        private ItemSlot leftSlot1;
        private ItemSlot leftSlot2;
        private ItemSlot leftSlot3;
        private ItemSlot leftSlot4;

        private ItemSlot rightSlot0;
        private ItemSlot rightSlot1;
        private ItemSlot rightSlot2;
        private ItemSlot rightSlot3;
        private ItemSlot rightSlot4;

        public SlotAssignForm()
        {
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
        }
        
        /// <summary>
        /// Empties only the five left slots and leaves the right slots unchanged.
        /// </summary>
        public void ClearSlots()
        {
            leftSlot0.Item = null;
            leftSlot1.Item = null;
            leftSlot2.Item = null;
            leftSlot3.Item = null;
            leftSlot4.Item = null;
        }

        /// <summary>
        /// Returns only the left slots, in index order, so each array position matches that slot's
        /// SourceId.
        /// </summary>
        public ItemSlot[] GetSlots()
        {
            return [leftSlot0, leftSlot1, leftSlot2, leftSlot3, leftSlot4];
        }
        /// <summary>
        /// Re-enables placement on the left slots and reloads the right slots from entries 0 to 4
        /// of the game item index. Each slot is refreshed after its fields change so that its
        /// display matches them.
        /// </summary>
        public void LoadSlots()
        {
            inventoryGrid.Refresh();

            leftSlot0.AllowPlace = true;
            leftSlot1.AllowPlace = true;
            leftSlot2.AllowPlace = true;
            leftSlot3.AllowPlace = true;
            leftSlot4.AllowPlace = true;

            leftSlot0.SourceId = 0;
            leftSlot1.SourceId = 1;
            leftSlot2.SourceId = 2;
            leftSlot3.SourceId = 3;
            leftSlot4.SourceId = 4;

            leftSlot0.RefreshSlot();
            leftSlot1.RefreshSlot();
            leftSlot2.RefreshSlot();
            leftSlot3.RefreshSlot();
            leftSlot4.RefreshSlot();

            // An exception on any index is swallowed, so the right slots after it keep their
            // previous items, while the refreshes below still run.
            try
            {
                rightSlot0.Item = OverlayForm.GameItemIndex[0];
                rightSlot1.Item = OverlayForm.GameItemIndex[1];
                rightSlot2.Item = OverlayForm.GameItemIndex[2];
                rightSlot3.Item = OverlayForm.GameItemIndex[3];
                rightSlot4.Item = OverlayForm.GameItemIndex[4];
            }
            catch
            {
                
            }

            rightSlot0.RefreshSlot();
            rightSlot1.RefreshSlot();
            rightSlot2.RefreshSlot();
            rightSlot3.RefreshSlot();
            rightSlot4.RefreshSlot();
        }

        /// <summary>
        /// Runs when the form loads and links the grid and all ten slots to the one shared info
        /// panel.
        /// </summary>
        private void SlotAssignForm_Load(object sender, EventArgs e)
        {
            leftButton.ForeColor = Color.White;
            leftButton.BackColor = Color.FromArgb(70, 130, 180);
            rightButton.ForeColor = Color.White;

            inventoryGrid.Owner = infoPanel;

            leftSlot0.InfoPanel = infoPanel;
            leftSlot1.InfoPanel = infoPanel;
            leftSlot2.InfoPanel = infoPanel;
            leftSlot3.InfoPanel = infoPanel;
            leftSlot4.InfoPanel = infoPanel;

            rightSlot0.InfoPanel = infoPanel;
            rightSlot1.InfoPanel = infoPanel;
            rightSlot2.InfoPanel = infoPanel;
            rightSlot3.InfoPanel = infoPanel;
            rightSlot4.InfoPanel = infoPanel;

            leftSlot0.SourceId = 0;
            leftSlot1.SourceId = 1;
            leftSlot2.SourceId = 2;
            leftSlot3.SourceId = 3;
            leftSlot4.SourceId = 4;

            rightSlot0.SourceId = 0;
            rightSlot1.SourceId = 1;
            rightSlot2.SourceId = 2;
            rightSlot3.SourceId = 3;
            rightSlot4.SourceId = 4;

            // Only the left slots get mode 1, and only the right slots have dragging disabled,
            // which keeps the right side display-only.
            leftSlot0.Mode = 1;
            leftSlot1.Mode = 1;
            leftSlot2.Mode = 1;
            leftSlot3.Mode = 1;
            leftSlot4.Mode = 1;

            rightSlot0.DragDisabled = true;
            rightSlot1.DragDisabled = true;
            rightSlot2.DragDisabled = true;
            rightSlot3.DragDisabled = true;
            rightSlot4.DragDisabled = true;
        }

        private void SlotAssignForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 重置物品状态
            foreach (var item in OverlayForm.GameItems)
            {
                // Items whose state equals the GetString53 entry keep it, and every other item is
                // reset to the GetString31 entry, which is also ItemRecord's default title.
                if (item.Value.state != StringTable.GetString53())
                {
                    item.Value.state = StringTable.GetString31();
                }
            }

            leftSlot0.Item = null;
            leftSlot1.Item = null;
            leftSlot2.Item = null;
            leftSlot3.Item = null;
            leftSlot4.Item = null;
            rightSlot0.Item = null;
            rightSlot1.Item = null;
            rightSlot2.Item = null;
            rightSlot3.Item = null;
            rightSlot4.Item = null;

            // Clearing and then reloading leaves the left slots empty and refills the right slots
            // from the game item index.
            LoadSlots();

            leftSlot0.SlotNumber = 24;
            leftSlot1.SlotNumber = 24;
            leftSlot2.SlotNumber = 24;
            leftSlot3.SlotNumber = 24;
            leftSlot4.SlotNumber = 24;

            var data2 = new Dictionary<string, string>
            {
                { StringTable.GetString426(), StringTable.GetString1174() },
                { StringTable.GetString1962(), StringTable.GetString889() }
            };
            // The call is not awaited here, so closing continues without waiting for it.
            OverlayForm.Instance().ValidateAsync(DictionaryEncoder.Encode(data2));

            // Hiding and cancelling keeps this instance alive so it can be shown again, while any
            // other close reason lets the form close normally.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Visible = false; // 隐藏窗口而不是销毁
                e.Cancel = true; // 取消关闭操作
            }
        }
        
        private void SlotAssignForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }
        /// <summary>
        /// Example: "00a1234567890123" keeps the digits "001234567890123", drops the leading zeros
        /// to get "1234567890123", is truncated to "123456789012", and that long is then formatted.
        /// Twelve digits always fit in a long, so TryParse succeeds on that path. Empty, digit-free
        /// or all-zero input returns the GetString158 entry.
        /// </summary>
        private string FormatAmount(string text)
        {
            // 空值保护
            if (string.IsNullOrEmpty(text))
            {
                return StringTable.GetString158();
            }

            // 1. 仅保留数字字符（过滤所有非数字内容）
            string digitsOnly = new(text.Where(char.IsDigit).ToArray());

            // 2. 处理空字符串
            if (string.IsNullOrEmpty(digitsOnly))
            {
                return StringTable.GetString158();
            }

            // 3. 删除前导零 
            digitsOnly = digitsOnly.TrimStart('0');
            if (string.IsNullOrEmpty(digitsOnly))
            {
                return StringTable.GetString158();
            }

            // 4. 截断：取前12位
            if (digitsOnly.Length > 12)
            {
                digitsOnly = digitsOnly[..12];
            }

            // 5. 格式化为带千分符的字符串
            if (long.TryParse(digitsOnly, out long num))
            {
                return num.ToString(StringTable.GetString758());
            }

            return StringTable.GetString158();
        }

        // 简洁的字符串除去提取数字的方法
        private string ExtractDigits(string text)
        {
            // 直接提取所有数字字符
            return new string(text.Where(char.IsDigit).ToArray());
        }
        /// <summary>
        /// Reformats the box on every change and keeps the caret near where the user typed. It then
        /// reports the digits to GameActions and clears any earlier confirmation, so the user must
        /// confirm again after any edit.
        /// </summary>
        private void leftAmountBox_TextChanged(object sender, EventArgs e)
        {
            if (isFormatting) return;
            isFormatting = true;

            try
            {
                string oldText = leftAmountBox.Text;
                int originalPosition = leftAmountBox.SelectionStart;
                // 原逗号数（用于稳光标定位）
                int oldCommaCount = oldText.Count(c => c == ',');

                // 清理 + 格式化
                string cleaned = FormatAmount(leftAmountBox.Text);
                leftAmountBox.Text = cleaned;

                // 新逗号数
                int newCommaCount = cleaned.Count(c => c == ',');
                // 计算新光标位置
                int commaDiff = newCommaCount - oldCommaCount;
                // Shifts the caret by the change in comma count, so if the old text had 1 comma
                // and the new text has 2, a caret at 5 moves to 6. The two clamps keep it inside
                // the new text.
                int newPosition = originalPosition + commaDiff;
                if (newPosition < 0) newPosition = 0;
                if (newPosition > cleaned.Length) newPosition = cleaned.Length;

                leftAmountBox.SelectionStart = newPosition;

                // 传出纯数字
                GameActions.SetAmount(ExtractDigits(cleaned));
                GameActions.SetAmountConfirmed(false);
            }
            finally
            {
                // Reset in finally so that an exception cannot leave the guard stuck and block all
                // later formatting.
                isFormatting = false;
            }
        }

        /// <summary>
        /// Backspace is the only non-digit key allowed here, but pasted text can still bring in
        /// other characters, and FormatAmount then strips them.
        /// </summary>
        private void leftAmountBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // 允许数字、退格键
            if (!char.IsDigit(e.KeyChar) &&
                e.KeyChar != Convert.ToChar(Keys.Back))
            {
                e.Handled = true;
            }
        }
        // 添加键盘事件处理
        private void leftAmountBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete键不做拦截
            if (e.KeyCode == Keys.Delete)
            {
                return;
            }

            // Ctrl+A 特殊处理
            if (e.Control && e.KeyCode == Keys.A)
            {
                leftAmountBox.SelectAll();
                e.Handled = true;
                // SuppressKeyPress keeps the A keystroke from reaching KeyPress after the
                // selection is made.
                e.SuppressKeyPress = true;
            }
        }
        /// <summary>
        /// Marks the current amount as confirmed, and the next edit of the amount box sets it back
        /// to false.
        /// </summary>
        private void leftButton_Click(object sender, EventArgs e)
        {
            GameActions.SetAmountConfirmed(true);
        }

        /// <summary>
        /// Applies the same cleaning and 12-digit truncation as the left box.
        /// </summary>
        public void SetRightAmount(string amount)
        {
            rightAmountBox.Text = FormatAmount(amount);
        }

        /// <summary>
        /// Changes only the text and colour, so the button stays disabled as InitializeComponent
        /// set it.
        /// </summary>
        public void SetButtonState(bool active)
        {
            if (active)
            {
                rightButton.Text = StringTable.GetString848();
                rightButton.BackColor = Color.FromArgb(76 , 175, 80); // #4CAF50
            }
            else
            {
                rightButton.Text = StringTable.GetString849();
                rightButton.BackColor = Color.FromArgb(100, 100, 100);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing); 
        }

        /// <summary>
        /// Creates and places every control while layout is suspended. The slots are 44 pixels wide
        /// at a 52-pixel pitch (x = 15, 67, 119, 171, 223), and the right panel repeats the left
        /// panel's layout 296 pixels further right.
        /// </summary>
        private void InitializeComponent()
        {
            leftPanel = new Panel();
            rightPanel = new Panel();
            leftTitleLabel = new Label();
            rightTitleLabel = new Label();
            leftAmountLabel = new Label();
            rightAmountLabel = new Label();
            leftButton = new Button();
            leftCaptionBox = new TextBox();
            leftAmountBox = new TextBox();
            rightAmountBox = new TextBox();
            rightCaptionBox = new TextBox();
            rightButton = new Button();
            
            inventoryGrid = new InventoryGrid();
            infoPanel = new InfoPanel();
            leftSlot0 = new ItemSlot();
            leftSlot1 = new ItemSlot();
            leftSlot2 = new ItemSlot();
            leftSlot3 = new ItemSlot();
            leftSlot4 = new ItemSlot();
            rightSlot0 = new ItemSlot();
            rightSlot1 = new ItemSlot();
            rightSlot2 = new ItemSlot();
            rightSlot3 = new ItemSlot();
            rightSlot4 = new ItemSlot();
            SuspendLayout();
            
            // leftPanel
            leftPanel.BackColor = Color.FromArgb(50, 50, 50);
            leftPanel.Location = new Point(12, 12);
            leftPanel.Name = StringTable.GetString2362();
            leftPanel.Size = new Size(280, 160);
            leftPanel.TabIndex = 0;
            
            // leftTitleLabel
            leftTitleLabel.BackColor = Color.FromArgb(70, 130, 180);
            leftTitleLabel.Font = new Font(StringTable.GetString101(), 10F, FontStyle.Bold);
            leftTitleLabel.ForeColor = Color.White;
            leftTitleLabel.Location = new Point(0, 0);
            leftTitleLabel.Name = StringTable.GetString2363();
            leftTitleLabel.Size = new Size(280, 28);
            leftTitleLabel.TabIndex = 0;
            leftTitleLabel.Text = StringTable.GetString2364();
            leftTitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            leftPanel.Controls.Add(leftTitleLabel);
            
            // leftSlot0
            leftSlot0.AllowDrop = true;
            leftSlot0.BackColor = Color.FromArgb(30, 30, 30);
            leftSlot0.BorderStyle = BorderStyle.FixedSingle;
            leftSlot0.Location = new Point(15, 38);
            leftSlot0.Name = StringTable.GetString1313();
            leftSlot0.Size = new Size(44, 44);
            leftSlot0.TabIndex = 1;
            leftPanel.Controls.Add(leftSlot0);
            
            // leftSlot1
            leftSlot1.AllowDrop = true;
            leftSlot1.BackColor = Color.FromArgb(30, 30, 30);
            leftSlot1.BorderStyle = BorderStyle.FixedSingle;
            leftSlot1.Location = new Point(67, 38);
            leftSlot1.Name = StringTable.GetString1314();
            leftSlot1.Size = new Size(44, 44);
            leftSlot1.TabIndex = 2;
            leftPanel.Controls.Add(leftSlot1);
            
            // leftSlot2
            leftSlot2.AllowDrop = true;
            leftSlot2.BackColor = Color.FromArgb(30, 30, 30);
            leftSlot2.BorderStyle = BorderStyle.FixedSingle;
            leftSlot2.Location = new Point(119, 38);
            leftSlot2.Name = StringTable.GetString1315();
            leftSlot2.Size = new Size(44, 44);
            leftSlot2.TabIndex = 3;
            leftPanel.Controls.Add(leftSlot2);
            
            // leftSlot3
            leftSlot3.AllowDrop = true;
            leftSlot3.BackColor = Color.FromArgb(30, 30, 30);
            leftSlot3.BorderStyle = BorderStyle.FixedSingle;
            leftSlot3.Location = new Point(171, 38);
            leftSlot3.Name = StringTable.GetString1316();
            leftSlot3.Size = new Size(44, 44);
            leftSlot3.TabIndex = 4;
            leftPanel.Controls.Add(leftSlot3);
            
            // leftSlot4
            leftSlot4.AllowDrop = true;
            leftSlot4.BackColor = Color.FromArgb(30, 30, 30);
            leftSlot4.BorderStyle = BorderStyle.FixedSingle;
            leftSlot4.Location = new Point(223, 38);
            leftSlot4.Name = StringTable.GetString1317();
            leftSlot4.Size = new Size(44, 44);
            leftSlot4.TabIndex = 5;
            leftPanel.Controls.Add(leftSlot4);
            
            // 标签
            leftAmountLabel.ForeColor = Color.FromArgb(255, 215, 0);
            leftAmountLabel.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            leftAmountLabel.Location = new Point(15, 92);
            leftAmountLabel.Name = StringTable.GetString2365();
            leftAmountLabel.Size = new Size(30, 20);
            leftAmountLabel.TabIndex = 6;
            leftAmountLabel.Text = StringTable.GetString76();
            leftAmountLabel.TextAlign = ContentAlignment.MiddleLeft;
            leftPanel.Controls.Add(leftAmountLabel);
            
            // leftAmountBox
            leftAmountBox.BackColor = Color.FromArgb(30, 30, 30);
            leftAmountBox.BorderStyle = BorderStyle.FixedSingle;
            leftAmountBox.Font = new Font(StringTable.GetString101(), 10F);
            leftAmountBox.ForeColor = Color.White;
            leftAmountBox.Location = new Point(50, 90);
            leftAmountBox.Name = StringTable.GetString2366();
            leftAmountBox.Size = new Size(140, 25);
            leftAmountBox.TabIndex = 7;
            leftAmountBox.Text = StringTable.GetString158();
            leftAmountBox.TextAlign = HorizontalAlignment.Right;
            leftAmountBox.TextChanged += leftAmountBox_TextChanged;
            leftAmountBox.KeyPress += leftAmountBox_KeyPress;
            leftAmountBox.KeyDown += leftAmountBox_KeyDown;
            leftPanel.Controls.Add(leftAmountBox);
            
            leftCaptionBox.BackColor = Color.FromArgb(40, 40, 40);
            leftCaptionBox.BorderStyle = BorderStyle.None;
            leftCaptionBox.Font = new Font(StringTable.GetString101(), 9F);
            leftCaptionBox.ForeColor = Color.LightGray;
            leftCaptionBox.Location = new Point(15, 125);
            leftCaptionBox.Name = StringTable.GetString2367();
            leftCaptionBox.ReadOnly = true;
            leftCaptionBox.Size = new Size(175, 16);
            leftCaptionBox.TabIndex = 8;
            leftPanel.Controls.Add(leftCaptionBox);
            
            // leftButton
            leftButton.BackColor = Color.FromArgb(70, 130, 180);
            leftButton.Cursor = Cursors.Hand;
            leftButton.FlatAppearance.BorderSize = 0;
            leftButton.FlatStyle = FlatStyle.Flat;
            leftButton.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            leftButton.ForeColor = Color.White;
            leftButton.Location = new Point(198, 122);
            leftButton.Name = StringTable.GetString2368();
            leftButton.Size = new Size(70, 28);
            leftButton.TabIndex = 9;
            leftButton.Text = StringTable.GetString848();
            leftButton.UseVisualStyleBackColor = false;
            leftButton.Click += leftButton_Click;
            leftPanel.Controls.Add(leftButton);
            
            // rightPanel
            rightPanel.BackColor = Color.FromArgb(50, 50, 50);
            rightPanel.Location = new Point(308, 12);
            rightPanel.Name = StringTable.GetString2369();
            rightPanel.Size = new Size(280, 160);
            rightPanel.TabIndex = 10;
            
            // rightTitleLabel
            rightTitleLabel.BackColor = Color.FromArgb(180, 100, 100);
            rightTitleLabel.Font = new Font(StringTable.GetString101(), 10F, FontStyle.Bold);
            rightTitleLabel.ForeColor = Color.White;
            rightTitleLabel.Location = new Point(0, 0);
            rightTitleLabel.Name = StringTable.GetString2370();
            rightTitleLabel.Size = new Size(280, 28);
            rightTitleLabel.TabIndex = 0;
            rightTitleLabel.Text = StringTable.GetString2371();
            rightTitleLabel.TextAlign = ContentAlignment.MiddleLeft;
            rightPanel.Controls.Add(rightTitleLabel);
            
            // rightSlot0
            rightSlot0.AllowDrop = true;
            rightSlot0.BackColor = Color.FromArgb(30, 30, 30);
            rightSlot0.BorderStyle = BorderStyle.FixedSingle;
            rightSlot0.Location = new Point(15, 38);
            rightSlot0.Name = StringTable.GetString1318();
            rightSlot0.Size = new Size(44, 44);
            rightSlot0.TabIndex = 1;
            rightPanel.Controls.Add(rightSlot0);
            
            // rightSlot1
            rightSlot1.AllowDrop = true;
            rightSlot1.BackColor = Color.FromArgb(30, 30, 30);
            rightSlot1.BorderStyle = BorderStyle.FixedSingle;
            rightSlot1.Location = new Point(67, 38);
            rightSlot1.Name = StringTable.GetString1319();
            rightSlot1.Size = new Size(44, 44);
            rightSlot1.TabIndex = 2;
            rightPanel.Controls.Add(rightSlot1);
            
            // rightSlot2
            rightSlot2.AllowDrop = true;
            rightSlot2.BackColor = Color.FromArgb(30, 30, 30);
            rightSlot2.BorderStyle = BorderStyle.FixedSingle;
            rightSlot2.Location = new Point(119, 38);
            rightSlot2.Name = StringTable.GetString1320();
            rightSlot2.Size = new Size(44, 44);
            rightSlot2.TabIndex = 3;
            rightPanel.Controls.Add(rightSlot2);
            
            // rightSlot3
            rightSlot3.AllowDrop = true;
            rightSlot3.BackColor = Color.FromArgb(30, 30, 30);
            rightSlot3.BorderStyle = BorderStyle.FixedSingle;
            rightSlot3.Location = new Point(171, 38);
            rightSlot3.Name = StringTable.GetString1321();
            rightSlot3.Size = new Size(44, 44);
            rightSlot3.TabIndex = 4;
            rightPanel.Controls.Add(rightSlot3);
            
            // rightSlot4
            rightSlot4.AllowDrop = true;
            rightSlot4.BackColor = Color.FromArgb(30, 30, 30);
            rightSlot4.BorderStyle = BorderStyle.FixedSingle;
            rightSlot4.Location = new Point(223, 38);
            rightSlot4.Name = StringTable.GetString1322();
            rightSlot4.Size = new Size(44, 44);
            rightSlot4.TabIndex = 5;
            rightPanel.Controls.Add(rightSlot4);
            
            rightAmountLabel.ForeColor = Color.FromArgb(255, 215, 0);
            rightAmountLabel.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            rightAmountLabel.Location = new Point(15, 92);
            rightAmountLabel.Name = StringTable.GetString2372();
            rightAmountLabel.Size = new Size(30, 20);
            rightAmountLabel.TabIndex = 6;
            rightAmountLabel.Text = StringTable.GetString76();
            rightAmountLabel.TextAlign = ContentAlignment.MiddleLeft;
            rightPanel.Controls.Add(rightAmountLabel);
            rightAmountBox.BackColor = Color.FromArgb(30, 30, 30);
            rightAmountBox.BorderStyle = BorderStyle.FixedSingle;
            rightAmountBox.Font = new Font(StringTable.GetString101(), 10F);
            rightAmountBox.ForeColor = Color.White;
            rightAmountBox.Location = new Point(50, 90);
            rightAmountBox.Name = StringTable.GetString2373();
            rightAmountBox.ReadOnly = true;
            rightAmountBox.Size = new Size(140, 25);
            rightAmountBox.TabIndex = 7;
            rightAmountBox.Text = StringTable.GetString158();
            rightAmountBox.TextAlign = HorizontalAlignment.Right;
            rightPanel.Controls.Add(rightAmountBox);
            rightCaptionBox.BackColor = Color.FromArgb(40, 40, 40);
            rightCaptionBox.BorderStyle = BorderStyle.None;
            rightCaptionBox.Font = new Font(StringTable.GetString101(), 9F);
            rightCaptionBox.ForeColor = Color.LightGray;
            rightCaptionBox.Location = new Point(15, 125);
            rightCaptionBox.Name = StringTable.GetString2374();
            rightCaptionBox.ReadOnly = true;
            rightCaptionBox.Size = new Size(175, 16);
            rightCaptionBox.TabIndex = 8;
            rightPanel.Controls.Add(rightCaptionBox);
            
            // rightButton
            rightButton.BackColor = Color.FromArgb(100, 100, 100);
            rightButton.Cursor = Cursors.Hand;
            rightButton.FlatAppearance.BorderSize = 0;
            rightButton.FlatStyle = FlatStyle.Flat;
            rightButton.Font = new Font(StringTable.GetString101(), 9F, FontStyle.Bold);
            rightButton.ForeColor = Color.White;
            rightButton.Location = new Point(198, 122);
            rightButton.Name = StringTable.GetString2375();
            rightButton.Size = new Size(70, 28);
            rightButton.TabIndex = 9;
            rightButton.Text = StringTable.GetString849();
            rightButton.UseVisualStyleBackColor = false;
            rightButton.Enabled = false;
            rightPanel.Controls.Add(rightButton);
            
            // inventoryGrid
            inventoryGrid.Location = new Point(12, 185);
            inventoryGrid.Name = StringTable.GetString2376();
            inventoryGrid.Size = new Size(280, 218);
            inventoryGrid.TabIndex = 20;
            
            // infoPanel
            infoPanel.BackColor = Color.FromArgb(45, 45, 45);
            infoPanel.BorderStyle = BorderStyle.FixedSingle;
            infoPanel.Location = new Point(308, 185);
            infoPanel.Name = StringTable.GetString1647();
            infoPanel.Size = new Size(280, 218);
            infoPanel.TabIndex = 21;
            // 
            // SlotAssignForm
            // 
            AutoScaleMode = AutoScaleMode.None;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            BackColor = Color.FromArgb(37, 37, 37);
            ClientSize = new Size(600, 415);
            Controls.Add(leftPanel);
            Controls.Add(rightPanel);
            Controls.Add(inventoryGrid);
            Controls.Add(infoPanel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.GetString2377();
            StartPosition = FormStartPosition.CenterScreen;
            Text = StringTable.GetString1534();
            TopMost = true;
            FormClosing += SlotAssignForm_FormClosing;
            Load += SlotAssignForm_Load;
            KeyPreview = true;
            KeyDown += SlotAssignForm_KeyDown;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
