/*
 * Stand-in for the Urano printer's DLL1EFC3.DLL (also built as DLL2EFC3.DLL, which exports the
 * same functions): a plain printer that keeps the day's state, answers LeRegistrador from it and
 * journals every call with its arguments to URANO_JOURNAL (default urano.journal).
 * Returns 0 for success and the DLL's own codes otherwise. Amounts are digit strings with the
 * decimals implied (2 for money, 3 for quantities; a quantity may carry a decimal point), as the
 * binding documents.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#define JOURNAL_VAR "URANO_JOURNAL"
#define JOURNAL_PADRAO "urano.journal"
#include "../journal.h"

enum { PERIODO = 118, ITEM = 119, PAGAMENTO = 120, LINHAS = 121, NAOVINC = 125, GERENCIAL = 126, VINCULADO = 127 };

static struct {
    int iniciada, estado, coo, cooInicio, cfc, crz, itens;
    long long item[500], subtotal, pago, ultimoCupom;
    int taxaItem[500];               /* each item's rate */
    int ultimoCancelado;
    long long gtInicial, bruto, descontos, acrescimos, cancelamentos, taxa[19], naoVinc[100];
} st = { .estado = PERIODO, .coo = 1, .cooInicio = 1, .ultimoCancelado = 1 };

/* Digits only, the last `dec` of them decimals; -1 when anything else is in the text. */
static long long digitos(const char *s)
{
    long long v = 0;
    if (!s || !*s) return -1;
    for (; *s; s++) {
        if (*s < '0' || *s > '9') return -1;
        v = v * 10 + (*s - '0');
    }
    return v;
}

/* A quantity: "2500" or "2.500" are both 2.5 (three decimals). */
static long long quantidade(const char *s)
{
    char b[32];
    int n = 0;
    const char *p = strchr(s, '.');
    if (!p) return digitos(s);
    snprintf(b, sizeof b, "%.*s", (int)(p - s), s);
    n = (int)strlen(b);
    snprintf(b + n, sizeof b - n, "%-3.3s", p + 1);
    for (int i = n; i < n + 3; i++) if (b[i] == ' ') b[i] = '0';
    return digitos(b);
}

static void dinheiro(char *b, long long v) { sprintf(b, "%lld,%02lld", v / 100, v % 100); }

static long long totalCupom(void) { return st.subtotal; }

/* A cancelled receipt: its items not cancelled before come off their rates. */
static void tiraTaxas(void)
{
    for (int i = 0; i < st.itens; i++)
        if (st.item[i] > 0) st.taxa[st.taxaItem[i]] -= st.item[i];
}

static void fechaVenda(void)
{
    st.ultimoCupom = totalCupom();
    st.ultimoCancelado = 0;
    st.cfc++;
    st.estado = PERIODO;
}

#define INIC() if (!st.iniciada) return journal(2, "%s", __func__)

int InicializaDLL(const char *porta)
{
    if (st.iniciada) return journal(1, "InicializaDLL(%s)", porta);
    st.iniciada = 1;
    return journal(0, "InicializaDLL(%s)", porta);
}

int FinalizaDLL(void)
{
    INIC();
    st.iniciada = 0;
    return journal(0, "FinalizaDLL()");
}

int EstadoImpressora(void) { INIC(); return journal(st.estado, "EstadoImpressora()"); }

int LeSensor(const char *sensor) { INIC(); return journal('0', "LeSensor(%s)", sensor); }

int AbreGaveta(void) { INIC(); return journal(0, "AbreGaveta()"); }

int AvancaLinhas(const char *n) { INIC(); return journal(0, "AvancaLinhas(%s)", n); }

int ImprimeCabecalho(void) { INIC(); st.coo++; return journal(0, "ImprimeCabecalho()"); }

