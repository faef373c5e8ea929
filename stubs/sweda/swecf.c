/*
 * Stand-in for SWecf.dll, Sweda's serial library (ECFOpen/ECFWrite/ECFRead/ECFClose), over the
 * printer stand-in in printer.c: ECFWrite runs the frame, ECFRead hands back its reply.
 * 0 is success, as the driver expects.
 */
#include <stdio.h>
#include <string.h>
#include "printer.h"

static char resposta[4096];
static int aberta;

int ECFOpen(int porta, int timeout, int log, int mostraErro)
{
    (void)porta; (void)timeout; (void)log; (void)mostraErro;
    aberta = 1;
    return 0;
}

int ECFWrite(const char *comando)
{
    if (!aberta) return 1;
    sweda_frame(comando, resposta, sizeof resposta);
    return 0;
}

int ECFRead(char *buf, int tamanho)
{
    if (!aberta || tamanho <= 0) return 1;
    snprintf(buf, (size_t)tamanho, "%s", resposta);
    resposta[0] = 0;
    return 0;
}

int ECFClose(void)
{
    aberta = 0;
    return 0;
}
