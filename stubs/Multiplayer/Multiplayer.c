/*
 * Stand-in for the game platform's native Multiplayer library, which is not part of this project.
 * It exports what src/ imports and serves one party: a list of member names and a suppressed flag,
 * read at load from MULTIPLAYER_PARTY (names separated by commas; unset or empty: no party) and
 * MULTIPLAYER_PARTY_SUPPRESSED=1. Views, member lists and members are heap objects that the
 * managed wrappers free; each free is reported on standard error.
 */
#define _GNU_SOURCE
#include <iconv.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*BoolCallback)(uint32_t result, uint8_t value, void *userData);
typedef void (*ObjectCallback)(uint32_t result, void *object, void *userData);

/* A view, and the member list it hands out, each own a copy of the names; a member owns its name. */
typedef struct { char **names; uint32_t count; } Names;
typedef struct { char *name; } Member;

typedef struct { void *callback; void *userData; } Registration;
typedef struct { Registration items[16]; int count; } Registrations;

static pthread_mutex_t gLock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static Names gParty;            /* count 0: no party */
static uint8_t gSuppressed;
static int gLive;               /* objects handed out and not yet freed */
static char gLastLog[4096];
static Registrations gActive, gSuppressedRegs, gView;

static Names *CopyNames(const Names *from)
{
    Names *copy = malloc(sizeof(Names));
    copy->count = from->count;
    copy->names = calloc(from->count ? from->count : 1, sizeof(char *));
    for (uint32_t i = 0; i < from->count; i++)
        copy->names[i] = strdup(from->names[i]);
    return copy;
}

static void FreeNames(Names *names)
{
    for (uint32_t i = 0; i < names->count; i++)
        free(names->names[i]);
    free(names->names);
}

static void *Handed(void *object)
{
    pthread_mutex_lock(&gLock);
    gLive++;
    pthread_mutex_unlock(&gLock);
    return object;
}

static void Freed(const char *what, void *object)
{
    pthread_mutex_lock(&gLock);
    int live = --gLive;
    pthread_mutex_unlock(&gLock);
    free(object);
    fprintf(stderr, "Multiplayer: freed %s, %d objects alive\n", what, live);
}

/* A new view of the current party, or NULL when there is none. */
static void *NewView(void)
{
    return gParty.count ? Handed(CopyNames(&gParty)) : NULL;
}

static void SetParty(const char *names, uint8_t suppressed)
{
    FreeNames(&gParty);
    gParty.names = NULL;
    gParty.count = 0;
    gSuppressed = suppressed;
    if (names == NULL || *names == '\0')
        return;
    char *list = strdup(names);
    for (char *save, *name = strtok_r(list, ",", &save); name; name = strtok_r(NULL, ",", &save))
    {
        gParty.names = realloc(gParty.names, (gParty.count + 1) * sizeof(char *));
        gParty.names[gParty.count++] = strdup(name);
    }
    free(list);
}

static void Tell(const Registration *r, Registrations *list)
{
    if (list == &gView)
        ((ObjectCallback)r->callback)(0, NewView(), r->userData);
    else
        ((BoolCallback)r->callback)(0, list == &gActive ? gParty.count != 0 : gSuppressed, r->userData);
}

static void Register(Registrations *list, void *callback, void *userData)
{
    pthread_mutex_lock(&gLock);
    if (list->count < 16)
    {
        Registration *r = &list->items[list->count++];
        r->callback = callback;
        r->userData = userData;
        Tell(r, list);
    }
    pthread_mutex_unlock(&gLock);
}

static void UnRegister(Registrations *list, void *callback)
{
    pthread_mutex_lock(&gLock);
    int kept = 0;
    for (int i = 0; i < list->count; i++)
        if (list->items[i].callback != callback)
            list->items[kept++] = list->items[i];
    list->count = kept;
    pthread_mutex_unlock(&gLock);
}

__attribute__((constructor)) static void ReadPartyFromEnvironment(void)
{
    const char *suppressed = getenv("MULTIPLAYER_PARTY_SUPPRESSED");
    SetParty(getenv("MULTIPLAYER_PARTY"), suppressed != NULL && strcmp(suppressed, "1") == 0);
}

