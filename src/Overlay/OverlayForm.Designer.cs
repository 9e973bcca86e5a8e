namespace Overlay
{
    public partial class OverlayForm : System.Windows.Forms.Form
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OverlayForm));
            canvas = new System.Windows.Forms.PictureBox();
            inputBox = new System.Windows.Forms.TextBox();
            refreshTimer = new System.Windows.Forms.Timer(components);
            contentPanel = new System.Windows.Forms.Panel();
            footerPanel = new System.Windows.Forms.Panel();
            iconButton11 = new System.Windows.Forms.PictureBox();
            iconButton9 = new System.Windows.Forms.PictureBox();
            iconButton10 = new System.Windows.Forms.PictureBox();
            voiceButton = new System.Windows.Forms.PictureBox();
            chatPanel = new System.Windows.Forms.Panel();
            chatLog = new System.Windows.Forms.RichTextBox();
            gaugeLeftLower = new System.Windows.Forms.PictureBox();
            gaugeLeftUpper = new System.Windows.Forms.PictureBox();
            gaugeRightLower = new System.Windows.Forms.PictureBox();
            gaugeRightUpper = new System.Windows.Forms.PictureBox();
            iconButton5 = new System.Windows.Forms.PictureBox();
            iconButton6 = new System.Windows.Forms.PictureBox();
            iconButton7 = new System.Windows.Forms.PictureBox();
            iconButton8 = new System.Windows.Forms.PictureBox();
            iconButton4 = new System.Windows.Forms.PictureBox();
            iconButton3 = new System.Windows.Forms.PictureBox();
            iconButton2 = new System.Windows.Forms.PictureBox();
            iconButton1 = new System.Windows.Forms.PictureBox();
            extraButton1 = new System.Windows.Forms.Button();
            extraButton2 = new System.Windows.Forms.Button();
            extraButton3 = new System.Windows.Forms.Button();
            extraButton4 = new System.Windows.Forms.Button();
            timeLabel = new System.Windows.Forms.Label();
            extraButton5 = new System.Windows.Forms.Button();
            statusBanner = new System.Windows.Forms.PictureBox();
            extraButton6 = new System.Windows.Forms.Button();
            resizeGrip = new System.Windows.Forms.Panel();
            animationTimer = new System.Windows.Forms.Timer(components);
            clockTimer = new System.Windows.Forms.Timer(components);
            headerPanel = new System.Windows.Forms.Panel();
            statusLabel = new System.Windows.Forms.Label();
            toolTip = new System.Windows.Forms.ToolTip(components);
            trayMenu = new System.Windows.Forms.ContextMenuStrip(components);
            contextMenuFirstItem = new System.Windows.Forms.ToolStripMenuItem();
            contextMenuSecondItem = new System.Windows.Forms.ToolStripMenuItem();
            contextMenuThirdItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(canvas)).BeginInit();
            contentPanel.SuspendLayout();
            footerPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(iconButton11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(voiceButton)).BeginInit();
            chatPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(gaugeLeftLower)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gaugeLeftUpper)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gaugeRightLower)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(gaugeRightUpper)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(statusBanner)).BeginInit();
            headerPanel.SuspendLayout();
            trayMenu.SuspendLayout();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            canvas.BackColor = System.Drawing.Color.Black;
            canvas.Location = new System.Drawing.Point(14, 14);
            canvas.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            canvas.Name = "pictureBox1";
            canvas.Size = new System.Drawing.Size(1088, 608);
            canvas.TabIndex = 2;
            canvas.TabStop = false;
            canvas.Click += new System.EventHandler(OnMouseUp);
            canvas.DragDrop += new System.Windows.Forms.DragEventHandler(OnDragDrop);
            canvas.DragEnter += new System.Windows.Forms.DragEventHandler(OnDragEnter2);
            canvas.Paint += new System.Windows.Forms.PaintEventHandler(OnPaintPlaceholders);
            canvas.MouseDown += new System.Windows.Forms.MouseEventHandler(OnBoardMouseDown);
            canvas.MouseMove += new System.Windows.Forms.MouseEventHandler(OnBoardMouseHover);
            canvas.MouseUp += new System.Windows.Forms.MouseEventHandler(OnBoardMouseUp);
            canvas.MouseWheel += new System.Windows.Forms.MouseEventHandler(OnMouseWheelZoom);
            // 
            // NT
            // 
            inputBox.BackColor = System.Drawing.Color.FromArgb(14, 42, 12);
            inputBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            inputBox.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            inputBox.ForeColor = System.Drawing.Color.White;
            inputBox.Location = new System.Drawing.Point(9, 9);
            inputBox.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            inputBox.Name = "NT";
            inputBox.Size = new System.Drawing.Size(984, 18);
            inputBox.TabIndex = 4;
            inputBox.AllowDrop = true;
            inputBox.TextChanged += new System.EventHandler(OnInputTextChanged);
            inputBox.KeyDown += new System.Windows.Forms.KeyEventHandler(OnFunctionKeyDown);
            inputBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(OnChatKeyPress);
            inputBox.KeyUp += new System.Windows.Forms.KeyEventHandler(OnInputKeyDown);
            inputBox.DragEnter += new System.Windows.Forms.DragEventHandler(OnDragEnter);
            inputBox.DragDrop += new System.Windows.Forms.DragEventHandler(OnFileDrop);
            // 
            // timer1
            // 
            refreshTimer.Enabled = true;
            refreshTimer.Interval = 270;
            refreshTimer.Tick += new System.EventHandler(LayoutBoardControls);
            // 
            // panel1
            // 
            contentPanel.BackColor = System.Drawing.Color.FromArgb(227, 161, 65);
            contentPanel.BackgroundImage = global::Quavarex.Properties.Resources.StatusBar;
            contentPanel.Controls.Add(footerPanel);
            contentPanel.Controls.Add(iconButton11);
            contentPanel.Controls.Add(iconButton9);
            contentPanel.Controls.Add(iconButton10);
            contentPanel.Controls.Add(voiceButton);
            contentPanel.Controls.Add(chatPanel);
            contentPanel.Controls.Add(gaugeLeftLower);
            contentPanel.Controls.Add(gaugeLeftUpper);
            contentPanel.Controls.Add(gaugeRightLower);
            contentPanel.Controls.Add(gaugeRightUpper);
            contentPanel.Controls.Add(iconButton5);
            contentPanel.Controls.Add(iconButton6);
            contentPanel.Controls.Add(iconButton7);
            contentPanel.Controls.Add(iconButton8);
            contentPanel.Controls.Add(iconButton4);
            contentPanel.Controls.Add(iconButton3);
            contentPanel.Controls.Add(iconButton2);
            contentPanel.Controls.Add(iconButton1);
            contentPanel.Controls.Add(extraButton1);
            contentPanel.Controls.Add(extraButton2);
            contentPanel.Controls.Add(extraButton3);
            contentPanel.Controls.Add(extraButton4);
            contentPanel.Controls.Add(timeLabel);
            contentPanel.Controls.Add(extraButton5);
            contentPanel.Controls.Add(statusBanner);
            contentPanel.Controls.Add(extraButton6);
            contentPanel.Controls.Add(resizeGrip);
            contentPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            contentPanel.Location = new System.Drawing.Point(0, 544);
            contentPanel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            contentPanel.Name = "panel1";
            contentPanel.Size = new System.Drawing.Size(1008, 217);
            contentPanel.TabIndex = 5;
            contentPanel.Click += new System.EventHandler(FocusOutputBox);
            contentPanel.Paint += new System.Windows.Forms.PaintEventHandler(OnPaintBackground);
            // 
            // panel2
            // 
            footerPanel.BackColor = System.Drawing.Color.FromArgb(14, 42, 12);
            footerPanel.Controls.Add(inputBox);
            footerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            footerPanel.ForeColor = System.Drawing.Color.FromArgb(14, 42, 12);
            footerPanel.Location = new System.Drawing.Point(0, 184);
            footerPanel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            footerPanel.Name = "panel2";
            footerPanel.Size = new System.Drawing.Size(1008, 33);
            footerPanel.TabIndex = 5;
            footerPanel.Paint += new System.Windows.Forms.PaintEventHandler(OnPaintForeground);
            // 
            // mm
            // 
            iconButton11.Image = ((System.Drawing.Image)(resources.GetObject("mm.Image")));
            iconButton11.Location = new System.Drawing.Point(226, 12);
            iconButton11.Name = "mm";
            iconButton11.Size = new System.Drawing.Size(32, 22);
            iconButton11.TabIndex = 32;
            iconButton11.TabStop = false;
            iconButton11.Click += new System.EventHandler(OnUpdateClick);
            iconButton11.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton11.MouseMove += new System.Windows.Forms.MouseEventHandler(OnUpdateHover);
            // 
            // pictureBox10
            // 
            iconButton9.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton9.Image = global::Quavarex.Properties.Resources.Btn_Map;
            iconButton9.Location = new System.Drawing.Point(306, 8);
            iconButton9.Name = "pictureBox10";
            iconButton9.Size = new System.Drawing.Size(35, 28);
            iconButton9.TabIndex = 30;
            iconButton9.TabStop = false;
            iconButton9.Click += new System.EventHandler(OnNewTabClick);
            iconButton9.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton9.MouseMove += new System.Windows.Forms.MouseEventHandler(OnExportHover);
            // 
            // pictureBox32
            // 
            iconButton10.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton10.Image = global::Quavarex.Properties.Resources.Btn_friends;
            iconButton10.Location = new System.Drawing.Point(183, 10);
            iconButton10.Name = "pictureBox32";
            iconButton10.Size = new System.Drawing.Size(35, 28);
            iconButton10.TabIndex = 31;
            iconButton10.TabStop = false;
            iconButton10.Click += new System.EventHandler(OnHistoryClick);
            iconButton10.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton10.MouseMove += new System.Windows.Forms.MouseEventHandler(OnRecentHover);
            // 
            // pictureBox31
            // 
            voiceButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            voiceButton.Cursor = System.Windows.Forms.Cursors.Hand;
            voiceButton.Image = global::Quavarex.Properties.Resources.Btn_Voice;
            voiceButton.Location = new System.Drawing.Point(569, 9);
            voiceButton.Name = "pictureBox31";
            voiceButton.Size = new System.Drawing.Size(27, 30);
            voiceButton.TabIndex = 29;
            voiceButton.TabStop = false;
            voiceButton.Click += new System.EventHandler(OnFooterClick);
            voiceButton.MouseLeave += new System.EventHandler(OnModeChanged);
            voiceButton.MouseMove += new System.Windows.Forms.MouseEventHandler(OnStatusHover);
            voiceButton.MouseUp += new System.Windows.Forms.MouseEventHandler(OnIndicatorMouseDown);
            // 
            // panel4
            // 
            chatPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            chatPanel.BackColor = System.Drawing.Color.FromArgb(42, 68, 37);
            chatPanel.Controls.Add(chatLog);
            chatPanel.Location = new System.Drawing.Point(0, 41);
            chatPanel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            chatPanel.Name = "panel4";
            chatPanel.Size = new System.Drawing.Size(1008, 140);
            chatPanel.TabIndex = 6;
            chatPanel.Paint += new System.Windows.Forms.PaintEventHandler(OnPaintOverlay);
            // 
            // richTextBox1
            // 
            chatLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            chatLog.BackColor = System.Drawing.Color.FromArgb(42, 68, 37);
            chatLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            chatLog.ForeColor = System.Drawing.Color.White;
            chatLog.Location = new System.Drawing.Point(6, 6);
            chatLog.Name = "richTextBox1";
            chatLog.ReadOnly = true;
            chatLog.Size = new System.Drawing.Size(1001, 128);
            chatLog.TabIndex = 0;
            chatLog.Text = App.Strings.StringTable.GetString31();
            chatLog.AllowDrop = true;
            chatLog.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(OnLinkClicked);
            chatLog.DragEnter += new System.Windows.Forms.DragEventHandler(OnDragEnter);
            chatLog.DragDrop += new System.Windows.Forms.DragEventHandler(OnFileDrop);
            chatLog.MouseUp += new System.Windows.Forms.MouseEventHandler(OnOutputMouseDown);
            // 
            // pictureBox20
            // 
            gaugeLeftLower.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            gaugeLeftLower.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox20.Image")));
            gaugeLeftLower.Location = new System.Drawing.Point(700, 24);
            gaugeLeftLower.Name = "pictureBox20";
            gaugeLeftLower.Size = new System.Drawing.Size(92, 10);
            gaugeLeftLower.TabIndex = 28;
            gaugeLeftLower.TabStop = false;
            // 
            // pictureBox19
            // 
            gaugeLeftUpper.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            gaugeLeftUpper.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox19.Image")));
            gaugeLeftUpper.Location = new System.Drawing.Point(700, 11);
            gaugeLeftUpper.Name = "pictureBox19";
            gaugeLeftUpper.Size = new System.Drawing.Size(77, 11);
            gaugeLeftUpper.TabIndex = 27;
            gaugeLeftUpper.TabStop = false;
            // 
            // pictureBox5
            // 
            gaugeRightLower.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            gaugeRightLower.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox5.Image")));
            gaugeRightLower.Location = new System.Drawing.Point(700, 24);
            gaugeRightLower.Name = "pictureBox5";
            gaugeRightLower.Size = new System.Drawing.Size(165, 10);
            gaugeRightLower.TabIndex = 26;
            gaugeRightLower.TabStop = false;
            // 
            // pictureBox6
            // 
            gaugeRightUpper.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            gaugeRightUpper.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox6.Image")));
            gaugeRightUpper.Location = new System.Drawing.Point(700, 11);
            gaugeRightUpper.Name = "pictureBox6";
            gaugeRightUpper.Size = new System.Drawing.Size(165, 10);
            gaugeRightUpper.TabIndex = 25;
            gaugeRightUpper.TabStop = false;
            // 
            // pictureBox23
            // 
            iconButton5.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton5.Image = global::Quavarex.Properties.Resources.Btn_Bus;
            iconButton5.Location = new System.Drawing.Point(267, 9);
            iconButton5.Name = "pictureBox23";
            iconButton5.Size = new System.Drawing.Size(28, 28);
            iconButton5.TabIndex = 24;
            iconButton5.TabStop = false;
            iconButton5.Click += new System.EventHandler(ShowSettingsPanel);
            iconButton5.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton5.MouseMove += new System.Windows.Forms.MouseEventHandler(OnSettingsHover);
            // 
            // pictureBox22
            // 
            iconButton6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            iconButton6.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton6.Image = global::Quavarex.Properties.Resources.Btn_Web;
            iconButton6.Location = new System.Drawing.Point(663, 9);
            iconButton6.Name = "pictureBox22";
            iconButton6.Size = new System.Drawing.Size(29, 27);
            iconButton6.TabIndex = 23;
            iconButton6.TabStop = false;
            iconButton6.Click += new System.EventHandler(ShowSearchPanel);
            iconButton6.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton6.MouseMove += new System.Windows.Forms.MouseEventHandler(OnSearchHover);
            // 
            // pictureBox21
            // 
            iconButton7.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton7.Image = global::Quavarex.Properties.Resources.Btn_Info;
            iconButton7.Location = new System.Drawing.Point(142, 9);
            iconButton7.Name = "pictureBox21";
            iconButton7.Size = new System.Drawing.Size(30, 30);
            iconButton7.TabIndex = 22;
            iconButton7.TabStop = false;
            iconButton7.Click += new System.EventHandler(ShowOptionsPanel);
            iconButton7.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton7.MouseMove += new System.Windows.Forms.MouseEventHandler(OnFileHover);
            // 
            // pictureBox24
            // 
            iconButton8.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton8.Image = global::Quavarex.Properties.Resources.Btn_Work;
            iconButton8.Location = new System.Drawing.Point(51, 9);
            iconButton8.Name = "pictureBox24";
            iconButton8.Size = new System.Drawing.Size(29, 30);
            iconButton8.TabIndex = 21;
            iconButton8.TabStop = false;
            iconButton8.Click += new System.EventHandler(ShowCommandPanel);
            iconButton8.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton8.MouseMove += new System.Windows.Forms.MouseEventHandler(OnCommandHover);
            // 
            // pictureBox25
            // 
            iconButton4.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton4.Image = global::Quavarex.Properties.Resources.Btn_Card;
            iconButton4.Location = new System.Drawing.Point(92, 5);
            iconButton4.Name = "pictureBox25";
            iconButton4.Size = new System.Drawing.Size(37, 32);
            iconButton4.TabIndex = 20;
            iconButton4.TabStop = false;
            iconButton4.Click += new System.EventHandler(ShowFilePanel);
            iconButton4.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton4.MouseMove += new System.Windows.Forms.MouseEventHandler(OnHelpHover);
            // 
            // pictureBox26
            // 
            iconButton3.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton3.Image = global::Quavarex.Properties.Resources.Btn_Item;
            iconButton3.Location = new System.Drawing.Point(12, 9);
            iconButton3.Name = "pictureBox26";
            iconButton3.Size = new System.Drawing.Size(27, 29);
            iconButton3.TabIndex = 19;
            iconButton3.TabStop = false;
            iconButton3.Click += new System.EventHandler(ShowHomePanel);
            iconButton3.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton3.MouseMove += new System.Windows.Forms.MouseEventHandler(OnHomeHover);
            // 
            // pictureBox4
            // 
            iconButton2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            iconButton2.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton2.Image = global::Quavarex.Properties.Resources.Btn_Block;
            iconButton2.Location = new System.Drawing.Point(597, 7);
            iconButton2.Name = "pictureBox4";
            iconButton2.Size = new System.Drawing.Size(31, 30);
            iconButton2.TabIndex = 30;
            iconButton2.TabStop = false;
            iconButton2.Click += new System.EventHandler(ShowDataPanel);
            iconButton2.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton2.MouseMove += new System.Windows.Forms.MouseEventHandler(OnViewerHover);
            // 
            // pictureBox3
            // 
            iconButton1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            iconButton1.Cursor = System.Windows.Forms.Cursors.Hand;
            iconButton1.Image = global::Quavarex.Properties.Resources.Btn_Setting;
            iconButton1.Location = new System.Drawing.Point(628, 9);
            iconButton1.Name = "pictureBox3";
            iconButton1.Size = new System.Drawing.Size(31, 30);
            iconButton1.TabIndex = 17;
            iconButton1.TabStop = false;
            iconButton1.Click += new System.EventHandler(OpenViewerWindowWithLog);
            iconButton1.MouseLeave += new System.EventHandler(OnRefreshRequested);
            iconButton1.MouseMove += new System.Windows.Forms.MouseEventHandler(OnLogHover);
            // 
            // button5
            // 
            extraButton1.Location = new System.Drawing.Point(584, 11);
            extraButton1.Name = "button5";
            extraButton1.Size = new System.Drawing.Size(57, 23);
            extraButton1.TabIndex = 16;
            extraButton1.Text = "button5";
            extraButton1.UseVisualStyleBackColor = true;
            extraButton1.Visible = false;
            // 
            // button4
            // 
            extraButton2.Location = new System.Drawing.Point(559, 14);
            extraButton2.Name = "button4";
            extraButton2.Size = new System.Drawing.Size(63, 23);
            extraButton2.TabIndex = 15;
            extraButton2.Text = "button4";
            extraButton2.UseVisualStyleBackColor = true;
            extraButton2.Visible = false;
            // 
            // button3
            // 
            extraButton3.Location = new System.Drawing.Point(540, 7);
            extraButton3.Name = "button3";
            extraButton3.Size = new System.Drawing.Size(57, 23);
            extraButton3.TabIndex = 14;
            extraButton3.Text = "button3";
            extraButton3.UseVisualStyleBackColor = true;
            extraButton3.Visible = false;
            // 
            // button2
            // 
            extraButton4.Location = new System.Drawing.Point(515, 10);
            extraButton4.Name = "button2";
            extraButton4.Size = new System.Drawing.Size(56, 23);
            extraButton4.TabIndex = 13;
            extraButton4.Text = "button2";
            extraButton4.UseVisualStyleBackColor = true;
            extraButton4.Visible = false;
            // 
            // pictureBox30
            // 
            timeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            timeLabel.BackColor = System.Drawing.Color.White;
            timeLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            timeLabel.Location = new System.Drawing.Point(899, 13);
            timeLabel.Name = "pictureBox30";
            timeLabel.Size = new System.Drawing.Size(86, 13);
            timeLabel.TabIndex = 12;
            timeLabel.Text = App.Strings.StringTable.GetString158();
            timeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // button44
            // 
            extraButton5.Location = new System.Drawing.Point(521, 10);
            extraButton5.Name = "button44";
            extraButton5.Size = new System.Drawing.Size(62, 23);
            extraButton5.TabIndex = 11;
            extraButton5.Text = "button44";
            extraButton5.UseVisualStyleBackColor = true;
            extraButton5.Visible = false;
            extraButton5.Click += new System.EventHandler(OpenLogWindow);
            // 
            // pictureBox29
            // 
            statusBanner.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            statusBanner.Image = global::Quavarex.Properties.Resources.StatusBn;
            statusBanner.Location = new System.Drawing.Point(871, 7);
            statusBanner.Name = "pictureBox29";
            statusBanner.Size = new System.Drawing.Size(134, 28);
            statusBanner.TabIndex = 10;
            statusBanner.TabStop = false;
            statusBanner.Click += new System.EventHandler(OnEmptyClick);
            // 
            // button1
            // 
            extraButton6.Location = new System.Drawing.Point(529, 6);
            extraButton6.Name = "button1";
            extraButton6.Size = new System.Drawing.Size(68, 30);
            extraButton6.TabIndex = 9;
            extraButton6.Text = App.Strings.StringTable.GetString103();
            extraButton6.UseVisualStyleBackColor = true;
            extraButton6.Visible = false;
            extraButton6.Click += new System.EventHandler(ShowMainPanel);
            // 
            // panel3
            // 
            resizeGrip.BackColor = System.Drawing.Color.FromArgb(209, 148, 54);
            resizeGrip.Cursor = System.Windows.Forms.Cursors.SizeNS;
            resizeGrip.Dock = System.Windows.Forms.DockStyle.Top;
            resizeGrip.Location = new System.Drawing.Point(0, 0);
            resizeGrip.Name = "panel3";
            resizeGrip.Size = new System.Drawing.Size(1008, 3);
            resizeGrip.TabIndex = 30;
            resizeGrip.MouseDown += new System.Windows.Forms.MouseEventHandler(OnSplitterMouseDown);
            resizeGrip.MouseMove += new System.Windows.Forms.MouseEventHandler(OnSplitterMouseMove);
            resizeGrip.MouseUp += new System.Windows.Forms.MouseEventHandler(OnSplitterMouseUp);
            // 
            // timer2
            // 
            animationTimer.Enabled = true;
            animationTimer.Tick += new System.EventHandler(OnClosedEmpty);
            // 
            // timer3
            // 
            clockTimer.Enabled = true;
            clockTimer.Interval = 1000;
            clockTimer.Tick += new System.EventHandler(OnGameTick);
            // 
            // panel5
            // 
            headerPanel.BackColor = System.Drawing.Color.Black;
            headerPanel.Controls.Add(canvas);
            headerPanel.Location = new System.Drawing.Point(45, 25);
            headerPanel.Name = "panel5";
            headerPanel.Size = new System.Drawing.Size(1024, 550);
            headerPanel.TabIndex = 6;
            headerPanel.Paint += new System.Windows.Forms.PaintEventHandler(OnPanelPaint);
            // 
            // label1
            // 
            statusLabel.AutoSize = true;
            statusLabel.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            statusLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            statusLabel.ForeColor = System.Drawing.Color.Yellow;
            statusLabel.Location = new System.Drawing.Point(12, 519);
            statusLabel.Name = "label1";
            statusLabel.Size = new System.Drawing.Size(273, 15);
            statusLabel.TabIndex = 3;
            statusLabel.Text = App.Strings.StringTable.jym();
            // 
            // contextMenuStrip1
            // 
            trayMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { contextMenuFirstItem, contextMenuSecondItem, contextMenuThirdItem });
            trayMenu.Name = "contextMenuStrip1";
            trayMenu.Size = new System.Drawing.Size(111, 70);
            // 
            // toolStripMenuItem1
            // 
            contextMenuFirstItem.Name = "toolStripMenuItem1";
            contextMenuFirstItem.Size = new System.Drawing.Size(110, 22);
            contextMenuFirstItem.Text = "ToolStripMenuItem1";
            contextMenuFirstItem.Click += new System.EventHandler(OnReportClick);
            // 
            // toolStripMenuItem2
            // 
            contextMenuSecondItem.Name = "toolStripMenuItem2";
            contextMenuSecondItem.Size = new System.Drawing.Size(110, 22);
            contextMenuSecondItem.Text = "ToolStripMenuItem2";
            contextMenuSecondItem.Click += new System.EventHandler(OnFeedbackClick);
            // 
            // toolStripMenuItem3
            // 
            contextMenuThirdItem.Name = "toolStripMenuItem3";
            contextMenuThirdItem.Size = new System.Drawing.Size(110, 22);
            contextMenuThirdItem.Text = "ToolStripMenuItem3";
            contextMenuThirdItem.Click += new System.EventHandler(OnMenuHide);
            // 
            // form
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(1008, 761);
            this.Controls.Add(contentPanel);
            this.Controls.Add(statusLabel);
            this.Controls.Add(headerPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Quavarex";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(ShutdownApplication);
            this.Load += new System.EventHandler(OnFormLoad);
            this.Shown += new System.EventHandler(OnResizeEvent);
            this.Resize += new System.EventHandler(LayoutConsole);
            this.ResizeEnd += new System.EventHandler(SaveBoundsOnResize);
            ((System.ComponentModel.ISupportInitialize)(canvas)).EndInit();
            contentPanel.ResumeLayout(false);
            footerPanel.ResumeLayout(false);
            footerPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(iconButton11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(voiceButton)).EndInit();
            chatPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(gaugeLeftLower)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gaugeLeftUpper)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gaugeRightLower)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(gaugeRightUpper)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(iconButton1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(statusBanner)).EndInit();
            headerPanel.ResumeLayout(false);
            trayMenu.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        internal System.Windows.Forms.PictureBox canvas;
        internal System.Windows.Forms.TextBox inputBox;
        private System.Windows.Forms.Timer refreshTimer;
        private System.Windows.Forms.Panel contentPanel;
        private System.Windows.Forms.Panel footerPanel;
        private System.Windows.Forms.PictureBox iconButton11;
        private System.Windows.Forms.PictureBox iconButton9;
        private System.Windows.Forms.PictureBox iconButton10;
        private System.Windows.Forms.PictureBox voiceButton;
        private System.Windows.Forms.Panel chatPanel;
        internal System.Windows.Forms.RichTextBox chatLog;
        private System.Windows.Forms.PictureBox gaugeLeftLower;
        private System.Windows.Forms.PictureBox gaugeLeftUpper;
        private System.Windows.Forms.PictureBox gaugeRightLower;
        private System.Windows.Forms.PictureBox gaugeRightUpper;
        private System.Windows.Forms.PictureBox iconButton5;
        private System.Windows.Forms.PictureBox iconButton6;
        private System.Windows.Forms.PictureBox iconButton7;
        private System.Windows.Forms.PictureBox iconButton8;
        private System.Windows.Forms.PictureBox iconButton4;
        private System.Windows.Forms.PictureBox iconButton3;
        private System.Windows.Forms.PictureBox iconButton2;
        private System.Windows.Forms.PictureBox iconButton1;
        private System.Windows.Forms.Button extraButton1;
        private System.Windows.Forms.Button extraButton2;
        private System.Windows.Forms.Button extraButton3;
        private System.Windows.Forms.Button extraButton4;
        private System.Windows.Forms.Label timeLabel;
        private System.Windows.Forms.Button extraButton5;
        private System.Windows.Forms.PictureBox statusBanner;
        private System.Windows.Forms.Button extraButton6;
        private System.Windows.Forms.Panel resizeGrip;
        private System.Windows.Forms.Timer animationTimer;
        private System.Windows.Forms.Timer clockTimer;
        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ContextMenuStrip trayMenu;
        private System.Windows.Forms.ToolStripMenuItem contextMenuFirstItem;
        private System.Windows.Forms.ToolStripMenuItem contextMenuSecondItem;
        private System.Windows.Forms.ToolStripMenuItem contextMenuThirdItem;
    }
}
