/*
 * Draws a 6px-wide scroll thumb for another control and scrolls that control vertically by sending
 * it Win32 messages. The constructor hides the target's native scroll bars, right away if its
 * handle already exists and again each time the handle is created. It also starts a 50ms timer.
 * Each tick reads the target's range, page and position with GetScrollInfo and repaints only if
 * they differ from the state stored by the last paint. Dragging the thumb sends WM_VSCROLL
 * thumb-track and thumb-position messages, and clicking beside it pages up or down; the target
 * does the actual scrolling and the next repaint shows the result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Strings;

namespace Overlay;

/// <summary>
/// 対象コントロールの右側に重ねる細い縦スクロールバー（幅 6px）。
/// </summary>
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class ScrollOverlay : Control
{
    private const int WM_VSCROLL = 277;
    private const int SB_VERT = 1;
    private const int SB_THUMBTRACK = 5;
    private const int SB_THUMBPOSITION = 4;
    private const int SB_LINEUP = 0;
    private const int SB_LINEDOWN = 1;
    private const int SB_PAGEUP = 2;
    private const int SB_PAGEDOWN = 3;
    private const int SIF_RANGE = 1;
    private const int SIF_PAGE = 2;
    private const int SIF_POS = 4;
    private const int SIF_TRACKPOS = 16;
    private const int SIF_ALL = 23;
    private const int SB_BOTH = 3;

    private readonly Control _target;
    private readonly System.Windows.Forms.Timer _pollTimer;
    private bool _hovering;
    private bool _dragging;
    /// <summary>
    /// _dragOffset is the distance from the thumb top to the mouse when the button was pressed,
    /// which keeps the grab point under the cursor. _dragPosition is the last position sent while
    /// dragging and is sent again on release.
    /// </summary>
    private int _dragOffset;
    private int _dragPosition;
    /// <summary>
    /// Holds the scroll state seen by the last paint. The initial -1 values differ from any real
    /// reading, so the first poll tick always repaints.
    /// </summary>
    private (int Minimum, int Maximum, int LargeChange, int Value) _lastState = (-1, -1, -1, -1);

    [DllImport("user32.dll", EntryPoint = "GetScrollInfo")]
    private static extern bool GetScrollInfo(nint hWnd, int bar, ref ScrollInfo info);

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern int SendMessage(nint hWnd, int msg, nint wParam, nint lParam);

    [DllImport("user32.dll", EntryPoint = "ShowScrollBar")]
    private static extern bool ShowScrollBar(nint hWnd, int bar, bool show);

    public ScrollOverlay(Control targetControl)
    {
        _target = targetControl ?? throw new ArgumentNullException(StringTable.GetString250());
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        Width = 6;
        BackColor = Color.Transparent;
        TabStop = false;
        targetControl.HandleCreated += OnTargetHandleCreated;
        if (targetControl.IsHandleCreated)
        {
            HideNativeScrollBars();
        }

        _pollTimer = new System.Windows.Forms.Timer
        {
            Interval = 50
        };
        _pollTimer.Tick += OnPollTick;
        _pollTimer.Start();
    }

    private void HideNativeScrollBars()
    {
        try
        {
            // SB_BOTH hides the horizontal and vertical bars, even though only a vertical thumb is
            // drawn here. Any exception is swallowed so construction and the handle-created
            // handler carry on.
            ShowScrollBar(_target.Handle, SB_BOTH, show: false);
        }
        catch
        {
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using (SolidBrush brush = new SolidBrush(ThemeColors.DeepGreen))
        {
            graphics.FillRectangle(brush, 0, 0, base.Width, base.Height);
        }

        if (!TryGetScrollInfo(out var minimum, out var maximum, out var max, out var actual))
        {
            // These zeros match what TryGetScrollInfo outputs when it fails, so later poll ticks
            // see no change and do not keep repainting.
            _lastState = (0, 0, 0, 0);
            return;
        }

        _lastState = (minimum, maximum, max, actual);
        int num = maximum - minimum + 1;
        // No thumb is drawn when the whole range fits in one page, for example range 0-49 with a
        // page of 50.
        if (num <= max)
        {
            return;
        }

        float num2 = (float)max / (float)num;
        // Thumb height is the page's share of the range, but at least 20px. Example: range 0-199
        // (200 units), page 50 and height 100 give a 25px thumb and a 75px track. The last
        // reachable position is 199 - 50 + 1 = 150, so the span is 150, and position 75 puts the
        // thumb top at 75 * 75 / 150 = 37. The span is kept at least 1 to avoid dividing by zero.
        int num3 = Math.Max(20, (int)((float)base.Height * num2));
        int num4 = base.Height - num3;
        int num5 = maximum - max + 1;
        int num6 = Math.Max(1, num5 - minimum);
        int num7 = (int)((float)num4 * ((float)(actual - minimum) / (float)num6));
        num7 = Math.Clamp(num7, 0, num4);
        // The thumb is more opaque while hovered or dragged (alpha 120 instead of 60).
        Color color = (_hovering || _dragging) ? Color.FromArgb(120, 74, 222, 128) : Color.FromArgb(60, 74, 222, 128);
        using GraphicsPath path = CreateRoundedRect(new Rectangle(0, num7, base.Width, num3), 3);
        using SolidBrush brush2 = new SolidBrush(color);
        graphics.FillPath(brush2, path);
    }

    private bool TryGetScrollInfo(out int minimum, out int maximum, out int largeChange, out int value)
    {
        // Outputs are zeroed first, so callers get zeros on every failure path.
        minimum = maximum = largeChange = value = 0;
        if (!_target.IsHandleCreated)
        {
            return false;
        }

        ScrollInfo scrollInfo = new ScrollInfo
        {
            cbSize = Marshal.SizeOf<ScrollInfo>(),
            fMask = SIF_ALL
        };
        if (!GetScrollInfo(_target.Handle, SB_VERT, ref scrollInfo))
        {
            return false;
        }

        minimum = scrollInfo.nMin;
        maximum = scrollInfo.nMax;
        value = scrollInfo.nPos;
        // nPage is the page size. It serves as the thumb's share of the range in every caller.
        largeChange = scrollInfo.nPage;
        return true;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        _hovering = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        _hovering = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left || !TryGetScrollInfo(out var minimum, out var maximum, out var large, out var value))
        {
            return;
        }

        int num = maximum - minimum + 1;
        if (num <= large)
        {
            return;
        }

        float num2 = (float)large / (float)num;
        int num3 = Math.Max(20, (int)((float)base.Height * num2));
        int num4 = base.Height - num3;
        int num5 = maximum - large + 1;
        int num6 = Math.Max(1, num5 - minimum);
        int num7 = (int)((float)num4 * ((float)(value - minimum) / (float)num6));
        // A press within the thumb's vertical extent starts a drag. Mouse capture keeps move and
        // up events arriving after the pointer leaves this narrow control.
        if (e.Y >= num7 && e.Y <= num7 + num3)
        {
            _dragging = true;
            _dragOffset = e.Y - num7;
            _dragPosition = value;
            base.Capture = true;
        }
        else
        {
            // A click above the thumb pages up and a click below it pages down. The target handles
            // the step, and the next poll tick repaints.
            int wParam = ((e.Y < num7) ? SB_PAGEUP : SB_PAGEDOWN);
            SendMessage(_target.Handle, WM_VSCROLL, wParam, IntPtr.Zero);
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (_dragging && (e.Button & MouseButtons.Left) != 0)
        {
            if (!TryGetScrollInfo(out var minimum, out var maximum, out var large, out var _))
            {
                return;
            }

            int num = maximum - minimum + 1;
            if (num <= large)
            {
                return;
            }

            float num2 = (float)large / (float)num;
            int num3 = Math.Max(20, (int)((float)base.Height * num2));
            // The track is kept at least 1 so the mapping below never divides by zero when the
            // thumb fills the whole height.
            int num4 = Math.Max(1, base.Height - num3);
            int num5 = maximum - large + 1;
            int num6 = Math.Max(1, num5 - minimum);
            int num7 = Math.Clamp(e.Y - _dragOffset, 0, num4);
            // Maps the thumb top back to a scroll position, the inverse of the paint formula. With
            // a 75px track and a span of 150, dragging the top to 30 gives 0 + 30 / 75 * 150 = 60.
            int num8 = minimum + (int)((float)num7 / (float)num4 * (float)num6);
            _dragPosition = num8;
            // WM_VSCROLL carries the request code in the low word of wParam and the position in
            // the high word.
            int wParam = SB_THUMBTRACK | (num8 << 16);
            SendMessage(_target.Handle, WM_VSCROLL, wParam, IntPtr.Zero);
            Invalidate();
        }

        base.OnMouseMove(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        if (_dragging)
        {
            _dragging = false;
            base.Capture = false;
            // Releasing any button while dragging ends the drag and sends the last tracked
            // position as SB_THUMBPOSITION.
            SendMessage(_target.Handle, WM_VSCROLL, SB_THUMBPOSITION | (_dragPosition << 16), IntPtr.Zero);
            Invalidate();
        }

        base.OnMouseUp(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposing the timer stops the polling.
            _pollTimer?.Dispose();
        }

        base.Dispose(disposing);
    }

    private static GraphicsPath CreateRoundedRect(Rectangle bounds, int radius)
    {
        GraphicsPath graphicsPath = new GraphicsPath();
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

    private void OnTargetHandleCreated(object sender, EventArgs e)
    {
        this.HideNativeScrollBars();
    }

    private void OnPollTick(object sender, EventArgs e)
    {
        // The return value is ignored: on failure the outputs are zeros, which equal the state a
        // failed paint stores.
        TryGetScrollInfo(out var minimum, out var maximum, out var largeChange, out var value);
        if (minimum != _lastState.Minimum || maximum != _lastState.Maximum || largeChange != _lastState.LargeChange || value != _lastState.Value)
        {
            Invalidate();
        }
    }

    /// <summary>
    /// The field order and int sizes follow the Win32 SCROLLINFO layout, which GetScrollInfo fills
    /// in place.
    /// </summary>
    internal struct ScrollInfo
    {
        public int cbSize;
        public int fMask;
        public int nMin;
        public int nMax;
        public int nPage;
        public int nPos;
        public int nTrackPos;
    }
}
