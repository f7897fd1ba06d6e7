/* Stand-in for the Windows DLL user32.dll: the display, desktop-settings and input calls of the
 * agent services (001 DeviceSettings, InteropServiceBase, 002 MouseInput, KeyboardInput), done on the
 * X display (x11.c) as Windows does them on its desktop. The display has one mode, the X screen's
 * size (32 bit, 60 Hz), which ChangeDisplaySettingsEx accepts and no other; without an X display it is
 * a display this process keeps, one mode (1920x1080 at first) that ChangeDisplaySettingsEx replaces, as
 * a Windows host always has a display. Injected input goes to the display through XTest, keys through
 * the US layout (the layout keyboard layouts report too); without an X display input fails. Desktop
 * settings live in this process: SystemParametersInfo keeps what is set, and there is no foreground
 * window. */
#include <stdint.h>
#include <string.h>
#include <wchar.h>
#include "x11.h"

typedef struct {
    char dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    uint32_t dmFields;
    int32_t dmPositionX, dmPositionY;
    uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    uint16_t dmLogPixels;
    uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
} DEVMODEA;

typedef struct { uint32_t cbSize; int32_t iMinAnimate; } ANIMATIONINFO;

#define SPI_SETDESKWALLPAPER 0x0014
#define SPI_SETDRAGFULLWINDOWS 0x0025
#define SPI_GETDRAGFULLWINDOWS 0x0026
#define SPI_GETANIMATION 0x0048
#define SPI_SETANIMATION 0x0049
#define SPI_GETDESKWALLPAPER 0x0073
#define ENUM_CURRENT_SETTINGS ((uint32_t)-1)
#define ENUM_REGISTRY_SETTINGS ((uint32_t)-2)
#define DM_BITSPERPEL 0x00040000
#define DM_PELSWIDTH 0x00080000
#define DM_PELSHEIGHT 0x00100000
#define DM_DISPLAYFREQUENCY 0x00400000

static int drag_full_windows = 1;
static int min_animate = 1;
static uint16_t wallpaper[260];

/* Strings of the managed side are UTF-16 (CharSet.Unicode), whatever wchar_t is here. */
int SystemParametersInfoW(uint32_t action, uint32_t uiParam, void *pvParam, uint32_t fWinIni)
{
    size_t n;
    switch (action) {
    case SPI_SETDRAGFULLWINDOWS: drag_full_windows = uiParam != 0; return 1;
    case SPI_GETDRAGFULLWINDOWS: *(int32_t *)pvParam = drag_full_windows; return 1;
    case SPI_SETANIMATION: min_animate = ((ANIMATIONINFO *)pvParam)->iMinAnimate; return 1;
    case SPI_GETANIMATION: ((ANIMATIONINFO *)pvParam)->iMinAnimate = min_animate; return 1;
    case SPI_SETDESKWALLPAPER:
        for (n = 0; pvParam && ((uint16_t *)pvParam)[n] && n < 259; n++)
            wallpaper[n] = ((uint16_t *)pvParam)[n];
        wallpaper[n] = 0;
        return 1;
    case SPI_GETDESKWALLPAPER:
        for (n = 0; wallpaper[n] && n + 1 < uiParam; n++)
            ((uint16_t *)pvParam)[n] = wallpaper[n];
        ((uint16_t *)pvParam)[n] = 0;
        return 1;
    }
    return 0;
}

/* The display this process keeps while there is no X display. */
static uint32_t kept_width = 1920, kept_height = 1080, kept_bits = 32;

/* The X screen's size; 0 without a display, with the kept display's size. */
static int screen_size(uint32_t *width, uint32_t *height, uint32_t *bits)
{
    Display *d = x_lock();
    *width = kept_width, *height = kept_height, *bits = kept_bits;
    if (d == NULL)
        return 0;
    *width = (uint32_t)X.DisplayWidth(d, X.DefaultScreen(d));
    *height = (uint32_t)X.DisplayHeight(d, X.DefaultScreen(d));
    *bits = X.DefaultDepth(d, X.DefaultScreen(d)) >= 24 ? 32 : (uint32_t)X.DefaultDepth(d, X.DefaultScreen(d));
    x_unlock();
    return 1;
}

int EnumDisplaySettingsA(const char *deviceName, uint32_t modeNum, DEVMODEA *devMode)
{
    uint32_t width, height, bits;
    if (modeNum != ENUM_CURRENT_SETTINGS && modeNum != ENUM_REGISTRY_SETTINGS && modeNum != 0)
        return 0;
    screen_size(&width, &height, &bits);
    strcpy(devMode->dmDeviceName, "\\\\.\\DISPLAY1");
    devMode->dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;
    devMode->dmBitsPerPel = bits;
    devMode->dmPelsWidth = width;
    devMode->dmPelsHeight = height;
    devMode->dmDisplayFrequency = 60;
    devMode->dmDisplayOrientation = 0;
    return 1;
}

