/*
 * Stand-in for lib_remote_file_manager_api, the native client library that the file manager's
 * IpcFileManagerHelper (010) loads from native/lib/linux/<arch>/ beside the assembly. The real
 * library hands each call to a file-manager process that is not in this repo; this one does the
 * file work itself, in the agent's process: drives, listing, create/delete/rename, transfer
 * sessions (get, put, local copy) with gzip segments (zlib, loaded at run time) and MD5 commit.
 *
 * Conventions read from IpcFileManagerHelper:
 * - strings are NUL-terminated UTF-8; buffers from fm_read/fm_process_segment are freed with free(),
 *   drive and record arrays with fm_free_drives/fm_free_records; strings and the commit result's
 *   md5/message stay owned here (valid until the calling thread's next call of the same function);
 * - fm_create/fm_delete report FileOperationStatus values (the helper casts them), fm_rename and
 *   fm_commit the native codes it maps: 1 not found, 2 already there, 3 no room, 4 other, 5 integrity;
 * - a local copy's session keeps its data in <destination>.tmp, the file the helper's copy loop
 *   writes; commit moves it to the destination, as it moves an upload's temp file;
 * - fm_resume answers a FileTransferSession as JSON (enums as numbers), or NULL for an unknown
 *   session. Compression runs in managed code, so fm_compression_resume knows no session.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <ftw.h>
#include <limits.h>
#include <mntent.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>

/* FileOperationStatus (023) */
enum { ST_NONE = 0, ST_PERMISSION_DENIED = 2, ST_NOT_FOUND = 3, ST_FAILED = 4, ST_OUT_OF_SPACE = 5, ST_ALREADY_EXISTS = 8 };
/* native codes of fm_rename/fm_commit */
enum { NC_NOT_FOUND = 1, NC_EXISTS = 2, NC_NO_ROOM = 3, NC_OTHER = 4, NC_INTEGRITY = 5 };
/* TransferMode and FileManagerClassID operation ids (010/023) */
enum { MODE_READ = 1, MODE_WRITE = 2, MODE_READWRITE = 3 };
enum { OP_GET_FILE = 7, OP_PUT_FILE = 8, OP_COPY_LOCAL = 14 };
enum { COMPRESSION_NONE = 0, COMPRESSION_GZIP = 1 };

typedef struct { char drive_name[256]; uint64_t total_size; uint64_t used_size; char file_system[64]; } fm_drive;
typedef struct { char name[256]; int64_t size; int64_t create_time_unix_sec; int64_t last_write_unix_sec; int32_t file_type; } fm_record;
typedef struct { bool success; uint64_t free_bytes_available; uint64_t total_bytes; uint64_t total_free_bytes; } fm_disk_space;
typedef struct { bool success; int32_t status; unsigned char *md5; int32_t md5_len; char *message; } fm_commit_result;

typedef struct session {
    char *id, *source, *destination, *temp;
    int segment_size, mode, operation;
    int64_t offset;
    bool suspended;
    struct session *next;
} session;

static session *sessions;
static pthread_mutex_t sessions_lock = PTHREAD_MUTEX_INITIALIZER;

static char *dup_or_null(const char *s) { return s ? strdup(s) : NULL; }

static char *concat(const char *a, const char *b)
{
    char *s = malloc(strlen(a) + strlen(b) + 1);
    strcpy(s, a);
    strcat(s, b);
    return s;
}

/* Owned string handed back to the caller: replaces this thread's previous one in *slot. */
static char *keep(char **slot, char *s)
{
    free(*slot);
    *slot = s;
    return s;
}

static session **find_slot(const char *id)
{
    session **p = &sessions;
    while (*p && (!id || strcmp((*p)->id, id) != 0))
        p = &(*p)->next;
    return p;
}

static void free_session(session *s)
{
    free(s->id); free(s->source); free(s->destination); free(s->temp);
    free(s);
}

