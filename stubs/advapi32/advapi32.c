/*
 * Stand-in of the advapi32 calls that the product P/Invokes on Windows:
 *  - the Credential Manager (CredReadW, CredWriteW, CredDeleteW, CredEnumerateW, CredFree): each generic credential is a
 *    file under <VSR_WINDOWS_ROOT>/credman, named by the hex of its lower-cased target name;
 *  - LogonUserW: accepts the user/password pairs listed in <VSR_WINDOWS_ROOT>/users, one "DOMAIN\user:password" or
 *    "user:password" a line, which may go on with ":SID:groupSID,..." (a plain stand-in of Windows sign-in);
 *  - CloseHandle of kernel32, which releases the token that LogonUserW hands out.
 * Strings are UTF-16 (LPCWSTR) as on Windows; errors are returned through errno, which .NET reads as the last error.
 * Built by the build as Advapi32.dll.so and advapi32.dll.so, and as kernel32.dll.so, next to each program.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_PARAMETER 87
#define ERROR_LOGON_FAILURE 1326

typedef uint16_t WCHAR;
typedef struct { uint32_t dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct {
    uint32_t Flags;
    uint32_t Type;
    WCHAR *TargetName;
    WCHAR *Comment;
    FILETIME LastWritten;
    uint32_t CredentialBlobSize;
    uint8_t *CredentialBlob;
    uint32_t Persist;
    uint32_t AttributeCount;
    void *Attributes;
    WCHAR *TargetAlias;
    WCHAR *UserName;
} CREDENTIALW;

/* a stored credential: type, time, target, user and blob */
typedef struct {
    uint32_t type;
    uint64_t written;
    size_t target_len, user_len, blob_len; /* lengths in WCHARs / bytes */
    WCHAR *target, *user;
    uint8_t *blob;
} STORED;

static size_t wlen(const WCHAR *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }

static WCHAR wlower(WCHAR c) { return (c >= 'A' && c <= 'Z') ? c + 32 : c; }

static int folder(char *out, size_t size, const char *part)
{
    const char *root = getenv("VSR_WINDOWS_ROOT");
    char base[4096];
    if (root && *root) snprintf(base, sizeof base, "%s", root);
    else snprintf(base, sizeof base, "%s/.vsr-windows", getenv("HOME") ? getenv("HOME") : ".");
    mkdir(base, 0700);
    snprintf(out, size, "%s/%s", base, part);
    if (*part) mkdir(out, 0700);
    return 0;
}

static void cred_path(char *out, size_t size, const WCHAR *target)
{
    char dir[4096];
    size_t n = wlen(target), i, p;
    folder(dir, sizeof dir, "credman");
    p = (size_t)snprintf(out, size, "%s/", dir);
    for (i = 0; i < n && p + 5 < size; i++)
        p += (size_t)snprintf(out + p, size - p, "%04x", wlower(target[i]));
}

static uint64_t now_filetime(void)
{
    return ((uint64_t)time(NULL) + 11644473600ULL) * 10000000ULL;
}

static int load(const char *path, STORED *s)
{
    FILE *f = fopen(path, "rb");
    uint64_t lens[3];
    if (!f) return 0;
    memset(s, 0, sizeof *s);
    if (fread(&s->type, 4, 1, f) != 1 || fread(&s->written, 8, 1, f) != 1 || fread(lens, 8, 3, f) != 3) { fclose(f); return 0; }
    s->target_len = lens[0]; s->user_len = lens[1]; s->blob_len = lens[2];
    s->target = calloc(s->target_len + 1, sizeof(WCHAR));
    s->user = calloc(s->user_len + 1, sizeof(WCHAR));
    s->blob = malloc(s->blob_len + 1);
    if (fread(s->target, sizeof(WCHAR), s->target_len, f) != s->target_len
        || fread(s->user, sizeof(WCHAR), s->user_len, f) != s->user_len
        || fread(s->blob, 1, s->blob_len, f) != s->blob_len) { fclose(f); return 0; }
    fclose(f);
    return 1;
}

