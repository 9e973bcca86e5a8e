/*
 * A FlowLayoutPanel that redraws itself and all its children after scroll-bar messages, wheel
 * messages and scroll events, with double buffering turned on, so scrolling leaves no stale
 * pixels.
 */
using System.Windows.Forms;

namespace App.Common
{
    /// <summary>
    /// 스크롤·휠 시 전체를 다시 그려 잔상을 없애는 더블 버퍼 FlowLayoutPanel.
    /// </summary>
    public class DoubleBufferedFlowPanel : FlowLayoutPanel
    {
        private const int WM_HSCROLL = 0x114;

        private const int WM_VSCROLL = 0x115;

        private const int WM_MOUSEWHEEL = 0x20A;

        public DoubleBufferedFlowPanel()
        {
            this.DoubleBuffered = true;
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            UpdateStyles();
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            Invalidate(true);
        }

        protected override void WndProc(ref Message m)
        {
            // The base class handles the message first, so the invalidation repaints the panel at
            // its new scroll position.
            base.WndProc(ref m);
            if (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL || m.Msg == WM_MOUSEWHEEL)
            {
                Invalidate(true);
            }
        }
    }
}