static void add_session(const char *id, const char *source, const char *destination, const char *temp, int segment_size, int mode, int operation)
{
    session *s = calloc(1, sizeof *s);
    s->id = strdup(id ? id : "");
    s->source = dup_or_null(source);
    s->destination = dup_or_null(destination);
    s->temp = dup_or_null(temp);
    s->segment_size = segment_size > 0 ? segment_size : 64 * 1024;
    s->mode = mode;
    s->operation = operation;
    pthread_mutex_lock(&sessions_lock);
    session **p = find_slot(s->id);
    if (*p) {
        session *old = *p;
        *p = old->next;
        free_session(old);
    }
    s->next = sessions;
    sessions = s;
    pthread_mutex_unlock(&sessions_lock);
}

/* Takes the session out of the list; the caller frees it. */
static session *take_session(const char *id)
{
    pthread_mutex_lock(&sessions_lock);
    session **p = find_slot(id);
    session *s = *p;
    if (s)
        *p = s->next;
    pthread_mutex_unlock(&sessions_lock);
    return s;
}

/* ---------- zlib, loaded at run time (gzip format) ---------- */
typedef struct {
    const unsigned char *next_in; unsigned avail_in; unsigned long total_in;
    unsigned char *next_out; unsigned avail_out; unsigned long total_out;
    const char *msg; void *state; void *zalloc; void *zfree; void *opaque;
    int data_type; unsigned long adler; unsigned long reserved;
} z_stream_s;

static struct {
    int loaded;
    const char *(*version)(void);
    int (*deflateInit2_)(z_stream_s *, int, int, int, int, int, const char *, int);
    int (*deflate)(z_stream_s *, int);
    int (*deflateEnd)(z_stream_s *);
    int (*inflateInit2_)(z_stream_s *, int, const char *, int);
    int (*inflate)(z_stream_s *, int);
    int (*inflateEnd)(z_stream_s *);
} z;

static void load_zlib(void)
{
    void *h = dlopen("libz.so.1", RTLD_NOW);
    if (!h)
        return;
    z.version = dlsym(h, "zlibVersion");
    z.deflateInit2_ = dlsym(h, "deflateInit2_");
    z.deflate = dlsym(h, "deflate");
    z.deflateEnd = dlsym(h, "deflateEnd");
    z.inflateInit2_ = dlsym(h, "inflateInit2_");
    z.inflate = dlsym(h, "inflate");
    z.inflateEnd = dlsym(h, "inflateEnd");
    z.loaded = z.version && z.deflateInit2_ && z.deflate && z.deflateEnd && z.inflateInit2_ && z.inflate && z.inflateEnd;
}

static bool zlib_available(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, load_zlib);
    return z.loaded;
}

/* gzip-compresses (deflating) or gunzips (!deflating) in into a malloc'd buffer; -1 on failure. */
static int gzip_transform(bool deflating, const unsigned char *in, int len, unsigned char **out)
{
    if (!zlib_available())
        return -1;
    z_stream_s s;
    memset(&s, 0, sizeof s);
    int rc = deflating ? z.deflateInit2_(&s, 6, 8, 31, 8, 0, z.version(), (int)sizeof s)
                       : z.inflateInit2_(&s, 31, z.version(), (int)sizeof s);
    if (rc != 0)
        return -1;
    size_t cap = (size_t)len + len / 2 + 1024, used = 0;
    unsigned char *buf = malloc(cap);
    s.next_in = in;
    s.avail_in = (unsigned)len;
    for (;;) {
        if (used == cap)
            buf = realloc(buf, cap *= 2);
        s.next_out = buf + used;
        s.avail_out = (unsigned)(cap - used);
        rc = deflating ? z.deflate(&s, 4 /* Z_FINISH */) : z.inflate(&s, 0 /* Z_NO_FLUSH */);
        used = cap - s.avail_out;
        if (rc == 1 /* Z_STREAM_END */)
            break;
        if (rc != 0 && !(rc == -5 /* Z_BUF_ERROR */ && s.avail_out == 0)) {
            deflating ? z.deflateEnd(&s) : z.inflateEnd(&s);
            free(buf);
            return -1;
        }
    }
    deflating ? z.deflateEnd(&s) : z.inflateEnd(&s);
    *out = buf;
    return (int)used;
}

