/*
 * Stand-in for Windows wtsapi32.dll: WTSQueryUserToken for the console session (1). The user logged on
 * there is the user this process runs as; the token is a record naming that user's uid, which the advapi32
 * stand-in reads.
 */
#include <stdint.h>
#include <sys/types.h>
#include <unistd.h>

typedef int32_t BOOL;
typedef uint32_t ULONG;
typedef void *HANDLE;

static struct {
    uint32_t magic;
    uint32_t uid;
} console_user_token = { 0x4e4b4f54 /* "TOKN" */, 0 };

BOOL WTSQueryUserToken(ULONG session_id, HANDLE *token)
{
    if (session_id != 1 || token == NULL)
        return 0;
    console_user_token.uid = (uint32_t)getuid();
    *token = &console_user_token;
    return 1;
}
