/* kernel32 stand-in for DralaRen on Linux, not Windows' kernel32: the three functions that CUtility
 * calls through DllImport("kernel32"), GetPrivateProfileString, WritePrivateProfileString and
 * GetWindowsDirectory, doing the real work on INI files. Mono loads it as libkernel32.so from the
 * calling assembly's folder; tests/DralaRen.Tests.csproj builds it there. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Copies s into buf of size n, cut to fit and terminated; answers the characters copied. */
static int copy_out(char *buf, int n, const char *s)
{
    int len = (int)strlen(s);
    if (n <= 0)
        return 0;
    if (len > n - 1)
        len = n - 1;
    memcpy(buf, s, len);
    buf[len] = '\0';
    return len;
}

static char *trim(char *s)
{
    char *e = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = '\0';
    return s;
}

/* For one line of an INI file (in line, changed): 1 and the section's name for "[name]", else 0, and
 * the key and value for "key=value" (key NULL when the line has no '='). */
static int parse(char *line, char **name, char **key, char **value)
{
    char *s = trim(line), *mark;
    *key = *value = NULL;
    if (*s == '[' && (mark = strchr(s, ']')) != NULL) {
        *mark = '\0';
        *name = trim(s + 1);
        return 1;
    }
    if ((mark = strchr(s, '=')) != NULL) {
        *mark = '\0';
        *key = trim(s);
        *value = trim(mark + 1);
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultstr,
                            char *retval, int size, const char *filepath)
{
    char line[4096], *name, *k, *v;
    int in = 0;
    FILE *f = fopen(filepath, "r");
    if (f != NULL) {
        while (fgets(line, sizeof line, f) != NULL) {
            if (parse(line, &name, &k, &v))
                in = strcasecmp(name, section) == 0;
            else if (in && k != NULL && strcasecmp(k, key) == 0) {
                fclose(f);
                return copy_out(retval, size, v);
            }
        }
        fclose(f);
    }
    return copy_out(retval, size, defaultstr != NULL ? defaultstr : "");
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *filepath)
{
    char *text = NULL, *line, *next, copy[4096], *name, *k, *v;
    long len = 0;
    int in = 0, done = 0;
    FILE *f = fopen(filepath, "r");
    if (f != NULL) {
        fseek(f, 0, SEEK_END);
        len = ftell(f);
        rewind(f);
        text = calloc(len + 1, 1);
        len = (long)fread(text, 1, len, f);
        fclose(f);
    }
    f = fopen(filepath, "w");
    if (f == NULL) {
        free(text);
        return 0;
    }
    /* Each line as it was, but the key's own line, which takes the new value; a key new to its
     * section goes at the section's end, a new section at the file's end. */
    for (line = text; line != NULL && *line != '\0'; line = next) {
        next = strchr(line, '\n');
        next = next != NULL ? next + 1 : line + strlen(line);
        snprintf(copy, sizeof copy, "%.*s", (int)(next - line), line);
        if (parse(copy, &name, &k, &v)) {
            if (in && !done)
                done = fprintf(f, "%s=%s\n", key, val) > 0;
            in = strcasecmp(name, section) == 0;
        } else if (in && !done && k != NULL && strcasecmp(k, key) == 0) {
            done = fprintf(f, "%s=%s\n", key, val) > 0;
            continue;
        }
        fwrite(line, 1, next - line, f);
    }
    if (!done) {
        if (len > 0 && text[len - 1] != '\n')
            fputc('\n', f);
        if (!in)
            fprintf(f, "[%s]\n", section);
        fprintf(f, "%s=%s\n", key, val);
    }
    free(text);
    return fclose(f) == 0;
}

int GetWindowsDirectory(char *lpBuffer, int nSize)
{
    const char *windir = getenv("windir");
    return copy_out(lpBuffer, nSize, windir != NULL ? windir : "");
}
