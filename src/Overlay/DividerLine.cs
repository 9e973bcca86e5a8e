/*
 * Draws a two-pixel horizontal rule docked to the top of its parent, with a faint light line on
 * the first row and a dark line on the second.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Overlay;

[DesignerCategory("Code")]
[ToolboxItem(false)]
public class DividerLine : Control
{
    public DividerLine()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
        Height = 2;
        Dock = DockStyle.Top;
        BackColor = Color.Transparent;
        TabStop = false;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        using (Pen pen = new Pen(ThemeColors.FaintWhite, 1f))
        {
            graphics.DrawLine(pen, 0, 0, base.Width, 0);
        }

        using (Pen pen2 = new Pen(ThemeColors.BlackColor, 1f))
        {
            graphics.DrawLine(pen2, 0, 1, base.Width, 1);
        }
    }

    /// <summary>
    /// Forces the height to 2 whatever the caller, layout or docking asks for, so the two drawn
    /// rows always fill the control exactly.
    /// </summary>
    protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
    {
        base.SetBoundsCore(x, y, width, 2, specified);
    }
}
