using System.Runtime.InteropServices;

namespace Overlay;

/// <summary>The Win32 SCROLLINFO that GetScrollInfo fills.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct ScrollInfo
{
    public int cbSize;
    public int fMask;
    public int nMin;
    public int nMax;
    public int nPage;
    public int nPos;
    public int nTrackPos;
}
