/*
 * Stand-in for a Sweda fiscal printer (not the real firmware): the printer logic shared by every
 * link (serial device, SWecf.dll, SwedaNet.dll, the Dos2Win16 helper). It takes one command (the
 * text between ESC "." and the closing "}"), keeps the day's state and answers in the reply
 * layout the drivers parse. Every command and its reply are written to the journal file named
 * by SWEDA_JOURNAL (default sweda.journal in the working directory).
 * SWEDA_MODEL selects the reply layout of a model (71 by default).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "printer.h"

#define MAXITENS 500
#define NTOT 64

static struct {
    int coo, crz, cro, canceladosCupom, descontosQtd, itens;
    int emVenda, emDoc, rel, fechado; /* receipt open; document/report/slip open; report by 13; receipt just closed */
    long long item[MAXITENS];        /* cents of each item of the open receipt, -1 once cancelled */
    long long *taxa[MAXITENS];       /* the day total of each item's rate (NULL: none) */
    long long subtotal, acrescimo, desconto, pago;
    long long bruto, cancelItens, cancelCupons, descontos, acrescimos;
    long long aliquota[16];          /* T01..T16 */
    long long isento, naoTrib, subst;
    long long naoFiscal[NTOT];       /* non-fiscal totalizers (07 + index) */
    long long gtInicial, cancelInicial, gnf;   /* before today; non-fiscal grand total */
} st = { .cro = 1 };

static void journal(const char *cmd, const char *reply)
{
    const char *path = getenv("SWEDA_JOURNAL");
    FILE *f = fopen(path && *path ? path : "sweda.journal", "a");
    if (!f) return;
    for (const char *p = cmd; *p; p++)   /* control characters as \xNN, one command a line */
        if ((unsigned char)*p < 0x20) fprintf(f, "\\x%02X", (unsigned char)*p); else fputc(*p, f);
    fprintf(f, " -> %s\n", reply);
    fclose(f);
}

static int model(void)
{
    const char *m = getenv("SWEDA_MODEL");
    return m && *m ? atoi(m) : 71;
}

static long long num(const char *s, int off, int len)
{
    char b[32];
    if ((int)strlen(s) < off + len || len > 30) return 0;
    memcpy(b, s + off, len);
    b[len] = 0;
    return atoll(b);
}

/* Writes v (cents) as digits in width w at buf+off. */
static void put(char *buf, int off, int w, long long v)
{
    char b[40];
    snprintf(b, sizeof b, "%0*lld", w, v < 0 ? -v : v);
    memcpy(buf + off, b + strlen(b) - w, w);
}

static void ok(char *reply, size_t cap) { snprintf(reply, cap, ".+0000}"); }

static void erro(char *reply, size_t cap, const char *cod, const char *texto)
{
    snprintf(reply, cap, ".-P%s%s}", cod, texto);
}

static long long totalAberto(void)
{
    long long t = 0;
    for (int i = 0; i < st.itens; i++)
        if (st.item[i] > 0) t += st.item[i];
    return t;
}

static long long devido(void) { return totalAberto() + st.acrescimo - st.desconto; }

/* A cancelled receipt: its items not cancelled before come off their rates. */
static void tiraTaxas(void)
{
    for (int i = 0; i < st.itens; i++)
        if (st.item[i] > 0 && st.taxa[i]) *st.taxa[i] -= st.item[i];
}

static void fechaDia(void)
{
    st.crz++;
    st.gtInicial += st.bruto;
    st.cancelInicial += st.cancelItens + st.cancelCupons;
    st.bruto = st.cancelItens = st.cancelCupons = st.descontos = st.acrescimos = 0;
    st.isento = st.naoTrib = st.subst = 0;
    st.canceladosCupom = st.descontosQtd = 0;
    memset(st.aliquota, 0, sizeof st.aliquota);
    memset(st.naoFiscal, 0, sizeof st.naoFiscal);
}

/* A reply ".+C" + fields, filled with zeros, of length n + 1 ("}"). */
static char *registro(char *buf, int n)
{
    memset(buf, '0', n);
    memcpy(buf, ".+C", 3);
    buf[n] = '}';
    buf[n + 1] = 0;
    return buf;
}

static void status28(char *reply, size_t cap)
{
    char b[200];
    memset(b, ' ', 122);
    memcpy(b, ".+0000", 6);
    /* idle: "P" (ready); the 7.3 reports a mode other than "P" when it can open a receipt */
    const char *modo = st.emVenda ? "E VENDAS" : model() == 73 ? "L       " : "P       ";
    memcpy(b + 9, modo, 8);
    if (model() == 73) { memcpy(b + 6, modo, 8); b[17] = 'F'; }
    b[20] = 'F';
    put(b, 21, 12, st.cancelInicial);
    put(b, 33, 12, st.gtInicial);
    b[96] = 'S';                      /* paper: offset 95 counted from the '+' */
    put(b, 97, 12, st.gnf);
    put(b, 109, 12, st.cancelInicial + st.cancelItens + st.cancelCupons);
    b[121] = '}';
    b[122] = 0;
    snprintf(reply, cap, "%s", b);
}