/* ---------- MD5 (RFC 1321) ---------- */
typedef struct { uint32_t a, b, c, d; uint64_t length; unsigned char block[64]; size_t used; } md5_ctx;

static void md5_block(md5_ctx *m, const unsigned char *p)
{
    static const uint32_t k[64] = {
        0xd76aa478, 0xe8c7b756, 0x242070db, 0xc1bdceee, 0xf57c0faf, 0x4787c62a, 0xa8304613, 0xfd469501,
        0x698098d8, 0x8b44f7af, 0xffff5bb1, 0x895cd7be, 0x6b901122, 0xfd987193, 0xa679438e, 0x49b40821,
        0xf61e2562, 0xc040b340, 0x265e5a51, 0xe9b6c7aa, 0xd62f105d, 0x02441453, 0xd8a1e681, 0xe7d3fbc8,
        0x21e1cde6, 0xc33707d6, 0xf4d50d87, 0x455a14ed, 0xa9e3e905, 0xfcefa3f8, 0x676f02d9, 0x8d2a4c8a,
        0xfffa3942, 0x8771f681, 0x6d9d6122, 0xfde5380c, 0xa4beea44, 0x4bdecfa9, 0xf6bb4b60, 0xbebfbc70,
        0x289b7ec6, 0xeaa127fa, 0xd4ef3085, 0x04881d05, 0xd9d4d039, 0xe6db99e5, 0x1fa27cf8, 0xc4ac5665,
        0xf4292244, 0x432aff97, 0xab9423a7, 0xfc93a039, 0x655b59c3, 0x8f0ccc92, 0xffeff47d, 0x85845dd1,
        0x6fa87e4f, 0xfe2ce6e0, 0xa3014314, 0x4e0811a1, 0xf7537e82, 0xbd3af235, 0x2ad7d2bb, 0xeb86d391 };
    static const int r[16] = { 7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21 };
    uint32_t w[16], a = m->a, b = m->b, c = m->c, d = m->d;
    for (int i = 0; i < 16; i++)
        w[i] = p[i * 4] | p[i * 4 + 1] << 8 | p[i * 4 + 2] << 16 | (uint32_t)p[i * 4 + 3] << 24;
    for (int i = 0; i < 64; i++) {
        uint32_t f;
        int g;
        if (i < 16) { f = (b & c) | (~b & d); g = i; }
        else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
        else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
        else { f = c ^ (b | ~d); g = (7 * i) % 16; }
        uint32_t t = d, x = a + f + k[i] + w[g];
        int s = r[(i / 16) * 4 + i % 4];
        d = c; c = b; b = b + (x << s | x >> (32 - s)); a = t;
    }
    m->a += a; m->b += b; m->c += c; m->d += d;
}

static void md5_update(md5_ctx *m, const unsigned char *p, size_t n)
{
    m->length += n;
    while (n--) {
        m->block[m->used++] = *p++;
        if (m->used == 64) { md5_block(m, m->block); m->used = 0; }
    }
}

/* MD5 of the first length bytes of the file; false when it cannot be read that far. */
static bool md5_file(const char *path, int64_t length, unsigned char digest[16])
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return false;
    md5_ctx m = { 0x67452301, 0xefcdab89, 0x98badcfe, 0x10325476, 0, { 0 }, 0 };
    unsigned char buf[65536];
    while (length > 0) {
        size_t n = fread(buf, 1, length < (int64_t)sizeof buf ? (size_t)length : sizeof buf, f);
        if (n == 0)
            break;
        md5_update(&m, buf, n);
        length -= (int64_t)n;
    }
    fclose(f);
    if (length > 0)
        return false;
    uint64_t bits = m.length * 8;
    unsigned char pad = 0x80, zero = 0, len[8];
    md5_update(&m, &pad, 1);
    while (m.used != 56)
        md5_update(&m, &zero, 1);
    for (int i = 0; i < 8; i++)
        len[i] = (unsigned char)(bits >> (8 * i));
    md5_update(&m, len, 8);
    uint32_t v[4] = { m.a, m.b, m.c, m.d };
    for (int i = 0; i < 16; i++)
        digest[i] = (unsigned char)(v[i / 4] >> (8 * (i % 4)));
    return true;
}

