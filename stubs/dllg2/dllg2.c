/*
 * Stand-in for the DLLG2 printer API (built as DllG2.dll for IT_UR1L and DLLG2_Dataregis.dll for
 * DataregisFiscalPrinter): a plain fiscal printer. Each command gets its parameters through
 * LimpaParams/AdicionaParam, runs on ExecutaComando (1 on success, -1 on failure with the error code left for
 * ObtemCodErro) and leaves named return values for Retorno. Every command is journaled with its
 * parameters to DLLG2_JOURNAL (default dllg2.journal). The calls take the handle IniciaDriver
 * gave.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "../journal.h"
#include "../numero.h"

#define NPAR 32
enum { NENHUM = 0, CUPOM = 1, GERENCIAL = 2, CREDITODEBITO = 3, NAOFISCAL = 5 };

static struct { char nome[64], valor[1024]; int tipo; } par[NPAR];
static int npar;
static struct { char nome[64], valor[128]; } ret[4];
static int nret, erro, handle, aberturas;

static struct {
    int coo, cooInicio, cfc, crz, cro, doc, itens, ultimoCancelado, sangria;
    long long item[500], subtotal, pago, ultimoCupom, docBruto;
    long long gtInicial, bruto, cancel, descontos, acrescimos, isento, naoTrib, subst, aliq[16];
    long long naoFiscais, acrescNF, descNF, cancelNF, troco;
    int aliqItem[500];               /* each fiscal item's CodAliquota */
    long long cupomTaxa[20];         /* the live items of the last fiscal receipt by rate (CodAliquota + 4) */
} st = { .cro = 1, .cooInicio = 1, .ultimoCancelado = 1 };

static const char *p(const char *nome)
{
    for (int i = 0; i < npar; i++) if (!strcmp(par[i].nome, nome)) return par[i].valor;
    return NULL;
}

static void retorna(const char *nome, const char *valor)
{
    snprintf(ret[nret].nome, sizeof ret[0].nome, "%s", nome);
    snprintf(ret[nret].valor, sizeof ret[0].valor, "%s", valor);
    nret++;
}

static void moeda(const char *nome, long long v)
{
    char b[40];
    snprintf(b, sizeof b, "%s%lld,%02lld", v < 0 ? "-" : "", llabs(v) / 100, llabs(v) % 100);
    retorna(nome, b);
}

static void inteiro(const char *nome, long long v)
{
    char b[40];
    snprintf(b, sizeof b, "%lld", v);
    retorna(nome, b);
}

static void journal(const char *cmd, int r)
{
    char b[16384];
    size_t n = 0;
    n += snprintf(b + n, sizeof b - n, "%s(", cmd);
    for (int i = 0; i < npar && n < sizeof b; i++)
        n += snprintf(b + n, sizeof b - n, "%s%s=%s", i ? ", " : "", par[i].nome, par[i].valor);
    if (n < sizeof b) n += snprintf(b + n, sizeof b - n, ") -> %d", r);
    if (erro && n < sizeof b) n += snprintf(b + n, sizeof b - n, " erro %d", erro);
    for (int i = 0; i < nret && n < sizeof b; i++) n += snprintf(b + n, sizeof b - n, " %s=%s", ret[i].nome, ret[i].valor);
    journal_linha("DLLG2_JOURNAL", "dllg2.journal", b);
}

static long long totalAberto(void) { return st.subtotal; }

static long long *taxa(int al) { return al >= 0 ? &st.aliq[al] : al == -2 ? &st.subst : al == -3 ? &st.isento : &st.naoTrib; }

/* A cancelled fiscal receipt: its items not cancelled before come off their rates. */
static void tiraTaxas(void)
{
    for (int a = -4; a < 16; a++) { *taxa(a) -= st.cupomTaxa[a + 4]; st.cupomTaxa[a + 4] = 0; }
}

