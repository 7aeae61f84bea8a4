/* Stand-in for the game's native core library "ClientScene": file compression with zlib.
 * FileCommpress writes a zlib stream of a file; FileDeCommpress and DecommpressToFile inflate
 * such a stream (a zlib or gzip stream, any output size) into a file. All return 1 on success;
 * on failure no partial output file is left. */
#include <stdio.h>
#include <stdlib.h>
#include <zlib.h>
#include "clientscene.h"

#define CHUNK 65536

/* Reads a whole file into a malloc'd buffer. */
static unsigned char *read_all(const char *szPath, size_t *pnLen)
{
    FILE *fp = fopen(szPath, "rb");
    if (!fp)
        return NULL;
    size_t nCap = CHUNK, nLen = 0;
    unsigned char *pBuf = malloc(nCap);
    while (pBuf)
    {
        size_t nRead = fread(pBuf + nLen, 1, nCap - nLen, fp);
        nLen += nRead;
        if (nLen < nCap)
            break;
        unsigned char *pMore = realloc(pBuf, nCap * 2);
        if (!pMore)
        {
            free(pBuf);
            pBuf = NULL;
            break;
        }
        pBuf = pMore;
        nCap *= 2;
    }
    if (pBuf && ferror(fp))
    {
        free(pBuf);
        pBuf = NULL;
    }
    fclose(fp);
    *pnLen = nLen;
    return pBuf;
}

/* Inflates pIn[0..nIn) into the open file fpOut. Returns 1 when the stream is complete. */
static int inflate_to(const unsigned char *pIn, size_t nIn, FILE *fpOut)
{
    z_stream zs = { 0 };
    unsigned char out[CHUNK];
    if (inflateInit2(&zs, 15 + 32) != Z_OK) /* +32: zlib or gzip header */
        return 0;
    int nRet = Z_OK, bOutFull = 0;
    size_t nLeft = nIn;
    zs.next_in = (Bytef *)pIn;
    while (nRet != Z_STREAM_END)
    {
        if (zs.avail_in == 0)
        {
            if (nLeft == 0 && !bOutFull)
                break; /* input ended before the stream did */
            uInt nTake = nLeft > 0x40000000 ? 0x40000000 : (uInt)nLeft;
            zs.avail_in = nTake;
            nLeft -= nTake;
        }
        zs.next_out = out;
        zs.avail_out = CHUNK;
        nRet = inflate(&zs, Z_NO_FLUSH);
        if (nRet != Z_OK && nRet != Z_STREAM_END)
            break;
        size_t nHave = CHUNK - zs.avail_out;
        bOutFull = zs.avail_out == 0; /* more output may be pending */
        if (nHave && fwrite(out, 1, nHave, fpOut) != nHave)
        {
            nRet = Z_ERRNO;
            break;
        }
    }
    inflateEnd(&zs);
    return nRet == Z_STREAM_END;
}

static int inflate_to_file(const unsigned char *pIn, size_t nIn, const char *szDstPath)
{
    if (!szDstPath)
        return 0;
    FILE *fp = fopen(szDstPath, "wb");
    if (!fp)
        return 0;
    int bOk = inflate_to(pIn, nIn, fp);
    if (fclose(fp) != 0)
        bOk = 0;
    if (!bOk)
        remove(szDstPath);
    return bOk;
}

CS_EXPORT int FileCommpress(const char *szFilePath, const char *szDstPath)
{
    if (!szFilePath || !szDstPath)
        return 0;
    size_t nLen;
    unsigned char *pSrc = read_all(szFilePath, &nLen);
    if (!pSrc)
        return 0;
    uLongf nDstLen = compressBound(nLen);
    unsigned char *pDst = malloc(nDstLen);
    int bOk = pDst && compress2(pDst, &nDstLen, pSrc, nLen, Z_BEST_COMPRESSION) == Z_OK;
    free(pSrc);
    if (bOk)
    {
        FILE *fp = fopen(szDstPath, "wb");
        bOk = fp && fwrite(pDst, 1, nDstLen, fp) == nDstLen;
        if (fp && fclose(fp) != 0)
            bOk = 0;
        if (fp && !bOk)
            remove(szDstPath);
    }
    free(pDst);
    return bOk;
}

CS_EXPORT int FileDeCommpress(const char *szFilePath, const char *szDstPath)
{
    if (!szFilePath)
        return 0;
    size_t nLen;
    unsigned char *pSrc = read_all(szFilePath, &nLen);
    if (!pSrc)
        return 0;
    int bOk = inflate_to_file(pSrc, nLen, szDstPath);
    free(pSrc);
    return bOk;
}

CS_EXPORT int DecommpressToFile(const unsigned char *byBuffer, int nBufferLength, const char *szDstPath)
{
    if (!byBuffer || nBufferLength <= 0)
        return 0;
    return inflate_to_file(byBuffer, (size_t)nBufferLength, szDstPath);
}
