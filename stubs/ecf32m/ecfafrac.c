/*
 * Stand-in for ECFAFRAC.dll with only the functions the IT_DBIF113 example calls: a printer that opens
 * a receipt, sells items, takes a payment, closes when the payment covers the total and writes
 * its state into the caller's buffer. 1 is success, 0 failure; every call is journaled to
 * ECFAFRAC_JOURNAL (default ecfafrac.journal).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#define JOURNAL_VAR "ECFAFRAC_JOURNAL"
#define JOURNAL_PADRAO "ecfafrac.journal"
#include "../journal.h"

static int porta, cupom;
static double total, pago;

static double valor(const char *s)
{
    char b[64];
    snprintf(b, sizeof b, "%s", s);
    for (char *c = b; *c; c++) if (*c == ',') *c = '.';
    return atof(b);
}

int AFRAC_AbrirPorta(const char *p) { porta = 1; return journal(1, "AFRAC_AbrirPorta(%s)", p); }
int AFRAC_FecharPorta(void) { int r = porta && !cupom; if (r) porta = 0; return journal(r, "AFRAC_FecharPorta()"); }

int AFRAC_AbrirCupom(void)
{
    int r = porta && !cupom;
    if (r) { cupom = 1; total = pago = 0; }
    return journal(r, "AFRAC_AbrirCupom()");
}

/* The state: "1" with a receipt open, "0" without. */
int AFRAC_VerificarEstado(char *ret)
{
    strcpy(ret, cupom ? "1" : "0");
    return journal(porta, "AFRAC_VerificarEstado(%s)", ret);
}

int AFRAC_VenderItem(const char *cod, const char *desc, const char *qtde, const char *unit, const char *ad, const char *pv,
                     const char *vad, const char *vtot, const char *aliq, const char *un, const char *umaLinha)
{
    int r = cupom && valor(qtde) > 0;
    if (r) total += valor(qtde) * valor(unit);
    return journal(r, "AFRAC_VenderItem(%s, %s, %s, %s, %s, %s, %s, %s, %s, %s, %s)", cod, desc, qtde, unit, ad, pv, vad, vtot, aliq, un, umaLinha);
}

int AFRAC_FormaPagamento(const char *forma, const char *indice, const char *v, const char *msg)
{
    int r = cupom && valor(v) > 0;
    if (r) pago += valor(v);
    return journal(r, "AFRAC_FormaPagamento(%s, %s, %s, %s)", forma, indice, v, msg);
}

int AFRAC_FecharCupom(const char *vinculado, const char *adicional)
{
    int r = cupom && pago + 0.005 >= total;
    if (r) cupom = 0;
    return journal(r, "AFRAC_FecharCupom(%s, %s) total %.2f pago %.2f", vinculado, adicional, total, pago);
}
