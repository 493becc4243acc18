/*
 * Stand-in for the kernel32.dll calls that DLLFuntion and Util make, for running under Mono on
 * Linux (DRAVEZA-NTMS.exe.config maps kernel32.dll here): INI files, LoadLibrary/GetProcAddress/
 * FreeLibrary over dlopen/dlsym/dlclose, and Sleep.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* ---- INI files: "[section]" and "key=value" lines; names compare without case. ---- */

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long len;
    char *text;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = malloc(len + 1);
    len = (long)fread(text, 1, len, f);
    text[len] = '\0';
    fclose(f);
    return text;
}

/* Copies line into buf without its line break and surrounding blanks. */
static const char *next_line(const char *p, char *buf, size_t size)
{
    const char *end = p + strcspn(p, "\r\n");
    size_t n = 0;
    while (p < end && (*p == ' ' || *p == '\t'))
        p++;
    while (p + n < end && n < size - 1)
        n++;
    memcpy(buf, p, n);
    while (n > 0 && (buf[n - 1] == ' ' || buf[n - 1] == '\t'))
        n--;
    buf[n] = '\0';
    if (*end == '\r')
        end++;
    if (*end == '\n')
        end++;
    return end;
}

/* Returns the section name of a "[name]" line, or NULL. */
static char *section_of(char *line)
{
    size_t n = strlen(line);
    if (n < 2 || line[0] != '[' || line[n - 1] != ']')
        return NULL;
    line[n - 1] = '\0';
    return line + 1;
}

/* Splits a "key=value" line; returns the value, or NULL. */
static char *value_of(char *line, const char *key)
{
    char *eq = strchr(line, '=');
    char *k = line;
    size_t n;
    if (!eq)
        return NULL;
    n = eq - line;
    while (n > 0 && (k[n - 1] == ' ' || k[n - 1] == '\t'))
        n--;
    if (strlen(key) != n || strncasecmp(k, key, n) != 0)
        return NULL;
    eq++;
    while (*eq == ' ' || *eq == '\t')
        eq++;
    return eq;
}

static int copy_out(char *ret, int size, const char *value)
{
    int n = (int)strlen(value);
    if (size <= 0)
        return 0;
    if (n > size - 1)
        n = size - 1;
    memcpy(ret, value, n);
    ret[n] = '\0';
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char *text = read_file(path);
    const char *p = text;
    char line[4096];
    int in_section = 0, n;
    while (p && *p)
    {
        char *name, *value;
        p = next_line(p, line, sizeof line);
        if ((name = section_of(line)) != NULL)
            in_section = strcasecmp(name, section) == 0;
        else if (in_section && (value = value_of(line, key)) != NULL)
        {
            n = copy_out(ret, size, value);
            free(text);
            return n;
        }
    }
    free(text);
    return copy_out(ret, size, def ? def : "");
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_file(path);
    const char *p = text, *insert = NULL, *replace_end = NULL, *replace = NULL;
    char line[4096];
    int in_section = 0, found_section = 0;
    FILE *f;
    if (!value)
        value = "";
    while (p && *p && !replace)
    {
        const char *start = p;
        char *name;
        p = next_line(p, line, sizeof line);
        if ((name = section_of(line)) != NULL)
        {
            in_section = strcasecmp(name, section) == 0;
            found_section |= in_section;
        }
        else if (in_section && value_of(line, key))
        {
            replace = start;
            replace_end = p;
        }
        if (in_section && line[0])
            insert = p;
    }
    f = fopen(path, "wb");
    if (!f)
    {
        free(text);
        return 0;
    }
    if (replace)
    {
        fwrite(text, 1, replace - text, f);
        fprintf(f, "%s=%s\r\n", key, value);
        fputs(replace_end, f);
    }
    else if (found_section)
    {
        fwrite(text, 1, insert - text, f);
        if (insert > text && insert[-1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "%s=%s\r\n", key, value);
        fputs(insert, f);
    }
    else
    {
        if (text)
            fputs(text, f);
        if (text && *text && text[strlen(text) - 1] != '\n')
            fputs("\r\n", f);
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, value);
    }
    fclose(f);
    free(text);
    return 1;
}

/* Section names, each ended by NUL, the list ended by one more NUL. */
int GetPrivateProfileSectionNames(char *ret, int size, const char *path)
{
    char *text = read_file(path);
    const char *p = text;
    char line[4096];
    int n = 0;
    if (size < 2)
        return 0;
    while (p && *p)
    {
        char *name;
        p = next_line(p, line, sizeof line);
        if ((name = section_of(line)) != NULL && n + (int)strlen(name) + 2 <= size)
        {
            strcpy(ret + n, name);
            n += (int)strlen(name) + 1;
        }
    }
    ret[n] = '\0';
    free(text);
    return n;
}

/* ---- Libraries: the callers keep handles in an int, so small numbers stand for them. ---- */

#define MAX_LIBRARIES 256
static void *libraries[MAX_LIBRARIES + 1];

int LoadLibrary(const char *name)
{
    void *handle = dlopen(name, RTLD_NOW);
    int i;
    if (!handle)
        return 0;
    for (i = 1; i <= MAX_LIBRARIES; i++)
    {
        if (!libraries[i])
        {
            libraries[i] = handle;
            return i;
        }
    }
    dlclose(handle);
    return 0;
}

void *GetProcAddress(int module, const char *name)
{
    if (module < 1 || module > MAX_LIBRARIES || !libraries[module])
        return NULL;
    return dlsym(libraries[module], name);
}

int FreeLibrary(int module)
{
    if (module < 1 || module > MAX_LIBRARIES || !libraries[module])
        return 0;
    dlclose(libraries[module]);
    libraries[module] = NULL;
    return 1;
}

void Sleep(unsigned int milliseconds)
{
    usleep(milliseconds * 1000u);
}
