/* The X display the user32 stand-in works on, as Windows' user32 works on its desktop: the display named by
 * $DISPLAY, reached through libX11, libXtst (injected input) and libXfixes (the cursor), loaded at run time. One
 * connection serves the whole process; x_lock gives it (locked) or NULL when there is no display or a library is
 * missing, and x_unlock lets it go. */
#ifndef VELTALIO_STUBS_USER32_X11_H
#define VELTALIO_STUBS_USER32_X11_H

typedef struct _XDisplay Display;
typedef unsigned long XID;

typedef struct {
    short x, y;
    unsigned short width, height, xhot, yhot;
    unsigned long cursor_serial;
    unsigned long *pixels;
    unsigned long atom;
    const char *name;
} XFixesCursorImage;

struct x11 {
    int (*DefaultScreen)(Display *);
    int (*DisplayWidth)(Display *, int);
    int (*DisplayHeight)(Display *, int);
    int (*DefaultDepth)(Display *, int);
    unsigned char (*KeysymToKeycode)(Display *, XID);
    XID (*KeycodeToKeysym)(Display *, unsigned char, int);
    int (*Flush)(Display *);
    int (*Free)(void *);
    int (*FakeMotionEvent)(Display *, int, int, int, unsigned long);
    int (*FakeRelativeMotionEvent)(Display *, int, int, unsigned long);
    int (*FakeButtonEvent)(Display *, unsigned int, int, unsigned long);
    int (*FakeKeyEvent)(Display *, unsigned int, int, unsigned long);
    XFixesCursorImage *(*GetCursorImage)(Display *);
};

__attribute__((visibility("hidden"))) extern struct x11 X;

__attribute__((visibility("hidden"))) Display *x_lock(void);
__attribute__((visibility("hidden"))) void x_unlock(void);

#endif
