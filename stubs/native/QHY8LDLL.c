/*
 * Stand-in for QHY8LDLL.dll, the camera's native frame conversion library, built by the driver's
 * project into libQHY8LDLL.so. The stand-in camera (QHYCAM.c) sends its pixels already in order,
 * so the BIN11 and BIN22 conversions leave the frame as it is.
 */
#include <stdint.h>

static uint16_t get(const uint8_t *ImgData, long i)
{
    return ImgData[2 * i] | ImgData[2 * i + 1] << 8;
}

static void put(uint8_t *ImgData, long i, uint16_t v)
{
    ImgData[2 * i] = v & 0xFF;
    ImgData[2 * i + 1] = v >> 8;
}

void ConvertQHY8LDataBIN11(uint8_t *ImgData, int x, int y, uint32_t PixShift)
{
}

void ConvertQHY8LDataBIN22(uint8_t *ImgData, int x, int y, uint32_t PixShift)
{
}

/* Rows of 2x pixels become rows of x, each the mean of a pair of neighbouring columns. */
void ConvertQHY8LDataBIN44(uint8_t *ImgData, int x, int y, uint32_t PixShift)
{
    for (long i = 0; i < (long)x * y; i++)
        put(ImgData, i, (get(ImgData, 2 * i) + get(ImgData, 2 * i + 1)) / 2);
}

/* Enlarges an x by y frame in place to 2x by 2y, each pixel repeated; done from the end back. */
void ZoomOut2X(uint8_t *ImgData, int x, int y)
{
    for (long i = 4L * x * y - 1; i >= 0; i--)
        put(ImgData, i, get(ImgData, i / (2 * x) / 2 * x + i % (2 * x) / 2));
}
