/* Stand-in for the game's native core library "ClientScene": the log. LogOpenExt opens
 * <userPath>/Log/<date>.log (no encryption in the stand-in); LogExt appends "[level] text" to it
 * and to stderr. Safe to call from several threads (the downloader logs from a worker thread). */
#include <pthread.h>
#include <stdio.h>
#include <string.h>
#include <time.h>
#include "clientscene.h"

static pthread_mutex_t s_Lock = PTHREAD_MUTEX_INITIALIZER;
static FILE *s_pLogFile;

CS_EXPORT void LogOpenExt(const char *szUserPath, int bEncrypt)
{
    (void)bEncrypt; /* the stand-in writes plain text */
    char szDir[4096], szFile[4200];
    if (!cs_normalize_path(szUserPath, szDir, sizeof(szDir) - 8))
        return;
    size_t nLen = strlen(szDir);
    if (nLen > 0 && szDir[nLen - 1] != '/')
        szDir[nLen++] = '/';
    strcpy(szDir + nLen, "Log");

    time_t t = time(NULL);
    struct tm tmNow;
    localtime_r(&t, &tmNow);
    snprintf(szFile, sizeof(szFile), "%s/%04d-%02d-%02d.log", szDir,
             tmNow.tm_year + 1900, tmNow.tm_mon + 1, tmNow.tm_mday);

    pthread_mutex_lock(&s_Lock);
    if (s_pLogFile)
    {
        fclose(s_pLogFile);
        s_pLogFile = NULL;
    }
    if (cs_make_dirs(szDir) == 0)
        s_pLogFile = fopen(szFile, "a");
    if (!s_pLogFile)
        fprintf(stderr, "[ClientScene] cannot open log file %s\n", szFile);
    pthread_mutex_unlock(&s_Lock);
}

CS_EXPORT void LogExt(int eLevel, const char *szLog)
{
    if (!szLog)
        szLog = "";
    pthread_mutex_lock(&s_Lock);
    if (s_pLogFile)
    {
        fprintf(s_pLogFile, "[%d] %s\n", eLevel, szLog);
        fflush(s_pLogFile);
    }
    fprintf(stderr, "[%d] %s\n", eLevel, szLog);
    pthread_mutex_unlock(&s_Lock);
}
