using System;
using System.Drawing;
using System.Windows.Forms;

namespace App.Common
{
    /// <summary>
    /// A dark context menu built on the spot from (text, action) pairs, shown at a screen point
    /// and disposed once it closes.
    /// </summary>
    public static class PopupMenu
    {
        public static void ShowMenu(Point a, (string, Action)[] b)
        {
            ContextMenuStrip menu = new ContextMenuStrip
            {
                BackColor = Color.FromArgb(45, 45, 45),
                ForeColor = Color.White,
                Renderer = new DarkMenuRenderer()
            };
            foreach ((string text, Action action) in b)
            {
                menu.Items.Add(text, null, (s, e) => action());
            }
            menu.Closed += (s, e) => menu.BeginInvoke(new Action(menu.Dispose));
            menu.Show(a);
        }
    }
}
