/* Stands in for kernel32.dll: the Toolhelp32 process snapshot (pid and parent pid of each process, read from /proc)
   and the private-profile (INI file) calls: GetPrivateProfileInt/String and WritePrivateProfileString, on UTF-16
   arguments (CharSet.Unicode); '\\' in the file path becomes '/'. For SelfService: named events (CreateEvent,
   SetEvent; a named event that is set is the file $TMPDIR/kernel32-events/<name>, so other processes can see it),
   and a process's image path (OpenProcess, QueryFullProcessImageName: /proc/<pid>/exe). CloseHandle frees what
   these return. GetDriveType for the launcher (no drive letters here). */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/stat.h>

typedef struct
{
    uint32_t dwSize, cntUsage, th32ProcessID;
    uintptr_t th32DefaultHeapID;
    uint32_t th32ModuleID, cntThreads, th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[1];
} PROCESSENTRY32;

typedef struct { int count, next; uint32_t pid[65536], ppid[65536]; } Snapshot;

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t processId)
{
    Snapshot *s = calloc(1, sizeof(Snapshot));
    DIR *d = opendir("/proc");
    struct dirent *e;
    char path[64];
    while (d && (e = readdir(d)) && s->count < 65536) {
        unsigned pid, ppid;
        FILE *f;
        if (!atoi(e->d_name)) continue;
        snprintf(path, sizeof path, "/proc/%s/stat", e->d_name);
        if (!(f = fopen(path, "r"))) continue;
        /* the command name in parentheses may hold spaces: the fields after it follow the last ')' */
        if (fscanf(f, "%u", &pid) == 1 && fscanf(f, "%*[^)]) %*c %u", &ppid) == 1) {
            s->pid[s->count] = pid; s->ppid[s->count++] = ppid;
        }
        fclose(f);
    }
    if (d) closedir(d);
    return s;
}

static int32_t fill(Snapshot *s, PROCESSENTRY32 *e)
{
    if (!s || s->next >= s->count) return 0;
    e->th32ProcessID = s->pid[s->next];
    e->th32ParentProcessID = s->ppid[s->next++];
    memset(e->szExeFile, 0, 2);
    return 1;
}

int32_t Process32First(Snapshot *s, PROCESSENTRY32 *e) { if (s) s->next = 0; return fill(s, e); }

int32_t Process32Next(Snapshot *s, PROCESSENTRY32 *e) { return fill(s, e); }

/* UTF-16 to UTF-8; path != 0 turns '\' into '/'. */
static void to_utf8(const uint16_t *s, char *out, size_t size, int path)
{
    size_t o = 0;
    for (; s && *s && o + 4 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00); }
        if (path && c == '\\') c = '/';
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | (c >> 12 & 0x3F)); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
}

static char *trim(char *s)
{
    char *e;
    while (*s == ' ' || *s == '\t') s++;
    e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n')) *--e = 0;
    return s;
}

/* Finds key in [section] of the file: copies its value into value[size] and returns 1, else 0. */
static int ini_read(const char *file, const char *section, const char *key, char *value, size_t size)
{
    char line[4096], *l, *eq;
    int in = 0;
    FILE *f = fopen(file, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        l = trim(line);
        if (*l == '[') {
            char *end = strchr(l, ']');
            if (end) *end = 0;
            in = !strcasecmp(trim(l + 1), section);
        } else if (in && (eq = strchr(l, '='))) {
            *eq = 0;
            if (!strcasecmp(trim(l), key)) {
                snprintf(value, size, "%s", trim(eq + 1));
                fclose(f);
                return 1;
            }
        }
    }
    fclose(f);
    return 0;
}

uint32_t GetPrivateProfileString(const uint16_t *app, const uint16_t *key, const uint16_t *def, uint16_t *ret, uint32_t size, const uint16_t *file)
{
    char a[256], k[256], path[4096], value[4096];
    uint32_t n = 0;
    unsigned char *v = (unsigned char *)value;
    to_utf8(app, a, sizeof a, 0); to_utf8(key, k, sizeof k, 0); to_utf8(file, path, sizeof path, 1);
    if (!ini_read(path, a, k, value, sizeof value)) to_utf8(def, value, sizeof value, 0);
    if (!size) return 0;
    /* UTF-8 back to UTF-16 (characters of the basic plane), cut to size - 1 */
    while (*v && n + 1 < size) {
        uint32_t c = *v++;
        if (c >= 0xE0 && v[0] && v[1]) { c = (c & 0x0F) << 12 | (v[0] & 0x3F) << 6 | (v[1] & 0x3F); v += 2; }
        else if (c >= 0xC0 && v[0]) { c = (c & 0x1F) << 6 | (v[0] & 0x3F); v++; }
        ret[n++] = (uint16_t)c;
    }
    ret[n] = 0;
    return n;
}

uint32_t GetPrivateProfileInt(const uint16_t *app, const uint16_t *key, int32_t def, const uint16_t *file)
{
    char a[256], k[256], path[4096], value[4096];
    to_utf8(app, a, sizeof a, 0); to_utf8(key, k, sizeof k, 0); to_utf8(file, path, sizeof path, 1);
    return ini_read(path, a, k, value, sizeof value) ? (uint32_t)strtol(value, NULL, 0) : (uint32_t)def;
}