int VendaItem(const char *cod, const char *desc, const char *quant, const char *valor, const char *taxa, const char *un, const char *tipo)
{
    INIC();
    long long q = quantidade(quant), v = digitos(valor), t = digitos(taxa);
    int r = 0;
    if (st.estado != PERIODO && st.estado != ITEM) r = 52;
    else if (v < 0) r = 98;
    else if (q <= 0) r = 99;
    else if (t < 0 || t > 18) r = 100;
    else if (st.itens >= 500) r = 110;
    if (!r) {
        if (st.estado == PERIODO) { st.itens = 0; st.subtotal = st.pago = 0; }
        long long total = (q * v + 500) / 1000;
        st.taxaItem[st.itens] = (int)t;
        st.item[st.itens++] = total;
        st.subtotal += total;
        st.bruto += total;
        st.taxa[t] += total;
        st.estado = ITEM;
    }
    return journal(r, "VendaItem(%s, %s, %s, %s, %s, %s, %s)", cod, desc, quant, valor, taxa, un, tipo);
}

int CancelaItem(const char *desc, const char *item)
{
    INIC();
    long long i = digitos(item);
    int r = 0;
    if (st.estado != ITEM) r = 52;
    else if (i < 1 || i > st.itens) r = 84;
    else if (st.item[i - 1] < 0) r = 85;
    if (!r) {
        st.cancelamentos += st.item[i - 1];
        st.taxa[st.taxaItem[i - 1]] -= st.item[i - 1];
        st.subtotal -= st.item[i - 1];
        st.item[i - 1] = -1;
    }
    return journal(r, "CancelaItem(%s, %s)", desc, item);
}

static int ajusta(const char *nome, int erro, int sinal, const char *op, const char *desc, const char *valor)
{
    long long v = digitos(valor);
    int r = 0;
    if (st.estado != ITEM) r = 53;
    else if (v <= 0 || (sinal < 0 && v >= st.subtotal)) r = erro;
    if (!r) {
        st.subtotal += sinal * v;
        if (sinal > 0) st.acrescimos += v; else st.descontos += v;
    }
    return journal(r, "%s(%s, %s, %s)", nome, op, desc, valor);
}

int AcrescimoSubtotal(const char *op, const char *desc, const char *valor) { INIC(); return ajusta("AcrescimoSubtotal", 88, 1, op, desc, valor); }

int DescontoSubtotal(const char *op, const char *desc, const char *valor) { INIC(); return ajusta("DescontoSubtotal", 89, -1, op, desc, valor); }

int Pagamento(const char *forma, const char *desc, const char *valor, const char *acumular)
{
    INIC();
    long long v = digitos(valor);
    int r = 0;
    if (st.estado != ITEM && st.estado != PAGAMENTO && st.estado != NAOVINC) r = 53;
    else if (v <= 0) r = 108;
    if (!r) {
        st.pago += v;
        if (st.estado != NAOVINC) st.estado = PAGAMENTO;
    }
    return journal(r, "Pagamento(%s, %s, %s, %s)", forma, desc, valor, acumular);
}

int IdComprador(const char *nome, const char *tipo, const char *doc, const char *l1, const char *l2)
{
    INIC();
    return journal(0, "IdComprador(%s, %s, %s, %s, %s)", nome, tipo, doc, l1, l2);
}

int Propaganda(const char *tipo, const char *texto)
{
    INIC();
    if (st.estado == PAGAMENTO) st.estado = LINHAS;
    return journal(0, "Propaganda(%s, %s)", tipo, texto);
}

int FechaCupom(const char *op)
{
    INIC();
    int r = 0;
    if (st.estado == PAGAMENTO || st.estado == LINHAS) {
        if (st.pago < totalCupom()) r = 54;
        else fechaVenda();
    } else if (st.estado == NAOVINC || st.estado == VINCULADO) {
        if (st.estado == NAOVINC && st.pago <= 0) r = 54;
        else st.estado = PERIODO;
    } else r = 52;
    return journal(r, "FechaCupom(%s)", op);
}

int CancelaVenda(const char *op)
{
    INIC();
    int r = 0;
    if (st.estado == ITEM || st.estado == PAGAMENTO || st.estado == LINHAS) {
        st.cancelamentos += st.subtotal;
        tiraTaxas();
        st.subtotal = 0;
        st.ultimoCancelado = 1;
        st.estado = PERIODO;
    } else r = 63;
    return journal(r, "CancelaVenda(%s)", op);
}