static void release(STORED *s) { free(s->target); free(s->user); free(s->blob); }

static size_t block_size(const STORED *s)
{
    return sizeof(CREDENTIALW) + (s->target_len + 1 + s->user_len + 1) * sizeof(WCHAR) + s->blob_len;
}

/* fills a CREDENTIALW and its strings at mem; returns the bytes used */
static size_t to_block(const STORED *s, uint8_t *mem)
{
    CREDENTIALW *c = (CREDENTIALW *)mem;
    uint8_t *p = mem + sizeof(CREDENTIALW);
    memset(c, 0, sizeof *c);
    c->Type = s->type;
    c->Persist = 2;
    c->LastWritten.dwLowDateTime = (uint32_t)s->written;
    c->LastWritten.dwHighDateTime = (uint32_t)(s->written >> 32);
    c->TargetName = (WCHAR *)p; memcpy(p, s->target, (s->target_len + 1) * sizeof(WCHAR)); p += (s->target_len + 1) * sizeof(WCHAR);
    c->UserName = (WCHAR *)p; memcpy(p, s->user, (s->user_len + 1) * sizeof(WCHAR)); p += (s->user_len + 1) * sizeof(WCHAR);
    c->CredentialBlobSize = (uint32_t)s->blob_len;
    c->CredentialBlob = s->blob_len ? p : NULL;
    memcpy(p, s->blob, s->blob_len); p += s->blob_len;
    return (size_t)(p - mem);
}

int CredReadW(const WCHAR *target, uint32_t type, uint32_t flags, CREDENTIALW **credential)
{
    char path[8192];
    STORED s;
    (void)flags;
    if (!target || !credential) { errno = ERROR_INVALID_PARAMETER; return 0; }
    cred_path(path, sizeof path, target);
    if (!load(path, &s) || s.type != type) { errno = ERROR_NOT_FOUND; return 0; }
    *credential = malloc(block_size(&s));
    to_block(&s, (uint8_t *)*credential);
    release(&s);
    return 1;
}

int CredWriteW(const CREDENTIALW *c, uint32_t flags)
{
    char path[8192], tmp[8300];
    uint64_t written = now_filetime(), lens[3];
    FILE *f;
    (void)flags;
    if (!c || !c->TargetName) { errno = ERROR_INVALID_PARAMETER; return 0; }
    lens[0] = wlen(c->TargetName); lens[1] = wlen(c->UserName); lens[2] = c->CredentialBlobSize;
    cred_path(path, sizeof path, c->TargetName);
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    f = fopen(tmp, "wb");
    if (!f) { errno = ERROR_INVALID_PARAMETER; return 0; }
    fwrite(&c->Type, 4, 1, f);
    fwrite(&written, 8, 1, f);
    fwrite(lens, 8, 3, f);
    fwrite(c->TargetName, sizeof(WCHAR), lens[0], f);
    if (lens[1]) fwrite(c->UserName, sizeof(WCHAR), lens[1], f);
    if (lens[2]) fwrite(c->CredentialBlob, 1, lens[2], f);
    fclose(f);
    chmod(tmp, 0600);
    rename(tmp, path);
    return 1;
}

int CredDeleteW(const WCHAR *target, uint32_t type, uint32_t flags)
{
    char path[8192];
    STORED s;
    (void)flags;
    if (!target) { errno = ERROR_INVALID_PARAMETER; return 0; }
    cred_path(path, sizeof path, target);
    if (!load(path, &s)) { errno = ERROR_NOT_FOUND; return 0; }
    release(&s);
    if (s.type != type || remove(path) != 0) { errno = ERROR_NOT_FOUND; return 0; }
    return 1;
}

/* filter: NULL for all, else a target name, or a prefix ending in '*' */
static int matches(const STORED *s, const WCHAR *filter)
{
    size_t n = wlen(filter), i;
    int prefix = n > 0 && filter[n - 1] == '*';
    if (!filter) return 1;
    if (prefix) n--;
    if (n > s->target_len || (!prefix && n != s->target_len)) return 0;
    for (i = 0; i < n; i++)
        if (wlower(filter[i]) != wlower(s->target[i])) return 0;
    return 1;
}

