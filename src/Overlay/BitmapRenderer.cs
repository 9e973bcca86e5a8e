using System;
using Vortice.DCommon;
using Vortice.Direct2D1;
using Vortice.DXGI;
using Vortice.Mathematics;
using Vortice.WIC;
using AlphaMode = Vortice.DCommon.AlphaMode;
using PixelFormat = Vortice.DCommon.PixelFormat;

namespace Overlay
{
    /// <summary>
    /// Bitmap helpers bound to one render target: bitmaps from pixel buffers, and copies of a
    /// bitmap drawn faded or tinted. The bitmaps belong to that target, so a new target needs a new
    /// renderer.
    /// </summary>
    public class BitmapRenderer
    {
        private readonly ID2D1RenderTarget renderTarget;

        public BitmapRenderer(ID2D1RenderTarget renderTarget, IWICImagingFactory wicFactory)
        {
            this.renderTarget = renderTarget;
        }

        /// <summary>
        /// The pixels are read with a stride of width * 4 and premultiplied alpha, so the buffer
        /// must hold width * height * 4 bytes; anything shorter gives null.
        /// </summary>
        public unsafe ID2D1Bitmap CreateBitmap(byte[] pixels, int width, int height, Format format)
        {
            if (pixels == null || width <= 0 || height <= 0 || pixels.Length < width * height * 4)
            {
                return null;
            }
            BitmapProperties properties = new BitmapProperties(new PixelFormat(format, AlphaMode.Premultiplied));
            fixed (byte* data = pixels)
            {
                return renderTarget.CreateBitmap(new SizeI(width, height), (IntPtr)data, (uint)(width * 4), properties);
            }
        }

        /// <summary>A new bitmap of the same size holding the bitmap drawn at the given opacity (0..1).</summary>
        public ID2D1Bitmap FadeBitmap(ID2D1Bitmap bitmap, float amount)
        {
            Size size = bitmap.Size;
            using (ID2D1BitmapRenderTarget target = renderTarget.CreateCompatibleRenderTarget(size, null, null, CompatibleRenderTargetOptions.None))
            {
                target.BeginDraw();
                target.Clear(new Color4(0f, 0f, 0f, 0f));
                target.DrawBitmap(bitmap, new Rect(0f, 0f, size.Width, size.Height), Math.Clamp(amount, 0f, 1f), BitmapInterpolationMode.Linear, new Rect(0f, 0f, size.Width, size.Height));
                target.EndDraw();
                return target.Bitmap;
            }
        }

        /// <summary>
        /// A new bitmap of the same size where each channel is held at or below the tint's, so
        /// white takes the tint colour and darker pixels keep their shade. Transparency is kept.
        /// </summary>
        public ID2D1Bitmap TintBitmap(ID2D1Bitmap bitmap, byte red, byte green, byte blue)
        {
            Size size = bitmap.Size;
            using (ID2D1BitmapRenderTarget target = renderTarget.CreateCompatibleRenderTarget(size, null, null, CompatibleRenderTargetOptions.None))
            using (ID2D1DeviceContext context = target.QueryInterface<ID2D1DeviceContext>())
            using (ID2D1SolidColorBrush brush = target.CreateSolidColorBrush(new Color4(red / 255f, green / 255f, blue / 255f, 1f)))
            {
                Rect area = new Rect(0f, 0f, size.Width, size.Height);
                target.BeginDraw();
                target.Clear(new Color4(0f, 0f, 0f, 0f));
                target.DrawBitmap(bitmap, area, 1f, BitmapInterpolationMode.Linear, area);
                // Min blending takes the smaller of the drawn pixel and the tint per channel, alpha
                // included; the tint's alpha of 1 leaves the bitmap's alpha as it was.
                context.PrimitiveBlend = PrimitiveBlend.Min;
                target.FillRectangle(area, brush);
                context.PrimitiveBlend = PrimitiveBlend.SourceOver;
                target.EndDraw();
                return target.Bitmap;
            }
        }
    }
}
