namespace Dialogs
{
    partial class OptionsForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージドリソースを破棄する場合は true、破棄しない場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// このメソッドの内容をコード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.headerPanel = new System.Windows.Forms.Panel();
            this.titleLabel = new System.Windows.Forms.Label();
            this.noteLabel = new System.Windows.Forms.Label();
            this.optionPanel = new System.Windows.Forms.Panel();
            this.optionTitleLabel = new System.Windows.Forms.Label();
            this.tailscaleCheckBox = new System.Windows.Forms.CheckBox();
            this.remoteLightCheckBox = new System.Windows.Forms.CheckBox();
            this.remoteAlwaysCheckBox = new System.Windows.Forms.CheckBox();
            this.blockJoyConCheckBox = new System.Windows.Forms.CheckBox();
            this.blockVirtualPadCheckBox = new System.Windows.Forms.CheckBox();
            this.helpTabControl = new System.Windows.Forms.TabControl();
            this.whyTabPage = new System.Windows.Forms.TabPage();
            this.remainingTabPage = new System.Windows.Forms.TabPage();
            this.steamTabPage = new System.Windows.Forms.TabPage();
            this.nintendoTabPage = new System.Windows.Forms.TabPage();
            this.switchTabPage = new System.Windows.Forms.TabPage();
            this.remoteTabPage = new System.Windows.Forms.TabPage();
            this.whyTextBox = new System.Windows.Forms.RichTextBox();
            this.remainingTextBox = new System.Windows.Forms.RichTextBox();
            this.steamTextBox = new System.Windows.Forms.RichTextBox();
            this.nintendoTextBox = new System.Windows.Forms.RichTextBox();
            this.switchTextBox = new System.Windows.Forms.RichTextBox();
            this.remoteTextBox = new System.Windows.Forms.RichTextBox();
            this.footerPanel = new System.Windows.Forms.Panel();
            this.currentSettingsButton = new System.Windows.Forms.Button();
            this.keyBindingButton = new System.Windows.Forms.Button();
            this.addonLinkLabel = new System.Windows.Forms.LinkLabel();
            this.headerPanel.SuspendLayout();
            this.optionPanel.SuspendLayout();
            this.helpTabControl.SuspendLayout();
            this.whyTabPage.SuspendLayout();
            this.remainingTabPage.SuspendLayout();
            this.steamTabPage.SuspendLayout();
            this.nintendoTabPage.SuspendLayout();
            this.switchTabPage.SuspendLayout();
            this.remoteTabPage.SuspendLayout();
            this.footerPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            this.headerPanel.Controls.Add(this.noteLabel);
            this.headerPanel.Controls.Add(this.titleLabel);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "headerPanel";
            this.headerPanel.Size = new System.Drawing.Size(560, 40);
            this.headerPanel.TabIndex = 0;
            // 
            // titleLabel
            // 
            this.titleLabel.AutoSize = true;
            this.titleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.titleLabel.ForeColor = System.Drawing.Color.FromArgb(255, 213, 79);
            this.titleLabel.Location = new System.Drawing.Point(15, 10);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new System.Drawing.Size(200, 21);
            this.titleLabel.TabIndex = 0;
            this.titleLabel.Text = "🎮 コントローラー設定";
            // 
            // noteLabel
            // 
            this.noteLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.noteLabel.Font = new System.Drawing.Font("Yu Gothic UI", 8F);
            this.noteLabel.ForeColor = System.Drawing.Color.FromArgb(150, 150, 150);
            this.noteLabel.Location = new System.Drawing.Point(360, 14);
            this.noteLabel.Name = "noteLabel";
            this.noteLabel.Size = new System.Drawing.Size(190, 17);
            this.noteLabel.TabIndex = 1;
            this.noteLabel.Text = "※ 保存時のキー割り当て";
            this.noteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // optionPanel
            // 
            this.optionPanel.BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            this.optionPanel.Controls.Add(this.blockVirtualPadCheckBox);
            this.optionPanel.Controls.Add(this.blockJoyConCheckBox);
            this.optionPanel.Controls.Add(this.remoteAlwaysCheckBox);
            this.optionPanel.Controls.Add(this.remoteLightCheckBox);
            this.optionPanel.Controls.Add(this.tailscaleCheckBox);
            this.optionPanel.Controls.Add(this.optionTitleLabel);
            this.optionPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.optionPanel.Location = new System.Drawing.Point(0, 40);
            this.optionPanel.Name = "optionPanel";
            this.optionPanel.Size = new System.Drawing.Size(560, 168);
            this.optionPanel.TabIndex = 1;
            // 
            // optionTitleLabel
            // 
            this.optionTitleLabel.AutoSize = true;
            this.optionTitleLabel.Font = new System.Drawing.Font("Yu Gothic UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.optionTitleLabel.ForeColor = System.Drawing.Color.FromArgb(120, 220, 120);
            this.optionTitleLabel.Location = new System.Drawing.Point(15, 8);
            this.optionTitleLabel.Name = "optionTitleLabel";
            this.optionTitleLabel.Size = new System.Drawing.Size(200, 17);
            this.optionTitleLabel.TabIndex = 0;
            this.optionTitleLabel.Text = "🎯 入力端末（ターミナル）";
            // 
            // tailscaleCheckBox
            // 
            this.SetupCheckBox(this.tailscaleCheckBox, 35, "Tailscale VPN を利用する（リモート操作向け・軽量化重視）");
            // 
            // remoteLightCheckBox
            // 
            this.SetupCheckBox(this.remoteLightCheckBox, 60, "リモートデスクトップ時のみ軽量化（通常時はAI補正優先）");
            // 
            // remoteAlwaysCheckBox
            // 
            this.SetupCheckBox(this.remoteAlwaysCheckBox, 85, "リモートデスクトップ経由を常に軽量化と判定する");
            // 
            // blockJoyConCheckBox
            // 
            this.SetupCheckBox(this.blockJoyConCheckBox, 110, "実機Joy-Con/Proコントローラーの利用を禁止する");
            // 
            // blockVirtualPadCheckBox
            // 
            this.SetupCheckBox(this.blockVirtualPadCheckBox, 135, "仮想ゲームパッドソフトの利用を禁止する");
            // 
            // helpTabControl
            // 
            this.helpTabControl.Controls.Add(this.whyTabPage);
            this.helpTabControl.Controls.Add(this.remainingTabPage);
            this.helpTabControl.Controls.Add(this.steamTabPage);
            this.helpTabControl.Controls.Add(this.nintendoTabPage);
            this.helpTabControl.Controls.Add(this.switchTabPage);
            this.helpTabControl.Controls.Add(this.remoteTabPage);
            this.helpTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpTabControl.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            this.helpTabControl.Location = new System.Drawing.Point(0, 208);
            this.helpTabControl.Name = "helpTabControl";
            this.helpTabControl.Padding = new System.Drawing.Point(8, 4);
            this.helpTabControl.SelectedIndex = 0;
            this.helpTabControl.Size = new System.Drawing.Size(560, 282);
            this.helpTabControl.TabIndex = 2;
            // 
            // whyTabPage
            // 
            this.SetupTabPage(this.whyTabPage, "ℹ なぜ強制設定が必要なのか", this.whyTextBox);
            // 
            // remainingTabPage
            // 
            this.SetupTabPage(this.remainingTabPage, "⚙ ゲーム内に残る設定", this.remainingTextBox);
            // 
            // steamTabPage
            // 
            this.SetupTabPage(this.steamTabPage, "Steam編", this.steamTextBox);
            // 
            // nintendoTabPage
            // 
            this.SetupTabPage(this.nintendoTabPage, "任天堂編", this.nintendoTextBox);
            // 
            // switchTabPage
            // 
            this.SetupTabPage(this.switchTabPage, "Switch編", this.switchTextBox);
            // 
            // remoteTabPage
            // 
            this.SetupTabPage(this.remoteTabPage, "リモート操作（Tailscale）", this.remoteTextBox);
            // 
            // footerPanel
            // 
            this.footerPanel.BackColor = System.Drawing.Color.FromArgb(50, 50, 50);
            this.footerPanel.Controls.Add(this.addonLinkLabel);
            this.footerPanel.Controls.Add(this.keyBindingButton);
            this.footerPanel.Controls.Add(this.currentSettingsButton);
            this.footerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.footerPanel.Location = new System.Drawing.Point(0, 490);
            this.footerPanel.Name = "footerPanel";
            this.footerPanel.Size = new System.Drawing.Size(560, 50);
            this.footerPanel.TabIndex = 3;
            // 
            // currentSettingsButton
            // 
            this.currentSettingsButton.BackColor = System.Drawing.Color.FromArgb(70, 130, 180);
            this.currentSettingsButton.FlatAppearance.BorderSize = 0;
            this.currentSettingsButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.currentSettingsButton.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.currentSettingsButton.ForeColor = System.Drawing.Color.White;
            this.currentSettingsButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.currentSettingsButton.Location = new System.Drawing.Point(15, 12);
            this.currentSettingsButton.Name = "currentSettingsButton";
            this.currentSettingsButton.Size = new System.Drawing.Size(110, 28);
            this.currentSettingsButton.TabIndex = 0;
            this.currentSettingsButton.Text = "⚙ 現在の設定";
            this.currentSettingsButton.Click += new System.EventHandler(this.OnCurrentSettingsButtonClick);
            // 
            // keyBindingButton
            // 
            this.keyBindingButton.BackColor = System.Drawing.Color.FromArgb(70, 130, 180);
            this.keyBindingButton.FlatAppearance.BorderSize = 0;
            this.keyBindingButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.keyBindingButton.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.keyBindingButton.ForeColor = System.Drawing.Color.White;
            this.keyBindingButton.Cursor = System.Windows.Forms.Cursors.Hand;
            this.keyBindingButton.Location = new System.Drawing.Point(135, 12);
            this.keyBindingButton.Name = "keyBindingButton";
            this.keyBindingButton.Size = new System.Drawing.Size(110, 28);
            this.keyBindingButton.TabIndex = 1;
            this.keyBindingButton.Text = "🎮 キー割り当て";
            this.keyBindingButton.Click += new System.EventHandler(this.OnKeyBindingButtonClick);
            // 
            // addonLinkLabel
            // 
            this.addonLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addonLinkLabel.AutoSize = true;
            this.addonLinkLabel.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            this.addonLinkLabel.LinkColor = System.Drawing.Color.FromArgb(120, 200, 255);
            this.addonLinkLabel.ActiveLinkColor = System.Drawing.Color.FromArgb(180, 230, 255);
            this.addonLinkLabel.VisitedLinkColor = System.Drawing.Color.FromArgb(120, 200, 255);
            this.addonLinkLabel.Location = new System.Drawing.Point(370, 18);
            this.addonLinkLabel.Name = "addonLinkLabel";
            this.addonLinkLabel.Size = new System.Drawing.Size(180, 15);
            this.addonLinkLabel.TabIndex = 2;
            this.addonLinkLabel.TabStop = true;
            this.addonLinkLabel.Text = "🌟weltatec アドオン配布ページ";
            this.addonLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnAddonLinkClicked);
            // 
            // OptionsForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            this.ClientSize = new System.Drawing.Size(560, 540);
            this.Controls.Add(this.helpTabControl);
            this.Controls.Add(this.optionPanel);
            this.Controls.Add(this.headerPanel);
            this.Controls.Add(this.footerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "コントローラー設定";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.KeyPreview = true;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnFormKeyDown);
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.optionPanel.ResumeLayout(false);
            this.optionPanel.PerformLayout();
            this.helpTabControl.ResumeLayout(false);
            this.whyTabPage.ResumeLayout(false);
            this.remainingTabPage.ResumeLayout(false);
            this.steamTabPage.ResumeLayout(false);
            this.nintendoTabPage.ResumeLayout(false);
            this.switchTabPage.ResumeLayout(false);
            this.remoteTabPage.ResumeLayout(false);
            this.footerPanel.ResumeLayout(false);
            this.footerPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        private void SetupCheckBox(System.Windows.Forms.CheckBox checkBox, int top, string text)
        {
            checkBox.AutoSize = false;
            checkBox.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            checkBox.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            checkBox.Location = new System.Drawing.Point(20, top);
            checkBox.Size = new System.Drawing.Size(520, 22);
            checkBox.Text = text;
            checkBox.UseVisualStyleBackColor = true;
            checkBox.Cursor = System.Windows.Forms.Cursors.Hand;
            checkBox.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
        }

