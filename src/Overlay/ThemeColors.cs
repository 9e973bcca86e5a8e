/*
 * Provides the overlay's colors: theme-dependent colors are chosen from one shared static theme
 * value, and fixed colors stay the same whatever the theme. Callers set the theme with SetTheme,
 * and each color method or property reads the theme again on every call. A color fetched before a
 * theme change keeps its old value until it is fetched again.
 */
using System.Drawing;

namespace Overlay;

/// <summary>活动 UI 调色板。
/// その他面板通过这里取色，避免硬编码两套色。</summary>
public static class ThemeColors
{
    /// <summary>
    /// This state is shared by the whole process and starts as Dark, so any color read before
    /// SetTheme is called comes from the dark set.
    /// </summary>
    private static ChannelLayout currentTheme = ChannelLayout.Dark;

    public static ChannelLayout GetTheme()
        => currentTheme;

    /// <summary>
    /// Nothing is cached, so the new value applies from the next color call onward.
    /// </summary>
    public static void SetTheme(ChannelLayout a)
        => currentTheme = a;

    /// <summary>
    /// Only Light selects the first color, and every other ChannelLayout value falls to the dark
    /// branch. For example, Dark yields (62, 44, 30).
    /// </summary>
    public static Color PanelColor()
        => GetTheme() == ChannelLayout.Light ? Color.FromArgb(227, 161, 65) : Color.FromArgb(62, 44, 30);

    public static Color HeaderColor()
        => GetTheme() == ChannelLayout.Light ? Color.FromArgb(200, 138, 50) : Color.FromArgb(46, 32, 22);

    public static Color TextColor()
        => GetTheme() == ChannelLayout.Light ? Color.FromArgb(58, 40, 16) : Color.FromArgb(212, 165, 116);

    public static Color AccentColor()
        => GetTheme() == ChannelLayout.Light ? Color.FromArgb(31, 20, 8) : Color.FromArgb(255, 140, 66);

    /// <summary>"i" 图标背景：(底色, 边线)。跟随 UI 主题。</summary>
    public static (Color bg, Color border) GradientColors
        => GetTheme() == ChannelLayout.Light ? (Color.FromArgb(58, 35, 15), Color.FromArgb(120, 75, 35)) : (Color.FromArgb(255, 140, 66), Color.FromArgb(255, 179, 102));

    /// <summary>
    /// The fixed colors from here on ignore the theme. This one has the same value as the dark
    /// AccentColor and the dark icon background.
    /// </summary>
    public static readonly Color AccentOrange = Color.FromArgb(255, 140, 66);

    public static readonly Color AccentOrangeDark = Color.FromArgb(230, 116, 40);

    public static readonly Color AccentOrangeLight = Color.FromArgb(255, 179, 102);

    public static readonly Color VioletColor = Color.FromArgb(168, 85, 247);

    public static readonly Color PinkColor = Color.FromArgb(236, 72, 153);

    public static readonly Color DarkRed = Color.FromArgb(153, 27, 27);

    public static readonly Color RedColor = Color.FromArgb(220, 38, 38);

    public static readonly Color BrightRed = Color.FromArgb(239, 68, 68);

    /// <summary>
    /// The four-argument FromArgb takes alpha first, so 115 out of 255 gives a semi-transparent
    /// black.
    /// </summary>
    public static readonly Color ShadowColor = Color.FromArgb(115, 0, 0, 0);

    public static readonly Color DarkGreen = Color.FromArgb(32, 54, 28);

    public static readonly Color DeepGreen = Color.FromArgb(15, 28, 13);

    public static readonly Color LightGray = Color.FromArgb(232, 232, 232);

    public static readonly Color GreenColor = Color.FromArgb(74, 222, 128);

    public static readonly Color BlackColor = Color.Black;

    /// <summary>
    /// An alpha of 13 leaves the white almost invisible.
    /// </summary>
    public static readonly Color FaintWhite = Color.FromArgb(13, 255, 255, 255);

    public static readonly Color PaleYellow = Color.FromArgb(255, 229, 160);

    public static readonly Color Amber = Color.FromArgb(217, 119, 6);

    public static readonly Color DeepAmber = Color.FromArgb(146, 64, 14);

    public static readonly Color Umber = Color.FromArgb(120, 53, 15);

    public static readonly Color Bronze = Color.FromArgb(94, 60, 32);

    public static readonly Color Espresso = Color.FromArgb(70, 46, 26);

    /// <summary>
    /// This is AccentOrange's RGB at an alpha of 110.
    /// </summary>
    public static readonly Color TranslucentOrange = Color.FromArgb(110, 255, 140, 66);
}
