/* Stand-in for the game's native core library "ClientScene": the clock, the build constants and
 * the iOS-only platform calls (plain answers on Linux), plus path helpers the other files share. */
#include <errno.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include "clientscene.h"

static const char s_szEmpty[] = "";
static float s_fScreenBrightness = 1.0f;

uint64_t cs_monotonic_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000u + (uint64_t)(ts.tv_nsec / 1000000);
}

int cs_normalize_path(const char *szPath, char *out, size_t n)
{
    size_t nLen = szPath ? strlen(szPath) : 0;
    if (nLen + 1 > n)
        return 0;
    for (size_t i = 0; i < nLen; i++)
        out[i] = szPath[i] == '\\' ? '/' : szPath[i];
    out[nLen] = '\0';
    return 1;
}

int cs_make_dirs(const char *szDir)
{
    char szPath[4096];
    if (!cs_normalize_path(szDir, szPath, sizeof(szPath)) || szPath[0] == '\0')
        return -1;
    for (char *p = szPath + 1; ; p++)
    {
        if (*p == '/' || *p == '\0')
        {
            char c = *p;
            *p = '\0';
            if (mkdir(szPath, 0755) != 0 && errno != EEXIST)
                return -1;
            *p = c;
            if (c == '\0')
                break;
        }
    }
    return 0;
}

/* Milliseconds from a monotonic clock. */
CS_EXPORT uint64_t GetClientTickCount(void)
{
    return cs_monotonic_ms();
}

/* Encoding of the tab tables: 936, the GBK code page (the game's text files are GBK). */
CS_EXPORT int GetTabFileEncode(void)
{
    return 936;
}

/* Language build: 0, the first VERSION value (the default build). */
CS_EXPORT int GetLanguageVersion(void)
{
    return 0;
}

/* ---- iOS only: nothing to do on this platform ---- */

CS_EXPORT void IOSOpenUrl(const char *szUrl)
{
    (void)szUrl;
}

CS_EXPORT const char *GetAppleEquipIdEx(void)
{
    return s_szEmpty;
}

CS_EXPORT int IOSGetMemInfo(int *pnUsedMemSize, int *pnFreeMemSize)
{
    if (pnUsedMemSize)
        *pnUsedMemSize = 0;
    if (pnFreeMemSize)
        *pnFreeMemSize = 0;
    return 0;
}

CS_EXPORT int IOSGetTotalMem(void)
{
    return 0;
}

CS_EXPORT int IOSGetNetWorkType(void)
{
    return 0;
}

CS_EXPORT const char *IOSGetLibraryPath(void)
{
    return s_szEmpty;
}

CS_EXPORT void IOSSetScreenBrightness(float fBrightness)
{
    s_fScreenBrightness = fBrightness;
}
