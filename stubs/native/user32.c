/* Stand-in for the functions of Windows' user32.dll that the program and the WebView2 control declare. Mono's Windows Forms
 * has no Win32 windows behind its handles, so each call answers as a plain successful call does and
 * changes nothing: no window is shown, moved or brought forward, no hook is set, no key is down,
 * messages are answered with 0, the one monitor is 1920x1080 (its DPI, 96, comes from shcore). */
#include <stdint.h>
#include <unistd.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t cbSize; RECT rcMonitor; RECT rcWork; uint32_t dwFlags; } MONITORINFO;
typedef struct { uint32_t cbSize, fMask; int32_t nMin, nMax; uint32_t nPage; int32_t nPos, nTrackPos; } SCROLLINFO;

static const RECT screen = { 0, 0, 1920, 1080 };

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

/* No scroll range: the whole content is in view (page 1 over the range 0..0). */
int GetScrollInfo(void *hwnd, int bar, SCROLLINFO *info)
{
    (void)hwnd; (void)bar;
    info->nMin = 0;
    info->nMax = 0;
    info->nPage = 1;
    info->nPos = 0;
    info->nTrackPos = 0;
    return 1;
}

int ShowScrollBar(void *hwnd, int bar, int show)
{
    (void)hwnd; (void)bar; (void)show;
    return 1;
}

uint16_t GetAsyncKeyState(int key)
{
    (void)key;
    return 0;
}

int16_t GetKeyState(int key)
{
    (void)key;
    return 0;
}

int ShowWindow(void *hwnd, int command)
{
    (void)hwnd; (void)command;
    return 1;
}

int SetWindowPos(void *hwnd, void *after, int x, int y, int cx, int cy, unsigned flags)
{
    (void)hwnd; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}

int SetForegroundWindow(void *hwnd)
{
    (void)hwnd;
    return 1;
}

uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *processId)
{
    (void)hwnd;
    if (processId)
        *processId = (uint32_t)getpid();
    return (uint32_t)getpid();
}

/* The window has no native rectangle: an empty one. */
int GetWindowRect(void *hwnd, RECT *rect)
{
    (void)hwnd;
    rect->left = rect->top = rect->right = rect->bottom = 0;
    return 1;
}

void *MonitorFromWindow(void *hwnd, uint32_t flags)
{
    (void)hwnd; (void)flags;
    return (void *)1;
}

int GetMonitorInfoW(void *monitor, MONITORINFO *info)
{
    (void)monitor;
    info->rcMonitor = screen;
    info->rcWork = screen;
    info->dwFlags = 1; /* MONITORINFOF_PRIMARY */
    return 1;
}

/* The previous context: per-monitor aware v2 (-4). */
void *SetThreadDpiAwarenessContext(void *context)
{
    (void)context;
    return (void *)(intptr_t)-4;
}

void *SetWindowsHookEx(int idHook, void *proc, void *module, uint32_t threadId)
{
    (void)idHook; (void)proc; (void)module; (void)threadId;
    return (void *)1;
}

int UnhookWindowsHookEx(void *hook)
{
    (void)hook;
    return 1;
}

intptr_t CallNextHookEx(void *hook, int code, intptr_t wparam, intptr_t lparam)
{
    (void)hook; (void)code; (void)wparam; (void)lparam;
    return 0;
}

/* The WebView2 control paints nothing itself: its WM_PAINT only begins and ends a paint. */
typedef struct { void *hdc; int32_t fErase; RECT rcPaint; int32_t fRestore, fIncUpdate; uint8_t rgbReserved[32]; } PAINTSTRUCT;

void *BeginPaint(void *hwnd, PAINTSTRUCT *paint)
{
    (void)hwnd;
    *paint = (PAINTSTRUCT){ 0 };
    paint->hdc = (void *)1;
    return paint->hdc;
}

int EndPaint(void *hwnd, const PAINTSTRUCT *paint)
{
    (void)hwnd; (void)paint;
    return 1;
}
