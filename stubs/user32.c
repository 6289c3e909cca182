/* Stand-in for user32.dll's SystemParametersInfo, which Windows has and Mono lacks: Mono loads this libuser32.so for
   DllImport("user32.dll"). It applies nothing; it reports what it was asked to apply on standard error and succeeds. */
#include <stdio.h>
int SystemParametersInfo(unsigned action, unsigned param, void *data, unsigned flags)
{
    fprintf(stderr, "SystemParametersInfo %u %u %u\n", action, param, flags);
    return 1;
}
