/* Stands in for user32.dll: the window calls of the launcher and of SelfService. This host has no Windows windows:
   FindWindow and EnumWindows find none (so no window of another process is seen, and nothing is sent to one),
   AllowSetForegroundWindow and SetForegroundWindow have no foreground rule to lift, ExitWindowsEx has no Windows
   session to end. RegisterWindowMessage gives each message name one id in 0xC000..0xFFFF, the same in every process
   (a hash of the name). */
#include <stddef.h>
#include <stdint.h>

typedef int (*EnumWindowsProc)(void *hwnd, intptr_t lParam);

void *FindWindowW(const void *lpClassName, const void *lpWindowName)
{
    (void)lpClassName; (void)lpWindowName;
    return NULL;
}

int AllowSetForegroundWindow(unsigned int dwProcessId)
{
    (void)dwProcessId;
    return 1;
}

int SetForegroundWindow(void *hWnd)
{
    (void)hWnd;
    return 1;
}

int EnumWindows(EnumWindowsProc lpEnumFunc, intptr_t lParam)
{
    (void)lpEnumFunc; (void)lParam;
    return 1;
}

int GetWindowTextW(void *hWnd, uint16_t *lpString, int nMaxCount)
{
    (void)hWnd;
    if (lpString != NULL && nMaxCount > 0)
        lpString[0] = 0;
    return 0;
}

intptr_t SendMessageW(void *hWnd, unsigned int Msg, uintptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)Msg; (void)wParam; (void)lParam;
    return 0;
}

int PostMessageW(void *hWnd, unsigned int Msg, uintptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)Msg; (void)wParam; (void)lParam;
    return 0;
}

unsigned int GetWindowThreadProcessId(void *hWnd, unsigned int *lpdwProcessId)
{
    (void)hWnd;
    if (lpdwProcessId != NULL)
        *lpdwProcessId = 0;
    return 0;
}

unsigned int RegisterWindowMessageW(const uint16_t *lpString)
{
    uint32_t hash = 2166136261u;
    for (; lpString != NULL && *lpString != 0; lpString++)
        hash = (hash ^ *lpString) * 16777619u;
    return 0xC000u + (hash % 0x4000u);
}

int ExitWindowsEx(unsigned int uFlags, unsigned int dwReason)
{
    (void)uFlags; (void)dwReason;
    return 0;
}
