using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using CoreInterface;
using UnityEngine;
using Xunit;

/// Main's per-frame deferred tasks (cached loads finish through them); the logic frames run in Tick.
public class AsyncFrame : MonoBehaviour
{
    void Update()
    {
        // Runs the queued async tasks once per rendered frame; without an AsyncFrame object in the
        // scene, loads that finish through this queue never call back and the StepUntil waits on
        // them run out.
        AsyncBaseNP.AsyncBase.Activate();
    }
}

/// Starts the managers as Main does and drives the core stand-in as the native logic would.
public abstract class RepresentTest : EngineTest
{
    [DllImport("ClientScene")] protected static extern int StubRaiseRepresentEvent(int nType, int p1, int p2, int p3, int p4, int p5);
    /// <summary>
    /// The same for events that carry two strings, passed as UTF-8 pointers.
    /// </summary>
    [DllImport("ClientScene")] protected static extern int StubRaiseRepresentStrEvent(int nType, int p1,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string s1, [MarshalAs(UnmanagedType.LPUTF8Str)] string s2);
    /// <summary>
    /// Copies the last event the representation sent to the core into five ints and returns how
    /// many have been sent so far; passing null reads only the count.
    /// </summary>
    [DllImport("ClientScene")] protected static extern int StubGetLastLogicReptEvent(int[] out5);
    /// <summary>
    /// Hands back the id and data-block pointer of the last finished create, which the registry
    /// test compares with the NPC's own.
    /// </summary>
    [DllImport("ClientScene")] protected static extern int StubGetLastRepFinish(int bMissile, out int nId, out IntPtr pRepData);

    /// <summary>
    /// Map origin for logic-to-world conversion: world x = 100 + logic x / 100, y = 3, z = 200 +
    /// logic y / 100, so logic (1000, 2000) lands at (110, 3, 220).
    /// </summary>
    protected static readonly Vector3 s_vMap = new Vector3(100, 3, 200);

