/* The amount parser the DLL stand-ins share (Elgin and DLLG2 take a comma or a point). */
#include <limits.h>
#define NAO_NUMERO LLONG_MIN   /* the text is not a number: no amount is this */

/* "12,34", "12.34", "-1,5" or "12" in units of 10^-dec; NAO_NUMERO when it is not a number. */
static long long numero(const char *s, int dec)
{
    long long inteira = 0, frac = 0;
    int sinal = 1, casas = 0, ponto = 0;
    if (!s || !*s) return NAO_NUMERO;
    if (*s == '-') { sinal = -1; s++; }
    for (; *s; s++) {
        if (*s == ',' || *s == '.') { if (ponto++) return NAO_NUMERO; continue; }
        if (*s < '0' || *s > '9') return NAO_NUMERO;
        if (!ponto) inteira = inteira * 10 + (*s - '0');
        else if (casas < dec) { frac = frac * 10 + (*s - '0'); casas++; }
    }
    while (casas++ < dec) frac *= 10;
    long long e = 1;
    for (int i = 0; i < dec; i++) e *= 10;
    return sinal * (inteira * e + frac);
}
