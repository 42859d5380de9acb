/* Stands in for advapi32.dll's registry calls of the launcher's client-drive check (021 Launch.cs): the native
   registry holds no keys here (the client's settings live in Mono's managed registry), so a key is never found
   (ERROR_FILE_NOT_FOUND) and the launcher keeps its defaults. */
#include <stdint.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6

uint32_t RegOpenKeyEx(uintptr_t hKey, const char *subKey, uint32_t options, int32_t samDesired, int32_t *result)
{
    (void)hKey; (void)subKey; (void)options; (void)samDesired;
    *result = 0;
    return ERROR_FILE_NOT_FOUND;
}

uint32_t RegCloseKey(int32_t hKey)
{
    return hKey == 0 ? ERROR_INVALID_HANDLE : ERROR_SUCCESS;
}

/* No key is ever opened, so no value can be read from one. */
int32_t RegQueryValueEx(int32_t hKey, const char *name, int32_t reserved, uint32_t *type, char *data, uint32_t *size)
{
    (void)hKey; (void)name; (void)reserved; (void)type; (void)data; (void)size;
    return ERROR_INVALID_HANDLE;
}

int32_t RegQueryValueExW(int32_t hKey, const uint16_t *name, void *reserved, int32_t *type, uint8_t *data, int32_t *size)
{
    (void)hKey; (void)name; (void)reserved; (void)type; (void)data; (void)size;
    return ERROR_INVALID_HANDLE;
}
