using System.Drawing;
using System.Text;
using System.Windows.Forms;
using App.Strings;
using Overlay;

namespace App.Common
{
    /// <summary>
    /// The per-user values of the settings file (section GetString328, as the settings window
    /// stores its per-user toggles): the saved login name and password, and the window layout,
    /// which is kept only while the per-user toggle SettingKey20 is on.
    /// </summary>
    public static class IniSettingsStore
    {
        private static string IniFilePath => Application.StartupPath + StringTable.GetString330();

        public static string Read(string key, string defaultValue)
        {
            StringBuilder buffer = new StringBuilder(255);
            OverlayForm.GetPrivateProfileString(StringTable.GetString328(), key, defaultValue, buffer, 255, IniFilePath);
            return buffer.ToString();
        }

        private static void Write(string key, string value)
        {
            OverlayForm.WritePrivateProfileString(StringTable.GetString328(), key, value, IniFilePath);
        }

        /// <summary>Whether the window layout is remembered (toggle SettingKey20, off by default).</summary>
        public static bool CurrentFlagSet()
        {
            return Read(StringTable.SettingKey20(), StringTable.GetString158()) != StringTable.GetString158();
        }

        public static void SaveWindowBounds(Rectangle a, bool b)
        {
            Write(StringTable.WindowLeftKey(), a.X.ToString());
            Write(StringTable.WindowTopKey(), a.Y.ToString());
            Write(StringTable.WindowWidthKey(), a.Width.ToString());
            Write(StringTable.WindowHeightKey(), a.Height.ToString());
            Write(StringTable.WindowMinimizedKey(), b ? StringTable.GetString159() : StringTable.GetString158());
        }

        /// <summary>Stores the height of the bottom panel.</summary>
        public static void SaveSelectionIndex(int a)
        {
            Write(StringTable.PanelHeightKey(), a.ToString());
        }

        /// <summary>Deleting the key forgets the saved login name.</summary>
        public static void ClearSavedName()
        {
            Write(StringTable.SavedNameKey(), null);
        }

        /// <summary>Deleting the key forgets the saved password.</summary>
        public static void ClearSavedPassword()
        {
            Write(StringTable.SavedPasswordKey(), null);
        }
    }
}