static int le(const char *cmd)
{
    char b[40];
    time_t t = time(NULL);
    if (!strcmp(cmd, "LeInteiro")) {
        const char *n = p("NomeInteiro");
        if (!n) return 8060;
        if (!strcmp(n, "Indicadores")) inteiro("ValorInteiro", 256);   /* 256: paper present */
        else if (!strcmp(n, "TipoDocEmEmissao")) inteiro("ValorInteiro", st.doc);
        else if (!strcmp(n, "ContadorDocUltimoItemVendido")) inteiro("ValorInteiro", st.itens);
        else if (!strcmp(n, "COO")) inteiro("ValorInteiro", st.coo);
        else if (!strcmp(n, "ECF")) inteiro("ValorInteiro", 1);
        else if (!strcmp(n, "CRZ")) inteiro("ValorInteiro", st.crz);
        else if (!strcmp(n, "CRO")) inteiro("ValorInteiro", st.cro);
        else if (!strcmp(n, "COOInicioDia")) inteiro("ValorInteiro", st.cooInicio);
        else if (!strcmp(n, "CFC")) inteiro("ValorInteiro", st.cfc);
        else return 8060;
    } else if (!strcmp(cmd, "LeData")) {
        strftime(b, sizeof b, "%d/%m/%Y", localtime(&t));
        retorna("ValorData", b);
    } else if (!strcmp(cmd, "LeIndicador")) {
        const char *n = p("NomeIndicador");
        if (!n) return 8060;
        if (!strcmp(n, "DocumentoAberto")) retorna("ValorTextoIndicador", st.doc ? "1" : "0");
        else if (!strcmp(n, "SemPapel")) retorna("ValorTextoIndicador", "0");
        else return 8060;
    } else {
        const char *n = p("NomeDadoMonetario");
        long long v = 0;
        int a;
        if (!n) return 8060;
        if (sscanf(n, "TotalDiaValorAliquota[%d]", &a) == 1 && a >= 0 && a < 16) v = st.aliq[a];
        else if (!strcmp(n, "GTInicial")) v = st.gtInicial;
        else if (!strcmp(n, "GT")) v = st.gtInicial + st.bruto;
        else if (!strcmp(n, "TotalDiaVendaBruta")) v = st.bruto;
        else if (!strcmp(n, "TotalDiaCancelamentosICMS")) v = st.cancel;
        else if (!strcmp(n, "TotalDiaDescontos")) v = st.descontos;
        else if (!strcmp(n, "TotalDiaAcrescimos")) v = st.acrescimos;
        else if (!strcmp(n, "TotalDiaVendaLiquida")) v = st.bruto - st.cancel - st.descontos + st.acrescimos;
        else if (!strcmp(n, "TotalDiaIsencaoICMS")) v = st.isento;
        else if (!strcmp(n, "TotalDiaNaoTributadoICMS")) v = st.naoTrib;
        else if (!strcmp(n, "TotalDiaSubstituicaoTributariaICMS")) v = st.subst;
        else if (!strcmp(n, "TotalDiaOperacoesNaoFiscais")) v = st.naoFiscais;
        else if (!strcmp(n, "TotalDiaAcrescimosNaoFiscais")) v = st.acrescNF;
        else if (!strcmp(n, "TotalDiaDescontosNaoFiscais")) v = st.descNF;
        else if (!strcmp(n, "TotalDiaCancelamentosNaoFiscais")) v = st.cancelNF;
        else if (!strcmp(n, "TotalDiaTroco")) v = st.troco;
        else if (!strcmp(n, "TotalDocBruto")) v = st.docBruto;
        else return 8060;
        moeda("ValorMoeda", v);
    }
    return 0;
}

static int abre(int tipo)
{
    if (st.doc) return 3002;
    st.doc = tipo;
    st.coo++;
    st.itens = 0;
    st.subtotal = st.pago = 0;
    return 0;
}

