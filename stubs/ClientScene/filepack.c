/* Stand-in for the game's native core library "ClientScene": the resource file pack. The real
 * pack is an index file plus packed data; this one serves loose files from the folder that holds
 * the index file (the index itself may be empty or missing), after a debug folder searched first. */
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include "clientscene.h"

#define PATH_MAX_LEN 4096

static char s_szPackDir[PATH_MAX_LEN];  /* "" when no pack is open */
static char s_szDebugDir[PATH_MAX_LEN]; /* "" when no debug folder is set */

/* Stores szDir (normalized, ending in '/' unless empty) into out. */
static void set_dir(char *out, const char *szDir)
{
    if (!cs_normalize_path(szDir, out, PATH_MAX_LEN - 1))
    {
        out[0] = '\0';
        return;
    }
    size_t nLen = strlen(out);
    if (nLen > 0 && out[nLen - 1] != '/')
    {
        out[nLen] = '/';
        out[nLen + 1] = '\0';
    }
}

/* Finds szPath in the debug folder, then the pack folder: fills szFull and the file's size.
 * Returns 0 when it is in neither (or is not a regular file). */
static int find_file(const char *szPath, char *szFull, long long *pnSize)
{
    char szRel[PATH_MAX_LEN];
    if (!cs_normalize_path(szPath, szRel, sizeof(szRel)))
        return 0;
    const char *pRel = szRel;
    while (*pRel == '/')
        pRel++;
    if (*pRel == '\0')
        return 0;

    const char *dirs[2] = { s_szDebugDir, s_szPackDir };
    for (int i = 0; i < 2; i++)
    {
        struct stat st;
        if (dirs[i][0] == '\0')
            continue;
        if (snprintf(szFull, PATH_MAX_LEN, "%s%s", dirs[i], pRel) >= PATH_MAX_LEN)
            continue;
        if (stat(szFull, &st) == 0 && S_ISREG(st.st_mode))
        {
            *pnSize = (long long)st.st_size;
            return 1;
        }
    }
    return 0;
}

CS_EXPORT void FilePackOpenInfo(const char *szIndexFilePath)
{
    char szIndex[PATH_MAX_LEN];
    s_szPackDir[0] = '\0';
    if (!cs_normalize_path(szIndexFilePath, szIndex, sizeof(szIndex)) || szIndex[0] == '\0')
        return;
    char *pSlash = strrchr(szIndex, '/');
    if (!pSlash)
        strcpy(szIndex, "./");   /* an index name alone: the current folder */
    else
        pSlash[1] = '\0';        /* keep the folder with its '/' */
    set_dir(s_szPackDir, szIndex);
}

CS_EXPORT void FilePackCloseInfo(void)
{
    s_szPackDir[0] = '\0';
}

CS_EXPORT void SetDebugPathInfo(const char *szDebugPath)
{
    set_dir(s_szDebugDir, szDebugPath);
}

/* Size in bytes of the resource file, -1 when it is not found. */
CS_EXPORT int GetResFileSize(const char *szPath)
{
    char szFull[PATH_MAX_LEN];
    long long nSize;
    if (!find_file(szPath, szFull, &nSize) || nSize > 0x7fffffff)
        return -1;
    return (int)nSize;
}

/* Reads the whole resource file into pbyBuffer; false when it is missing, does not fit in
 * nMaxLength bytes, or cannot be read. */
CS_EXPORT int ReadResFile(const char *szPath, unsigned char *pbyBuffer, int nMaxLength)
{
    char szFull[PATH_MAX_LEN];
    long long nSize;
    if (!find_file(szPath, szFull, &nSize) || nMaxLength < 0 || nSize > nMaxLength)
        return 0;
    if (nSize == 0)
        return 1;
    if (!pbyBuffer)
        return 0;
    FILE *fp = fopen(szFull, "rb");
    if (!fp)
        return 0;
    size_t nRead = fread(pbyBuffer, 1, (size_t)nSize, fp);
    fclose(fp);
    return nRead == (size_t)nSize;
}