int ChangeDisplaySettingsExA(const char *deviceName, DEVMODEA *devMode, void *hwnd, uint32_t flags, void *lParam)
{
    uint32_t width, height, bits;
    int x = screen_size(&width, &height, &bits);
    if (devMode == NULL)
        return 0;
    if (!x && devMode->dmPelsWidth != 0 && devMode->dmPelsHeight != 0) {
        kept_width = devMode->dmPelsWidth, kept_height = devMode->dmPelsHeight, kept_bits = devMode->dmBitsPerPel;
        return 0; /* DISP_CHANGE_SUCCESSFUL */
    }
    if (devMode->dmPelsWidth != width || devMode->dmPelsHeight != height || devMode->dmDisplayOrientation != 0)
        return -2; /* DISP_CHANGE_BADMODE */
    return 0; /* DISP_CHANGE_SUCCESSFUL */
}

typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; void *extra; } MOUSEINPUT;
typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; void *extra; } KEYBDINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

#define MOUSEEVENTF_MOVE 0x0001
#define MOUSEEVENTF_WHEEL 0x0800
#define MOUSEEVENTF_HWHEEL 0x1000
#define MOUSEEVENTF_ABSOLUTE 0x8000
#define KEYEVENTF_KEYUP 0x0002
#define KEYEVENTF_UNICODE 0x0004
#define XK_Shift_L 0xffe1

/* Buttons in MOUSEEVENTF order (left, right, middle, each down then up); the wheel is buttons 4 to 7. */
static int mouse(Display *d, uint32_t flags, int32_t dx, int32_t dy, int32_t data)
{
    static const unsigned int buttons[] = { 1, 1, 3, 3, 2, 2 };
    int i, clicks = data < 0 ? -data / 120 : data / 120;
    unsigned int wheel = data < 0 ? 5 : 4;
    if (flags & MOUSEEVENTF_MOVE) {
        if (flags & MOUSEEVENTF_ABSOLUTE) {
            /* Absolute coordinates run 0..65535 over the whole screen. */
            int w = X.DisplayWidth(d, X.DefaultScreen(d)), h = X.DisplayHeight(d, X.DefaultScreen(d));
            X.FakeMotionEvent(d, -1, (int)(((int64_t)dx * (w - 1) + 32767) / 65535), (int)(((int64_t)dy * (h - 1) + 32767) / 65535), 0);
        } else {
            X.FakeRelativeMotionEvent(d, dx, dy, 0);
        }
    }
    for (i = 0; i < 6; i++)
        if (flags & (2u << i))
            X.FakeButtonEvent(d, buttons[i], i % 2 == 0, 0);
    if (flags & MOUSEEVENTF_HWHEEL)
        wheel = data < 0 ? 6 : 7;
    if (flags & (MOUSEEVENTF_WHEEL | MOUSEEVENTF_HWHEEL))
        for (i = 0; i < (clicks ? clicks : data != 0); i++) {
            X.FakeButtonEvent(d, wheel, 1, 0);
            X.FakeButtonEvent(d, wheel, 0, 0);
        }
    return 1;
}

/* The keysym of a virtual key on the US layout, 0 for a key it has not. */
static XID vk_keysym(uint16_t vk)
{
    static const struct { uint16_t vk; XID keysym; } keys[] = {
        { 0x08, 0xff08 }, { 0x09, 0xff09 }, { 0x0D, 0xff0d }, { 0x10, 0xffe1 }, { 0x11, 0xffe3 }, { 0x12, 0xffe9 },
        { 0x13, 0xff13 }, { 0x14, 0xffe5 }, { 0x1B, 0xff1b }, { 0x20, 0x0020 }, { 0x21, 0xff55 }, { 0x22, 0xff56 },
        { 0x23, 0xff57 }, { 0x24, 0xff50 }, { 0x25, 0xff51 }, { 0x26, 0xff52 }, { 0x27, 0xff53 }, { 0x28, 0xff54 },
        { 0x2C, 0xff61 }, { 0x2D, 0xff63 }, { 0x2E, 0xffff }, { 0x5B, 0xffeb }, { 0x5C, 0xffec }, { 0x5D, 0xff67 },
        { 0x6A, 0xffaa }, { 0x6B, 0xffab }, { 0x6D, 0xffad }, { 0x6E, 0xffae }, { 0x6F, 0xffaf }, { 0x90, 0xff7f },
        { 0x91, 0xff14 }, { 0xA0, 0xffe1 }, { 0xA1, 0xffe2 }, { 0xA2, 0xffe3 }, { 0xA3, 0xffe4 }, { 0xA4, 0xffe9 },
        { 0xA5, 0xffea }, { 0xBA, ';' }, { 0xBB, '=' }, { 0xBC, ',' }, { 0xBD, '-' }, { 0xBE, '.' }, { 0xBF, '/' },
        { 0xC0, '`' }, { 0xDB, '[' }, { 0xDC, '\\' }, { 0xDD, ']' }, { 0xDE, '\'' },
    };
    size_t i;
    if ((vk >= '0' && vk <= '9') || vk == ' ')
        return vk;
    if (vk >= 'A' && vk <= 'Z')
        return vk - 'A' + 'a';
    if (vk >= 0x60 && vk <= 0x69)
        return 0xffb0 + (vk - 0x60); /* keypad digits */
    if (vk >= 0x70 && vk <= 0x87)
        return 0xffbe + (vk - 0x70); /* F1..F24 */
    for (i = 0; i < sizeof keys / sizeof keys[0]; i++)
        if (keys[i].vk == vk)
            return keys[i].keysym;
    return 0;
}

