/*
 * Stand-in for the part of the Windows COM runtime (ole32.dll) that an out-of-process plug-in
 * server and its host use, for machines without Windows: a table of registered class objects.
 * CoRegisterClassObject keeps an object under its CLSID, CoResumeClassObjects hands out those
 * registered suspended, CoRevokeClassObject drops one, and CoGetClassObject, which the host calls,
 * gives a registered object of a CLSID for the asked interface. Host and server share one process.
 * Built by the framework's project with gcc into libole32.so; a dllmap points Mono at it.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint32_t DWORD;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

typedef struct IUnknown IUnknown;
typedef struct {
    HRESULT (*QueryInterface)(IUnknown *self, const GUID *riid, void **ppv);
    uint32_t (*AddRef)(IUnknown *self);
    uint32_t (*Release)(IUnknown *self);
} IUnknownVtbl;
struct IUnknown { const IUnknownVtbl *lpVtbl; };

#define S_OK                 ((HRESULT)0)
#define E_INVALIDARG         ((HRESULT)0x80070057)
#define E_OUTOFMEMORY        ((HRESULT)0x8007000E)
#define CO_E_OBJNOTREG       ((HRESULT)0x800401FB)
#define REGDB_E_CLASSNOTREG  ((HRESULT)0x80040154)
#define REGCLS_SUSPENDED     4

typedef struct Entry {
    struct Entry *next;
    GUID clsid;
    IUnknown *object;
    DWORD context;
    int suspended;
    DWORD cookie;
} Entry;

static Entry *table;
static DWORD last_cookie;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

HRESULT CoRegisterClassObject(const GUID *rclsid, IUnknown *unknown, DWORD context, DWORD flags, DWORD *cookie)
{
    Entry *entry;

    if (rclsid == NULL || unknown == NULL || cookie == NULL)
        return E_INVALIDARG;
    entry = malloc(sizeof *entry);
    if (entry == NULL)
        return E_OUTOFMEMORY;
    unknown->lpVtbl->AddRef(unknown);
    entry->clsid = *rclsid;
    entry->object = unknown;
    entry->context = context;
    entry->suspended = (flags & REGCLS_SUSPENDED) != 0;

    pthread_mutex_lock(&lock);
    entry->cookie = *cookie = ++last_cookie;
    entry->next = table;
    table = entry;
    pthread_mutex_unlock(&lock);
    return S_OK;
}

HRESULT CoResumeClassObjects(void)
{
    Entry *entry;

    pthread_mutex_lock(&lock);
    for (entry = table; entry != NULL; entry = entry->next)
        entry->suspended = 0;
    pthread_mutex_unlock(&lock);
    return S_OK;
}

HRESULT CoRevokeClassObject(DWORD cookie)
{
    Entry **link, *entry = NULL;

    pthread_mutex_lock(&lock);
    for (link = &table; *link != NULL; link = &(*link)->next) {
        if ((*link)->cookie == cookie) {
            entry = *link;
            *link = entry->next;
            break;
        }
    }
    pthread_mutex_unlock(&lock);

    if (entry == NULL)
        return CO_E_OBJNOTREG;
    entry->object->lpVtbl->Release(entry->object);
    free(entry);
    return S_OK;
}

HRESULT CoGetClassObject(const GUID *rclsid, DWORD context, void *server_info, const GUID *riid, void **ppv)
{
    Entry *entry;
    IUnknown *object = NULL;
    HRESULT hr;

    (void)server_info;
    if (rclsid == NULL || riid == NULL || ppv == NULL)
        return E_INVALIDARG;
    *ppv = NULL;

    pthread_mutex_lock(&lock);
    for (entry = table; entry != NULL; entry = entry->next) {
        if (!entry->suspended && (entry->context & context) != 0 &&
            memcmp(&entry->clsid, rclsid, sizeof(GUID)) == 0) {
            object = entry->object;
            object->lpVtbl->AddRef(object);
            break;
        }
    }
    pthread_mutex_unlock(&lock);

    if (object == NULL)
        return REGDB_E_CLASSNOTREG;
    hr = object->lpVtbl->QueryInterface(object, riid, ppv);
    object->lpVtbl->Release(object);
    return hr;
}
