/* Stand-in for the functions of Windows' imm32.dll that the program declares (the input method
 * editor): there is an input context, and nothing is being composed in it. */
#include <stdint.h>

void *ImmGetContext(void *hwnd)
{
    (void)hwnd;
    return (void *)1;
}

int ImmReleaseContext(void *hwnd, void *context)
{
    (void)hwnd; (void)context;
    return 1;
}

/* The composition string is empty: 0 bytes. */
int32_t ImmGetCompositionStringW(void *context, int index, void *buffer, int32_t length)
{
    (void)context; (void)index; (void)buffer; (void)length;
    return 0;
}
