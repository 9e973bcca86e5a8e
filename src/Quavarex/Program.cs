using System;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using App.Strings;

namespace Quavarex
{
    public static partial class Program
    {
        /// <summary>
        /// The browser engine of the web windows: CefSharp when its runtime is shipped beside the
        /// program, WebView2 otherwise. Decided once, so every window and every later check agree.
        /// </summary>
        private static readonly bool cefSharpShipped = File.Exists(Path.Combine(Application.StartupPath, StringTable.CefRuntimeFileName()));

        public static bool UseCefSharp()
        {
            return cefSharpShipped;
        }

        /// <summary>
        /// True where the system has no native dark theme for menus and scrollbars (before
        /// Windows 10 1809, or not Windows): then the program draws its own popup menus and
        /// control styles.
        /// </summary>
        public static bool LacksNativeDarkTheme()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform != PlatformID.Win32NT || os.Version.Major < 10 || os.Version.Build < 17763;
        }

        /// <summary>ClearType text where the system smooths fonts with ClearType, plain anti-aliasing otherwise.</summary>
        public static TextRenderingHint GetTextRenderingHint()
        {
            return SystemInformation.IsFontSmoothingEnabled && SystemInformation.FontSmoothingType == 2 ? TextRenderingHint.ClearTypeGridFit : TextRenderingHint.AntiAliasGridFit;
        }

        /// <summary>True when the user interface language is not Korean, the program's first language.</summary>
        public static bool IsSecondaryLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != CultureInfo.GetCultureInfo(1042).TwoLetterISOLanguageName;
        }

        /// <summary>This build is the limited edition: the features it leaves out stay out.</summary>
        public static bool IsLimitedEdition()
        {
            return true;
        }

        /// <summary>Creates the main window and runs it until it closes.</summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ChooseSettingsSlot();
            Application.Run(new Overlay.OverlayForm());
        }

        /// <summary>
        /// With the options window's main option off, the settings come from the per-user section
        /// (ResolveConfigDirectory); the start then lets the user pick the settings slot, whose
        /// default row is that same section, and every setting is read from the slot picked.
        /// </summary>
        internal static void ChooseSettingsSlot()
        {
            if (Overlay.OverlayForm.ResolveConfigDirectory() != StringTable.GetString328())
            {
                return;
            }
            using (Dialogs.SaveSlotForm slots = new Dialogs.SaveSlotForm())
            {
                if (slots.ShowDialog() == DialogResult.OK)
                {
                    Overlay.OverlayForm.configSectionOverride = slots.GetSelectedSlot();
                }
            }
        }
    }
}
