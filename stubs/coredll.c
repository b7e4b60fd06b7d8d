/* Stand-in for Windows CE's coredll.dll, built into libcoredll.so (and
 * libCoredll.so, the name PowerMonitor asks for) so that the project runs on a
 * desktop without the handheld's OS. Only the members the project calls:
 * MainForm's window and beep calls, and PowerMonitor's message queues and power
 * notifications. SetSystemPowerState plays the device's power manager: it sends
 * a power broadcast to every queue that asked for notifications. */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MAX_QUEUES 16
#define PBT_TRANSITION 1
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define INFINITE 0xFFFFFFFFu

typedef struct { int dwSize, dwFlags, dwMaxMessages, cbMaxMessage, bReadAccess; } MSGQUEUEOPTIONS;

typedef struct {
    int used, notify, max, size, head, count;
    int *lengths;
    unsigned char *messages;
} queue_t;

static queue_t queues[MAX_QUEUES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted = PTHREAD_COND_INITIALIZER;

/* No window of the handheld's shell exists on this desktop. */
void *FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
int ShowWindow(void *hWnd, unsigned nCmdShow) { return 0; }
int MessageBeep(unsigned uType) { return 1; }

int IsAPIReady(int hAPI) { return 1; }

static queue_t *find(int h) { return h > 0 && h <= MAX_QUEUES && queues[h - 1].used ? &queues[h - 1] : 0; }

int CreateMsgQueue(const char *lpszName, MSGQUEUEOPTIONS *opts)
{
    if (!opts || opts->dwMaxMessages <= 0 || opts->cbMaxMessage <= 0) return 0;
    pthread_mutex_lock(&lock);
    int h = 0;
    for (int i = 0; i < MAX_QUEUES && !h; i++)
        if (!queues[i].used) {
            queue_t *q = &queues[i];
            memset(q, 0, sizeof *q);
            q->lengths = calloc(opts->dwMaxMessages, sizeof(int));
            q->messages = calloc(opts->dwMaxMessages, opts->cbMaxMessage);
            if (q->lengths && q->messages) {
                q->used = 1, q->max = opts->dwMaxMessages, q->size = opts->cbMaxMessage;
                h = i + 1;
            } else
                free(q->lengths), free(q->messages);
        }
    pthread_mutex_unlock(&lock);
    return h;
}

int CloseMsgQueue(int h)
{
    pthread_mutex_lock(&lock);
    queue_t *q = find(h);
    if (q) free(q->lengths), free(q->messages), memset(q, 0, sizeof *q);
    pthread_mutex_unlock(&lock);
    return q != 0;
}

/* The notification handle is the queue's own. */
static int set_notify(int h, int on)
{
    pthread_mutex_lock(&lock);
    queue_t *q = find(h);
    if (q) q->notify = on;
    pthread_mutex_unlock(&lock);
    return q ? h : 0;
}

int RequestPowerNotifications(int hMsgQ, unsigned flags) { return set_notify(hMsgQ, 1); }
int StopPowerNotifications(int h) { return set_notify(h, 0) != 0; }

/* Waits with the lock held until the queue holds a message; 0 on timeout. */
static queue_t *wait_message(int h, unsigned timeout)
{
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += timeout / 1000;
    until.tv_nsec += (long)(timeout % 1000) * 1000000;
    if (until.tv_nsec >= 1000000000) until.tv_sec++, until.tv_nsec -= 1000000000;
    queue_t *q;
    while ((q = find(h)) && !q->count)
        if (timeout == INFINITE ? pthread_cond_wait(&posted, &lock) : pthread_cond_timedwait(&posted, &lock, &until))
            return 0;
    return q;
}

int WaitForSingleObject(int handle, unsigned timeout)
{
    pthread_mutex_lock(&lock);
    queue_t *q = wait_message(handle, timeout);
    pthread_mutex_unlock(&lock);
    return q ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

int ReadMsgQueue(int h, void *buffer, int size, int *bytesRead, unsigned timeout, int *flags)
{
    pthread_mutex_lock(&lock);
    queue_t *q = wait_message(h, timeout);
    if (q) {
        int length = q->lengths[q->head];
        if (length > size) length = size;
        memcpy(buffer, q->messages + (size_t)q->head * q->size, length);
        *bytesRead = length;
        *flags = 0;
        q->head = (q->head + 1) % q->max;
        q->count--;
    }
    pthread_mutex_unlock(&lock);
    return q != 0;
}

/* POWER_BROADCAST: Message, Flags, Length, then the state's name in UTF-16. */
int SetSystemPowerState(const uint16_t *name, unsigned flags, unsigned options)
{
    unsigned char message[12 + 2 * 256];
    int chars = 0;
    while (name && chars < 255 && name[chars]) chars++;
    int length = name ? 2 * (chars + 1) : 0;
    uint32_t head[3] = { PBT_TRANSITION, flags, (uint32_t)length };
    memcpy(message, head, 12);
    memset(message + 12, 0, length);
    if (name) memcpy(message + 12, name, 2 * chars);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_QUEUES; i++) {
        queue_t *q = &queues[i];
        if (!q->used || !q->notify || q->count == q->max) continue;
        int slot = (q->head + q->count++) % q->max;
        q->lengths[slot] = 12 + length < q->size ? 12 + length : q->size;
        memcpy(q->messages + (size_t)slot * q->size, message, q->lengths[slot]);
    }
    pthread_cond_broadcast(&posted);
    pthread_mutex_unlock(&lock);
    return 0;
}
