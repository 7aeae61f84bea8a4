/* Stand-in for the game's native core library "ClientScene": start-up, the logic-frame clock
 * and the callbacks the managed side registers. The real core runs the game logic (and its Lua
 * scripts); this one keeps every registered callback, calls the Activity callback once per
 * logic frame (15 a second, by the registered tick count), fills each NPC's and missile's
 * representation block it is handed with the position from the event that created it (the rest
 * zero), and exports a few Stub* functions through which a host or a test makes the core raise
 * what the real logic would raise. */
#include <stdlib.h>
#include <string.h>
#include "clientscene.h"

#define LOGIC_FPS 15
#define MAX_CATCH_UP_FRAMES 15 /* frames run by one CoreRun at most; later ones are dropped */
#define SUBWORLD_TYPES 16
#define REPT_CREATE_MISSILE 2 /* representation events that create a missile or an NPC: */
#define REPT_CREATE_NPC 13    /* (id, x, y, ...) */

/* The blocks handed over on creation, laid out as the managed NpcRepresentData and
 * MissileRepresentData (sequential, natural alignment). */
typedef struct
{
    uint8_t byActId;
    int32_t nActFrame, nTotalFrame;
    uint8_t byActResType;
    int32_t nX, nY, nHeight, nDir;
    uint8_t byDoing, byIgnoreObstacleJump, byBloodType;
    int32_t nCurHP, nMaxHP;
} NpcRepData;

typedef struct
{
    int32_t nX, nY, nHeight, nDstX, nDstY, nDir, nMissileState;
} MissileRepData;

/* Registered callbacks. */
static ActivityFn          s_fnActivity;
static GetTickCountFn      s_fnGetTickCount;
static OnEventFn           s_fnOnEvent;
static SubWorldFn          s_fnSubWorld[SUBWORLD_TYPES];
static IsLoadSceneFn       s_fnIsLoadScene;
static AddItemObjFn        s_fnAddItemObj;
static AddObjFn            s_fnAddObj;
static DeleteObjFn         s_fnDeleteObj;
static RepresentEventFn    s_fnRepresentEvent;
static RepresentEventStrFn s_fnRepresentStrEvent;

/* Core state. */
static void   *s_pLuaState;
static char   *s_szUserPath;
static char   *s_szChannelId;
static int     s_bXgSdk;
static int     s_bRunning;      /* between CoreInit and CoreExit */
static int     s_bPaused;       /* OnApplicationPause(true) */
static int     s_bInRun;        /* guards against CoreRun re-entered from Activity */
static int     s_bClockStarted; /* s_nStartTick is valid */
static int64_t s_nStartTick;    /* tick at which frame counting (re)started */
static int64_t s_nFramesSinceStart;
static int64_t s_nFrameCount;   /* every logic frame run since load */

/* Logic -> representation reports. */
static int     s_LastLogicEvent[5];
static int     s_nLogicEventCount;
static int     s_nLastNpcRepId, s_nNpcRepCount;
static void   *s_pLastNpcRepData;
static int     s_nLastMissileRepId, s_nMissileRepCount;
static void   *s_pLastMissileRepData;
static int     s_CreatedNpc[3], s_CreatedMissile[3]; /* id, x, y of the last create event */

static char *dup_or_null(const char *sz)
{
    return sz ? strdup(sz) : NULL;
}

static int64_t now_tick(void)
{
    /* The registered callback is the core's clock; without one, the own monotonic clock. */
    return s_fnGetTickCount ? s_fnGetTickCount() : (int64_t)cs_monotonic_ms();
}

static void forget_callbacks(void)
{
    s_fnActivity = NULL;
    s_fnGetTickCount = NULL;
    s_fnOnEvent = NULL;
    memset(s_fnSubWorld, 0, sizeof(s_fnSubWorld));
    s_fnIsLoadScene = NULL;
    s_fnAddItemObj = NULL;
    s_fnAddObj = NULL;
    s_fnDeleteObj = NULL;
    s_fnRepresentEvent = NULL;
    s_fnRepresentStrEvent = NULL;
}

/* ---- registration ---- */

