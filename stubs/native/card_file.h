/* Shared by the native reader stand-ins: a card lies on the reader while the file named by an
   environment variable holds its number in decimal. The file is read anew on every call. */
#ifndef CARD_FILE_H
#define CARD_FILE_H

#include <stdio.h>
#include <stdlib.h>

static int read_card_file(const char *variable, unsigned long long *number)
{
    const char *path = getenv(variable);
    FILE *file;
    int found;

    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return 0;
    found = fscanf(file, "%llu", number) == 1;
    fclose(file);
    return found;
}

#endif
