/*
 * What the C stand-ins of the Windows DLLs share (included by the kernel32, advapi32 and ole32 stand-ins and
 * ../exitcode): UTF-16 text to UTF-8, the process handle record, the environment and exit code of a program a
 * stand-in starts, and the package list of the WinRT stand-in
 * (stubs/WinRT/PackageStore.cs): $WINRT_PACKAGE_STORE/packages.tsv (default /var/lib/windowsapps), one
 * tab-separated line per package: FullName, Name, PublisherId, Version, Architecture, InstalledPath,
 * Applications (Id=Executable,...), ...
 */
#ifndef VELTALIO_STUBS_NATIVE_SHARED_H
#define VELTALIO_STUBS_NATIVE_SHARED_H

#include <dlfcn.h>
#include <limits.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <unistd.h>

/* A process handle: a small record holding the process id ({"PROC", pid}), made by kernel32's OpenProcess and
 * advapi32's CreateProcessAsUserW, waited on and freed by kernel32. */
#define PROCESS_RECORD_MAGIC 0x434f5250u /* "PROC" */

struct process_record {
    uint32_t magic;
    pid_t pid;
};

static inline void to_utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; text && *text && n + 4 < size; text++) {
        uint16_t c = *text;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* Where a program started with program_environment leaves the whole code it gave exit(), for kernel32's
 * GetExitCodeProcess: <TMPDIR or /tmp>/exitcode-<pid> (decimal). */
static inline void exit_code_path(pid_t pid, char *path, size_t size)
{
    const char *folder = getenv("TMPDIR");
    snprintf(path, size, "%s/exitcode-%d", folder && *folder ? folder : "/tmp", (int)pid);
}

/* The environment of a program a stand-in starts: this process's, with the program's folder first on
 * LD_LIBRARY_PATH (Windows looks for a program's DLLs in its own folder first) and libexitcode.so (../exitcode),
 * from the folder of the stand-in that holds `self`, first on LD_PRELOAD. free_program_environment frees it. */
static inline char **program_environment(const char *program, const void *self)
{
    extern char **environ;
    char folder[PATH_MAX], resolved[PATH_MAX], library[PATH_MAX];
    const char *old_path = getenv("LD_LIBRARY_PATH"), *old_preload = getenv("LD_PRELOAD");
    char **environment;
    Dl_info info;
    size_t count = 0, i, n = 2;

    snprintf(folder, sizeof(folder), "%s", realpath(program, resolved) ? resolved : program);
    snprintf(library, sizeof(library), "%s", dladdr(self, &info) && info.dli_fname ? info.dli_fname : "");
    while (environ[count])
        count++;
    environment = calloc(count + 3, sizeof(char *));
    if (environment == NULL)
        return NULL;
    if (asprintf(&environment[0], "LD_LIBRARY_PATH=%s%s%s", dirname(folder), old_path && *old_path ? ":" : "",
                 old_path ? old_path : "") < 0)
        environment[0] = NULL;
    if (asprintf(&environment[1], "LD_PRELOAD=%s/libexitcode.so%s%s", dirname(library), old_preload && *old_preload ? " " : "",
                 old_preload ? old_preload : "") < 0)
        environment[1] = NULL;
    if (environment[0] == NULL || environment[1] == NULL) {
        free(environment[0]);
        free(environment[1]);
        free(environment);
        return NULL;
    }
    for (i = 0; i < count; i++)
        if (strncmp(environ[i], "LD_LIBRARY_PATH=", 16) != 0 && strncmp(environ[i], "LD_PRELOAD=", 11) != 0)
            environment[n++] = environ[i];
    return environment;
}

static inline void free_program_environment(char **environment)
{
    if (environment != NULL) {
        free(environment[0]);
        free(environment[1]);
        free(environment);
    }
}

#define PACKAGE_FIELDS 9

/* The package list, or NULL if there is none. */
static inline FILE *open_package_list(void)
{
    const char *root = getenv("WINRT_PACKAGE_STORE");
    char path[4096];

    snprintf(path, sizeof(path), "%s/packages.tsv", root && *root ? root : "/var/lib/windowsapps");
    return fopen(path, "r");
}

/* Splits a line of the list into its fields, in place; 1 if it has them all. */
static inline int split_package_line(char *line, char *fields[PACKAGE_FIELDS])
{
    char *cursor = line;
    int count = 0;

    line[strcspn(line, "\r\n")] = '\0';
    while (count < PACKAGE_FIELDS && cursor) {
        fields[count++] = cursor;
        cursor = strchr(cursor, '\t');
        if (cursor)
            *cursor++ = '\0';
    }
    return count == PACKAGE_FIELDS;
}

#endif
