using System;
using System.Runtime.InteropServices;

namespace Overlay;

/// <summary>
/// The Win32 NOTIFYICONDATAW that Shell_NotifyIcon takes for the tray icon (OverlayForm.TimerState):
/// StructSize = cbSize, Handle = hWnd, Style = uID, ExStyle = uFlags, X = uCallbackMessage,
/// IconHandle = hIcon, Title = szTip, Description = szInfo, Version = uVersion, Name =
/// szInfoTitle, InfoFlags = dwInfoFlags.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct NotifyIconData
{
    public int StructSize;
    public IntPtr Handle;
    public int Style;
    public int ExStyle;
    public int X;
    public IntPtr IconHandle;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
    public string Title;
    public int State;
    public int StateMask;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Description;
    public int Version;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
    public string Name;
    public int InfoFlags;
    public Guid ItemGuid;
    public IntPtr BalloonIconHandle;
}
