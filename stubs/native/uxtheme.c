/* Stand-in for the functions of Windows' uxtheme.dll that the program declares: the window theme
 * and the two functions exported only by ordinal, #135 (SetPreferredAppMode) and #136
 * (FlushMenuThemes), which here carry those names. Nothing is themed. */
int SetWindowTheme(void *hwnd, const void *subAppName, const void *subIdList)
{
    (void)hwnd; (void)subAppName; (void)subIdList;
    return 0; /* S_OK */
}

/* The previous mode: default (0). */
int SetPreferredAppMode(int mode) __asm__("\"#135\"");
int SetPreferredAppMode(int mode)
{
    (void)mode;
    return 0;
}

void FlushMenuThemes(void) __asm__("\"#136\"");
void FlushMenuThemes(void)
{
}
