/*
 * What the C stand-ins of the Windows DLLs share (included by the kernel32, advapi32 and ole32 stand-ins):
 * UTF-16 text to UTF-8, the process handle record, and the package list of the WinRT stand-in
 * (stubs/WinRT/PackageStore.cs): $WINRT_PACKAGE_STORE/packages.tsv (default /var/lib/windowsapps), one
 * tab-separated line per package: FullName, Name, PublisherId, Version, Architecture, InstalledPath,
 * Applications (Id=Executable,...), ...
 */
#ifndef VELTALIO_STUBS_NATIVE_SHARED_H
#define VELTALIO_STUBS_NATIVE_SHARED_H

#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>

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
