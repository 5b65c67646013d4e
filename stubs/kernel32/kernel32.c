/*
 * Stand-in for the Windows kernel32 calls that NorsaFen and MOSCA_LCM_Web import
 * (GetPrivateProfileString, WritePrivateProfileString, SetSystemTime).
 * Built as libkernel32.so, which .NET and Mono load for DllImport("kernel32").
 * INI files are read and written for real; '\' in a path is taken as '/'; a NULL value
 * removes the key.
 * SetSystemTime does not touch this machine's clock: it prints the time on stderr.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <strings.h>

static char *unix_path(const char *path)
{
    char *p = strdup(path ? path : ""), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static char *trim(char *s)
{
    char *e;
    while (*s == ' ' || *s == '\t')
        s++;
    e = s + strlen(s);
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n'))
        *--e = '\0';
    return s;
}

/* Returns 1 when line is "[section]", writing the name into name. */
static int section_name(const char *line, char *name, size_t size)
{
    char buf[1024], *s, *end;
    snprintf(buf, sizeof buf, "%s", line);
    s = trim(buf);
    if (*s != '[' || !(end = strchr(s, ']')))
        return 0;
    *end = '\0';
    snprintf(name, size, "%s", trim(s + 1));
    return 1;
}

/* Returns the value part when line is "key=value" for the given key, else NULL. */
static char *key_value(char *line, const char *key)
{
    char *eq = strchr(line, '='), *k;
    if (!eq)
        return NULL;
    *eq = '\0';
    k = trim(line);
    if (strcasecmp(k, key) != 0) {
        *eq = '=';
        return NULL;
    }
    return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *filePath)
{
    char *path = unix_path(filePath), line[4096], name[1024];
    const char *result = def ? def : "";
    char found[4096];
    int in_section = 0, n;
    FILE *f = fopen(path, "r");
    free(path);
    if (f) {
        while (fgets(line, sizeof line, f)) {
            char *v;
            if (section_name(line, name, sizeof name)) {
                in_section = strcasecmp(name, section) == 0;
                continue;
            }
            if (in_section && (v = key_value(line, key))) {
                snprintf(found, sizeof found, "%s", v);
                result = found;
                break;
            }
        }
        fclose(f);
    }
    if (size <= 0)
        return 0;
    n = (int)strlen(result);
    if (n > size - 1)
        n = size - 1;
    memcpy(retVal, result, (size_t)n);
    retVal[n] = '\0';
    return n;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *val,
                                  const char *filePath)
{
    char *path = unix_path(filePath), line[4096], name[1024];
    char *out = NULL;
    size_t out_len = 0;
    FILE *f, *mem = open_memstream(&out, &out_len);
    int in_section = 0, section_seen = 0, written = 0;
    if (!mem) {
        free(path);
        return 0;
    }
    if ((f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            char copy[4096];
            size_t len = strlen(line);
            if (section_name(line, name, sizeof name)) {
                if (in_section && !written) {
                    if (val)
                        fprintf(mem, "%s=%s\n", key, val);
                    written = 1;
                }
                in_section = strcasecmp(name, section) == 0;
                section_seen |= in_section;
            } else if (in_section && !written) {
                snprintf(copy, sizeof copy, "%s", line);
                if (key_value(copy, key)) {
                    if (val)
                        fprintf(mem, "%s=%s\n", key, val);
                    written = 1;
                    continue;
                }
            }
            fputs(line, mem);
            if (len && line[len - 1] != '\n')
                fputc('\n', mem);
        }
        fclose(f);
    }
    if (!written && val) {
        if (!section_seen)
            fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", key, val);
    }
    fclose(mem);
    f = fopen(path, "w");
    free(path);
    if (!f) {
        free(out);
        return 0;
    }
    fwrite(out, 1, out_len, f);
    fclose(f);
    free(out);
    return 1;
}

typedef struct {
    uint16_t Year, Month, DayOfWeek, Day, Hour, Minute, Second, Milliseconds;
} SYSTEMTIME;

int SetSystemTime(const SYSTEMTIME *t)
{
    fprintf(stderr, "SetSystemTime %04u-%02u-%02u %02u:%02u:%02u.%03u UTC\n", t->Year, t->Month,
            t->Day, t->Hour, t->Minute, t->Second, t->Milliseconds);
    fflush(stderr);
    return 1;
}
