/*
 * Windows API stand-in for Mono (stubs/win32): not the Windows API, a small replacement for the
 * calls that TelviVia makes through DllImport, mapped by TelviVia.dll.config off Windows.
 *  - kernel32 GetPrivateProfileString / WritePrivateProfileString: real work on the named INI file,
 *    Shift_JIS (CP932) text as Windows writes it; '\' in the path is read as '/'; section and key
 *    names match ignoring case. Strings come in as UTF-16 (CharSet.Unicode).
 *  - user32 FlashWindowEx: plain stand-in, there is no taskbar to flash; it returns 0, as the real
 *    call does for a window that was not flashing.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <wchar.h>
#include <wctype.h>

#define FILE_CHARSET "CP932"

/* Converts inlen bytes between charsets; the result ends with four zero bytes. */
static char *convert(const char *to, const char *from, const char *in, size_t inlen, size_t *outlen)
{
    iconv_t cd = iconv_open(to, from);
    if (cd == (iconv_t)-1) return NULL;
    size_t size = inlen * 4 + 16, left = size;
    char *out = calloc(size + 4, 1), *op = out;
    char *ip = (char *)in;
    while (inlen > 0 && iconv(cd, &ip, &inlen, &op, &left) == (size_t)-1) {
        ip++; inlen--; /* skip a byte that cannot be converted */
    }
    iconv_close(cd);
    if (outlen) *outlen = (size_t)(op - out);
    return out;
}

static size_t u16len(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

static wchar_t *from_u16(const uint16_t *s)
{
    return (wchar_t *)convert("WCHAR_T", "UTF-16LE", (const char *)s, s ? u16len(s) * 2 : 0, NULL);
}

static char *path_from_u16(const uint16_t *s)
{
    char *path = convert("UTF-8", "UTF-16LE", (const char *)s, u16len(s) * 2, NULL);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    return path;
}

/* The whole file as wide text, or an empty text when it is missing. */
static wchar_t *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return calloc(1, sizeof(wchar_t));
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *bytes = malloc(size + 1);
    size_t got = fread(bytes, 1, size, f);
    fclose(f);
    wchar_t *text = (wchar_t *)convert("WCHAR_T", FILE_CHARSET, bytes, got, NULL);
    free(bytes);
    return text;
}

static int write_file(const char *path, const wchar_t *text)
{
    size_t len;
    char *bytes = convert(FILE_CHARSET, "WCHAR_T", (const char *)text, wcslen(text) * sizeof(wchar_t), &len);
    FILE *f = fopen(path, "wb");
    int ok = f && fwrite(bytes, 1, len, f) == len;
    if (f) fclose(f);
    free(bytes);
    return ok;
}

/* One line of the file: [start, end) without the line break, and next, the start of the next line. */
typedef struct { const wchar_t *start, *end, *next; } line_t;

static int next_line(const wchar_t *p, line_t *line)
{
    if (!*p) return 0;
    line->start = p;
    while (*p && *p != L'\n') p++;
    line->next = *p ? p + 1 : p;
    line->end = (p > line->start && p[-1] == L'\r') ? p - 1 : p;
    return 1;
}

static void trim(const wchar_t **s, const wchar_t **e)
{
    while (*s < *e && iswspace(**s)) (*s)++;
    while (*e > *s && iswspace((*e)[-1])) (*e)--;
}

static int same_name(const wchar_t *s, const wchar_t *e, const wchar_t *name)
{
    size_t n = wcslen(name);
    return (size_t)(e - s) == n && wcsncasecmp(s, name, n) == 0;
}

/* Section header: gives the name inside the brackets. */
static int is_section(const line_t *line, const wchar_t **s, const wchar_t **e)
{
    const wchar_t *ls = line->start, *le = line->end;
    trim(&ls, &le);
    if (ls >= le || *ls != L'[') return 0;
    const wchar_t *close = ls;
    while (close < le && *close != L']') close++;
    if (close >= le) return 0;
    *s = ls + 1; *e = close;
    trim(s, e);
    return 1;
}

/* Finds the key's line in the section: 1 when found (line and value set); otherwise insert_at is where
 * a new key goes (after the section's last non-blank line), or NULL when the section is missing. */
