/*
 * Part of the stand-ins for Windows (not a Windows DLL): Windows keeps a process's whole 32-bit exit code for
 * GetExitCodeProcess, Linux only its low 8 bits. advapi32's CreateProcessAsUserW and ole32's activation preload
 * this library into the program they start (../shared.h, program_environment); through glibc's on_exit it leaves
 * the whole code the program gives exit() (Mono passes Main's return value) in the file that kernel32's
 * GetExitCodeProcess reads when it reaps the process (exit_code_path). It takes itself off LD_PRELOAD, so only
 * the program started by a stand-in reports, not that program's own children.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#include "../shared.h"

static char path[4096];

static void leave_exit_code(int status, void *unused)
{
    FILE *file;
    (void)unused;
    file = fopen(path, "w");
    if (file != NULL) {
        fprintf(file, "%d\n", status);
        fclose(file);
    }
}

__attribute__((constructor)) static void report_exit_code(void)
{
    const char *preload = getenv("LD_PRELOAD");
    const char *rest;

    exit_code_path(getpid(), path, sizeof(path));
    unlink(path);
    on_exit(leave_exit_code, NULL);
    /* program_environment puts this library first. */
    if (preload != NULL && (rest = strpbrk(preload, " :")) != NULL && rest[1])
        setenv("LD_PRELOAD", rest + 1, 1);
    else
        unsetenv("LD_PRELOAD");
}
