/* Stand-in for Windows' user32.dll, so that MinoMex's DllImports run under Mono on X11.
 * Only the functions the program calls. A window handle is an X window id, the class name
 * is the WM_CLASS class, the window text is WM_NAME, the foreground window is the input focus,
 * flashing sets the urgency hint, and keybd_event fakes keys through XTest. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/keysym.h>
#include <X11/extensions/XTest.h>
#include <stdint.h>
#include <string.h>
#include <strings.h>

typedef uintptr_t HWND;
typedef struct { int x, y; } POINT;
typedef struct { unsigned cbSize; HWND hwnd; unsigned dwFlags, uCount, dwTimeout; } FLASHWINFO;

#define WM_GETTEXT 0x0D
#define KEYEVENTF_KEYUP 2

static Display *dpy;
static XErrorHandler others;

/* A window that is gone answers nothing; errors on Mono's own connection go to Mono's handler. */
static int ignore_error(Display *d, XErrorEvent *e) { return d == dpy || !others ? 0 : others(d, e); }

static Display *display(void)
{
    if (!dpy) {
        others = XSetErrorHandler(ignore_error);
        dpy = XOpenDisplay(NULL);
    }
    return dpy;
}

static Window parent_of(Window w)
{
    Window root = 0, parent = 0, *children = NULL;
    unsigned n;
    if (!w || !XQueryTree(display(), w, &root, &parent, &children, &n)) return 0;
    if (children) XFree(children);
    return parent == root ? 0 : parent;
}

static Window top_level(Window w)
{
    Window parent;
    while ((parent = parent_of(w))) w = parent;
    return w;
}

static int copy_text(const char *text, char *buffer, int size)
{
    int n = text ? (int)strlen(text) : 0;
    if (size <= 0) return 0;
    if (n >= size) n = size - 1;
    memcpy(buffer, text ? text : "", n);
    buffer[n] = 0;
    return n;
}

/* The top-level window at that point of the screen, 0 if none. */
HWND WindowFromPoint(POINT p)
{
    Window root = DefaultRootWindow(display()), child = 0;
    int x, y;
    XTranslateCoordinates(dpy, root, root, p.x, p.y, &x, &y, &child);
    return child;
}

int GetClassName(HWND w, char *buffer, int size)
{
    XClassHint hint = { NULL, NULL };
    int n = 0;
    if (w && XGetClassHint(display(), w, &hint)) n = copy_text(hint.res_class, buffer, size);
    if (hint.res_name) XFree(hint.res_name);
    if (hint.res_class) XFree(hint.res_class);
    return n;
}

int GetWindowText(HWND w, char *buffer, int size)
{
    char *name = NULL;
    int n;
    if (w) XFetchName(display(), w, &name);
    n = copy_text(name, buffer, size);
    if (name) XFree(name);
    return n;
}

HWND GetParent(HWND w)
{
    return parent_of(w);
}

/* The first child of parent (0: the root) after childAfter whose class matches, case-insensitively. */
HWND FindWindowEx(HWND parent, HWND childAfter, const char *className, const char *title)
{
    Window root, up, *children = NULL, found = 0;
    unsigned n, i = 0;
    char name[256];
    Display *d = display();
    if (!XQueryTree(d, parent ? parent : DefaultRootWindow(d), &root, &up, &children, &n)) return 0;
    if (childAfter)
        while (i < n && children[i++] != childAfter) ;
    for (; i < n && !found; i++)
        if (GetClassName(children[i], name, sizeof name) && !strcasecmp(name, className)) found = children[i];
    if (children) XFree(children);
    return found;
}

intptr_t SendMessage(HWND w, int msg, intptr_t wParam, char *lParam)
{
    return msg == WM_GETTEXT ? GetWindowText(w, lParam, (int)wParam) : 0;
}

int SetForegroundWindow(HWND w)
{
    XRaiseWindow(display(), w);
    XSetInputFocus(dpy, w, RevertToParent, CurrentTime);
    XFlush(dpy);
    return 1;
}

HWND GetForegroundWindow(void)
{
    Window focus = 0;
    int revert;
    XGetInputFocus(display(), &focus, &revert);
    return focus == None || focus == PointerRoot ? 0 : focus;
}

int FlashWindowEx(FLASHWINFO *info)
{
    Window w = top_level(info->hwnd);
    XWMHints *hints = XGetWMHints(display(), w);
    XWMHints empty = { 0 };
    XWMHints *set = hints ? hints : &empty;
    int was = (set->flags & XUrgencyHint) != 0;
    if (info->dwFlags) set->flags |= XUrgencyHint;
    else set->flags &= ~XUrgencyHint;
    XSetWMHints(dpy, w, set);
    XFlush(dpy);
    if (hints) XFree(hints);
    return was;
}

/* Virtual keys: letters and digits are their ASCII codes; 0x10 Shift, 0x11 Ctrl, 0x12 Alt. */
void keybd_event(unsigned char vk, unsigned char scan, unsigned flags, uintptr_t extra)
{
    KeySym sym = vk == 0x10 ? XK_Shift_L : vk == 0x11 ? XK_Control_L : vk == 0x12 ? XK_Alt_L
               : (vk >= 'A' && vk <= 'Z') ? XK_a + (vk - 'A') : vk;
    KeyCode code = XKeysymToKeycode(display(), sym);
    if (!code) return;
    XTestFakeKeyEvent(dpy, code, !(flags & KEYEVENTF_KEYUP), CurrentTime);
    XFlush(dpy);
}
