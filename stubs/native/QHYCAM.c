/*
 * Stand-in for QHYCAM.dll, the camera's native library (open and close, camera code, registers,
 * readout, force stop, abort, cooler and temperature). No camera is attached here: this file
 * plays one simulated camera, built by the driver's project into libQHYCAM.so.
 * Set QHYCAM_NO_CAMERA to a non-empty value to make openCamera find no camera.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

/* Field by field the driver's Camera.CCDREG, which it passes by value. */
typedef struct
{
    char *devname;
    uint8_t Gain;
    uint8_t Offset;
    uint32_t Exptime;
    uint8_t HBIN;
    uint8_t VBIN;
    uint16_t LineSize;
    uint16_t VerticalSize;
    uint16_t SKIP_TOP;
    uint16_t SKIP_BOTTOM;
    uint16_t LiveVideo_BeginLine;
    uint16_t AnitInterlace;
    uint8_t MultiFieldBIN;
    uint8_t AMPVOLTAGE;
    uint8_t DownloadSpeed;
    uint8_t TgateMode;
    uint8_t ShortExposure;
    uint8_t VSUB;
    uint8_t CLAMP;
    uint8_t TransferBIT;
    uint8_t TopSkipNull;
    uint16_t TopSkipPix;
    uint8_t MechanicalShutterMode;
    uint8_t DownloadCloseTEC;
    uint8_t SDRAM_MAXSIZE;
    uint16_t ClockADJ;
    uint8_t Trig;
    uint8_t MotorHeating;
    uint8_t WindowHeater;
    uint8_t ADCSEL;
} CCDREG;

#define AMBIENT 20.0

static CCDREG reg;
static struct timespec exposureStart;
static volatile int forceStop, abortCapture;
static double sensorTemp = AMBIENT;
static int drivePWM;

uint8_t openCamera(const char *devname)
{
    const char *none = getenv("QHYCAM_NO_CAMERA");
    return none != NULL && *none ? 0 : 1;
}

uint8_t closeCamera(const char *devname)
{
    return 1;
}

/* Firmware 1-3-2: byte 0 holds the first two parts as nibbles, byte 2 the third. */
void getCameraCode(const char *devname, uint8_t *buffer)
{
    buffer[0] = 0x13;
    buffer[2] = 2;
}

void sendRegisterQHYCCDOld(CCDREG r, uint32_t P_Size, uint32_t *Total_P, uint32_t *PatchNumber)
{
    free(reg.devname);
    reg = r;
    reg.devname = strdup(r.devname != NULL ? r.devname : "");
    *Total_P = ((uint32_t)r.LineSize * r.VerticalSize * 2 + P_Size - 1) / P_Size;
}

void beginVideo(const char *devname)
{
    clock_gettime(CLOCK_MONOTONIC, &exposureStart);
    forceStop = 0;
    abortCapture = 0;
}

void sendForceStop(const char *devname)
{
    forceStop = 1;
}

void sendAbortCapture(const char *devname)
{
    abortCapture = 1;
}

static double elapsedMs(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - exposureStart.tv_sec) * 1000.0 + (now.tv_nsec - exposureStart.tv_nsec) / 1e6;
}

/* The simulated sensor: a level set by the registers plus a slope over the column and row. */
static uint16_t pixel(uint32_t column, uint32_t row)
{
    return (uint16_t)(reg.Offset * 16 + reg.Gain * 8 + reg.Exptime + 3 * column + 5 * row);
}

/* Waits out the exposure, then sends LineSize x VerticalSize pixels, rows counted from SKIP_TOP. */
uint8_t readUSB2B(const char *devname, uint32_t P_size, uint32_t Total_P, uint8_t *ImgData, uint32_t *Posi)
{
    uint32_t size = (uint32_t)reg.LineSize * reg.VerticalSize * 2;
    while (elapsedMs() < reg.Exptime && !forceStop && !abortCapture)
        usleep(1000);
    if (abortCapture)
        return 0;
    for (uint32_t p = 0; p < Total_P; p++)
    {
        for (uint32_t b = p * P_size; b < (p + 1) * P_size && b < size; b += 2)
        {
            uint16_t v = pixel(b / 2 % reg.LineSize, reg.SKIP_TOP + b / 2 / reg.LineSize);
            ImgData[b] = v & 0xFF;
            ImgData[b + 1] = v >> 8;
        }
        Posi[0] = p + 1;
    }
    return 1;
}

/* The sensor settles toward AMBIENT - PWM / 4 by a tenth of the gap a step, at most one degree. */
static void settle(void)
{
    double d = (AMBIENT - drivePWM / 4.0 - sensorTemp) / 10;
    sensorTemp += d > 1 ? 1 : d < -1 ? -1 : d;
}

void TempControl(const char *devname, double targetTemp, uint8_t maxPWM, double *currentTemp, uint8_t *currentPWM)
{
    double pwm = (AMBIENT - targetTemp) * 4 + (sensorTemp - targetTemp) * 16;
    drivePWM = pwm < 0 ? 0 : pwm > maxPWM ? maxPWM : (int)pwm;
    settle();
    *currentTemp = sensorTemp;
    *currentPWM = (uint8_t)drivePWM;
}

void setDC201FromInterrupt(const char *devname, uint8_t PWM, uint8_t FAN)
{
    drivePWM = PWM;
    settle();
}

/* The sensor gives 1000 mV + 10 mV per degree; the reading is in units of 1.024 mV. */
int16_t getDC201FromInterrupt(const char *devname)
{
    return (int16_t)((1000 + 10 * sensorTemp) / 1.024 + 0.5);
}

double mVToDegree(double V)
{
    return (V - 1000) / 10;
}
