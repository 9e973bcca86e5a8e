using System.Drawing;
using System.Windows.Forms;

namespace Dialogs
{
    /// <summary>
    /// Top strip of the sales window. Its warning icon is shown or hidden by the server's panel
    /// message (MessageHandlers PanelUpdater) according to the shop code it sends.
    /// </summary>
    public class SalesHeaderBar : UserControl
    {
        public PictureBox WarningIcon;

        public SalesHeaderBar()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            WarningIcon = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)WarningIcon).BeginInit();
            SuspendLayout();
            WarningIcon.Image = SystemIcons.Warning.ToBitmap();
            WarningIcon.Location = new Point(4, 2);
            WarningIcon.Size = new Size(20, 20);
            WarningIcon.SizeMode = PictureBoxSizeMode.Zoom;
            WarningIcon.TabStop = false;
            WarningIcon.Visible = false;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.FromArgb(30, 30, 30);
            Controls.Add(WarningIcon);
            Size = new Size(254, 24);
            ((System.ComponentModel.ISupportInitialize)WarningIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
