/*
 * Shows a status window for one character: ShowStatus copies the caller's values into fields, then
 * refreshes the labels, the HP bar, the buttons and the owner-only controls, and invalidates two
 * panels. Those panels' Paint handlers draw a five-axis radar and four gauge bars from the fields.
 * The isOpen flag, which only ShowStatus sets, decides whether the care buttons, the nine-slot
 * equipment grid and the storage gauges are shown and usable. It also decides whether slot
 * double-clicks and care clicks reach GameActions. SetItems and RefreshSlots map slot numbers to
 * items, and SetGauges repaints only the gauge bars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Common;
using App.Strings;
using Overlay;

namespace Dialogs {
    public class CharacterStatusForm : BaseForm {
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long Timestamp { get; set; }
        /// <summary>
        /// The private setter means only ShowStatus changes this after construction.
        /// </summary>
        public string Subtitle {
            get;
            private set;
        } = StringTable.GetString31();
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Tier { get; set; }
        /// <summary>
        /// BuildSlots creates exactly this many slots, and RefreshSlots only looks up keys 0
        /// through SlotCount - 1.
        /// </summary>
        public const int SlotCount = 9;
        /// <summary>
        /// BuildSlots adds slots in order, so a slot's list index equals its SlotNumber, which
        /// RefreshSlots relies on.
        /// </summary>
        public List<ItemSlot> slots = new List<ItemSlot>();
        /// <summary>
        /// SetItems replaces this with the caller's dictionary object itself, so the Clear in
        /// OnFormClosing empties that same object.
        /// </summary>
        public Dictionary<int, Quavarex.GameItem> itemsBySlot = new Dictionary<int, Quavarex.GameItem>();
        int level = 1;
        /// <summary>
        /// The radar reads these in the order 1, 3, 4, 5, 2, not in field order.
        /// </summary>
        int attribute1, attribute2, attribute3, attribute4, attribute5;
        int health = 100, maxHealth = 100;
        /// <summary>
        /// These defaults match ShowStatus's optional gauge parameters.
        /// </summary>
        int gauge1 = 50, gauge2, gauge3 = 100, gauge4 = 50;
        /// <summary>
        /// Changed by ShowStatus and by both care buttons; in UpdateButtons it only picks which
        /// button gets the highlighted colour.
        /// </summary>
        bool cleaningSelected;
        bool isSleeping;
        bool isCleaning;
        bool isOpen;
        /// <summary>
        /// Radar scale: a value of 250 reaches half the radius, and anything at or above 500
        /// reaches the outer ring.
        /// </summary>
        const int MaxAttributeValue = 500;

        private IContainer components;
        private Label lbName;
        private Label lbPetLevel;
        private Label lbStatus;
        private Label lbManagement;
        private Panel pnlRadar;
        private Label lbHp;
        private ProgressBar prsHp;
        private Label lbLabelEquip;
        private FlowLayoutPanel flpEquip;
        private Label lbStorage;
        private Panel pnlStorage;
        private Button btnSleep;
        private Button btnCleaning;

        public CharacterStatusForm() {
            // Must run before BuildSlots, which adds controls to flpEquip, a field that stays null
            // until InitializeComponent assigns it.
            InitializeComponent();
            WindowDarkMode.ApplyDarkMode(this);
            BuildSlots();
        }

        public bool IsOpen() {
            // False until the first ShowStatus call, so a freshly built form behaves as the
            // non-owner view.
            return isOpen;
        }

        void BuildSlots() {
            // Clearing first means a second call rebuilds the grid instead of appending nine more
            // slots.
            flpEquip.Controls.Clear();
            slots.Clear();
            for (int i = 0; i < SlotCount; i++) {
                var slot = new ItemSlot() {
                    SlotNumber = i,
                    Mode = 7,
                    AllowPlace = true,
                    Size = new Size(32, 32),
                    Margin = new Padding(1)
                };
                slot.DoubleClick += OnSlotDoubleClick;
                // AllowPlace set above is only a starting value; UpdateOwnerControls overwrites it
                // on every ShowStatus.
                slots.Add(slot);
                flpEquip.Controls.Add(slot);
            }
        }

        /// <summary>
        /// Double-click does nothing unless the owner view is open and the slot holds an item with
        /// a non-empty id. Type 8 sends UsePetItem. Type 9 sends TakeOffPetItem when wear is 1, and otherwise sends
        /// WearPetItem with the item's fileNum. Any other type is ignored.
        /// </summary>
        void OnSlotDoubleClick(object sender, EventArgs e) {
            if (!IsOpen()) return;
            var slot = sender as ItemSlot;
            // The null-conditional also covers a sender that is not an ItemSlot, because the as
            // cast yields null.
            if (slot?.Item == null || string.IsNullOrEmpty(slot.Item.id)) return;
            var item = slot.Item;
            if (item.type == 8) {
                GameActions.UsePetItem(slot.SlotNumber);
                return;
            }
            if (item.type == 9) {
                if (item.wear == 1) {
                    GameActions.TakeOffPetItem(slot.SlotNumber);
                    return;
                }
                GameActions.WearPetItem(slot.SlotNumber, item.fileNum);
                return;
            }
        }

        public void ShowStatus(string name, int currentHealth, int maximumHealth, int value1, int value2, int value3, int value4, int value5,
                        bool cleaning, bool sleeping, bool cleaningNow, long timestamp,
                        int tier = 0, int petLevel = 1, int gaugeValue1 = 50, int gaugeValue2 = 0, int gaugeValue3 = 100, int gaugeValue4 = 50, bool open = false, string subtitle = "") {
            // All fields are assigned before any Update method runs, because those methods and the
            // paint handlers read the fields rather than the parameters.
            lbName.Text = name;
            Timestamp = timestamp;
            isOpen = open;
            Subtitle = subtitle;
            Tier = tier;
            // Open shows mwu(). When not open, an empty subtitle shows GetString31(), and a
            // subtitle such as "abc" shows mwt() followed directly by "abc".
            lbManagement.Text = open ? StringTable.mwu() : string.IsNullOrEmpty(subtitle) ? StringTable.GetString31() : $"{StringTable.mwt()}{subtitle}";
            level = petLevel;
            health = currentHealth; maxHealth = maximumHealth;
            attribute1 = value1; attribute2 = value2; attribute3 = value3; attribute4 = value4; attribute5 = value5;
            gauge1 = gaugeValue1; gauge2 = gaugeValue2; gauge3 = gaugeValue3; gauge4 = gaugeValue4;
            cleaningSelected = cleaning; isSleeping = sleeping; isCleaning = cleaningNow;

            lbPetLevel.Text = $"{StringTable.kzd()}{level}";
            UpdateStatusLabel();
            // A zero or negative maximum falls back to 100. For example, 150 of 120 gives Maximum
            // 120 and Value 120, because the Min clamps the value.
            prsHp.Maximum = maximumHealth > 0 ? maximumHealth : 100;
            // currentHealth must not be negative, since ProgressBar.Value throws
            // ArgumentOutOfRangeException below Minimum, which is 0 here.
            prsHp.Value = Math.Min(currentHealth, prsHp.Maximum);
            UpdateButtons();
            UpdateOwnerControls();
            // Invalidate only queues a repaint; the radar and gauge panels draw later from the
            // fields set above.
            pnlRadar.Invalidate();
            pnlStorage.Invalidate();
            // The parameterless RequestPetState call is made only for the owner view, after every control has
            // been updated.
            if (IsOpen()) {
                GameActions.RequestPetState();
            }
        }

        /// <summary>
        /// Not sleeping gives mwv() in orange, sleeping and cleaning gives mww() in purple, and
        /// sleeping without cleaning gives GetString31() and leaves ForeColor unchanged.
        /// </summary>
        void UpdateStatusLabel() {
            if (!isSleeping) {
                lbStatus.Text = StringTable.mwv();
                lbStatus.ForeColor = Color.FromArgb(255, 200, 100);
                return;
            }
            if (isCleaning) {
                lbStatus.Text = StringTable.mww();
                lbStatus.ForeColor = Color.FromArgb(200, 150, 255);
                return;
            }
            lbStatus.Text = StringTable.GetString31();
        }

        void UpdateButtons() {
            // In the non-owner view both buttons are hidden and the sleep button is disabled, and
            // the method stops there.
            btnSleep.Visible = IsOpen();
            btnCleaning.Visible = IsOpen();
            btnSleep.Enabled = IsOpen();
            if (!IsOpen()) return;

            // Cleaning can only be chosen while sleeping and not already cleaning.
            bool canClean = IsOpen() && isSleeping && !isCleaning;
            btnCleaning.Enabled = canClean;

            if (IsOpen()) {
                if (!isSleeping || isCleaning) {
                    btnSleep.BackColor = Color.FromArgb(100, 70, 40);
                    btnCleaning.BackColor = Color.FromArgb(60, 60, 60);
                    // While the button is unusable, its text repeats the same status string that
                    // UpdateStatusLabel shows.
                    btnCleaning.Text = !isSleeping ? StringTable.mwv() : StringTable.mww();
                    return;
                }
                btnCleaning.Text = StringTable.mwx();
                // The highlight follows the locally selected mode: cleaning brightens the cleaning
                // button and dims sleep, otherwise the reverse.
                if (cleaningSelected) {
                    btnCleaning.BackColor = Color.FromArgb(100, 140, 100);
                    btnSleep.BackColor = Color.FromArgb(80, 60, 40);
                } else {
                    btnSleep.BackColor = Color.FromArgb(130, 90, 50);
                    btnCleaning.BackColor = Color.FromArgb(70, 100, 70);
                }
                return;
            }

            btnSleep.BackColor = Color.FromArgb(60, 60, 60);
            btnCleaning.BackColor = Color.FromArgb(60, 60, 60);
            btnCleaning.Text = StringTable.mwx();
        }

        void UpdateOwnerControls() {
            // Hiding the equipment and storage controls and blocking placement keep the non-owner
            // view read-only.
            bool visible = IsOpen();
            lbLabelEquip.Visible = visible;
            flpEquip.Visible = visible;
            lbStorage.Visible = visible;
            pnlStorage.Visible = visible;

            foreach (var slot in slots) {
                slot.AllowPlace = visible;
            }
        }

        public void SetItems(Dictionary<int, Quavarex.GameItem> items) {
            // A null map is treated as empty, which clears every slot.
            itemsBySlot = items ?? new Dictionary<int, Quavarex.GameItem>();
            RefreshSlots();
        }

        public void RefreshSlots() {
            for (int i = 0; i < slots.Count; i++) {
                // A key not present empties that slot, and keys outside 0–8 are ignored; {0: a, 4:
                // b, 12: c} fills slots 0 and 4 only.
                if (itemsBySlot.TryGetValue(i, out var item)) {
                    slots[i].Item = item;
                } else {
                    slots[i].Item = null;
                }
                slots[i].RefreshSlot();
                slots[i].Invalidate();
            }
            flpEquip.Invalidate();
        }

        public void RequestIncrease(int first, int second) {
            // Forwards both arguments unchanged; unlike the click handlers, this does not check
            // IsOpen.
            GameActions.AddToPetSlot(first, second);
        }

        public void RequestDecrease(int first, int second) {
            GameActions.RemoveFromPetSlot(first, second);
        }

        void OnRadarPaint(object sender, PaintEventArgs e) {
            var graphics = e.Graphics;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            int centerX = pnlRadar.Width / 2;
            // The centre sits 5 px below the panel's middle.
            int centerY = pnlRadar.Height / 2 + 5;
            // With the 210 by 165 panel, the centre is (105, 92), so the radius is 105 - 45 = 60
            // px, leaving room for labels drawn 30 px further out.
            int radius = Math.Min(centerX, centerY) - 45;
            string[] labels = { StringTable.mwy(), StringTable.mwz(), StringTable.mxa(), StringTable.mxb(), StringTable.mxc() };
            // Each label above is paired with the value at the same index, so both arrays must
            // keep the same order.
            int[] values = { attribute1, attribute3, attribute4, attribute5, attribute2 };
            double[] angles = new double[5];
            for (int i = 0; i < 5; i++) {
                // 顺时针，从-90度开始
                angles[i] = -90 + i * 72;
            }
            using (var gridPen = new Pen(Color.FromArgb(60, 80, 60), 1f)) {
                for (int ring = 1; ring <= 5; ring++) {
                    // The five rings sit at 12, 24, 36, 48 and 60 px for a 60 px radius.
                    float ringRadius = radius * ring / 5f;
                    var ringPoints = new PointF[5];
                    for (int i = 0; i < 5; i++) {
                        double angle = angles[i] * Math.PI / 180.0;
                        ringPoints[i] = new PointF(
                            centerX + (float)(ringRadius * Math.Cos(angle)),
                            centerY + (float)(ringRadius * Math.Sin(angle))
                        );
                    }
                    graphics.DrawPolygon(gridPen, ringPoints);
                }
                for (int i = 0; i < 5; i++) {
                    double angle = angles[i] * Math.PI / 180.0;
                    graphics.DrawLine(gridPen, centerX, centerY,
                        centerX + (float)(radius * Math.Cos(angle)),
                        centerY + (float)(radius * Math.Sin(angle))
                    );
                }
            }
            var valuePoints = new PointF[5];
            for (int i = 0; i < 5; i++) {
                // Division by a float keeps the fraction: 300 / 500 gives 0.6, which is 36 px at a
                // 60 px radius.
                float ratio = Math.Min(values[i] / (float)MaxAttributeValue, 1f);
                float valueRadius = radius * ratio;
                double angle = angles[i] * Math.PI / 180.0;
                valuePoints[i] = new PointF(
                    centerX + (float)(valueRadius * Math.Cos(angle)),
                    centerY + (float)(valueRadius * Math.Sin(angle))
                );
            }
            using (var fillBrush = new SolidBrush(Color.FromArgb(120, 100, 180, 100))) {
                graphics.FillPolygon(fillBrush, valuePoints);
            }
            using (var outlinePen = new Pen(Color.FromArgb(150, 220, 150), 2f)) {
                graphics.DrawPolygon(outlinePen, valuePoints);
            }
            using (var labelFont = new Font(StringTable.GetString101(), 9f, FontStyle.Bold)) {
                using (var valueFont = new Font(StringTable.GetString101(), 10f, FontStyle.Bold)) {
                    using (var labelBrush = new SolidBrush(Color.FromArgb(200, 200, 180))) {
                        using (var valueBrush = new SolidBrush(Color.FromArgb(120, 255, 120))) {
                            var format = new StringFormat() {
                                Alignment = StringAlignment.Center
                            };
                            for (int idx = 0; idx < 5; idx++) {
                                double angle = angles[idx] * Math.PI / 180.0;
                                float labelRadius = radius + 30;
                                float labelX = centerX + (float)(labelRadius * Math.Cos(angle));
                                float labelY = centerY + (float)(labelRadius * Math.Sin(angle));
                                // Axes 1 and 2 lie on the right and are pushed 20 px right, axes 3
                                // and 4 lie on the left and are pushed 20 px left, and all labels
                                // are raised 5 px.
                                if (idx == 0) {
                                    labelY -= 5;
                                } else if (idx == 1) {
                                    labelX += 20;
                                    labelY -= 5;
                                } else if (idx == 2) {
                                    labelX += 20;
                                    labelY -= 5;
                                } else if (idx == 3) {
                                    labelX -= 20;
                                    labelY -= 5;
                                } else if (idx == 4) {
                                    labelX -= 20;
                                    labelY -= 5;
                                }
                                // The name is drawn 7 px above the anchor and the number 5 px
                                // below it, both centred horizontally by the format.
                                graphics.DrawString(labels[idx], labelFont, labelBrush, labelX, labelY - 7f, format);
                                graphics.DrawString(values[idx].ToString(), valueFont, valueBrush, labelX, labelY + 5f, format);
                            }
                        }
                    }
                }
            }
        }

        void OnStoragePaint(object sender, PaintEventArgs e) {
            var graphics = e.Graphics;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            int barWidth = 45;
            int barHeight = 10;
            int left = 4;
            int top = 4;
            int rowHeight = 14;
            string[] labels = { StringTable.mxd(), StringTable.mxe(), StringTable.mxf(), StringTable.mxg() };
            // The second gauge is drawn inverted, so gauge2 = 30 fills 70 percent of its bar.
            int[] values = { gauge1, 100 - gauge2, gauge3, gauge4 };
            Color[] colors = {
            Color.FromArgb(200, 160, 80),
            Color.FromArgb(100, 200, 100),
            Color.FromArgb(200, 80, 80),
            Color.FromArgb(200, 200, 80)
        };
            using (var font = new Font(StringTable.GetString101(), 8f, FontStyle.Bold)) {
                using (var textBrush = new SolidBrush(Color.FromArgb(220, 220, 220))) {
                    using (var borderPen = new Pen(Color.FromArgb(100, 100, 100), 1f)) {
                        for (int i = 0; i < 4; i++) {
                            // The four rows start at y = 4, 18, 32 and 46, each 14 px apart.
                            int y = top + i * rowHeight;
                            graphics.DrawString(labels[i], font, textBrush, left, y - 1);
                            // The bar starts 34 px right of the text column, at x = 38, leaving
                            // room for the label.
                            var barRect = new Rectangle(left + 34, y, barWidth, barHeight);
                            graphics.FillRectangle(new SolidBrush(Color.FromArgb(40, 40, 40)), barRect);
                            graphics.DrawRectangle(borderPen, barRect);
                            // Values above 100 are capped. A value of 50 fills 45 × 0.5 = 22.5,
                            // truncated to 22 px, and a zero or negative result draws no fill.
                            int filled = (int)(barWidth * Math.Min(values[i], 100) / 100.0);
                            if (filled > 0) {
                                var fillRect = new Rectangle(left + 34, y, filled, barHeight);
                                graphics.FillRectangle(new SolidBrush(colors[i]), fillRect);
                            }
                        }
                    }
                }
            }
        }

        void OnSleepClick(object sender, EventArgs e) {
            if (!IsOpen()) return;
            // The local flag and colours change right away, without waiting for any reply to
            // SetPetCare.
            GameActions.SetPetCare(false);
            cleaningSelected = false;
            UpdateButtons();
        }

        void OnCleaningClick(object sender, EventArgs e) {
            if (!IsOpen()) return;
            GameActions.SetPetCare(true);
            cleaningSelected = true;
            UpdateButtons();
        }

        /// <summary>
        /// A user's close is cancelled and the form is only hidden, so the same instance can be shown
        /// again. The item map and slot contents are cleared so a later open does not show stale
        /// equipment before SetItems runs.
        /// </summary>
        void OnFormClosing(object sender, FormClosingEventArgs e) {
            Visible = false;
            // Only a UserClosing reason is cancelled; other reasons such as an application exit
            // let the close go ahead.
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            itemsBySlot.Clear();
            foreach (var slot in slots) {
                slot.Item = null;
                slot.RefreshSlot();
            }
        }

        public void SetGauges(int value1, int value2, int value3, int value4) {
            // Values are expected in 0–100, like ShowStatus's gauges; only the storage panel
            // repaints.
            gauge1 = value1;
            gauge2 = value2;
            gauge3 = value3;
            gauge4 = value4;
            pnlStorage.Invalidate();
        }

        protected override void Dispose(bool disposing) {
            // Disposes the designer container only during explicit disposal, then lets the base
            // form release its own resources.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the header, radar, HP bar and care buttons in a left column and the equipment
        /// grid and gauge panel in a right column of a fixed 345 by 310 client area, and wires the
        /// Paint, Click and FormClosing handlers. AutoScaleMode.None keeps these pixel sizes fixed,
        /// which the radar and gauge drawing math depends on.
        /// </summary>
        private void InitializeComponent() {
            this.lbName = new Label();
            this.lbPetLevel = new Label();
            this.lbStatus = new Label();
            this.lbManagement = new Label();
            this.pnlRadar = new Panel();
            this.lbHp = new Label();
            this.prsHp = new ProgressBar();
            this.lbLabelEquip = new Label();
            this.flpEquip = new FlowLayoutPanel();
            this.pnlStorage = new Panel();
            this.lbStorage = new Label();
            this.btnSleep = new Button();
            this.btnCleaning = new Button();
            this.SuspendLayout();
            // 
            // lbName
            // 
            this.lbName.Font = new Font(StringTable.GetString101(), 16f, FontStyle.Bold);
            this.lbName.ForeColor = Color.FromArgb(255, 220, 150);
            this.lbName.Location = new Point(15, 10);
            this.lbName.Name = StringTable.GetString102();
            this.lbName.Size = new Size(200, 32);
            this.lbName.TabIndex = 0;
            this.lbName.Text = StringTable.lyk();
            this.lbName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lbPetLevel
            // 
            this.lbPetLevel.Font = new Font(StringTable.GetString101(), 10f, FontStyle.Bold);
            this.lbPetLevel.ForeColor = Color.FromArgb(150, 200, 150);
            this.lbPetLevel.Location = new Point(15, 42);
            this.lbPetLevel.Name = StringTable.mxh();
            this.lbPetLevel.Size = new Size(80, 20);
            this.lbPetLevel.TabIndex = 1;
            this.lbPetLevel.Text = StringTable.mxi();
            this.lbPetLevel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lbStatus
            // 
            this.lbStatus.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            this.lbStatus.ForeColor = Color.FromArgb(200, 180, 100);
            this.lbStatus.Location = new Point(100, 42);
            this.lbStatus.Name = StringTable.mxj();
            this.lbStatus.Size = new Size(100, 20);
            this.lbStatus.TabIndex = 2;
            this.lbStatus.Text = StringTable.GetString31();
            this.lbStatus.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lbManagement
            // 
            this.lbManagement.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Regular);
            this.lbManagement.ForeColor = Color.FromArgb(160, 180, 210);
            this.lbManagement.Location = new Point(185, 14);
            this.lbManagement.Name = StringTable.mxk();
            this.lbManagement.Size = new Size(150, 22);
            this.lbManagement.TabIndex = 12;
            this.lbManagement.Text = StringTable.GetString31();
            this.lbManagement.TextAlign = ContentAlignment.MiddleRight;
            // 
            // pnlRadar
            // 
            this.pnlRadar.BackColor = Color.Transparent;
            this.pnlRadar.Location = new Point(10, 65);
            this.pnlRadar.Name = StringTable.mxl();
            this.pnlRadar.Size = new Size(210, 165);
            this.pnlRadar.TabIndex = 3;
            this.pnlRadar.Paint += new PaintEventHandler(this.OnRadarPaint);
            // 
            // lbHp
            // 
            this.lbHp.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            this.lbHp.ForeColor = Color.White;
            this.lbHp.Location = new Point(15, 235);
            this.lbHp.Name = StringTable.mxm();
            this.lbHp.Size = new Size(30, 18);
            this.lbHp.TabIndex = 4;
            this.lbHp.Text = StringTable.mxn();
            // 
            // prsHp
            // 
            this.prsHp.Location = new Point(48, 235);
            this.prsHp.Name = StringTable.mxo();
            this.prsHp.Size = new Size(170, 18);
            this.prsHp.TabIndex = 5;
            this.prsHp.Value = 100;
            // 
            // lbLabelEquip
            // 
            this.lbLabelEquip.Font = new Font(StringTable.GetString101(), 10f, FontStyle.Bold);
            this.lbLabelEquip.ForeColor = Color.FromArgb(180, 180, 180);
            this.lbLabelEquip.Location = new Point(230, 10);
            this.lbLabelEquip.Name = StringTable.mxp();
            this.lbLabelEquip.Size = new Size(100, 22);
            this.lbLabelEquip.TabIndex = 6;
            this.lbLabelEquip.Text = StringTable.mxq();
            this.lbLabelEquip.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // flpEquip
            // 
            this.flpEquip.BackColor = Color.FromArgb(25, 25, 25);
            this.flpEquip.BorderStyle = BorderStyle.None;
            this.flpEquip.Location = new Point(230, 35);
            this.flpEquip.Name = StringTable.mxr();
            this.flpEquip.Size = new Size(102, 102);
            this.flpEquip.TabIndex = 7;
            this.flpEquip.Padding = new Padding(0);
            // 
            // lbStorage
            // 
            this.lbStorage.Font = new Font(StringTable.GetString101(), 9f, FontStyle.Bold);
            this.lbStorage.ForeColor = Color.FromArgb(180, 180, 180);
            this.lbStorage.Location = new Point(230, 140);
            this.lbStorage.Name = StringTable.mxs();
            this.lbStorage.Size = new Size(100, 18);
            this.lbStorage.TabIndex = 8;
            this.lbStorage.Text = StringTable.mxt();
            this.lbStorage.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pnlStorage
            // 
            this.pnlStorage.BackColor = Color.FromArgb(25, 25, 25);
            this.pnlStorage.BorderStyle = BorderStyle.FixedSingle;
            this.pnlStorage.Location = new Point(230, 160);
            this.pnlStorage.Name = StringTable.mxu();
            this.pnlStorage.Size = new Size(100, 95);
            this.pnlStorage.TabIndex = 9;
            this.pnlStorage.Paint += new PaintEventHandler(this.OnStoragePaint);
            // 
            // btnSleep
            // 
            this.btnSleep.BackColor = Color.FromArgb(100, 70, 40);
            this.btnSleep.FlatAppearance.BorderSize = 0;
            this.btnSleep.FlatAppearance.MouseOverBackColor = Color.FromArgb(130, 90, 50);
            this.btnSleep.FlatStyle = FlatStyle.Flat;
            this.btnSleep.Font = new Font(StringTable.GetString101(), 10f, FontStyle.Bold);
            this.btnSleep.ForeColor = Color.White;
            this.btnSleep.Location = new Point(15, 265);
            this.btnSleep.Name = StringTable.mxv();
            this.btnSleep.Size = new Size(100, 32);
            this.btnSleep.TabIndex = 10;
            this.btnSleep.Text = StringTable.mxw();
            this.btnSleep.UseVisualStyleBackColor = false;
            this.btnSleep.Cursor = Cursors.Hand;
            this.btnSleep.Click += new EventHandler(this.OnSleepClick);
            // 
            // btnCleaning
            // 
            this.btnCleaning.BackColor = Color.FromArgb(70, 100, 70);
            this.btnCleaning.FlatAppearance.BorderSize = 0;
            this.btnCleaning.FlatAppearance.MouseOverBackColor = Color.FromArgb(90, 130, 90);
            this.btnCleaning.FlatStyle = FlatStyle.Flat;
            this.btnCleaning.Font = new Font(StringTable.GetString101(), 10f, FontStyle.Bold);
            this.btnCleaning.ForeColor = Color.White;
            this.btnCleaning.Location = new Point(120, 265);
            this.btnCleaning.Name = StringTable.mxx();
            this.btnCleaning.Size = new Size(100, 32);
            this.btnCleaning.TabIndex = 11;
            this.btnCleaning.Text = StringTable.mwx();
            this.btnCleaning.UseVisualStyleBackColor = false;
            this.btnCleaning.Cursor = Cursors.Hand;
            this.btnCleaning.Click += new EventHandler(this.OnCleaningClick);
            // 
            // CharacterStatusForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(40, 45, 50);
            this.ClientSize = new Size(345, 310);
            this.Controls.Add(this.lbName);
            this.Controls.Add(this.lbPetLevel);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.lbManagement);
            this.Controls.Add(this.pnlRadar);
            this.Controls.Add(this.lbHp);
            this.Controls.Add(this.prsHp);
            this.Controls.Add(this.lbLabelEquip);
            this.Controls.Add(this.flpEquip);
            this.Controls.Add(this.lbStorage);
            this.Controls.Add(this.pnlStorage);
            this.Controls.Add(this.btnSleep);
            this.Controls.Add(this.btnCleaning);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.mxy();
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.mxz();
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
        }
    }
}
