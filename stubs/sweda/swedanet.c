/*
 * Stand-in for SwedaNet.dll (AbrirPorta/EnviarComando/FecharPorta) over the printer stand-in in
 * printer.c. EnviarComando returns a malloc'd reply, which the .NET marshaller frees.
 */
#include <stdlib.h>
#include <string.h>
#include "printer.h"

static int aberta;

int AbrirPorta(int porta) { (void)porta; aberta = 1; return 1; }

int FecharPorta(int porta) { (void)porta; aberta = 0; return 1; }

char *EnviarComando(const char *comando)
{
    char resposta[4096] = "";
    if (aberta) sweda_frame(comando, resposta, sizeof resposta);
    return strdup(resposta);
}
