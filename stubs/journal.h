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

#ifdef JOURNAL_VAR
#include <stdarg.h>
#ifndef JOURNAL_ANTES
#define JOURNAL_ANTES(ret)
#endif
/* One call: the formatted call, " -> ", the value it returns (which is returned). The file is
 * named by the environment variable JOURNAL_VAR, else JOURNAL_PADRAO. */
static int journal(int ret, const char *fmt, ...)
{
    char b[8192];
    va_list ap;
    JOURNAL_ANTES(ret);
    va_start(ap, fmt);
    int n = vsnprintf(b, sizeof b, fmt, ap);
    va_end(ap);
    if (n >= 0 && n < (int)sizeof b) snprintf(b + n, sizeof b - n, " -> %d", ret);
    journal_linha(JOURNAL_VAR, JOURNAL_PADRAO, b);
    return ret;
}
#endif
