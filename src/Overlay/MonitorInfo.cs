using System.Runtime.InteropServices;

namespace Overlay;

/// <summary>The Win32 MONITORINFO that GetMonitorInfoW fills; cbSize must be set first.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct MonitorInfo
{
    public int cbSize;
    public WindowRect rcMonitor;
    public WindowRect rcWork;
    public uint dwFlags;
}
