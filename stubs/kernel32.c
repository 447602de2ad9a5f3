/* Stand-in for the Windows kernel32 calls the suite makes (INI profile files and local time),
 * so that the programs run under Mono on Linux. Follows the Windows rules: section and key
 * names compare without case, a missing file or key gives the default, and a write creates
 * the file and the section. Paths may use backslashes, and a file name is matched without
 * case as on Windows. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/time.h>
#include <time.h>

/* Turns a Windows path into a Linux one and finds a file whose name differs only in case. */
static void local_path(const char *in, char *out, size_t size)
{
    size_t i;
    snprintf(out, size, "%s", in ? in : "");
    for (i = 0; out[i]; i++)
        if (out[i] == '\\') out[i] = '/';
    FILE *f = fopen(out, "r");
    if (f) { fclose(f); return; }
    char *slash = strrchr(out, '/');
    const char *name = slash ? slash + 1 : out;
    char dir[4096];
    if (slash) { snprintf(dir, sizeof dir, "%.*s", (int)(slash - out), out); if (!dir[0]) strcpy(dir, "/"); }
    else strcpy(dir, ".");
    DIR *d = opendir(dir);
    if (!d) return;
    struct dirent *e;
    while ((e = readdir(d)) != NULL)
        if (strcasecmp(e->d_name, name) == 0) {
            char found[4096];
            snprintf(found, sizeof found, "%s/%s", dir, e->d_name);
            snprintf(out, size, "%s", found);
            break;
        }
    closedir(d);
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* Finds key in section; copies its value to out and returns 1, or returns 0. */
static int find_value(const char *file, const char *section, const char *key, char *out, size_t size)
{
    char path[4096], line[4096];
    int in_section = 0;
    local_path(file, path, sizeof path);
    FILE *f = fopen(path, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        char *s = trim(line), *eq;
        if (*s == '[') {
            char *close = strchr(s, ']');
            if (close) *close = 0;
            in_section = strcasecmp(trim(s + 1), section) == 0;
        } else if (in_section && *s != ';' && (eq = strchr(s, '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(s), key) == 0) {
                snprintf(out, size, "%s", trim(eq + 1));
                fclose(f);
                return 1;
            }
        }
    }
    fclose(f);
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    char value[4096];
    if (!ret || size <= 0) return 0;
    if (!section || !key || !find_value(file, section, key, value, sizeof value))
        snprintf(value, sizeof value, "%s", def ? def : "");
    snprintf(ret, (size_t)size, "%s", value);
    return (int)strlen(ret);
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *file)
{
    char value[4096];
    if (!find_value(file, section, key, value, sizeof value)) return def;
    return atoi(value);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096], line[4096];
    char *text = NULL;
    size_t len = 0;
    int in_section = 0, section_seen = 0, written = 0;
    local_path(file, path, sizeof path);
    FILE *in = fopen(path, "r");
    FILE *out = open_memstream(&text, &len);
    if (in) {
        while (fgets(line, sizeof line, in)) {
            char copy[4096], *s, *eq;
            snprintf(copy, sizeof copy, "%s", line);
            s = trim(copy);
            if (*s == '[') {
                if (in_section && !written && key && val) { fprintf(out, "%s=%s\n", key, val); written = 1; }
                char *close = strchr(s, ']');
                if (close) *close = 0;
                in_section = strcasecmp(trim(s + 1), section) == 0;
                if (in_section) section_seen = 1;
                if (in_section && !key) continue;   /* a null key deletes the section */
            } else if (in_section && (eq = strchr(s, '=')) != NULL) {
                *eq = 0;
                if (!key) continue;
                if (strcasecmp(trim(s), key) == 0) {
                    if (val && !written) fprintf(out, "%s=%s\n", key, val);
                    written = 1;
                    continue;
                }
            } else if (in_section && !key) continue;
            fputs(line, out);
            if (line[strlen(line) - 1] != '\n') fputc('\n', out);
        }
        fclose(in);
    }
    if (key && val && !written) {
        if (!section_seen) fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
    }
    fclose(out);
    FILE *f = fopen(path, "w");
    if (!f) { free(text); return 0; }
    fwrite(text, 1, len, f);
    fclose(f);
    free(text);
    return 1;
}

typedef struct {
    unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

void GetLocalTime(SYSTEMTIME *st)
{
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    st->wYear = (unsigned short)(tm.tm_year + 1900);
    st->wMonth = (unsigned short)(tm.tm_mon + 1);
    st->wDayOfWeek = (unsigned short)tm.tm_wday;
    st->wDay = (unsigned short)tm.tm_mday;
    st->wHour = (unsigned short)tm.tm_hour;
    st->wMinute = (unsigned short)tm.tm_min;
    st->wSecond = (unsigned short)tm.tm_sec;
    st->wMilliseconds = (unsigned short)(tv.tv_usec / 1000);
}
