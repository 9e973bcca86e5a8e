/* Stand-in for the function of Windows' dwmapi.dll that the program declares: the window attribute
 * is accepted (S_OK) and nothing is drawn differently. */
int DwmSetWindowAttribute(void *hwnd, int attribute, const void *value, int size)
{
    (void)hwnd; (void)attribute; (void)value; (void)size;
    return 0;
}