CS_EXPORT void RegActivity(ActivityFn fn)             { s_fnActivity = fn; }
CS_EXPORT void RegGetTickCount(GetTickCountFn fn)     { s_fnGetTickCount = fn; s_bClockStarted = 0; }
CS_EXPORT void SetEventCallback(OnEventFn fn)         { s_fnOnEvent = fn; }
CS_EXPORT void RegisterIsLoadSceneCallback(IsLoadSceneFn fn) { s_fnIsLoadScene = fn; }
CS_EXPORT void RegisterAddItemObjCallback(AddItemObjFn fn)   { s_fnAddItemObj = fn; }
CS_EXPORT void RegisterAddObjCallback(AddObjFn fn)           { s_fnAddObj = fn; }
CS_EXPORT void RegisterDeleteObjCallback(DeleteObjFn fn)     { s_fnDeleteObj = fn; }
CS_EXPORT void RegRepresentEvent(RepresentEventFn fn)        { s_fnRepresentEvent = fn; }
CS_EXPORT void RegRepresentStrEvent(RepresentEventStrFn fn)  { s_fnRepresentStrEvent = fn; }

CS_EXPORT void RegisterSubWorldCallback(int nType, SubWorldFn fn)
{
    if (nType >= 0 && nType < SUBWORLD_TYPES)
        s_fnSubWorld[nType] = fn;
}

/* ---- life cycle and the logic frame ---- */

CS_EXPORT int CoreInit(void *L, const char *szUserPath, int bIsXgSdk, const char *szChannelId)
{
    free(s_szUserPath);
    free(s_szChannelId);
    s_pLuaState = L;
    s_szUserPath = dup_or_null(szUserPath);
    s_szChannelId = dup_or_null(szChannelId);
    s_bXgSdk = bIsXgSdk;
    s_bRunning = 1;
    s_bPaused = 0;
    /* The clock starts now, or at the first CoreRun if the tick callback comes later. */
    s_bClockStarted = 0;
    if (s_fnGetTickCount)
    {
        s_nStartTick = now_tick();
        s_nFramesSinceStart = 0;
        s_bClockStarted = 1;
    }
    return 1;
}

CS_EXPORT void CoreRun(void)
{
    if (!s_bRunning || s_bPaused || s_bInRun || !s_fnActivity)
        return;

    int64_t nNow = now_tick();
    if (!s_bClockStarted || nNow < s_nStartTick)
    {
        s_nStartTick = nNow;
        s_nFramesSinceStart = 0;
        s_bClockStarted = 1;
    }

    int64_t nDue = (nNow - s_nStartTick) * LOGIC_FPS / 1000;
    if (nDue - s_nFramesSinceStart > MAX_CATCH_UP_FRAMES)
        s_nFramesSinceStart = nDue - MAX_CATCH_UP_FRAMES;

    s_bInRun = 1;
    while (nDue > s_nFramesSinceStart && s_bRunning && !s_bPaused && s_fnActivity)
    {
        s_nFramesSinceStart++;
        s_nFrameCount++;
        s_fnActivity();
    }
    s_bInRun = 0;
}

CS_EXPORT void CoreExit(void)
{
    s_bRunning = 0;
    s_bClockStarted = 0;
    s_pLuaState = NULL;
    forget_callbacks();
}

CS_EXPORT void OnApplicationPause(int bPause)
{
    if (s_bPaused && !bPause)
        s_bClockStarted = 0; /* restart counting on resume: paused time is not caught up */
    s_bPaused = bPause ? 1 : 0;
}

/* ---- representation <-> logic ---- */

CS_EXPORT int OnCreateNpcRepFinish(int nNpcId, void *pRepData)
{
    NpcRepData *pData = pRepData;
    memset(pData, 0, sizeof(*pData));
    if (nNpcId == s_CreatedNpc[0])
    {
        pData->nX = s_CreatedNpc[1];
        pData->nY = s_CreatedNpc[2];
    }
    s_nLastNpcRepId = nNpcId;
    s_pLastNpcRepData = pRepData;
    s_nNpcRepCount++;
    return 1;
}

CS_EXPORT int OnCreateMissileRepFinish(int nMissileId, void *pRepData)
{
    MissileRepData *pData = pRepData;
    memset(pData, 0, sizeof(*pData));
    if (nMissileId == s_CreatedMissile[0])
    {
        pData->nX = s_CreatedMissile[1];
        pData->nY = s_CreatedMissile[2];
    }
    s_nLastMissileRepId = nMissileId;
    s_pLastMissileRepData = pRepData;
    s_nMissileRepCount++;
    return 1;
}

