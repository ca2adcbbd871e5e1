/*
 * Stand-in for the card reader (a device) and its driver library felica.dll.
 * It exports just what FelicaDotNet.Felica calls. The card lying on the reader is
 * the one whose IDm (16 hex digits) is in the environment variable FELICA_IDM;
 * with none, polling finds no card. The stand-in has no PMm to report: it writes zeros.
 * The test build compiles it to libfelica.so beside the test assembly.
 */
#include <stdlib.h>
#include <string.h>

typedef unsigned char BYTE;

typedef struct {
    BYTE *system_code;
    BYTE time_slot;
} structure_polling;

typedef struct {
    BYTE *card_idm;
    BYTE *card_pmm;
} structure_card_information;

static int initialized;
static int opened;
static unsigned int polling_timeout;

BYTE initialize_library(void) { initialized = 1; return 1; }

BYTE dispose_library(void) { initialized = 0; return 1; }

BYTE open_reader_writer_auto(void) { opened = initialized; return (BYTE)opened; }

BYTE close_reader_writer(void) { int was = opened; opened = 0; return (BYTE)was; }

BYTE set_polling_timeout(unsigned int time_out) { polling_timeout = time_out; return 1; }

BYTE get_polling_timeout(unsigned int *time_out) { *time_out = polling_timeout; return 1; }

static int hex_value(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* Reads the IDm of the card on the reader; 0 when there is none. */
static int card_on_reader(BYTE idm[8])
{
    const char *text = getenv("FELICA_IDM");
    int i;
    if (text == NULL || strlen(text) != 16) return 0;
    for (i = 0; i < 8; i++) {
        int high = hex_value(text[2 * i]), low = hex_value(text[2 * i + 1]);
        if (high < 0 || low < 0) return 0;
        idm[i] = (BYTE)(high * 16 + low);
    }
    return 1;
}

BYTE polling_and_get_card_information(structure_polling *polling, BYTE *number_of_cards,
                                      structure_card_information *card_info)
{
    BYTE idm[8];
    *number_of_cards = 0;
    if (!opened || polling == NULL || polling->system_code == NULL) return 0;
    if (!card_on_reader(idm)) return 0;
    memcpy(card_info->card_idm, idm, 8);
    memset(card_info->card_pmm, 0, 8);
    *number_of_cards = 1;
    return 1;
}
