/*
 * Replaces the single-line border of controls in a tree with a flat grey outline drawn during
 * Paint. ApplyFlatBorder walks the root and every descendant. Each eligible control has its border
 * style switched to None and gets DrawFlatBorder on Paint, so the outline is redrawn on every
 * repaint. Because the style is then None, a second pass over the same tree does not hook those
 * controls again.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace App.Common;

public static class ControlBorderPainter
{
    private static readonly Color BorderColor = Color.FromArgb(80, 80, 80);

    public static void ApplyFlatBorder(Control root)
    {
        if (root == null)
            return;

        ApplyFlatBorders(root);
    }

    private static void ApplyFlatBorders(Control control)
    {
        // A failure on one control is swallowed here, and the recursion below still reaches its
        // children.
        try
        {
            // The property is found by reflection, with its name taken from the string table; the
            // type check below ignores any property of that name that is not a BorderStyle.
            PropertyInfo bsProp = control.GetType().GetProperty(C.lhy(), BindingFlags.Instance | BindingFlags.Public);
            if (bsProp != null && bsProp.PropertyType == typeof(BorderStyle))
            {
                BorderStyle cur = (BorderStyle?)bsProp.GetValue(control) ?? BorderStyle.None;
                // Only FixedSingle is replaced; Fixed3D and None stay as they are. Natively painted
                // controls never raise Paint, so they keep their own border.
                bool nativePainted = control is TextBoxBase || control is ListBox || control is ListView || control is TreeView;
                if (cur == BorderStyle.FixedSingle && !nativePainted)
                {
                    bsProp.SetValue(control, BorderStyle.None);
                    control.Paint += DrawFlatBorder;
                    control.Invalidate();
                }
            }
        }
        catch { }

        foreach (Control child in control.Controls)
            ApplyFlatBorders(child);
    }

    private static void DrawFlatBorder(object sender, PaintEventArgs e)
    {
        Control c = sender as Control;
        if (c == null)
            return;
        try
        {
            // Width - 1 and Height - 1 keep the one-pixel outline inside the control. A 100 x 30
            // control gets its edges on columns 0 and 99 and on rows 0 and 29.
            using (var pen = new Pen(BorderColor, 1f))
                e.Graphics.DrawRectangle(pen, 0, 0, c.Width - 1, c.Height - 1);
        }
        catch
        {
        }
    }
}
