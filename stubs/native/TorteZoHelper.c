/* Stands in for TorteZoHelper.dll, the native update engine: signature checks, the RTME download, the auto-update
   state and the selected channel, served from the local update catalogue folder named by OBROTRO_UPDATE_CATALOGUE.
   A file counts as signed when its SHA-256 is listed in <catalogue>/signed.txt (lines as sha256sum writes them).
   The state, the channel and the silent-update flag are read from the registry values the programs write. */
#define _GNU_SOURCE
#include <stdint.h>
#include <sys/stat.h>
#include "monoreg.h"

#define COMMANDLINE_POLICY "Software/Obrotro/ICA Client/AutoUpdate/Commandline Policy"
#define USER_POLICY "Software/Obrotro/ICA Client/AutoUpdate/User Policy"

static const uint32_t K[64] = {
    0x428a2f98,0x71374491,0xb5c0fbcf,0xe9b5dba5,0x3956c25b,0x59f111f1,0x923f82a4,0xab1c5ed5,0xd807aa98,0x12835b01,
    0x243185be,0x550c7dc3,0x72be5d74,0x80deb1fe,0x9bdc06a7,0xc19bf174,0xe49b69c1,0xefbe4786,0x0fc19dc6,0x240ca1cc,
    0x2de92c6f,0x4a7484aa,0x5cb0a9dc,0x76f988da,0x983e5152,0xa831c66d,0xb00327c8,0xbf597fc7,0xc6e00bf3,0xd5a79147,
    0x06ca6351,0x14292967,0x27b70a85,0x2e1b2138,0x4d2c6dfc,0x53380d13,0x650a7354,0x766a0abb,0x81c2c92e,0x92722c85,
    0xa2bfe8a1,0xa81a664b,0xc24b8b70,0xc76c51a3,0xd192e819,0xd6990624,0xf40e3585,0x106aa070,0x19a4c116,0x1e376c08,
    0x2748774c,0x34b0bcb5,0x391c0cb3,0x4ed8aa4a,0x5b9cca4f,0x682e6ff3,0x748f82ee,0x78a5636f,0x84c87814,0x8cc70208,
    0x90befffa,0xa4506ceb,0xbef9a3f7,0xc67178f2};
#define ROR(x, n) (((x) >> (n)) | ((x) << (32 - (n))))

static void block(uint32_t h[8], const unsigned char *p)
{
    uint32_t w[64], a[8], t1, t2;
    int i;
    for (i = 0; i < 16; i++) w[i] = (uint32_t)p[4*i] << 24 | (uint32_t)p[4*i+1] << 16 | (uint32_t)p[4*i+2] << 8 | p[4*i+3];
    for (i = 16; i < 64; i++)
        w[i] = w[i-16] + (ROR(w[i-15], 7) ^ ROR(w[i-15], 18) ^ (w[i-15] >> 3)) + w[i-7] + (ROR(w[i-2], 17) ^ ROR(w[i-2], 19) ^ (w[i-2] >> 10));
    memcpy(a, h, sizeof a);
    for (i = 0; i < 64; i++) {
        t1 = a[7] + (ROR(a[4], 6) ^ ROR(a[4], 11) ^ ROR(a[4], 25)) + ((a[4] & a[5]) ^ (~a[4] & a[6])) + K[i] + w[i];
        t2 = (ROR(a[0], 2) ^ ROR(a[0], 13) ^ ROR(a[0], 22)) + ((a[0] & a[1]) ^ (a[0] & a[2]) ^ (a[1] & a[2]));
        memmove(a + 1, a, 7 * sizeof(uint32_t));
        a[4] += t1; a[0] = t1 + t2;
    }
    for (i = 0; i < 8; i++) h[i] += a[i];
}

/* Writes the lower-case hex SHA-256 of a file into hex[65]; 0 when the file cannot be read. */
static int sha256_file(const char *path, char hex[65])
{
    uint32_t h[8] = {0x6a09e667,0xbb67ae85,0x3c6ef372,0xa54ff53a,0x510e527f,0x9b05688c,0x1f83d9ab,0x5be0cd19};
    unsigned char buf[64];
    uint64_t bits = 0;
    size_t n;
    int i;
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    while ((n = fread(buf, 1, 64, f)) == 64) { block(h, buf); bits += 512; }
    fclose(f);
    bits += n * 8;
    buf[n++] = 0x80;
    if (n > 56) { memset(buf + n, 0, 64 - n); block(h, buf); n = 0; }
    memset(buf + n, 0, 56 - n);
    for (i = 0; i < 8; i++) buf[56 + i] = (unsigned char)(bits >> (56 - 8 * i));
    block(h, buf);
    for (i = 0; i < 8; i++) sprintf(hex + 8 * i, "%08x", h[i]);
    return 1;
}

