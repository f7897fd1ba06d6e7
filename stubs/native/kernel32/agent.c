/* Stand-in for the Windows DLL kernel32.dll: SetThreadExecutionState of the agent services (001
 * InteropServiceBase). The state is kept per thread, as Windows does, and nothing else sleeps. */
#include <stdint.h>

#define ES_CONTINUOUS 0x80000000u

static __thread uint32_t execution_state = ES_CONTINUOUS;

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t previous = execution_state;
    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    return previous;
}
