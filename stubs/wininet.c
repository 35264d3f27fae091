/*
 * Stand-in for the Windows functions that Ease.Helpers' MiscHelper imports: the system cookie
 * store of wininet.dll (InternetSetCookie, InternetGetCookie) and kernel32.dll's WinExec.
 * Built into libwininet.so; Mono finds the wininet.dll import under that name, and
 * Ease.Helpers.dll.config maps WinExec here. Cookies are kept in memory for the life of the
 * process. Strings arrive as UTF-8.
 */
#define _GNU_SOURCE
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>
#include <sys/wait.h>

typedef struct {
    char *host;
    char *name;
    char *value;
} cookie;

static cookie *cookies;
static int cookie_count;

/* The url's host in lower case, without scheme, port, path or a leading dot. */
static char *url_host(const char *url)
{
    const char *beg = strstr(url, "://");
    beg = beg ? beg + 3 : url;
    while (*beg == '/' || *beg == '.')
        ++beg;
    size_t len = strcspn(beg, "/:?#");
    char *host = strndup(beg, len);
    for (char *p = host; *p; ++p)
        if (*p >= 'A' && *p <= 'Z')
            *p += 'a' - 'A';
    return host;
}

static char *trimmed(const char *s, size_t len)
{
    while (len > 0 && (*s == ' ' || *s == '\t')) {
        ++s;
        --len;
    }
    while (len > 0 && (s[len - 1] == ' ' || s[len - 1] == '\t'))
        --len;
    return strndup(s, len);
}

/* Whether an "expires=" attribute among the attributes names a time already past. */
static int is_expired(const char *attrs)
{
    const char *exp = strcasestr(attrs, "expires=");
    if (!exp)
        return 0;
    char date[64];
    size_t len = strcspn(exp + 8, ";");
    if (len >= sizeof date)
        len = sizeof date - 1;
    memcpy(date, exp + 8, len);
    date[len] = '\0';
    for (char *p = date; *p; ++p)
        if (*p == '-')
            *p = ' ';
    struct tm tm;
    memset(&tm, 0, sizeof tm);
    if (!strptime(date, "%a, %d %b %Y %H:%M:%S", &tm))
        return 0;
    return timegm(&tm) <= time(NULL);
}

static int find_cookie(const char *host, const char *name)
{
    for (int i = 0; i < cookie_count; ++i)
        if (strcmp(cookies[i].host, host) == 0 && strcmp(cookies[i].name, name) == 0)
            return i;
    return -1;
}

int InternetSetCookie(const char *url, const char *name, const char *data)
{
    const char *attrs = data + strcspn(data, ";");
    char *cname, *value;
    if (name) {
        cname = strdup(name);
        value = trimmed(data, attrs - data);
    } else {
        const char *eq = memchr(data, '=', attrs - data);
        if (!eq)
            return 0;
        cname = trimmed(data, eq - data);
        value = trimmed(eq + 1, attrs - eq - 1);
    }

    char *host = url_host(url);
    int i = find_cookie(host, cname);
    if (i >= 0) {
        free(cookies[i].host);
        free(cookies[i].name);
        free(cookies[i].value);
        memmove(&cookies[i], &cookies[i + 1], (--cookie_count - i) * sizeof(cookie));
    }
    if (is_expired(attrs)) {
        free(host);
        free(cname);
        free(value);
    } else {
        cookies = realloc(cookies, (cookie_count + 1) * sizeof(cookie));
        cookies[cookie_count].host = host;
        cookies[cookie_count].name = cname;
        cookies[cookie_count].value = value;
        ++cookie_count;
    }
    return 1;
}

/* Whether the stored host is the url's host or a domain above it. */
static int host_matches(const char *stored, const char *host)
{
    size_t slen = strlen(stored), hlen = strlen(host);
    if (slen > hlen || strcmp(host + hlen - slen, stored) != 0)
        return 0;
    return slen == hlen || host[hlen - slen - 1] == '.';
}

int InternetGetCookie(const char *url, const char *name, char *buffer, int *size)
{
    (void)name;
    char *host = url_host(url);
    size_t needed = 1;
    for (int i = 0; i < cookie_count; ++i)
        if (host_matches(cookies[i].host, host))
            needed += strlen(cookies[i].name) + strlen(cookies[i].value) + 3;

    int ok = 1;
    if (!buffer) {
        *size = (int)needed;
    } else if ((size_t)*size < needed) {
        ok = 0;
    } else {
        buffer[0] = '\0';
        for (int i = 0; i < cookie_count; ++i) {
            if (!host_matches(cookies[i].host, host))
                continue;
            if (buffer[0])
                strcat(buffer, "; ");
            strcat(buffer, cookies[i].name);
            strcat(buffer, "=");
            strcat(buffer, cookies[i].value);
        }
        *size = (int)strlen(buffer);
    }
    free(host);
    return ok;
}

/* Runs the command line through /bin/sh without waiting for it; above 31 when it started. */
int WinExec(const char *cmdLine, int show)
{
    (void)show;
    pid_t pid = fork();
    if (pid < 0)
        return 0;
    if (pid == 0) {
        if (fork() == 0) {
            execl("/bin/sh", "sh", "-c", cmdLine, (char *)NULL);
            _exit(127);
        }
        _exit(0);
    }
    waitpid(pid, NULL, 0);
    return 33;
}