/* ---------- paths and file systems ---------- */

/* The path itself or its nearest existing ancestor, resolved; NULL if none. */
static char *existing_ancestor(const char *path)
{
    char *p = strdup(path && *path ? path : ".");
    for (;;) {
        char *resolved = realpath(p, NULL);
        if (resolved) { free(p); return resolved; }
        char *slash = strrchr(p, '/');
        if (!slash) { free(p); return realpath(".", NULL); }
        if (slash == p) { free(p); return strdup("/"); }
        *slash = 0;
    }
}

/* The mount point of the file system that holds path (the longest mount prefix). */
static char *mount_point(const char *path)
{
    char *resolved = existing_ancestor(path), *best = strdup("/");
    FILE *m = setmntent("/proc/self/mounts", "r");
    struct mntent *e;
    while (m && (e = getmntent(m))) {
        size_t n = strlen(e->mnt_dir);
        if (strncmp(resolved, e->mnt_dir, n) == 0 && (resolved[n] == '/' || resolved[n] == 0 || n == 1) && n > strlen(best)) {
            free(best);
            best = strdup(e->mnt_dir);
        }
    }
    if (m)
        endmntent(m);
    free(resolved);
    return best;
}

static int file_status(int err)
{
    switch (err) {
    case EACCES: case EPERM: case EROFS: return ST_PERMISSION_DENIED;
    case ENOENT: case ENOTDIR: return ST_NOT_FOUND;
    case EEXIST: case ENOTEMPTY: return ST_ALREADY_EXISTS;
    case ENOSPC: case EDQUOT: return ST_OUT_OF_SPACE;
    default: return ST_FAILED;
    }
}

static int native_code(int err)
{
    switch (err) {
    case ENOENT: case ENOTDIR: return NC_NOT_FOUND;
    case EEXIST: case ENOTEMPTY: case EISDIR: return NC_EXISTS;
    case ENOSPC: case EDQUOT: return NC_NO_ROOM;
    default: return NC_OTHER;
    }
}

/* Moves a temp file onto a destination that must not exist yet; a native code on failure. */
static int move_into_place(const char *from, const char *to)
{
    if (access(to, F_OK) == 0)
        return NC_EXISTS;
    return rename(from, to) == 0 ? 0 : native_code(errno);
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    return remove(path);
}

static int64_t tree_size;
static int add_size(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    if (flag == FTW_F)
        tree_size += st->st_size;
    return 0;
}

/* ---------- exports ---------- */

int fm_get_system_drive(fm_drive **drives, int *count)
{
    *drives = NULL;
    *count = 0;
    FILE *m = setmntent("/proc/self/mounts", "r");
    if (!m)
        return errno ? errno : -1;
    int cap = 8;
    fm_drive *list = calloc(cap, sizeof *list);
    struct mntent *e;
    while ((e = getmntent(m))) {
        /* the root and the file systems on block devices, each mount point once */
        if (strcmp(e->mnt_dir, "/") != 0 && strncmp(e->mnt_fsname, "/dev/", 5) != 0)
            continue;
        bool seen = false;
        for (int i = 0; i < *count; i++)
            seen |= strcmp(list[i].drive_name, e->mnt_dir) == 0;
        struct statvfs v;
        if (seen || statvfs(e->mnt_dir, &v) != 0)
            continue;
        if (*count == cap)
            list = realloc(list, (cap *= 2) * sizeof *list);
        fm_drive *d = &list[(*count)++];
        memset(d, 0, sizeof *d);
        snprintf(d->drive_name, sizeof d->drive_name, "%s", e->mnt_dir);
        snprintf(d->file_system, sizeof d->file_system, "%s", e->mnt_type);
        d->total_size = (uint64_t)v.f_blocks * v.f_frsize;
        d->used_size = d->total_size - (uint64_t)v.f_bavail * v.f_frsize;
    }
    endmntent(m);
    *drives = list;
    return 0;
}

