/* Stand-in for CMIF.dll, the drive maker's communication platform interface, with the drive behind
 * it: exports the eight functions the communication engine calls (001 Driver/CommunicationApiWrapper.cs).
 * Logical port settings are kept in CmPorts.xml beside this library, in PortInfo.xml's form.
 * The drive is a register memory laid out by ParameterTable.txt beside this library; it answers
 * at 127.0.0.1 (this machine) and, on serial links, at unit address 1Fh. A message to any other
 * address gets no answer: after the port's timeout it fails with the platform's read-timeout code.
 * No network. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <dlfcn.h>
#include <dirent.h>
#include "table.h"

#define CMERR_READ_TIMEOUT 0x2000075Du
#define CMERR_HANDLE 0x20000001u
#define MAX_PORTS 16
#define DRIVE_UNIT 0x1F /* the drive's address on serial links: the program's default device address (31) */

#pragma pack(push, 1)
typedef struct { uint8_t line, device, module; } relay;
typedef struct {
    uint16_t method;
    uint32_t timeout, logon_timeout;
    uint16_t retry;
    uint8_t attribute, direction;
    uint16_t unit;
    uint32_t ip;
    uint8_t relay_count;
    relay relays[8];
    uint16_t device, network, station;
} open_params;
typedef struct { uint8_t *send; uint32_t send_size; uint16_t protocol; } user_req;
typedef struct { uint32_t receive_size; uint8_t *receive; uint32_t response_size; } user_ans;
#pragma pack(pop)

static param_table table;
static drive_memory drive;
static int drive_ready;
static struct { int open; open_params params; uint16_t protocol; } ports[MAX_PORTS];

/* ---- logical port settings ---- */

typedef struct { int no; char type[16]; char *inner; } port_setting;

static void store_path(char *path, size_t size, const char *file)
{
    Dl_info info;
    dladdr((void *)store_path, &info);
    snprintf(path, size, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, size - (slash ? (size_t)(slash + 1 - path) : 0), "%s", file);
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = calloc(1, n + 1);
    if (fread(text, 1, n, f) != (size_t)n)
        text[0] = 0;
    fclose(f);
    return text;
}

static void attribute(const char *tag, const char *tag_end, const char *name, char *out, size_t size)
{
    char key[32];
    snprintf(key, sizeof key, " %s=\"", name);
    const char *p = strstr(tag, key);
    out[0] = 0;
    if (p && p < tag_end) {
        p += strlen(key);
        const char *q = strchr(p, '"');
        snprintf(out, size, "%.*s", (int)(q - p), p);
    }
}

/* Reads the LogicalPort elements of a PortInfo.xml-shaped file. */
static int parse_ports(const char *path, port_setting *out, int max)
{
    char *text = read_file(path), no[16];
    int n = 0;
    if (!text)
        return 0;
    for (char *p = text; n < max && (p = strstr(p, "<LogicalPort")); ) {
        char *tag_end = strchr(p, '>');
        if (!tag_end)
            break;
        if (p[12] != ' ' && p[12] != '>') {
            p = tag_end;
            continue;
        }
        attribute(p, tag_end, "No", no, sizeof no);
        attribute(p, tag_end, "Type", out[n].type, sizeof out[n].type);
        out[n].no = atoi(no);
        char *end = tag_end[-1] == '/' ? tag_end : strstr(tag_end, "</LogicalPort>");
        if (!end)
            break;
        out[n].inner = strndup(tag_end + 1, end == tag_end ? 0 : end - tag_end - 1);
        n++;
        p = end + 1;
    }
    free(text);
    return n;
}

