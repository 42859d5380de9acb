/* Mono's registry files, read by the native stand-ins (included by each, not built on its own). Mono keeps each key
   as a folder of lower-case names holding values.xml: HKLM under $MONO_REGISTRY_PATH (else /etc/mono/registry)
   /LocalMachine, HKCU under $HOME/.mono/registry/CurrentUser. A key's parts are separated by '/' or '\'. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Writes the key's folder into path. */
static void reg_key_path(int machine, const char *key, char *path, size_t size)
{
    const char *root = getenv(machine ? "MONO_REGISTRY_PATH" : "HOME");
    size_t start;
    char *p;
    if (machine) snprintf(path, size, "%s/LocalMachine/", root && *root ? root : "/etc/mono/registry");
    else snprintf(path, size, "%s/.mono/registry/CurrentUser/", root ? root : "");
    start = strlen(path);
    snprintf(path + start, size - start, "%s", key);
    for (p = path + start; *p; p++) *p = *p == '\\' ? '/' : (char)tolower((unsigned char)*p);
}

/* Copies a registry value's text (a string, or a DWORD's number) into out; 0 when there is none. *dword, when
   given, says whether the value is a DWORD. */
static int reg_value(int machine, const char *key, const char *name, char *out, size_t size, int *dword)
{
    char path[4096], xml[65536], pattern[512], *p, *end, *type;
    size_t n;
    FILE *f;
    reg_key_path(machine, key, path, sizeof path - 16);
    strcat(path, "/values.xml");
    if (!(f = fopen(path, "r"))) return 0;
    n = fread(xml, 1, sizeof xml - 1, f);
    fclose(f);
    xml[n] = 0;
    snprintf(pattern, sizeof pattern, "<value name=\"%s\"", name);
    if (!(p = strcasestr(xml, pattern)) || !(end = strchr(p, '>'))) return 0;
    if (dword) *dword = (type = strstr(p, "type=\"int\"")) && type < end;
    if (!(end = strchr(p = end + 1, '<')) || (size_t)(end - p) >= size) return 0;
    memcpy(out, p, end - p);
    out[end - p] = 0;
    return 1;
}
