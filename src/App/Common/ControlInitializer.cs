using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Overlay;

namespace App.Common
{
    /// <summary>
    /// The custom-UI counterpart of WindowDarkMode's themed scrollbars: each control that would get
    /// a themed scrollbar gets a ScrollOverlay laid over its right edge instead.
    /// </summary>
    public static class ControlInitializer
    {
        private static readonly ConditionalWeakTable<Control, ScrollOverlay> overlays = new ConditionalWeakTable<Control, ScrollOverlay>();

        public static void AttachScrollOverlays(Form form)
        {
            AttachRecursive(form);
        }

        private static void AttachRecursive(Control c)
        {
            // The overlays added below are themselves children; the list is copied so adding them
            // does not disturb the walk.
            Control[] children = new Control[c.Controls.Count];
            c.Controls.CopyTo(children, 0);
            foreach (Control child in children)
            {
                if (child is ScrollOverlay)
                    continue;
                if (WindowDarkMode.NeedsThemedScrollbars(child))
                    Attach(child);
                AttachRecursive(child);
            }
        }

        private static void Attach(Control target)
        {
            // ApplyDarkMode runs again on each handle re-creation; a target keeps its one overlay.
            if (target.Parent == null || overlays.TryGetValue(target, out _))
                return;
            ScrollOverlay overlay = new ScrollOverlay(target);
            overlays.Add(target, overlay);
            target.Parent.Controls.Add(overlay);
            overlay.BringToFront();
            EventHandler place = (s, e) =>
            {
                overlay.Bounds = new System.Drawing.Rectangle(target.Right - overlay.Width, target.Top, overlay.Width, target.Height);
                overlay.Visible = target.Visible;
            };
            target.LocationChanged += place;
            target.SizeChanged += place;
            target.VisibleChanged += place;
            target.Disposed += (s, e) => overlay.Dispose();
            place(target, EventArgs.Empty);
        }
    }
}
