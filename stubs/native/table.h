/* Stand-in support, not a vendor header: the parameter table of the sample drive model
 * (ParameterTable.txt, format in that file), read by the parameter-library, GEM and CMIF
 * stand-ins, and the drive's register memory that answers MEMOBUS read (0x4E) and write
 * (0x4F) frames. */
#ifndef FENRIRIX_NATIVE_TABLE_H
#define FENRIRIX_NATIVE_TABLE_H

#define TABLE_FILE "ParameterTable.txt"
#define MAX_PARAMS 512
#define MAX_SELECTS 16
#define MAX_TEXTS 4096

typedef struct {
    int value;
    int msg_id;
} select_value;

typedef struct {
    char name[16];
    int id;                 /* numeric id: letter position (A=1) then the remaining digits */
    int reg, mon;           /* register, monitor register (-1: none) */
    int lower, upper, def;
    int digits, decimals, disp_type;
    char unit[16];
    int msg_id;             /* text of the description */
    int read_only;
    int n_selects;
    select_value selects[MAX_SELECTS];
} param_entry;

typedef struct {
    int n_params;
    param_entry params[MAX_PARAMS];
    int n_texts;
    char *texts[MAX_TEXTS];     /* message id i -> text */
    int init_reg, init_code;    /* the drive initialises when entered with init_reg == init_code */
    int enter_reg;              /* register whose write is the enter command */
} param_table;

/* Loads TABLE_FILE from the folder holding the shared object that contains `self`. */
int table_load_beside(param_table *t, const void *self);
param_entry *table_find(param_table *t, int id);
int table_numeric_id(const char *name);

/* Register memory of the drive. */
#define REG_EXISTS 1
#define REG_READONLY 2
#define REG_SIGNED 4
typedef struct {
    unsigned short value[65536], initial[65536];
    unsigned char flags[65536];
    int lower[65536], upper[65536];
    int init_reg, init_code, enter_reg;
} drive_memory;

void drive_init(drive_memory *d, const param_table *t);
void drive_reset(drive_memory *d);
/* Answers one MEMOBUS frame (no CRC, no header) in `res`; returns the answer's length.
 * `offset` is added to the addresses of the request (1 over TCP, where hosts send address - 1). */
int drive_answer(drive_memory *d, const unsigned char *req, int len, unsigned char *res, int offset);

unsigned short crc16(const unsigned char *buf, int len);

#endif