void PartyChat_RegisterForIsPartyChatActiveChanged(BoolCallback callback, void *userData) { Register(&gActive, callback, userData); }
void PartyChat_RegisterForIsPartyChatSuppressedChanged(BoolCallback callback, void *userData) { Register(&gSuppressedRegs, callback, userData); }
void PartyChat_RegisterForPartyChatViewChanged(ObjectCallback callback, void *userData) { Register(&gView, callback, userData); }
void PartyChat_UnRegisterForIsPartyChatActiveChanged(BoolCallback callback) { UnRegister(&gActive, callback); }
void PartyChat_UnRegisterForIsPartyChatSuppressedChanged(BoolCallback callback) { UnRegister(&gSuppressedRegs, callback); }
void PartyChat_UnRegisterForPartyChatViewChanged(ObjectCallback callback) { UnRegister(&gView, callback); }

typedef struct { ObjectCallback callback; void *view; void *userData; } Request;

static void *CompleteRequest(void *arg)
{
    Request *request = arg;
    request->callback(0, request->view, request->userData);
    free(request);
    return NULL;
}

/* Refused (0) with no party; otherwise completed on a thread of its own with a new view. */
uint8_t PartyChat_GetPartyChatViewAsync(ObjectCallback callback, void *userData)
{
    pthread_mutex_lock(&gLock);
    void *view = NewView();
    pthread_mutex_unlock(&gLock);
    if (view == NULL)
        return 0;
    Request *request = malloc(sizeof(Request));
    request->callback = callback;
    request->view = view;
    request->userData = userData;
    pthread_t thread;
    pthread_create(&thread, NULL, CompleteRequest, request);
    pthread_detach(thread);
    return 1;
}

void *PartyChatView_Members(Names *view) { return Handed(CopyNames(view)); }
uint32_t PartyChatView_Members_Length(Names *list) { return list->count; }

void *PartyChatView_Members_GetAt(Names *list, uint32_t idx)
{
    if (idx >= list->count)
        return NULL;
    Member *member = malloc(sizeof(Member));
    member->name = strdup(list->names[idx]);
    return Handed(member);
}

void PartyChatView_Members_Dispose(Names *list) { FreeNames(list); Freed("member list", list); }
void PartyChatView_Dispose(Names *view) { FreeNames(view); Freed("view", view); }
void PartyChatMember_Dispose(Member *member) { free(member->name); Freed("member", member); }

/* The text arrives as UTF-16 (two bytes a unit, whatever wchar_t is here); it is logged as UTF-8. */
void LogCallbackException(const uint16_t *message)
{
    size_t units = 0;
    while (message[units])
        units++;
    pthread_mutex_lock(&gLock);
    char *in = (char *)message, *out = gLastLog;
    size_t inLeft = units * sizeof(uint16_t), outLeft = sizeof(gLastLog) - 1;
    iconv_t utf16ToUtf8 = iconv_open("UTF-8", "UTF-16LE");
    iconv(utf16ToUtf8, &in, &inLeft, &out, &outLeft);
    iconv_close(utf16ToUtf8);
    *out = '\0';
    fprintf(stderr, "Multiplayer: callback exception: %s\n", gLastLog);
    pthread_mutex_unlock(&gLock);
}

/* Stand-in only, for tests: replaces the party and reports the change to every registered callback. */
void Stub_SetParty(const char *names, uint8_t suppressed)
{
    pthread_mutex_lock(&gLock);
    SetParty(names, suppressed);
    Registrations *lists[] = { &gActive, &gSuppressedRegs, &gView };
    for (int l = 0; l < 3; l++)
        for (int i = 0; i < lists[l]->count; i++)
            Tell(&lists[l]->items[i], lists[l]);
    pthread_mutex_unlock(&gLock);
}

/* Stand-in only, for tests: how many views, member lists and members are still alive. */
int Stub_LiveObjects(void)
{
    pthread_mutex_lock(&gLock);
    int live = gLive;
    pthread_mutex_unlock(&gLock);
    return live;
}

/* Stand-in only, for tests: the last text given to LogCallbackException, as UTF-8. */
const char *Stub_LastLog(void)
{
    return gLastLog;
}
