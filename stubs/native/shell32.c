/* Stand-in for the function of Windows' shell32.dll that the program declares: the tray icon call
 * (the program declares it Unicode, so Mono looks for Shell_NotifyIconW). It answers as a successful
 * call does; no tray icon is drawn. */
int Shell_NotifyIconW(int message, void *data)
{
    (void)message; (void)data;
    return 1;
}
