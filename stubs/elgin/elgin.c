/*
 * Stand-in for Elgin.dll, the Elgin fiscal printers' library: a plain printer that keeps the
 * receipt and the day's totals, answers the reads from them and journals every call with its
 * arguments to ELGIN_JOURNAL (default elgin.journal). 1 is success; a failure returns the
 * library's negative code, which Elgin_RetornoImpressora reports afterwards. Amounts may use a
 * comma or a point as the decimal separator.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { LIVRE, VENDA, FECHAMENTO, VINCULADO, GERENCIAL };

static struct {
    int porta, estado, itens, coo, ccf, crz, cro, gnf, erro, gaveta, ultimoCancelado;
    long long item[500], subtotal, ajuste, pago, ultimoCupom;
    long long *taxaItem[500];        /* the day total of each item's rate */
    long long gtInicial, bruto, cancel, descontos, acrescimos, aliq[16], isento, naoTrib, subst;
} st = { .cro = 1, .ultimoCancelado = 1 };

#define JOURNAL_VAR "ELGIN_JOURNAL"
#define JOURNAL_PADRAO "elgin.journal"
#define JOURNAL_ANTES(ret) st.erro = (ret) == 1 ? 0 : (ret)
#include "../journal.h"
#include "../numero.h"

#define PORTA() if (!st.porta) return journal(-6, "%s", __func__)

static long long totalCupom(void) { return st.subtotal + st.ajuste; }

/* A cancelled receipt: its items not cancelled before come off their rates. */
static void tiraTaxas(void)
{
    for (int i = 0; i < st.itens; i++)
        if (st.item[i] > 0) *st.taxaItem[i] -= st.item[i];
}

int Elgin_AbrePortaSerial(void) { st.porta = 1; return journal(1, "Elgin_AbrePortaSerial()"); }
int Elgin_FechaPortaSerial(void) { PORTA(); st.porta = 0; return journal(1, "Elgin_FechaPortaSerial()"); }

int Elgin_VerificaEstadoImpressora(int *ack, int *st1, int *st2)
{
    PORTA();
    *ack = 6;
    *st1 = st.estado == VENDA || st.estado == FECHAMENTO ? 2 : 0;
    *st2 = 0;
    return journal(1, "Elgin_VerificaEstadoImpressora() = %d,%d,%d", *ack, *st1, *st2);
}

int Elgin_VerificaEstadoGaveta(int *estado) { PORTA(); *estado = st.gaveta; return journal(1, "Elgin_VerificaEstadoGaveta() = %d", *estado); }
int Elgin_AcionaGaveta(void) { PORTA(); return journal(1, "Elgin_AcionaGaveta()"); }

int Elgin_RetornoImpressora(int *erro, char *msg)
{
    *erro = st.erro ? st.erro : 1;
    snprintf(msg, 1024, "%d", *erro);
    return 1;
}

static int le(const char *nome, char *buf, int w, long long v)
{
    PORTA();
    sprintf(buf, "%0*lld", w, v);
    return journal(1, "%s() = %s", nome, buf);
}

int Elgin_NumeroCupom(char *b) { return le("Elgin_NumeroCupom", b, 6, st.coo); }
int Elgin_SubTotal(char *b) { return le("Elgin_SubTotal", b, 14, st.estado == VENDA || st.estado == FECHAMENTO ? totalCupom() : 0); }
int Elgin_NumeroReducoes(char *b) { return le("Elgin_NumeroReducoes", b, 4, st.crz); }
int Elgin_NumeroIntervencoes(char *b) { return le("Elgin_NumeroIntervencoes", b, 4, st.cro); }
int Elgin_NumeroOperacoesNaoFiscais(char *b) { return le("Elgin_NumeroOperacoesNaoFiscais", b, 6, st.gnf); }
int Elgin_ContadorCupomFiscalMFD(char *b) { return le("Elgin_ContadorCupomFiscalMFD", b, 6, st.ccf); }
int Elgin_GrandeTotal(char *b) { return le("Elgin_GrandeTotal", b, 18, st.gtInicial + st.bruto); }
int Elgin_VendaBruta(char *b) { return le("Elgin_VendaBruta", b, 18, st.bruto); }
int Elgin_Cancelamentos(char *b) { return le("Elgin_Cancelamentos", b, 14, st.cancel); }
int Elgin_Descontos(char *b) { return le("Elgin_Descontos", b, 14, st.descontos); }
int Elgin_Acrescimos(char *b) { return le("Elgin_Acrescimos", b, 14, st.acrescimos); }

int Elgin_DataMovimento(char *b)
{
    time_t t = time(NULL);
    PORTA();
    strftime(b, 7, "%d%m%y", localtime(&t));
    return journal(1, "Elgin_DataMovimento() = %s", b);
}

