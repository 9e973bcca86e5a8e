using System.Drawing;
using App.Common;
using App.Strings;

namespace Overlay
{
    /// <summary>
    /// Puts the main window back where IniSettingsStore saved it: its bounds and the height of
    /// its bottom panel, when the layout is remembered.
    /// </summary>
    public static class LayoutStore
    {
        public static void Restore(OverlayForm a)
        {
            if (!IniSettingsStore.CurrentFlagSet())
            {
                return;
            }
            if (int.TryParse(IniSettingsStore.Read(StringTable.WindowLeftKey(), StringTable.GetString31()), out int left)
                && int.TryParse(IniSettingsStore.Read(StringTable.WindowTopKey(), StringTable.GetString31()), out int top)
                && int.TryParse(IniSettingsStore.Read(StringTable.WindowWidthKey(), StringTable.GetString31()), out int width)
                && int.TryParse(IniSettingsStore.Read(StringTable.WindowHeightKey(), StringTable.GetString31()), out int height)
                && width > 0 && height > 0)
            {
                a.Bounds = new Rectangle(left, top, width, height);
            }
            if (int.TryParse(IniSettingsStore.Read(StringTable.PanelHeightKey(), StringTable.GetString31()), out int panelHeight))
            {
                a.SetPanelHeight(panelHeight);
            }
        }
    }
}