/* A virtual key, or with KEYEVENTF_UNICODE a character, typed with Shift where the layout needs it. */
static int key(Display *d, const KEYBDINPUT *ki)
{
    int down = !(ki->dwFlags & KEYEVENTF_KEYUP), shift = 0;
    XID keysym = vk_keysym(ki->wVk);
    unsigned char code;
    if (ki->dwFlags & KEYEVENTF_UNICODE) {
        uint16_t c = ki->wScan;
        keysym = c == '\r' || c == '\n' ? 0xff0d : c == '\t' ? 0xff09 : c == '\b' ? 0xff08
               : (c >= 0x20 && c < 0x7f) || (c >= 0xa0 && c <= 0xff) ? c : 0x1000000 + c;
    }
    code = keysym ? X.KeysymToKeycode(d, keysym) : 0;
    if (code == 0)
        return 0;
    if (ki->dwFlags & KEYEVENTF_UNICODE)
        shift = X.KeycodeToKeysym(d, code, 0) != keysym && X.KeycodeToKeysym(d, code, 1) == keysym;
    if (shift && down)
        X.FakeKeyEvent(d, X.KeysymToKeycode(d, XK_Shift_L), 1, 0);
    X.FakeKeyEvent(d, code, down, 0);
    if (shift && !down)
        X.FakeKeyEvent(d, X.KeysymToKeycode(d, XK_Shift_L), 0, 0);
    return 1;
}

/* Moves the pointer and presses buttons, as one mouse INPUT. */
void mouse_event(uint32_t flags, int32_t dx, int32_t dy, uint32_t data, void *extra)
{
    Display *d = x_lock();
    if (d == NULL)
        return;
    mouse(d, flags, dx, dy, (int32_t)data);
    X.Flush(d);
    x_unlock();
}

void *GetForegroundWindow(void)
{
    return NULL;
}

int PostMessageW(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    return hwnd != NULL;
}

/* Injects the inputs in order; the count of those injected (0 without a display). */
unsigned int SendInput(unsigned int nInputs, INPUT *inputs, int cbSize)
{
    unsigned int n;
    Display *d;
    if (inputs == NULL || cbSize != sizeof(INPUT) || (d = x_lock()) == NULL)
        return 0;
    for (n = 0; n < nInputs; n++)
        if (!(inputs[n].type == 0 ? mouse(d, inputs[n].u.mi.dwFlags, inputs[n].u.mi.dx, inputs[n].u.mi.dy, (int32_t)inputs[n].u.mi.mouseData)
                                  : inputs[n].type == 1 && key(d, &inputs[n].u.ki)))
            break;
    X.Flush(d);
    x_unlock();
    return n;
}

void *LoadKeyboardLayoutW(const uint16_t *klid, uint32_t flags)
{
    return klid != NULL && klid[0] ? (void *)0x04090409 : NULL;
}

uint32_t MapVirtualKeyExW(uint32_t code, uint32_t mapType, void *layout)
{
    return code;
}

/* US layout without modifiers: digits, letters (lower case) and space. */
int ToUnicodeEx(uint32_t vk, uint32_t scan, const uint8_t *keyState, uint16_t *buffer, int size, uint32_t flags, void *layout)
{
    uint16_t c = 0;
    if (vk == 0x20 || (vk >= '0' && vk <= '9'))
        c = (uint16_t)vk;
    else if (vk >= 'A' && vk <= 'Z')
        c = (uint16_t)(vk - 'A' + 'a');
    if (c == 0 || size < 1)
        return 0;
    buffer[0] = c;
    return 1;
}
