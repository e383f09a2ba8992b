/* Stand-in for the native binn 1.0 library: reads binn objects for the calls src/Binn.cs imports. */
#include <stdint.h>
#include <string.h>

static uint64_t be(const unsigned char *p, int n) { uint64_t v = 0; while (n--) v = v << 8 | *p++; return v; }

/* size and count: 1 byte below 128, else 4 bytes big-endian with the top bit set */
static int rdsize(const unsigned char **p)
{
    int v = **p;
    if (v & 0x80) { v = (int)(be(*p, 4) & 0x7FFFFFFF); *p += 4; } else (*p)++;
    return v;
}

/* the byte after the value that starts at p */
static const unsigned char *skip(const unsigned char *p)
{
    const unsigned char *q = p + ((*p & 0x10) ? 2 : 1);
    int n;
    switch (*p & 0xE0) {
    case 0x00: return q;
    case 0x20: return q + 1;
    case 0x40: return q + 2;
    case 0x60: return q + 4;
    case 0x80: return q + 8;
    case 0xA0: n = rdsize(&q); return q + n + 1;
    case 0xC0: n = rdsize(&q); return q + n;
    default: return p + rdsize(&q);
    }
}

/* the value stored under key in an object (a pointer to its serialized bytes), or NULL */
static const unsigned char *find(void *obj, const char *key)
{
    const unsigned char *p = obj, *q, *end;
    int size, count;
    size_t klen;
    if (!p || *p != 0xE2 || !key) return NULL;
    q = p + 1;
    size = rdsize(&q);
    count = rdsize(&q);
    end = p + size;
    klen = strlen(key);
    while (count-- > 0 && q < end) {
        size_t n = *q++;
        if (n == klen && memcmp(q, key, n) == 0) return q + n;
        q = skip(q + n);
    }
    return NULL;
}

/* 1: integer in *i, 2: floating point in *d, 0: absent or not a number */
static int num(void *obj, const char *key, int64_t *i, double *d)
{
    const unsigned char *v = find(obj, key);
    uint32_t u; float f;
    if (!v) return 0;
    switch (*v) {
    case 0x20: *i = v[1]; return 1;
    case 0x21: *i = (int8_t)v[1]; return 1;
    case 0x40: *i = (uint16_t)be(v + 1, 2); return 1;
    case 0x41: *i = (int16_t)be(v + 1, 2); return 1;
    case 0x60: *i = (uint32_t)be(v + 1, 4); return 1;
    case 0x61: *i = (int32_t)be(v + 1, 4); return 1;
    case 0x80: case 0x81: *i = (int64_t)be(v + 1, 8); return 1;
    case 0x62: u = (uint32_t)be(v + 1, 4); memcpy(&f, &u, 4); *d = f; return 2;
    case 0x82: { uint64_t w = be(v + 1, 8); memcpy(d, &w, 8); return 2; }
    }
    return 0;
}

/* Integer getters read any integer type; a missing key or another type gives 0. */
#define INT_GETTER(name, T) T binn_object_##name(void *obj, const char *key) { int64_t i; double d; return num(obj, key, &i, &d) == 1 ? (T)i : 0; }
INT_GETTER(uint8, uint8_t)
INT_GETTER(uint16, uint16_t)
INT_GETTER(int32, int32_t)
INT_GETTER(uint32, uint32_t)

/* The float getter also converts integers, as binn's getters do. */
float binn_object_float(void *obj, const char *key)
{
    int64_t i; double d;
    switch (num(obj, key, &i, &d)) { case 1: return (float)i; case 2: return (float)d; }
    return 0;
}

int binn_object_bool(void *obj, const char *key)
{
    const unsigned char *v = find(obj, key);
    return v && *v == 0x01;
}

/* Strings and nested objects are returned in place: they live as long as the buffer. */
char *binn_object_str(void *obj, const char *key)
{
    const unsigned char *v = find(obj, key);
    if (!v || (*v & 0xF0) != 0xA0) return NULL;
    v++;
    rdsize(&v);
    return (char *)v;
}

void *binn_object_object(void *obj, const char *key)
{
    const unsigned char *v = find(obj, key);
    return v && *v == 0xE2 ? (void *)v : NULL;
}
