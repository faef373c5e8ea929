/* Stand-in for a Sweda fiscal printer: the printer logic every link shares (see printer.c). */
#include <stddef.h>
void sweda_exec(const char *cmd, char *reply, size_t cap);
/* One frame as a link carries it: ESC "." command "}". */
void sweda_frame(const char *frame, char *reply, size_t cap);
