/* Stand-in support (not vendor code): reads the sample drive model's parameter table and keeps the
 * drive's register memory, answering the MEMOBUS frames the communication engine sends
 * (001 Driver/CommunicationApiWrapperBase.cs): read 0x4E and write 0x4F. */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "table.h"

int table_numeric_id(const char *name)
{
    char digits[32];
    int n = 0;
    if (!isalpha((unsigned char)name[0]))
        return -1;
    n = snprintf(digits, sizeof digits, "%d", toupper((unsigned char)name[0]) - 64);
    for (const char *p = name + 1; *p && n < (int)sizeof digits - 1; p++)
        if (isalnum((unsigned char)*p))
            digits[n++] = *p;
    digits[n] = 0;
    return atoi(digits);
}

/* Next field of a line: a word, where a "quoted text" may hold spaces (quotes dropped), as in
 * "Password" or 0="Operation Only". Returns NULL at the end of the line. */
static char *next_field(char **cursor)
{
    char *p = *cursor, *start, *out;
    int quoted = 0;
    while (*p == ' ' || *p == '\t')
        p++;
    if (!*p || *p == '\n' || *p == '\r' || *p == '#')
        return NULL;
    start = out = p;
    for (; *p && (quoted || !isspace((unsigned char)*p)); p++) {
        if (*p == '"')
            quoted = !quoted;
        else
            *out++ = *p;
    }
    if (*p)
        p++;
    *out = 0;
    *cursor = p;
    return start;
}

static int add_text(param_table *t, const char *text)
{
    if (t->n_texts >= MAX_TEXTS)
        return 0;
    t->texts[t->n_texts] = strdup(text);
    return t->n_texts++;
}

static int number(const char *s)
{
    return (s && strcmp(s, "-") != 0) ? (int)strtol(s, NULL, 0) : -1;
}

int table_load_beside(param_table *t, const void *self)
{
    Dl_info info;
    char path[4096], line[1024];
    FILE *f;

    memset(t, 0, sizeof *t);
    t->init_reg = t->enter_reg = -1;
    add_text(t, "");    /* message id 0: no text */
    if (!dladdr(self, &info) || !info.dli_fname)
        return 0;
    snprintf(path, sizeof path, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "%s", TABLE_FILE);
    if (!(f = fopen(path, "r")))
        return 0;

    while (fgets(line, sizeof line, f)) {
        char *cursor = line, *first = next_field(&cursor);
        if (!first)
            continue;
        if (strcmp(first, "@init") == 0) {
            t->init_reg = number(next_field(&cursor));
            t->init_code = number(next_field(&cursor));
            continue;
        }
        if (strcmp(first, "@enter") == 0) {
            t->enter_reg = number(next_field(&cursor));
            continue;
        }
        if (t->n_params >= MAX_PARAMS)
            break;
        /* name reg mon lower upper default digits decimals type unit access text [value=text ...] */
        param_entry *p = &t->params[t->n_params];
        memset(p, 0, sizeof *p);
        snprintf(p->name, sizeof p->name, "%s", first);
        p->id = table_numeric_id(first);
        p->reg = number(next_field(&cursor));
        p->mon = number(next_field(&cursor));
        p->lower = number(next_field(&cursor));
        p->upper = number(next_field(&cursor));
        p->def = number(next_field(&cursor));
        p->digits = number(next_field(&cursor));
        p->decimals = number(next_field(&cursor));
        p->disp_type = number(next_field(&cursor));
        char *unit = next_field(&cursor), *access = next_field(&cursor), *text = next_field(&cursor), *sel;
        snprintf(p->unit, sizeof p->unit, "%s", (unit && strcmp(unit, "-") != 0) ? unit : "");
        p->read_only = access && strcmp(access, "ro") == 0;
        p->msg_id = add_text(t, text ? text : "");
        while ((sel = next_field(&cursor)) && p->n_selects < MAX_SELECTS) {
            char *eq = strchr(sel, '=');
            if (!eq)
                continue;
            *eq = 0;
            p->selects[p->n_selects].value = (int)strtol(sel, NULL, 0);
            p->selects[p->n_selects].msg_id = add_text(t, eq + 1);
            p->n_selects++;
        }
        t->n_params++;
    }
    fclose(f);
    return 1;
}

