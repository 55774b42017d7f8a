/*
 * Stand-in for the Windows user32 library, for Mono on Linux, which has none: built as
 * libuser32.so, it is loaded for user32.dll when this folder is on LD_LIBRARY_PATH. It keeps a
 * small desktop of its own: windows with titles, the one in front, minimized or not, and the
 * registered event hooks, which hear every change of the window in front. It holds only the
 * functions that JUMPER calls, plus OpenTestWindow for tests, which opens a window and brings it
 * to the front as another program would.
 */
#include <stdint.h>
#include <stdlib.h>

typedef uint16_t WCHAR;
typedef void (*WinEventProc)(void *hook, uint32_t event, void *hwnd, int32_t object, int32_t child, uint32_t thread, uint32_t time);

#define EVENT_SYSTEM_FOREGROUND 3
#define SW_MINIMIZE 6
#define SW_RESTORE 9
#define MAX 256

static struct { WCHAR *title; int iconic; } windows[MAX];
static int count;
static struct { WinEventProc proc; uint32_t min, max; } hooks[MAX];
static int hooked;
static intptr_t front;

/* Handles are the window's place in the desktop plus one, so no window is null. */
int IsWindow(intptr_t hwnd) { return hwnd > 0 && hwnd <= count; }

int IsIconic(intptr_t hwnd) { return IsWindow(hwnd) && windows[hwnd - 1].iconic; }

int GetWindowTextW(intptr_t hwnd, WCHAR *text, int size) {
    int n = 0;
    if (!IsWindow(hwnd) || size < 1) return 0;
    for (const WCHAR *t = windows[hwnd - 1].title; t[n] && n < size - 1; n++) text[n] = t[n];
    text[n] = 0;
    return n;
}

int ShowWindow(intptr_t hwnd, int command) {
    if (!IsWindow(hwnd)) return 0;
    if (command == SW_MINIMIZE) windows[hwnd - 1].iconic = 1;
    else if (command == SW_RESTORE) windows[hwnd - 1].iconic = 0;
    return 1;
}

intptr_t GetForegroundWindow(void) { return front; }

int SetForegroundWindow(intptr_t hwnd) {
    if (!IsWindow(hwnd)) return 0;
    front = hwnd;
    for (int i = 0; i < hooked; i++)
        if (hooks[i].proc && hooks[i].min <= EVENT_SYSTEM_FOREGROUND && EVENT_SYSTEM_FOREGROUND <= hooks[i].max)
            hooks[i].proc((void *)(intptr_t)(i + 1), EVENT_SYSTEM_FOREGROUND, (void *)hwnd, 0, 0, 0, 0);
    return 1;
}

intptr_t SetWinEventHook(uint32_t min, uint32_t max, void *module, WinEventProc proc, uint32_t process, uint32_t thread, uint32_t flags) {
    if (hooked == MAX) return 0;
    hooks[hooked].proc = proc;
    hooks[hooked].min = min;
    hooks[hooked].max = max;
    return ++hooked;
}

int UnhookWinEvent(intptr_t hook) {
    if (hook < 1 || hook > hooked || !hooks[hook - 1].proc) return 0;
    hooks[hook - 1].proc = NULL;
    return 1;
}

intptr_t OpenTestWindow(const WCHAR *title) {
    int n = 0;
    if (count == MAX) return 0;
    while (title[n]) n++;
    WCHAR *copy = calloc(n + 1, sizeof(WCHAR));
    for (int i = 0; i < n; i++) copy[i] = title[i];
    windows[count].title = copy;
    windows[count].iconic = 0;
    SetForegroundWindow(++count);
    return count;
}
