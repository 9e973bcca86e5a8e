/* Stand-in for the part of Windows' kernel32.dll that the program declares: the private-profile (INI
 * file) functions its settings live in. They read and write the file as Windows does: sections and
 * keys match without regard to case, a missing key gives the default (trailing blanks dropped), a
 * value in matching quotes loses them, a too small buffer is filled and the count says so, a NULL
 * section or key lists the section or key names (each ended by NUL, the list by a second NUL), a
 * NULL key deletes a section and a NULL value deletes a key, a new key goes to the end of its
 * section, a new section to the end of the file, and writing creates the file. Other lines stay as
 * they are. Mono looks for the exact name first for the ANSI declarations (strings arrive in UTF-8)
 * and for the W name first for the Unicode ones (UTF-16); the file is kept in UTF-8. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef uint16_t WCHAR;

typedef struct {
    char *data;   /* file content, without a UTF-8 byte order mark */
    size_t size;
    int bom;      /* the file started with a UTF-8 byte order mark */
    int exists;
} IniFile;

typedef struct {
    const char *start; /* line without its line break */
    size_t len;
} Line;

static void ini_load(const char *path, IniFile *f)
{
    FILE *fp = fopen(path, "rb");
    memset(f, 0, sizeof *f);
    if (!fp)
        return;
    f->exists = 1;
    fseek(fp, 0, SEEK_END);
    long n = ftell(fp);
    fseek(fp, 0, SEEK_SET);
    f->data = malloc(n > 0 ? (size_t)n + 1 : 1);
    f->size = n > 0 ? fread(f->data, 1, (size_t)n, fp) : 0;
    f->data[f->size] = 0;
    fclose(fp);
    if (f->size >= 3 && (unsigned char)f->data[0] == 0xEF && (unsigned char)f->data[1] == 0xBB && (unsigned char)f->data[2] == 0xBF) {
        f->bom = 1;
        memmove(f->data, f->data + 3, f->size - 2);
        f->size -= 3;
    }
}

static size_t ini_lines(const IniFile *f, Line **out)
{
    size_t count = 0, cap = 16;
    Line *lines = malloc(cap * sizeof *lines);
    const char *p = f->data, *end = f->data + f->size;
    while (p && p < end) {
        const char *nl = memchr(p, '\n', (size_t)(end - p));
        const char *stop = nl ? nl : end;
        size_t len = (size_t)(stop - p);
        if (len > 0 && p[len - 1] == '\r')
            len--;
        if (count == cap)
            lines = realloc(lines, (cap *= 2) * sizeof *lines);
        lines[count].start = p;
        lines[count].len = len;
        count++;
        p = nl ? nl + 1 : end;
    }
    *out = lines;
    return count;
}

static int is_blank(char c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\v' || c == '\f';
}

static void trim(const char **s, size_t *len)
{
    while (*len > 0 && is_blank(**s)) {
        (*s)++;
        (*len)--;
    }
    while (*len > 0 && is_blank((*s)[*len - 1]))
        (*len)--;
}

static int same_name(const char *a, size_t alen, const char *b)
{
    size_t blen = strlen(b);
    trim(&b, &blen);
    return alen == blen && strncasecmp(a, b, alen) == 0;
}

/* A section header "[name]": gives the name, trimmed. */
static int section_name(const Line *l, const char **name, size_t *len)
{
    const char *s = l->start;
    size_t n = l->len;
    trim(&s, &n);
    if (n == 0 || s[0] != '[')
        return 0;
    const char *close = NULL;
    for (size_t i = n; i > 1; i--)
        if (s[i - 1] == ']') {
            close = s + i - 1;
            break;
        }
    *name = s + 1;
    *len = close ? (size_t)(close - s - 1) : n - 1;
    trim(name, len);
    return 1;
}

/* A key line "key=value" (or a bare "key"): gives the trimmed key and the trimmed value. */
static int key_line(const Line *l, const char **key, size_t *klen, const char **value, size_t *vlen)
{
    const char *s = l->start;
    size_t n = l->len;
    trim(&s, &n);
    if (n == 0 || s[0] == ';' || s[0] == '[')
        return 0;
    const char *eq = memchr(s, '=', n);
    *key = s;
    *klen = eq ? (size_t)(eq - s) : n;
    trim(key, klen);
    *value = eq ? eq + 1 : s + n;
    *vlen = eq ? (size_t)(s + n - eq - 1) : 0;
    trim(value, vlen);
    return 1;
}