CS_EXPORT int OnLogicReptEvent(int nType, int nParam1, int nParam2, int nParam3, int nParam4)
{
    s_LastLogicEvent[0] = nType;
    s_LastLogicEvent[1] = nParam1;
    s_LastLogicEvent[2] = nParam2;
    s_LastLogicEvent[3] = nParam3;
    s_LastLogicEvent[4] = nParam4;
    s_nLogicEventCount++;
    return 1;
}

/* ---- Stub* : drive the core as the real logic would, and read back what it recorded ----
 * The Raise/Add/Delete functions return -1 when no callback is registered for them; the
 * void callbacks give 1 when called, the others give the callback's own result. */

CS_EXPORT int StubRaiseEvent(int nEventType, int nParam1, int nParam2, int nParam3)
{
    if (!s_fnOnEvent)
        return -1;
    s_fnOnEvent(nEventType, nParam1, nParam2, nParam3);
    return 1;
}

CS_EXPORT int StubRaiseSubWorld(int nType, const char *szParam1, const char *szParam2, const char *szParam3, int nParam)
{
    if (nType < 0 || nType >= SUBWORLD_TYPES || !s_fnSubWorld[nType])
        return -1;
    s_fnSubWorld[nType](szParam1, szParam2, szParam3, nParam);
    return 1;
}

CS_EXPORT int StubRaiseRepresentEvent(int nType, int nParam1, int nParam2, int nParam3, int nParam4, int nParam5)
{
    if (!s_fnRepresentEvent)
        return -1;
    if (nType == REPT_CREATE_NPC || nType == REPT_CREATE_MISSILE)
    {
        int *pCreated = nType == REPT_CREATE_NPC ? s_CreatedNpc : s_CreatedMissile;
        pCreated[0] = nParam1;
        pCreated[1] = nParam2;
        pCreated[2] = nParam3;
    }
    return s_fnRepresentEvent(nType, nParam1, nParam2, nParam3, nParam4, nParam5);
}

CS_EXPORT int StubRaiseRepresentStrEvent(int nType, int nParam1, const char *szParam1, const char *szParam2)
{
    if (!s_fnRepresentStrEvent)
        return -1;
    return s_fnRepresentStrEvent(nType, nParam1, szParam1, szParam2);
}

CS_EXPORT int StubAddObj(int nId, int nType, int nTemplateId, int nPosX, int nPosY)
{
    if (!s_fnAddObj)
        return -1;
    s_fnAddObj(nId, nType, nTemplateId, nPosX, nPosY);
    return 1;
}

CS_EXPORT int StubAddItemObj(int nObjID, const char *szName, int nQuality, int nPosX, int nPosY)
{
    if (!s_fnAddItemObj)
        return -1;
    s_fnAddItemObj(nObjID, szName, nQuality, nPosX, nPosY);
    return 1;
}

CS_EXPORT int StubDeleteObj(int nId)
{
    if (!s_fnDeleteObj)
        return -1;
    s_fnDeleteObj(nId);
    return 1;
}

/* The registered IsLoadScene callback's answer (0 or 1), -1 when none is registered. */
CS_EXPORT int StubIsLoadScene(void)
{
    if (!s_fnIsLoadScene)
        return -1;
    return s_fnIsLoadScene() ? 1 : 0;
}

/* Writes the last OnLogicReptEvent (type, p1..p4) to out5 (when there was one and out5 is
 * not null) and returns how many have been received. */
CS_EXPORT int StubGetLastLogicReptEvent(int *out5)
{
    if (out5 && s_nLogicEventCount > 0)
        memcpy(out5, s_LastLogicEvent, sizeof(s_LastLogicEvent));
    return s_nLogicEventCount;
}

/* The last OnCreateNpcRepFinish (bMissile 0) or OnCreateMissileRepFinish (bMissile != 0):
 * writes its id and data pointer (when asked) and returns how many have been received. */
CS_EXPORT int StubGetLastRepFinish(int bMissile, int *pnId, void **ppRepData)
{
    int nCount = bMissile ? s_nMissileRepCount : s_nNpcRepCount;
    if (nCount > 0)
    {
        if (pnId)
            *pnId = bMissile ? s_nLastMissileRepId : s_nLastNpcRepId;
        if (ppRepData)
            *ppRepData = bMissile ? s_pLastMissileRepData : s_pLastNpcRepData;
    }
    return nCount;
}

/* Logic frames run (Activity calls made by CoreRun) since the library was loaded. */
CS_EXPORT int64_t StubGetFrameCount(void)
{
    return s_nFrameCount;
}
