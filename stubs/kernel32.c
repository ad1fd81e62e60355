/* Stand-in for the two Win32 profile functions of kernel32 that SetupIni imports,
 * GetPrivateProfileString and WritePrivateProfileString (UTF-16 strings), so that the
 * library runs off Windows. The file is kept as UTF-8 text; '\' in its path is read as '/'.
 * Built to libkernel32.so beside the assemblies, where Mono's DllImport("kernel32") finds it. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t wchar16;

static const wchar16 empty[1];

static char *to_utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = c;
        } else if (c < 0x800) {
            *p++ = 0xC0 | c >> 6;
            *p++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *p++ = 0xE0 | c >> 12;
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        } else {
            *p++ = 0xF0 | c >> 18;
            *p++ = 0x80 | (c >> 12 & 0x3F);
            *p++ = 0x80 | (c >> 6 & 0x3F);
            *p++ = 0x80 | (c & 0x3F);
        }
    }
    *p = 0;
    return out;
}

/* Copies at most size-1 UTF-16 units of s into buf, ends it with 0, returns the count. */
static int copy_utf16(const char *s, size_t len, wchar16 *buf, int size)
{
    const unsigned char *p = (const unsigned char *)s, *end = p + len;
    int n = 0;
    if (size <= 0)
        return 0;
    while (p < end && n < size - 1) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- && p < end && (*p & 0xC0) == 0x80)
            c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) {
            if (n + 2 > size - 1)
                break;
            c -= 0x10000;
            buf[n++] = 0xD800 + (c >> 10);
            buf[n++] = 0xDC00 + (c & 0x3FF);
        } else {
            buf[n++] = c;
        }
    }
    buf[n] = 0;
    return n;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size = fread(text, 1, size, f);
    text[size] = 0;
    fclose(f);
    return text;
}

static char *ini_path(const wchar16 *fileName)
{
    char *path = to_utf8(fileName);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return path;
}

/* Trims blanks at both ends of [*start, *end). */
static void trim(const char **start, const char **end)
{
    while (*start < *end && strchr(" \t\r", **start))
        (*start)++;
    while (*end > *start && strchr(" \t\r", (*end)[-1]))
        (*end)--;
}

static int same_name(const char *start, const char *end, const char *name)
{
    return (size_t)(end - start) == strlen(name) && strncasecmp(start, name, end - start) == 0;
}

/* Finds key in [section]. Returns its line, or NULL, with *lineEnd past that line's newline and
 * *value, *valueEnd around its value. *sectionEnd is set past the section's last non-blank line,
 * or to NULL when the section is missing. */
static const char *find_key(const char *text, const char *section, const char *key,
                            const char **lineEnd, const char **value, const char **valueEnd,
                            const char **sectionEnd)
{
    int inSection = 0;
    *sectionEnd = NULL;
    for (const char *line = text; *line; line = *lineEnd) {
        const char *start = line, *end = strchr(line, '\n');
        *lineEnd = end ? end + 1 : line + strlen(line);
        end = end ? end : *lineEnd;
        trim(&start, &end);
        if (start == end)
            continue;
        if (*start == '[' && end[-1] == ']') {
            if (inSection)
                return NULL;
            start++;
            end--;
            trim(&start, &end);
            inSection = same_name(start, end, section);
        } else if (inSection) {
            const char *eq = memchr(start, '=', end - start);
            const char *keyEnd = eq ? eq : end;
            trim(&start, &keyEnd);
            if (eq && same_name(start, keyEnd, key)) {
                *value = eq + 1;
                *valueEnd = end;
                trim(value, valueEnd);
                return line;
            }
        }
        if (inSection)
            *sectionEnd = *lineEnd;
    }
    return NULL;
}

int GetPrivateProfileString(const wchar16 *appName, const wchar16 *keyName, const wchar16 *defaultValue,
                            wchar16 *returnedString, int size, const wchar16 *fileName)
{
    char *path = ini_path(fileName), *section = to_utf8(appName), *key = to_utf8(keyName);
    char *def = to_utf8(defaultValue ? defaultValue : empty);
    char *text = read_file(path);
    const char *lineEnd, *value = def, *valueEnd = def + strlen(def), *sectionEnd;
    if (text)
        find_key(text, section, key, &lineEnd, &value, &valueEnd, &sectionEnd);
    int count = copy_utf16(value, valueEnd - value, returnedString, size);
    free(path);
    free(section);
    free(key);
    free(def);
    free(text);
    return count;
}

long WritePrivateProfileString(const wchar16 *appName, const wchar16 *keyName, const wchar16 *string,
                               const wchar16 *fileName)
{
    char *path = ini_path(fileName), *section = to_utf8(appName), *key = to_utf8(keyName);
    char *value = to_utf8(string), *text = read_file(path);
    const char *lineEnd, *old, *oldEnd, *sectionEnd, *head, *tail;
    char *entry = malloc(strlen(section) + strlen(key) + strlen(value) + 8);
    if (!text)
        text = calloc(1, 1);
    size_t length = strlen(text);
    const char *line = find_key(text, section, key, &lineEnd, &old, &oldEnd, &sectionEnd);
    const char *lead = length && text[length - 1] != '\n' ? "\n" : "";
    if (line) {
        /* The key's line is replaced in place. */
        head = line;
        tail = lineEnd;
        sprintf(entry, "%s=%s\n", key, value);
    } else if (sectionEnd) {
        /* A new key goes after the last line of its section. */
        head = tail = sectionEnd;
        sprintf(entry, "%s%s=%s\n", sectionEnd == text + length ? lead : "", key, value);
    } else {
        head = tail = text + length;
        sprintf(entry, "%s[%s]\n%s=%s\n", lead, section, key, value);
    }
    FILE *f = fopen(path, "wb");
    if (f) {
        fwrite(text, 1, head - text, f);
        fputs(entry, f);
        fputs(tail, f);
        fclose(f);
    }
    free(path);
    free(section);
    free(key);
    free(value);
    free(entry);
    free(text);
    return f != NULL;
}
