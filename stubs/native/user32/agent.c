/* Stand-in for the Windows DLL user32.dll: the display, desktop-settings and input calls of the
 * agent services (001 DeviceSettings, InteropServiceBase). This machine has no Windows desktop, so
 * the settings live in this process: SystemParametersInfo keeps what is set, the display has one
 * mode (1920x1080, 32 bit, 60 Hz) that ChangeDisplaySettingsEx replaces, there is no foreground
 * window, injected input (002 MouseInput, KeyboardInput) is taken and goes nowhere, and keyboard
 * layouts are the US layout. */
#include <stdint.h>
#include <string.h>
#include <wchar.h>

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
static uint32_t bits = 32, width = 1920, height = 1080, frequency = 60, orientation = 0;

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

int EnumDisplaySettingsA(const char *deviceName, uint32_t modeNum, DEVMODEA *devMode)
{
    if (modeNum != ENUM_CURRENT_SETTINGS && modeNum != ENUM_REGISTRY_SETTINGS && modeNum != 0)
        return 0;
    strcpy(devMode->dmDeviceName, "\\\\.\\DISPLAY1");
    devMode->dmFields = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFREQUENCY;
    devMode->dmBitsPerPel = bits;
    devMode->dmPelsWidth = width;
    devMode->dmPelsHeight = height;
    devMode->dmDisplayFrequency = frequency;
    devMode->dmDisplayOrientation = orientation;
    return 1;
}

int ChangeDisplaySettingsExA(const char *deviceName, DEVMODEA *devMode, void *hwnd, uint32_t flags, void *lParam)
{
    if (devMode == NULL)
        return 0;
    if (devMode->dmPelsWidth == 0 || devMode->dmPelsHeight == 0)
        return -2; /* DISP_CHANGE_BADMODE */
    bits = devMode->dmBitsPerPel;
    width = devMode->dmPelsWidth;
    height = devMode->dmPelsHeight;
    if (devMode->dmDisplayFrequency)
        frequency = devMode->dmDisplayFrequency;
    orientation = devMode->dmDisplayOrientation;
    return 0; /* DISP_CHANGE_SUCCESSFUL */
}

void mouse_event(uint32_t flags, int32_t dx, int32_t dy, uint32_t data, void *extra)
{
}

void *GetForegroundWindow(void)
{
    return NULL;
}

int PostMessageW(void *hwnd, uint32_t msg, intptr_t wParam, intptr_t lParam)
{
    return hwnd != NULL;
}

unsigned int SendInput(unsigned int nInputs, void *inputs, int cbSize)
{
    return inputs != NULL && cbSize > 0 ? nInputs : 0;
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
