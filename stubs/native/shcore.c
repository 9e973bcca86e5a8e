/* Stand-in for the function of Windows' shcore.dll that the program declares: every monitor has
 * the default 96 DPI. */
#include <stdint.h>

int GetDpiForMonitor(void *monitor, int dpiType, uint32_t *dpiX, uint32_t *dpiY)
{
    (void)monitor; (void)dpiType;
    *dpiX = 96;
    *dpiY = 96;
    return 0; /* S_OK */
}
