using System;
using System.Drawing;
using System.Windows.Forms;

namespace Overlay;

/// <summary>
/// The hover behaviour of a row of picture buttons (ShimmerBar's tool buttons): each button shows
/// its hover bitmap while the pointer is over it and its normal bitmap otherwise, and carries its
/// tip text as a tooltip. The strip keeps the buttons' bounds; UpdatePositions takes the new bounds
/// after a layout and turns off the hover of a button that moved away from under the pointer, which
/// no MouseLeave would report.
/// </summary>
public sealed class ImageStrip : IDisposable
{
    private readonly Control owner;
    private readonly (PictureBox box, Bitmap normal, Bitmap hover, string tip)[] items;
    private readonly Rectangle[] bounds;
    private readonly ToolTip toolTip = new ToolTip();
    private readonly EventHandler[] enterHandlers;
    private readonly EventHandler[] leaveHandlers;

    public ImageStrip(Control owner, (PictureBox, Bitmap, Bitmap, string)[] items)
    {
        this.owner = owner;
        this.items = new (PictureBox, Bitmap, Bitmap, string)[items.Length];
        bounds = new Rectangle[items.Length];
        enterHandlers = new EventHandler[items.Length];
        leaveHandlers = new EventHandler[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            this.items[i] = items[i];
            PictureBox box = items[i].Item1;
            if (!string.IsNullOrEmpty(items[i].Item4))
            {
                toolTip.SetToolTip(box, items[i].Item4);
            }
            int index = i;
            enterHandlers[i] = (s, e) => SetHover(index, true);
            leaveHandlers[i] = (s, e) => SetHover(index, false);
            box.MouseEnter += enterHandlers[i];
            box.MouseLeave += leaveHandlers[i];
        }
        UpdatePositions();
    }

    public void UpdatePositions()
    {
        Point pointer = owner.PointToClient(Cursor.Position);
        for (int i = 0; i < items.Length; i++)
        {
            bounds[i] = items[i].box.Bounds;
            if (!bounds[i].Contains(pointer))
            {
                SetHover(i, false);
            }
        }
    }

    private void SetHover(int index, bool hovered)
    {
        PictureBox box = items[index].box;
        if (box.IsDisposed)
        {
            return;
        }
        if (box is IconButton button)
        {
            button.IsHovered = hovered;
            return;
        }
        Bitmap image = hovered ? items[index].hover : items[index].normal;
        if (image != null && box.Image != image)
        {
            box.Image = image;
        }
    }

    /// <summary>Detaches the strip from its buttons, so a rebuilt strip takes over alone.</summary>
    public void Dispose()
    {
        for (int i = 0; i < items.Length; i++)
        {
            items[i].box.MouseEnter -= enterHandlers[i];
            items[i].box.MouseLeave -= leaveHandlers[i];
        }
        toolTip.Dispose();
    }
}