static void leitura27(const char *cmd, char *reply, size_t cap)
{
    char b[200], dt[8];
    time_t t = time(NULL);
    strftime(dt, sizeof dt, "%d%m%y", localtime(&t));
    char sub = cmd[2];
    if (sub == 0) {                       /* 27: counters */
        registro(b, 40);
        put(b, 13, 4, st.coo);
    } else if (sub == '1') {              /* day totals */
        registro(b, 120);
        memcpy(b + 7, dt, 6);
        put(b, 13, 4, st.coo);
        put(b, 19, 17, st.gtInicial + st.bruto);
        put(b, 36, 4, st.cro);
        put(b, 40, 4, st.canceladosCupom);
        put(b, 44, 12, st.cancelItens + st.cancelCupons + st.descontos);
        put(b, 60, 12, st.descontos);
        put(b, 72, 4, st.crz);
        put(b, 76, 12, st.acrescimos);
        put(b, 88, 4, st.coo);
        long long nf = 0;
        for (int i = 0; i < NTOT; i++) nf += st.naoFiscal[i];
        put(b, 92, 12, nf);
        put(b, 104, 12, 0);
    } else if (sub == '3') {              /* reductions and tax totals */
        registro(b, 110);
        put(b, 3, 3, st.crz);
        put(b, 12, 9, st.crz);
        put(b, 21, 12, 0);
        put(b, 33, 12, 0);
        put(b, 45, 12, st.isento + st.naoTrib);
        long long icms = 0;
        for (int i = 0; i < 16; i++) icms += st.aliquota[i];
        put(b, model() == 73 ? 94 : 96, 12, icms);
    } else if (sub == '4' || sub == '5') { /* 274: substitution, 275: rates T01..T07 */
        registro(b, 114);
        for (int i = 0; i < 7; i++)
            put(b, 10 + 15 * i, 12, sub == '4' ? (i == 0 ? st.subst : 0) : st.aliquota[i]);
    } else if (sub == '6') {
        registro(b, 114);
    } else if (sub == 'F') {              /* cancellations */
        registro(b, 92);
        put(b, 11, 12, st.cancelItens);
        put(b, 55, 12, st.cancelCupons);
        put(b, 67, 12, 0);
        put(b, 79, 12, st.cancelItens + st.cancelCupons);
    } else if (sub == 'G') {
        registro(b, 20);
        put(b, 7, 4, st.canceladosCupom);
        put(b, 15, 4, st.descontosQtd);
    } else if (sub == 'H') {              /* open receipt subtotal */
        registro(b, 80);
        put(b, 72, 6, devido());
    } else if (sub >= '7' && sub <= 'E') { /* non-fiscal totalizers: 277 holds 1-2, 278 on 3-9 ... */
        registro(b, 120);
        int base = sub <= '9' ? sub - '7' : sub - 'A' + 3;
        for (int i = (base == 0 ? 5 : 0); i < 7; i++) {
            int idx = base == 0 ? i - 4 : 3 + (base - 1) * 7 + i;
            if (idx < NTOT) put(b, 11 + 16 * i, 12, st.naoFiscal[idx]);
        }
    } else {
        erro(reply, cap, "001", "ERRO-COMANDO INVALIDO");
        return;
    }
    snprintf(reply, cap, "%s", b);
}

