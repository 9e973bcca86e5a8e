using System.Drawing;
using System.Drawing.Drawing2D;

namespace App.Common
{
    /// <summary>Window and tray icons made from images or drawn in code.</summary>
    public static class IconFactory
    {
        /// <summary>The image scaled to a square icon of the given size.</summary>
        public static Icon ToSizedIcon(Image a, int b)
        {
            using (Bitmap bitmap = new Bitmap(a, b, b))
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
        }

        /// <summary>A 32 pixel envelope, used where no window icon is set.</summary>
        public static Icon MailIcon()
        {
            using (Bitmap bitmap = new Bitmap(32, 32))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Pen pen = new Pen(Color.FromArgb(70, 70, 70), 2f))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.Clear(Color.Transparent);
                    Rectangle body = new Rectangle(2, 7, 28, 19);
                    g.FillRectangle(Brushes.White, body);
                    g.DrawRectangle(pen, body);
                    g.DrawLines(pen, new[] { new Point(body.Left, body.Top), new Point(16, 18), new Point(body.Right, body.Top) });
                }
                return ToSizedIcon(bitmap, 32);
            }
        }
    }
}