void fm_free_drives(fm_drive *drives) { free(drives); }

void fm_free_records(fm_record *records) { free(records); }

/* Write access to the path, or for a path not there yet, to the folder it would go in. */
bool fm_check_access(const char *path)
{
    if (!path || !*path)
        return false;
    if (access(path, F_OK) == 0)
        return access(path, W_OK) == 0;
    char *folder = strdup(path), *slash = strrchr(folder, '/');
    if (slash)
        *(slash == folder ? slash + 1 : slash) = 0;
    bool ok = access(slash ? folder : ".", W_OK) == 0;
    free(folder);
    return ok;
}

fm_disk_space fm_get_disk_free_space(const char *path)
{
    fm_disk_space space = { 0 };
    char *at = existing_ancestor(path);
    struct statvfs v;
    if (at && statvfs(at, &v) == 0) {
        space.free_bytes_available = (uint64_t)v.f_bavail * v.f_frsize;
        space.total_bytes = (uint64_t)v.f_blocks * v.f_frsize;
        space.total_free_bytes = (uint64_t)v.f_bfree * v.f_frsize;
        space.success = true;
    }
    free(at);
    return space;
}

bool fm_check_if_size_available(const char *path, uint64_t size)
{
    fm_disk_space space = fm_get_disk_free_space(path);
    return space.success && size <= space.free_bytes_available;
}

const char *fm_get_parent(const char *path)
{
    static __thread char *result;
    return keep(&result, mount_point(path));
}

int fm_list(const char *path, fm_record **records, int *count)
{
    *records = NULL;
    *count = 0;
    DIR *dir = opendir(path);
    if (!dir)
        return errno;
    int cap = 32;
    fm_record *list = calloc(cap, sizeof *list);
    struct dirent *e;
    while ((e = readdir(dir))) {
        struct stat st;
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0 || fstatat(dirfd(dir), e->d_name, &st, 0) != 0)
            continue;
        if (*count == cap)
            list = realloc(list, (cap *= 2) * sizeof *list);
        fm_record *r = &list[(*count)++];
        memset(r, 0, sizeof *r);
        snprintf(r->name, sizeof r->name, "%s", e->d_name);
        r->file_type = S_ISDIR(st.st_mode) ? 1 : 0;
        r->size = S_ISDIR(st.st_mode) ? 0 : st.st_size;
        r->create_time_unix_sec = st.st_ctime;
        r->last_write_unix_sec = st.st_mtime;
    }
    closedir(dir);
    *records = list;
    return 0;
}

bool fm_exists(bool is_directory, const char **names, int count)
{
    for (int i = 0; i < count; i++) {
        struct stat st;
        if (!names[i] || stat(names[i], &st) != 0 || S_ISDIR(st.st_mode) != is_directory)
            return false;
    }
    return true;
}

int64_t fm_get_size(const char *name)
{
    struct stat st;
    return stat(name, &st) == 0 && !S_ISDIR(st.st_mode) ? st.st_size : -1;
}

int64_t fm_get_directory_size(const char *dir)
{
    static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
    pthread_mutex_lock(&lock);
    tree_size = 0;
    int rc = nftw(dir, add_size, 16, FTW_PHYS);
    int64_t size = rc == 0 ? tree_size : -1;
    pthread_mutex_unlock(&lock);
    return size;
}

bool fm_create(const char *name, bool is_directory, int32_t *status)
{
    int rc;
    if (is_directory) {
        rc = mkdir(name, 0777);
    } else {
        int fd = open(name, O_WRONLY | O_CREAT | O_TRUNC, 0666);
        rc = fd < 0 ? -1 : close(fd);
    }
    *status = rc == 0 ? ST_NONE : file_status(errno);
    return rc == 0;
}

