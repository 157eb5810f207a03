/* Stand-in for the Parsec reader library PRx08.dll; no such reader can be had here. It shows one
   reader, number 0. A card lies on it while the file named by PRX08_CARD_FILE holds the card
   number in decimal. */
#include "card_file.h"

enum { Ok = 0, NoCardError = 1, ErrInvalidHandle = 2 };

static int is_open;

short Enumerate(void)
{
    return 1;
}

short OpenReader(short num)
{
    if (num != 0)
        return ErrInvalidHandle;
    is_open = 1;
    return Ok;
}

short CloseReader(short num)
{
    if (num != 0 || !is_open)
        return ErrInvalidHandle;
    is_open = 0;
    return Ok;
}

short ReadCardNumber(short num, unsigned long long *cod)
{
    if (num != 0 || !is_open)
        return ErrInvalidHandle;
    return read_card_file("PRX08_CARD_FILE", cod) ? Ok : NoCardError;
}

/* The card number's bytes, most significant first, without leading zero bytes. */
short ReadCardNumberRaw(short num, short *ctype, unsigned char *cserial, short *clen)
{
    unsigned long long number;
    int shift = 56;

    if (num != 0 || !is_open)
        return ErrInvalidHandle;
    if (!read_card_file("PRX08_CARD_FILE", &number))
        return NoCardError;
    while (shift > 0 && ((number >> shift) & 0xFF) == 0)
        shift -= 8;
    *clen = 0;
    for (; shift >= 0; shift -= 8)
        cserial[(*clen)++] = (unsigned char)(number >> shift);
    *ctype = 0;
    return Ok;
}