/* Index of the first line of the section's body, or -1; *end gets the index after its last line. */
static long find_section(const Line *lines, size_t count, const char *section, size_t *end)
{
    for (size_t i = 0; i < count; i++) {
        const char *name;
        size_t len;
        if (section_name(&lines[i], &name, &len) && same_name(name, len, section)) {
            size_t j = i + 1;
            while (j < count && !section_name(&lines[j], &name, &len))
                j++;
            *end = j;
            return (long)(i + 1);
        }
    }
    return -1;
}

static long find_key(const Line *lines, size_t from, size_t to, const char *key)
{
    for (size_t i = from; i < to; i++) {
        const char *k, *v;
        size_t kl, vl;
        if (key_line(&lines[i], &k, &kl, &v, &vl) && same_name(k, kl, key))
            return (long)i;
    }
    return -1;
}

/* A list of names, each ended by NUL. */
typedef struct {
    char *data;
    size_t len;
} NameList;

static void list_add(NameList *list, const char *name, size_t len)
{
    list->data = realloc(list->data, list->len + len + 1);
    memcpy(list->data + list->len, name, len);
    list->data[list->len + len] = 0;
    list->len += len + 1;
}

/* The section names (section == NULL) or the key names of a section. */
static NameList read_names(const char *path, const char *section)
{
    IniFile f;
    Line *lines;
    NameList list = { NULL, 0 };
    ini_load(path, &f);
    size_t count = ini_lines(&f, &lines);
    if (!section) {
        for (size_t i = 0; i < count; i++) {
            const char *name;
            size_t len;
            if (section_name(&lines[i], &name, &len) && len > 0)
                list_add(&list, name, len);
        }
    } else {
        size_t end = 0;
        long from = find_section(lines, count, section, &end);
        for (long i = from; i >= 0 && i < (long)end; i++) {
            const char *k, *v;
            size_t kl, vl;
            if (key_line(&lines[i], &k, &kl, &v, &vl))
                list_add(&list, k, kl);
        }
    }
    free(lines);
    free(f.data);
    return list;
}

/* The value of a key, without surrounding quotes, or the default without its trailing blanks. */
static char *read_value(const char *path, const char *section, const char *key, const char *def)
{
    IniFile f;
    Line *lines;
    char *result = NULL;
    ini_load(path, &f);
    size_t count = ini_lines(&f, &lines);
    size_t end;
    long from = find_section(lines, count, section, &end);
    long at = from < 0 ? -1 : find_key(lines, (size_t)from, end, key);
    if (at >= 0) {
        const char *k, *v;
        size_t kl, vl;
        key_line(&lines[at], &k, &kl, &v, &vl);
        if (vl >= 2 && (v[0] == '"' || v[0] == '\'') && v[vl - 1] == v[0]) {
            v++;
            vl -= 2;
        }
        result = malloc(vl + 1);
        memcpy(result, v, vl);
        result[vl] = 0;
    } else {
        size_t len = def ? strlen(def) : 0;
        while (len > 0 && is_blank(def[len - 1]))
            len--;
        result = malloc(len + 1);
        if (len)
            memcpy(result, def, len);
        result[len] = 0;
    }
    free(lines);
    free(f.data);
    return result;
}

/* Rewrites the file: the section's key set, the key deleted (value == NULL), or the section
 * deleted (key == NULL). */
static long write_value(const char *path, const char *section, const char *key, const char *value)
{
    if (!section || !path)
        return 0;
    IniFile f;
    Line *lines;
    ini_load(path, &f);
    size_t count = ini_lines(&f, &lines);
    /* New lines end as the file's lines do; a new file gets Windows' CR LF. */
    const char *eol = f.size > 0 && memchr(f.data, '\n', f.size) && !memchr(f.data, '\r', f.size) ? "\n" : "\r\n";
    size_t end = 0;
    long from = find_section(lines, count, section, &end);
    long at = from >= 0 && key ? find_key(lines, (size_t)from, end, key) : -1;
    long skip_from = -1, skip_to = -1; /* lines left out */
    long insert_after = -1;            /* the key's new line goes after this line */
    if (!key) {
        skip_from = from - 1;
        skip_to = (long)end;
    } else if (!value) {
        skip_from = at;
        skip_to = at + 1;
    } else if (at < 0 && from >= 0) {
        /* after the section's last line that is not blank, or right after its header */
        insert_after = from - 1;
        for (long i = from; i < (long)end; i++) {
            const char *s = lines[i].start;
            size_t n = lines[i].len;
            trim(&s, &n);
            if (n > 0)
                insert_after = i;
        }
    }
    if ((!key && from < 0) || (key && !value && at < 0)) {
        free(lines);
        free(f.data);
        return 1; /* nothing to delete */
    }

    FILE *fp = fopen(path, "wb");
    if (!fp) {
        free(lines);
        free(f.data);
        return 0;
    }
    const char *k = key;
    size_t klen = key ? strlen(key) : 0;
    if (key)
        trim(&k, &klen);
    if (f.bom)
        fwrite("\xEF\xBB\xBF", 1, 3, fp);
    for (long i = 0; i < (long)count; i++) {
        if (key && value && i == at) {
            fprintf(fp, "%.*s=%s%s", (int)klen, k, value, eol);
            continue;
        }
        if (!(i >= skip_from && i < skip_to))
            fprintf(fp, "%.*s%s", (int)lines[i].len, lines[i].start, eol);
        if (key && value && i == insert_after)
            fprintf(fp, "%.*s=%s%s", (int)klen, k, value, eol);
    }
    if (key && value && from < 0)
        fprintf(fp, "[%s]%s%.*s=%s%s", section, eol, (int)klen, k, value, eol);
    int failed = ferror(fp);
    fclose(fp);
    free(lines);
    free(f.data);
    return failed ? 0 : 1;
}