bool fm_delete(const char *name, bool is_directory, int32_t *status)
{
    struct stat st;
    int rc;
    if (lstat(name, &st) != 0)
        rc = -1;
    else if (is_directory != (bool)S_ISDIR(st.st_mode))
        rc = -1, errno = is_directory ? ENOTDIR : EISDIR;
    else
        rc = is_directory ? nftw(name, remove_entry, 16, FTW_DEPTH | FTW_PHYS) : unlink(name);
    *status = rc == 0 ? ST_NONE : file_status(errno);
    return rc == 0;
}

/* new_name is a name in the same folder, or a whole path. */
bool fm_rename(const char *name, const char *new_name, int32_t *status)
{
    char *target;
    const char *slash = strrchr(name, '/');
    if (new_name[0] == '/' || !slash) {
        target = strdup(new_name);
    } else {
        target = malloc(slash - name + 2 + strlen(new_name));
        sprintf(target, "%.*s/%s", (int)(slash - name), name, new_name);
    }
    *status = access(name, F_OK) != 0 ? NC_NOT_FOUND : move_into_place(name, target);
    free(target);
    return *status == 0;
}

void fm_start_copy_local(const char *session_id, const char *source, const char *destination, int segment_size)
{
    char *temp = concat(destination, ".tmp");
    add_session(session_id, source, destination, temp, segment_size, MODE_READWRITE, OP_COPY_LOCAL);
    free(temp);
}

void fm_start_put_file(const char *session_id, const char *destination, int segment_size, int64_t size)
{
    char *temp = concat(destination, ".tmp");
    close(open(temp, O_WRONLY | O_CREAT | O_TRUNC, 0666));
    add_session(session_id, NULL, destination, temp, segment_size, MODE_WRITE, OP_PUT_FILE);
    free(temp);
}

void fm_start_get_file(const char *session_id, const char *source, int segment_size)
{
    add_session(session_id, source, NULL, NULL, segment_size, MODE_READ, OP_GET_FILE);
}

int fm_read(const char *file, int64_t offset, int size, unsigned char **buffer)
{
    *buffer = NULL;
    int fd = open(file, O_RDONLY);
    if (fd < 0 || size <= 0) {
        if (fd >= 0)
            close(fd);
        return -1;
    }
    unsigned char *buf = malloc(size);
    ssize_t n = pread(fd, buf, size, offset);
    close(fd);
    if (n <= 0) {
        free(buf);
        return (int)n;
    }
    *buffer = buf;
    return (int)n;
}

int64_t fm_write(const char *file, int64_t offset, const unsigned char *segment, int length)
{
    int fd = open(file, O_WRONLY | O_CREAT, 0666);
    if (fd < 0)
        return -1;
    int64_t written = 0;
    while (written < length) {
        ssize_t n = pwrite(fd, segment + written, length - written, offset + written);
        if (n <= 0)
            break;
        written += n;
    }
    close(fd);
    return written;
}

/*
 * A get session reads the segment at offset (gzip when asked); a put session appends the
 * (gunzipped) segment to its temp file. new_offset is where the session stands afterwards.
 * Non-zero: unknown session (1), unknown compression (2), I/O failure (3).
 */
int fm_process_segment(const char *session_id, int64_t offset, const unsigned char *segment, int length, unsigned char compression,
                       int64_t *new_offset, unsigned char **out, int *out_length)
{
    *new_offset = offset;
    *out = NULL;
    *out_length = 0;
    if (compression != COMPRESSION_NONE && compression != COMPRESSION_GZIP)
        return 2;
    pthread_mutex_lock(&sessions_lock);
    session *s = *find_slot(session_id);
    int rc = 0;
    if (!s || (s->mode != MODE_READ && s->mode != MODE_WRITE)) {
        rc = 1;
    } else if (s->mode == MODE_READ) {
        unsigned char *data;
        int n = fm_read(s->source, offset, s->segment_size, &data);
        if (n < 0) {
            rc = 3;
        } else if (n > 0) {
            *new_offset = s->offset = offset + n;
            if (compression == COMPRESSION_GZIP) {
                *out_length = gzip_transform(true, data, n, out);
                free(data);
                rc = *out_length < 0 ? 3 : 0;
            } else {
                *out = data;
                *out_length = n;
            }
        }
    } else {
        unsigned char *plain = (unsigned char *)segment;
        int n = length;
        if (compression == COMPRESSION_GZIP && length > 0)
            n = gzip_transform(false, segment, length, &plain);
        if (n < 0 || (n > 0 && fm_write(s->temp, s->offset, plain, n) != n))
            rc = 3;
        else
            *new_offset = s->offset += n;
        if (plain != segment)
            free(plain);
    }
    pthread_mutex_unlock(&sessions_lock);
    return rc;
}

