/*
 * Draws two stacked 10px gauges in a 25px control. The top one fills by Percent, and the bottom
 * one by Value divided by Total. Setting Percent or Value records a new target and starts a 16ms
 * timer. Each tick moves the displayed amounts toward the targets and fades a white flash that is
 * triggered whenever either target rises; the timer stops once nothing is still moving. When
 * OverlayForm.ShowProgress is on, OnPaint also centers text over the bars using the exact targets
 * rather than the eased amounts. Total and SetDetail do not animate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Strings;

namespace Overlay;

/// <summary>
/// 割合バーと値/合計バーの 2 段ゲージ。値の変化をアニメーションで表示する。
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class StatBar : Control
{
    private static readonly Font _labelFont = new Font(StringTable.GetString100(), 7f, FontStyle.Bold);

    private int _percent;

    /// <summary>
    /// _displayPercent and _displayValue are the amounts the bars actually draw. They trail
    /// _percent and _value and only change in OnAnimationTick.
    /// </summary>
    private float _displayPercent;

    private long _value;

    private float _displayValue;

    /// <summary>
    /// Starts at 1, and the setter keeps it at least 1, so the value bar's ratio never divides by
    /// zero.
    /// </summary>
    private long _total = 1L;

    private int _detailValue;

    private int _detailTotal = 1;

    private bool _hasDetail;

    /// <summary>
    /// Flash intensities run from 1 down to 0. They are set to 1 only when a target rises, never
    /// when it drops.
    /// </summary>
    private float _percentFlash;

    private float _valueFlash;

    private System.Windows.Forms.Timer _animationTimer;

    private const int FrameInterval = 16;

    /// <summary>
    /// Each tick closes 18% of the remaining gap. FlashDecay removes 0.045 per tick, so a full
    /// flash fades out in 23 ticks, nominally about 0.37 s at 16ms.
    /// </summary>
    private const float EaseFactor = 0.18f;

    private const float FlashDecay = 0.045f;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int Percent
    {
        get
        {
            return _percent;
        }
        set
        {
            // The value is clamped to 0-100. The flash fires only when the clamped value exceeds
            // the old target, but the timer restarts even when the value is unchanged.
            int num = Math.Clamp(value, 0, 100);
            if (num > _percent)
            {
                _percentFlash = 1f;
            }

            _percent = num;
            StartAnimation();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public long Value
    {
        get
        {
            return _value;
        }
        set
        {
            // Negative values become 0, and the flash follows the same rise-only rule as Percent.
            long num = Math.Max(0L, value);
            if (num > _value)
            {
                _valueFlash = 1f;
            }

            _value = num;
            StartAnimation();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public long Total
    {
        get
        {
            return _total;
        }
        set
        {
            _total = Math.Max(1L, value);
            Invalidate();
        }
    }

    public void SetDetail(int value, int total)
    {
        _detailValue = value;
        _detailTotal = Math.Max(1, total);
        _hasDetail = true;
        // Detail text is drawn only when OverlayForm.ShowProgress is set, so otherwise no repaint
        // is needed.
        if (OverlayForm.ShowProgress)
        {
            Invalidate();
        }
    }

    public StatBar()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        Size = new Size(160, 25);
        BackColor = Color.Transparent;
        TabStop = false;
    }

    private void StartAnimation()
    {
        // The timer is created on the first change and reused afterwards. Start is skipped if it
        // is already running.
        if (_animationTimer == null)
        {
            _animationTimer = new System.Windows.Forms.Timer();
            _animationTimer.Interval = FrameInterval;
            _animationTimer.Tick += OnAnimationTick;
        }

        if (!_animationTimer.Enabled)
        {
            _animationTimer.Start();
        }
    }

    private void OnAnimationTick(object sender, EventArgs e)
    {
        bool num = false;
        // Example: moving from 0 toward a target of 100 shows 18 after one tick and 32.76 after
        // two. Once within 0.05 of the target, the displayed amount snaps to it exactly.
        float num2 = (float)_percent - _displayPercent;
        if (Math.Abs(num2) > 0.05f)
        {
            _displayPercent += num2 * EaseFactor;
            num = true;
        }
        else
        {
            _displayPercent = _percent;
        }

        float num3 = (float)_value - _displayValue;
        if (Math.Abs(num3) > 0.05f)
        {
            _displayValue += num3 * EaseFactor;
            num = true;
        }
        else
        {
            _displayValue = _value;
        }

        if (_percentFlash > 0f)
        {
            _percentFlash = Math.Max(0f, _percentFlash - FlashDecay);
            num = true;
        }

        if (_valueFlash > 0f)
        {
            _valueFlash = Math.Max(0f, _valueFlash - FlashDecay);
            num = true;
        }

        // Invalidate runs even on the last tick, so the snapped amounts and the zero flash are
        // painted before the timer stops.
        Invalidate();
        if (!num)
        {
            _animationTimer?.Stop();
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        DrawPercentBar(graphics, 0);
        DrawValueBar(graphics, 15);
        if (OverlayForm.ShowProgress)
        {
            if (_hasDetail)
            {
                // Detail text appears only after SetDetail has been called at least once.
                DrawCenteredText(graphics, 0, _detailValue.ToString() + StringTable.GetString80() + _detailTotal);
            }

            // Value text is skipped in the default state of total 1 and value 0.
            if (_total > 1 || _value > 0)
            {
                DrawCenteredText(graphics, 15, _value.ToString() + StringTable.GetString80() + _total);
            }
        }
    }

    private void DrawCenteredText(Graphics graphics, int top, string text)
    {
        SizeF sizeF = graphics.MeasureString(text, _labelFont);
        float num = ((float)base.Width - sizeF.Width) / 2f;
        // Centers the text vertically inside the 10px bar that starts at top. The first draw is a
        // dark copy offset by 1px, which acts as a shadow.
        float num2 = (float)top + (10f - sizeF.Height) / 2f;
        using (SolidBrush brush = new SolidBrush(Color.FromArgb(170, 0, 0, 0)))
        {
            graphics.DrawString(text, _labelFont, brush, num + 1f, num2 + 1f);
        }

        graphics.DrawString(text, _labelFont, Brushes.White, num, num2);
    }

    private void DrawPercentBar(Graphics graphics, int top)
    {
        Rectangle rect = new Rectangle(0, top, base.Width, 10);
        DrawTrack(graphics, rect);
        float num = _displayPercent / 100f;
        // Fill width is the eased percent of the control width, so 160px at 50% gives 80px. Fills
        // of 2px or less are skipped, leaving only the track visible.
        int num2 = (int)((float)base.Width * num);
        if (num2 > 2)
        {
            Rectangle rect2 = new Rectangle(0, top, num2, 10);
            // Glow alpha rises from 50 to 130 as the flash goes from 0 to 1.
            DrawGlow(graphics, rect2, ThemeColors.VioletColor, 50 + (int)(_percentFlash * 80f));
            using GraphicsPath path = CreateRoundedRect(rect2, 5);
            using (LinearGradientBrush brush = new LinearGradientBrush(rect2, ThemeColors.VioletColor, ThemeColors.PinkColor, LinearGradientMode.Horizontal))
            {
                graphics.FillPath(brush, path);
            }

            DrawFlash(graphics, rect2, _percentFlash);
            DrawGloss(graphics, rect2);
        }
    }

    private void DrawValueBar(Graphics graphics, int top)
    {
        Rectangle rect = new Rectangle(0, top, base.Width, 10);
        DrawTrack(graphics, rect);
        // The ratio is clamped to 0-1, so a value above Total draws a full bar instead of
        // overflowing.
        float num = Math.Clamp((float)_displayValue / (float)_total, 0f, 1f);
        int num2 = (int)((float)base.Width * num);
        if (num2 > 2)
        {
            Rectangle rect2 = new Rectangle(0, top, num2, 10);
            DrawGlow(graphics, rect2, ThemeColors.RedColor, 55 + (int)(_valueFlash * 80f));
            using GraphicsPath path = CreateRoundedRect(rect2, 5);
            using (LinearGradientBrush linearGradientBrush = new LinearGradientBrush(rect2, ThemeColors.DarkRed, ThemeColors.BrightRed, LinearGradientMode.Horizontal))
            {
                ColorBlend colorBlend = new ColorBlend();
                // The three-stop blend replaces the brush's two constructor colors and puts
                // RedColor at the midpoint.
                colorBlend.Colors = new Color[3] { ThemeColors.DarkRed, ThemeColors.RedColor, ThemeColors.BrightRed };
                colorBlend.Positions = new float[3] { 0f, 0.5f, 1f };
                linearGradientBrush.InterpolationColors = colorBlend;
                graphics.FillPath(linearGradientBrush, path);
            }

            DrawFlash(graphics, rect2, _valueFlash);
            DrawGloss(graphics, rect2);
        }
    }

    private static void DrawFlash(Graphics graphics, Rectangle bounds, float intensity)
    {
        // Overlay alpha is intensity * 140. Intensities of 0.01 or less draw nothing.
        if (!(intensity <= 0.01f))
        {
            int num = (int)(intensity * 140f);
            if (num > 0)
            {
                using GraphicsPath path = CreateRoundedRect(bounds, 5);
                using SolidBrush brush = new SolidBrush(Color.FromArgb(num, 255, 255, 255));
                graphics.FillPath(brush, path);
            }
        }
    }

    private static void DrawTrack(Graphics graphics, Rectangle bounds)
    {
        using (GraphicsPath path = CreateRoundedRect(bounds, 5))
        {
            using (SolidBrush brush = new SolidBrush(ThemeColors.ShadowColor))
            {
                graphics.FillPath(brush, path);
            }

            using Pen pen = new Pen(Color.FromArgb(13, 255, 255, 255));
            graphics.DrawPath(pen, path);
        }
    }

    private static void DrawGlow(Graphics graphics, Rectangle bounds, Color color, int alpha)
    {
        // The glow is the bar grown by 1px on every side with a larger corner radius. It is drawn
        // before the bar, so the bar covers its middle.
        Rectangle rect = new Rectangle(bounds.X - 1, bounds.Y - 1, bounds.Width + 2, bounds.Height + 2);
        if (!(rect.Width <= 0) && !(rect.Height <= 0))
        {
            using (GraphicsPath path = CreateRoundedRect(rect, 6))
            {
                using SolidBrush brush = new SolidBrush(Color.FromArgb(Math.Min(255, alpha), color));
                graphics.FillPath(brush, path);
            }
        }
    }

    private static void DrawGloss(Graphics graphics, Rectangle bounds)
    {
        // The gloss covers only the top half and fades downward from translucent white to
        // transparent. On a 10px bar it is 5px tall.
        Rectangle rect = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2);
        if (!(rect.Width <= 0) && !(rect.Height <= 0))
        {
            using (GraphicsPath path = CreateRoundedRect(rect, 5))
            {
                using LinearGradientBrush brush = new LinearGradientBrush(rect, Color.FromArgb(76, 255, 255, 255), Color.Transparent, LinearGradientMode.Vertical);
                graphics.FillPath(brush, path);
            }
        }
    }

    private static GraphicsPath CreateRoundedRect(Rectangle bounds, int radius)
    {
        GraphicsPath graphicsPath = new GraphicsPath();
        // The diameter is 2 * radius, capped by the smaller side. A 10px-high bar with radius 5
        // gets fully round ends, and a 4px-wide fill gets a 4px diameter.
        int num = radius * 2;
        num = Math.Min(num, Math.Min(bounds.Width, bounds.Height));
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

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The timer is only created on the first change, so it may be null here.
            _animationTimer?.Dispose();
        }

        base.Dispose(disposing);
    }
}
