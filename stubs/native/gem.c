/* Stand-in for GEM.dll, the drive maker's drive simulator, as the communication engine calls it
 * (001 Driver/SimulatedCommunicationApiWrapper.cs). The simulated drive is the register memory of
 * ParameterTable.txt beside this library, answering MEMOBUS frames with their CRC-16.
 * It runs no block logic: a scan only shows, on the monitor register of each connection
 * parameter, the simulated input of the port value that parameter holds. Scans run on every
 * message while started, or a given number of times per step. */
#include <stdint.h>
#include <string.h>
#include "table.h"

#define MAX_INPUTS 256

static param_table table;
static drive_memory drive;
static int loaded, running;
static struct { int port; int64_t value; } inputs[MAX_INPUTS];
static int n_inputs;

static int find_input(int port)
{
    for (int i = 0; i < n_inputs; i++)
        if (inputs[i].port == port)
            return i;
    return -1;
}

static void scan(void)
{
    for (int i = 0; i < table.n_params; i++) {
        const param_entry *p = &table.params[i];
        if (p->mon < 0 || p->mon == p->reg || p->reg < 0)
            continue;
        int input = find_input(drive.value[p->reg]);
        if (drive.value[p->reg] != 0 && input >= 0) {
            drive.value[p->mon] = (unsigned short)((uint64_t)inputs[input].value >> 16);
            drive.value[p->mon + 1] = (unsigned short)inputs[input].value;
        }
    }
}

uint32_t InitDLL(int terminal_id)
{
    (void)terminal_id;
    if (!loaded && !table_load_beside(&table, (void *)InitDLL))
        return 1;
    loaded = 1;
    drive_init(&drive, &table);
    running = 0;
    n_inputs = 0;
    return 0;
}

uint32_t SendMemobusMessage(const uint8_t *command, int size, uint8_t *response, intptr_t *response_size)
{
    int len = size - 2;
    if (!loaded || len < 2 || crc16(command, len) != (command[len] | (command[len + 1] << 8)))
        return 1;
    if (running)
        scan();
    int n = drive_answer(&drive, command, len, response, 0);
    unsigned short crc = crc16(response, n);
    response[n++] = (uint8_t)crc;
    response[n++] = (uint8_t)(crc >> 8);
    *response_size = n;
    return 0;
}

/* frequency 0 starts the simulation; otherwise it runs that many scans (a step). */
uint32_t Dwez_ExeProgramFunc(uint32_t frequency, uint32_t interval)
{
    (void)interval;
    if (!loaded)
        return 1;
    if (frequency == 0)
        running = 1;
    else
        for (uint32_t i = 0; i < frequency; i++)
            scan();
    return 0;
}

uint32_t Dwez_StopProgramFunc(void)
{
    running = 0;
    return 0;
}

uint32_t Dwez_SimulateInput(int connno, int64_t value)
{
    int i = find_input(connno);
    if (i < 0) {
        if (n_inputs >= MAX_INPUTS)
            return 1;
        i = n_inputs++;
        inputs[i].port = connno;
    }
    inputs[i].value = value;
    return 0;
}

uint32_t Dwez_SimulateStatus(int connno, int *flag, int64_t *value)
{
    int i = find_input(connno);
    *flag = i >= 0;
    *value = i >= 0 ? inputs[i].value : 0;
    return 0;
}

/* Ends the simulated input of one port value, or of all when 0. */
uint32_t Dwez_SimulateReset(int connno)
{
    if (connno == 0)
        n_inputs = 0;
    for (int i = find_input(connno); i >= 0; i = find_input(connno))
        inputs[i] = inputs[--n_inputs];
    return 0;
}
