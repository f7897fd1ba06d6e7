/* Stand-in for the Windows DLL user32.dll: the calls of the agent program (027) and its cursor hook
 * (020 Windows_CursorHook). This machine has no Windows desktop: DPI awareness is accepted once, as
 * Windows does (a second call fails); the console window is shown or hidden in name only; the cursor is
 * the arrow at (0, 0) and never changes, so a WinEvent hook is set but never called. */
#include <stdint.h>
#include <stdlib.h>

typedef int32_t BOOL;
typedef void *HANDLE;
typedef struct { int32_t x, y; } POINT;
typedef struct { uint32_t cbSize, flags; HANDLE hCursor; POINT ptScreenPos; } CURSORINFO;

#define IDC_ARROW 32512
#define CURSOR_SHOWING 1

static int dpi_awareness_set;
static int console_visible = 1;
static int hooks;

static BOOL set_dpi_awareness(void)
{
    if (dpi_awareness_set)
        return 0;
    dpi_awareness_set = 1;
    return 1;
}

BOOL SetProcessDpiAwarenessContext(HANDLE value)
{
    (void)value;
    return set_dpi_awareness();
}

BOOL SetProcessDPIAware(void)
{
    return set_dpi_awareness();
}

BOOL ShowWindow(HANDLE window, int command)
{
    int was_visible = console_visible;
    if (window == NULL)
        return 0;
    console_visible = command != 0;
    return was_visible;
}

/* System cursors are shared handles: the IDC_ id itself stands for the handle. */
HANDLE LoadCursorW(HANDLE instance, const void *name)
{
    uintptr_t id = (uintptr_t)name;
    if (instance != NULL || id < 32512 || id > 32651)
        return NULL;
    return (HANDLE)id;
}

BOOL GetCursorInfo(CURSORINFO *info)
{
    if (info == NULL || info->cbSize != sizeof(CURSORINFO))
        return 0;
    info->flags = CURSOR_SHOWING;
    info->hCursor = (HANDLE)(uintptr_t)IDC_ARROW;
    info->ptScreenPos.x = 0;
    info->ptScreenPos.y = 0;
    return 1;
}

HANDLE SetWinEventHook(uint32_t event_min, uint32_t event_max, HANDLE module, void *callback, uint32_t process,
                       uint32_t thread, uint32_t flags)
{
    (void)module; (void)process; (void)thread; (void)flags;
    if (callback == NULL || event_min > event_max)
        return NULL;
    return (HANDLE)(uintptr_t)++hooks;
}

BOOL UnhookWinEvent(HANDLE hook)
{
    return hook != NULL;
}
