using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Quavarex.Properties
{
    /// <summary>
    /// The images built into the program (Properties/Resources.resx), read by name through one
    /// ResourceManager.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager => resourceManager ??= new ResourceManager(typeof(Resources).FullName, typeof(Resources).Assembly);

        /// <summary>The culture the images are looked up for; null means the current UI culture.</summary>
        internal static CultureInfo Culture { get; set; }

        internal static Bitmap AvatarSelect => (Bitmap)ResourceManager.GetObject(nameof(AvatarSelect), Culture);

        internal static Bitmap Btn_Block => (Bitmap)ResourceManager.GetObject(nameof(Btn_Block), Culture);

        internal static Bitmap Btn_Bus => (Bitmap)ResourceManager.GetObject(nameof(Btn_Bus), Culture);

        internal static Bitmap Btn_Card => (Bitmap)ResourceManager.GetObject(nameof(Btn_Card), Culture);

        internal static Bitmap Btn_Info => (Bitmap)ResourceManager.GetObject(nameof(Btn_Info), Culture);

        internal static Bitmap Btn_Item => (Bitmap)ResourceManager.GetObject(nameof(Btn_Item), Culture);

        internal static Bitmap Btn_Map => (Bitmap)ResourceManager.GetObject(nameof(Btn_Map), Culture);

        internal static Bitmap Btn_Setting => (Bitmap)ResourceManager.GetObject(nameof(Btn_Setting), Culture);

        internal static Bitmap Btn_Voice => (Bitmap)ResourceManager.GetObject(nameof(Btn_Voice), Culture);

        internal static Bitmap Btn_Web => (Bitmap)ResourceManager.GetObject(nameof(Btn_Web), Culture);

        internal static Bitmap Btn_Work => (Bitmap)ResourceManager.GetObject(nameof(Btn_Work), Culture);

        internal static Bitmap Btn_friends => (Bitmap)ResourceManager.GetObject(nameof(Btn_friends), Culture);

        internal static Bitmap Bus_00100 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00100), Culture);

        internal static Bitmap Bus_00101 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00101), Culture);

        internal static Bitmap Bus_00102 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00102), Culture);

        internal static Bitmap Bus_00103 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00103), Culture);

        internal static Bitmap Bus_00104 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00104), Culture);

        internal static Bitmap Bus_00105 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00105), Culture);

        internal static Bitmap Bus_00200 => (Bitmap)ResourceManager.GetObject(nameof(Bus_00200), Culture);

        internal static Bitmap Bus_01004 => (Bitmap)ResourceManager.GetObject(nameof(Bus_01004), Culture);

        internal static Bitmap Bus_01006 => (Bitmap)ResourceManager.GetObject(nameof(Bus_01006), Culture);

        internal static Bitmap Bus_01007 => (Bitmap)ResourceManager.GetObject(nameof(Bus_01007), Culture);

        internal static Bitmap Bus_02100 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02100), Culture);

        internal static Bitmap Bus_02101 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02101), Culture);

        internal static Bitmap Bus_02102 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02102), Culture);

        internal static Bitmap Bus_02103 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02103), Culture);

        internal static Bitmap Bus_02104 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02104), Culture);

        internal static Bitmap Bus_02105 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02105), Culture);

        internal static Bitmap Bus_02200 => (Bitmap)ResourceManager.GetObject(nameof(Bus_02200), Culture);

        internal static Bitmap Bus_03001 => (Bitmap)ResourceManager.GetObject(nameof(Bus_03001), Culture);

        internal static Bitmap Bus_03002 => (Bitmap)ResourceManager.GetObject(nameof(Bus_03002), Culture);

        internal static Bitmap Icon_attachment => (Bitmap)ResourceManager.GetObject(nameof(Icon_attachment), Culture);

        internal static Bitmap Icon_item => (Bitmap)ResourceManager.GetObject(nameof(Icon_item), Culture);

        internal static Bitmap Icon_settings => (Bitmap)ResourceManager.GetObject(nameof(Icon_settings), Culture);

        internal static Bitmap Icon_skill => (Bitmap)ResourceManager.GetObject(nameof(Icon_skill), Culture);

        internal static Bitmap PreivewBg => (Bitmap)ResourceManager.GetObject(nameof(PreivewBg), Culture);

        internal static Bitmap StatusBar => (Bitmap)ResourceManager.GetObject(nameof(StatusBar), Culture);

        internal static Bitmap StatusBn => (Bitmap)ResourceManager.GetObject(nameof(StatusBn), Culture);

        internal static Bitmap background => (Bitmap)ResourceManager.GetObject(nameof(background), Culture);

        internal static Bitmap backgrounds => (Bitmap)ResourceManager.GetObject(nameof(backgrounds), Culture);

        internal static Bitmap refine => (Bitmap)ResourceManager.GetObject(nameof(refine), Culture);

        internal static Bitmap resellBox => (Bitmap)ResourceManager.GetObject(nameof(resellBox), Culture);
    }
}