static int executa(const char *cmd)
{
    const char *v;
    long long x;
    if (!strncmp(cmd, "Le", 2)) return le(cmd);
    if (!strcmp(cmd, "AvancaPapel") || !strcmp(cmd, "AbreGaveta") || !strcmp(cmd, "IdentificaConsumidor")
        || !strcmp(cmd, "EstornaCreditoDebito")) return 0;
    if (!strcmp(cmd, "AbreCupomFiscal")) {
        int r = abre(CUPOM);
        if (!r) { st.cfc++; memset(st.cupomTaxa, 0, sizeof st.cupomTaxa); }
        return r;
    }
    if (!strcmp(cmd, "AbreCupomNaoFiscal")) return abre(NAOFISCAL);
    if (!strcmp(cmd, "AbreGerencial")) return abre(GERENCIAL);
    if (!strcmp(cmd, "AbreCreditoDebito")) return st.ultimoCupom > 0 ? abre(CREDITODEBITO) : 8043;
    if (!strcmp(cmd, "VendeItem") || !strcmp(cmd, "VendaDeItem")) {
        long long q = numero(p("Quantidade"), 3), u = numero(p("PrecoUnitario"), 2);
        const char *a = p("CodAliquota");
        int al = a ? atoi(a) : -99;
        if (st.doc != CUPOM) return 8000;
        if (q <= 0) return 8003;
        if (u < 0) return 8006;
        if (!p("NomeProduto") || !*p("NomeProduto")) return 8002;
        if (al < -4 || al > 15 || al == -1) return 8058;
        if (st.itens >= 500) return 8000;
        x = (q * u + 500) / 1000;
        st.aliqItem[st.itens] = al;
        *taxa(al) += x;
        st.cupomTaxa[al + 4] += x;
        st.item[st.itens++] = x;
        st.subtotal += x;
        st.bruto += x;
        return 0;
    }
    if (!strcmp(cmd, "EmiteItemNaoFiscal")) {
        x = numero(p("Valor"), 2);
        if (st.doc != NAOFISCAL) return 8000;
        if (!p("CodNaoFiscal") || atoi(p("CodNaoFiscal")) < 0) return 8035;
        if (x <= 0) return 8006;
        st.sangria = atoi(p("CodNaoFiscal")) == 1;
        st.item[st.itens++] = x;
        st.subtotal += x;
        return 0;
    }
    if (!strcmp(cmd, "CancelaItemFiscal") || !strcmp(cmd, "CancelaItemNaoFiscal")) {
        int i = (v = p("NumItem")) ? atoi(v) : 0;
        if (st.doc != (cmd[11] == 'F' ? CUPOM : NAOFISCAL)) return 8000;
        if (i < 1 || i > st.itens || st.item[i - 1] < 0) return 8044;
        st.subtotal -= st.item[i - 1];
        if (st.doc == CUPOM) {
            st.cancel += st.item[i - 1];
            *taxa(st.aliqItem[i - 1]) -= st.item[i - 1];
            st.cupomTaxa[st.aliqItem[i - 1] + 4] -= st.item[i - 1];
        } else st.cancelNF += st.item[i - 1];
        st.item[i - 1] = -1;
        return 0;
    }
    if (!strcmp(cmd, "AcresceSubtotal")) {
        if (st.doc != CUPOM && st.doc != NAOFISCAL) return 8000;
        if ((v = p("ValorAcrescimo"))) x = numero(v, 2);
        else if ((v = p("ValorPercentual"))) { x = numero(v, 2); if (x != NAO_NUMERO) x = st.subtotal * x / 10000; }
        else return 8060;
        if (x == NAO_NUMERO || x == 0 || -x >= st.subtotal) return 8051;
        st.subtotal += x;
        if (st.doc == CUPOM) { if (x < 0) st.descontos -= x; else st.acrescimos += x; }
        else { if (x < 0) st.descNF -= x; else st.acrescNF += x; }
        return 0;
    }
    if (!strcmp(cmd, "PagaCupom")) {
        x = numero(p("Valor"), 2);
        if (st.doc != CUPOM && st.doc != NAOFISCAL) return 8000;
        if (!p("CodMeioPagamento") && !p("NomeMeioPagamento")) return 8042;
        if (x <= 0) return 8006;
        st.pago += x;
        return 0;
    }
    if (!strcmp(cmd, "ImprimeTexto")) return st.doc == GERENCIAL || st.doc == CREDITODEBITO ? 0 : 8000;
    if (!strcmp(cmd, "EncerraDocumento")) {
        if (!st.doc) return 8000;
        /* the non-fiscal totalizer 1 is configured as SANGRIA, money leaving: nothing to pay */
        if ((st.doc == CUPOM || (st.doc == NAOFISCAL && !st.sangria)) && st.pago < totalAberto()) return 8000;
        if (st.doc == CUPOM) { st.ultimoCupom = totalAberto(); st.ultimoCancelado = 0; }
        if (st.doc == NAOFISCAL) st.naoFiscais += totalAberto();
        if (st.doc == CUPOM || st.doc == NAOFISCAL) { st.troco += st.pago - totalAberto(); st.docBruto = totalAberto(); }
        st.doc = NENHUM;
        return 0;
    }
    if (!strcmp(cmd, "CancelaCupom")) {
        if (st.doc == CUPOM) { st.cancel += totalAberto(); tiraTaxas(); st.ultimoCancelado = 1; }
        else if (st.doc == NAOFISCAL) st.cancelNF += totalAberto();
        else if (!st.doc && !st.ultimoCancelado) { st.cancel += st.ultimoCupom; tiraTaxas(); st.ultimoCancelado = 1; }
        else return 8086;
        st.doc = NENHUM;
        return 0;
    }
    if (!strcmp(cmd, "EmiteLeituraX")) { if (st.doc) return 8000; st.coo++; return 0; }
    if (!strcmp(cmd, "EmiteReducaoZ")) {
        if (st.doc) return 8000;
        st.coo++;
        st.crz++;
        st.gtInicial += st.bruto;
        st.bruto = st.cancel = st.descontos = st.acrescimos = st.isento = st.naoTrib = st.subst = 0;
        st.naoFiscais = st.acrescNF = st.descNF = st.cancelNF = st.troco = 0;
        memset(st.aliq, 0, sizeof st.aliq);
        st.cfc = 0;
        st.cooInicio = st.coo + 1;
        st.ultimoCancelado = 1;
        return 0;
    }
    return 8000;
}

