/* Stand-in for the Windows kernel32 calls that OSUtils makes, so that its static
   constructor runs under Mono on Linux. Answers as a Windows 10 workstation on AMD64. */
#include <string.h>

typedef struct {
    unsigned int dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    unsigned short szCSDVersion[128]; /* WCHAR: the wide (W) form */
    unsigned short wServicePackMajor, wServicePackMinor, wSuiteMask;
    unsigned char wProductType, wReserved;
} OSVERSIONINFOEX;

typedef struct {
    unsigned short wProcessorArchitecture, wReserved;
    unsigned int dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress, *dwActiveProcessorMask;
    unsigned int dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    unsigned short wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

int GetVersionEx(OSVERSIONINFOEX *v)
{
    if (v == 0 || v->dwOSVersionInfoSize < sizeof(OSVERSIONINFOEX))
        return 0;
    memset(v->szCSDVersion, 0, sizeof(v->szCSDVersion));
    v->dwMajorVersion = 10;
    v->dwMinorVersion = 0;
    v->dwBuildNumber = 19045;
    v->dwPlatformId = 2;           /* VER_PLATFORM_WIN32_NT */
    v->wServicePackMajor = v->wServicePackMinor = v->wSuiteMask = 0;
    v->wProductType = 1;           /* VER_NT_WORKSTATION */
    v->wReserved = 0;
    return 1;
}

void GetNativeSystemInfo(SYSTEM_INFO *s)
{
    memset(s, 0, sizeof(*s));
    s->wProcessorArchitecture = 9; /* PROCESSOR_ARCHITECTURE_AMD64 */
    s->dwPageSize = 4096;
    s->dwNumberOfProcessors = 1;
    s->dwAllocationGranularity = 65536;
}
