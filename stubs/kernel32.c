/* Stand-in for kernel32.dll's GetModuleHandle under Mono: returns the handle of a library that
   is already loaded in the process, or 0. The name arrives as UTF-16. */
#define _GNU_SOURCE
#include <dlfcn.h>

void *GetModuleHandle(const unsigned short *moduleName)
{
    char name[1024];
    int i;
    for (i = 0; moduleName[i] != 0 && i < 1023; i++)
        name[i] = (char)moduleName[i];
    name[i] = 0;
    return dlopen(name, RTLD_LAZY | RTLD_NOLOAD);
}