int DLLG2_IniciaDriver(const char *canal)
{
    handle = ++aberturas;
    nret = 0;
    erro = 0;
    retorna("Canal", canal);
    npar = 0;
    journal("IniciaDriver", handle);
    return handle;
}

int DLLG2_EncerraDriver(int h)
{
    int r = h == handle && h ? 0 : -1;
    if (!r) handle = 0;
    return r;
}

int DLLG2_ConfiguraDriver(int h, int velocidade, int paridade) { (void)velocidade; (void)paridade; return h == handle ? 0 : -1; }
void DLLG2_SetaArquivoLog(const char *arquivo) { (void)arquivo; }
void DLLG2_DefineTimeout(int h, int tempo) { (void)h; (void)tempo; }
void DLLG2_LimpaParams(int h) { if (h == handle) npar = 0; }

void DLLG2_AdicionaParam(int h, const char *nome, const char *valor, int tipo)
{
    if (h != handle || npar >= NPAR) return;
    snprintf(par[npar].nome, sizeof par[0].nome, "%s", nome);
    snprintf(par[npar].valor, sizeof par[0].valor, "%s", valor);
    par[npar++].tipo = tipo;
}

int DLLG2_ExecutaComando(int h, const char *cmd)
{
    nret = 0;
    erro = h && h == handle ? executa(cmd) : 8000;
    int r = erro ? -1 : 1;
    journal(cmd, r);
    return r;
}

int DLLG2_ObtemCodErro(int h) { (void)h; return erro; }

int DLLG2_TotalRetornos(int h) { return h == handle ? nret : 0; }

int DLLG2_Retorno(int h, int indice, const char *nome, int tamNome, char *valor, int tamValor)
{
    (void)tamNome;
    if (h != handle) { erro = 8000; return 0; }
    for (int i = 0; i < nret; i++)
        if ((nome && *nome) ? !strcmp(ret[i].nome, nome) : i == indice) {
            snprintf(valor, (size_t)tamValor, "%s", ret[i].valor);
            erro = 0;
            return 1;
        }
    erro = 8060;
    return 0;
}
