using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Overlay
{
    /// <summary>
    /// Icons for IconButton: a resource image scaled to a square of the given size, with each
    /// colour channel multiplied by the tint (so a white glyph takes the tint colour). Built once
    /// per name, size and tint and shared; callers must not dispose them.
    /// </summary>
    public static class ImageCache
    {
        private static readonly Dictionary<(string name, int size, int tint), Bitmap> icons = new Dictionary<(string name, int size, int tint), Bitmap>();

        /// <summary>
        /// Null when the resource does not exist.
        /// </summary>
        public static Bitmap GetTintedIcon(string name, int size, Color tint)
        {
            var key = (name, size, tint.ToArgb());
            if (icons.TryGetValue(key, out Bitmap cached))
            {
                return cached;
            }
            if (!(Quavarex.Properties.Resources.ResourceManager.GetObject(name, Quavarex.Properties.Resources.Culture) is Bitmap source))
            {
                return null;
            }
            Bitmap result = new Bitmap(size, size, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(result))
            using (ImageAttributes attributes = new ImageAttributes())
            {
                attributes.SetColorMatrix(new ColorMatrix(new float[][]
                {
                    new float[] { tint.R / 255f, 0, 0, 0, 0 },
                    new float[] { 0, tint.G / 255f, 0, 0, 0 },
                    new float[] { 0, 0, tint.B / 255f, 0, 0 },
                    new float[] { 0, 0, 0, 1, 0 },
                    new float[] { 0, 0, 0, 0, 1 }
                }));
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(source, new Rectangle(0, 0, size, size), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
            }
            icons[key] = result;
            return result;
        }
    }
}
