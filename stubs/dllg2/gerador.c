/*
 * Stand-in for DLLG2_Gerador.dll: Gera_AtoCotepe1704 writes the file the driver names with the
 * data it is given (the printer's port, model and the movement date) as a plain record file.
 * 0 is success.
 */
#include <stdio.h>

int Gera_AtoCotepe1704(const char *porta, const char *modelo, const char *arquivo, const char *data)
{
    FILE *f = fopen(arquivo, "w");
    if (!f) return 1;
    fprintf(f, "E00|%s|%s\r\nE01|%s\r\nEAD|ATO COTEPE 17/04\r\n", modelo, porta, data);
    fclose(f);
    return 0;
}
