/* Stand-in for the voice-message codec/recorder library "KGAudio". The real one records the
 * microphone, encodes it and plays encoded buffers back. With no microphone, the stand-in's
 * "last encoded data" is whatever was last handed to it: the buffer given to SetPlayBuffer
 * (a loop-back) or the one set with StubSetEncodeData. It keeps its own copy of that data. */
#include <stdlib.h>
#include <string.h>

#define KG_EXPORT __attribute__((visibility("default")))

static unsigned char *s_pData; /* last encoded data, owned here */
static int s_nDataLen;
static int s_nPlayCount;       /* SetPlayBuffer calls that gave data */

static void keep_data(const void *pBuffer, int nSize)
{
    unsigned char *pCopy = NULL;
    if (pBuffer && nSize > 0)
    {
        pCopy = malloc((size_t)nSize);
        if (!pCopy)
            return;
        memcpy(pCopy, pBuffer, (size_t)nSize);
    }
    free(s_pData);
    s_pData = pCopy;
    s_nDataLen = pCopy ? nSize : 0;
}

/* Byte length of the last encoded data (0 when there is none). */
KG_EXPORT int GetEncodeDataLength(void)
{
    return s_nDataLen;
}

/* Copies up to nSize bytes of the last encoded data into pBuffer; returns the bytes copied. */
KG_EXPORT int ReadEncodeData(void *pBuffer, int nSize)
{
    if (!pBuffer || nSize <= 0 || s_nDataLen <= 0)
        return 0;
    int nCopy = nSize < s_nDataLen ? nSize : s_nDataLen;
    memcpy(pBuffer, s_pData, (size_t)nCopy);
    return nCopy;
}

/* Takes a copy of encoded audio to play (the caller's buffer is only valid during the call). */
KG_EXPORT void SetPlayBuffer(void *pBuffer, int nSize)
{
    keep_data(pBuffer, nSize);
    if (s_nDataLen > 0)
        s_nPlayCount++;
}

/* Stub: sets the "recorded" encoded data, as a finished recording would. */
KG_EXPORT void StubSetEncodeData(const void *pBuffer, int nSize)
{
    keep_data(pBuffer, nSize);
}

/* Stub: how many buffers SetPlayBuffer has been given to play. */
KG_EXPORT int StubGetPlayCount(void)
{
    return s_nPlayCount;
}
