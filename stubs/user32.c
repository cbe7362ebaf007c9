/*
 * Stand-in for Windows' user32.dll on Linux: GetLastInputInfo only, answered from the X server's
 * idle time. Built as libuser32.so, the name under which Mono looks up "user32.dll".
 */
#include <pthread.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct
{
    unsigned int cbSize;
    unsigned int dwTime;
} LASTINPUTINFO;

/* Kept open: in Xvfb a new connection counts as input and would reset the idle time. */
static Display *s_display;
/* Timers call in from several thread-pool threads, and one Xlib connection is not thread-safe. */
static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    XScreenSaverInfo info;
    struct timespec now;
    int eventBase, errorBase, ok;

    if (plii == NULL || plii->cbSize != sizeof(LASTINPUTINFO))
        return 0;
    pthread_mutex_lock(&s_lock);
    if (s_display == NULL)
        s_display = XOpenDisplay(NULL);
    ok = s_display != NULL && XScreenSaverQueryExtension(s_display, &eventBase, &errorBase)
        && XScreenSaverQueryInfo(s_display, DefaultRootWindow(s_display), &info);
    pthread_mutex_unlock(&s_lock);
    if (!ok)
        return 0;

    /* The clock that Mono's Environment.TickCount reads, so the caller's difference is the idle time. */
    clock_gettime(CLOCK_MONOTONIC, &now);
    plii->dwTime = (unsigned int)((unsigned long long)now.tv_sec * 1000 + now.tv_nsec / 1000000 - info.idle);
    return 1;
}