/* Writes the ports as PortInfo.xml does the platform: "No" first, then "Type". */
static int write_ports(const char *path, port_setting *ports_, int n, intptr_t only)
{
    FILE *f = fopen(path, "w");
    if (!f)
        return 0;
    fprintf(f, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<PortSetting>\n");
    for (int i = 0; i < n; i++)
        if (only < 0 || ports_[i].no == only)
            fprintf(f, "  <LogicalPort No=\"%d\" Type=\"%s\">%s</LogicalPort>\n", ports_[i].no, ports_[i].type, ports_[i].inner);
    fprintf(f, "</PortSetting>\n");
    fclose(f);
    return 1;
}

static void free_ports(port_setting *p, int n)
{
    for (int i = 0; i < n; i++)
        free(p[i].inner);
}

static int remove_port(port_setting *p, int n, int no)
{
    for (int i = 0; i < n; i++)
        if (p[i].no == no) {
            free(p[i].inner);
            p[i] = p[--n];
            i--;
        }
    return n;
}

unsigned char CmGetLogicalPortSetting(const char *path, intptr_t port_no)
{
    char store[4096];
    port_setting stored[MAX_PORTS];
    store_path(store, sizeof store, "CmPorts.xml");
    int n = parse_ports(store, stored, MAX_PORTS);
    int ok = write_ports(path, stored, n, port_no);
    free_ports(stored, n);
    return (unsigned char)ok;
}

unsigned char CmSetLogicalPortSetting(const char *path, intptr_t port_no)
{
    char store[4096];
    port_setting stored[MAX_PORTS + 1], given[MAX_PORTS];
    store_path(store, sizeof store, "CmPorts.xml");
    int n = remove_port(stored, parse_ports(store, stored, MAX_PORTS), (int)port_no);
    int m = parse_ports(path, given, MAX_PORTS);
    for (int i = 0; i < m; i++)
        if (given[i].no == port_no && n < MAX_PORTS) {
            stored[n++] = given[i];
            given[i].inner = NULL;
        }
    int ok = write_ports(store, stored, n, -1);
    free_ports(stored, n);
    free_ports(given, m);
    return (unsigned char)ok;
}

unsigned char CmClearLogicalPortSetting(intptr_t port_no)
{
    char store[4096];
    port_setting stored[MAX_PORTS];
    store_path(store, sizeof store, "CmPorts.xml");
    int n = remove_port(stored, parse_ports(store, stored, MAX_PORTS), (int)port_no);
    int ok = write_ports(store, stored, n, -1);
    free_ports(stored, n);
    return (unsigned char)ok;
}

/* 1 while the CmServer stand-in (CmServer.exe) runs on this machine, 0 before it is up. */
unsigned char CmIsCommunicate(void)
{
    DIR *proc = opendir("/proc");
    struct dirent *entry;
    int up = 0;
    while (proc && !up && (entry = readdir(proc))) {
        char path[300], name[32];
        snprintf(path, sizeof path, "/proc/%s/comm", entry->d_name);
        FILE *f = fopen(path, "r");
        if (f) {
            up = fgets(name, sizeof name, f) && strcmp(name, "CmServer.exe\n") == 0;
            fclose(f);
        }
    }
    if (proc)
        closedir(proc);
    return (unsigned char)up;
}

/* ---- connections and messages ---- */

static int port_index(void *handle)
{
    intptr_t i = (intptr_t)handle - 1;
    return (i >= 0 && i < MAX_PORTS && ports[i].open) ? (int)i : -1;
}

static int is_tcp(const open_params *p)
{
    return p->method >= 1 && p->method <= 4;
}

void *CmPortOpen(const open_params *params)
{
    if (!drive_ready) {
        table_load_beside(&table, (void *)CmPortOpen);
        drive_init(&drive, &table);
        drive_ready = 1;
    }
    for (int i = 0; i < MAX_PORTS; i++)
        if (!ports[i].open) {
            ports[i].open = 1;
            ports[i].params = *params;
            ports[i].protocol = 0;
            return (void *)(intptr_t)(i + 1);
        }
    return NULL;
}

uint32_t CmSetEthernetProtocol(void *handle, uint16_t protocol)
{
    int i = port_index(handle);
    if (i < 0)
        return CMERR_HANDLE;
    ports[i].protocol = protocol;
    return 0;
}

uint32_t CmPortClose(void *handle)
{
    int i = port_index(handle);
    if (i < 0)
        return CMERR_HANDLE;
    ports[i].open = 0;
    return 0;
}

uint32_t CmUserCustomMessage(void *handle, const user_req *req, user_ans *ans)
{
    int i = port_index(handle);
    if (i < 0 || !req || !ans)
        return CMERR_HANDLE;
    const open_params *p = &ports[i].params;
    const uint8_t *ip = (const uint8_t *)&p->ip;
    int tcp = is_tcp(p);
    int addressed = tcp ? (ip[0] == 127 && ip[1] == 0 && ip[2] == 0 && ip[3] == 1) : (req->send_size > 0 && req->send[0] == DRIVE_UNIT);
    if (!addressed) {
        usleep((p->timeout < 10000 ? p->timeout : 10000) * 1000u);
        return CMERR_READ_TIMEOUT;
    }

    unsigned char answer[64];
    int header = tcp ? 6 : 0, n;
    if (tcp) {
        /* 4 bytes of zeros, then the frame length, high byte first, then the frame. */
        int len = (req->send[4] << 8) | req->send[5];
        if (req->send_size < 6 || len != (int)req->send_size - 6)
            return CMERR_HANDLE;
        n = drive_answer(&drive, req->send + 6, len, answer, 1);
    } else {
        /* The frame, then its CRC-16, low byte first. */
        int len = (int)req->send_size - 2;
        if (len < 2 || crc16(req->send, len) != (req->send[len] | (req->send[len + 1] << 8)))
            return CMERR_READ_TIMEOUT;
        n = drive_answer(&drive, req->send, len, answer, 0);
        unsigned short crc = crc16(answer, n);
        answer[n++] = (unsigned char)crc;
        answer[n++] = (unsigned char)(crc >> 8);
    }
    if ((uint32_t)(header + n) > ans->receive_size)
        return CMERR_HANDLE;
    if (tcp) {
        memset(ans->receive, 0, 4);
        ans->receive[4] = (uint8_t)(n >> 8);
        ans->receive[5] = (uint8_t)n;
    }
    memcpy(ans->receive + header, answer, n);
    ans->response_size = (uint32_t)(header + n);
    return 0;
}
