/* Stand-in for a part of Windows' window system that Mono's X11 WinForms driver lacks: more than one
 * thread with its own message loop, as a MessageBox.Show on a worker thread has.
 * When Mono scrolls a window it copies the area and then waits in XIfEvent for the GraphicsExpose
 * or NoExpose that answers the copy. A message loop on another thread may read that event first,
 * and the wait never ends. This XIfEvent waits while the answer can come (0.5 s), then answers
 * NoExpose. Mono reaches it through a dllmap of libX11 in the MONO_CFG_DIR that the launcher
 * project makes; every other X call goes on to libX11.
 * Build: gcc -shared -fPIC -o x11events.so x11events.c -l:libX11.so.6 */
#include <poll.h>

typedef struct _XDisplay Display;
typedef union { int type; long pad[24]; } XEvent;
typedef int (*Predicate)(Display *, XEvent *, char *);

int XCheckIfEvent(Display *display, XEvent *event, Predicate predicate, char *arg);
int XConnectionNumber(Display *display);

#define NoExpose 14

int XIfEvent(Display *display, XEvent *event, Predicate predicate, char *arg)
{
    struct pollfd fd = { XConnectionNumber(display), POLLIN, 0 };
    int i;

    for (i = 0; i < 50; i++) {
        if (XCheckIfEvent(display, event, predicate, arg))
            return 0;
        poll(&fd, 1, 10);
    }
    event->type = NoExpose;
    return 0;
}
