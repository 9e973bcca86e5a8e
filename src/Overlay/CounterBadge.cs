/*
 * Draws a fixed-look badge in three layers: a rounded panel with a vertical gradient, a shaded
 * circle holding a glyph near the left edge, and the Value number right-aligned after the circle.
 * OnPaint redraws all three layers in that order on every paint, so later layers sit on top.
 * Setting Value causes a repaint only when the number actually changes. The glyph font and its
 * measured size are static, so every badge shares them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using App.Strings;

namespace Overlay;

/// <summary>
/// 丸いアイコンと数値を表示するバッジ。
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class CounterBadge : Control
{
    private long _value;
    private static readonly Font _glyphFont = new Font(StringTable.GetBadgeFontName(), 7f, FontStyle.Bold);
    /// <summary>
    /// Measured on the first paint of any badge and reused after that, with SizeF.Empty meaning
    /// "not measured yet". The font and glyph text do not change, so one measurement serves every
    /// instance.
    /// </summary>
    private static SizeF _glyphSize = SizeF.Empty;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public long Value
    {
        get { return _value; }
        set
        {
            if (_value != value)
            {
                _value = value;
                Invalidate();
            }
        }
    }

    public CounterBadge()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        Size = new Size(180, 32);
        BackColor = Color.Transparent;
        Font = new Font(StringTable.GetString101(), 11.5f, FontStyle.Bold);
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        // The rectangle is one pixel smaller than the client size so the 1px outline drawn along
        // the path stays inside the visible area.
        Rectangle rect = new Rectangle(0, 0, base.Width - 1, base.Height - 1);
        using (GraphicsPath path = CreateRoundedRect(rect, 6))
        using (LinearGradientBrush brush = new LinearGradientBrush(rect, ThemeColors.Bronze, ThemeColors.Espresso, LinearGradientMode.Vertical))
        {
            graphics.FillPath(brush, path);
            using Pen pen = new Pen(ThemeColors.TranslucentOrange, 1f);
            graphics.DrawPath(pen, path);
        }

        int num = 18;
        int num2 = 10;
        // Centers the 18px circle vertically. With the default height of 32, top = (32 - 18) / 2 =
        // 7.
        int num3 = (base.Height - num) / 2;
        Rectangle rect2 = new Rectangle(num2, num3, num, num);
        using (GraphicsPath graphicsPath = new GraphicsPath())
        {
            graphicsPath.AddEllipse(rect2);
            using PathGradientBrush pathGradientBrush = new PathGradientBrush(graphicsPath);
            // Placing the gradient center 6px in from the circle's corner, instead of at its true
            // center 9px in, moves the lighter center color toward the upper left.
            pathGradientBrush.CenterPoint = new PointF((float)num2 + 6f, (float)num3 + 6f);
            pathGradientBrush.CenterColor = ThemeColors.PaleYellow;
            pathGradientBrush.SurroundColors = new Color[1] { ThemeColors.Amber };
            graphics.FillPath(pathGradientBrush, graphicsPath);
            using Pen pen2 = new Pen(ThemeColors.DeepAmber, 1f);
            graphics.DrawPath(pen2, graphicsPath);
        }

        if (_glyphSize.IsEmpty)
        {
            _glyphSize = graphics.MeasureString(StringTable.GetBadgeGlyph(), _glyphFont);
        }

        using (SolidBrush brush2 = new SolidBrush(ThemeColors.Umber))
        {
            // Centers the glyph inside the circle from the cached size: left = 10 + (18 - glyph
            // width) / 2, and top is worked out the same way.
            graphics.DrawString(StringTable.GetBadgeGlyph(), _glyphFont, brush2, (float)num2 + ((float)num - _glyphSize.Width) / 2f, (float)num3 + ((float)num - _glyphSize.Height) / 2f);
        }

        string text = _value.ToString(StringTable.GetCountFormat());
        using SolidBrush solidBrush = new SolidBrush(ThemeColors.AccentOrangeLight);
        SizeF sizeF = graphics.MeasureString(text, Font);
        // Right-aligns the number with a 12px margin, but never starts it left of the circle's
        // right edge plus 6px, which is 34 with these sizes. Example: a width of 180 and a text
        // width of 50 give x = 118. A text width of 160 would give 8, which is raised to 34, and
        // the text then runs past the right edge.
        float num4 = (float)base.Width - (float)12 - sizeF.Width;
        float num5 = (float)num2 + (float)num + 6f;
        if (num4 < num5)
        {
            num4 = num5;
        }

        float y = ((float)base.Height - sizeF.Height) / 2f;
        graphics.DrawString(text, Font, solidBrush, num4, y);
    }

    private static GraphicsPath CreateRoundedRect(Rectangle bounds, int radius)
    {
        GraphicsPath graphicsPath = new GraphicsPath();
        // The corner diameter is twice the radius, shrunk to fit the smaller side. Below 2px a
        // plain rectangle replaces the arcs. The four arcs run clockwise from the top-left corner,
        // and CloseFigure joins the straight edges between them.
        int num = Math.Min(radius * 2, Math.Min(bounds.Width, bounds.Height));
        if (num < 2)
        {
            graphicsPath.AddRectangle(bounds);
            return graphicsPath;
        }

        graphicsPath.AddArc(bounds.X, bounds.Y, num, num, 180f, 90f);
        graphicsPath.AddArc(bounds.Right - num, bounds.Y, num, num, 270f, 90f);
        graphicsPath.AddArc(bounds.Right - num, bounds.Bottom - num, num, num, 0f, 90f);
        graphicsPath.AddArc(bounds.X, bounds.Bottom - num, num, num, 90f, 90f);
        graphicsPath.CloseFigure();
        return graphicsPath;
    }
}
