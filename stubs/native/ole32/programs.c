/*
 * Stand-in for Windows ole32.dll: CoCreateInstance of the ApplicationActivationManager COM class, which
 * 020's ModernAppManager uses to start a packaged program. IApplicationActivationManager::ActivateApplication
 * does what Windows does: the application "<package family name>!<application id>" is looked up in the
 * package list of the WinRT stand-in (stubs/WinRT/PackageStore.cs, $WINRT_PACKAGE_STORE/packages.tsv,
 * default /var/lib/windowsapps) and its executable is started in the package's folder with the given
 * arguments (split at spaces); a .NET .exe runs under mono, with the environment of ../shared.h's
 * program_environment (the package folder first on the library path, the whole exit code kept). The new
 * process id is returned.
 */
#define _GNU_SOURCE
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>

#include "../shared.h"

typedef int32_t HRESULT;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define HRESULT_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define HRESULT_NOT_FOUND ((HRESULT)0x80070490)

typedef struct {
    uint32_t data1;
    uint16_t data2, data3;
    uint8_t data4[8];
} GUID;

static const GUID CLSID_ApplicationActivationManager =
    { 0x45BA127D, 0x10A8, 0x46EA, { 0x8A, 0xB7, 0x56, 0xEA, 0x90, 0x78, 0x94, 0x3C } };
static const GUID IID_IApplicationActivationManager =
    { 0x2e941141, 0x7f97, 0x4756, { 0xba, 0x1d, 0x9d, 0xec, 0xde, 0x89, 0x4a, 0x3d } };
static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

struct activation_manager {
    void **vtable;
    uint32_t references;
};

static HRESULT query_interface(struct activation_manager *self, const GUID *iid, void **object);

static uint32_t add_ref(struct activation_manager *self)
{
    return ++self->references;
}

static uint32_t release(struct activation_manager *self)
{
    uint32_t left = --self->references;
    if (left == 0)
        free(self);
    return left;
}

/* Finds the application's folder and executable; 1 if the package family has it. */
static int find_application(const char *family, const char *application, char *folder, char *executable, size_t size)
{
    char line[8192], name[1024];
    char *fields[PACKAGE_FIELDS];
    int found = 0;
    FILE *list = open_package_list();

    if (list == NULL)
        return 0;
    while (!found && fgets(line, sizeof(line), list)) {
        char *app;
        if (!split_package_line(line, fields))
            continue;
        snprintf(name, sizeof(name), "%s_%s", fields[1], fields[2]);
        if (strcmp(name, family) != 0)
            continue;
        for (app = strtok(fields[6], ","); app && !found; app = strtok(NULL, ",")) {
            char *equals = strchr(app, '=');
            if (equals && (size_t)(equals - app) == strlen(application) && strncmp(app, application, strlen(application)) == 0) {
                snprintf(folder, size, "%s", fields[5]);
                snprintf(executable, size, "%s/%s", fields[5], equals + 1);
                found = 1;
            }
        }
    }
    fclose(list);
    return found;
}

static HRESULT activate_application(struct activation_manager *self, const WCHAR *app_user_model_id,
                                    const WCHAR *arguments, int options, DWORD *process_id)
{
    char aumid[1024], args[4096], folder[4096], executable[4096];
    char *argv[64], *bang, *word, **environment;
    size_t length;
    int argc = 0;
    pid_t child;
    posix_spawn_file_actions_t actions;

    (void)self;
    (void)options;
    if (app_user_model_id == NULL || process_id == NULL)
        return E_POINTER;
    to_utf8(app_user_model_id, aumid, sizeof(aumid));
    to_utf8(arguments, args, sizeof(args));
    bang = strchr(aumid, '!');
    if (bang == NULL)
        return HRESULT_NOT_FOUND;
    *bang = '\0';
    if (!find_application(aumid, bang + 1, folder, executable, sizeof(folder)))
        return HRESULT_NOT_FOUND;

    length = strlen(executable);
    if (length > 4 && strcasecmp(executable + length - 4, ".exe") == 0)
        argv[argc++] = "mono";
    argv[argc++] = executable;
    for (word = strtok(args, " "); word && argc < 63; word = strtok(NULL, " "))
        argv[argc++] = word;
    argv[argc] = NULL;

    environment = program_environment(executable, (void *)activate_application);
    if (environment == NULL)
        return E_OUTOFMEMORY;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addchdir_np(&actions, folder);
    if (posix_spawnp(&child, argv[0], &actions, NULL, argv, environment) != 0) {
        posix_spawn_file_actions_destroy(&actions);
        free_program_environment(environment);
        return HRESULT_FILE_NOT_FOUND;
    }
    posix_spawn_file_actions_destroy(&actions);
    free_program_environment(environment);
    *process_id = (DWORD)child;
    return S_OK;
}

static void *activation_manager_vtable[] = {
    (void *)query_interface, (void *)add_ref, (void *)release, (void *)activate_application,
};

static HRESULT query_interface(struct activation_manager *self, const GUID *iid, void **object)
{
    if (object == NULL)
        return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(iid, &IID_IApplicationActivationManager, sizeof(GUID)) != 0) {
        *object = NULL;
        return E_NOINTERFACE;
    }
    add_ref(self);
    *object = self;
    return S_OK;
}

HRESULT CoCreateInstance(const GUID *clsid, void *outer, DWORD context, const GUID *iid, void **object)
{
    struct activation_manager *manager;
    HRESULT result;

    (void)outer;
    (void)context;
    if (object == NULL)
        return E_POINTER;
    *object = NULL;
    if (memcmp(clsid, &CLSID_ApplicationActivationManager, sizeof(GUID)) != 0)
        return REGDB_E_CLASSNOTREG;
    manager = malloc(sizeof(*manager));
    if (manager == NULL)
        return E_OUTOFMEMORY;
    manager->vtable = activation_manager_vtable;
    manager->references = 1;
    result = query_interface(manager, iid, object);
    release(manager);
    return result;
}