/* Sets key=value in [section], adding the section or key when missing; the file is created, its folder is not. */
int32_t WritePrivateProfileString(const uint16_t *app, const uint16_t *key, const uint16_t *str, const uint16_t *file)
{
    char a[256], k[256], v[4096], path[4096], line[4096], copy[4096], *l, *eq;
    char *out = NULL;
    size_t len = 0;
    int in = 0, done = 0;
    FILE *f, *mem = open_memstream(&out, &len);
    to_utf8(app, a, sizeof a, 0); to_utf8(key, k, sizeof k, 0); to_utf8(str, v, sizeof v, 0); to_utf8(file, path, sizeof path, 1);
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            snprintf(copy, sizeof copy, "%s", line);
            l = trim(copy);
            if (*l == '[') {
                char *end = strchr(l, ']');
                if (in && !done) { fprintf(mem, "%s=%s\n", k, v); done = 1; }
                if (end) *end = 0;
                in = !strcasecmp(trim(l + 1), a);
            } else if (in && !done && (eq = strchr(l, '='))) {
                *eq = 0;
                if (!strcasecmp(trim(l), k)) { fprintf(mem, "%s=%s\n", k, v); done = 1; continue; }
            }
            fputs(line, mem);
            if (line[strlen(line) - 1] != '\n') fputc('\n', mem);
        }
        fclose(f);
    }
    if (!done) {
        if (!in) fprintf(mem, "[%s]\n", a);
        fprintf(mem, "%s=%s\n", k, v);
    }
    fclose(mem);
    if (!(f = fopen(path, "w"))) { free(out); return 0; }
    fwrite(out, 1, len, f);
    fclose(f);
    free(out);
    return 1;
}

typedef struct { uint32_t magic; int manual, set; char name[512]; } Event;
typedef struct { uint32_t magic; int pid; } ProcessHandle;
#define EVENT_MAGIC 0x45564e54u
#define PROCESS_MAGIC 0x50524f43u

int32_t SetEvent(Event *e);

static void event_path(const char *name, char *path, size_t size)
{
    const char *tmp = getenv("TMPDIR");
    char safe[512];
    size_t i;
    for (i = 0; name[i] && i < sizeof safe - 1; i++)
        safe[i] = (name[i] == '\\' || name[i] == '/') ? '_' : name[i];
    safe[i] = 0;
    snprintf(path, size, "%s/kernel32-events/%s", tmp && *tmp ? tmp : "/tmp", safe);
}

void *CreateEventW(void *attributes, int32_t manualReset, int32_t initialState, const uint16_t *name)
{
    Event *e = calloc(1, sizeof(Event));
    (void)attributes;
    e->magic = EVENT_MAGIC;
    e->manual = manualReset;
    if (name)
        to_utf8(name, e->name, sizeof e->name, 0);
    if (initialState)
        SetEvent(e);
    return e;
}

int32_t SetEvent(Event *e)
{
    char path[1100], dir[1100];
    FILE *f;
    if (!e || e->magic != EVENT_MAGIC)
        return 0;
    e->set = 1;
    if (!e->name[0])
        return 1;
    event_path(e->name, path, sizeof path);
    snprintf(dir, sizeof dir, "%s", path);
    *strrchr(dir, '/') = 0;
    mkdir(dir, 0777);
    if (!(f = fopen(path, "w")))
        return 0;
    fclose(f);
    return 1;
}

void *OpenProcess(uint32_t desiredAccess, int32_t inherit, uint32_t pid)
{
    char path[64];
    ProcessHandle *p;
    (void)desiredAccess; (void)inherit;
    snprintf(path, sizeof path, "/proc/%u", pid);
    if (access(path, F_OK) != 0)
        return NULL;
    p = calloc(1, sizeof(ProcessHandle));
    p->magic = PROCESS_MAGIC;
    p->pid = (int)pid;
    return p;
}

int32_t QueryFullProcessImageNameW(ProcessHandle *p, uint32_t flags, uint16_t *name, uint32_t *size)
{
    char path[64], target[4096];
    ssize_t n;
    uint32_t i;
    (void)flags;
    if (!p || p->magic != PROCESS_MAGIC || !size)
        return 0;
    snprintf(path, sizeof path, "/proc/%d/exe", p->pid);
    if ((n = readlink(path, target, sizeof target - 1)) < 0 || (uint32_t)n >= *size)
        return 0;
    for (i = 0; i < (uint32_t)n; i++)
        name[i] = (unsigned char)target[i];
    name[n] = 0;
    *size = (uint32_t)n;
    return 1;
}

int32_t CloseHandle(void *handle)
{
    uint32_t magic = handle ? *(uint32_t *)handle : 0;
    if (magic != EVENT_MAGIC && magic != PROCESS_MAGIC)
        return 0;
    *(uint32_t *)handle = 0;
    free(handle);
    return 1;
}

/* The type of the drive a root path names (021's client-drive fix-up, ANSI): there are no drive letters or
   network drives here, so an existing folder is a fixed drive (3) and anything else has no root (1). */
uint32_t GetDriveType(const char *rootPathName)
{
    DIR *d = rootPathName ? opendir(rootPathName) : NULL;
    if (!d)
        return 1;
    closedir(d);
    return 3;
}
