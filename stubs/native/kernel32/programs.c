/*
 * Stand-in for Windows kernel32.dll: the package-information calls (OpenPackageInfoByFullName,
 * GetPackageApplicationIds, ClosePackageInfo), waiting for a process and reading its exit code
 * (WaitForSingleObject, GetExitCodeProcess; OpenProcess and CloseHandle are in pipes.c), WTSGetActiveConsoleSessionId and
 * GetCurrentThreadId, as 020's helpers call them for the programs 013 and 019.
 *
 * Packages come from the package list of the WinRT stand-in (see ../shared.h), and a process handle is the
 * record of ../shared.h, holding the process id. A process started by this one
 * (as the ole32 stand-in's activation does) is reaped when waited for; its exit code is the whole code it gave
 * exit(), which a program started by a stand-in leaves in a file (../exitcode), else its exit status, of which
 * Unix keeps only the low 8 bits. There is one session, the console session 1.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

#include "../shared.h"

typedef int32_t BOOL;
typedef int32_t LONG;
typedef uint32_t DWORD;
typedef uint32_t UINT32;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_PARAMETER 87
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 258u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define STILL_ACTIVE 259u

struct package_info {
    char family[512];
    char applications[2048];
};

/* ---- packages ---- */

/* Reads the package whose full name is given into info; 1 if found. */
static int read_package(const char *full_name, struct package_info *info)
{
    char line[8192];
    char *fields[PACKAGE_FIELDS];
    int found = 0;
    FILE *list = open_package_list();

    if (list == NULL)
        return 0;
    while (!found && fgets(line, sizeof(line), list)) {
        if (split_package_line(line, fields) && strcmp(fields[0], full_name) == 0) {
            snprintf(info->family, sizeof(info->family), "%s_%s", fields[1], fields[2]);
            snprintf(info->applications, sizeof(info->applications), "%s", fields[6]);
            found = 1;
        }
    }
    fclose(list);
    return found;
}

LONG OpenPackageInfoByFullName(const WCHAR *package_full_name, UINT32 reserved, HANDLE *package_info_reference)
{
    char name[1024];
    struct package_info *info;

    if (package_full_name == NULL || package_info_reference == NULL || reserved != 0)
        return ERROR_INVALID_PARAMETER;
    *package_info_reference = NULL;
    to_utf8(package_full_name, name, sizeof(name));
    info = calloc(1, sizeof(*info));
    if (info == NULL)
        return ERROR_NOT_FOUND;
    if (!read_package(name, info)) {
        free(info);
        return ERROR_NOT_FOUND;
    }
    *package_info_reference = info;
    return 0;
}

/* The buffer gets count pointers to the ids, then the ids as UTF-16 strings: "<family name>!<id>". */
LONG GetPackageApplicationIds(HANDLE package_info_reference, UINT32 *buffer_length, uint8_t *buffer, UINT32 *count)
{
    struct package_info *info = package_info_reference;
    char ids[8][600];
    UINT32 n = 0, size, i;
    char *cursor, applications[2048];
    WCHAR *text;

    if (info == NULL || buffer_length == NULL || count == NULL)
        return ERROR_INVALID_PARAMETER;
    snprintf(applications, sizeof(applications), "%s", info->applications);
    for (cursor = strtok(applications, ","); cursor && n < 8; cursor = strtok(NULL, ",")) {
        char *equals = strchr(cursor, '=');
        if (equals)
            *equals = '\0';
        snprintf(ids[n++], sizeof(ids[0]), "%s!%s", info->family, cursor);
    }
    size = n * sizeof(void *);
    for (i = 0; i < n; i++)
        size += (UINT32)(strlen(ids[i]) + 1) * sizeof(WCHAR);
    *count = n;
    if (buffer == NULL || *buffer_length < size) {
        *buffer_length = size;
        return ERROR_INSUFFICIENT_BUFFER;
    }
    text = (WCHAR *)(buffer + n * sizeof(void *));
    for (i = 0; i < n; i++) {
        const char *c = ids[i];
        ((WCHAR **)buffer)[i] = text;
        while (*c)
            *text++ = (unsigned char)*c++;
        *text++ = 0;
    }
    *buffer_length = size;
    return 0;
}

LONG ClosePackageInfo(HANDLE package_info_reference)
{
    free(package_info_reference);
    return 0;
}

/* ---- processes ---- */

static struct {
    pid_t pid;
    DWORD code;
} exits[64];
static int exits_next;

static int known_exit(pid_t pid, DWORD *code)
{
    int i;
    for (i = 0; i < 64; i++) {
        if (exits[i].pid == pid) {
            *code = exits[i].code;
            return 1;
        }
    }
    return 0;
}

/* The whole code an ended child gave exit(), if it left it (../exitcode) and its low 8 bits are the status. */
static DWORD whole_exit_code(pid_t pid, DWORD status)
{
    char path[4096];
    long code;
    FILE *file;

    exit_code_path(pid, path, sizeof(path));
    file = fopen(path, "r");
    if (file == NULL)
        return status;
    if (fscanf(file, "%ld", &code) == 1 && ((DWORD)code & 0xFF) == status)
        status = (DWORD)code;
    fclose(file);
    unlink(path);
    return status;
}

/* Reaps the process if it is a child that ended; 1 if its exit code is known then. */
static int reap(pid_t pid, DWORD *code)
{
    int status;
    if (known_exit(pid, code))
        return 1;
    if (waitpid(pid, &status, WNOHANG) != pid)
        return 0;
    exits[exits_next].pid = pid;
    exits[exits_next].code = WIFEXITED(status) ? whole_exit_code(pid, (DWORD)WEXITSTATUS(status)) : 128u + (DWORD)WTERMSIG(status);
    *code = exits[exits_next].code;
    exits_next = (exits_next + 1) % 64;
    return 1;
}

DWORD WaitForSingleObject(HANDLE handle, DWORD milliseconds)
{
    struct process_record *record = handle;
    DWORD waited = 0, code;

    if (record == NULL || record->magic != PROCESS_RECORD_MAGIC)
        return WAIT_FAILED;
    for (;;) {
        if (reap(record->pid, &code))
            return WAIT_OBJECT_0;
        /* Not a child of this process: it has ended once it is gone. */
        if (kill(record->pid, 0) != 0 && errno == ESRCH)
            return WAIT_OBJECT_0;
        if (milliseconds != INFINITE && waited >= milliseconds)
            return WAIT_TIMEOUT;
        usleep(10000);
        waited += 10;
    }
}

BOOL GetExitCodeProcess(HANDLE handle, DWORD *exit_code)
{
    struct process_record *record = handle;

    if (record == NULL || record->magic != PROCESS_RECORD_MAGIC || exit_code == NULL)
        return 0;
    if (reap(record->pid, exit_code))
        return 1;
    if (kill(record->pid, 0) == 0) {
        *exit_code = STILL_ACTIVE;
        return 1;
    }
    /* Ended, but not a child of this process: its exit code cannot be had. */
    return 0;
}

/* ---- sessions and threads ---- */

DWORD WTSGetActiveConsoleSessionId(void)
{
    return 1;
}

DWORD GetCurrentThreadId(void)
{
    return (DWORD)syscall(SYS_gettid);
}
