/*
 * Tests missile represents, effect playback and effect helper components on the hosted engine that
 * EngineTest provides. FxTest brings up Lua and the resource loader over the temp folder, adds a
 * MainFrames object so deferred tasks advance as Host steps frames, and supplies helpers for child
 * objects and tagged materials. MissileTests creates missiles through the native ClientScene stub
 * and then writes each missile's shared data block itself before running a logic tick and two
 * render frames. EffectPlayTests build one effect from an animator, a particle system and a Delay
 * part. EffectHelperTests cover UI render queues, particle scaling, moving effects, weapon toggles
 * and randomly replayed particles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

/// Forwards each frame to the deferred tasks as Main does.
public class MainFrames : MonoBehaviour
{
    void Update() { AsyncBaseNP.AsyncBase.Activate(); }
}

/// The resources as Main starts them, over a temp persistent folder.
public abstract class FxTest : EngineTest
{
    /// <summary>
    /// Looked up by name in GameWorld's assembly; its Init and static fields are reached through
    /// reflection.
    /// </summary>
    protected static readonly Type s_SceneMgr = typeof(GameWorld).Assembly.GetType("SceneMgr");

    protected void StartResources()
    {
        Host.PersistentDataPath = m_szTempDir;
        // Cleared here and again in Dispose so the static doesn't carry a path from an earlier
        // test.
        ResourceLoader.szPersistentDataPath = null;
        // Setting tables such as Sound.tab are written into this folder.
        Directory.CreateDirectory(Path.Combine(m_szTempDir, "Res/Setting"));
        LuaManager.Init();
        new GameObject("MainObj").AddComponent<MainFrames>();
        bool bDone = false;
        // Then wraps Init so the flag is set only once the loader's coroutine has finished.
        CoroutineManager.FTStartCoroutine(Then(ResourceLoader.Init(), () => bDone = true));
        StepUntil(() => bDone, 3000);                   // a file read on the thread pool
    }

    public override void Dispose()
    {
        ResourceLoader.szPersistentDataPath = null;
        base.Dispose();
    }

    /// <summary>
    /// Starts the inner coroutine through CoroutineManager and waits on it before calling done.
    /// </summary>
    static IEnumerator Then(IEnumerator inner, Action done)
    {
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }

    protected static GameObject Child(GameObject parent, string szName)
    {
        GameObject obj = new GameObject(szName);
        obj.transform.parent = parent.transform;
        return obj;
    }

    /// <summary>
    /// One material per tag, with shader "Fx/Shader" plus its index; a null tag sets no Queue tag,
    /// so Mats("Transparent+1", "Geometry-10", null) tags only the first two.
    /// </summary>
    protected static Material[] Mats(params string[] tags)
    {
        Material[] mats = new Material[tags.Length];
        for (int i = 0; i < tags.Length; i++)
        {
            mats[i] = new Material(Shader.Find("Fx/Shader" + i));
            if (tags[i] != null)
            {
                mats[i].SetOverrideTag("Queue", tags[i]);
            }
        }
        return mats;
    }
}

public class MissileTests : FxTest
{
    /// <summary>
    /// Returns 1 when an event is handled and 0 for a missile that no longer exists.
    /// </summary>
    [DllImport("ClientScene")] static extern int StubRaiseRepresentEvent(int nType, int p1, int p2, int p3, int p4, int p5);
    /// <summary>
    /// Returns a counter that rises by one when a missile is created, plus that missile's id and
    /// data block pointer.
    /// </summary>
    [DllImport("ClientScene")] static extern int StubGetLastRepFinish(int bMissile, out int nId, out IntPtr pRepData);

    const string ArrowPath = "Effect/Missile/Arrow.prefab";

    public MissileTests()
    {
        // The managers as Main starts them; the sound table is the test's own.
        StartResources();
        File.WriteAllText(Path.Combine(m_szTempDir, "Res/Setting/Sound.tab"), "SoundID\tBank\tSound\n31\tFight\tPlay_Arrow\n");
        new GameObject("WwiseGlobal").AddComponent<AkAudioListener>();
        GameWorld.Init(null);
        s_SceneMgr.GetMethod("Init").Invoke(null, null);
        RepresentMgr.Init();
        PreloadResource.Init();
        FrameInterpolation.Init(GameWorld.m_nGameFPS);
        s_SceneMgr.GetField("s_vCurMapInfo").SetValue(null, new Vector3(10f, 1f, 20f));   // the map's origin and ground
        s_SceneMgr.GetField("s_bOnLoadingScene").SetValue(null, false);
        RepresentMgr.m_bShowAllObj = true;
    }

    // One logic frame as the core runs it: the core writes the block, then calls Activity; two render frames follow.
    static void Tick(IntPtr pData, params int[] data)
    {
        for (int i = 0; i < data.Length; i++)
        {
            // The block is written as consecutive 32-bit ints: x, y, height, target x, target y,
            // two more values, and last a state that hides the visual at 1.
            Marshal.WriteInt32(pData, i * 4, data[i]);
        }
        // Integer milliseconds of one logic frame at m_nGameFPS.
        GameWorld.m_nLogicTickTime += 1000 / GameWorld.m_nGameFPS;
        GameWorld.Activity();
        Host.Step(2);
    }

    [Fact]
    public void Missile_CreatedByTheCore_FollowsItsBlock_TurnsToItsTarget_ChangesRes_EndsWithItsEffect()
    {
        GameWorld.m_nLogicTickTime = 100000;
        int nId;
        IntPtr pData;
        int nBefore = StubGetLastRepFinish(1, out nId, out pData);
        // Event 2 creates missile 7 at core position (250, 400).
        Assert.Equal(1, StubRaiseRepresentEvent(2, 7, 250, 400, 0, 0));
        MissileRepresent rep = RepresentMgr.GetMissileRepresent(7);
        Assert.Equal("Missile:7", rep.gameObject.name);
        Assert.Equal(nBefore + 1, StubGetLastRepFinish(1, out nId, out pData));
        Assert.Equal(7, nId);
        Assert.Equal(rep.m_RepDataPtr, pData);

        // Flying along +x, 1 unit a logic frame, 1.5 above the ground, toward (1250, 400).
        for (int i = 0; i < 8; i++)
        {
            // x runs 250, 350 … 950. Core units are hundredths of a world unit from the map
            // origin, so x 950 lies at world x 10 + 9.5 = 19.5.
            Tick(pData, 250 + i * 100, 400, 150, 1250, 400, 0, 0);
        }
        Assert.Equal(950, rep.m_RepData.m_nX);
        Assert.True(rep.m_RepObj.activeSelf);
        Vector3 pos = rep.transform.position;
        // Height 150 is 1.5 above ground level 1, giving 2.5; y 400 gives z 20 + 4 = 24.
        Assert.Equal(2.5f, pos.y, 3);
        Assert.Equal(24f, pos.z, 3);
        Assert.InRange(pos.x, 10f + 8.5f - 1.5f, 10f + 9.5f - 0.5f);     // 80 ms behind the last frame, between frames
        // Yaw 90 faces +x, toward the target at x 1250.
        Assert.Equal(90f, rep.transform.eulerAngles.y, 1);

        // A new target turns it toward +z.
        Tick(pData, 950, 400, 150, 950, 1400, 0, 0);
        Host.Step(2);
        // A sine near 0 means yaw 0 or 180; the new target lies straight along +z.
        Assert.Equal(0f, Mathf.Abs(Mathf.Sin(rep.transform.eulerAngles.y * Mathf.Deg2Rad)), 2);

        // A new visual replaces the blank one, under the root at its origin.
        GameObject prefab = new GameObject("Arrow");
        GameObject tip = new GameObject("Tip");
        tip.transform.parent = prefab.transform;
        tip.transform.localPosition = new Vector3(0f, 0f, 1f);
        Host.PutResource(ArrowPath, prefab);
        // Event 53 changes missile 7's resource to 1001, which is expected to load the Arrow
        // prefab put at ArrowPath.
        Assert.Equal(1, StubRaiseRepresentEvent(53, 7, 1001, 0, 0, 0));
        StepUntil(() => rep.m_RepObj != null && rep.m_RepObj.name.StartsWith("Arrow"));
        Assert.Equal(rep.transform, rep.m_RepObj.transform.parent);
        Assert.True(rep.m_RepObj.transform.localRotation == Quaternion.identity);
        Assert.True(rep.m_RepObj.activeSelf);
        // Tip sits one unit along local z under an unrotated visual at the root's origin, so it
        // lands on the root's forward point.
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
        // Once the missile is removed, events for id 7 are no longer handled.
        Assert.Equal(0, StubRaiseRepresentEvent(53, 7, 1001, 0, 0, 0));

        // Its end effect plays where it ended, then goes back to the pool once played out.
        Assert.Equal(1, StubRaiseRepresentEvent(4, 1001, 0, 950, 400, 0));
        StepUntil(() => UnityEngine.Object.FindObjectOfType<EffectPlay>() != null, 10);
        EffectPlay end = UnityEngine.Object.FindObjectOfType<EffectPlay>();
        Assert.True(end.transform.position == new Vector3(19.5f, 1f, 24f));
        StepUntil(() => end == null, 10);
    }

    /// <summary>
    /// A Map-layer box one unit thick with its top at fTop, centred at fX on the missile's z of 24.
    /// </summary>
    static void Ground(string szName, float fX, float fWidth, float fTop)
    {
        GameObject obj = new GameObject(szName);
        obj.layer = LayerMask.NameToLayer("Map");
        obj.transform.position = new Vector3(fX, fTop - 0.5f, 24f);
        obj.AddComponent<BoxCollider>().size = new Vector3(fWidth, 1f, 4f);
    }

    [Fact]
    public void Missile_FollowsTheGround_ButIgnoresJumpsOfHalfAUnitOrMore()
    {
        // Floor top 4, a 0.4-wide spike rising 0.6 above it at x 15, and a step rising 0.3 at x
        // 17.
        Ground("Floor", 20f, 20f, 4f);                  // the map's base height is 1
        Ground("Spike", 15f, 0.4f, 4.6f);
        Ground("Step", 17f, 2f, 4.3f);
        GameWorld.m_nLogicTickTime = 300000;
        StubRaiseRepresentEvent(2, 9, 250, 400, 0, 0);  // the core fills the block: its first sample is on the floor
        MissileRepresent rep = RepresentMgr.GetMissileRepresent(9);
        Assert.Equal(new[] { 250, 400, 0 }, new[] { rep.m_RepData.m_nX, rep.m_RepData.m_nY, rep.m_RepData.m_nHeight });
        float[] heights = new float[3];
        // World x is 10 + xs / 100.
        int[] xs = { 400, 500, 700 };                   // world x 14 (floor), 15 (spike), 17 (step)
        for (int i = 0; i < xs.Length; i++)
        {
            for (int n = 0; n < 3; n++)
            {
                Tick(rep.m_RepDataPtr, xs[i], 400, 150, 2000, 400, 0, 0);
            }
            heights[i] = rep.transform.position.y;
        }
        // Over the floor 4 + 1.5 = 5.5. The spike's 0.6 rise is at least half a unit, so it is
        // ignored and the height stays 5.5. The step's 0.3 rise is followed, giving 4.3 + 1.5 =
        // 5.8.
        Assert.Equal(new float[] { 5.5f, 5.5f, 5.8f }, Array.ConvertAll(heights, f => (float)Math.Round(f, 3)));
    }

    [Fact]
    public void Missile_HiddenState_NoTurnFacesTheCamera_SoundsPlayAndStop_HidingAllHidesIt()
    {
        // Each test uses its own logic base time.
        GameWorld.m_nLogicTickTime = 200000;
        StubRaiseRepresentEvent(2, 8, 0, 0, 0, 0);
        MissileRepresent rep = RepresentMgr.GetMissileRepresent(8);
        IntPtr pData = rep.m_RepDataPtr;

        // State 1 keeps the visual hidden; any other state shows it.
        Tick(pData, 0, 0, 0, 1000, 0, 0, 1);
        Assert.False(rep.m_RepObj.activeSelf);
        Tick(pData, 100, 0, 0, 1000, 0, 0, 0);
        Assert.True(rep.m_RepObj.activeSelf);
        // Target (1000, 0) lies along +x from x 100, so yaw is 90.
        Assert.Equal(90f, rep.transform.eulerAngles.y, 1);

        // No-turn faces the camera's yaw and keeps it through target changes; once released, the next target turns it.
        Camera cam = new GameObject("SceneCamera").AddComponent<Camera>();
        cam.transform.eulerAngles = new Vector3(30f, 45f, 0f);
        CameraMgr.s_CurSceneCamera = cam;
        // Event 21 with 1 turns on no-turn: the missile takes the camera's 45° yaw and drops its
        // 30° pitch.
        Assert.Equal(1, StubRaiseRepresentEvent(21, 8, 1, 0, 0, 0));
        Tick(pData, 200, 0, 0, 200, 1000, 0, 0);
        Assert.Equal(45f, rep.transform.eulerAngles.y, 1);
        Assert.True(rep.transform.eulerAngles.x < 0.1f || rep.transform.eulerAngles.x > 359.9f);
        Assert.Equal(1, StubRaiseRepresentEvent(21, 8, 0, 0, 0, 0));
        // After release, target (200, -1000) lies along -z, so yaw is 180.
        Tick(pData, 200, 0, 0, 200, -1000, 0, 0);
        Assert.Equal(180f, rep.transform.eulerAngles.y, 1);

        // Its sounds play on the other-sound object and stop; none while objects are hidden.
        GameObject other = GameObject.Find("OtherSound");
        // Events 25 and 26 play and stop sound 31, the Play_Arrow row of the Sound.tab written in
        // the constructor.
        Assert.Equal(1, StubRaiseRepresentEvent(25, 8, 31, 0, 0, 0));
        StepUntil(() => AkSoundEngine.IsPlaying("Play_Arrow", other));
        Assert.Equal(1, StubRaiseRepresentEvent(26, 8, 31, 0, 0, 0));
        Assert.False(AkSoundEngine.IsPlaying("Play_Arrow", other));

        // Hiding all deactivates the missile root, and a play event then starts no sound.
        RepresentMgr.ShowAllRepresentObj(false);
        Assert.False(rep.gameObject.activeSelf);
        StubRaiseRepresentEvent(25, 8, 31, 0, 0, 0);
        Host.Step(3);
        Assert.False(AkSoundEngine.IsPlaying("Play_Arrow", other));
        RepresentMgr.ShowAllRepresentObj(true);
        Assert.True(rep.gameObject.activeSelf);
    }
}

public class EffectPlayTests : FxTest
{
    // An effect as its prefab holds it: a 1 s animator, a 0.5 s particle system and a part revealed after 0.3 s.
    static EffectPlay BuildEffect(out Animator anim, out ParticleSystem ps, out Delay delay)
    {
        GameObject fx = new GameObject("Fx");
        AnimationClip clip = new AnimationClip();
        clip.SetCurve("", typeof(Transform), "localPosition.x", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
        RuntimeAnimatorController ctrl = new RuntimeAnimatorController();
        ctrl.animationClips = new AnimationClip[] { clip };
        anim = Child(fx, "Anim").AddComponent<Animator>();
        anim.runtimeAnimatorController = ctrl;
        ps = Child(fx, "Sparks").AddComponent<ParticleSystem>();
        ps.loop = false;
        ps.duration = 0.5f;
        delay = Child(fx, "Late").AddComponent<Delay>();
        delay.delayTime = 0.3f;
        return fx.AddComponent<EffectPlay>();
    }

    [Fact]
    public void PlayAnimation_PlaysEveryPart_FindsTheEnd_CallsBackOnceWithItsParam()
    {
        Animator anim;
        ParticleSystem ps;
        Delay delay;
        EffectPlay play = BuildEffect(out anim, out ps, out delay);
        // Forty steps exceed the 1 s animator, so any earlier playback is over before the measured
        // run.
        Host.Step(40);                                  // the prefab's own parts have run out
        List<object> ends = new List<object>();
        float fStart = Time.time;
        // As NpcRepresent starts an effect; the callback stops it as every caller does.
        play.InitInfo();
        play.PlayAnimation(1f);
        play.RegisterEndCallback((e, p) => { ends.Add(p); e.gameObject.SetActive(false); }, "param");
        Assert.True(ps.isPlaying);
        // Late starts hidden, and its 0.3 s Delay reveals it before the end.
        Assert.False(delay.gameObject.activeSelf);
        Assert.InRange(anim.GetCurrentAnimatorStateInfo(0).normalizedTime, 0f, 0.01f);

        StepUntil(() => ends.Count > 0, 60);
        Assert.InRange(Time.time - fStart, 1f, 1.15f);  // the animator is the longest part
        Assert.True(delay.gameObject.activeSelf);
        Host.Step(10);
        // Ten further steps add no call, so the callback ran exactly once, with the object passed
        // at registration.
        Assert.Equal(new List<object> { "param" }, ends);
    }

    [Fact]
    public void Replay_RestartsEveryPart_ClearStopsTheCallback_ScaleIsRelative_CollisionEndsWhenHidden()
    {
        Animator anim;
        ParticleSystem ps;
        Delay delay;
        EffectPlay play = BuildEffect(out anim, out ps, out delay);
        List<float> ends = new List<float>();
        // A looping effect replays itself from its end callback, as RepresentMgr and NpcRepresent do.
        play.PlayAnimation(2f);
        // Each end starts the effect again at its current speed, so ends are counted once per full
        // run.
        play.RegisterEndCallback((e, p) => { ends.Add(Time.time); e.PlayAnimation(e.m_fCurSpeed); }, null);
        StepUntil(() => ends.Count == 2, 60);
        Assert.InRange(ends[1] - ends[0], 0.5f, 0.6f);  // the whole animator again, at speed 2
        Assert.True(ps.isPlaying);

        // Clearing (as the pool does) drops the callback and resets speed and scale.
        play.transform.localScale = new Vector3(2f, 2f, 2f);
        play.ClearEffectPlay(true);
        Assert.Equal(1f, play.m_fCurSpeed);
        Assert.Equal(Vector3.one, play.transform.localScale);
        Host.Step(45);
        // After the clear, 45 more steps produce no further end.
        Assert.Equal(2, ends.Count);

        // Particle sizes follow the last scale given.
        play.ResetParticleScaleSize(2f);
        ps.startSize = 4f;
        play.ResetParticleScaleSize(3f);
        Assert.Equal(6f, ps.startSize, 3);

        // A collision effect ends at once while objects are hidden.
        bool bShowAll = RepresentMgr.m_bShowAllObj;
        try
        {
            RepresentMgr.m_bShowAllObj = false;
            play.PlayAnimation(1f);
            play.m_bCollEffect = true;
            play.RegisterEndCallback((e, p) => { ends.Add(-1f); e.gameObject.SetActive(false); }, null);
            Host.Step();
            Assert.Equal(-1f, ends[2]);
        }
        finally
        {
            RepresentMgr.m_bShowAllObj = bShowAll;
        }
    }

    [Fact]
    public void DelayDelete_RemovesItsObjectAfterItsTime_AndTurnsOffEndTracking()
    {
        GameObject fx = new GameObject("Burst");
        fx.AddComponent<ParticleSystem>();
        fx.AddComponent<EffectDelayDelete>().m_fDeadTime = 0.5f;
        EffectPlay play = fx.AddComponent<EffectPlay>();
        // With EffectDelayDelete present, EffectPlay stays disabled.
        Assert.False(play.enabled);
        play.PlayAnimation(1f);                         // nothing tracked, nothing to play
        Host.Step(14);
        // The object survives 14 steps and is gone after 16, bracketing its 0.5 s dead time.
        Assert.True(fx != null);
        Host.Step(2);
        Assert.True(fx == null);
    }
}

public class EffectHelperTests : FxTest
{
    static GameObject BuildRenderers(string szName)
    {
        GameObject fx = new GameObject(szName);
        // Two materials on the mesh and one on a child trail; Queues reads these three in that
        // order from the renderers' instanced materials.
        fx.AddComponent<MeshRenderer>().sharedMaterials = Mats(null, null);
        Child(fx, "Trail").AddComponent<TrailRenderer>().sharedMaterials = Mats((string)null);
        return fx;
    }

    static int[] Queues(GameObject fx)
    {
        Material[] a = fx.GetComponent<Renderer>().materials;
        Material[] b = fx.transform.Find("Trail").GetComponent<Renderer>().materials;
        return new int[] { a[0].renderQueue, a[1].renderQueue, b[0].renderQueue };
    }

    [Fact]
    public void WindowEffect_TakesItsWidgetsDrawCallQueue_AndFollowsItWhenPanelsReorder()
    {
        StartResources();
        RepresentMgr.Init();
        Host.PutResource("Effect/Ui/Glow.prefab", BuildRenderers("Glow"));
        GameObject wnd = new GameObject("Bag");
        UIPanel panel = wnd.AddComponent<UIPanel>();
        GameObject slot = Child(wnd, "Slot");
        slot.AddComponent<UISprite>();
        WndCom com = slot.AddComponent<WndCom>();

        // Expected to load Effect 1002 from the Glow prefab put above, as child "Effect1002" of
        // the slot.
        com.ShowEffect("Main", 1002, 1);
        StepUntil(() => slot.transform.Find("Effect1002") != null, 20);
        GameObject fx = slot.transform.Find("Effect1002").gameObject;
        Host.Step();
        int nQueue = panel.drawCall.renderQueue;
        // Every material of the effect takes the render queue of the panel's draw call.
        Assert.Equal(new int[] { nQueue, nQueue, nQueue }, Queues(fx));

        UIPanel lower = new GameObject("Lower").AddComponent<UIPanel>();
        // A panel at depth -1 draws before Bag, so Bag's draw call moves up one queue and the
        // effect follows it.
        lower.depth = -1;
        Host.Step();
        Assert.Equal(nQueue + 1, panel.drawCall.renderQueue);
        Assert.Equal(new int[] { nQueue + 1, nQueue + 1, nQueue + 1 }, Queues(fx));
    }

    [Fact]
    public void EffectRenderQueue_AddsItsOffset_AndRewritesOnlyWhenTheDrawCallChanges()
    {
        GameObject wnd = new GameObject("Wnd");
        UIPanel panel = wnd.AddComponent<UIPanel>();
        UISprite widget = Child(wnd, "Slot").AddComponent<UISprite>();
        GameObject fx = BuildRenderers("Fx");
        fx.transform.parent = widget.transform;
        EffectRenderQueue rq = fx.AddComponent<EffectRenderQueue>();
        rq.ParentWidget = widget;
        // The effect's queue is the widget's draw call queue plus 2.
        rq.nAddQueue = 2;
        Host.Step();
        int nQueue = panel.drawCall.renderQueue;
        Assert.Equal(new int[] { nQueue + 2, nQueue + 2, nQueue + 2 }, Queues(fx));

        fx.GetComponent<Renderer>().materials[0].renderQueue = 5;    // left alone while the draw call stays
        Host.Step(2);
        Assert.Equal(5, Queues(fx)[0]);
        panel.startingRenderQueue = 3100;
        Host.Step(2);
        // A new starting queue of 3100 changes the draw call, so every material is rewritten to
        // 3100 + 2.
        Assert.Equal(new int[] { 3102, 3102, 3102 }, Queues(fx));
    }

    [Fact]
    public void RenderQueue_AddsOffsetsAtStart_DelayQueue_SetsTagQueuesOnTheSixthFrame()
    {
        GameObject obj = new GameObject("Cloth");
        obj.AddComponent<MeshRenderer>().sharedMaterials = Mats(null, null);
        // Offsets are added to each material's queue: 2000 + 5 and 2000 + 0.
        obj.AddComponent<RenderQueue>().m_nRenderQueue = new int[] { 5, 0 };
        GameObject odd = new GameObject("Odd");
        odd.AddComponent<MeshRenderer>().sharedMaterials = Mats(null, null);
        odd.AddComponent<RenderQueue>().m_nRenderQueue = new int[] { 5 };      // not one per material: untouched

        GameObject fx = new GameObject("Glow");
        fx.AddComponent<MeshRenderer>().sharedMaterials = Mats("Transparent+1", "Geometry-10", null);
        // RenderDelayQueue leaves the queues at 0 for five frames. On the sixth it sets
        // Transparent+1 (3001) + 2 = 3003, Geometry-10 = 1990, and 2000 for the untagged material.
        fx.AddComponent<RenderDelayQueue>().m_nRenderQueue = new int[] { 2, 0, 0 };
        Host.Step(5);
        Material[] mats = obj.GetComponent<Renderer>().materials;
        Assert.Equal(2005, mats[0].renderQueue);
        Assert.Equal(2000, mats[1].renderQueue);
        Assert.Equal(2000, odd.GetComponent<Renderer>().materials[0].renderQueue);
        Material[] glow = fx.GetComponent<Renderer>().materials;
        Assert.Equal(new int[] { 0, 0, 0 }, Array.ConvertAll(glow, m => m.renderQueue));
        Host.Step();
        Assert.Equal(new int[] { 3003, 1990, 2000 }, Array.ConvertAll(glow, m => m.renderQueue));
    }

    [Fact]
    public void EffectSize_ScalesToTheUiRoot_MoveEffect_EndsOnItsTarget_WeaponEffects_Toggle()
    {
        GameObject root = new GameObject("UIRoot");
        root.AddComponent<UIRoot>();
        GameObject fx = Child(root, "Spark");
        ParticleSystem ps = fx.AddComponent<ParticleSystem>();
        ps.startSize = 1f;
        ps.startSpeed = 2f;
        ps.startRotation = 3f;
        fx.AddComponent<EffectSize>();

        GameObject bolt = new GameObject("Bolt");
        Type tMove = typeof(GameWorld).Assembly.GetType("MoveEffect");
        MonoBehaviour move = (MonoBehaviour)bolt.AddComponent(tMove);        // as NpcViewMgr sets it up
        tMove.GetField("m_fMoveTime").SetValue(move, 0.5f);
        tMove.GetField("m_VTo").SetValue(move, new Vector3(3f, 0f, 6f));
        Host.Step(8);
        // Size, speed and rotation are each multiplied by the UI root's x scale divided by the
        // constant here.
        float fRatio = root.transform.localScale.x / 0.0031657484f;
        Assert.Equal(fRatio, ps.startSize, 4);
        Assert.Equal(2f * fRatio, ps.startSpeed, 4);
        Assert.Equal(3f * fRatio, ps.startRotation, 4);
        // After 8 steps of a 0.5 s move to x 3 the bolt is part way there; after 10 more it sits
        // exactly on m_VTo and MoveEffect has disabled itself.
        Assert.InRange(bolt.transform.localPosition.x, 1.3f, 1.7f);
        Host.Step(10);
        Assert.Equal(new Vector3(3f, 0f, 6f), bolt.transform.localPosition);
        Assert.False(move.enabled);

        GameObject npc = new GameObject("Npc");
        GameObject glow = Child(Child(npc, "Weapon"), "Glow");
        glow.AddComponent<WeaponEffect>();
        // State 0 hides WeaponEffect objects under the npc and state 2 shows them.
        RepresentMgr.ChangeWeaponState(npc, 0);
        Assert.False(glow.activeSelf);
        RepresentMgr.ChangeWeaponState(npc, 2);
        Assert.True(glow.activeSelf);
    }

    [Fact]
    public void RandomParticles_ReplayAfterEachEnd_Cross3_QueuesItsClips()
    {
        GameObject obj = new GameObject("Fountain");
        GameObject sparks = Child(obj, "Sparks");
        ParticleSystem ps = sparks.AddComponent<ParticleSystem>();
        ps.loop = false;
        ps.duration = 0.2f;
        RandomParticlesPlay random = obj.AddComponent<RandomParticlesPlay>();
        random.m_goParticles = sparks;
        random.m_nRandomMaximumTime = 1;               // waits of 0 s
        Host.Step();
        Assert.True(ps.isPlaying);
        // The 0.2 s system ends, its object is deactivated, then within 3 steps it is active and
        // playing again.
        StepUntil(() => !sparks.activeSelf, 30);
        StepUntil(() => sparks.activeSelf && ps.isPlaying, 3);

        GameObject dancer = new GameObject("Dancer");
        Animation anim = dancer.AddComponent<Animation>();
        anim.AddClip(new AnimationClip(), "Bow");
        anim.AddClip(new AnimationClip(), "Spin");
        // Bow plays at 1.5, then Spin twice at 0.5; the third name matches no clip in the
        // Animation.
        PlayAnimationCross3 cross = dancer.AddComponent<PlayAnimationCross3>();
        cross.clipname1 = "Bow";
        cross.mspeed1 = 1.5f;
        cross.clipname2 = "Spin";
        cross.loop2 = 2;
        cross.mspeed2 = 0.5f;
        cross.clipname3 = "Missing";
        Host.Step();
        // After one step both of the first two clips are playing, each at its own speed.
        Assert.True(anim.IsPlaying("Bow"));
        Assert.Equal(1.5f, anim["Bow"].speed);
        Assert.True(anim.IsPlaying("Spin"));
        Assert.Equal(0.5f, anim["Spin"].speed);
    }
}
