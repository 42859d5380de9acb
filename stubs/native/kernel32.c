/* Stands in for kernel32.dll: the Toolhelp32 process snapshot (pid and parent pid of each process, read from /proc). */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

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
