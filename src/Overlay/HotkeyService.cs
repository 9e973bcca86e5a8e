using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Overlay;

/// <summary>
/// The main window's global key hook. While started, a key pressed in any window goes to the key
/// handler as a Keys value with its Control, Shift and Alt modifiers, so the function-key and
/// Ctrl-letter shortcuts also work while a game window is in front. The hook is a low-level
/// keyboard hook set on the calling (UI) thread; where the system refuses it, the keys keep working
/// only inside the main window.
/// </summary>
public sealed class HotkeyService : IDisposable
{
    private const int WhKeyboardLl = 13;
    private const int WmKeyDown = 256;
    private const int WmSysKeyDown = 260;
    private Action<Keys> keyHandler;
    private HookProc hookProc;
    private IntPtr hook = IntPtr.Zero;

    /// <summary>Sets the handler that receives each key press.</summary>
    public void SetKeyHandler(Action<Keys> handler)
    {
        keyHandler = handler;
    }

    /// <summary>Starts the hook; a second start while running does nothing.</summary>
    public void Start()
    {
        if (hook != IntPtr.Zero)
        {
            return;
        }
        try
        {
            // The delegate is kept in a field so the collector cannot free it while the hook uses it.
            hookProc = OnHook;
            hook = OverlayForm.SetWindowsHookEx(WhKeyboardLl, hookProc, IntPtr.Zero, 0u);
        }
        catch (Exception ex)
        {
            hook = IntPtr.Zero;
        }
    }

    /// <summary>Stops the hook.</summary>
    public void Stop()
    {
        if (hook == IntPtr.Zero)
        {
            return;
        }
        try { OverlayForm.UnhookWindowsHookEx(hook); } catch { }
        hook = IntPtr.Zero;
    }

    public void Dispose()
    {
        Stop();
        keyHandler = null;
    }

    private IntPtr OnHook(int nCode, IntPtr wParam, IntPtr lParam)
    {
        // While the main window itself is active its own key handlers take the keys, so they are
        // not handled twice.
        if (nCode >= 0 && (wParam.ToInt32() == WmKeyDown || wParam.ToInt32() == WmSysKeyDown) && !(Form.ActiveForm is OverlayForm))
        {
            try
            {
                // The first field of KBDLLHOOKSTRUCT is the virtual-key code. A negative key state
                // means the modifier is held.
                Keys key = (Keys)Marshal.ReadInt32(lParam);
                if (OverlayForm.GetKeyState(17) < 0) key |= Keys.Control;
                if (OverlayForm.GetKeyState(16) < 0) key |= Keys.Shift;
                if (OverlayForm.GetKeyState(18) < 0) key |= Keys.Alt;
                keyHandler?.Invoke(key);
            }
            catch { }
        }
        return OverlayForm.CallNextHookEx(hook, nCode, wParam, lParam);
    }
}