static unsigned get_string_utf8(const char *section, const char *key, const char *def, char *buffer, unsigned size, const char *path)
{
    if (!section || !key) {
        NameList list = read_names(path, section);
        char *data = list.data;
        size_t len = list.len;
        unsigned r;
        if (!buffer || size == 0)
            r = 0;
        else if (size == 1)
            r = (buffer[0] = 0);
        else if (len + 1 > size) {
            memcpy(buffer, data, size - 2);
            buffer[size - 2] = 0;
            buffer[size - 1] = 0;
            r = size - 2;
        } else {
            if (len)
                memcpy(buffer, data, len);
            buffer[len] = 0;
            r = (unsigned)len;
        }
        free(data);
        return r;
    }
    char *value = read_value(path, section, key, def);
    size_t len = strlen(value);
    unsigned r = 0;
    if (buffer && size > 0) {
        size_t n = len < size ? len : size - 1;
        memcpy(buffer, value, n);
        buffer[n] = 0;
        r = (unsigned)n;
    }
    free(value);
    return r;
}

/* ---- ANSI entry points (Mono passes UTF-8 here) ---- */

unsigned GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, unsigned size, const char *path)
{
    return get_string_utf8(section, key, def, buffer, size, path);
}

/* Declared by the program as returning a 64-bit long: the full register is set. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    if (!section && !key && !value)
        return 0; /* flushing the cache: Windows answers FALSE */
    return write_value(path, section, key, value);
}

/* ---- Unicode entry points (UTF-16) ---- */

static char *to_utf8(const WCHAR *s)
{
    if (!s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800) {
            *o++ = (char)(0xC0 | (c >> 6));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | (c >> 12));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | (c >> 18));
            *o++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = 0;
    return out;
}

/* UTF-8 (len bytes, NULs kept) to UTF-16; *outlen gets the count of units. */
static WCHAR *to_utf16(const char *s, size_t len, size_t *outlen)
{
    WCHAR *out = malloc((len + 1) * sizeof(WCHAR)), *o = out;
    const unsigned char *p = (const unsigned char *)s, *end = p + len;
    while (p < end) {
        uint32_t c = *p++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && p < end)
            c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            *o++ = (WCHAR)(0xD800 + (c >> 10));
            *o++ = (WCHAR)(0xDC00 + (c & 0x3FF));
        } else
            *o++ = (WCHAR)c;
    }
    *outlen = (size_t)(o - out);
    *o = 0;
    return out;
}

static unsigned names_utf16(const char *section, WCHAR *buffer, unsigned size, const char *path)
{
    NameList list = read_names(path, section);
    size_t len;
    WCHAR *names = to_utf16(list.data ? list.data : "", list.len, &len);
    unsigned r;
    free(list.data);
    if (!buffer || size == 0)
        r = 0;
    else if (size == 1)
        r = (buffer[0] = 0);
    else if (len + 1 > size) {
        memcpy(buffer, names, (size - 2) * sizeof(WCHAR));
        buffer[size - 2] = 0;
        buffer[size - 1] = 0;
        r = size - 2;
    } else {
        memcpy(buffer, names, len * sizeof(WCHAR));
        buffer[len] = 0;
        r = (unsigned)len;
    }
    free(names);
    return r;
}

unsigned GetPrivateProfileSectionNamesW(WCHAR *buffer, unsigned size, const WCHAR *file)
{
    char *path = to_utf8(file);
    unsigned r = names_utf16(NULL, buffer, size, path);
    free(path);
    return r;
}

long WritePrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *value, const WCHAR *file)
{
    if (!section && !key && !value)
        return 0;
    char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value), *path = to_utf8(file);
    long r = write_value(path, s, k, v);
    free(s);
    free(k);
    free(v);
    free(path);
    return r;
}
