/* Stand-in for the three kernel32.dll calls of FenriRix.Base NativeMethods (LoadLibrary,
 * GetProcAddress, FreeLibrary) under Mono on Linux, over dlopen/dlsym/dlclose. Mono maps
 * "kernel32.dll" to this library for FenriRix.Base (FenriRix.Base.dll.config, dllmap).
 * A Windows library name maps to the file of that very name, "\" read as "/": the stand-in
 * libraries (CMIF.dll, GEM.dll, ...) are ELF shared objects built under their Windows names. */
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    if (!name)
        return NULL;
    char *path = strdup(name);
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    void *handle = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    if (!handle)
        errno = ENOENT;     /* read back by Marshal.GetLastWin32Error */
    return handle;
}

void *GetProcAddress(void *module, const char *name)
{
    return (module && name) ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}