void sweda_exec(const char *cmd, char *reply, size_t cap)
{
    size_t n = strlen(cmd);
    if (n < 2) { erro(reply, cap, "001", "ERRO-COMANDO INVALIDO"); journal(cmd, reply); return; }
    char c[3] = { cmd[0], cmd[1], 0 };
    ok(reply, cap);
    if (st.rel && strcmp(c, "08")) st.rel = st.emDoc = 0;   /* a report ends at the next command */
    if (!strcmp(c, "28")) status28(reply, cap);
    else if (!strcmp(c, "22") || !strcmp(c, "43")) snprintf(reply, cap, ".+0000}");
    else if (!strcmp(c, "27")) leitura27(cmd, reply, cap);
    else if (!strcmp(c, "21") || !strcmp(c, "42") || !strcmp(c, "23")) ;
    else if (!strcmp(c, "17")) {
        if (st.emVenda || st.emDoc) erro(reply, cap, "003", "ERRO-OPERACAO NAO ENCERRADA");
        else {
            st.emVenda = 1; st.fechado = 0; st.coo++; st.itens = 0;
            st.subtotal = st.acrescimo = st.desconto = st.pago = 0;
        }
    } else if (!strcmp(c, "01")) {
        if (!st.emVenda || n < 70 || st.itens >= MAXITENS) erro(reply, cap, "004", "ERRO-OPERACAO NAO ABERTA");
        else {
            long long q = num(cmd, 15, 7), u = num(cmd, 23, 8);
            long long v = (q * u + 5000) / 10000;          /* 3+3 decimals to cents, half up */
            char aliq[4] = { cmd[67], cmd[68], cmd[69], 0 };
            long long *t = NULL;
            st.bruto += v;
            if (aliq[0] == 'T') { int a = atoi(aliq + 1); if (a >= 1 && a <= 16) t = &st.aliquota[a - 1]; }
            else if (aliq[0] == 'I') t = &st.isento;
            else if (aliq[0] == 'N') t = &st.naoTrib;
            else if (aliq[0] == 'F') t = &st.subst;
            if (t) *t += v;
            st.taxa[st.itens] = t;
            st.item[st.itens++] = v;
        }
    } else if (!strcmp(c, "04")) {
        int i = n >= 5 ? (int)num(cmd, 2, 3) : st.itens;  /* bare 04: the last item */
        if (!st.emVenda || i < 1 || i > st.itens || st.item[i - 1] < 0) erro(reply, cap, "005", "ERRO-ITEM INEXISTE");
        else {
            st.cancelItens += st.item[i - 1];
            if (st.taxa[i - 1]) *st.taxa[i - 1] -= st.item[i - 1];
            st.item[i - 1] = -1;
        }
    } else if (!strcmp(c, "03") || !strcmp(c, "11")) {
        /* the amount ends right before the closing "S": 12 digits (discount), 11 (surcharge) */
        int w = !strcmp(c, "03") ? 12 : 11;
        long long v = n > (size_t)w + 1 ? num(cmd, (int)n - 1 - w, w) : 0;
        if (!st.emVenda) erro(reply, cap, "004", "ERRO-OPERACAO NAO ABERTA");
        else if (!strcmp(c, "03")) { st.desconto += v; st.descontos += v; st.descontosQtd++; }
        else { st.acrescimo += v; st.acrescimos += v; }
    } else if (!strcmp(c, "10")) {
        if (!st.emVenda && !st.emDoc) erro(reply, cap, "006", "ERRO-COMANDO NAO PERMITIDO");
        else st.pago += num(cmd, 4, 12);
    } else if (!strcmp(c, "12")) {
        if (st.emVenda && st.pago < devido()) erro(reply, cap, "008", "ERRO-CUPOM NAO TOTALIZADO");
        else if (st.emVenda) { st.emVenda = 0; st.fechado = 1; }
        else if (st.emDoc) st.emDoc = 0;
        else erro(reply, cap, "006", "ERRO-COMANDO NAO PERMITIDO");
    } else if (!strcmp(c, "05")) {    /* the open receipt, or the one just closed */
        if (st.emVenda || st.fechado) {
            st.cancelCupons += devido();
            tiraTaxas();
            st.emVenda = st.fechado = 0;
            st.canceladosCupom++;
        } else erro(reply, cap, "006", "ERRO-COMANDO NAO PERMITIDO");
    } else if (!strcmp(c, "19")) {
        if (st.emVenda) erro(reply, cap, "003", "ERRO-OPERACAO NAO ENCERRADA");
        else { st.emDoc = 1; st.fechado = 0; st.coo++; st.pago = 0; }
    } else if (!strcmp(c, "07")) {
        int id = (int)num(cmd, 2, 2);
        if (!st.emDoc || id < 0 || id >= NTOT) erro(reply, cap, "006", "ERRO-COMANDO NAO PERMITIDO");
        else { st.naoFiscal[id] += num(cmd, 4, 12); st.gnf += num(cmd, 4, 12); }
    } else if (!strcmp(c, "13")) {
        if (st.emVenda) erro(reply, cap, "003", "ERRO-OPERACAO NAO ENCERRADA");
        else if (cmd[2] == 'S' || !strcmp(cmd, "13")) { st.emDoc = st.rel = 1; st.fechado = 0; st.coo++; }
        else { st.fechado = 0; st.coo++; }             /* 13N: X reading */
    } else if (!strcmp(c, "08")) {
        if (!st.emDoc) erro(reply, cap, "006", "ERRO-COMANDO NAO PERMITIDO");
        else if (!cmd[2] || !strcmp(cmd + 2, "9D1")) st.emDoc = st.rel = 0;   /* bare 08 ends a report */
    } else if (!strcmp(c, "14")) {
        if (st.emVenda || st.emDoc) erro(reply, cap, "003", "ERRO-OPERACAO NAO ENCERRADA");
        else { st.fechado = 0; st.coo++; fechaDia(); }
    } else if (!strcmp(c, "24")) ;
    else erro(reply, cap, "001", "ERRO-COMANDO INVALIDO");
    journal(cmd, reply);
}

void sweda_frame(const char *frame, char *reply, size_t cap)
{
    static char cmd[8192];
    const char *ini = strstr(frame, "\x1b.");
    size_t n;
    if (!ini) { erro(reply, cap, "001", "ERRO-COMANDO INVALIDO"); journal(frame, reply); return; }
    snprintf(cmd, sizeof cmd, "%s", ini + 2);
    n = strlen(cmd);
    if (n && cmd[n - 1] == '}') cmd[n - 1] = 0;
    sweda_exec(cmd, reply, cap);
}