        private void SetupTabPage(System.Windows.Forms.TabPage tabPage, string title, System.Windows.Forms.RichTextBox textBox)
        {
            tabPage.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            tabPage.Controls.Add(textBox);
            tabPage.Padding = new System.Windows.Forms.Padding(8);
            tabPage.Text = "　" + title + "　";

            textBox.BackColor = System.Drawing.Color.FromArgb(37, 37, 37);
            textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            textBox.Font = new System.Drawing.Font("Yu Gothic UI", 9F);
            textBox.ForeColor = System.Drawing.Color.FromArgb(220, 220, 220);
            textBox.ReadOnly = true;
            textBox.DetectUrls = true;
        }

        #endregion

        private System.Windows.Forms.Panel headerPanel;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Label noteLabel;
        private System.Windows.Forms.Panel optionPanel;
        private System.Windows.Forms.Label optionTitleLabel;
        private System.Windows.Forms.CheckBox tailscaleCheckBox;
        private System.Windows.Forms.CheckBox remoteLightCheckBox;
        private System.Windows.Forms.CheckBox remoteAlwaysCheckBox;
        private System.Windows.Forms.CheckBox blockJoyConCheckBox;
        private System.Windows.Forms.CheckBox blockVirtualPadCheckBox;
        private System.Windows.Forms.TabControl helpTabControl;
        private System.Windows.Forms.TabPage whyTabPage;
        private System.Windows.Forms.TabPage remainingTabPage;
        private System.Windows.Forms.TabPage steamTabPage;
        private System.Windows.Forms.TabPage nintendoTabPage;
        private System.Windows.Forms.TabPage switchTabPage;
        private System.Windows.Forms.TabPage remoteTabPage;
        private System.Windows.Forms.RichTextBox whyTextBox;
        private System.Windows.Forms.RichTextBox remainingTextBox;
        private System.Windows.Forms.RichTextBox steamTextBox;
        private System.Windows.Forms.RichTextBox nintendoTextBox;
        private System.Windows.Forms.RichTextBox switchTextBox;
        private System.Windows.Forms.RichTextBox remoteTextBox;
        private System.Windows.Forms.Panel footerPanel;
        private System.Windows.Forms.Button currentSettingsButton;
        private System.Windows.Forms.Button keyBindingButton;
        private System.Windows.Forms.LinkLabel addonLinkLabel;
    }
}
