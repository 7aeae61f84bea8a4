/* Stand-in for the game's native core library "ClientScene": declarations shared by its
 * C files (the callback types the managed side registers, and small path helpers). */
#ifndef CLIENTSCENE_H
#define CLIENTSCENE_H

#include <stddef.h>
#include <stdint.h>

#define CS_EXPORT __attribute__((visibility("default")))

/* Function pointer types, one per managed delegate (Cdecl; C# bool is a 4-byte int,
 * C# string is a UTF-8 const char*). */
typedef void    (*ActivityFn)(void);
typedef int64_t (*GetTickCountFn)(void);
typedef void    (*OnEventFn)(int nEventType, int nParam1, int nParam2, int nParam3);
typedef void    (*SubWorldFn)(const char *szParam1, const char *szParam2, const char *szParam3, int nParam);
typedef int     (*IsLoadSceneFn)(void);
typedef void    (*AddItemObjFn)(int nObjID, const char *szName, int nQuality, int nPosX, int nPosY);
typedef void    (*AddObjFn)(int nId, int nType, int nTemplateId, int nPosX, int nPosY);
typedef void    (*DeleteObjFn)(int nId);
typedef int     (*RepresentEventFn)(int nType, int nParam1, int nParam2, int nParam3, int nParam4, int nParam5);
typedef int     (*RepresentEventStrFn)(int nType, int nParam1, const char *szParam1, const char *szParam2);

/* Milliseconds from a monotonic clock (also exported as GetClientTickCount). */
__attribute__((visibility("hidden"))) uint64_t cs_monotonic_ms(void);

/* Copies szPath into out (size n) with every '\\' turned into '/'. Returns 0 if it does not fit. */
__attribute__((visibility("hidden"))) int cs_normalize_path(const char *szPath, char *out, size_t n);

/* Creates the folder and every missing parent (like mkdir -p). Returns 0 on success. */
__attribute__((visibility("hidden"))) int cs_make_dirs(const char *szDir);

#endif
