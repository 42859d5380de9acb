/* Stands in for user32.dll: the window calls of the launcher. This host has no windows of the session engine, so
   FindWindow finds none, and AllowSetForegroundWindow has no foreground rule to lift. */
#include <stddef.h>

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
