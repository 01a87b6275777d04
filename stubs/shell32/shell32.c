/*
 * Stand-in for Windows' shell32 (the Windows shell), which machines other than Windows lack.
 * It exports only SHChangeNotify, which asssocreg calls, and prints what it was given on
 * standard error instead of telling a shell that associations changed.
 */
#include <stdio.h>

void SHChangeNotify(int eventId, unsigned int flags, void *item1, void *item2) {
    (void)item1;
    (void)item2;
    fprintf(stderr, "SHChangeNotify event 0x%08x flags 0x%08x\n", (unsigned int)eventId, flags);
}
