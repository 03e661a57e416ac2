/*
 * Stand-in for the few functions of Windows' user32 that the add-in's KeyboardHook calls,
 * built into libuser32.so for Mono's [DllImport("user32.dll")] on Linux. Its other side is the
 * keyboard: the stand-in Office presses and releases keys (running the installed hook
 * procedures as Windows would), sets the focused window's class, holds Shift/Ctrl/Alt, and
 * takes the characters posted with WM_CHAR. Not Windows: one thread, one focused window.
 */
#include <stdint.h>
#include <string.h>

typedef intptr_t (*HookProc)(int code, uintptr_t wParam, intptr_t lParam);

#define MAX_HOOKS 16
#define FOCUS ((intptr_t)0x1000)
#define WM_CHAR 0x0102

static HookProc hooks[MAX_HOOKS];   /* hooks[0] is the newest, called first */
static int hook_count;
static uint16_t focus_class[256];
static unsigned char key_down[256];
static uint16_t posted[1024];
static int posted_count;

/* ---- user32, as the add-in calls it ---- */

intptr_t SetWindowsHookExW(int id, HookProc proc, intptr_t module, int thread)
{
    (void)id; (void)module; (void)thread;
    if (hook_count == MAX_HOOKS || proc == 0) return 0;
    memmove(hooks + 1, hooks, sizeof(hooks[0]) * hook_count);
    hooks[0] = proc;
    hook_count++;
    return (intptr_t)proc;
}

int UnhookWindowsHookEx(intptr_t hook)
{
    for (int i = 0; i < hook_count; i++)
        if ((intptr_t)hooks[i] == hook) {
            memmove(hooks + i, hooks + i + 1, sizeof(hooks[0]) * (hook_count - i - 1));
            hook_count--;
            return 1;
        }
    return 0;
}

/* Hands the key to the hook installed before the given one; 0 when none is left. */
intptr_t CallNextHookEx(intptr_t hook, int code, uintptr_t wParam, intptr_t lParam)
{
    for (int i = 0; i + 1 < hook_count; i++)
        if ((intptr_t)hooks[i] == hook) return hooks[i + 1](code, wParam, lParam);
    return 0;
}

short GetKeyState(int vk)
{
    return (short)(vk >= 0 && vk < 256 && key_down[vk] ? 0x8000 : 0);
}

intptr_t GetFocus(void)
{
    return FOCUS;
}

int GetClassNameW(intptr_t window, uint16_t *name, int max)
{
    int n = 0;
    if (window != FOCUS || max <= 0) return 0;
    while (focus_class[n] && n < max - 1) { name[n] = focus_class[n]; n++; }
    name[n] = 0;
    return n;
}

int PostMessageW(intptr_t window, unsigned msg, uintptr_t wParam, intptr_t lParam)
{
    (void)lParam;
    if (window != FOCUS || msg != WM_CHAR || posted_count == 1024) return 0;
    posted[posted_count++] = (uint16_t)wParam;
    return 1;
}

/* ---- the keyboard, as the stand-in Office drives it ---- */

void StandInFocusClass(const uint16_t *name)
{
    int n = 0;
    while (name[n] && n < 255) { focus_class[n] = name[n]; n++; }
    focus_class[n] = 0;
}

void StandInHold(int vk, int down)
{
    if (vk >= 0 && vk < 256) key_down[vk] = (unsigned char)(down != 0);
}

/* Presses (down != 0) or releases a key; returns 1 when a hook swallowed it. */
int StandInKey(int vk, int down)
{
    intptr_t lParam = 1 | (down ? 0 : (intptr_t)0xC0000000u);
    StandInHold(vk, down);
    return hook_count > 0 && hooks[0](0, (uintptr_t)vk, lParam) != 0;
}

/* Takes the next UTF-16 unit posted with WM_CHAR, or -1. */
int StandInTakeChar(void)
{
    if (posted_count == 0) return -1;
    int unit = posted[0];
    memmove(posted, posted + 1, sizeof(posted[0]) * --posted_count);
    return unit;
}
