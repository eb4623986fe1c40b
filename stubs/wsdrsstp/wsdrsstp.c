/*
 * Stand-in for the native DRM module wsdrsstp.dll, which is a Windows-only engine that can't be
 * had here. No engine and no crypto: each entry point that src/Drm/Pub/RsstpInterop.cs names does
 * the smallest thing its caller expects, computed from its arguments. Built by wsdrsstp.targets
 * into libwsdrsstp.dll.so, the name .NET on Linux probes for DllImport("wsdrsstp.dll").
 *
 * Strings arrive as UTF-16; failures return 0 (NULL) with errno set, which the caller's
 * Win32Exception reads through SetLastError.
 */
#include <curl/curl.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

/* UTF-16 to a new UTF-8 string, freed by the caller. */
static char *utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    unsigned char *r = malloc(n * 3 + 1), *p = r;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) *p++ = 0xC0 | c >> 6;
        else if (c < 0x10000) *p++ = 0xE0 | c >> 12;
        else *p++ = 0xF0 | c >> 18;
        for (int shift = c < 0x80 ? -6 : c < 0x800 ? 0 : c < 0x10000 ? 6 : 12; shift >= 0; shift -= 6)
            *p++ = 0x80 | (c >> shift & 0x3F);
    }
    *p = 0;
    return (char *)r;
}

/* Copies at most n bytes of s (ASCII, as URLs and JSON are here) as UTF-16 and NUL-terminates. */
static void widen(uint16_t *dst, const char *s, size_t n)
{
    size_t i = 0;
    for (; s && s[i] && i < n; i++) dst[i] = (unsigned char)s[i];
    dst[i] = 0;
}

/* Sets errno from a libcurl failure and returns 0. */
static int curl_failed(CURLcode rc)
{
    errno = rc == CURLE_COULDNT_CONNECT ? ECONNREFUSED
        : rc == CURLE_URL_MALFORMAT || rc == CURLE_UNSUPPORTED_PROTOCOL ? EINVAL
        : rc == CURLE_FILE_COULDNT_READ_FILE ? ENOENT : EIO;
    return 0;
}

/* ---- resistant service: one process-wide reference count ---- */

static int references;

int WsdResistantService_AddRef(void) { return __sync_add_and_fetch(&references, 1); }
int WsdResistantService_Release(void) { return __sync_sub_and_fetch(&references, 1); }

/* ---- rights store: wsdrights.txt in the current folder, one right a line:
 *      contentUri<TAB>start<TAB>end<TAB>interval, dates in ms since 1970 UTC or "-" for none,
 *      interval 1 where the term is an interval. No file is an empty store.
 *      Content URIs match exactly: the special values and regular expressions that the caller's
 *      doc allows are not done here. ---- */

static const char *StoreFile = "wsdrights.txt";

/* 1 when the store line is a right of uri, whose length is n. */
static int is_right_of(const char *line, const char *uri, size_t n)
{
    return strncmp(line, uri, n) == 0 && line[n] == '\t';
}

typedef struct { int found, hasStart, hasEnd, interval; long long start, end; } Right;

static Right find_right(const uint16_t *contentUri)
{
    Right r = {0};
    char *uri = utf8(contentUri), line[4096], start[32], end[32];
    size_t n = strlen(uri);
    FILE *f = fopen(StoreFile, "r");
    while (f && !r.found && fgets(line, sizeof line, f)) {
        if (!is_right_of(line, uri, n) || sscanf(line + n + 1, "%31s %31s %d", start, end, &r.interval) != 3) continue;
        r.found = 1;
        r.hasStart = sscanf(start, "%lld", &r.start) == 1;
        r.hasEnd = sscanf(end, "%lld", &r.end) == 1;
    }
    if (f) fclose(f);
    free(uri);
    return r;
}

int WsdRights_RemoveAll(void)
{
    if (remove(StoreFile) == 0 || errno == ENOENT) return 1;
    return 0;
}

int WsdRights_Remove(const uint16_t *contentUri)
{
    FILE *f = fopen(StoreFile, "r");
    if (!f) return errno == ENOENT;
    char *uri = utf8(contentUri), *kept = NULL, line[4096];
    size_t n = strlen(uri), size = 0;
    FILE *out = open_memstream(&kept, &size);
    while (fgets(line, sizeof line, f))
        if (!is_right_of(line, uri, n)) fputs(line, out);
    fclose(f);
    fclose(out);
    free(uri);
    f = fopen(StoreFile, "w");
    if (f) fwrite(kept, 1, size, f);
    free(kept);
    return f && fclose(f) == 0;
}

int WsdRights_IsValid(const uint16_t *contentUri)
{
    Right r = find_right(contentUri);
    struct timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    long long now = ts.tv_sec * 1000LL + ts.tv_nsec / 1000000;
    return r.found && (!r.hasStart || r.start <= now) && (!r.hasEnd || now <= r.end);
}