/*
 * Ends the session. Get: the MD5 of the first offset bytes sent. Put: checks the temp file's MD5
 * against the one given, then moves it to the destination. Copy: moves the temp file.
 */
fm_commit_result fm_commit(const char *session_id, int64_t offset, const unsigned char *md5, int md5_len)
{
    static __thread unsigned char digest[16];
    static __thread char *message;
    fm_commit_result result = { 0 };
    session *s = take_session(session_id);
    if (!s) {
        result.status = NC_NOT_FOUND;
        result.message = keep(&message, strdup("No such transfer session"));
        return result;
    }
    if (s->mode == MODE_READ) {
        if (md5_file(s->source, offset, digest)) {
            result.md5 = digest;
            result.md5_len = 16;
            result.success = true;
        } else {
            result.status = native_code(errno ? errno : ENOENT);
        }
    } else if (s->mode == MODE_WRITE && (!md5 || md5_len != 16 || !md5_file(s->temp, offset, digest) || memcmp(digest, md5, 16) != 0)) {
        result.status = NC_INTEGRITY;
        result.message = keep(&message, strdup("Integrity check failed: the MD5 of the data received does not match"));
    } else {
        result.status = move_into_place(s->temp, s->destination);
        result.success = result.status == 0;
        if (!result.success)
            result.message = keep(&message, concat("Cannot move the file to ", s->destination));
    }
    if (s->temp && !result.success)
        unlink(s->temp);
    free_session(s);
    return result;
}

static void json_string(FILE *f, const char *s)
{
    if (!s) { fputs("null", f); return; }
    fputc('"', f);
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if (c == '"' || c == '\\') fprintf(f, "\\%c", c);
        else if (c < 0x20) fprintf(f, "\\u%04x", c);
        else fputc(c, f);
    }
    fputc('"', f);
}

/* The session as FileTransferSession JSON, no longer suspended; NULL for an unknown session. */
const char *fm_resume(const char *session_id)
{
    static __thread char *json;
    char *text = NULL;
    size_t size;
    pthread_mutex_lock(&sessions_lock);
    session *s = *find_slot(session_id);
    if (s) {
        s->suspended = false;
        FILE *f = open_memstream(&text, &size);
        fputs("{\"SessionId\":", f); json_string(f, s->id);
        fputs(",\"SourceFile\":", f); json_string(f, s->source);
        fputs(",\"DestinationFile\":", f); json_string(f, s->destination);
        fputs(",\"TempFile\":", f); json_string(f, s->temp);
        fprintf(f, ",\"SegmentSize\":%d,\"Offset\":%lld,\"Mode\":%d,\"OperationId\":%d,\"IsSuspended\":false,\"State\":0}",
                s->segment_size, (long long)s->offset, s->mode, s->operation);
        fclose(f);
    }
    pthread_mutex_unlock(&sessions_lock);
    return keep(&json, text);
}

/* Forgets the session and deletes the data it had not committed. */
void fm_abort(const char *session_id)
{
    session *s = take_session(session_id);
    if (!s)
        return;
    if (s->temp)
        unlink(s->temp);
    free_session(s);
}

void fm_cleanup(const char *session_id) { fm_abort(session_id); }

unsigned char fm_get_supported_compression_algorithm(void)
{
    return zlib_available() ? COMPRESSION_GZIP : COMPRESSION_NONE;
}

const char *fm_compression_resume(const char *session_id) { return NULL; }

/* There is no file-manager process to disconnect from; sessions stay resumable. */
void fm_disconnect_client(void) { }
