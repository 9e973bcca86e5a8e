namespace Overlay
{
    public class InfoPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Label SubtitleLabel;
        public System.Windows.Forms.Label TitleLabel;
        // The sales window's offers call the two labels by these names.
        public System.Windows.Forms.Label NameLabel => TitleLabel;
        public System.Windows.Forms.Label DetailLabel => SubtitleLabel;

        public InfoPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージリソースかつマネージ リソースが破棄されるとき、true。もとのリソースかつファイナライザーのとき false 。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            TitleLabel = new System.Windows.Forms.Label();
            SubtitleLabel = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // TitleLabel
            // 
            TitleLabel.AutoSize = true;
            TitleLabel.Font = new System.Drawing.Font(App.Strings.StringTable.GetString101(), 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 129);
            TitleLabel.ForeColor = System.Drawing.Color.White;
            TitleLabel.Location = new System.Drawing.Point(10, 10);
            TitleLabel.Name = App.Strings.StringTable.GetString102();
            TitleLabel.Size = new System.Drawing.Size(43, 15);
            TitleLabel.TabIndex = 0;
            TitleLabel.Text = App.Strings.StringTable.GetString103();
            // 
            // SubtitleLabel
            // 
            SubtitleLabel.AutoSize = true;
            SubtitleLabel.ForeColor = System.Drawing.Color.White;
            SubtitleLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            SubtitleLabel.Location = new System.Drawing.Point(15, 35);
            SubtitleLabel.Name = App.Strings.StringTable.GetString104();
            SubtitleLabel.Size = new System.Drawing.Size(38, 15);
            SubtitleLabel.TabIndex = 1;
            SubtitleLabel.Text = App.Strings.StringTable.GetString70();
            // 
            // InfoPanel
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            BackColor = System.Drawing.Color.FromArgb(45, 45, 45);
            BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Controls.Add(SubtitleLabel);
            Controls.Add(TitleLabel);
            Name = App.Strings.StringTable.GetString105();
            Size = new System.Drawing.Size(250, 130);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