/* The JSON comes back as a BSTR: [pointer-sized prefix ending in the byte length][UTF-16][0]. */
int WsdRights_GetConstraints(const uint16_t *contentUri, int hideInterval, uint16_t **constraints)
{
    Right r = find_right(contentUri);
    *constraints = NULL;
    if (!r.found) return 1;
    int hide = hideInterval && r.interval;
    char start[40] = "null", end[40] = "null", json[160];
    if (r.hasStart && !hide) snprintf(start, sizeof start, "\"\\/Date(%lld)\\/\"", r.start);
    if (r.hasEnd && !hide) snprintf(end, sizeof end, "\"\\/Date(%lld)\\/\"", r.end);
    size_t n = snprintf(json, sizeof json, "{\"Term\":{\"StartDateOrNull\":%s,\"EndDateOrNull\":%s}}", start, end);
    char *block = malloc(sizeof(void *) + (n + 1) * 2);
    uint16_t *chars = (uint16_t *)(block + sizeof(void *));
    ((uint32_t *)chars)[-1] = n * 2;
    widen(chars, json, n);
    *constraints = chars;
    return 1;
}

/* ---- licence: one HTTP GET, redirects not followed, the body discarded ---- */

static size_t discard(char *data, size_t size, size_t count, void *user)
{
    (void)data;
    (void)user;
    return size * count;
}

static int request(const uint16_t *userAgent, const uint16_t *url, int *statusCode, uint16_t *redirectUrl, int size)
{
    char *agent = utf8(userAgent), *u = utf8(url);
    CURL *curl = curl_easy_init();
    curl_easy_setopt(curl, CURLOPT_URL, u);
    curl_easy_setopt(curl, CURLOPT_USERAGENT, agent);
    curl_easy_setopt(curl, CURLOPT_WRITEFUNCTION, discard);
    CURLcode rc = curl_easy_perform(curl);
    if (rc == CURLE_OK) {
        long code = 0;
        struct curl_header *location = NULL;
        curl_easy_getinfo(curl, CURLINFO_RESPONSE_CODE, &code);
        curl_easy_header(curl, "Location", 0, CURLH_HEADER, -1, &location);
        *statusCode = (int)code;
        if (size > 0) widen(redirectUrl, location ? location->value : NULL, size - 1);
    }
    curl_easy_cleanup(curl);
    free(agent);
    free(u);
    return rc == CURLE_OK ? 1 : curl_failed(rc);
}

int WsdLicense_First(const uint16_t *userAgent, const uint16_t *rightsIssuer, int *statusCode, uint16_t *redirectUrl, int size)
{
    return request(userAgent, rightsIssuer, statusCode, redirectUrl, size);
}

int WsdLicense_Final(const uint16_t *userAgent, const uint16_t *licenseUrl, int *statusCode, uint16_t *redirectUrl, int size)
{
    return request(userAgent, licenseUrl, statusCode, redirectUrl, size);
}

/* ---- transport: the content loaded whole, from a URL ("://") with libcurl or a local path ---- */

typedef struct { char *data; size_t size; } Stream;

void *WsdStream_Open(const uint16_t *urlOrPath)
{
    char *path = utf8(urlOrPath), buffer[65536];
    Stream *s = calloc(1, sizeof *s);
    FILE *out = open_memstream(&s->data, &s->size);
    int ok = 0;
    if (strstr(path, "://")) {
        CURL *curl = curl_easy_init();
        curl_easy_setopt(curl, CURLOPT_URL, path);
        curl_easy_setopt(curl, CURLOPT_WRITEDATA, out);
        curl_easy_setopt(curl, CURLOPT_FAILONERROR, 1L);
        CURLcode rc = curl_easy_perform(curl);
        curl_easy_cleanup(curl);
        ok = rc == CURLE_OK || curl_failed(rc);
    } else {
        FILE *in = fopen(path, "rb");
        for (size_t n; in && (n = fread(buffer, 1, sizeof buffer, in)) > 0;) fwrite(buffer, 1, n, out);
        ok = in && fclose(in) == 0;
    }
    int error = errno;
    fclose(out);
    free(path);
    if (ok) return s;
    free(s->data);
    free(s);
    errno = error;
    return NULL;
}

void WsdStream_Close(Stream *s)
{
    if (s) free(s->data);
    free(s);
}

int WsdStream_ReadAt(Stream *s, int64_t position, unsigned char *data, int offset, int count)
{
    if (position < 0 || count <= 0 || (uint64_t)position >= s->size) return 0;
    size_t n = s->size - position < (size_t)count ? s->size - position : (size_t)count;
    memcpy(data + offset, s->data + position, n);
    return (int)n;
}

/* The content seen as records of count bytes: copies record entry (the last may be shorter). */
int WsdStream_GetData(Stream *s, int entry, unsigned char *data, int count, int capacity)
{
    size_t start = (size_t)entry * count;
    if (entry < 0 || count <= 0 || capacity <= 0 || start >= s->size) {
        errno = EINVAL;
        return 0;
    }
    size_t n = s->size - start;
    if (n > (size_t)count) n = count;
    if (n > (size_t)capacity) n = capacity;
    memcpy(data, s->data + start, n);
    return (int)n;
}
