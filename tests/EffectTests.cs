using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class MissileTests : EngineTest
{
    [DllImport("ClientScene")] static extern int StubRaiseRepresentEvent(int nType, int p1, int p2, int p3, int p4, int p5);
    [DllImport("ClientScene")] static extern int StubGetLastRepFinish(int bMissile, out int nId, out IntPtr pRepData);

    static readonly Type s_SceneMgr = typeof(GameWorld).Assembly.GetType("SceneMgr");
    const string ArrowPath = "Effect/Missile/Arrow.prefab";

    public MissileTests()
    {
        // The managers as Main starts them; the sound table is the test's own.
        Host.PersistentDataPath = m_szTempDir;
        ResourceLoader.szPersistentDataPath = null;
        Directory.CreateDirectory(Path.Combine(m_szTempDir, "Res/Setting"));
        File.WriteAllText(Path.Combine(m_szTempDir, "Res/Setting/Sound.tab"), "SoundID\tBank\tSound\n31\tFight\tPlay_Arrow\n");
        new GameObject("WwiseGlobal").AddComponent<AkAudioListener>();
        LuaManager.Init();
        bool bDone = false;
        CoroutineManager.FTStartCoroutine(Then(ResourceLoader.Init(), () => bDone = true));
        StepUntil(() => bDone);
        GameWorld.Init(null);
        s_SceneMgr.GetMethod("Init").Invoke(null, null);
        RepresentMgr.Init();
        PreloadResource.Init();
        FrameInterpolation.Init(GameWorld.m_nGameFPS);
        s_SceneMgr.GetField("s_vCurMapInfo").SetValue(null, new Vector3(10f, 1f, 20f));   // the map's origin and ground
        s_SceneMgr.GetField("s_bOnLoadingScene").SetValue(null, false);
        RepresentMgr.m_bShowAllObj = true;
    }

    public override void Dispose()
    {
        ResourceLoader.szPersistentDataPath = null;
        base.Dispose();
    }

    static IEnumerator Then(IEnumerator inner, Action done)
    {
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }

    // One logic frame as the core runs it: the core writes the block, then calls Activity; two render frames follow.
    static void Tick(IntPtr pData, params int[] data)
    {
        for (int i = 0; i < data.Length; i++)
        {
            Marshal.WriteInt32(pData, i * 4, data[i]);
        }
        GameWorld.m_nLogicTickTime += 1000 / GameWorld.m_nGameFPS;
        GameWorld.Activity();
        Host.Step(2);
    }

    [Fact]
    public void Missile_CreatedByTheCore_FollowsItsBlock_TurnsToItsTarget_ChangesRes_AndIsRemoved()
    {
        GameWorld.m_nLogicTickTime = 100000;
        int nId;
        IntPtr pData;
        int nBefore = StubGetLastRepFinish(1, out nId, out pData);
        Assert.Equal(1, StubRaiseRepresentEvent(2, 7, 250, 400, 0, 0));
        MissileRepresent rep = RepresentMgr.GetMissileRepresent(7);
        Assert.Equal("Missile:7", rep.gameObject.name);
        Assert.Equal(nBefore + 1, StubGetLastRepFinish(1, out nId, out pData));
        Assert.Equal(7, nId);
        Assert.Equal(rep.m_RepDataPtr, pData);

        // Flying along +x, 1 unit a logic frame, 1.5 above the ground, toward (1250, 400).
        for (int i = 0; i < 8; i++)
        {
            Tick(pData, 250 + i * 100, 400, 150, 1250, 400, 0, 0);
        }
        Assert.Equal(950, rep.m_RepData.m_nX);
        Assert.True(rep.m_RepObj.activeSelf);
        Vector3 pos = rep.transform.position;
        Assert.Equal(2.5f, pos.y, 3);
        Assert.Equal(24f, pos.z, 3);
        Assert.InRange(pos.x, 10f + 8.5f - 1.5f, 10f + 9.5f - 0.5f);     // 80 ms behind the last frame, between frames
        Assert.Equal(90f, rep.transform.eulerAngles.y, 1);

        // A new target turns it toward +z.
        Tick(pData, 950, 400, 150, 950, 1400, 0, 0);
        Host.Step(2);
        Assert.Equal(0f, Mathf.Abs(Mathf.Sin(rep.transform.eulerAngles.y * Mathf.Deg2Rad)), 2);

        // A new visual replaces the blank one, under the root at its origin.
        GameObject prefab = new GameObject("Arrow");
        GameObject tip = new GameObject("Tip");
        tip.transform.parent = prefab.transform;
        tip.transform.localPosition = new Vector3(0f, 0f, 1f);
        Host.PutResource(ArrowPath, prefab);
        Assert.Equal(1, StubRaiseRepresentEvent(53, 7, 1001, 0, 0, 0));
        StepUntil(() => rep.m_RepObj != null && rep.m_RepObj.name.StartsWith("Arrow"));
        Assert.Equal(rep.transform, rep.m_RepObj.transform.parent);
        Assert.True(rep.m_RepObj.activeSelf);
        Assert.Equal(rep.transform.position + rep.transform.forward, rep.m_RepObj.transform.Find("Tip").position);

        // The end: removed, its block freed, its visual handed to the pool, its root gone.
        GameObject root = rep.gameObject;
        GameObject visual = rep.m_RepObj;
        Assert.Equal(1, StubRaiseRepresentEvent(3, 7, 0, 0, 0, 0));
        Host.Step();
        Assert.Null(RepresentMgr.GetMissileRepresent(7));
        Assert.Equal(IntPtr.Zero, rep.m_RepDataPtr);
        Assert.True(root == null);
        Assert.True(visual == null);
        Assert.Equal(0, StubRaiseRepresentEvent(53, 7, 1001, 0, 0, 0));
    }

    [Fact]
    public void Missile_HiddenState_NoTurnFacesTheCamera_SoundsPlayAndStop_HidingAllHidesIt()
    {
        GameWorld.m_nLogicTickTime = 200000;
        StubRaiseRepresentEvent(2, 8, 0, 0, 0, 0);
        MissileRepresent rep = RepresentMgr.GetMissileRepresent(8);
        IntPtr pData = rep.m_RepDataPtr;

        // State 1 keeps the visual hidden; any other state shows it.
        Tick(pData, 0, 0, 0, 1000, 0, 0, 1);
        Assert.False(rep.m_RepObj.activeSelf);
        Tick(pData, 100, 0, 0, 1000, 0, 0, 0);
        Assert.True(rep.m_RepObj.activeSelf);
        Assert.Equal(90f, rep.transform.eulerAngles.y, 1);

        // No-turn faces the camera's yaw and keeps it through target changes; once released, the next target turns it.
        Camera cam = new GameObject("SceneCamera").AddComponent<Camera>();
        cam.transform.eulerAngles = new Vector3(30f, 45f, 0f);
        CameraMgr.s_CurSceneCamera = cam;
        Assert.Equal(1, StubRaiseRepresentEvent(21, 8, 1, 0, 0, 0));
        Tick(pData, 200, 0, 0, 200, 1000, 0, 0);
        Assert.True(rep.transform.eulerAngles == new Vector3(0f, 45f, 0f));
        Assert.Equal(1, StubRaiseRepresentEvent(21, 8, 0, 0, 0, 0));
        Tick(pData, 200, 0, 0, 200, -1000, 0, 0);
        Assert.Equal(180f, rep.transform.eulerAngles.y, 1);

        // Its sounds play on the other-sound object and stop; none while objects are hidden.
        GameObject other = GameObject.Find("OtherSound");
        Assert.Equal(1, StubRaiseRepresentEvent(25, 8, 31, 0, 0, 0));
        StepUntil(() => AkSoundEngine.IsPlaying("Play_Arrow", other));
        Assert.Equal(1, StubRaiseRepresentEvent(26, 8, 31, 0, 0, 0));
        Assert.False(AkSoundEngine.IsPlaying("Play_Arrow", other));

        RepresentMgr.ShowAllRepresentObj(false);
        Assert.False(rep.gameObject.activeSelf);
        StubRaiseRepresentEvent(25, 8, 31, 0, 0, 0);
        Host.Step(3);
        Assert.False(AkSoundEngine.IsPlaying("Play_Arrow", other));
        RepresentMgr.ShowAllRepresentObj(true);
        Assert.True(rep.gameObject.activeSelf);
    }
}
