using System;

namespace Overlay;

/// <summary>The callback of a Windows hook set with SetWindowsHookEx (HotkeyService).</summary>
public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
