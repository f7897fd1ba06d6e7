/* Stand-in for the Windows DLL user32.dll, its desktop: the X display of $DISPLAY (see x11.h). The libraries are
 * loaded at run time, so the stand-in builds without them and fails, as Windows' calls fail without a desktop,
 * where they or the display are missing. */
#include <dlfcn.h>
#include <pthread.h>
#include <stddef.h>
#include "x11.h"

struct x11 X;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static int tried;

static int load(void)
{
    void *x11 = dlopen("libX11.so.6", RTLD_NOW), *xtst = dlopen("libXtst.so.6", RTLD_NOW);
    void *xfixes = dlopen("libXfixes.so.3", RTLD_NOW);
    Display *(*open)(const char *);
    int (*query)(Display *, int *, int *, int *, int *);
    int event, error, major, minor;
    if (!x11 || !xtst || !xfixes)
        return 0;
    open = (Display *(*)(const char *))dlsym(x11, "XOpenDisplay");
    query = (int (*)(Display *, int *, int *, int *, int *))dlsym(xtst, "XTestQueryExtension");
    X.DefaultScreen = dlsym(x11, "XDefaultScreen");
    X.DisplayWidth = dlsym(x11, "XDisplayWidth");
    X.DisplayHeight = dlsym(x11, "XDisplayHeight");
    X.DefaultDepth = dlsym(x11, "XDefaultDepth");
    X.KeysymToKeycode = dlsym(x11, "XKeysymToKeycode");
    X.KeycodeToKeysym = dlsym(x11, "XKeycodeToKeysym");
    X.Flush = dlsym(x11, "XFlush");
    X.Free = dlsym(x11, "XFree");
    X.FakeMotionEvent = dlsym(xtst, "XTestFakeMotionEvent");
    X.FakeRelativeMotionEvent = dlsym(xtst, "XTestFakeRelativeMotionEvent");
    X.FakeButtonEvent = dlsym(xtst, "XTestFakeButtonEvent");
    X.FakeKeyEvent = dlsym(xtst, "XTestFakeKeyEvent");
    X.GetCursorImage = dlsym(xfixes, "XFixesGetCursorImage");
    if (!open || !query || !X.GetCursorImage || !X.FakeKeyEvent || !X.KeycodeToKeysym)
        return 0;
    display = open(NULL);
    return display && query(display, &event, &error, &major, &minor);
}

Display *x_lock(void)
{
    pthread_mutex_lock(&lock);
    if (!tried) {
        tried = 1;
        if (!load())
            display = NULL;
    }
    if (display)
        return display;
    pthread_mutex_unlock(&lock);
    return NULL;
}

void x_unlock(void)
{
    pthread_mutex_unlock(&lock);
}
