/*
 * Stand-in for Windows advapi32.dll: GetTokenInformation(TokenUser). A token is either a uid (what Mono's
 * WindowsIdentity.Token holds) or a record made by the wtsapi32 stand-in ({magic, uid}); uids fit in 32
 * bits, records lie above. The user's SID is S-1-5-21-0-0-0-<1000 + uid>, as the WinRT stand-in reckons it.
 */
#include <errno.h>
#include <stdint.h>
#include <string.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define TOKEN_USER_CLASS 1
#define TOKEN_RECORD_MAGIC 0x4e4b4f54u /* "TOKN" */

struct token_user {
    void *sid;
    DWORD attributes;
};

BOOL GetTokenInformation(HANDLE token, int information_class, void *information, DWORD length, DWORD *return_length)
{
    const uint32_t sub_authorities[5] = { 21, 0, 0, 0, 0 };
    const DWORD size = sizeof(struct token_user) + 8 + sizeof(sub_authorities);
    uint32_t uid;
    uint8_t *sid;
    struct token_user *user = information;

    if (information_class != TOKEN_USER_CLASS || return_length == NULL)
        return 0;
    if ((uintptr_t)token > 0xFFFFFFFFu) {
        const uint32_t *record = token;
        if (record[0] != TOKEN_RECORD_MAGIC)
            return 0;
        uid = record[1];
    } else {
        uid = (uint32_t)(uintptr_t)token;
    }
    *return_length = size;
    if (information == NULL || length < size) {
        errno = ENOBUFS;
        return 0;
    }

    sid = (uint8_t *)information + sizeof(struct token_user);
    memset(sid, 0, 8);
    sid[0] = 1;                         /* revision */
    sid[1] = 5;                         /* sub-authority count */
    sid[7] = 5;                         /* NT authority */
    memcpy(sid + 8, sub_authorities, sizeof(sub_authorities));
    ((uint32_t *)(sid + 8))[4] = 1000 + uid;
    user->sid = sid;
    user->attributes = 0;
    return 1;
}
