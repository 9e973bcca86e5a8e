using System.Runtime.InteropServices;

namespace Overlay;

/// <summary>The Win32 RECT that GetWindowRect and GetMonitorInfoW fill.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct WindowRect
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
