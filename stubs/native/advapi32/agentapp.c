/* Stand-in for the Windows DLL advapi32.dll: DuplicateTokenEx and CreateProcessAsUserW, as 020's WinProcess
 * starts a program for the logged-on user. The user of a token (see programs.c) is the user this process
 * runs as, so the program is started as a child of this process: in the given directory, with the command
 * line split as Windows splits it, a .exe under mono, a relative program looked up in that directory first,
 * with the program's folder first on its library path and its whole exit code kept (../shared.h,
 * program_environment). The process handle is the record the kernel32 stand-in waits on (../shared.h); there
 * is no thread handle. */
#define _GNU_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/types.h>
#include <unistd.h>

#include "../shared.h"

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

#define MAX_ARGS 64

typedef struct {
    HANDLE hProcess, hThread;
    DWORD dwProcessId, dwThreadId;
} PROCESS_INFORMATION;

BOOL DuplicateTokenEx(HANDLE token, DWORD access, void *attributes, int level, int type, HANDLE *new_token)
{
    (void)access; (void)attributes; (void)level; (void)type;
    if (token == NULL || new_token == NULL)
        return 0;
    *new_token = token;
    return 1;
}

/* Splits in place at spaces outside double quotes, dropping the quotes. */
static int split(char *line, char **argv)
{
    int argc = 0;
    char *out = line;
    while (*line && argc < MAX_ARGS - 2) {
        int quoted = 0;
        while (*line == ' ' || *line == '\t')
            line++;
        if (!*line)
            break;
        argv[argc++] = out;
        for (; *line && (quoted || (*line != ' ' && *line != '\t')); line++) {
            if (*line == '"')
                quoted = !quoted;
            else
                *out++ = *line;
        }
        if (*line)
            line++;
        *out++ = '\0';
    }
    argv[argc] = NULL;
    return argc;
}

BOOL CreateProcessAsUserW(HANDLE token, const WCHAR *application, WCHAR *command_line, void *process_attributes,
                          void *thread_attributes, BOOL inherit, DWORD flags, void *environment,
                          const WCHAR *directory, void *startup_info, PROCESS_INFORMATION *information)
{
    char line[8192], dir[4096], program[4096];
    char *argv[MAX_ARGS + 1], **args = argv + 1, **child_environment;
    struct process_record *record;
    size_t length;
    pid_t pid;
    int argc;
    (void)process_attributes; (void)thread_attributes; (void)inherit; (void)flags; (void)environment;
    (void)startup_info;

    if (token == NULL || information == NULL || (application == NULL && command_line == NULL)) {
        errno = EINVAL;
        return 0;
    }
    to_utf8(command_line ? command_line : application, line, sizeof(line));
    to_utf8(directory, dir, sizeof(dir));
    argc = split(line, args);
    if (argc == 0)
        return 0;
    if (application != NULL)
        to_utf8(application, program, sizeof(program));
    else if (args[0][0] != '/' && dir[0])
        snprintf(program, sizeof(program), "%s/%s", dir, args[0]);
    else
        snprintf(program, sizeof(program), "%s", args[0]);
    if (access(program, F_OK) != 0)
        snprintf(program, sizeof(program), "%s", args[0]);
    args[0] = program;
    length = strlen(program);
    if (length > 4 && strcasecmp(program + length - 4, ".exe") == 0) {
        argv[0] = "mono";
        args = argv;
    }

    record = malloc(sizeof(*record));
    child_environment = program_environment(program, (void *)CreateProcessAsUserW);
    if (record == NULL || child_environment == NULL) {
        free(record);
        free_program_environment(child_environment);
        return 0;
    }
    pid = fork();
    if (pid == 0) {
        if (dir[0] && chdir(dir) != 0)
            _exit(127);
        execvpe(args[0], args, child_environment);
        _exit(127);
    }
    free_program_environment(child_environment);
    if (pid < 0) {
        free(record);
        return 0;
    }
    record->magic = PROCESS_RECORD_MAGIC;
    record->pid = pid;
    information->hProcess = record;
    information->hThread = NULL;
    information->dwProcessId = (DWORD)pid;
    information->dwThreadId = 0;
    return 1;
}