    /// Main's start-up from Lua to the managers (no splash, no updater); bMarkers: waits for the marker and head prefabs.
    protected void StartGame(bool bMarkers = true)
    {
        Host.PersistentDataPath = m_szTempDir;
        ResourceLoader.szPersistentDataPath = null;
        // Pools of earlier tests hold objects the engine reset destroyed.
        foreach (Type t in new[] { typeof(AvatarHeadMgr), typeof(AvatarFlyCharMgr) })
        {
            ((IList)t.GetField("m_Unused", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }
        UnityEngine.Object.DestroyImmediate(Program.BuildStartScene());
        UnityEngine.Object.DestroyImmediate(Program.s_MainObj);
        // UIRoot is looked up after the start scene is built; it becomes the UI parent given to
        // GameWorld.Init and UiManager.
        GameObject uiRoot = GameObject.Find("UIRoot");
        // Registers the HUDText prefab that damage numbers are made from; the head UI test later
        // finds an instance of it under the head panel.
        Prefab("UI/Prefabs/HUDText.prefab").AddComponent<HUDText>().gameObject.AddComponent<UIFollowTarget>();
        LuaManager.Init();
        GameWorld.m_szUserPath = Application.persistentDataPath;
        // Has to follow LuaManager.Init, because the core is handed that Lua state.
        CoreDll.CoreInit(LuaManager.m_Lua.L, GameWorld.m_szUserPath, false, "");
        bool bDone = false;
        // Wrap sets bDone only after ResourceLoader.Init has run to its end.
        CoroutineManager.FTStartCoroutine(Wrap(ResourceLoader.Init(), () => bDone = true));
        StepUntil(() => bDone, 3000);                                            // WWW reads on a worker thread
        GameWorld.Init(uiRoot);
        // UiManager.Init (another issue) stops at its missing UI tables; the head panel it makes is set here.
        UiManager.m_UiRoot = uiRoot;
        UiManager.m_HeadUiPanel = new GameObject("HeadUiPanel").transform;
        SceneMgr.Init();
        SceneMgr.s_vCurMapInfo = s_vMap;
        RepresentMgr.Init();
        PreloadResource.Init();
        AvatarHeadMgr.Init();
        AvatarHeadInfoMgr.Init();
        // Interpolation is set up at the game's logic frame rate.
        FrameInterpolation.Init(GameWorld.m_nGameFPS);
        new GameObject("Frame").AddComponent<AsyncFrame>();
        if (bMarkers)
        {
            // Loads finish in the order asked, so this one comes after the markers and the heads.
            bool bLoaded = false;
            // StartGame(false) skips this wait, so tests that use it wait for the markers
            // themselves, as the registry test does.
            ResourceLoader.LoadResourceAsync("Sentinel.prefab", (o, p) => bLoaded = true, null);
            StepUntil(() => bLoaded);
        }
    }

    protected static T Add<T>(GameObject root, string szPath) where T : Component
    {
        // Transform.Find returns null for a path that does not exist, so a wrong path fails here
        // with a null reference.
        return root.transform.Find(szPath).gameObject.AddComponent<T>();
    }

    static IEnumerator Wrap(IEnumerator inner, Action done)
    {
        // Yielding the started coroutine makes done run only after inner has finished.
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }

    /// A prefab under a resource path, with the named children (a path "a/b" nests b under a).
    protected static GameObject Prefab(string szPath, params string[] children)
    {
        // The root is named after the file, so an instance comes out as, for example,
        // Guard(Clone).
        GameObject root = new GameObject(Path.GetFileNameWithoutExtension(szPath));
        foreach (string szChild in children)
        {
            Transform parent = root.transform;
            foreach (string szName in szChild.Split('/'))
            {
                // An existing child is reused, so "Spine/RightHand" and "Spine/LeftHand" hang
                // under one shared Spine.
                Transform t = parent.Find(szName);
                if (t == null)
                {
                    t = new GameObject(szName).transform;
                    t.parent = parent;
                }
                parent = t;
            }
        }
        Host.PutResource(szPath, root);
        return root;
    }

    protected static AnimationClip Clip(float fLength)
    {
        AnimationClip clip = new AnimationClip();
        // Local x runs from 0 to 1 over fLength seconds, so the clip is fLength long; the 2 s "st"
        // clip puts frame 1 of 10 at time 0.2 in the smoothing test.
        clip.SetCurve("", typeof(Transform), "x", new AnimationCurve(new Keyframe(0, 0), new Keyframe(fLength, 1)));
        return clip;
    }

    protected static NpcRepresent Create(int nId, int nX, int nY, int nRes, bool bPlayer = false)
    {
        // Event 13 creates the NPC at logic (nX, nY) with resource nRes, and p5 = 1 makes it the
        // player; the assert catches a refused create before the lookup returns null.
        Assert.Equal(1, StubRaiseRepresentEvent(13, nId, nX, nY, nRes, bPlayer ? 1 : 0));
        return RepresentMgr.GetNpcRepresent(nId);
    }

    /// Another player's character (kind set by the core's info event).
    protected static NpcRepresent Other(int nId, int nX)
    {
        NpcRepresent npc = Create(nId, nX, 0, 2);
        // Event 54 sets the kind to player, which the activity and budget tests depend on.
        StubRaiseRepresentEvent(54, nId, (int)enumKIND.KIND_PLAYER, 0, 0, 0);
        return npc;
    }

    /// Writes the NPC's data block the way the core does.
    protected static void Write(NpcRepresent npc, Func<NpcRepresentData, NpcRepresentData> change)
    {
        // The block is unmanaged memory shared with the core, and the struct is a copy: change
        // must return the copy it edited, or nothing is written back.
        NpcRepresentData data = Marshal.PtrToStructure<NpcRepresentData>(npc.m_RepDataPtr);
        Marshal.StructureToPtr(change(data), npc.m_RepDataPtr, false);
    }

    /// Runs frames (GameWorld.Update as Main does) until the core has run at least one logic frame.
    protected static void Tick()
    {
        // Waits for the logic frame counter to move, sleeping 10 ms between updates so time passes
        // for the logic clock, then steps one render frame so the per-frame code sees the new
        // block.
        long nFrame = GameWorld.m_nLogicFrame;
        while (GameWorld.m_nLogicFrame == nFrame)
        {
            System.Threading.Thread.Sleep(10);
            GameWorld.Update();
        }
        Host.Step();
    }

    protected static int[] LastLogicEvent()
    {
        int[] ev = new int[5];
        StubGetLastLogicReptEvent(ev);
        return ev;
    }
}

public class CharacterSettingTests : RepresentTest
{
    [Fact]
    public void Settings_LoadActionsBeforeNpcResources_AndEveryLookupAnswersFromTheTables()
    {
        StartGame(false);
        NpcResTemplate res = RepresentSetting.GetNpcRes(2);
        // Cross-fade lookups: action 1 gives 0.1 and action 2 gives 0.25, or 0.35 with the ride
        // flag; the three-argument form ending in 1 gives the 0.45 that the wave action uses in
        // the actions test.
        Assert.Equal(0.1f, res.GetCrossFade(1));
        Assert.Equal(0.25f, res.GetCrossFade(2));
        Assert.Equal(0.35f, res.GetCrossFade(2, true));
        Assert.Equal(0.45f, res.GetCrossFade(1, true, 1));
        Assert.Equal(1, res.GetBQHideWeapon(1));
        Assert.Equal(2.4f, res.m_fRideHeight);
        Assert.Equal("Model/Npc/Guard.prefab", RepresentSetting.GetNpcRes(1).m_szResFile);
        // Effect 10 with the low-resolution flag gives the Hit_Low variant; effect 99 has no row
        // and gives null.
        Assert.Equal("Effect/Skill/Hit_Low.prefab", RepresentSetting.GetEffectRes(10, true));
        Assert.Equal("Effect/Common/TargetPosition.prefab", RepresentSetting.GetEffectRes(1, true));
        Assert.Null(RepresentSetting.GetEffectRes(99));
        Assert.Equal("Model/Weapon/Blade201_L.prefab", RepresentSetting.GetPartRes(1, 201).m_ResFile2);
        Assert.Equal("Effect/Weapon/Glow211.prefab", RepresentSetting.GetPartRes(1, 211, 1).m_ResFile);
        // Part 211 has a row for index 1 but none for index 2.
        Assert.Null(RepresentSetting.GetPartRes(1, 211, 2));
        Assert.Equal("Saddle", RepresentSetting.GetSlotName(152));
        Assert.Equal(new Color(1, 0, 0, 1), RepresentSetting.GetColorSet(2));
        // A colour set with no row falls back to white.
        Assert.Equal(Color.white, RepresentSetting.GetColorSet(77));
        Assert.Equal(new Color(1, 0, 0, 1), RepresentSetting.GetCampColor(1));
        Assert.Equal("Series_Metal", RepresentSetting.GetSeriesSprite(1));
        Assert.True(RepresentSetting.GetActionInfo(3).m_bHideWeapon);
        Assert.Equal("hrun", RepresentSetting.GetActionInfo(2).m_strRide);
        Assert.Equal("wave", RepresentSetting.GetActionBQInfo(1).m_strName);
        Assert.Equal(2, RepresentSetting.GetTalkList(10, 500).Count);
        Assert.Equal(7, RepresentSetting.GetTalkList(10, 500)[1].nActID);
        Assert.Equal(6, RepresentSetting.GetTalkDistance(10, 500));
        // The talk interval is drawn from a range, so only its bounds are checked.
        Assert.InRange(RepresentSetting.GetTalkInterval(10, 500), 5, 9);
        Assert.Null(RepresentSetting.GetTalkList(11, 500));
        // A queue name with an offset: Geometry 2000 + 20 = 2020 and Transparent 3000 - 5 = 2995;
        // an unknown name gives 2000.
        Assert.Equal(2020, RepresentSetting.GetRenderQueueTag("Geometry+20"));
        Assert.Equal(2995, RepresentSetting.GetRenderQueueTag("Transparent-5"));
        Assert.Equal(2000, RepresentSetting.GetRenderQueueTag("Unknown"));
        Assert.Equal(new Vector3(1.2f, 1.2f, 1.2f), RepresentSetting.GetNpcResAttrib(1).m_SizeScale);
        Assert.Equal("Animation/Player/Body101_run.anim",
            RepresentSetting.GetNpcAniResByPrefab("Model/Player/Body101.prefab").GetAniClipPath("run"));
        Assert.Contains("st", RepresentSetting.GetPreLoadNpcAni((int)enumPreLoadNpcAniType.def_load_player));
        Assert.Equal(720f, RepresentSetting.m_NpcRepSet.m_fFightRoateSpeed);
        Assert.Equal("Effect/Shadow/PlayerShadow.prefab", RepresentSetting.m_NpcRepSet.m_strShadowImage);
    }

    [Fact]
    public void Settings_MissingTablesAreLoggedNotThrown_LookupsAnswerEmpty_ABlankTalkDurationIsThree()
    {
        // Streaming assets point at the temp folder and persistent data at a folder that does not
        // exist, so NpcTalk.tab is the only table found.
        Host.StreamingAssetsPath = m_szTempDir;
        Host.PersistentDataPath = Path.Combine(m_szTempDir, "none");
        ResourceLoader.szPersistentDataPath = null;
        Directory.CreateDirectory(Path.Combine(m_szTempDir, "Res/Setting/Npc"));
        File.WriteAllText(Path.Combine(m_szTempDir, "Res/Setting/Npc/NpcTalk.tab"),
            "TemplateID\tMapID\tContent\tDuration\n500\t10\tHello\t\n");

        RepresentSetting.Init();

        // Each missing table logs a load failure instead of throwing, and lookups into the empty
        // tables then give null or white.
        Assert.Contains(Host.Errors, e => e == "load text file Setting/Npc/Res/NpcRes.tab fail !!");
        Assert.Contains(Host.Errors, e => e == "load text file Setting/Npc/Res/PartSlot.tab fail !!");
        Assert.Null(RepresentSetting.GetNpcRes(1));
        Assert.Null(RepresentSetting.GetSlotName(1));
        Assert.Null(RepresentSetting.GetPartRes(0, 101));
        Assert.Null(RepresentSetting.GetActionInfo(1));
        Assert.Equal(Color.white, RepresentSetting.GetColorSet(2));
        // The talk row's blank Duration column is read as 3.
        Assert.Equal(3, RepresentSetting.GetTalkList(10, 500)[0].nDuration);
    }
}

public class CharacterEventTests : RepresentTest
{
    [Fact]
    public void NativeEvents_ReachTheirHandlers_AndLogicEventsGoBackToTheCore()
    {
        // Sound 5 maps to Play_Bell in the Common bank.
        Directory.CreateDirectory(Path.Combine(m_szTempDir, "Res/Setting"));
        File.WriteAllText(Path.Combine(m_szTempDir, "Res/Setting/Sound.tab"), "SoundID\tBank\tSound\n5\tCommon\tPlay_Bell\n");
        StartGame();
        NpcRepresent npc = Create(7, 1000, 2000, 2);

        Assert.Equal(1, StubRaiseRepresentEvent(15, 7, 2500, 0, 0, 0));           // NpcRepresent
        Assert.Equal(0.25f, npc.m_fCurCrossFade);
        // String event 0 names the NPC, and the object is renamed to Npc:Guard_Id:7.
        Assert.Equal(1, StubRaiseRepresentStrEvent(0, 7, "Guard", ""));
        Assert.Equal("Npc:Guard_Id:7", npc.gameObject.name);
        Assert.Equal(1, StubRaiseRepresentEvent(20, 7, 1, 30, 0, 0));             // RepresentMgr
        Assert.Equal(30, RepresentMgr.m_nCloseGrayFrame);
        Assert.Equal(1, StubRaiseRepresentEvent(46, 7, 0, 0, 0, 0));              // CameraMgr
        Assert.Same(npc, CameraMgr.s_TargetObj);
        Assert.Equal(1, StubRaiseRepresentEvent(27, 12, 0, 0, 0, 0));             // SceneMgr
        Assert.Equal(12, SceneMgr.s_nEnvironmentID);
        Assert.Equal(1, StubRaiseRepresentEvent(28, 5, 0, 0, 0, 0));              // SoundManager
        // Event 2 creates missile 9; the wait below needs Play_Bell on both the scene sound object
        // and the other-sound object.
        Assert.Equal(1, StubRaiseRepresentEvent(2, 9, 500, 500, 7, 0));           // MissileRepresent
        Assert.Equal(1, StubRaiseRepresentEvent(25, 9, 5, 0, 0, 0));
        StepUntil(() => AkSoundEngine.IsPlaying("Play_Bell", SoundManager.m_SceneSound)
            && AkSoundEngine.IsPlaying("Play_Bell", SoundManager.m_OtherSound));

        // A refused event returns 0: unknown NPC 8, event type 59, a negative type, and string
        // type 9.
        Assert.Equal(0, StubRaiseRepresentEvent(15, 8, 2500, 0, 0, 0));           // no such NPC
        Assert.Equal(0, StubRaiseRepresentEvent(59, 7, 0, 0, 0, 0));
        Assert.Equal(0, StubRaiseRepresentEvent(-1, 7, 0, 0, 0, 0));
        Assert.Equal(0, StubRaiseRepresentStrEvent(9, 7, "", ""));

        // OnLogicReptEvent forwards its five values to the core unchanged and raises the sent
        // count by one.
        int nCount = StubGetLastLogicReptEvent(null);
        Assert.Equal(1, RepresentMgr.OnLogicReptEvent(3, 7, 4, 5, 6));
        Assert.Equal(nCount + 1, StubGetLastLogicReptEvent(null));
        Assert.Equal(new[] { 3, 7, 4, 5, 6 }, LastLogicEvent());
    }
}

public class CharacterRegistryTests : RepresentTest
{
    [Fact]
    public void CreateEvent_MakesTheNpcWithItsDataBlock_TheBodyLoads_RemoveFreesBlockAndObject()
    {
        StartGame();
        // Resource 1 is Model/Npc/Guard.prefab in the settings, so this is the prefab the body
        // load below instantiates.
        Prefab("Model/Npc/Guard.prefab", "Spine");
        NpcRepresent npc = Create(7, 1000, 2000, 1);
        Assert.Equal(new Vector3(110, 3, 220), npc.transform.position);
        int nId;
        IntPtr pData;
        // The core received NPC 7 together with the same block pointer the NPC holds; the collider
        // height of 1.8 comes from the settings.
        StubGetLastRepFinish(0, out nId, out pData);
        Assert.Equal(7, nId);
        Assert.Equal(npc.m_RepDataPtr, pData);
        Assert.Equal(1.8f, npc.GetComponent<CapsuleCollider>().height);

        // Event 48 loads the body asynchronously and parents it to the NPC; once it is in place, a
        // feature-finish event for NPC 7 goes to the core.
        Assert.Equal(1, StubRaiseRepresentEvent(48, 7, 1, 0, 0, 0));
        StepUntil(() => npc.m_NpcFeature.GetBodyGameObj() != null);
        Assert.Equal("Guard(Clone)", npc.m_NpcFeature.GetBodyGameObj().name);
        Assert.Same(npc.transform, npc.m_NpcFeature.GetBodyGameObj().transform.parent);
        Assert.Equal(new[] { (int)LogicRepEventDef.logic_rep_feature_finish, 7, 0, 0, 0 }, LastLogicEvent());

        // Event 0 removes the NPC from the registry at once and frees its block, which zeroes the
        // pointer; the object is destroyed by the next frame, after which Unity's == reports it as
        // null.
        Assert.Equal(1, StubRaiseRepresentEvent(0, 7, 0, 0, 0, 0));
        Assert.Null(RepresentMgr.GetNpcRepresent(7));
        Assert.Equal(IntPtr.Zero, npc.m_RepDataPtr);
        Host.Step();
        Assert.True(npc == null);
    }

    [Fact]
    public void Registry_RemoveBeforeTheMarkersLoad_SameIdReplaces_PlayerCleared_SelectionCircleSurvives()
    {
        // There is no sentinel wait here, so NPC 3 is created and removed, and the selection
        // cleared with event 16, before the markers exist; the markers still load afterwards.
        StartGame(false);
        Create(3, 0, 0, 2);
        Assert.Equal(1, StubRaiseRepresentEvent(0, 3, 0, 0, 0, 0));
        Assert.Equal(1, StubRaiseRepresentEvent(16, 0, 0, 0, 0, 0));
        Assert.Equal(0, RepresentMgr.GetTargetSelectNpcId());
        StepUntil(() => RepresentMgr.m_targetPeopleCircleGreen != null && RepresentMgr.m_targetPositionArrow != null);

        // A player gets a Rigidbody and becomes m_Player; creating id 4 again as a non-player
        // replaces the entry, clears m_Player and destroys the first object.
        NpcRepresent first = Create(4, 0, 0, 2, true);
        Assert.Same(first, RepresentMgr.m_Player);
        Assert.NotNull(first.GetComponent<Rigidbody>());
        NpcRepresent second = Create(4, 100, 0, 2);
        Assert.Same(second, RepresentMgr.GetNpcRepresent(4));
        Assert.Null(RepresentMgr.m_Player);
        Host.Step();
        Assert.True(first == null);

        // Selecting parents the green circle to the NPC; removing that NPC detaches and hides the
        // circle instead of destroying it with the NPC.
        second.SetSelectedEffect(true);
        Assert.Equal(4, RepresentMgr.GetTargetSelectNpcId());
        RepresentMgr.RemoveNpc(4);
        Host.Step();
        Assert.True(RepresentMgr.m_targetPeopleCircleGreen != null);
        Assert.Null(RepresentMgr.m_targetPeopleCircleGreen.transform.parent);
        Assert.False(RepresentMgr.m_targetPeopleCircleGreen.activeSelf);
    }
}

public class CharacterActivityTests : RepresentTest
{
    [Fact]
    public void Activity_ShowsOnlyTheNearestPlayers_HalvingTheLimitAtLowFrameRate()
    {
        // The player is at the origin and the others at logic x 100, 200 and 300, so from nearest
        // to farthest the order is 11, 12, 13.
        StartGame();
        Create(1, 0, 0, 2, true);
        NpcRepresent far = Other(13, 300), near = Other(11, 100), mid = Other(12, 200);
        Tick();
        // With a limit of two, the farthest NPC is hidden, and so is its effect root.
        RepresentMgr.SetMaxShowNpcCount(2);
        Tick();
        Assert.True(near.m_bNpcRepresent && mid.m_bNpcRepresent);
        Assert.False(far.m_bNpcRepresent);
        Assert.False(far.m_EffectRoot.gameObject.activeSelf);
        try
        {
            // At render FPS 10 the limit halves to one. The counter is set so that the next Tick
            // reaches frame GameFPS·30, after which only the nearest NPC remains. The finally
            // block restores the static render rate for the tests that follow.
            Main.m_nRenderFPS = 10;
            GameWorld.m_nLogicFrame = GameWorld.m_nGameFPS * 30 - 1;
            Tick();
            Assert.True(near.m_bNpcRepresent);
            Assert.False(mid.m_bNpcRepresent);
        }
        finally
        {
            Main.m_nRenderFPS = 30;
        }
        // At frame GameFPS·60 with the normal rate the limit is two again: 12 is shown, and the
        // core is told to restore its resources.
        GameWorld.m_nLogicFrame = GameWorld.m_nGameFPS * 60 - 1;
        Tick();
        Assert.True(mid.m_bNpcRepresent);
        Assert.Equal(new[] { (int)LogicRepEventDef.logic_rep_npc_restore_res, 12, 0, 0, 0 }, LastLogicEvent());
    }

    [Fact]
    public void DataBlock_IsReadEachLogicTick_AndPositionDirectionSizeAndClipTimeAreSmoothedEachFrame()
    {
        // The Guard body gets a 2 s "st" clip so that action frames map to clip time: frame n of
        // 10 is n/10 of 2 s.
        Prefab("Model/Npc/Guard.prefab").AddComponent<Animation>().AddClip(Clip(2f), "st");
        StartGame();
        NpcRepresent npc = Create(7, 0, 0, 1);
        StubRaiseRepresentEvent(48, 7, 1, 0, 0, 0);
        StepUntil(() => npc.m_NpcFeature.GetBodyGameObj() != null);
        // First logic state: x 0, action 1 at frame 1 of 10 (clip time 0.2), direction 42; t1
        // records that logic frame's tick count.
        Write(npc, d => { d.m_nX = 0; d.m_byActId = 1; d.m_nActFrame = 1; d.m_nTotalFrame = 10; d.m_nDir = 42; return d; });
        Tick();
        double t1 = FrameInterpolation.m_slfFrameTickCount;
        StubRaiseRepresentEvent(14, 7, 16, 1, 0, 0);                            // turn slowly
        StubRaiseRepresentEvent(22, 7, 150, 10, 0, 0);                          // grow to 1.5
        // Second state: x 1000 (world 110) and frame 5 of 10 (clip time 1.0), direction 16; t2 is
        // this frame's tick count.
        Write(npc, d => { d.m_nX = 1000; d.m_nActFrame = 5; d.m_nDir = 16; return d; });
        Tick();
        double t2 = FrameInterpolation.m_slfFrameTickCount;
        Host.Step();
        // One frame later the turn and the growth have started but not finished.
        Assert.InRange(npc.transform.eulerAngles.y, 91f, 235f);
        Assert.InRange(npc.transform.localScale.x, 1.01f, 1.49f);

        // Rendering trails the logic by 80 ms. A tick time of t1 + 80 plus half the interval gives
        // f near 0.5, x about 100 + 10 × 0.5 = 105, and clip time about 0.2 + 0.8 × 0.5 = 0.6.
        GameWorld.m_nLogicTickTime = (long)t1 + 80 + (long)((t2 - t1) / 2);
        Host.Step();
        float f = (float)((GameWorld.m_nLogicTickTime - 80 - t1) / (t2 - t1));
        Assert.Equal(100 + 10 * f, npc.transform.position.x, 2);
        Assert.Equal(0.2f + 0.8f * f, npc.m_NpcFeature.GetBodyPart().m_AnimationState.time, 2);

        // Once the tick time is well past t2 + 80, position and clip time settle on the second
        // state, direction 16 reads as yaw 90, and the scale reaches 1.5 within the twelve frames.
        GameWorld.m_nLogicTickTime = (long)t2 + 200;
        Host.Step(12);
        Assert.Equal(110f, npc.transform.position.x, 3);
        Assert.Equal(1f, npc.m_NpcFeature.GetBodyPart().m_AnimationState.time, 3);
        Assert.Equal(90f, npc.transform.eulerAngles.y, 2);
        Assert.Equal(1.5f, npc.transform.localScale.x, 3);
    }
}

public class CharacterTests : RepresentTest
{
    static void CharacterPrefabs()
    {
        // Body 101 gets slot bones, a mesh with Game/Character, a 2 s "st" clip and a 1 s "hrun"
        // clip. "run" exists only as a separate resource, so the actions test sees it load on
        // demand.
        GameObject body = Prefab("Model/Player/Body101.prefab", "Spine/RightHand", "Spine/LeftHand", "Spine/Back", "Spine/Head", "Mesh");
        Animation anim = body.AddComponent<Animation>();
        anim.AddClip(Clip(2f), "st");
        anim.AddClip(Clip(1f), "hrun");
        Add<MeshRenderer>(body, "Mesh").sharedMaterial = new Material(Shader.Find("Game/Character"));
        // Horse 401 carries a Saddle slot and its own hrun clip, and both weapon prefabs have an
        // Edge child.
        Prefab("Model/Horse/Horse401.prefab", "Saddle").AddComponent<Animation>().AddClip(Clip(1f), "hrun");
        Prefab("Model/Weapon/Blade201.prefab", "Edge");
        Prefab("Model/Weapon/Blade201_L.prefab", "Edge");
        Prefab("Model/Wing/Wing301.prefab");
        Prefab("Effect/Skill/Hit.prefab").AddComponent<ParticleSystem>();
        Host.PutResource("Animation/Player/Body101_run.anim", Clip(1f));
    }

    static NpcRepresent Dressed(int nId, bool bPlayer, params int[] parts)
    {
        NpcRepresent npc = Create(nId, 1000, 2000, 2, bPlayer);
        // Event 48 with 2, 101 loads body 101, and each (part, id) pair then goes through event
        // 49; the wait ends when no part load is outstanding.
        Assert.Equal(1, StubRaiseRepresentEvent(48, nId, 2, 101, 0, 0));
        for (int i = 0; i < parts.Length; i += 2)
        {
            Assert.Equal(1, StubRaiseRepresentEvent(49, nId, parts[i], parts[i + 1], 0, 0));
        }
        StepUntil(() => npc.m_NpcFeature.m_nLoadPartCount == 0);
        return npc;
    }

    [Fact]
    public void Body_HorseAndParts_LoadAndBindToTheirSlots_ThenFeatureFinishGoesToTheCore()
    {
        CharacterPrefabs();
        StartGame();
        int nEvents = StubGetLastLogicReptEvent(null);
        // The parts are blade 201, wing 301 and horse 401. Riding puts the body under the horse's
        // Saddle and the horse under the NPC.
        NpcFeature f = Dressed(1, true, 1, 201, 2, 301, 3, 401).m_NpcFeature;
        Assert.Equal("Saddle", f.GetBodyGameObj().transform.parent.name);
        Assert.Same(RepresentMgr.GetNpcRepresent(1).transform, f.GetHorseGameObj().transform.parent);
        // Layer 1 has two objects: the main one, the _L model, on the right hand and the extra one
        // on the left hand.
        NpcPart barb = f.GetLayerPart(1);
        Assert.Equal("RightHand", barb.m_GameObject.transform.parent.name);
        Assert.Equal("Blade201_L(Clone)", barb.m_GameObject.name);
        Assert.Equal("LeftHand", barb.m_GameObjectExt.transform.parent.name);
        Assert.Equal("Back", f.GetLayerPart(2).m_GameObject.transform.parent.name);
        // All three parts together produce a single feature-finish event.
        Assert.Equal(nEvents + 1, StubGetLastLogicReptEvent(null));
        Assert.Equal(new[] { (int)LogicRepEventDef.logic_rep_feature_finish, 1, 0, 0, 0 }, LastLogicEvent());
    }

    [Fact]
    public void DefRepresentInfo_MasksThePlayersRenderers_InTheColourOfTheSettings()
    {
        CharacterPrefabs();
        StartGame();
        // Only the player's renderer gains a first material with the DraleZo/CharacterMask shader,
        // coloured (0, 128/255, 1, 1) from the settings, ahead of its own; another NPC keeps its
        // single material.
        Material[] mine = Dressed(1, true).m_NpcFeature.GetBodyGameObj().GetComponentInChildren<MeshRenderer>().sharedMaterials;
        Material[] other = Dressed(8, false).m_NpcFeature.GetBodyGameObj().GetComponentInChildren<MeshRenderer>().sharedMaterials;
        Assert.Equal(2, mine.Length);
        Assert.Equal("DraleZo/CharacterMask", mine[0].shader.name);
        Assert.Equal(new Color(0, 128 / 255f, 1, 1), mine[0].GetColor("_MaskColor"));
        Assert.Equal("Game/Character", mine[1].shader.name);
        Assert.Single(other);
    }

    [Fact]
    public void Actions_PlayWithTheNewActionsCrossFade_MissingClipsLoadOnDemand_BQAndRideTables()
    {
        CharacterPrefabs();
        StartGame();
        NpcRepresent npc = Dressed(1, true, 1, 201);
        NpcFeature f = npc.m_NpcFeature;
        // Action 1 plays "st" with the settings' cross-fade of 0.1.
        Write(npc, d => { d.m_byActId = 1; d.m_nActFrame = 1; d.m_nTotalFrame = 10; return d; });
        Tick();
        Assert.Equal("st", f.m_strCurAni);
        Assert.Equal(0.1f, f.m_fCurCrossFade);

        // Action 2 names "run", which the body lacks; it is requested from
        // Animation/Player/Body101_run.anim and plays once loaded, still at 0.25.
        Write(npc, d => { d.m_byActId = 2; return d; });
        Tick();
        Assert.Equal("run", f.m_strCurAni);
        Assert.Equal(0.25f, f.m_fCurCrossFade);
        StepUntil(() => f.GetBodyPart().m_Animation.GetClip("run") != null);
        Tick();
        Assert.Equal("run", f.GetBodyPart().m_AnimationState.name);
        Assert.Equal(0.25f, f.m_fCurCrossFade);

        // Resource type 1 switches to the BQ table: action 1 is "wave" at 0.45, and it hides the
        // weapon layer.
        Write(npc, d => { d.m_byActResType = 1; d.m_byActId = 1; return d; });
        Tick();
        Assert.Equal("wave", f.m_strCurAni);
        Assert.Equal(0.45f, f.m_fCurCrossFade);
        Assert.False(f.GetLayerPart(1).m_bVisible);

        // Once the horse part has loaded, action 2 uses the ride name "hrun" with the riding
        // cross-fade of 0.35, and the weapon shows again.
        StubRaiseRepresentEvent(49, 1, 3, 401, 0, 0);
        StepUntil(() => f.IsRide());
        Write(npc, d => { d.m_byActResType = 0; d.m_byActId = 2; return d; });
        Tick();
        Assert.Equal("hrun", f.m_strCurAni);
        Assert.Equal(0.35f, f.m_fCurCrossFade);
        Assert.True(f.GetLayerPart(1).m_bVisible);
    }

    [Fact]
    public void Effects_BindToSlots_Unbind_Clear_LockedRotationOnBothCopies_WorldPositionRepeatable()
    {
        CharacterPrefabs();
        StartGame();
        NpcRepresent npc = Dressed(1, true, 1, 201);
        // Event 6 binds effect 10 with the last argument as the slot, and 10 puts it under Head.
        // Event 8 unbinds it, leaving it detached but active. Event 7 clears it, which drops the
        // info at once and destroys the object by the next frame.
        Assert.Equal(1, StubRaiseRepresentEvent(6, 1, 10, 0, 1, 10));
        NpcEffectInfo info = npc.GetNpcEffectInfo(10);
        StepUntil(() => info.m_EffectPlay != null);
        GameObject effect = info.m_EffectPlay.gameObject;
        Assert.Equal("Head", effect.transform.parent.name);
        Assert.Equal(1, StubRaiseRepresentEvent(8, 1, 10, 0, 0, 0));
        Assert.Null(effect.transform.parent);
        Assert.True(effect.activeSelf);
        Assert.Equal(1, StubRaiseRepresentEvent(7, 1, 10, 0, 0, 0));
        Assert.Null(npc.GetNpcEffectInfo(10));
        Host.Step();
        Assert.True(effect == null);

        // A rotation set before the load still applies to both copies once they arrive; the second
        // copy sits under FollowRoot.
        StubRaiseRepresentEvent(6, 1, 10, 0, 1, 101);                           // slot on both barb objects
        Assert.True(npc.SetEffectRotate(10, 0, 90, 0));
        info = npc.GetNpcEffectInfo(10);
        StepUntil(() => info.m_EffectPlay2 != null);
        Assert.Equal("FollowRoot", info.m_EffectPlay2.transform.parent.name);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), info.m_EffectPlay.transform.localRotation) < 0.01f);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), info.m_EffectPlay2.transform.localRotation) < 0.01f);

        // Slot 0 places the effect in the world: logic (1300, 2400) gives (113, 224). A second
        // call gives the same position, so repeated calls do not add up.
        StubRaiseRepresentEvent(6, 1, 10, 0, 1, 0);
        info = npc.GetNpcEffectInfo(10);
        StepUntil(() => info.m_EffectPlay != null);
        for (int i = 0; i < 2; i++)
        {
            Assert.True(npc.SetEffectWorldPosition(10, 1300, 2400));
            Assert.Equal(113f, info.m_EffectPlay.transform.position.x, 3);
            Assert.Equal(224f, info.m_EffectPlay.transform.position.z, 3);
        }
    }

    static AvatarHead HeadPrefab()
    {
        // Builds a head prefab with the UI children AvatarHead needs; each of the NormalBlood,
        // MonsterBlood and BossBlood bars gets a Foreground sprite, which the health check reads.
        GameObject root = Prefab("UI/Prefabs/PlayerHead.prefab", "Name", "Kin", "Honor", "Special", "Talk", "TalkBg", "Series",
            "NormalBlood/Foreground", "MonsterBlood/Foreground", "BossBlood/Foreground", "NpcTitle/Label", "NpcTitle/Sprite");
        root.AddComponent<UIFollowTarget>();
        AvatarHead h = root.AddComponent<AvatarHead>();
        h.PlayerName = Add<UILabel>(root, "Name");
        h.KinTitle = Add<UILabel>(root, "Kin");
        h.HonorTitle = Add<UISprite>(root, "Honor");
        h.NpcSpecialWorld = Add<UILabel>(root, "Special");
        h.NpcTalkContent = Add<UILabel>(root, "Talk");
        h.NpcTalkMix = Add<UIMixLabel>(root, "Talk");
        h.NpcTalkBg = Add<UISprite>(root, "TalkBg");
        h.NpcSeries = Add<UISprite>(root, "Series");
        h.NormalBlood = Add<UISprite>(root, "NormalBlood");
        h.MonsterBlood = Add<UISprite>(root, "MonsterBlood");
        h.BossBlood = Add<UISprite>(root, "BossBlood");
        foreach (string s in new[] { "NormalBlood", "MonsterBlood", "BossBlood" }) Add<UISprite>(root, s + "/Foreground");
        h.MainNpcTitle = root.transform.Find("NpcTitle").gameObject;
        h.NpcLabelTitle = Add<UILabel>(root, "NpcTitle/Label");
        h.NpcSpriteTitle = Add<UISprite>(root, "NpcTitle/Sprite");
        // The UI name tables belong to UiLoadSetting (another issue); empty ones give the plain style.
        UiLoadSetting.m_NameColorSetting = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>>();
        UiLoadSetting.m_NameColorSetting[0] = new System.Collections.Generic.Dictionary<int, string>();
        UiLoadSetting.m_NameStyle = new System.Collections.Generic.Dictionary<string, NameStyleSetting>();
        return h;
    }

    [Fact]
    public void HeadUi_ShowsNameTitleHealthAndTalk_DamageNumbersFlyStaggered()
    {
        HeadPrefab();
        StartGame();
        NpcRepresent npc = Create(7, 1000, 2000, 2);
        // The head is created along with the NPC under the head panel; the search includes
        // inactive children.
        AvatarHead head = UiManager.m_HeadUiPanel.GetComponentInChildren<AvatarHead>(true);
        Assert.True(head.gameObject.activeSelf);
        Assert.Equal(1, StubRaiseRepresentStrEvent(0, 7, "Guard", ""));
        Assert.Equal("Guard", head.PlayerName.text);
        Assert.False(head.KinTitle.gameObject.activeSelf);
        Assert.Equal(1, StubRaiseRepresentStrEvent(1, 7, "Clan", ""));
        Assert.True(head.KinTitle.gameObject.activeSelf);
        Assert.Equal("Clan", head.KinTitle.text);
        // Title event 4 with colour field 2 takes colour set 2, which is red in the settings.
        Assert.Equal(1, StubRaiseRepresentStrEvent(4, 7, "Captain", "2,0,0,0"));
        Assert.Equal("Captain", head.NpcLabelTitle.text);
        Assert.Equal(new Color(1, 0, 0, 1), head.NpcLabelTitle.color);
        Assert.True(head.MainNpcTitle.activeSelf);
        // HP 30 of 120 fills the bar to 0.25.
        Write(npc, d => { d.m_nCurHP = 30; d.m_nMaxHP = 120; return d; });
        Tick();
        Assert.Equal(0.25f, head.NormalBlood.transform.Find("Foreground").GetComponent<UISprite>().fillAmount);
        // Talk with "0" shows the text and its background, and both are hidden again after the
        // next logic tick.
        Assert.Equal(1, StubRaiseRepresentStrEvent(7, 7, "Hello", "0"));
        Assert.True(head.NpcTalkContent.gameObject.activeSelf && head.NpcTalkBg.gameObject.activeSelf);
        Tick();
        Assert.False(head.NpcTalkContent.gameObject.activeSelf);
        // Event 43 hides the head with 0 and shows it with 1.
        Assert.Equal(1, StubRaiseRepresentEvent(43, 7, 0, 0, 0, 0));
        Assert.False(head.gameObject.activeSelf);
        Assert.Equal(1, StubRaiseRepresentEvent(43, 7, 1, 0, 0, 0));
        Assert.True(head.gameObject.activeSelf);

        HUDText hud = null;
        StepUntil(() => (hud = UiManager.m_HeadUiPanel.GetComponentInChildren<HUDText>(true)) != null);
        System.Threading.Thread.Sleep(250);                                     // past the 0.2 s interval
        // The first two damage numbers are raised 250 ms apart and carry the same time value. The
        // third, raised right after the second, is 0.1 later, so numbers within the 0.2 s interval
        // are staggered.
        Assert.Equal(1, StubRaiseRepresentEvent(1, 7, 3, 40, 0, 0));
        System.Threading.Thread.Sleep(250);                                     // past the 0.2 s interval
        Assert.Equal(1, StubRaiseRepresentEvent(1, 7, 2, 350, 0, 0));
        Assert.Equal(1, StubRaiseRepresentEvent(1, 7, 2, 120, 0, 0));
        Assert.Equal(new[] { 40, 350, 120 }, hud.entries.ConvertAll(e => e.value).ToArray());
        Assert.Equal(0f, hud.entries[1].time - hud.entries[0].time, 3);
        Assert.Equal(0.1f, hud.entries[2].time - hud.entries[1].time, 3);
    }

    [Fact]
    public void ResourceBudget_PerFactionBucket_PathsSharedByAll_ShownAndForcedOnesPass_OthersHidden()
    {
        StartGame();
        NpcRepresent a = Other(11, 100), b = Other(12, 200), c = Other(13, 300), d = Other(14, 400), e = Other(15, 500);
        // Event 57 takes the NPC, a type, a resource id, a faction and a force flag; the faction
        // picks a bucket as faction % 4.
        StubRaiseRepresentEvent(57, 11, 2, 102, 1, 0);
        StubRaiseRepresentEvent(57, 12, 2, 103, 5, 0);                          // 5 % 4: faction 1's bucket
        // A third distinct path in bucket 1 is refused, so NPC 13 is neither valid nor shown, and
        // loading its body falls back to resource id 0.
        StubRaiseRepresentEvent(57, 13, 2, 101, 1, 0);
        Assert.True(a.m_bValidFeatureRes && b.m_bValidFeatureRes);
        Assert.False(c.m_bValidFeatureRes);
        Assert.False(c.m_bNpcRepresent);
        StubRaiseRepresentEvent(48, 13, 2, 101, 0, 0);
        Assert.True(c.m_bHaveLoadFeature);
        Assert.Equal(0, c.m_NpcFeature.GetBodyPart().m_Res.m_nID);

        StubRaiseRepresentEvent(57, 14, 2, 102, 2, 0);                          // allowed for faction 1 already
        Assert.True(d.m_bValidFeatureRes);
        StubRaiseRepresentEvent(57, 15, 2, 101, 1, 1);                          // forced
        Assert.True(e.m_bValidFeatureRes);
        // After the allowed paths are cleared, adding NPC 13 to the shown list lets its refused
        // path pass.
        RepresentMgr.SetCanLoadResPath(4, 0);
        RepresentMgr.ClearCanLoadResPath();
        RepresentMgr.AddShowRepNpc(13);
        StubRaiseRepresentEvent(57, 13, 2, 101, 1, 0);
        Assert.True(c.m_bValidFeatureRes);
    }

    [Fact]
    public void Markers_ArrowAndCircleFollowTheirTarget_DirectionRingWhileCharging_WorldEffectsPlaced()
    {
        Prefab("Effect/Skill/Hit.prefab").AddComponent<ParticleSystem>();
        Prefab("Effect/Skill/Hit_Low.prefab").AddComponent<ParticleSystem>();
        StartGame();
        // The player at logic (520, 600) is 0.2 world units from the target at (500, 600); the
        // arrow is placed at (105, 3.2, 206), 0.2 above the ground height.
        NpcRepresent player = Create(1, 520, 600, 2, true);
        GameObject arrow = RepresentMgr.m_targetPositionArrow;
        RepresentMgr.SetTargetPositionEffect(true, 500, 600);
        Assert.True(arrow.activeSelf);
        Assert.True(Vector3.Distance(new Vector3(105, 3.2f, 206), arrow.transform.position) < 0.001f);
        Assert.True(Vector2.Distance(new Vector2(500, 600), RepresentMgr.GetTargetEffectPos()) < 0.1f);
        Tick();
        Tick();                                                                 // the player is within 1 unit
        // A reached target hides the arrow and reports (-1, -1).
        Assert.False(arrow.activeSelf);
        Assert.Equal(new Vector2(-1, -1), RepresentMgr.GetTargetEffectPos());
        // Event 16 also hides the arrow of a far target.
        RepresentMgr.SetTargetPositionEffect(true, 5000, 600);
        Assert.Equal(1, StubRaiseRepresentEvent(16, 0, 0, 0, 0, 0));
        Assert.False(arrow.activeSelf);

        NpcRepresent npc = Create(7, 1000, 2000, 2);
        // Selecting parents the green circle to the NPC; clearing the flag resets the selected id
        // to 0.
        npc.SetSelectedEffect(true);
        Assert.Same(npc.transform, RepresentMgr.m_targetPeopleCircleGreen.transform.parent);
        Assert.True(RepresentMgr.m_targetPeopleCircleGreen.activeSelf);
        Assert.Equal(7, RepresentMgr.GetTargetSelectNpcId());
        RepresentMgr.ClearTargetPeopleFlag();
        Assert.Equal(0, RepresentMgr.GetTargetSelectNpcId());

        // Event 46 on the player makes the player the camera target, after which its direction
        // effect appears; charging with action 1 shows it.
        Assert.Equal(1, StubRaiseRepresentEvent(46, 1, 0, 0, 0, 0));
        StepUntil(() => player.m_directionEffect != null);
        Assert.Same(player.transform, player.m_directionEffect.transform.parent);
        Write(player, d => { d.m_byActId = 1; d.m_byDoing = (byte)enumNPC_DOING.do_charge; return d; });
        Tick();
        Assert.True(player.m_directionEffect.activeSelf);

        // Effect 10 at logic (300, 400) lands at (103, 3, 204) with an EffectPlay; with low
        // resources on, event 4 launched by NPC 7 loads the Hit_Low variant.
        RepresentMgr.PlayEffect(10, 300, 400, 0);
        GameObject hit = null;
        StepUntil(() => (hit = GameObject.Find("Hit(Clone)")) != null);
        Assert.Equal(new Vector3(103, 3, 204), hit.transform.position);
        Assert.NotNull(hit.GetComponent<EffectPlay>());
        RepresentMgr.SetUseLowRes(true);
        Assert.Equal(1, StubRaiseRepresentEvent(4, 10, 0, 300, 400, 7));       // launched by another NPC
        StepUntil(() => GameObject.Find("Hit_Low(Clone)") != null);
    }

    [Fact]
    public void SceneObjectAnimations_PlayAndFinish_QualityAndGraphicsSettingsApply()
    {
        StartGame(false);
        // The Lua finish callback records object and clip as "Door/open".
        LuaManager.m_Lua.DoString("Ui = Ui or {} function Ui:OnSceneAniFinish(obj, ani) FINISHED = obj .. '/' .. ani end");
        GameObject map = new GameObject("scene");
        GameObject door = new GameObject("Door"), lamp = new GameObject("Lamp");
        door.transform.parent = map.transform;
        door.AddComponent<Animation>().AddClip(Clip(1f), "open");
        lamp.AddComponent<Animation>().AddClip(Clip(3f), "glow");
        SceneMgr.MapObject = map;
        SceneMgr.UpdateMapAnimationInfo();

        RepresentMgr.PlaySceneAnimation("Door", "open", 2f, true, true);
        Assert.True(door.GetComponent<Animation>().IsPlaying("open"));
        // The door is still shown after 14 frames and is hidden within three more, when the Lua
        // callback reports the finish.
        Host.Step(14);
        Assert.True(door.activeSelf);
        Host.Step(3);
        Assert.False(door.activeSelf);
        Assert.Equal("Door/open", LuaManager.m_Lua["FINISHED"]);
        // An actived animation reports its clip length, 3 for the lamp, and 0 for an object that
        // is not found.
        Assert.Equal(3f, RepresentMgr.PlayActivedSceneAnimation("Lamp", "glow"));
        Assert.Equal(0f, RepresentMgr.PlayActivedSceneAnimation("Nothing", "glow"));
        RepresentMgr.SetSceneObjActive("Door", true);
        Assert.True(door.activeSelf);

        // Quality "Good" is index 3, and an unknown name gives 0.
        RepresentMgr.ApplyQualityLevel(RepresentMgr.GetQualityIndex("Good"));
        Assert.Equal(3, RepresentMgr.GetQualityLevel());
        Assert.Equal(0, RepresentMgr.GetQualityIndex("Unknown"));
        // A frame-rate cap turns vSync off and sets the target frame rate to 45.
        RepresentMgr.SetVSyncFPS(45);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(45, Application.targetFrameRate);
        Screen.SetResolution(1281, 721, true);
        // Scale 0.5 on 1281 x 721 gives 640.5 x 360.5, truncated to 640 x 360.
        RepresentMgr.SetResolution(0.5);
        Assert.Equal(640, Screen.width);
        Assert.Equal(360, Screen.height);
        RepresentMgr.ShowFog(false);
        Assert.False(RenderSettings.fog);
    }
}
