/*
 * Stand-in for Windows user32.dll: the desktop calls of 020's DesktopHelper (OpenInputDesktop,
 * GetThreadDesktop, SetThreadDesktop, CloseDesktop, GetUserObjectInformationA). This machine has one
 * desktop, "Default", which receives input, and every thread is on it.
 */
#include <stdint.h>
#include <string.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define UOI_NAME 2
#define UOI_IO 6

static struct {
    uint32_t magic;
} input_desktop = { 0x4b534544 /* "DESK" */ };

HANDLE OpenInputDesktop(DWORD flags, BOOL inherit, DWORD desired_access)
{
    (void)flags;
    (void)inherit;
    (void)desired_access;
    return &input_desktop;
}

HANDLE GetThreadDesktop(DWORD thread_id)
{
    (void)thread_id;
    return &input_desktop;
}

BOOL SetThreadDesktop(HANDLE desktop)
{
    return desktop == &input_desktop;
}

BOOL CloseDesktop(HANDLE desktop)
{
    return desktop == &input_desktop;
}

BOOL GetUserObjectInformationA(HANDLE object, int index, void *information, DWORD length, DWORD *length_needed)
{
    static const char name[] = "Default";
    const int32_t receives_input = 1;
    const void *value;
    DWORD size;

    if (object != &input_desktop || length_needed == NULL)
        return 0;
    if (index == UOI_NAME) {
        value = name;
        size = sizeof(name);
    } else if (index == UOI_IO) {
        value = &receives_input;
        size = sizeof(receives_input);
    } else {
        return 0;
    }
    *length_needed = size;
    if (information == NULL || length < size)
        return 0;
    memcpy(information, value, size);
    return 1;
}
