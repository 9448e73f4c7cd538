/*
 * Stand-in for niIPC, the native IPC library that the bridge (001_BrideNor, IPCCommon.cs) calls.
 * Shared memory is POSIX shared memory; a segment is unlinked when the last side closes it.
 * Named events are auto-reset events kept in shared memory (process-shared mutex and condition).
 * A name shorter than 36 characters is replaced by a generated 36-character name, written back
 * into the caller's buffer. Functions return 0 on success; NIGetLastError gives the failure text.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define NAME_LEN 36

static __thread char g_lastError[512];

static int fail(const char *what)
{
    snprintf(g_lastError, sizeof g_lastError, "%s: %s", what, strerror(errno));
    return -1;
}

void NIGetLastError(char *buf, uint32_t *bufSize)
{
    uint32_t needed = (uint32_t)strlen(g_lastError) + 1;
    if (buf && *bufSize > 0)
    {
        strncpy(buf, g_lastError, *bufSize - 1);
        buf[*bufSize - 1] = '\0';
    }
    *bufSize = needed;
}

int AllocHeapMemory(uint32_t size, intptr_t *handle)
{
    void *mem = calloc(1, size ? size : 1);
    if (!mem)
        return fail("AllocHeapMemory");
    *handle = (intptr_t)mem;
    return 0;
}

int FreeHeapMemory(intptr_t handle)
{
    free((void *)handle);
    return 0;
}

static void generateName(char *name)
{
    static const char hex[] = "0123456789abcdef";
    FILE *random = fopen("/dev/urandom", "rb");
    for (int i = 0; i < NAME_LEN; i++)
    {
        int byte = random ? fgetc(random) : rand();
        name[i] = (i == 8 || i == 13 || i == 18 || i == 23) ? '-' : hex[byte & 15];
    }
    name[NAME_LEN] = '\0';
    if (random)
        fclose(random);
}

/* Every segment starts with a header that counts the sides that have it open. */
typedef struct
{
    pthread_mutex_t lock;
    pthread_cond_t signalled; /* used by events */
    int32_t users;
    int32_t ready;
} SegmentHeader;

typedef struct
{
    char path[64];
    size_t mapped;
    SegmentHeader *header;
} Segment;

static int openSegment(const char *prefix, char *name, size_t size, Segment **out)
{
    if (strlen(name) < NAME_LEN)
        generateName(name);
    Segment *seg = calloc(1, sizeof *seg);
    snprintf(seg->path, sizeof seg->path, "/niipc.%s.%s", prefix, name);
    int fd = shm_open(seg->path, O_CREAT | O_RDWR, 0600);
    if (fd < 0)
    {
        free(seg);
        return fail("shm_open");
    }
    struct stat st;
    fstat(fd, &st);
    seg->mapped = sizeof(SegmentHeader) + size;
    if ((size_t)st.st_size < seg->mapped && ftruncate(fd, (off_t)seg->mapped) != 0)
    {
        close(fd);
        free(seg);
        return fail("ftruncate");
    }
    if ((size_t)st.st_size > seg->mapped)
        seg->mapped = (size_t)st.st_size;
    seg->header = mmap(NULL, seg->mapped, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    if (seg->header == MAP_FAILED)
    {
        free(seg);
        return fail("mmap");
    }
    /* The first side sets the lock up; a fresh segment is zero-filled. */
    if (__sync_bool_compare_and_swap(&seg->header->ready, 0, 1))
    {
        pthread_mutexattr_t attr;
        pthread_mutexattr_init(&attr);
        pthread_mutexattr_setpshared(&attr, PTHREAD_PROCESS_SHARED);
        pthread_mutex_init(&seg->header->lock, &attr);
        pthread_condattr_t condAttr;
        pthread_condattr_init(&condAttr);
        pthread_condattr_setpshared(&condAttr, PTHREAD_PROCESS_SHARED);
        pthread_condattr_setclock(&condAttr, CLOCK_MONOTONIC);
        pthread_cond_init(&seg->header->signalled, &condAttr);
        __sync_synchronize();
        seg->header->ready = 2;
    }
    while (__atomic_load_n(&seg->header->ready, __ATOMIC_ACQUIRE) != 2)
        sched_yield();
    pthread_mutex_lock(&seg->header->lock);
    seg->header->users++;
    pthread_mutex_unlock(&seg->header->lock);
    *out = seg;
    return 0;
}

static void closeSegment(Segment *seg)
{
    pthread_mutex_lock(&seg->header->lock);
    int last = --seg->header->users == 0;
    if (last)
        shm_unlink(seg->path);
    pthread_mutex_unlock(&seg->header->lock);
    munmap(seg->header, seg->mapped);
    free(seg);
}

int OpenOrAllocSharedMemory(char *name, uint32_t size, intptr_t *handle)
{
    Segment *seg;
    if (openSegment("m", name, size, &seg) != 0)
        return -1;
    *handle = (intptr_t)seg;
    return 0;
}

int CloseSharedMemory(intptr_t handle)
{
    closeSegment((Segment *)handle);
    return 0;
}

int GetSharedMemoryDataHandle(intptr_t smHandle, intptr_t *dataHandle)
{
    *dataHandle = (intptr_t)(((Segment *)smHandle)->header + 1);
    return 0;
}

/* An event's data is one flag: 1 while it is set. */
static int32_t *eventState(Segment *seg)
{
    return (int32_t *)(seg->header + 1);
}

int OpenOrCreateEvent(char *name, intptr_t *handle)
{
    Segment *seg;
    if (openSegment("e", name, sizeof(int32_t), &seg) != 0)
        return -1;
    *handle = (intptr_t)seg;
    return 0;
}

int SignalEvent(intptr_t handle)
{
    Segment *seg = (Segment *)handle;
    pthread_mutex_lock(&seg->header->lock);
    *eventState(seg) = 1;
    pthread_cond_signal(&seg->header->signalled);
    pthread_mutex_unlock(&seg->header->lock);
    return 0;
}

/* Waits for the event and resets it; timeout in ms, -1 waits forever. */
int WaitOnEvent(intptr_t handle, int64_t timeout)
{
    Segment *seg = (Segment *)handle;
    int32_t *state = eventState(seg);
    struct timespec deadline;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    if (timeout > 0)
    {
        deadline.tv_sec += timeout / 1000;
        deadline.tv_nsec += (timeout % 1000) * 1000000;
        if (deadline.tv_nsec >= 1000000000)
        {
            deadline.tv_sec++;
            deadline.tv_nsec -= 1000000000;
        }
    }
    int result = 0;
    pthread_mutex_lock(&seg->header->lock);
    while (*state != 1 && result == 0)
    {
        if (timeout < 0)
            pthread_cond_wait(&seg->header->signalled, &seg->header->lock);
        else
            result = pthread_cond_timedwait(&seg->header->signalled, &seg->header->lock, &deadline);
    }
    if (*state == 1)
    {
        *state = 0;
        result = 0;
    }
    pthread_mutex_unlock(&seg->header->lock);
    if (result != 0)
    {
        snprintf(g_lastError, sizeof g_lastError, "WaitOnEvent: timed out after %lld ms", (long long)timeout);
        return -1;
    }
    return 0;
}

int CloseEvent(intptr_t handle)
{
    closeSegment((Segment *)handle);
    return 0;
}
