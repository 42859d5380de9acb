/* Stand-in for the workspace browser (ObrotroEnterpriseBrowser), the outside program 004 talks to.
 * It serves the browser's named pipe as Mono's client reaches it (the Unix socket
 * CoreFxPipe_<name> in the temp folder), framed as 4-byte little-endian length + UTF-8 JSON.
 * It answers the client hello and the pre-init request, appends every message it receives and
 * its own command line to the file after --log, and after the handshake sends each line of the
 * file after --send as a browser request. It exits on the Exit message or when the client goes. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/socket.h>
#include <sys/un.h>

#define PIPE_NAME "Galretia-NMH-77D05AFD-4E48-4B77-A681-861374026AC9-0"

static FILE *logFile;

static int readAll(int fd, unsigned char *buf, size_t len)
{
    size_t got = 0;
    while (got < len) {
        ssize_t n = read(fd, buf + got, len - got);
        if (n <= 0) return 0;
        got += (size_t)n;
    }
    return 1;
}

static void sendMessage(int fd, const char *json)
{
    size_t len = strlen(json);
    unsigned char prefix[4] = { len & 0xff, (len >> 8) & 0xff, (len >> 16) & 0xff, (len >> 24) & 0xff };
    write(fd, prefix, 4);
    write(fd, json, len);
}

static void sendRequests(int fd, const char *path)
{
    char line[65536];
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (*line) sendMessage(fd, line);
    }
    fclose(f);
}

int main(int argc, char **argv)
{
    const char *sendPath = NULL, *tmp = getenv("TMPDIR");
    struct sockaddr_un addr = { .sun_family = AF_UNIX };
    for (int i = 1; i < argc; i++) {
        if (!strcmp(argv[i], "--log") && i + 1 < argc) logFile = fopen(argv[++i], "a");
        else if (!strcmp(argv[i], "--send") && i + 1 < argc) sendPath = argv[++i];
    }
    if (logFile) {
        fprintf(logFile, "args:");
        for (int i = 1; i < argc; i++) fprintf(logFile, " %s", argv[i]);
        fprintf(logFile, "\n");
        fflush(logFile);
    }
    snprintf(addr.sun_path, sizeof addr.sun_path, "%s/CoreFxPipe_" PIPE_NAME, tmp && *tmp ? tmp : "/tmp");
    unlink(addr.sun_path);
    int server = socket(AF_UNIX, SOCK_STREAM, 0);
    if (server < 0 || bind(server, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(server, 1) < 0) return 1;
    int client = accept(server, NULL, NULL);
    unsigned char prefix[4];
    while (client >= 0 && readAll(client, prefix, 4)) {
        size_t len = prefix[0] | prefix[1] << 8 | prefix[2] << 16 | (size_t)prefix[3] << 24;
        char *body = malloc(len + 1);
        if (!body || !readAll(client, (unsigned char *)body, len)) break;
        body[len] = 0;
        if (logFile) { fprintf(logFile, "%s\n", body); fflush(logFile); }
        char *id = strstr(body, "\"messageId\":");
        int messageId = id ? atoi(id + 12) : -1;
        free(body);
        if (messageId == 12)
            sendMessage(client, "{\"messageId\":13,\"browserVersion\":{\"majorVersion\":1,\"minorVersion\":0,\"patchVersion\":0}}");
        else if (messageId == 14) {
            sendMessage(client, "{\"messageId\":15,\"appConfigPolicyInfo\":[{\"policyType\":0,\"policyName\":\"clipboardEnabled\",\"defaultValue\":true}]}");
            sendRequests(client, sendPath);
        }
        else if (messageId == 2) break;
    }
    unlink(addr.sun_path);
    return 0;
}