int CancelaCupom(const char *aut, const char *op)
{
    INIC();
    int r = 0;
    if (st.estado == ITEM || st.estado == PAGAMENTO || st.estado == LINHAS) {
        st.cancelamentos += st.subtotal;
        tiraTaxas();
        st.ultimoCancelado = 1;
        st.estado = PERIODO;
    } else if (st.estado == PERIODO && !st.ultimoCancelado) {
        st.cancelamentos += st.ultimoCupom;
        tiraTaxas();
        st.ultimoCancelado = 1;
    } else r = 63;
    return journal(r, "CancelaCupom(%s, %s)", aut, op);
}

int EmiteVinculado(const char *coo, const char *seq)
{
    INIC();
    long long c = digitos(coo);
    int r = 0;
    if (st.estado != PERIODO) r = 52;
    else if (c < 1 || c >= st.coo) r = 105;
    else st.estado = VINCULADO;
    return journal(r, "EmiteVinculado(%s, %s)", coo, seq);
}

int LinhasLivres(const char *texto)
{
    INIC();
    int r = 0;
    if (st.estado == PERIODO) st.estado = GERENCIAL;
    else if (st.estado != GERENCIAL && st.estado != VINCULADO) r = 52;
    return journal(r, "LinhasLivres(%s)", texto);
}

int FinalizaRelatorio(const char *op)
{
    INIC();
    int r = st.estado == GERENCIAL ? 0 : 52;
    if (!r) st.estado = PERIODO;
    return journal(r, "FinalizaRelatorio(%s)", op);
}

int Relatorio_XZ(const char *tipo)
{
    INIC();
    int r = st.estado == PERIODO ? 0 : 52;
    if (!r && tipo[0] == '1') {            /* Z: closes the day and opens the next one */
        st.crz++;
        st.gtInicial += st.bruto;
        st.bruto = st.descontos = st.acrescimos = st.cancelamentos = 0;
        memset(st.taxa, 0, sizeof st.taxa);
        memset(st.naoVinc, 0, sizeof st.naoVinc);
        st.cfc = 0;
        st.cooInicio = st.coo + 1;
        st.ultimoCancelado = 1;
    }
    return journal(r, "Relatorio_XZ(%s)", tipo);
}

int EmiteNaoVinculado(const char *cod, const char *desc, const char *valor)
{
    INIC();
    long long c = digitos(cod), v = digitos(valor);
    int r = 0;
    if (st.estado != PERIODO) r = 52;
    else if (c < 0 || c >= 100) r = 102;
    else if (v <= 0) r = 108;
    if (!r) { st.naoVinc[c] += v; st.pago = 0; st.estado = NAOVINC; }
    return journal(r, "EmiteNaoVinculado(%s, %s, %s)", cod, desc, valor);
}

int LeRegistrador(const char *reg, char *valor)
{
    INIC();
    int n = (int)digitos(reg), r = 0;
    time_t t = time(NULL);
    valor[0] = 0;
    switch (n) {
    case 0: dinheiro(valor, st.estado == ITEM || st.estado == PAGAMENTO ? st.subtotal : 0); break;
    case 1: dinheiro(valor, st.gtInicial + st.bruto); break;
    case 2: dinheiro(valor, st.descontos); break;
    case 4: dinheiro(valor, st.cancelamentos); break;
    case 5: dinheiro(valor, st.acrescimos); break;
    case 6: case 7: case 8: case 9: case 10: case 11: case 12: dinheiro(valor, st.taxa[n - 6]); break;
    case 13: dinheiro(valor, st.taxa[8]); break;    /* isento */
    case 14: dinheiro(valor, st.taxa[9]); break;    /* nao tributado */
    case 15: dinheiro(valor, st.taxa[7]); break;    /* substituicao */
    case 17: sprintf(valor, "%d", st.cooInicio); break;
    case 18: sprintf(valor, "%d", st.coo); break;
    case 21: sprintf(valor, "%d", st.cfc); break;
    case 23: strcpy(valor, "1"); break;
    case 24: sprintf(valor, "%d", st.crz); break;
    case 26: strcpy(valor, "1"); break;
    case 27: strftime(valor, 11, "%d/%m/%Y", localtime(&t)); break;
    case 32: dinheiro(valor, st.gtInicial); break;
    default: r = 80;
    }
    return journal(r, "LeRegistrador(%s) = %s", reg, valor);
}
