/* Stand-in for Windows' kernel32 on machines without it: only GetVersionEx, for the
   OSVERSIONINFOEXA layout that MachineTypeCheck's OsVersionInfo mirrors (156 bytes).
   The product type comes from the setting STUB_PRODUCT_TYPE (1 workstation,
   2 domain controller, 3 server; 1 when unset). */
#include <stdlib.h>

typedef struct {
    int InfoSize;
    unsigned int MajorVersion, MinorVersion, BuildNumber, PlatformId;
    char CsdVersion[128];
    unsigned short ServicePackMajor, ServicePackMinor, SuiteMask;
    unsigned char ProductType, Reserved;
} OsVersionInfo;

int GetVersionEx(OsVersionInfo *info)
{
    const char *type = getenv("STUB_PRODUCT_TYPE");

    /* Like the real call: nothing is filled when the size field does not hold the structure's size. */
    if (info->InfoSize != sizeof(OsVersionInfo))
        return 0;
    info->ProductType = type ? (unsigned char)atoi(type) : 1;
    return 1;
}
