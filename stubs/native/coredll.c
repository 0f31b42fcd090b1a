/*
 * Stand-in for coredll.dll, the Windows CE core library of the device: power, the display,
 * the window manager, the wave volume and the notification LED. Each call but
 * SystemIdleTimerReset (called every second) writes one line to stderr saying what the device
 * does.
 */
#include <stdint.h>
#include <stdio.h>

#define PPN_UNATTENDEDMODE 3
#define SETPOWERMANAGEMENT 6147

/* Both channels of wave device 0, as a Pocket PC starts up. */
static int32_t volume = 0x66666666;

/* The display's device context: nothing is drawn through it, only its power is set. */
static int display;

typedef struct
{
    uint32_t LedNum;
    int32_t OffOnBlink;
} NLED_SETTINGS_INFO;

typedef struct
{
    int32_t Length;
    int32_t DPMSVersion;
    int32_t PowerState;
} VIDEO_POWER_MANAGEMENT;

int PowerPolicyNotify(int32_t message, int32_t data)
{
    if (message == PPN_UNATTENDEDMODE)
        fprintf(stderr, "coredll: unattended mode %s\n", data ? "on" : "off");
    else
        fprintf(stderr, "coredll: power policy %d %d\n", message, data);
    return 1;
}

void SystemIdleTimerReset(void)
{
}

int ShowWindow(void *window, int32_t command)
{
    fprintf(stderr, "coredll: window %p %s\n", window, command == 6 ? "minimised" : "shown");
    return 1;
}

uint32_t waveOutGetVolume(void *device, int32_t *level)
{
    *level = volume;
    fprintf(stderr, "coredll: volume is 0x%08X\n", (uint32_t)volume);
    return 0;
}

uint32_t waveOutSetVolume(void *device, int32_t level)
{
    volume = level;
    fprintf(stderr, "coredll: volume set to 0x%08X\n", (uint32_t)volume);
    return 0;
}

int NLedSetDevice(uint32_t id, NLED_SETTINGS_INFO *info)
{
    static const char *states[] = { "off", "on", "blinking" };
    fprintf(stderr, "coredll: LED %u %s\n", info->LedNum,
            info->OffOnBlink >= 0 && info->OffOnBlink <= 2 ? states[info->OffOnBlink] : "?");
    return 1;
}

void *GetDC(void *window)
{
    fprintf(stderr, "coredll: display context taken\n");
    return &display;
}

int ExtEscape(void *dc, int32_t escape, int32_t inSize, const VIDEO_POWER_MANAGEMENT *in,
              int32_t outSize, void *out)
{
    static const char *states[] = { "?", "on", "standby", "suspended", "off" };
    if (dc != &display || escape != SETPOWERMANAGEMENT || inSize < (int32_t)sizeof(*in))
    {
        fprintf(stderr, "coredll: escape %d not supported\n", escape);
        return 0;
    }
    fprintf(stderr, "coredll: display power %s\n",
            in->PowerState >= 1 && in->PowerState <= 4 ? states[in->PowerState] : "?");
    return 1;
}

int ReleaseDC(void *window, void *dc)
{
    fprintf(stderr, "coredll: display context released\n");
    return dc == &display;
}
