/* Stands in for Windows' user32 off Windows: the two calls of the admin console's NativeMethods.
   Mono finds it as libuser32.so beside the programs; Stubs.csproj builds it with gcc. */
#include <string.h>

static char names[256][256];
static int count;

/* One message id per name, from 0xC000 as on Windows, for the life of the process; 0 when full. */
int RegisterWindowMessage(const char *name)
{
    int i;
    for (i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0) return 0xC000 + i;
    if (count == 256 || strlen(name) >= sizeof names[0]) return 0;
    strcpy(names[count], name);
    return 0xC000 + count++;
}

/* There are no Windows windows to post to: the message is not posted (FALSE). */
int PostMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
    return 0;
}
