/*
 * Stand-in for bioCCDDLL.dll, the camera's native guide port library, built by the driver's
 * project into libbioCCDDLL.so. No mount is attached: each pulse is written to standard error.
 */
#include <stdint.h>
#include <stdio.h>

void setBioCCDGuider_INT(const char *devname, uint8_t guideCommand, uint16_t guidePulse)
{
    fprintf(stderr, "guide %s: direction %d, %d ms\n", devname != NULL ? devname : "(none)", guideCommand, guidePulse);
}
