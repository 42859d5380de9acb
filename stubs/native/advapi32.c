/* Stands in for advapi32.dll's registry calls of the launcher's client-drive check (021 Launch.cs): keys and values are
   read from Mono's registry files (monoreg.h), HKLM (0x80000002) and HKCU (0x80000001) alike, so the launcher sees
   what an admin sets there. A key that is not there is ERROR_FILE_NOT_FOUND, as is a value that is not. An opened key
   is a slot of its path; a DWORD value is given as REG_DWORD, any other as REG_SZ. */
#define _GNU_SOURCE
#include <stdint.h>
#include <sys/stat.h>
#include "monoreg.h"

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define KEYS 64

static struct { int machine; char path[1024]; } keys[KEYS];
static unsigned next;

uint32_t RegOpenKeyEx(uintptr_t hKey, const char *subKey, uint32_t options, int32_t samDesired, uintptr_t *result)
{
    char dir[4096];
    struct stat st;
    unsigned slot;
    (void)options; (void)samDesired;
    *result = 0;
    reg_key_path(hKey == 0x80000002u, subKey, dir, sizeof dir);
    if ((hKey != 0x80000002u && hKey != 0x80000001u) || stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) return ERROR_FILE_NOT_FOUND;
    slot = __sync_fetch_and_add(&next, 1) % KEYS;
    keys[slot].machine = hKey == 0x80000002u;
    snprintf(keys[slot].path, sizeof keys[slot].path, "%s", subKey);
    *result = (uintptr_t)slot + 1;
    return ERROR_SUCCESS;
}

uint32_t RegCloseKey(uintptr_t hKey)
{
    return hKey == 0 ? ERROR_INVALID_HANDLE : ERROR_SUCCESS;
}

/* The value's data as the caller's form wants it: a DWORD as 4 bytes, else the text (wide: UTF-16, ASCII only). */
static int32_t query(uintptr_t hKey, const char *name, uint32_t *type, uint8_t *data, uint32_t *size, int wide)
{
    char v[4096];
    int dword;
    uint32_t n, i;
    if (hKey < 1 || hKey > KEYS) return ERROR_INVALID_HANDLE;
    if (!reg_value(keys[hKey - 1].machine, keys[hKey - 1].path, name, v, sizeof v, &dword)) return ERROR_FILE_NOT_FOUND;
    n = dword ? 4 : (uint32_t)(strlen(v) + 1) * (wide ? 2 : 1);
    if (type) *type = dword ? 4 : 1;
    if (*size < n) { *size = n; return ERROR_MORE_DATA; }
    if (dword) { uint32_t d = (uint32_t)strtoul(v, NULL, 10); memcpy(data, &d, 4); }
    else for (i = 0; i <= strlen(v); i++) { if (wide) { data[2 * i] = (uint8_t)v[i]; data[2 * i + 1] = 0; } else data[i] = (uint8_t)v[i]; }
    *size = n;
    return ERROR_SUCCESS;
}

int32_t RegQueryValueEx(uintptr_t hKey, const char *name, int32_t reserved, uint32_t *type, char *data, uint32_t *size)
{
    (void)reserved;
    return query(hKey, name, type, (uint8_t *)data, size, 0);
}

int32_t RegQueryValueExW(uintptr_t hKey, const uint16_t *name, void *reserved, int32_t *type, uint8_t *data, int32_t *size)
{
    char n[512];
    size_t i;
    (void)reserved;
    for (i = 0; name && name[i] && i + 1 < sizeof n; i++) n[i] = (char)name[i];
    n[i] = 0;
    return query(hKey, n, (uint32_t *)type, data, (uint32_t *)size, 1);
}
