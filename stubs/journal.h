/*
 * The stand-ins' journal: appends one line to the file named by the environment variable (or the
 * default name), line breaks inside it written as \r and \n so that each call stays one line.
 */
#include <stdio.h>
#include <stdlib.h>

static void journal_linha(const char *variavel, const char *padrao, const char *linha)
{
    const char *path = getenv(variavel);
    FILE *f = fopen(path && *path ? path : padrao, "a");
    if (!f) return;
    for (const char *c = linha; *c; c++)
        if (*c == '\n') fputs("\\n", f); else if (*c == '\r') fputs("\\r", f); else fputc(*c, f);
    fputc('\n', f);
    fclose(f);
}