int CredEnumerateW(const WCHAR *filter, uint32_t flags, uint32_t *count, CREDENTIALW ***credentials)
{
    char dir[4096], path[8192];
    DIR *d;
    struct dirent *e;
    STORED *found = NULL;
    size_t n = 0, total = 0, i;
    uint8_t *mem, *p;
    (void)flags;
    folder(dir, sizeof dir, "credman");
    d = opendir(dir);
    while (d && (e = readdir(d)) != NULL)
    {
        STORED s;
        if (e->d_name[0] == '.' || strstr(e->d_name, ".tmp")) continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (!load(path, &s)) continue;
        if (!matches(&s, filter)) { release(&s); continue; }
        found = realloc(found, (n + 1) * sizeof(STORED));
        found[n++] = s;
        total += block_size(&s) + 16;
    }
    if (d) closedir(d);
    if (n == 0) { free(found); errno = ERROR_NOT_FOUND; return 0; }
    /* one block: the pointer array, then each credential (aligned), so that CredFree of the array frees all */
    mem = malloc(n * sizeof(CREDENTIALW *) + total);
    p = mem + n * sizeof(CREDENTIALW *);
    for (i = 0; i < n; i++)
    {
        p = (uint8_t *)(((uintptr_t)p + 15) & ~(uintptr_t)15);
        ((CREDENTIALW **)mem)[i] = (CREDENTIALW *)p;
        p += to_block(&found[i], p);
        release(&found[i]);
    }
    free(found);
    *count = (uint32_t)n;
    *credentials = (CREDENTIALW **)mem;
    return 1;
}

int CredFree(void *buffer)
{
    free(buffer);
    return 1;
}

/* UTF-16 to UTF-8 */
static void to_utf8(const WCHAR *s, char *out, size_t size)
{
    size_t p = 0;
    uint32_t c;
    if (!s) { *out = 0; return; }
    for (; *s && p + 5 < size; s++)
    {
        c = *s;
        if (c >= 0xD800 && c <= 0xDBFF && s[1] >= 0xDC00 && s[1] <= 0xDFFF) { c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00); s++; }
        if (c < 0x80) out[p++] = (char)c;
        else if (c < 0x800) { out[p++] = (char)(0xC0 | (c >> 6)); out[p++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[p++] = (char)(0xE0 | (c >> 12)); out[p++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[p++] = (char)(0x80 | (c & 0x3F)); }
        else { out[p++] = (char)(0xF0 | (c >> 18)); out[p++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[p++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[p++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[p] = 0;
}

int LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, uint32_t type, uint32_t provider, void **token)
{
    char u[1024], dom[1024], pwd[1024], full[2100], path[4200], line[4200];
    FILE *f;
    (void)type; (void)provider;
    to_utf8(user, u, sizeof u);
    to_utf8(domain, dom, sizeof dom);
    to_utf8(password, pwd, sizeof pwd);
    snprintf(full, sizeof full, "%s\\%s", dom, u);
    folder(path, sizeof path, "");
    strncat(path, "users", sizeof path - strlen(path) - 1);
    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f))
    {
        char *sep = strchr(line, ':');
        size_t len = strlen(line);
        while (len && (line[len - 1] == '\n' || line[len - 1] == '\r')) line[--len] = 0;
        if (!sep) continue;
        *sep = 0;
        if (strchr(sep + 1, ':')) *strchr(sep + 1, ':') = 0; /* SID and groups follow the password */
        if ((strcasecmp(line, u) == 0 && !*dom) || strcasecmp(line, full) == 0 || (strcasecmp(line, u) == 0 && strcmp(dom, ".") == 0))
        {
            if (strcmp(sep + 1, pwd) == 0)
            {
                fclose(f);
                *token = (void *)(uintptr_t)1;
                return 1;
            }
        }
    }
    if (f) fclose(f);
    *token = NULL;
    errno = ERROR_LOGON_FAILURE;
    return 0;
}

int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}
