/*
 * Holds the drawing data for an overlay and turns raw pixel bytes into displayable images. Sprite
 * records a grid cell, a size, sprite metadata, an optional Direct2D bitmap and an owning game
 * object, and computes a draw-order key when it is built or reset; SpritePool recycles Sprite
 * objects so they can be rebuilt in place. RgbBitmap expands 3-byte pixels to 4-byte pixels and
 * shows them, whole or in part, in WinForms PictureBox controls through one cached GDI+ bitmap.
 * PixelImage keeps a 4-byte-per-pixel buffer and makes one Direct2D bitmap from it per instance,
 * either from the whole buffer with premultiplied alpha or from a region whose alpha is derived
 * from the colour. SpriteData, SpriteSource, TileGrid and Tile are plain records that the other
 * types read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Vortice.Direct2D1;

namespace Overlay
{
    /// <summary>
    /// One drawable entry. Its position, size and sprite data are set by a constructor or by one of
    /// the Reset methods, and sortKey is worked out from them at that moment.
    /// </summary>
    public class Sprite
    {
        private int column;
        private int row;
        private int width;
        private int height;
        private int renderY;
        private int pixelX;
        private int pixelY;
        /// <summary>
        /// Extra vertical offset added into sortKey. It is copied from the owner's SortY, or zeroed
        /// by Reset and ResetWithSource.
        /// </summary>
        public int sortY;
        private uint bitmapId;
        private string label;
        private SpriteData data;
        private SpriteSource source;
        private ID2D1Bitmap bitmap;
        private Quavarex.GameObject owner;
        /// <summary>
        /// Draw-order key, written only by SetWidget. Changing the row, render Y or sortY
        /// afterwards through the setters leaves it unchanged until the next constructor or Reset
        /// call.
        /// </summary>
        public long sortKey;
        public int zIndex;
        public int GetColumn() { return column; }
        public void SetColumn(int value) { column = value; }
        public int GetRow() { return row; }
        public void SetRow(int value) { row = value; }
        public int GetWidth() { return width; }
        public void SetWidth(int value) { width = value; }
        public int GetHeight() { return height; }
        public void SetHeight(int value) { height = value; }
        public int GetRenderY() { return renderY; }
        public void SetRenderY(int value) { renderY = value; }
        public int GetPixelX() { return pixelX; }
        public void SetPixelX(int value) { pixelX = value; }
        public int GetPixelY() { return pixelY; }
        public void SetPixelY(int value) { pixelY = value; }
        public uint GetBitmapId() { return bitmapId; }
        private void SetBitmapId(uint value) { bitmapId = value; }
        public string GetLabel() { return label; }
        private void SetLabel(string value) { label = value; }
        public SpriteData GetData() { return data; }
        private void SetData(SpriteData value) { data = value; }
        public SpriteSource GetSource() { return source; }
        public void SetSource(SpriteSource value) { source = value; }
        public ID2D1Bitmap GetBitmap() { return bitmap; }
        public void SetBitmap(ID2D1Bitmap value) { bitmap = value; }
        public Quavarex.GameObject GetOwner() { return owner; }
        public void SetOwner(Quavarex.GameObject value) { owner = value; }
        /// <summary>
        /// Builds sortKey as row * 32 + (BoundBottom - BoundTop + Height) + renderY + sortY. The
        /// middle term is used only when sprite data is present. For example, row 3, BoundBottom
        /// 10, BoundTop 2, Height 16, renderY 5 and sortY 0 give 96 + 24 + 5 + 0 = 125.
        /// </summary>
        private void SetWidget()
        {
            long itemtotal = 0;
            if (GetData() != null)
            {
                // The cast to long makes the whole sum long arithmetic, so the signed bounds and
                // the uint Height mix without wrapping as uint.
                itemtotal = (long)GetData().BoundBottom - GetData().BoundTop + GetData().Height;
            }
            // The 32L keeps the row product in long, so a large row cannot overflow int before the
            // other terms are added.
            sortKey = GetRow() * 32L + itemtotal + GetRenderY() + sortY;
        }
        /// <summary>
        /// Id-based form. Label, source, bitmap and owner stay null, and renderY and sortY stay 0,
        /// so only the row and the data bounds feed sortKey.
        /// </summary>
        public Sprite(int column, int row, int width, int height, uint bitmapId, SpriteData data)
        {
            SetColumn(column);
            SetRow(row);
            SetWidth(width);
            SetHeight(height);
            SetBitmapId(bitmapId);
            SetData(data);
            SetPixelX(0);
            SetPixelY(0);
            SetWidget();
        }
        public Sprite(int column, int row, int width, int height, string label, SpriteData data, SpriteSource source)
        {
            SetColumn(column);
            SetRow(row);
            SetWidth(width);
            SetHeight(height);
            SetLabel(label);
            SetData(data);
            SetSource(source);
            SetPixelX(0);
            SetPixelY(0);
            SetWidget();
        }
        /// <summary>
        /// Takes its screen position, render Y and sortY from ligm, so ligm must not be null. PX is
        /// used unchanged here; ResetWithOwner adds its own hX offset.
        /// </summary>
        public Sprite(int column, int row, int width, int height, string label, SpriteData data, SpriteSource source, ID2D1Bitmap bmp, Quavarex.GameObject ligm)
        {
            SetColumn(column);
            SetRow(row);
            SetWidth(width);
            SetHeight(height);
            SetLabel(label);
            SetData(data);
            SetSource(source);
            SetBitmap(bmp);
            SetOwner(ligm);
            SetPixelX(ligm.PX);
            SetPixelY(ligm.PY);
            SetRenderY(ligm.RY);
            sortY = ligm.SortY;
            SetWidget();
        }
        /// <summary>
        /// Leaves every field at its default, with sortKey 0. SpritePool.Rent returns objects made
        /// this way, and they carry nothing until a Reset method fills them.
        /// </summary>
        public Sprite()
        {

        }
        /// <summary>
        /// Drops only the object references so a pooled sprite does not keep data, bitmaps or
        /// owners alive. The numeric fields, label, bitmap id and sortKey keep their last values.
        /// </summary>
        public void ClearReferences()

        {
            SetData(null);
            SetSource(null);
            SetBitmap(null);
            SetOwner(null);
        }
        /// <summary>
        /// Re-initialises every field for id-based use and recomputes sortKey. Fields from an
        /// earlier use, such as the label and owner, are cleared so nothing carries over from the
        /// previous sprite.
        /// </summary>
        public void Reset(
            int column, int row, int width, int height, uint bitmapId, SpriteData data
        )
        {
            SetColumn(column);
            SetRow(row);
            SetWidth(width);
            SetHeight(height);
            SetBitmapId(bitmapId);
            SetLabel(null);
            SetData(data);
            SetSource(null);
            SetBitmap(null);
            SetOwner(null);
            SetPixelX(0);
            SetPixelY(0);
            SetRenderY(0);
            sortY = 0;
            SetWidget();
        }
        /// <summary>
        /// Same as Reset but for label-and-source use; the bitmap id is set to 0 instead of being
        /// taken as an argument.
        /// </summary>
        public void ResetWithSource(
            int column, int row, int width, int height, string label, SpriteData data, SpriteSource source
        )
        {
            SetColumn(column);
            SetRow(row);
            SetWidth(width);
            SetHeight(height);
            SetBitmapId(0u);
            SetLabel(label);
            SetData(data);
            SetSource(source);
            SetBitmap(null);
            SetOwner(null);
            SetPixelX(0);
            SetPixelY(0);
            SetRenderY(0);
            sortY = 0;
            SetWidget();
        }
        /// <summary>
        /// Full re-initialisation from an owner. ligm must not be null because its position fields
        /// are read directly.
        /// </summary>
        public void ResetWithOwner(
            int column, int row, int width, int height, string label, SpriteData data, SpriteSource source, ID2D1Bitmap bmp, Quavarex.GameObject ligm
        )
        {
            SetColumn(column);
            SetRow(row);
            SetWidth(width);
            SetHeight(height);
            SetBitmapId(0u);
            SetLabel(label);
            SetData(data);
            SetSource(source);
            SetBitmap(bmp);
            SetOwner(ligm);
            // When hX is set, the sprite is drawn 32 pixels further right; PX 100 with hX true
            // gives a pixel X of 132.
            SetPixelX(ligm.PX + (ligm.hX ? 32 : 0));
            SetPixelY(ligm.PY);
            SetRenderY(ligm.RY);
            sortY = ligm.SortY;
            SetWidget();
        }
    }
    /// <summary>
    /// A last-in, first-out store of reusable Sprite objects. Rent hands back the most recently
    /// returned one, or a new empty Sprite when the store is empty.
    /// </summary>
    public static class SpritePool
    {
        /// <summary>
        /// The initial capacity of 2048 only pre-sizes the stack; the real limit is MaxPoolSize.
        /// </summary>
        private static readonly Stack<Sprite> Pool = new Stack<Sprite>(2048);
        /// <summary>
        /// Once 4096 sprites are held, Return keeps no more, and further returned objects are left
        /// to the garbage collector.
        /// </summary>
        private const int MaxPoolSize = 4096;
        /// <summary>
        /// A popped sprite still has the numbers and label from its last use, so callers should run
        /// one of the Reset methods before drawing it.
        /// </summary>
        public static Sprite Rent()
        {
            if (Pool.Count <= 0)
            {
                return new Sprite();
            }
            else
            {
                return Pool.Pop();
            }

        }
        public static void Return(Sprite obj)
        {
            // A null argument and a full pool both return without effect; in the full case the
            // object is neither cleared nor stored.
            if (obj == null || Pool.Count >= MaxPoolSize)
                return;

            // References are cleared before the sprite is stored, so a pooled sprite holds no data
            // objects, bitmaps or owners.
            obj.ClearReferences();
            Pool.Push(obj);
        }
        /// <summary>
        /// Returns each entry in order but leaves the list itself untouched, so the caller still
        /// holds references to every pooled object until it clears the list.
        /// </summary>
        public static void ReturnAll(List<Sprite> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                Return(list[i]);
            }
        }
    }
    /// <summary>
    /// Name plus frame index, frame count and duration, stored exactly as given.
    /// </summary>
    public class SpriteSource
    {
        public string Name;
        public uint FrameIndex;
        public uint FrameCount;
        public uint Duration;
        public SpriteSource(string name, uint frameIndex, uint frameCount, uint duration)
        {
            this.Name = name;
            this.FrameIndex = frameIndex;
            this.FrameCount = frameCount;
            this.Duration = duration;
        }
    }
    /// <summary>
    /// Image from 3-byte-per-pixel input, kept internally as 4 bytes per pixel with the fourth byte
    /// set to 255. It is shown through a GDI+ bitmap that is built once and reused for every
    /// display call.
    /// </summary>
    public class RgbBitmap
    {
        // RGBA字节数组
        private bool HaveExist;
        /// <summary>
        /// Width * height * 4 bytes, or null when the image was never built.
        /// </summary>
        private byte[] pixels;
        private int width;
        private int height;
        /// <summary>
        /// Made on first display by GetPic and never rebuilt afterwards.
        /// </summary>
        private Bitmap cachedBitmap;
        /// <summary>
        /// A zero width or height leaves pixels null and the image invalid. If any exception
        /// occurs, the empty catch keeps whatever state had been reached.
        /// </summary>
        public RgbBitmap(uint width, uint height, byte[] msbyte)
        {
            try
            {
                if (width == 0 || height == 0)
                {
                    HaveExist = false;
                    return;
                }

                this.width = (int)width;
                this.height = (int)height;

                // 现在存储RGBA数据，每像素4字节
                this.pixels = new byte[this.width * this.height * 4];

                // When msbyte is null or shorter than width * height * 3, no pixels are copied:
                // the buffer stays all zero, yet the image is still marked as existing.
                if (msbyte != null && msbyte.Length >= this.width * this.height * 3)
                {
                    // 原始数据是RGB(3字节/像素)，转换为RGBA(4字节/像素)
                    for (int y = 0; y < this.height; y++)
                    {
                        for (int x = 0; x < this.width; x++)
                        {
                            int srcIndex = (y * this.width + x) * 3; // RGB: R, G, B
                            int dstIndex = (y * this.width + x) * 4; // RGBA: R, G, B, A
                            this.pixels[dstIndex] = msbyte[srcIndex];
                            this.pixels[dstIndex + 1] = msbyte[srcIndex + 1];
                            this.pixels[dstIndex + 2] = msbyte[srcIndex + 2];
                            this.pixels[dstIndex + 3] = 255; // Alpha = 255
                        }
                    }
                }

                // Reached after both a successful copy and a skipped one, so IsValid reports only
                // that the dimensions were non-zero.
                HaveExist = true;
            }
            catch
            {
                // 异常时保持默认值
            }
        }
        /// <summary>
        /// Empty image: IsValid is false and every display method treats it as having nothing to
        /// show.
        /// </summary>
        public RgbBitmap()
        {
            pixels = null;
            HaveExist = false;
        }
        /// <summary>
        /// Builds the cached GDI+ bitmap from the pixel buffer on the first call and returns the
        /// same object on every later call.
        /// </summary>
        Bitmap GetPic()
        {
            if (this.cachedBitmap == null)
            {
                this.cachedBitmap = BitmapManager(pixels, this.width, this.height);
                // Magenta (255,0,255) is made fully transparent. The bitmap is built once and
                // cached, so later changes to pixels will not show.
                this.cachedBitmap.MakeTransparent(Color.FromArgb(255, 0, 255)); // 设置洋红色为透明
            }
            return this.cachedBitmap;
        }
        /// <summary>
        /// Each call draws the cached bitmap into a new 32-bit ARGB bitmap of the same size, so the
        /// PictureBox gets its own image instead of the cached one. With no pixels, the PictureBox
        /// image is cleared.
        /// </summary>
        public void DisplayIn(PictureBox pic)
        {
            // 确保使用的Bitmap格式为Format32bppArgb (允许透明度)
            if (pixels != null)
            {
                Bitmap bmp = GetPic();
                // Width and height must be positive here, because the Bitmap constructor rejects a
                // zero size.
                Bitmap resizedBmp = new Bitmap(this.width, this.height, PixelFormat.Format32bppArgb);

                using (Graphics g = Graphics.FromImage(resizedBmp))
                {
                    g.DrawImageUnscaled(bmp, 0, 0);
                }

                pic.Image = resizedBmp;
            }
            else
            {
                pic.Image = null;
            }
        }
        /// <summary>
        /// 将图像转换为PictureBox控件显示
        /// </summary>
        /// <param name="pic">目标PictureBox控件</param>
        public void DisplayTransparent(PictureBox pic)
        {
            // The existing PictureBox bitmap is reused only when its width, height and pixel
            // format all match; any mismatch gets a fresh bitmap.
            if (pixels != null)
            {
                Bitmap bmp = GetPic();

                // 如果PictureBox已有图像且尺寸相同，复用内存以减少GC压力
                Bitmap targetBmp = pic.Image as Bitmap;
                if (targetBmp == null || targetBmp.Width != this.width ||
                    targetBmp.Height != this.height || targetBmp.PixelFormat != PixelFormat.Format32bppArgb)
                {
                    // 创建新的Bitmap
                    targetBmp = new Bitmap(this.width, this.height, PixelFormat.Format32bppArgb);
                }

                // 清空目标图像并绘制
                using (Graphics g = Graphics.FromImage(targetBmp))
                {
                    // Clearing first matters when the bitmap is reused: transparent areas of the
                    // new picture would otherwise let the previous frame show through.
                    g.Clear(Color.Transparent);
                    g.DrawImageUnscaled(bmp, 0, 0);
                }

                pic.Image = targetBmp;
            }
            else
            {
                pic.Image = null;
            }
        }
        /// <summary>
        /// 从RGBA字节数组创建Bitmap图像
        /// </summary>
        /// <param name="imageBytes">RGBA字节数组</param>
        /// <param name="width">图像宽度</param>
        /// <param name="height">图像高度</param>
        /// <returns>Bitmap图像对象</returns>
        Bitmap BitmapManager(byte[] imageBytes, int width, int height)
        {
            // In a 32-bit-per-pixel bitmap each row is exactly width * 4 bytes, so a packed buffer
            // lines up with the locked rows and one block copy fills the whole image.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            // 锁定Bitmap的内存区域
            BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.WriteOnly,
                bitmap.PixelFormat
            );

            // 将RGBA数据直接复制到Bitmap的内存中
            Marshal.Copy(imageBytes, 0, data.Scan0, imageBytes.Length);

            // 解锁内存
            bitmap.UnlockBits(data);

            return bitmap;
        }
        /// <summary>
        /// Cuts the rectangle (sx, sy, sw, sh) out of the cached image. If the PictureBox has no
        /// image yet, the cut becomes its image; otherwise it is painted over the top-left corner
        /// of the existing image, leaving the rest in place. With no pixels, nothing changes.
        /// </summary>
        public void DisplayRegion(PictureBox pic, int sx, int sy, int sw, int sh)
        {
            if (pixels != null)
            {
                Bitmap bmp = GetPic();

                // sw and sh must be positive, because they size the new Bitmap. For example, (64,
                // 0, 32, 32) makes a 32 by 32 copy of the area from x 64 to x 95.
                Rectangle srcRect = new Rectangle(sx, sy, sw, sh); // 源图像的区域

                // 构建新的图像区域
                Bitmap newBmp = new Bitmap(srcRect.Width, srcRect.Height);
                using (Graphics g = Graphics.FromImage(newBmp))
                {
                    // 绘制指定区域到新的图像
                    g.DrawImage(bmp, new Rectangle(0, 0, newBmp.Width, newBmp.Height),
                            srcRect, GraphicsUnit.Pixel);
                }

                // 获取当前图像
                Bitmap oldbmp = pic.Image as Bitmap;
                // Only a Bitmap counts as an existing image; any other Image type is treated as
                // none.
                if (oldbmp == null)
                {
                    pic.Image = newBmp;
                }
                else
                {
                    // 合并新图像到旧图像
                    using (Graphics g = Graphics.FromImage(oldbmp))
                    {
                        g.DrawImage(newBmp, new Point(0, 0));
                    }
                    pic.Image = oldbmp;
                    // The temporary cut is disposed only in this branch; in the other branch it
                    // becomes the PictureBox image itself.
                    newBmp.Dispose();
                }
            }
        }
        /// <summary>
        /// DrawTo and Draw are the names the windows call DisplayIn, DisplayRegion and
        /// DisplayRegionAt by.
        /// </summary>
        public void DrawTo(PictureBox pic)
        {
            DisplayIn(pic);
        }
        public void DrawTo(PictureBox pic, int sx, int sy, int sw, int sh)
        {
            DisplayRegion(pic, sx, sy, sw, sh);
        }
        public void DrawTo(PictureBox pic, int dx, int dy, int sx, int sy, int sw, int sh)
        {
            DisplayRegionAt(pic, dx, dy, sx, sy, sw, sh);
        }
        public void Draw(PictureBox pic)
        {
            DisplayIn(pic);
        }
        public void Draw(PictureBox pic, int sx, int sy, int sw, int sh)
        {
            DisplayRegion(pic, sx, sy, sw, sh);
        }
        public void Draw(PictureBox pic, int dx, int dy, int sx, int sy, int sw, int sh)
        {
            DisplayRegionAt(pic, dx, dy, sx, sy, sw, sh);
        }
        /// <summary>
        /// Same cut as DisplayRegion, but when the PictureBox already has an image the cut is
        /// painted at (dx, dy). When there is no image yet, the cut becomes the image and dx and dy
        /// are not used.
        /// </summary>
        public void DisplayRegionAt(PictureBox pic, int dx, int dy, int sx, int sy, int sw, int sh)
        {
            if (pixels != null)
            {
                Bitmap bmp = GetPic();

                Rectangle srcRect = new Rectangle(sx, sy, sw, sh); // 源图像的区域

                // 构建新的图像区域
                Bitmap newBmp = new Bitmap(srcRect.Width, srcRect.Height);
                using (Graphics g = Graphics.FromImage(newBmp))
                {
                    // 绘制指定区域到新的图像
                    g.DrawImage(bmp, new Rectangle(0, 0, newBmp.Width, newBmp.Height),
                            srcRect, GraphicsUnit.Pixel);
                }

                // 获取当前图像
                Bitmap oldbmp = pic.Image as Bitmap;
                if (oldbmp == null)
                {
                    pic.Image = newBmp;
                }
                else
                {
                    // 合并新图像到旧图像
                    using (Graphics g = Graphics.FromImage(oldbmp))
                    {
                        // The region is placed at (dx, dy) on the existing image.
                        g.DrawImage(newBmp, new Point(dx, dy));
                    }
                    pic.Image = oldbmp;
                    newBmp.Dispose();
                }
            }
        }
        /// <summary>
        /// True once the size-checked constructor got non-zero dimensions, whether or not pixel
        /// data was supplied.
        /// </summary>
        public bool IsValid()
        {
            return HaveExist;
        }
    }
    /// <summary>
    /// A 4-byte-per-pixel buffer with its size and trim values, plus at most one Direct2D bitmap
    /// made from it. The bitmap is stored in the Bitmap field, and GetBitmap, CreateBitmap,
    /// GetRegionBitmap and CreateRegionBitmap all return that stored bitmap once it is set.
    /// </summary>
    public class PixelImage
    {
        // RGBA字节数组
        private bool HaveExist;
        private string name;
        /// <summary>
        /// Set only by the constructors. The first constructor adds the trims to the original size
        /// to get Width and Height.
        /// </summary>
        public readonly uint TrimLeft, TrimTop, OriginalWidth, OriginalHeight;
        public byte[] Pixels;
        public int Width;
        public int Height;
        /// <summary>
        /// Bytes per row, always Width * 4 wherever it is set.
        /// </summary>
        public int Stride;
        /// <summary>
        /// The single Direct2D bitmap for this instance. The first successful creation fixes it,
        /// whichever method makes it.
        /// </summary>
        public ID2D1Bitmap Bitmap;
        public uint Revision;
        /// <summary>
        /// Premultiplied copy of Pixels. SetPixels and Release clear it, and GetBitmap drops it
        /// after uploading.
        /// </summary>
        private byte[] premultipliedCache;
        public string GetName()
        {
            return name;
        }
        public void SetName(string value)
        {
            name = value;
        }
        /// <summary>
        /// After Release, the next GetBitmap call finds no pixels and returns null.
        /// </summary>
        public void Release()
        {
            // Release clears the pixel data and disposes the GPU bitmap; the Bitmap reference is
            // cleared too, so GetBitmap never returns the disposed object.
            Pixels = null;
            premultipliedCache = null;
            if (Bitmap != null)
            {
                Bitmap.Dispose();
                Bitmap = null;
            }
        }
        /// <summary>
        /// Replaces the buffer and size, and discards the premultiplied copy so it is rebuilt from
        /// the new data. An existing Direct2D bitmap is kept as it is.
        /// </summary>
        public void SetPixels(byte[] pixels, int width, int height)
        {
            Pixels = pixels;
            Width = width;
            Height = height;
            Stride = width * 4;
            premultipliedCache = null;
        }
        /// <summary>
        /// Returns a premultiplied copy of Pixels, or null when there are no pixels, the size is
        /// not positive, or the buffer is shorter than Width * Height * 4. The result is cached
        /// until the pixels change.
        /// </summary>
        public byte[] GetPremultipliedPixels()
        {
            if (premultipliedCache != null)
            {
                return premultipliedCache;
            }
            if (Pixels == null)
            {
                return null;
            }
            if (Width <= 0 || Height <= 0)
            {
                return null;
            }
            int size = Width * Height * 4;
            if (Pixels.Length < size)
            {
                return null;
            }
            byte[] output = new byte[size];

            // Each row writes only its own slice of output, so rows can safely run in parallel.
            void PremultiplyRow(int row)
            {
                int rowStart = row * Width * 4;
                for (int i = 0; i < Width; i++)
                {
                    int index = rowStart + i * 4;
                    byte c0 = Pixels[index];
                    byte c1 = Pixels[index + 1];
                    byte c2 = Pixels[index + 2];
                    byte alpha = Pixels[index + 3];
                    // A zero fourth byte has two meanings: black becomes fully clear, and any
                    // other colour is treated as fully opaque with its colour unchanged.
                    if (alpha == 0)
                    {
                        if (c0 == 0 && c1 == 0 && c2 == 0)
                        {
                            output[index] = 0;
                            output[index + 1] = 0;
                            output[index + 2] = 0;
                            output[index + 3] = 0;
                        }
                        else
                        {
                            output[index] = c0;
                            output[index + 1] = c1;
                            output[index + 2] = c2;
                            output[index + 3] = 255;
                        }
                    }
                    else if (alpha == 255)
                    {
                        output[index] = c0;
                        output[index + 1] = c1;
                        output[index + 2] = c2;
                        output[index + 3] = alpha;
                    }
                    else
                    {
                        // Partial alpha scales each channel, rounding down. For example, (200,
                        // 100, 50) with alpha 128 becomes (100, 50, 25). The product is at most
                        // 255 * 255, so int arithmetic cannot overflow.
                        output[index] = (byte)(c0 * alpha / 255);
                        output[index + 1] = (byte)(c1 * alpha / 255);
                        output[index + 2] = (byte)(c2 * alpha / 255);
                        output[index + 3] = alpha;
                    }
                }
            }

            // Images of at least 16384 pixels, such as 128 by 128, are processed in parallel by
            // rows; smaller ones run on the calling thread.
            if ((long)Height * (long)Width >= 16384L)
            {
                Parallel.For(0, Height, PremultiplyRow);
            }
            else
            {
                for (int row = 0; row < Height; row++)
                {
                    PremultiplyRow(row);
                }
            }
            premultipliedCache = output;
            return output;
        }
        /// <summary>
        /// Returns the stored bitmap if one exists; otherwise it tries to build one from the
        /// premultiplied pixels. A failed attempt returns null, and the next call tries again.
        /// </summary>
        public ID2D1Bitmap GetBitmap()
        {
            if (Bitmap != null)
            {
                return Bitmap;
            }
            if (Pixels != null)
            {
                byte[] premultiplied = GetPremultipliedPixels();
                if (premultiplied != null)
                {
                    // Uses the overlay form's current render target. CreateBitmap stores the
                    // result in Bitmap, which is why later calls return early.
                    ID2D1Bitmap created = CreateBitmap(OverlayForm.Instance().RenderTarget, premultiplied, Width, Height);
                    // The premultiplied copy is no longer needed once the GPU bitmap exists, so it
                    // is dropped. Pixels is kept, so the copy can be rebuilt later.
                    premultipliedCache = null;
                    return created;
                }
            }
            return null;
        }
        /// <summary>
        /// If a bitmap already exists, it is returned even when the arguments describe different
        /// pixels. Missing pixels, a size that is not positive, a missing render target, or a
        /// buffer shorter than width * 4 * height all return null.
        /// </summary>
        public unsafe ID2D1Bitmap CreateBitmap(ID2D1RenderTarget renderTarget, byte[] pixels, int width, int height)
        {
            if (Bitmap != null)
            {
                return Bitmap;
            }
            if (pixels == null)
            {
                return null;
            }
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            if (renderTarget == null)
            {
                return null;
            }
            // Rows are taken as tightly packed 4-byte pixels. For example, width 32 gives a pitch
            // of 128 bytes, and height 10 needs at least 1280 bytes.
            int pitch = width * 4;
            if (pixels.Length < pitch * height)
            {
                return null;
            }
            try
            {
                // The array is pinned so its address stays fixed while CreateBitmap reads from the
                // pointer.
                fixed (byte* ptr = pixels)
                {
                    IntPtr data = (IntPtr)ptr;
                    // Memory order is taken as blue, green, red, alpha, with colour already
                    // multiplied by alpha.
                    BitmapProperties properties = new BitmapProperties(new Vortice.DCommon.PixelFormat(Vortice.DXGI.Format.B8G8R8A8_UNorm, Vortice.DCommon.AlphaMode.Premultiplied));
                    Bitmap = renderTarget.CreateBitmap(new Vortice.Mathematics.SizeI(width, height), data, (uint)pitch, properties);
                }
            }
            catch
            {
                // If creation throws, Bitmap keeps its earlier value and null is returned.
                return null;
            }
            return Bitmap;
        }
        /// <summary>
        /// Builds an image of (originalWidth + trimLeft) by (originalHeight + trimTop). For
        /// example, 30 by 40 with trims of 2 and 3 gives 32 by 43, a stride of 128 and 5504 bytes.
        /// The image is always marked as loaded, even when msbyte is null.
        /// </summary>
        public PixelImage(uint trimLeft, uint trimTop, uint originalWidth, uint originalHeight, byte[] msbyte)
        {
            this.TrimLeft = trimLeft;
            this.TrimTop = trimTop;
            this.OriginalWidth = originalWidth;
            this.OriginalHeight = originalHeight;
            Width = (int)(originalWidth + trimLeft);
            Height = (int)(originalHeight + trimTop);
            Stride = Width * 4;
            // 确保元数据数组大小正确（RGBA格式，每像素4字节）
            int pixelDataSize = Height * Stride;
            // Only an exactly sized array is used directly, so the caller and this image share it.
            // Any other length is copied into a new zero-filled buffer: shorter input leaves zeros
            // at the end and longer input is cut off.
            if (msbyte != null && msbyte.Length == pixelDataSize)
            {
                // 元数据是RGBA格式，每像素4字节直接复制
                this.Pixels = msbyte;
            }
            else
            {
                // 如果大小不匹配，创建新的数组并安全复制数据
                this.Pixels = new byte[pixelDataSize];
                if (msbyte != null)
                {
                    Array.Copy(msbyte, 0, this.Pixels, 0, Math.Min(msbyte.Length, pixelDataSize));
                }
            }

            HaveExist = true;
        }
        /// <summary>
        /// Wraps msbyte as given, with no length check, and leaves the trims in place rather than
        /// adding them to the size. A null msbyte leaves every field at its default and IsLoaded
        /// false.
        /// </summary>
        public PixelImage(uint trimLeft, uint trimTop, byte[] msbyte, int msw, int msh)
        {
            if (msbyte == null)
            {
                return;
            }
            this.TrimLeft = trimLeft;
            this.TrimTop = trimTop;
            this.OriginalWidth = (uint)msw;
            this.OriginalHeight = (uint)msh;
            this.Width = msw;
            this.Height = msh;
            Stride = msw * 4;

            this.Pixels = msbyte;
            HaveExist = true;
        }
        public PixelImage()
        {
            Pixels = null;
            HaveExist = false;
        }
        /// <summary>
        /// Shows the whole buffer. The block copy uses the array's own length, so Pixels must be no
        /// longer than Width * Height * 4 bytes.
        /// </summary>
        public void ShowIn(PictureBox pic)
        {
            if (Pixels != null)
            {
                pic.Image = BitmapManager(Pixels, Width, Height);
            }
            else
            {
                pic.Image = null;
            }
        }
        System.Drawing.Bitmap BitmapManager(byte[] imageBytes, int width, int height)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb);

            // 锁定Bitmap的内存区域
            BitmapData data = bitmap.LockBits(
                new Rectangle(0, 0, width, height),
                ImageLockMode.WriteOnly,
                bitmap.PixelFormat
            );

            // 将RGBA数据直接复制到Bitmap的内存中
            Marshal.Copy(imageBytes, 0, data.Scan0, imageBytes.Length);

            // 解锁内存
            bitmap.UnlockBits(data);

            return bitmap;
        }
        /// <summary>
        /// Shows part of the image. Any failure along the way, including an empty or out-of-range
        /// region, ends with the PictureBox image cleared.
        /// </summary>
        public void ShowRegion(Rectangle region, PictureBox pic)
        {
            try
            {
                if (Pixels != null)
                {
                    // Exits early only when the region starts beyond both the right and bottom
                    // edges; a start beyond just one edge is caught by the negative-size check
                    // below.
                    if (Width < region.X && Height < region.Y)
                    {
                        pic.Image = null;
                        return;
                    }
                    // Clips the region to the right edge. For example, Width 100 with X 90 and
                    // width 20 gives width 10.
                    if (Width <= region.X + region.Width)
                    {
                        region.Width = Width - region.X;
                    }
                    if (Height <= region.Y + region.Height)
                    {
                        region.Height = Height - region.Y;
                    }
                    // A zero-sized result passes this check. CopyRegion then returns null and the
                    // bitmap step fails, so the catch clears the image.
                    if (region.Width < 0 || region.Height < 0)
                    {
                        pic.Image = null;
                        return;
                    }
                    byte[] regionPixels = CopyRegion(Pixels, Width, Height, region.X, region.Y, region.Width, region.Height);
                    pic.Image = BitmapManager(regionPixels, region.Width, region.Height);
                }
                else
                {
                    pic.Image = null;
                }
            }
            catch (Exception)
            {
                pic.Image = null;
            }
        }
        public byte[] GetPixels()
        {
            return Pixels;
        }
        /// <summary>
        /// Copies a rectangle into a new packed buffer, one row at a time. It returns null for bad
        /// sizes, for any part outside the source, or when a row would run past either buffer.
        /// </summary>
        private byte[] CopyRegion(byte[] source, int sourceWidth, int sourceHeight, int x, int y, int width, int height)
        {
            if (source == null || sourceWidth <= 0 || sourceHeight <= 0 || width <= 0 || height <= 0)
            {
                return null;
            }
            if (x < 0 || y < 0 || x + width > sourceWidth || y + height > sourceHeight)
            {
                return null;
            }
            byte[] result = new byte[width * height * 4];
            int sourceStride = sourceWidth * 4;
            int rowBytes = width * 4;
            for (int row = 0; row < height; row++)
            {
                // Row offset into the source: with source width 100, x 10 and row y + 2 = 5, the
                // row starts at 5 * 400 + 40 = 2040.
                int sourceOffset = (y + row) * sourceStride + x * 4;
                int targetOffset = row * rowBytes;
                if (sourceOffset + rowBytes <= source.Length && targetOffset + rowBytes <= result.Length)
                {
                    Array.Copy(source, sourceOffset, result, targetOffset, rowBytes);
                }
                else
                {
                    return null;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a buffer sized to the requested width and height, limited to 4096 in each
        /// direction, and fills only the part that lies inside the image. The rest stays zero,
        /// which is transparent black.
        /// </summary>
        public byte[] ExtractPixels(int x, int y, int width, int height)
        {
            try
            {
                if (Pixels == null)
                {
                    return null;
                }
                if (width <= 0 || height <= 0 || width > 4096 || height > 4096)
                {
                    return null;
                }
                // As in ShowRegion, this early exit needs the start to be past both edges. A start
                // past a single edge ends up with a size that is not positive and returns null.
                if (Width < x && Height < y)
                {
                    return null;
                }
                int outputWidth = width;
                int outputHeight = height;
                // For example, Width 100, x 90 and width 20 copy 10 columns into each 20-column
                // output row; columns 10 to 19 stay zero.
                if (Width <= x + width)
                {
                    width = Width - x;
                }
                if (Height <= y + height)
                {
                    height = Height - y;
                }
                if (width <= 0 || height <= 0)
                {
                    return null;
                }
                if (x < 0 || y < 0)
                {
                    return null;
                }
                // The output keeps the requested size, so CreateRegionBitmap can pass the same
                // width and height to CreateBitmap.
                byte[] result = new byte[outputWidth * outputHeight * 4];
                int sourceStride = Width * 4;
                int targetStride = outputWidth * 4;
                int rowBytes = width * 4;
                for (int row = 0; row < height; row++)
                {
                    int sourceOffset = (y + row) * sourceStride + x * 4;
                    if (sourceOffset + rowBytes > Pixels.Length)
                    {
                        return null;
                    }
                    Array.Copy(Pixels, sourceOffset, result, row * targetStride, rowBytes);
                }
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Builds the stored bitmap from a colour-keyed region, but only if no bitmap exists yet.
        /// After that, the same bitmap is returned whatever region is asked for.
        /// </summary>
        public ID2D1Bitmap GetRegionBitmap(int x, int y, int width, int height)
        {
            if (Bitmap == null)
            {
                byte[] regionPixels = ExtractColorKeyRegion(x, y, width, height);
                if (regionPixels != null)
                {
                    Bitmap = CreateBitmap(OverlayForm.Instance().RenderTarget, regionPixels, width, height);
                }
            }
            return Bitmap;
        }
        /// <summary>
        /// Same as GetRegionBitmap, but the region keeps the pixels' own fourth byte unchanged.
        /// </summary>
        public ID2D1Bitmap CreateRegionBitmap(int x, int y, int width, int height)
        {
            if (Bitmap == null)
            {
                byte[] regionPixels = ExtractPixels(x, y, width, height);
                if (regionPixels != null)
                {
                    Bitmap = CreateBitmap(OverlayForm.Instance().RenderTarget, regionPixels, width, height);
                }
            }
            return Bitmap;
        }
        /// <summary>
        /// Copies a region while replacing alpha with a value derived from the colour. It applies
        /// the same clipping and zero padding as ExtractPixels, and returns null on any failure.
        /// </summary>
        public byte[] ExtractColorKeyRegion(int x, int y, int width, int height)
        {
            int left = x;
            int top = y;
            try
            {
                if (Pixels == null)
                {
                    return null;
                }
                if (width <= 0 || height <= 0 || width > 4096 || height > 4096)
                {
                    return null;
                }
                if (Width < left && Height < top)
                {
                    return null;
                }
                int outputWidth = width;
                int outputHeight = height;
                if (Width <= left + width)
                {
                    width = Width - left;
                }
                if (Height <= top + height)
                {
                    height = Height - top;
                }
                if (width <= 0 || height <= 0)
                {
                    return null;
                }
                if (left < 0 || top < 0)
                {
                    return null;
                }
                int stride = Width * 4;
                // Checks that the last byte of the region's last row lies inside the buffer; the
                // sum is computed as long to avoid int overflow.
                if ((long)(top + height - 1) * (long)stride + (left + width) * 4 > Pixels.Length)
                {
                    return null;
                }
                byte[] source = Pixels;
                byte[] output = new byte[outputWidth * outputHeight * 4];
                int regionWidth = width;

                // The region's output rows do not overlap, so they can be processed in parallel
                // like the premultiply step.
                void ProcessRow(int row)
                {
                    int rowStart = (top + row) * stride + left * 4;
                    for (int i = 0; i < regionWidth; i++)
                    {
                        int src = rowStart + i * 4;
                        int dst = (row * outputWidth + i) * 4;
                        byte c0 = source[src];
                        byte c1 = source[src + 1];
                        byte c2 = source[src + 2];
                        byte alpha;
                        // A pixel whose three colour bytes are all 128 or less gets alpha equal to
                        // half their sum; anything brighter is opaque. Black gives 0, (100, 100,
                        // 100) gives 150, and the largest value this branch can give is 192, so
                        // dark pixels are never fully opaque. The source's own fourth byte is
                        // ignored.
                        if (c2 <= 128 && c1 <= 128 && c0 <= 128)
                        {
                            alpha = (byte)((c2 + c1 + c0) / 2);
                        }
                        else
                        {
                            alpha = 255;
                        }
                        if (alpha == 0)
                        {
                            output[dst] = 0;
                            output[dst + 1] = 0;
                            output[dst + 2] = 0;
                        }
                        else if (alpha < 255)
                        {
                            // Premultiplies partial alpha. For example, (100, 100, 100) with alpha
                            // 150 becomes 58 in each channel.
                            output[dst] = (byte)(c0 * alpha / 255);
                            output[dst + 1] = (byte)(c1 * alpha / 255);
                            output[dst + 2] = (byte)(c2 * alpha / 255);
                        }
                        else
                        {
                            output[dst] = c0;
                            output[dst + 1] = c1;
                            output[dst + 2] = c2;
                        }
                        output[dst + 3] = alpha;
                    }
                }

                // Runs in parallel when the clipped region has at least 16384 pixels.
                if ((long)height * (long)regionWidth >= 16384L)
                {
                    Parallel.For(0, height, ProcessRow);
                }
                else
                {
                    for (int row = 0; row < height; row++)
                    {
                        ProcessRow(row);
                    }
                }
                return output;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// True for the first constructor, for the second only when it was given pixels, and false
        /// for the empty constructor.
        /// </summary>
        public bool IsLoaded()
        {
            return HaveExist;
        }
    }
    /// <summary>
    /// Sprite metadata. The constructor leaves Flipped and the four Source fields at their
    /// defaults, so the tint properties read 0 until those fields are written.
    /// </summary>
    public class SpriteData
    {
        public string Name;
        public string Tag;
        public string Path;
        public uint Width;
        public uint Height;
        public uint OffsetX;
        public uint OffsetY;
        public uint AtlasX;
        public uint AtlasY;
        public uint ClipWidth;
        public uint ClipHeight;
        public int BoundLeft;
        public int BoundBottom;
        public int BoundTop;
        public uint Id;
        public uint Group;
        public bool Flipped;
        public int SourceLeft;
        public int SourceTop;
        public int SourceRight;
        public int SourceBottom;
        // The tint a layer is drawn with (OverlayForm.SpriteQueueAndAudio.cs writes red, green and blue to
        // SourceTop, SourceRight and SourceBottom); the board's sprite key reads them by these names.
        public int Red => SourceTop;
        public int Green => SourceRight;
        public int Blue => SourceBottom;
        public List<uint> Frames;
        public SpriteData(uint width, uint height, string name, string tag, string path, uint offsetX, uint offsetY, uint atlasX, uint atlasY, uint clipWidth, uint clipHeight, int boundLeft, int boundBottom, int boundTop, uint id, uint group, List<uint> frames)
        {
            Width = width;
            Height = height;
            Name = name;
            Tag = tag;
            Path = path;
            OffsetX = offsetX;
            OffsetY = offsetY;
            AtlasX = atlasX;
            AtlasY = atlasY;
            ClipWidth = clipWidth;
            ClipHeight = clipHeight;
            BoundLeft = boundLeft;
            BoundBottom = boundBottom;
            BoundTop = boundTop;
            Id = id;
            Group = group;
            Frames = frames;
        }

        /// <summary>
        /// Shallow copy: the clone shares the Frames list with the original, so adding a frame to
        /// one shows up in both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
    /// <summary>
    /// A fixed-size grid of tiles indexed as [column, row]. Cells that are never set hold the
    /// all-zero default Tile.
    /// </summary>
    public class TileGrid
    {
        private Tile[,] cells;
        public readonly int Columns;
        public readonly int Rows;
        public TileGrid(int width, int height)
        {
            // The first index runs over width and the second over height, so SetCell expects the
            // column before the row.
            cells = new Tile[width, height];
            this.Columns = width;
            this.Rows = height;
        }
        public void SetCell(int widthIndex, int heightIndex, Tile tile)
        {
            cells[widthIndex, heightIndex] = tile;
        }
        public Tile[,] GetCells()
        {
            return cells;
        }
        /// <summary>
        /// Shallow copy: the clone shares the cell array, so SetCell on either grid changes both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
    /// <summary>
    /// Source rectangle and offset for a single tile. As a readonly struct it is copied into and
    /// out of the grid by value.
    /// </summary>
    public struct Tile
    {
        public readonly uint SourceX;
        public readonly uint SourceY;
        public readonly uint Width;
        public readonly uint Height;
        public readonly uint OffsetX;
        public readonly uint OffsetY;
        public Tile(uint sourceX, uint sourceY, uint width, uint height, uint offsetX, uint offsetY)
        {
            this.SourceX = sourceX;
            this.SourceY = sourceY;
            this.Width = width;
            this.Height = height;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
        }
    }
}
