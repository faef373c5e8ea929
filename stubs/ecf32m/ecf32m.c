/*
 * Stand-in for ECF32M.dll, the QUALARIA printer's DLL (also reachable as ECF32M.DLL for
 * FiscalPrinterBridge): a plain printer that keeps the receipt and the day's totals, reports
 * itself idle to TransStatus, answers EcfPar/EsperaResposta from its state and journals every
 * call to ECF32M_JOURNAL (default ecf32m.journal). 0 is success; errors are the DLL's negative
 * codes. Quantities carry 3 implied decimals, prices and amounts 2.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#define JOURNAL_VAR "ECF32M_JOURNAL"
#define JOURNAL_PADRAO "ecf32m.journal"
#include "../journal.h"

enum { NENHUM, CUPOM, VINCULADO, GERENCIAL, NAOVINCULADO };

static struct {
    int aberto, doc, itens, totalizado, ccf, cof, cnf, crz, ultimoCancelado;
    long long item[500], subtotal, pago, ultimoCupom, par;
    int taxaItem[500];               /* each item's rate register (0: I, N, F) */
    long long gtInicial, bruto, descontos, acrescimos, cancelamentos, taxa[17], naoFiscais;
} st = { .ultimoCancelado = 1 };

static long long digitos(const char *s)
{
    long long v = 0;
    if (!s || !*s) return -1;
    for (; *s; s++) { if (*s < '0' || *s > '9') return -1; v = v * 10 + (*s - '0'); }
    return v;
}

static long long total(void) { return st.subtotal; }

/* A cancelled receipt: its items not cancelled before come off their rates. */
static void tiraTaxas(void)
{
    for (int i = 0; i < st.itens; i++)
        if (st.item[i] > 0) st.taxa[st.taxaItem[i]] -= st.item[i];
}

int OpenCif(void) { st.aberto = 1; return journal(0, "OpenCif()"); }
void CloseCif(void) { st.aberto = 0; journal(0, "CloseCif()"); }

/* 39 status characters, all '0': idle ([16]), no error ([7], [6]), paper ([2]), MFD ([22]). */
int TransStatus(int bit, char *buf)
{
    (void)bit;
    memset(buf, '0', 39);
    buf[39] = 0;
    return st.aberto ? 0 : -87;
}

int AcionarGaveta(void) { return journal(0, "AcionarGaveta()"); }

static int abre(int doc)
{
    if (st.doc == CUPOM) return -23;
    if (st.doc) return -25;
    st.doc = doc;
    st.cof++;
    st.totalizado = 0;
    st.subtotal = st.pago = 0;
    return 0;
}

int AbreCupomFiscal(void)
{
    int r = abre(CUPOM);
    if (!r) { st.ccf++; st.itens = 0; }  /* the items stay until the next receipt, which may cancel them */
    return journal(r, "AbreCupomFiscal()");
}

int VendaItemStr(const char *fmt, const char *qtd, const char *punit, const char *trib, const char *tdesc, const char *valor,
                 const char *unid, const char *cod, const char *ex, const char *descr, const char *leg)
{
    long long q = digitos(qtd), u = digitos(punit);
    int r = 0, t = 0;
    if (st.doc != CUPOM) r = -22;
    else if (st.totalizado) r = -50;
    else if (q <= 0 || u < 0) r = -3;
    else if (trib[0] == 'T') { t = atoi(trib + 1); if (t < 1 || t > 16) r = -18; }
    else if (trib[0] != 'I' && trib[0] != 'N' && trib[0] != 'F') r = -15;
    if (!r && st.itens >= 500) r = -41;
    if (!r) {
        long long v = (q * u + 500) / 1000;
        st.taxaItem[st.itens] = trib[0] == 'T' ? t : 0;
        st.item[st.itens++] = v;
        st.subtotal += v;
        st.bruto += v;
        st.taxa[trib[0] == 'T' ? t : 0] += v;
    }
    return journal(r, "VendaItemStr(%s, %s, %s, %s, %s, %s, %s, %s, %s, %s, %s)", fmt, qtd, punit, trib, tdesc, valor, unid, cod, ex, descr, leg);
}

int CancelamentoItem(const char *num)
{
    long long n = digitos(num);
    int r = 0;
    if (st.doc != CUPOM) r = -22;
    else {
        if (n == 0) n = st.itens;                 /* 000: the last item */
        if (n < 1 || n > st.itens || st.item[n - 1] < 0) r = -31;
        else {
            st.subtotal -= st.item[n - 1];
            st.cancelamentos += st.item[n - 1];
            st.taxa[st.taxaItem[n - 1]] -= st.item[n - 1];
            st.item[n - 1] = -1;
        }
    }
    return journal(r, "CancelamentoItem(%s)", num);
}

int CancelaCupomFiscal(void)
{
    int r = 0;
    if (st.doc == CUPOM) { st.cancelamentos += total(); tiraTaxas(); st.doc = NENHUM; st.ultimoCancelado = 1; }
    else if (!st.doc && !st.ultimoCancelado) { st.cancelamentos += st.ultimoCupom; tiraTaxas(); st.ultimoCancelado = 1; }
    else r = -32;
    return journal(r, "CancelaCupomFiscal()");
}