/* 16 rates, exempt, not taxed, substitution: 14 digits each, separated by commas. */
int Elgin_VerificaTotalizadoresParciais(char *b)
{
    PORTA();
    b[0] = 0;
    for (int i = 0; i < 19; i++)
        sprintf(b + strlen(b), "%s%014lld", i ? "," : "", i < 16 ? st.aliq[i] : i == 16 ? st.isento : i == 17 ? st.naoTrib : st.subst);
    return journal(1, "Elgin_VerificaTotalizadoresParciais() = %s", b);
}

int Elgin_AbreCupom(const char *doc)
{
    PORTA();
    if (st.estado != LIVRE) return journal(-2, "Elgin_AbreCupom(%s)", doc);
    st.estado = VENDA;
    st.coo++;
    st.ccf++;
    st.itens = 0;
    st.subtotal = st.ajuste = st.pago = 0;
    return journal(1, "Elgin_AbreCupom(%s)", doc);
}

int Elgin_VendeItem(const char *cod, const char *desc, const char *aliq, const char *tipoQtd, const char *qtd, int casas,
                    const char *unit, const char *tipoDesc, const char *desconto)
{
    PORTA();
    long long q = numero(qtd, 3), u = numero(unit, 2), d = numero(desconto, 2);
    int a = -1, r = 1;
    if (!strcmp(aliq, "II")) a = 16; else if (!strcmp(aliq, "NN")) a = 17; else if (!strcmp(aliq, "FF")) a = 18;
    else if (strlen(aliq) == 2 && aliq[0] >= '0' && aliq[0] <= '1') a = atoi(aliq) - 1;
    if (st.estado != VENDA) r = -2;
    else if (a < 0 || a > 18) r = -3;
    else if (q <= 0 || u < 0 || d < 0 || (tipoQtd[0] != 'I' && tipoQtd[0] != 'F')) r = -2;
    if (r == 1) {
        long long v = (q * u + 500) / 1000 - d;
        st.taxaItem[st.itens] = a < 16 ? &st.aliq[a] : a == 16 ? &st.isento : a == 17 ? &st.naoTrib : &st.subst;
        *st.taxaItem[st.itens] += v;
        st.item[st.itens++] = v;
        st.subtotal += v;
        st.bruto += v + d;
        st.descontos += d;
    }
    return journal(r, "Elgin_VendeItem(%s, %s, %s, %s, %s, %d, %s, %s, %s)", cod, desc, aliq, tipoQtd, qtd, casas, unit, tipoDesc, desconto);
}

int Elgin_CancelaItemGenerico(const char *num)
{
    PORTA();
    int i = atoi(num), r = 1;
    if (st.estado != VENDA || i < 1 || i > st.itens || st.item[i - 1] < 0) r = -2;
    else { st.subtotal -= st.item[i - 1]; st.cancel += st.item[i - 1]; *st.taxaItem[i - 1] -= st.item[i - 1]; st.item[i - 1] = -1; }
    return journal(r, "Elgin_CancelaItemGenerico(%s)", num);
}

int Elgin_CancelaCupom(void)
{
    PORTA();
    int r = 1;
    if (st.estado == VENDA || st.estado == FECHAMENTO) { st.cancel += totalCupom(); tiraTaxas(); st.estado = LIVRE; st.ultimoCancelado = 1; }
    else if (st.estado == LIVRE && !st.ultimoCancelado) { st.cancel += st.ultimoCupom; tiraTaxas(); st.ultimoCancelado = 1; }
    else r = -2;
    return journal(r, "Elgin_CancelaCupom()");
}

int Elgin_IniciaFechamentoCupom(const char *ad, const char *tipo, const char *valor)
{
    PORTA();
    long long v = numero(valor, 2);
    int r = 1;
    if (st.estado != VENDA || v < 0 || (ad[0] != 'A' && ad[0] != 'D')) r = -2;
    else if (ad[0] == 'D' && v >= st.subtotal) r = -2;
    if (r == 1) {
        if (tipo[0] == '%') v = st.subtotal * v / 10000;
        if (ad[0] == 'D') { st.ajuste = -v; st.descontos += v; } else { st.ajuste = v; st.acrescimos += v; }
        st.estado = FECHAMENTO;
    }
    return journal(r, "Elgin_IniciaFechamentoCupom(%s, %s, %s)", ad, tipo, valor);
}

int Elgin_EfetuaFormaPagamento(const char *forma, const char *valor)
{
    PORTA();
    long long v = numero(valor, 2);
    int r = st.estado == FECHAMENTO && v > 0 ? 1 : -2;
    if (r == 1) st.pago += v;
    return journal(r, "Elgin_EfetuaFormaPagamento(%s, %s)", forma, valor);
}

int Elgin_TerminaFechamentoCupom(const char *msg)
{
    PORTA();
    int r = st.estado == FECHAMENTO && st.pago >= totalCupom() ? 1 : -2;
    if (r == 1) { st.ultimoCupom = totalCupom(); st.ultimoCancelado = 0; st.estado = LIVRE; }
    return journal(r, "Elgin_TerminaFechamentoCupom(%s)", msg);
}

