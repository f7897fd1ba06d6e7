/* Stand-in for the Windows DLL kernel32.dll: the calls of the agent program (027). The console window is
 * the terminal the process runs in (a pseudo-handle, or NULL without one); the shutdown level is kept,
 * as nothing here shuts processes down in order. */
#include <stdint.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define CONSOLE_WINDOW ((HANDLE)(uintptr_t)0x00010010)

static DWORD shutdown_level = 0x280, shutdown_flags;

HANDLE GetConsoleWindow(void)
{
    return isatty(0) || isatty(1) || isatty(2) ? CONSOLE_WINDOW : NULL;
}

BOOL SetProcessShutdownParameters(DWORD level, DWORD flags)
{
    if (level > 0x4FF)
        return 0;
    shutdown_level = level;
    shutdown_flags = flags;
    return 1;
}
