/*
 * Stand-in for Windows kernel32.dll: the named-pipe peer and process-image calls that
 * WindowsPipeAuthentication makes (GetNamedPipeClientProcessId, GetNamedPipeServerProcessId,
 * OpenProcess, QueryFullProcessImageNameW, CloseHandle).
 *
 * Under Mono a named pipe is a Unix socket and a SafePipeHandle holds its file descriptor. The
 * process at the other end comes from SO_PEERCRED; an accepted socket (the server end) has the
 * socket path as its own address, a connecting one (the client end) has none. A process handle
 * is the record of ../shared.h, holding the process id. A process running a managed program is
 * the Mono runtime, so the image reported for it is the program Mono runs (the first argument
 * that is not an option, taken relative to the process's working directory), as Windows would
 * report that program's .exe. CloseHandle frees only such records (programs.c waits on them).
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#include "../shared.h"

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;


static int is_server_end(int fd)
{
    struct sockaddr_un address;
    socklen_t length = sizeof(address);
    memset(&address, 0, sizeof(address));
    if (getsockname(fd, (struct sockaddr *)&address, &length) != 0)
        return -1;
    return length > sizeof(sa_family_t) && address.sun_path[0] != '\0';
}

static BOOL pipe_end_process_id(HANDLE pipe, int want_server, DWORD *process_id)
{
    int fd = (int)(intptr_t)pipe;
    int server_end = is_server_end(fd);
    struct ucred credentials;
    socklen_t length = sizeof(credentials);

    if (server_end < 0 || process_id == NULL)
        return 0;
    if (server_end == want_server) {
        *process_id = (DWORD)getpid();
        return 1;
    }
    if (getsockopt(fd, SOL_SOCKET, SO_PEERCRED, &credentials, &length) != 0)
        return 0;
    *process_id = (DWORD)credentials.pid;
    return 1;
}

BOOL GetNamedPipeClientProcessId(HANDLE pipe, DWORD *client_process_id)
{
    return pipe_end_process_id(pipe, 0, client_process_id);
}

BOOL GetNamedPipeServerProcessId(HANDLE pipe, DWORD *server_process_id)
{
    return pipe_end_process_id(pipe, 1, server_process_id);
}

HANDLE OpenProcess(DWORD desired_access, BOOL inherit_handle, DWORD process_id)
{
    char path[64];
    struct process_record *record;

    (void)desired_access;
    (void)inherit_handle;
    snprintf(path, sizeof(path), "/proc/%u", process_id);
    if (access(path, F_OK) != 0)
        return NULL;
    record = malloc(sizeof(*record));
    if (record == NULL)
        return NULL;
    record->magic = PROCESS_RECORD_MAGIC;
    record->pid = (pid_t)process_id;
    return record;
}

BOOL CloseHandle(HANDLE handle)
{
    struct process_record *record = handle;
    if (record == NULL || record->magic != PROCESS_RECORD_MAGIC)
        return 0;
    record->magic = 0;
    free(record);
    return 1;
}

/* The managed program a Mono process runs, or 0 if the process is no Mono process. */
static int managed_program(pid_t pid, const char *image, char *program, size_t size)
{
    const char *name = strrchr(image, '/');
    char path[64], cwd[PATH_MAX], joined[2 * PATH_MAX + 2], arguments[8192];
    ssize_t length, cwd_length;
    size_t offset;
    int fd;

    name = name ? name + 1 : image;
    if (strncmp(name, "mono", 4) != 0)
        return 0;

    snprintf(path, sizeof(path), "/proc/%d/cmdline", (int)pid);
    fd = open(path, O_RDONLY);
    if (fd < 0)
        return 0;
    length = read(fd, arguments, sizeof(arguments) - 1);
    close(fd);
    if (length <= 0)
        return 0;
    arguments[length] = '\0';

    /* Skip argv[0] (the runtime) and the runtime's options. */
    offset = strlen(arguments) + 1;
    while (offset < (size_t)length && arguments[offset] == '-')
        offset += strlen(arguments + offset) + 1;
    if (offset >= (size_t)length)
        return 0;

    if (arguments[offset] == '/') {
        snprintf(joined, sizeof(joined), "%s", arguments + offset);
    } else {
        snprintf(path, sizeof(path), "/proc/%d/cwd", (int)pid);
        cwd_length = readlink(path, cwd, sizeof(cwd) - 1);
        if (cwd_length <= 0)
            return 0;
        cwd[cwd_length] = '\0';
        snprintf(joined, sizeof(joined), "%s/%s", cwd, arguments + offset);
    }
    if (realpath(joined, program) == NULL)
        snprintf(program, size, "%s", joined);
    return 1;
}

BOOL QueryFullProcessImageNameW(HANDLE process, DWORD flags, WCHAR *exe_name, DWORD *size)
{
    struct process_record *record = process;
    char path[64], image[PATH_MAX], program[PATH_MAX];
    const char *result = image;
    ssize_t length;
    size_t i, count;

    (void)flags;
    if (record == NULL || record->magic != PROCESS_RECORD_MAGIC || exe_name == NULL || size == NULL)
        return 0;

    snprintf(path, sizeof(path), "/proc/%d/exe", (int)record->pid);
    length = readlink(path, image, sizeof(image) - 1);
    if (length <= 0)
        return 0;
    image[length] = '\0';
    if (managed_program(record->pid, image, program, sizeof(program)))
        result = program;

    /* UTF-8 to UTF-16. */
    for (i = 0, count = 0; result[i] != '\0'; count++) {
        unsigned char lead = (unsigned char)result[i];
        uint32_t code = lead;
        int more = lead >= 0xF0 ? 3 : lead >= 0xE0 ? 2 : lead >= 0xC0 ? 1 : 0;
        if (more)
            code = lead & (0x3F >> more);
        for (i++; more > 0 && result[i] != '\0'; more--, i++)
            code = (code << 6) | ((unsigned char)result[i] & 0x3F);
        if (count + 2 >= *size) {
            errno = ENOBUFS;
            return 0;
        }
        if (code >= 0x10000) {
            code -= 0x10000;
            exe_name[count++] = (WCHAR)(0xD800 | (code >> 10));
            code = 0xDC00 | (code & 0x3FF);
        }
        exe_name[count] = (WCHAR)code;
    }
    exe_name[count] = 0;
    *size = (DWORD)count;
    return 1;
}
