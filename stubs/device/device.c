/*
 * Stand-in for the Windows HID stack and the focuser controller behind it (this machine has neither).
 * It exports the Windows functions that the driver's [DllImport]s call; ASCOM.SeltaVik.dll.config maps
 * hid.dll, setupapi.dll, kernel32.dll and user32.dll to this library.
 *
 * Two HID devices are listed: another one, then the controller (vendor 0x0915, product 0x7001), the
 * controller only while SELTAVIK_DEVICE names a folder. That folder drives it: `firmware` ("4.1"
 * unless it says otherwise), `temperature` (degrees Celsius; no file, no probe), `handset` (signed
 * steps, removed once reported); each output report received is appended to `reports` as hex.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define REPORT 8
#define QUEUE 64
#define HANDLE_BASE 0x5E170000
#define STEPS_PER_SECOND 1000.0

typedef struct { int cbSize; unsigned char guid[16]; int Flags; intptr_t Reserved; } INTERFACE_DATA;
typedef struct { int Size; uint16_t VendorID, ProductID, VersionNumber; } ATTRIBUTES;
typedef struct { int16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, rest[28]; } CAPS;

static const char *paths[] = { "\\\\?\\hid#vid_046d&pid_c077#0001", "\\\\?\\hid#vid_0915&pid_7001#0001" };
static const uint16_t ids[][2] = { { 0x046d, 0xc077 }, { 0x0915, 0x7001 } };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static unsigned char replies[QUEUE][REPORT];
static int head, count;
static int move_direction = 0x30, move_steps;
static double move_start;

static const char *folder(void) { return getenv("SELTAVIK_DEVICE"); }

static int present(void) { return folder() ? 2 : 1; }

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static const char *file_path(char *path, const char *name)
{
    if (!folder()) return NULL;
    snprintf(path, 4096, "%s/%s", folder(), name);
    return path;
}

static FILE *open_file(const char *name, const char *mode)
{
    char path[4096];
    return file_path(path, name) ? fopen(path, mode) : NULL;
}

static int steps_run(void)
{
    int steps = (int)((now() - move_start) * STEPS_PER_SECOND);
    return steps < move_steps ? steps : move_steps;
}

static void reply(int b1, int b2, int b3, int b4)
{
    unsigned char *r = replies[(head + count) % QUEUE];
    if (count == QUEUE) head = (head + 1) % QUEUE; else count++;
    memset(r, 0, REPORT);
    r[1] = b1; r[2] = b2; r[3] = b3; r[4] = b4;
}

static void command(const unsigned char *r)
{
    FILE *f;
    char path[4096];
    int major = 4, minor = 1, offset = r[3] | r[4] << 8 | r[5] << 16;
    long handset = 0;
    double degrees;

    switch (r[1]) {
    case 0x40:
        if ((f = open_file("firmware", "r"))) { fscanf(f, "%d.%d", &major, &minor); fclose(f); }
        reply(0, minor, major, 0);
        break;
    case 0x00:
        move_direction = r[2];
        move_steps = r[2] == 0x10 ? 0 : offset;
        move_start = now();
        break;
    case 0x10:
        reply(steps_run() >= move_steps ? 0x10 : 0x11, 0, 0, 0);
        break;
    case 0x20:
        if ((f = open_file("handset", "r"))) {
            fscanf(f, "%ld", &handset);
            fclose(f);
            unlink(file_path(path, "handset"));
        }
        reply(handset < 0 ? 0x30 : 0x20, labs(handset) & 0xff, labs(handset) >> 8 & 0xff, 0);
        break;
    case 0x50:
        if ((f = open_file("temperature", "r")) && fscanf(f, "%lf", &degrees) == 1) {
            int raw = (int)lround(degrees * 256) & 0xffff;
            reply(0, raw & 0xff, raw >> 8, 0);
        } else {
            reply(0x50, 0, 0, 0);
        }
        if (f) fclose(f);
        break;
    case 0x60: {
        int steps = move_steps = steps_run();
        reply(move_direction == 0x20 ? 0x70 : 0x60, steps & 0xff, steps >> 8 & 0xff, steps >> 16 & 0xff);
        break;
    }
    }
}

static int device_of(intptr_t handle)
{
    int device = (int)(handle - HANDLE_BASE);
    return device >= 0 && device < present() ? device : -1;
}

void HidD_GetHidGuid(unsigned char *guid)
{
    static const unsigned char hid[16] = { 0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11,
                                           0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
    memcpy(guid, hid, 16);
}

intptr_t SetupDiGetClassDevs(void *guid, void *enumerator, void *parent, int flags) { return HANDLE_BASE + present(); }

int SetupDiEnumDeviceInterfaces(intptr_t set, void *info, void *guid, int index, INTERFACE_DATA *data)
{
    if (index >= set - HANDLE_BASE) return 0;
    data->Reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(intptr_t set, INTERFACE_DATA *data, char *detail, int size, int *required, void *info)
{
    const char *path = paths[data->Reserved];
    int needed = 4 + (int)strlen(path) + 1;
    if (required) *required = needed;
    if (!detail || size < needed) return 0;
    strcpy(detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(intptr_t set) { return 1; }

int UnregisterDeviceNotification(void *handle) { return 1; }

intptr_t CreateFile(const char *name, unsigned access, int share, void *security, int disposition, int flags, int template)
{
    for (int device = 0; name && device < present(); device++)
        if (strcmp(name, paths[device]) == 0) return HANDLE_BASE + device;
    return -1;
}

int HidD_GetAttributes(intptr_t handle, ATTRIBUTES *attributes)
{
    int device = device_of(handle);
    if (device < 0) return 0;
    attributes->VendorID = ids[device][0];
    attributes->ProductID = ids[device][1];
    attributes->VersionNumber = 1;
    return 1;
}

int HidD_SetNumInputBuffers(intptr_t handle, int buffers) { return device_of(handle) >= 0; }

int HidD_GetPreparsedData(intptr_t handle, void **data)
{
    *data = (void *)handle;
    return device_of(handle) >= 0;
}

int HidP_GetCaps(void *data, CAPS *caps)
{
    memset(caps, 0, sizeof *caps);
    caps->UsagePage = (int16_t)0xff00;
    caps->Usage = 1;
    caps->InputReportByteLength = caps->OutputReportByteLength = REPORT;
    return 0x110000; /* HIDP_STATUS_SUCCESS */
}

int HidD_FreePreparsedData(void *data) { return 1; }

int HidD_FlushQueue(intptr_t handle)
{
    pthread_mutex_lock(&lock);
    count = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

int WriteFile(intptr_t handle, const unsigned char *buffer, int length, int *written, void *overlapped)
{
    FILE *f;
    if (device_of(handle) != 1 || length != REPORT) return 0;
    pthread_mutex_lock(&lock);
    if ((f = open_file("reports", "a"))) {
        for (int i = 0; i < REPORT; i++) fprintf(f, i ? " %02x" : "%02x", buffer[i]);
        fputc('\n', f);
        fclose(f);
    }
    command(buffer);
    pthread_mutex_unlock(&lock);
    *written = length;
    return 1;
}

int ReadFile(intptr_t handle, unsigned char *buffer, int length, int *read, void *overlapped)
{
    int ok;
    if (device_of(handle) != 1 || length != REPORT) return 0;
    pthread_mutex_lock(&lock);
    if ((ok = count > 0)) {
        memcpy(buffer, replies[head], REPORT);
        head = (head + 1) % QUEUE;
        count--;
    }
    pthread_mutex_unlock(&lock);
    *read = ok ? length : 0;
    return ok;
}