/* UTF-16 (CharSet.Unicode) to UTF-8, with '\' turned into '/'. */
static void to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t o = 0;
    for (; s && *s && o + 4 < size; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00); }
        if (c == '\\') c = '/';
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | (c >> 12 & 0x3F)); out[o++] = (char)(0x80 | (c >> 6 & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
}

static int catalogue_file(const char *name, char *out, size_t size)
{
    const char *dir = getenv("OBROTRO_UPDATE_CATALOGUE");
    if (!dir || !*dir) return 0;
    snprintf(out, size, "%s/%s", dir, name);
    return 1;
}

/* A flag value: "true" or a non-zero number. */
static int reg_flag(int machine, const char *key, const char *name)
{
    char v[64];
    return reg_value(machine, key, name, v, sizeof v, NULL) && (strcasecmp(v, "true") == 0 || atoi(v) != 0);
}

int32_t ValidateSignature(const uint16_t *filePath)
{
    char path[4096], list[4096], hex[65], line[8192];
    int32_t found = 0;
    FILE *f;
    to_utf8(filePath, path, sizeof path);
    if (!sha256_file(path, hex) || !catalogue_file("signed.txt", list, sizeof list) || !(f = fopen(list, "r"))) return 0;
    while (!found && fgets(line, sizeof line, f))
        found = strncmp(line, hex, 64) == 0 && (line[64] == ' ' || line[64] == '\n' || line[64] == 0);
    fclose(f);
    return found;
}

/* Copies the catalogue's file of that name into ObrotroReceiver, where the service looks for the msi: beside the
   folder when the silent-update flag (HKCU Software\Obrotro\Receiver\Feature SilentAutoUpdate) is on, else inside it. */
int32_t DownloadRTME(const uint16_t *folderPath, const uint16_t *rtmeMsiPath)
{
    char folder[4096], msi[4096], src[4096], dst[8192], buf[65536];
    const char *name;
    FILE *in, *out;
    size_t n;
    to_utf8(folderPath, folder, sizeof folder);
    to_utf8(rtmeMsiPath, msi, sizeof msi);
    name = strrchr(msi, '/') ? strrchr(msi, '/') + 1 : msi;
    if (!*name || !catalogue_file(name, src, sizeof src) || !(in = fopen(src, "rb"))) return 0;
    if (reg_flag(0, "Software/Obrotro/Receiver/Feature", "SilentAutoUpdate") && strrchr(folder, '/')) *strrchr(folder, '/') = 0;
    snprintf(dst, sizeof dst, "%s/ObrotroReceiver", folder);
    mkdir(dst, 0755);
    snprintf(dst, sizeof dst, "%s/ObrotroReceiver/%s", folder, name);
    if (!(out = fopen(dst, "wb"))) { fclose(in); return 0; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0;
}

/* AUTOUPDATE_STATE from the policy the programs write: the admin's command line (TorteZo /autoupdatecheck=...: HKLM
   Commandline Policy Enable) wins, else the user's choice (HKCU User Policy Enable) unless the user handed it to the
   admin (UseAdmin = True). Enable = false gives AUTOUPDATE_DISABLED (5), anything else Platform_Default (1). */
int32_t GetAutoUpdateState(void *policyInfo)
{
    char v[64];
    int found = reg_value(1, COMMANDLINE_POLICY, "Enable", v, sizeof v, NULL);
    if (!found && !reg_flag(0, USER_POLICY, "UseAdmin")) found = reg_value(0, USER_POLICY, "Enable", v, sizeof v, NULL);
    return found && strcasecmp(v, "false") == 0 ? 5 : 1;
}

/* "LTSR" when the admin's command line chose that stream (/autoupdatestream=ltsr: LTSROnly = true), else "Current". */
const char *GetSelectedUpdaterChannel(void)
{
    return reg_flag(1, COMMANDLINE_POLICY, "LTSROnly") ? "LTSR" : "Current";
}
