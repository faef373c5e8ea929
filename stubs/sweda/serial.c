/*
 * Stand-in for a Sweda fiscal printer on a serial line: reads ESC "." command "}" frames from the
 * device end of a pty pair (made by socat) and writes each reply back in one burst.
 * Usage: sweda-serial DEVICE
 */
#include <fcntl.h>
#include <poll.h>
#include <stdio.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>
#include "printer.h"

int main(int argc, char **argv)
{
    if (argc < 2) { fprintf(stderr, "usage: %s DEVICE\n", argv[0]); return 2; }
    int fd = open(argv[1], O_RDWR | O_NOCTTY);
    if (fd < 0) { perror(argv[1]); return 1; }
    struct termios t;
    if (tcgetattr(fd, &t) == 0) { cfmakeraw(&t); tcsetattr(fd, TCSANOW, &t); }
    static char buf[8192], reply[4096];
    size_t len = 0;
    for (;;) {
        struct pollfd p = { fd, POLLIN, 0 };
        int r = poll(&p, 1, len ? 100 : -1);
        if (r < 0) return 1;
        if (r > 0) {
            ssize_t k = read(fd, buf + len, sizeof buf - 1 - len);
            if (k <= 0) { usleep(100000); continue; }
            len += k;
            continue;
        }
        /* quiet for 100 ms: the frame is complete */
        buf[len] = 0;
        if (len > 0 && buf[len - 1] == '}') {
            sweda_frame(buf, reply, sizeof reply);
            write(fd, reply, strlen(reply));
        }
        len = 0;
    }
}
