/* Stand-in for a drive model's parameter library (the DLLNAME/SIMULATIONDLLNAME of the drive
 * model database), answering the calls of 009 ParameterApiWrapper.cs from ParameterTable.txt
 * beside this library: ids, registers, limits, defaults, units, display types, texts, select
 * values and monitor registers. Values set here are the library's own copy (the EEPROM table). */
#include <stdint.h>
#include <string.h>
#include "table.h"

#define OK 0
#define ERR_ID 1
#define ERR_RANGE 2

static param_table table;
static int loaded;
static int values[MAX_PARAMS], staged[MAX_PARAMS], is_staged[MAX_PARAMS];

static param_entry *find(int id)
{
    return loaded ? table_find(&table, id) : NULL;
}

static int index_of(const param_entry *p)
{
    return (int)(p - table.params);
}

static void copy_wide(uint16_t *out, uint32_t size, const char *text)
{
    uint32_t i = 0;
    if (!out || size == 0)
        return;
    for (; text[i] && i + 1 < size; i++)
        out[i] = (unsigned char)text[i];
    out[i] = 0;
}

uint32_t InitDLL(int terminal_id)
{
    (void)terminal_id;
    if (!loaded && !table_load_beside(&table, (void *)InitDLL))
        return 1;
    loaded = 1;
    for (int i = 0; i < table.n_params; i++) {
        values[i] = table.params[i].def;
        is_staged[i] = 0;
    }
    return OK;
}

uint32_t Param_SetValue(int id, int value)
{
    param_entry *p = find(id);
    if (!p)
        return ERR_ID;
    if (p->lower <= p->upper && (value < p->lower || value > p->upper))
        return ERR_RANGE;
    staged[index_of(p)] = value;
    is_staged[index_of(p)] = 1;
    return OK;
}

uint32_t Param_SetEnter(void)
{
    for (int i = 0; i < table.n_params; i++)
        if (is_staged[i]) {
            values[i] = staged[i];
            is_staged[i] = 0;
        }
    return OK;
}

#define GETTER(name, expr) \
    uint32_t name(int id, intptr_t *out) \
    { \
        param_entry *p = find(id); \
        if (!p) \
            return ERR_ID; \
        *out = (expr); \
        return OK; \
    }

GETTER(Param_GetValue, values[index_of(p)])
GETTER(Param_GetDefVal, p->def)
GETTER(Param_GetUpperLim, p->upper)
GETTER(Param_GetLowerLim, p->lower)
GETTER(Param_GetDigit, p->digits)
GETTER(Param_GetDecimal, p->decimals)
GETTER(Param_GetRegNo, p->reg)
GETTER(Param_GetDispType, p->disp_type)
GETTER(Param_GetInvMessageID, p->msg_id)
GETTER(SelVal_GetValueCount, p->n_selects)

uint32_t Mon_GetRegNo(int id, intptr_t *out)
{
    param_entry *p = find(id);
    if (!p || p->mon < 0)
        return ERR_ID;
    *out = p->mon;
    return OK;
}

uint32_t Param_GetUnitName(int id, uint32_t size, uint16_t *out)
{
    param_entry *p = find(id);
    if (!p)
        return ERR_ID;
    copy_wide(out, size, p->unit);
    return OK;
}

uint32_t SelVal_GetValue(int id, int index, intptr_t *out)
{
    param_entry *p = find(id);
    if (!p || index < 0 || index >= p->n_selects)
        return ERR_ID;
    *out = p->selects[index].value;
    return OK;
}

uint32_t SelVal_GetInvMessageID(int id, int value, intptr_t *out)
{
    param_entry *p = find(id);
    for (int i = 0; p && i < p->n_selects; i++)
        if (p->selects[i].value == value) {
            *out = p->selects[i].msg_id;
            return OK;
        }
    return ERR_ID;
}

/* The table holds one language; every language code gets its text. */
uint32_t GetResourceString(int message_id, int language, uint32_t size, uint16_t *out)
{
    (void)language;
    if (!loaded || message_id <= 0 || message_id >= table.n_texts)
        return ERR_ID;
    copy_wide(out, size, table.texts[message_id]);
    return OK;
}

/* The EEPROM table: each parameter's value as a 16-bit word, high byte first, in table order. */
uint32_t Backup_EEPROMTable(uint8_t *data, intptr_t *size)
{
    if (!loaded)
        return ERR_ID;
    for (int i = 0; i < table.n_params; i++) {
        data[2 * i] = (uint8_t)(values[i] >> 8);
        data[2 * i + 1] = (uint8_t)values[i];
    }
    *size = table.n_params * 2;
    return OK;
}

uint32_t Restore_EEPROMTable(const uint8_t *data, uint32_t size)
{
    if (!loaded || !data)
        return ERR_ID;
    for (int i = 0; i < table.n_params && 2u * i + 1 < size; i++) {
        int v = (data[2 * i] << 8) | data[2 * i + 1];
        values[i] = table.params[i].lower < 0 ? (int16_t)v : v;
    }
    return OK;
}
