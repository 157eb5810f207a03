/* Stand-in for the Z reader library ZReader.dll; no such reader can be had here. It shows one
   reader on the simulated port "SIM1". A card lies on it while the file named by
   ZREADER_CARD_FILE holds the card number in decimal. Calls return HRESULTs. */
#include <stdint.h>
#include <string.h>
#include "card_file.h"

#define S_OK 0
#define S_FALSE 1
#define E_FAIL ((int32_t)0x80004005)
#define E_INVALIDARG ((int32_t)0x80070057)

enum { ZR_RD_Z2U = 1, ZP_PORT_SIM = 4, ZR_CD_EM = 1 };

#pragma pack(push, 1)
typedef struct { int32_t nType; uint32_t nSn; } ZR_RD_INFO;
typedef struct { int32_t nType; uint16_t szName[64]; } ZP_PORT_INFO;
typedef struct { int32_t nType; const uint16_t *pName; } ZP_PORT_ADDR;
typedef struct { int32_t nType; uint8_t nNum[16]; } ZR_CARD_INFO;
#pragma pack(pop)

typedef int32_t (*ZR_ENUMRDSPROC)(const ZR_RD_INFO *info, ZP_PORT_INFO *port, void *user_data);

static const char port_name[] = "SIM1";
/* Its address is the handle of the one reader. */
static int reader;

int32_t ZR_EnumReaders(ZR_ENUMRDSPROC enum_proc, void *user_data)
{
    ZR_RD_INFO info = { ZR_RD_Z2U, 1 };
    ZP_PORT_INFO port = { ZP_PORT_SIM, { 0 } };
    size_t i;

    for (i = 0; i < sizeof port_name; i++)
        port.szName[i] = (uint16_t)port_name[i];
    enum_proc(&info, &port, user_data);
    return S_OK;
}

int32_t ZR_Rd_Open(void **handle, const ZP_PORT_ADDR *address)
{
    size_t i;

    *handle = NULL;
    if (address->nType != ZP_PORT_SIM || address->pName == NULL)
        return E_INVALIDARG;
    for (i = 0; i < sizeof port_name; i++)
        if (address->pName[i] != (uint16_t)port_name[i])
            return E_FAIL;
    *handle = &reader;
    return S_OK;
}

int32_t ZR_Rd_Close(void *handle)
{
    return handle == &reader ? S_OK : E_INVALIDARG;
}

int32_t ZR_Rd_FindCard(void *handle, ZR_CARD_INFO *card)
{
    unsigned long long number;

    if (handle != &reader)
        return E_INVALIDARG;
    if (!read_card_file("ZREADER_CARD_FILE", &number))
        return S_FALSE;
    card->nType = ZR_CD_EM;
    memset(card->nNum, 0, sizeof card->nNum);
    /* In this machine's byte order, as the caller reads it back. */
    memcpy(card->nNum, &number, sizeof number);
    return S_OK;
}