param_entry *table_find(param_table *t, int id)
{
    for (int i = 0; i < t->n_params; i++)
        if (t->params[i].id == id)
            return &t->params[i];
    return NULL;
}

void drive_init(drive_memory *d, const param_table *t)
{
    memset(d, 0, sizeof *d);
    for (int i = 0; i < t->n_params; i++) {
        const param_entry *p = &t->params[i];
        /* A parameter's register, and its monitor register when it has its own. */
        if (p->reg >= 0 && p->reg < 65536) {
            d->flags[p->reg] = REG_EXISTS | (p->read_only ? REG_READONLY : 0) | (p->lower < 0 ? REG_SIGNED : 0);
            d->initial[p->reg] = (unsigned short)p->def;
            d->lower[p->reg] = p->lower;
            d->upper[p->reg] = p->upper;
        }
        /* Monitors are 32 bits wide: two read-only registers, high word first. */
        if (p->mon >= 0 && p->mon + 1 < 65536 && p->mon != p->reg) {
            d->flags[p->mon] = d->flags[p->mon + 1] = REG_EXISTS | REG_READONLY;
        }
    }
    d->init_reg = t->init_reg;
    d->init_code = t->init_code;
    d->enter_reg = t->enter_reg;
    drive_reset(d);
}

void drive_reset(drive_memory *d)
{
    memcpy(d->value, d->initial, sizeof d->value);
}

static int in_limits(drive_memory *d, int reg, unsigned short v)
{
    if (d->upper[reg] < d->lower[reg])  /* no limits given */
        return 1;
    int value = (d->flags[reg] & REG_SIGNED) ? (short)v : v;
    return value >= d->lower[reg] && value <= d->upper[reg];
}

static int error_answer(const unsigned char *req, unsigned char *res, int code)
{
    res[0] = req[0];
    res[1] = (unsigned char)(req[1] + 0x80);
    res[2] = (unsigned char)code;
    return 3;
}

int drive_answer(drive_memory *d, const unsigned char *req, int len, unsigned char *res, int offset)
{
    if (len < 6)
        return error_answer(req, res, 3);
    int start = ((req[2] << 8) | req[3]) + offset, count = (req[4] << 8) | req[5];

    if (req[1] == 0x4E) {
        if (count < 1 || count > 16)
            return error_answer(req, res, 3);
        for (int i = 0; i < count; i++)
            if (start + i > 0xFFFF || !(d->flags[start + i] & REG_EXISTS))
                return error_answer(req, res, 2);
        res[0] = req[0];
        res[1] = 0x4E;
        res[2] = (unsigned char)(count * 2);
        for (int i = 0; i < count; i++) {
            res[3 + 2 * i] = (unsigned char)(d->value[start + i] >> 8);
            res[4 + 2 * i] = (unsigned char)d->value[start + i];
        }
        return 3 + count * 2;
    }

    if (req[1] == 0x4F) {
        if (count < 1 || count > 16 || len < 7 + count * 2 || req[6] != count * 2)
            return error_answer(req, res, 3);
        for (int i = 0; i < count; i++) {
            int reg = start + i;
            unsigned short v = (unsigned short)((req[7 + 2 * i] << 8) | req[8 + 2 * i]);
            if (reg > 0xFFFF || !(d->flags[reg] & REG_EXISTS))
                return error_answer(req, res, 2);
            if (d->flags[reg] & REG_READONLY)
                return error_answer(req, res, 0x23);
            if (!in_limits(d, reg, v))
                return error_answer(req, res, 0x21);
        }
        for (int i = 0; i < count; i++)
            d->value[start + i] = (unsigned short)((req[7 + 2 * i] << 8) | req[8 + 2 * i]);
        /* The enter command: a drive asked to initialise (init register holding the init code)
         * goes back to its factory values, which erases the program. */
        if (start <= d->enter_reg && d->enter_reg < start + count
            && d->init_reg >= 0 && d->value[d->init_reg] == d->init_code)
            drive_reset(d);
        memcpy(res, req, 6);
        return 6;
    }

    return error_answer(req, res, 1);
}

unsigned short crc16(const unsigned char *buf, int len)
{
    unsigned int crc = 0xFFFF;
    for (int i = 0; i < len; i++) {
        crc ^= buf[i];
        for (int b = 0; b < 8; b++)
            crc = (crc & 1) ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return (unsigned short)crc;
}
