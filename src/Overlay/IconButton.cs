/*
 * Shows a centered icon in a 40x40 PictureBox and switches between two tinted copies of the same
 * image from ImageCache when IsHovered changes. Hover state and badge count come from outside
 * through properties, and each change either swaps the image or repaints. OnPaint lets PictureBox
 * draw the current image first. It then adds a small dot in the top-right corner while hovered,
 * and a numbered circle over that corner when the count is positive. ReloadImages rebuilds both
 * tinted copies from whatever colors ThemeColors returns at that moment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Common;
using App.Strings;

namespace Overlay;

/// <summary>
/// 画像ベースのアイコンボタン。ホバー表示と件数バッジを持つ。
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class IconButton : PictureBox
{
    public string GetOnImageName() => _onImageName;

    public string GetOffImageName() => _offImageName;

    public Bitmap GetNormalBitmap() => _normalBitmap;
    private void SetNormalBitmap(Bitmap bitmap) => _normalBitmap = bitmap;

    public Bitmap GetHoverBitmap() => _hoverBitmap;
    private void SetHoverBitmap(Bitmap bitmap) => _hoverBitmap = bitmap;

    public int GetImageSize() => _imageSize;

    private readonly string _onImageName;

    private readonly string _offImageName;

    private Bitmap _normalBitmap;

    private Bitmap _hoverBitmap;

    private readonly int _imageSize;

    private int _badgeCount;

    private bool _hovered;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int BadgeCount
    {
        get
        {
            return _badgeCount;
        }
        set
        {
            if (_badgeCount != value)
            {
                // The stored count is clamped to zero or more, so assigning a negative number
                // shows no badge.
                _badgeCount = Math.Max(0, value);
                Invalidate();
            }
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsHovered
    {
        get
        {
            return _hovered;
        }
        set
        {
            if (_hovered != value)
            {
                _hovered = value;
                // PictureBox draws whatever bitmap is assigned to Image, centered according to
                // SizeMode, so the hover look comes from swapping Image rather than from drawing
                // in OnPaint.
                base.Image = _hovered ? GetHoverBitmap() : GetNormalBitmap();
                Invalidate();
            }
        }
    }

    public IconButton(string onImageName, string offImageName, int imageSize = 24)
    {
        _onImageName = onImageName;
        _offImageName = offImageName;
        _imageSize = imageSize;
        Size = new Size(40, 40);
        BackColor = Color.Transparent;
        base.SizeMode = PictureBoxSizeMode.CenterImage;
        Cursor = Cursors.Hand;
        TabStop = false;
        // Both bitmaps are tinted from the same on-image name: the normal one with TextColor and
        // the hover one with AccentColor.
        SetNormalBitmap(ImageCache.GetTintedIcon(onImageName, imageSize, ThemeColors.TextColor()));
        SetHoverBitmap(ImageCache.GetTintedIcon(onImageName, imageSize, ThemeColors.AccentColor()));
        base.Image = GetNormalBitmap();
    }

    public void TriggerClick()
    {
        // Raises Click directly, so Click handlers run without any mouse input.
        OnClick(EventArgs.Empty);
    }

    /// <summary>
    /// Fetches new tinted bitmaps using the current theme colors, then reselects the one that
    /// matches the hover state so the visible image changes at once.
    /// </summary>
    public void ReloadImages()
    {
        SetNormalBitmap(ImageCache.GetTintedIcon(GetOnImageName(), GetImageSize(), ThemeColors.TextColor()));
        SetHoverBitmap(ImageCache.GetTintedIcon(GetOnImageName(), GetImageSize(), ThemeColors.AccentColor()));
        base.Image = _hovered ? GetHoverBitmap() : GetNormalBitmap();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_hovered)
        {
            DrawHoverDot(e.Graphics);
        }

        // The badge is drawn after the hover dot, so it covers the dot wherever the two overlap in
        // the top-right corner.
        if (_badgeCount > 0)
        {
            DrawBadge(e.Graphics);
        }
    }

    private void DrawHoverDot(Graphics graphics)
    {
        graphics.SmoothingMode = SmoothingMode.HighQuality;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        // The dot is 8px wide with a 4px margin from the top and right. At width 40 it sits at x =
        // 28, y = 4.
        int num = base.Width - 8 - 4;
        int num2 = 4;
        using SolidBrush brush = new SolidBrush(ThemeColors.GreenColor);
        graphics.FillEllipse(brush, num, num2, 8, 8);
        using Pen pen = new Pen(Color.FromArgb(220, 0, 0, 0));
        graphics.DrawEllipse(pen, num, num2, 8, 8);
    }

    private void DrawBadge(Graphics graphics)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        // Counts above 99 show StringTable.GetOverflowText() in place of the digits.
        string text = ((_badgeCount > 99) ? StringTable.GetOverflowText() : _badgeCount.ToString());
        int num = 16;
        // The badge is a 16px circle placed 2px in from the top-right. At width 40 its left edge
        // is at x = 22, which covers the hover dot's area.
        int num2 = base.Width - num - 2;
        int y = 2;
        using (SolidBrush brush = new SolidBrush(Color.FromArgb(244, 67, 54)))
        {
            graphics.FillEllipse(brush, num2, y, num, num);
        }

        using (Pen pen = new Pen(Color.FromArgb(180, 0, 0, 0)))
        {
            graphics.DrawEllipse(pen, num2, y, num, num);
        }

        using Font font = new Font(StringTable.GetString101(), 7f, FontStyle.Bold);
        using SolidBrush brush2 = new SolidBrush(Color.White);
        // The text is centered in the circle from its measured size. The font is created on every
        // paint and disposed when the method ends.
        SizeF sizeF = graphics.MeasureString(text, font);
        graphics.DrawString(text, font, brush2, (float)num2 + ((float)num - sizeF.Width) / 2f, (float)y + ((float)num - sizeF.Height) / 2f);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
}