static int totaliza(const char *nome, long long sinal, const char *valor, const char *leg)
{
    long long v = valor ? digitos(valor) : 0;
    int r = 0;
    if (st.doc != CUPOM) r = -22;
    else if (st.totalizado) r = -50;
    else if (v < 0) r = -3;
    if (!r) {
        st.totalizado = 1;
        st.subtotal += sinal * v;
        if (sinal > 0) st.acrescimos += v; else st.descontos += v;
    }
    if (!valor) return journal(r, "%s()", nome);
    return journal(r, "%s(%s, %s)", nome, valor, leg);
}

int TotCupomSemDescAcres(void) { return totaliza("TotCupomSemDescAcres", 0, NULL, NULL); }
int TotCupomAcresValor(const char *v, const char *leg) { return totaliza("TotCupomAcresValor", 1, v, leg); }
int TotCupomDescValor(const char *v, const char *leg) { return totaliza("TotCupomDescValor", -1, v, leg); }

int Pagamento(const char *reg, const char *valor, char subtr)
{
    long long v = digitos(valor);
    int r = 0;
    if (st.doc != CUPOM) r = -22;
    else if (!st.totalizado) r = -51;
    else if (v < 0) r = -3;
    else st.pago += v;
    return journal(r, "Pagamento(%s, %s, %c)", reg, valor, subtr >= 32 && subtr < 127 ? subtr : '?');
}

int FechaCupomFiscal(const char *tam, const char *msg)
{
    int r = 0;
    if (st.doc != CUPOM) r = -22;
    else if (!st.totalizado) r = -51;
    else if (st.pago < total()) r = -58;
    else { st.ultimoCupom = total(); st.ultimoCancelado = 0; st.doc = NENHUM; }
    return journal(r, "FechaCupomFiscal(%s, %s)", tam, msg);
}

int AbreCupomVinculado(void) { return journal(st.ultimoCupom > 0 || !st.ultimoCancelado ? abre(VINCULADO) : -32, "AbreCupomVinculado()"); }
int LeituraXComRelGer(void) { return journal(abre(GERENCIAL), "LeituraXComRelGer()"); }
int AbreCupomNaoVinculado(void) { int r = abre(NAOVINCULADO); if (!r) st.cnf++; return journal(r, "AbreCupomNaoVinculado()"); }

int ImprimeLinhaNaoFiscalTexto(const char *par, const char *msg)
{
    int r = st.doc == VINCULADO || st.doc == GERENCIAL || st.doc == NAOVINCULADO ? 0 : -24;
    return journal(r, "ImprimeLinhaNaoFiscalTexto(%s, %s)", par, msg);
}

int OperRegNaoVinculado(const char *reg, const char *valor, char oper, char toper, const char *valorOp, const char *leg)
{
    long long v = digitos(valor);
    int r = st.doc != NAOVINCULADO ? -24 : v <= 0 ? -3 : 0;
    if (!r) st.naoFiscais += v;
    return journal(r, "OperRegNaoVinculado(%s, %s, %d, %c, %s, %s)", reg, valor, oper, toper ? toper : ' ', valorOp, leg);
}

int EncerraCupomNaoFiscal(void)
{
    int r = st.doc == VINCULADO || st.doc == GERENCIAL || st.doc == NAOVINCULADO ? 0 : -24;
    if (!r) st.doc = NENHUM;
    return journal(r, "EncerraCupomNaoFiscal()");
}

int LeituraX(char rel) { int r = st.doc ? -23 : 0; if (!r) st.cof++; return journal(r, "LeituraX(%c)", rel); }

int ReducaoZ(char rel)
{
    int r = st.doc ? -23 : 0;
    if (!r) {
        st.crz++;
        st.cof++;
        st.gtInicial += st.bruto;
        st.bruto = st.descontos = st.acrescimos = st.cancelamentos = st.naoFiscais = 0;
        memset(st.taxa, 0, sizeof st.taxa);
        st.ultimoCancelado = 1;
    }
    return journal(r, "ReducaoZ(%c)", rel);
}

int EcfPar(const char *par)
{
    st.par = digitos(par);
    return journal(st.par < 0 ? -3 : 0, "EcfPar(%s)", par);
}

/* The answer to the last EcfPar: 5 header characters, then the value's digits. */
int EsperaResposta(char *buf)
{
    long long v;
    int w = 15;
    char dt[8];
    time_t t = time(NULL);
    switch (st.par) {
    case 83: strftime(dt, sizeof dt, "%d%m%y", localtime(&t)); sprintf(buf, "P%02lld: %s", st.par, dt); return journal(0, "EsperaResposta() = %s", buf);
    case 41: v = st.ccf; w = 6; break;
    case 42: v = st.cof; w = 4; break;
    case 43: v = st.crz; w = 4; break;
    case 44: v = st.cnf; w = 4; break;
    case 48: v = 0; w = 6; break;
    case 32: v = st.descontos; break;
    case 33: case 34: v = 0; break;
    case 36: v = st.doc == CUPOM ? total() : 0; break;
    case 38: v = st.bruto; break;
    case 39: v = st.gtInicial + st.bruto; break;
    default:
        if (st.par >= 1 && st.par <= 15) { v = st.taxa[st.par]; break; }
        buf[0] = 0;
        return journal(-2, "EsperaResposta()");
    }
    sprintf(buf, "P%02lld: %0*lld", st.par, w, v);
    return journal(0, "EsperaResposta() = %s", buf);
}