int Elgin_AbreComprovanteNaoFiscalVinculado(const char *forma, const char *valor, const char *cupom)
{
    PORTA();
    int c = atoi(cupom), r = st.estado == LIVRE && c >= 1 && c <= st.coo ? 1 : -2;
    if (r == 1) { st.estado = VINCULADO; st.coo++; st.gnf++; }
    return journal(r, "Elgin_AbreComprovanteNaoFiscalVinculado(%s, %s, %s)", forma, valor, cupom);
}

int Elgin_UsaComprovanteNaoFiscalVinculado(const char *t) { PORTA(); return journal(st.estado == VINCULADO ? 1 : -2, "Elgin_UsaComprovanteNaoFiscalVinculado(%s)", t); }

int Elgin_FechaComprovanteNaoFiscalVinculado(void)
{
    PORTA();
    int r = st.estado == VINCULADO ? 1 : -2;
    if (r == 1) st.estado = LIVRE;
    return journal(r, "Elgin_FechaComprovanteNaoFiscalVinculado()");
}

int Elgin_RelatorioGerencial(const char *t)
{
    PORTA();
    int r = st.estado == LIVRE || st.estado == GERENCIAL ? 1 : -2;
    if (r == 1 && st.estado == LIVRE) { st.estado = GERENCIAL; st.coo++; st.gnf++; }
    return journal(r, "Elgin_RelatorioGerencial(%s)", t);
}

int Elgin_FechaRelatorioGerencial(void)
{
    PORTA();
    int r = st.estado == GERENCIAL ? 1 : -2;
    if (r == 1) st.estado = LIVRE;
    return journal(r, "Elgin_FechaRelatorioGerencial()");
}

static int naoFiscal(const char *nome, const char *valor, const char *a2, const char *a3)
{
    long long v = numero(valor, 2);
    int r = st.estado == LIVRE && v > 0 ? 1 : -2;
    if (r == 1) { st.coo++; st.gnf++; }
    return journal(r, "%s(%s%s%s%s%s)", nome, valor, a2 ? ", " : "", a2 ? a2 : "", a3 ? ", " : "", a3 ? a3 : "");
}

int Elgin_Sangria(const char *v) { PORTA(); return naoFiscal("Elgin_Sangria", v, NULL, NULL); }
int Elgin_Suprimento(const char *v, const char *forma) { PORTA(); return naoFiscal("Elgin_Suprimento", v, forma, NULL); }

int Elgin_RecebimentoNaoFiscal(const char *indice, const char *v, const char *forma)
{
    PORTA();
    long long val = numero(v, 2);
    int r = st.estado == LIVRE && val > 0 && atoi(indice) >= 1 ? 1 : -2;
    if (r == 1) { st.coo++; st.gnf++; }
    return journal(r, "Elgin_RecebimentoNaoFiscal(%s, %s, %s)", indice, v, forma);
}

int Elgin_LeituraX(void)
{
    PORTA();
    int r = st.estado == LIVRE ? 1 : -2;
    if (r == 1) st.coo++;
    return journal(r, "Elgin_LeituraX()");
}

int Elgin_ReducaoZ(const char *data, const char *hora)
{
    PORTA();
    int r = st.estado == LIVRE ? 1 : -2;
    if (r == 1) {
        st.coo++;
        st.crz++;
        st.gtInicial += st.bruto;
        st.bruto = st.cancel = st.descontos = st.acrescimos = st.isento = st.naoTrib = st.subst = 0;
        memset(st.aliq, 0, sizeof st.aliq);
        st.ultimoCancelado = 1;
    }
    return journal(r, "Elgin_ReducaoZ(%s, %s)", data, hora);
}

int Elgin_AcionaGuilhotinaMFD(int tipo) { PORTA(); return journal(1, "Elgin_AcionaGuilhotinaMFD(%d)", tipo); }

int Elgin_AutenticacaoMFD(const char *linhas, const char *texto)
{
    PORTA();
    return journal(strlen(texto) <= 49 ? 1 : -2, "Elgin_AutenticacaoMFD(%s, %s)", linhas, texto);
}

int Elgin_ImprimeCheque(const char *banco, const char *valor, const char *fav, const char *cidade, const char *data, const char *msg)
{
    PORTA();
    int r = numero(valor, 2) > 0 && strlen(banco) == 3 ? 1 : -2;
    return journal(r, "Elgin_ImprimeCheque(%s, %s, %s, %s, %s, %s)", banco, valor, fav, cidade, data, msg);
}

int Elgin_VerificaStatusCheque(int *status) { PORTA(); *status = 1; return journal(1, "Elgin_VerificaStatusCheque() = %d", *status); }