static int find_key(const wchar_t *text, const wchar_t *section, const wchar_t *key,
                    line_t *found, const wchar_t **vs, const wchar_t **ve, const wchar_t **insert_at)
{
    line_t line;
    const wchar_t *p = text, *s, *e;
    int in_section = 0;
    *insert_at = NULL;
    while (next_line(p, &line)) {
        p = line.next;
        if (is_section(&line, &s, &e)) {
            if (in_section) return 0;
            in_section = same_name(s, e, section);
            if (in_section) *insert_at = line.next;
            continue;
        }
        if (!in_section) continue;
        s = line.start; e = line.end;
        trim(&s, &e);
        if (s < e) *insert_at = line.next;
        const wchar_t *eq = s;
        while (eq < e && *eq != L'=') eq++;
        if (eq >= e) continue;
        const wchar_t *ks = s, *ke = eq;
        trim(&ks, &ke);
        if (!same_name(ks, ke, key)) continue;
        *found = line;
        *vs = eq + 1; *ve = e;
        trim(vs, ve);
        return 1;
    }
    return 0;
}

int GetPrivateProfileString(const uint16_t *lpAppName, const uint16_t *lpKeyName, const uint16_t *lpDefault,
                            uint16_t *lpReturnedString, int nSize, const uint16_t *lpFileName)
{
    if (!lpReturnedString || nSize <= 0) return 0;
    char *path = path_from_u16(lpFileName);
    wchar_t *text = read_file(path), *section = from_u16(lpAppName), *key = from_u16(lpKeyName);
    line_t line;
    const wchar_t *vs, *ve, *insert_at;
    wchar_t *value;
    if (find_key(text, section, key, &line, &vs, &ve, &insert_at)) {
        value = calloc(ve - vs + 1, sizeof(wchar_t));
        wmemcpy(value, vs, ve - vs);
    } else {
        value = from_u16(lpDefault);
    }
    size_t len;
    uint16_t *u16 = (uint16_t *)convert("UTF-16LE", "WCHAR_T", (const char *)value, wcslen(value) * sizeof(wchar_t), &len);
    int n = (int)(len / 2) < nSize - 1 ? (int)(len / 2) : nSize - 1;
    memcpy(lpReturnedString, u16, n * 2);
    lpReturnedString[n] = 0;
    free(u16); free(value); free(key); free(section); free(text); free(path);
    return n;
}

int WritePrivateProfileString(const uint16_t *lpAppName, const uint16_t *lpKeyName, const uint16_t *lpString,
                              const uint16_t *lpFileName)
{
    if (!lpAppName || !lpKeyName || !lpFileName) return 0;
    char *path = path_from_u16(lpFileName);
    wchar_t *text = read_file(path), *section = from_u16(lpAppName), *key = from_u16(lpKeyName);
    wchar_t *value = lpString ? from_u16(lpString) : NULL;
    size_t size = wcslen(text) + wcslen(section) + wcslen(key) + (value ? wcslen(value) : 0) + 16;
    wchar_t *out = calloc(size, sizeof(wchar_t));
    line_t line;
    const wchar_t *vs, *ve, *insert_at;
    if (find_key(text, section, key, &line, &vs, &ve, &insert_at)) {
        /* replace the value (or, with no value, delete the line), keeping the key as written */
        wcsncat(out, text, line.start - text);
        if (value) {
            const wchar_t *eq = line.start;
            while (*eq != L'=') eq++;
            wcsncat(out, line.start, eq + 1 - line.start); wcscat(out, value);
            wcsncat(out, line.end, line.next - line.end);
        }
        wcscat(out, line.next);
    } else if (!value) {
        wcscpy(out, text);
    } else if (insert_at) {
        /* new key after the section's last line */
        wcsncat(out, text, insert_at - text);
        if (insert_at > text && insert_at[-1] != L'\n') wcscat(out, L"\r\n");
        wcscat(out, key); wcscat(out, L"="); wcscat(out, value); wcscat(out, L"\r\n");
        wcscat(out, insert_at);
    } else {
        /* new section at the end of the file */
        wcscpy(out, text);
        size_t n = wcslen(out);
        if (n > 0 && out[n - 1] != L'\n') wcscat(out, L"\r\n");
        wcscat(out, L"["); wcscat(out, section); wcscat(out, L"]\r\n");
        wcscat(out, key); wcscat(out, L"="); wcscat(out, value); wcscat(out, L"\r\n");
    }
    int ok = write_file(path, out);
    free(out); free(value); free(key); free(section); free(text); free(path);
    return ok;
}

int FlashWindowEx(void *pfwi)
{
    (void)pfwi;
    return 0;
}
