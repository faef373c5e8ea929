/* Stand-in for Windows' USER32.DLL: BlockInput, which the Sweda driver calls to unblock the
 * keyboard and mouse before its retry dialog. There is nothing to block here. */
int BlockInput(int block) { (void)block; return 1; }
