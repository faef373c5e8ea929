/*
 * Stand-in for the DOS helper behind the Dos2Win16 link: watches PREFIX"sw_envia.cmd" for a
 * command, takes the frame from it, deletes it, runs it on the printer stand-in (printer.c) and
 * writes the reply to PREFIX"sw_resp.cmd" (staged as sw_resp.tmp). Under Mono without
 * MONO_IOMAP the driver's c:\temp\sw_envia.cmd is a file of that literal name in its working
 * directory, so PREFIX is "c:\temp\".
 * Usage: sweda-dos2win16 PREFIX
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include "printer.h"

int main(int argc, char **argv)
{
    char envia[1024], tmp[1024], resp[1024], frame[8192], reply[4096];
    if (argc < 2) { fprintf(stderr, "usage: %s PREFIX\n", argv[0]); return 2; }
    snprintf(envia, sizeof envia, "%ssw_envia.cmd", argv[1]);
    snprintf(tmp, sizeof tmp, "%ssw_resp.tmp", argv[1]);
    snprintf(resp, sizeof resp, "%ssw_resp.cmd", argv[1]);
    for (;;) {
        FILE *f = fopen(envia, "rb");
        if (!f) { usleep(20000); continue; }
        size_t n = fread(frame, 1, sizeof frame - 1, f);
        fclose(f);
        frame[n] = 0;
        /* the file holds the frame, the space the driver adds and a line break */
        while (n && (frame[n - 1] == '\n' || frame[n - 1] == '\r')) frame[--n] = 0;
        if (n && frame[n - 1] == ' ') frame[--n] = 0;
        if (!n || frame[n - 1] != '}') { usleep(20000); continue; }   /* not complete yet */
        unlink(envia);
        sweda_frame(frame, reply, sizeof reply);
        f = fopen(tmp, "wb");
        if (!f) continue;
        fputs(reply, f);
        fclose(f);
        rename(tmp, resp);
    }
}
