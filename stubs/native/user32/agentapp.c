/* Stand-in for the Windows DLL user32.dll: the calls of the agent program (027) and its cursor hook
 * (020 Windows_CursorHook). This machine has no Windows desktop: DPI awareness is accepted once, as
 * Windows does (a second call fails); the console window is shown or hidden in name only; the cursor is the X
 * pointer's (x11.c), a system cursor where its X name is one (an unnamed or other cursor is none of them), and a
 * WinEvent hook is called, from a thread of this stand-in rather than the caller's message loop, with the cursor's
 * EVENT_OBJECT_NAMECHANGE each time the X cursor changes (polled every 50 ms). Without an X display GetCursorInfo fails and the hook is
 * never called. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "x11.h"

typedef int32_t BOOL;
typedef void *HANDLE;
typedef struct { int32_t x, y; } POINT;
typedef struct { uint32_t cbSize, flags; HANDLE hCursor; POINT ptScreenPos; } CURSORINFO;

#define CURSOR_SHOWING 1
#define EVENT_OBJECT_NAMECHANGE 0x800C
#define OBJID_CURSOR (-9)
#define MAX_HOOKS 8

typedef void (*WINEVENTPROC)(HANDLE hook, uint32_t event, HANDLE window, int32_t object, int32_t child,
                             uint32_t thread, uint32_t time);

static int dpi_awareness_set;
static int console_visible = 1;
static WINEVENTPROC hooks[MAX_HOOKS];
static pthread_mutex_t hooks_lock = PTHREAD_MUTEX_INITIALIZER;
static int watching;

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

/* The system cursor (IDC_ id) of an X cursor name, the X cursor font's and the CSS names; 0 for another. */
static uintptr_t system_cursor(const char *name)
{
    static const struct { const char *name; uintptr_t id; } names[] = {
        { "left_ptr", 32512 }, { "default", 32512 }, { "arrow", 32512 }, { "top_left_arrow", 32512 },
        { "xterm", 32513 }, { "text", 32513 }, { "watch", 32514 }, { "wait", 32514 }, { "crosshair", 32515 },
        { "cross", 32515 }, { "tcross", 32515 }, { "sb_up_arrow", 32516 }, { "center_ptr", 32516 }, { "pencil", 32631 },
        { "top_left_corner", 32642 }, { "bottom_right_corner", 32642 }, { "nwse-resize", 32642 },
        { "top_right_corner", 32643 }, { "bottom_left_corner", 32643 }, { "nesw-resize", 32643 },
        { "sb_h_double_arrow", 32644 }, { "ew-resize", 32644 }, { "sb_v_double_arrow", 32645 }, { "ns-resize", 32645 },
        { "fleur", 32646 }, { "move", 32646 }, { "all-scroll", 32646 }, { "crossed_circle", 32648 },
        { "not-allowed", 32648 }, { "hand2", 32649 }, { "hand1", 32649 }, { "pointer", 32649 },
        { "left_ptr_watch", 32650 }, { "progress", 32650 }, { "question_arrow", 32651 }, { "help", 32651 },
    };
    size_t i;
    for (i = 0; name && i < sizeof names / sizeof names[0]; i++)
        if (strcmp(name, names[i].name) == 0)
            return names[i].id;
    return 0;
}

/* The X pointer's position and cursor: its system cursor handle, or one of its own made from its serial. */
static int x_cursor(HANDLE *cursor, POINT *position, unsigned long *serial)
{
    XFixesCursorImage *image;
    uintptr_t id;
    Display *d = x_lock();
    if (d == NULL)
        return 0;
    image = X.GetCursorImage(d);
    if (image != NULL) {
        id = system_cursor(image->name);
        *cursor = (HANDLE)(id ? id : 0x100000 + image->cursor_serial);
        position->x = image->x;
        position->y = image->y;
        *serial = image->cursor_serial;
        X.Free(image);
    }
    x_unlock();
    return image != NULL;
}

BOOL GetCursorInfo(CURSORINFO *info)
{
    unsigned long serial;
    if (info == NULL || info->cbSize != sizeof(CURSORINFO) || !x_cursor(&info->hCursor, &info->ptScreenPos, &serial))
        return 0;
    info->flags = CURSOR_SHOWING;
    return 1;
}

/* Calls each hook once. It runs on a thread of its own that ends with the calls, so that a hook written in .NET,
 * which Mono runs by taking the thread in, leaves no thread behind that Mono would wait for when the program exits. */
static void *call_hooks(void *unused)
{
    WINEVENTPROC called[MAX_HOOKS];
    struct timespec now;
    int i;
    (void)unused;
    pthread_mutex_lock(&hooks_lock);
    memcpy(called, hooks, sizeof hooks);
    pthread_mutex_unlock(&hooks_lock);
    clock_gettime(CLOCK_MONOTONIC, &now);
    for (i = 0; i < MAX_HOOKS; i++)
        if (called[i])
            called[i]((HANDLE)(uintptr_t)(i + 1), EVENT_OBJECT_NAMECHANGE, NULL, OBJID_CURSOR, 0, 0,
                      (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000));
    return NULL;
}

/* Polls the X cursor and calls the hooks at each change, while any is set. */
static void *watch_cursor(void *unused)
{
    unsigned long last = 0, serial;
    HANDLE cursor;
    POINT position;
    struct timespec pause = { 0, 50 * 1000 * 1000 };
    pthread_t caller;
    int i, any = 1;
    (void)unused;
    while (any) {
        if (!x_cursor(&cursor, &position, &serial))
            break; /* no display: the cursor never changes */
        if (serial != last && pthread_create(&caller, NULL, call_hooks, NULL) == 0) {
            last = serial;
            pthread_join(caller, NULL);
        }
        nanosleep(&pause, NULL);
        pthread_mutex_lock(&hooks_lock);
        for (any = 0, i = 0; i < MAX_HOOKS; i++)
            any |= hooks[i] != NULL;
        watching = any;
        pthread_mutex_unlock(&hooks_lock);
    }
    pthread_mutex_lock(&hooks_lock);
    watching = 0;
    pthread_mutex_unlock(&hooks_lock);
    return NULL;
}

HANDLE SetWinEventHook(uint32_t event_min, uint32_t event_max, HANDLE module, void *callback, uint32_t process,
                       uint32_t thread, uint32_t flags)
{
    pthread_t watcher;
    int i;
    (void)module; (void)process; (void)thread; (void)flags;
    if (callback == NULL || event_min > event_max)
        return NULL;
    pthread_mutex_lock(&hooks_lock);
    for (i = 0; i < MAX_HOOKS && hooks[i]; i++)
        ;
    if (i < MAX_HOOKS) {
        hooks[i] = (WINEVENTPROC)callback;
        if (!watching && event_min <= EVENT_OBJECT_NAMECHANGE && event_max >= EVENT_OBJECT_NAMECHANGE &&
            pthread_create(&watcher, NULL, watch_cursor, NULL) == 0) {
            watching = 1;
            pthread_detach(watcher);
        }
    }
    pthread_mutex_unlock(&hooks_lock);
    return i < MAX_HOOKS ? (HANDLE)(uintptr_t)(i + 1) : NULL;
}

BOOL UnhookWinEvent(HANDLE hook)
{
    uintptr_t i = (uintptr_t)hook;
    BOOL set;
    pthread_mutex_lock(&hooks_lock);
    set = i >= 1 && i <= MAX_HOOKS && hooks[i - 1] != NULL;
    if (set)
        hooks[i - 1] = NULL;
    pthread_mutex_unlock(&hooks_lock);
    return set;
}
