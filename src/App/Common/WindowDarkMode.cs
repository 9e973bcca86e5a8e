/*
 * Gives a form and its controls dark styling: a dark title bar through DWM, themed scrollbars
 * through uxtheme, flat borders, category icons and, for most forms, a shared opacity.
 * ApplyDarkMode is the entry point, and the dialog classes call it as the last step of their
 * constructors. It uses Program.LacksNativeDarkTheme to choose between native scrollbar theming
 * and ControlInitializer.AttachScrollOverlays. Controls without a handle yet are themed later from
 * their HandleCreated event, and RefreshControlTheme repeats the scrollbar step for controls added
 * afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using C = App.Strings.StringTable;

namespace App.Common;

public static class WindowDarkMode
{
    private const int DarkModeAttributeLegacy = 19;
    private const int DarkModeAttribute = 20;

    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);
    [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int SetWindowTheme(IntPtr hWnd, string subAppName, string subIdList);
    [DllImport("uxtheme.dll", SetLastError = true, EntryPoint = "#135")]
    private static extern int SetPreferredAppMode(int mode);
    [DllImport("uxtheme.dll", EntryPoint = "#136")]
    private static extern void FlushMenuThemes();

    /// <summary>
    /// The flag is set before the build check, so the app-mode calls are attempted at most once per
    /// process, even when they fail or the build is below 17763.
    /// </summary>
    private static bool appModeInitialized = false;
    /// <summary>
    /// Records which RichTextBox controls have already had their deferred call. The weak keys let
    /// collected controls drop out without explicit removal.
    /// </summary>
    private static readonly ConditionalWeakTable<Control, object> refreshedRichTextBoxes = new ConditionalWeakTable<Control, object>();

    private static void EnsurePreferredAppMode()
    {
        if (appModeInitialized)
            return;
        appModeInitialized = true;

        if (Environment.OSVersion.Version.Build < 17763)
            return;

        try
        {
            SetPreferredAppMode(2);
            FlushMenuThemes();
        }
        catch { }
    }

    internal static bool NeedsThemedScrollbars(Control c)
    {
        if (c is RichTextBox || c is ListView || c is TreeView || c is ListBox || c is DataGridView)
            return true;
        if (c is TextBoxBase tb && tb.Multiline)
            return true;
        if (c is ScrollableControl sc && sc.AutoScroll)
            return true;
        return false;
    }

    private static void ApplyThemeRecursive(Control c)
    {
        if (NeedsThemedScrollbars(c))
        {
            ApplyControlTheme(c);
            // Removing the handler before adding it keeps exactly one subscription when the same
            // tree is themed again.
            c.HandleCreated -= OnControlHandleCreated;
            c.HandleCreated += OnControlHandleCreated;
        }

        foreach (Control ch in c.Controls)
            ApplyThemeRecursive(ch);
    }

    private static void OnControlHandleCreated(object sender, EventArgs e)
    {
        if (sender is Control c)
            ApplyControlTheme(c);
    }

    private static void ApplyControlTheme(Control c)
    {
        // With no handle there is nothing to theme yet. The HandleCreated subscription calls back
        // here once the handle exists.
        if (!c.IsHandleCreated)
            return;

        try
        {
            SetWindowTheme(c.Handle, C.lhz(), null);
        }
        catch { }

        // Each RichTextBox gets the reflected call to a non-public Control method only once.
        // BeginInvoke defers that call to the UI message loop, and posting works here because the
        // handle was checked above.
        if (c is RichTextBox && !refreshedRichTextBoxes.TryGetValue(c, out _))
        {
            refreshedRichTextBoxes.Add(c, new object());
            try
            {
                c.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        typeof(Control).GetMethod(C.oct(), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(c, null);
                    }
                    catch { }
                }));
            }
            catch { }
        }
    }

    private static void SetNonPublicFlag(Control c)
    {
        try
        {
            // Sets a non-public Control property, named by the string table, to true. If the
            // property is not found, GetProperty returns null and the call is skipped.
            typeof(Control)
                .GetProperty(C.lia(), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                ?.SetValue(c, true, null);
        }
        catch { }
    }

    private static void SetNonPublicFlagRecursive(Control c)
    {
        SetNonPublicFlag(c);
        foreach (Control child in c.Controls)
            SetNonPublicFlagRecursive(child);
    }

    public static void ApplyDarkMode(Form form)
    {
        try
        {
            ButtonEffects.WireButtonsRecursively(form);
        }
        catch { }

        if (!IsWindows())
            return;

        SetNonPublicFlagRecursive(form);

        try
        {
            int on = 1;
            // With PreserveSig = false, a failing HRESULT throws, which sends control to the
            // legacy attribute in the catch. Reading form.Handle also creates the window handle if
            // it does not exist yet.
            DwmSetWindowAttribute(form.Handle, DarkModeAttribute, ref on, 4);
        }
        catch
        {
            try
            {
                int on = 1;
                DwmSetWindowAttribute(form.Handle, DarkModeAttributeLegacy, ref on, 4);
            }
            catch { }
        }

        // The scrollbar theme and the AttachScrollOverlays step take turns on the LacksNativeDarkTheme flag: exactly one of the two
        // runs.
        if (!Quavarex.Program.LacksNativeDarkTheme())
        {
            EnsurePreferredAppMode();
            ApplyThemeRecursive(form);
        }
        CategoryIcons.ApplyIconByTitle(form);
        if (Quavarex.Program.LacksNativeDarkTheme())
            ControlInitializer.AttachScrollOverlays(form);
        ControlBorderPainter.ApplyFlatBorder(form);

        // The three excluded form types keep their own opacity. Every other form takes
        // OverlayForm.formOpacity each time it becomes visible, so a changed value applies on the
        // next show.
        if (!(form is Overlay.OverlayForm) && !(form is SettingsForm) && !(form is Dialogs.ChatForm))
        {
            form.VisibleChanged += (s, e) =>
            {
                if (form.Visible)
                {
                    try
                    {
                        form.Opacity = Overlay.OverlayForm.formOpacity;
                    }
                    catch { }
                }
            };
        }
    }

    /// <summary>
    /// Repeats ApplyDarkMode's scrollbar step for controls created after the form was themed. It
    /// does nothing when the overlay path is active.
    /// </summary>
    public static void RefreshControlTheme(Control c)
    {
        if (c == null)
            return;

        if (Quavarex.Program.LacksNativeDarkTheme())
            return;

        if (!IsWindows())
            return;

        EnsurePreferredAppMode();
        ApplyThemeRecursive(c);
    }

    private static bool IsWindows()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }

    public static void HookHandleCreated(Form form)
    {
        // Runs all of ApplyDarkMode again each time the form's handle is created, including when
        // the handle is recreated.
        form.HandleCreated += (s, e) => ApplyDarkMode(form);
    }
}
