// Scene jobs: map switch, player binding, coordinates, lighting, toggles, scene animations, culling,
// layers, the editor map painter. The core stand-in raises what the logic core would.
using System.IO;
using System.Runtime.InteropServices;
using AsyncBaseNP;
using UnityEngine;
using Xunit;

/// <summary>
/// Exercises the scene layer end to end. SceneTest's constructor builds a persistent MainObj whose
/// Forward component pumps deferred tasks, the camera late update and the level-loaded message
/// every frame. It then initialises Lua and the scene and representation managers and registers the
/// Loading and Town scenes. Tests drive the scene through the core stub's StubRaiseSubWorld and
/// StubRaiseRepresentEvent and step frames until a condition holds. They then check SceneMgr,
/// CameraMgr, RepresentMgr, lights, Lua globals and the events the stub reports back. LoadTown is
/// the shared setup for tests that need a loaded map, while the editor painter, window layers and
/// frame buffers are tested without one.
/// </summary>
public abstract class SceneTest : EngineTest
{
    [DllImport("ClientScene")] protected static extern int StubRaiseSubWorld(int nType, string sz1, string sz2, string sz3, int nParam);
    [DllImport("ClientScene")] protected static extern int StubIsLoadScene();
    [DllImport("ClientScene")] protected static extern int StubGetLastLogicReptEvent(int[] out5);
    [DllImport("ClientScene")] protected static extern int StubRaiseRepresentEvent(int nType, int n1, int n2, int n3, int n4, int n5);

    /// What Main forwards once started: the deferred tasks, the camera, the level-loaded message.
    protected class Forward : MonoBehaviour
    {
        void Update() { AsyncBase.Activate(); }
        void LateUpdate() { GameWorld.LateUpdate(); }
        void OnLevelWasLoaded(int nLevel) { GameWorld.OnLevelWasLoaded(); }
    }

    protected SceneTest()
    {
        // Both persistent paths point into the per-test temp directory, so resource tables written
        // under Res/, as the player binding test does, are read from there.
        Host.PersistentDataPath = m_szTempDir;
        ResourceLoader.szPersistentDataPath = m_szTempDir + "/Res/";
        GameObject main = new GameObject("MainObj");
        Object.DontDestroyOnLoad(main);
        main.AddComponent<Forward>();
        // The temporary camera is parented under MainObj, so DontDestroyOnLoad keeps it across
        // level loads; the map switch tests check that the map's own SceneCamera becomes current.
        new GameObject("__TmpCamera").AddComponent<Camera>().transform.parent = main.transform;
        LuaManager.Init();
        SceneMgr.Init();
        RepresentMgr.Init();
        // Loading builds nothing; a switch with a nonzero template passes through it before Town
        // is built by BuildTown.
        Host.RegisterScene("Loading", () => { });
        Host.RegisterScene("Town", BuildTown);
    }

    protected static GameObject Child(GameObject parent, string szName)
    {
        GameObject obj = new GameObject(szName);
        if (parent != null)
            obj.transform.parent = parent.transform;
        return obj;
    }

    /// A map as the editor would have built it: root "scene", ground on layer Map over x, z 10..30
    /// with its top at y 2, an animated door, a CullObj rock, lights and two cameras.
    protected static GameObject s_Sun, s_NpcKey;

    protected static void BuildTown()
    {
        // Tests expect SceneMgr.MapObject to be this root named scene, and look up Door and Fan
        // under it by name in s_dicAniMap.
        GameObject root = Child(null, "scene");
        GameObject ground = Child(root, "Ground");
        ground.layer = LayerMask.NameToLayer("Map");
        ground.transform.position = new Vector3(20, 1.5f, 20);
        // Centred at y 1.5 with height 1, the collider's top is at y 2, the height LogicPos2MapPos
        // returns over the ground.
        ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        ground.AddComponent<MeshRenderer>();
        AnimationClip clip = new AnimationClip();
        // The clip lasts 0.2 s, so at speed 2 the door animation ends after 0.1 s; Fan gets an
        // Animation with no clip at all.
        clip.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 1)));
        Child(root, "Door").AddComponent<Animation>().AddClip(clip, "Open");
        Child(root, "Fan").AddComponent<Animation>();
        // Tagged CullObj, so after a load it is collected into s_ArryCullGameObj.
        Child(root, "Rock").tag = "CullObj";
        s_Sun = Child(null, "Sun").AddComponent<Light>().gameObject;
        // Key is a child of NpcLight; after a template-0 load it stays active while Sun is turned
        // off.
        s_NpcKey = Child(Child(null, "NpcLight"), "Key").AddComponent<Light>().gameObject;
        Child(null, "SceneCamera").AddComponent<Camera>();
        Child(null, "Spare").AddComponent<Camera>();
    }

    /// The core switches map; returns once the map is up.
    protected static void LoadTown(int nTemplate, string szMap = "Town")
    {
        // Type 1 is a map switch carrying the map name, camera name, map info name and template;
        // the stub returns 1 when it is accepted.
        Assert.Equal(1, StubRaiseSubWorld(1, szMap, "SceneCamera", "Town", nTemplate));
        // Waits for both conditions because with a nonzero template the Loading scene is active
        // first, and the loading flag alone does not show which scene is up.
        StepUntil(() => !SceneMgr.s_bOnLoadingScene && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == szMap);
    }

    /// A character the representation keeps, at a position, standing still.
    protected static NpcRepresent AddNpc(int nId, Vector3 vPos)
    {
        // Init runs before the component is disabled, so its setup is done but Update never moves
        // it; registering under nId lets the core bind it by that id.
        NpcRepresent rep = new GameObject("Npc" + nId).AddComponent<NpcRepresent>();
        rep.Init();
        rep.enabled = false;
        rep.transform.position = vPos;
        RepresentMgr.AddNpcRepresent(nId, rep);
        return rep;
    }

    /// <summary>
    /// Lua numbers come back as double, so callers compare with 0.0 rather than 0.
    /// </summary>
    protected static object Lua(string szName) { return LuaManager.m_Lua[szName]; }

    protected static void AssertNear(Vector3 vExpected, Vector3 vActual)
    {
        // Compares by distance within 0.001 instead of exact equality, since positions come from
        // float arithmetic.
        Assert.True(Vector3.Distance(vExpected, vActual) < 0.001f, "expected " + vExpected + ", got " + vActual);
    }
}

public class SceneTests : SceneTest
{
    [Fact]
    public void MapSwitch_ThroughLoadingScene_SetsUpTheMapAndTellsTheCore()
    {
        // Defines the Lua hooks the switch may call and clears their flags, so each can be checked
        // for having run or not.
        LuaManager.m_Lua.DoString("Loading = {} function Loading:StartLoadScene() LoadingStarted = true end " +
                                  "Map = {} function Map:OnMapLoaded(n) MapLoaded = n end LoadingStarted = nil MapLoaded = nil");
        // Passing null reads only the count of events reported so far, so the test can expect
        // exactly one more.
        int nEvents = StubGetLastLogicReptEvent(null);

        Assert.Equal(1, StubRaiseSubWorld(1, "Town", "SceneCamera", "Town", 5));
        // The core sees a load in progress from the moment the switch is raised, through the
        // Loading scene, until s_bOnLoadingScene clears.
        Assert.Equal(1, StubIsLoadScene());
        // s_vCurMapInfo is set synchronously by the switch, before any frame is stepped.
        Assert.Equal(new Vector3(10, 3, 20), SceneMgr.s_vCurMapInfo);
        StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Loading");
        Assert.Equal(1, StubIsLoadScene());
        StepUntil(() => !SceneMgr.s_bOnLoadingScene);

        Assert.Equal(0, StubIsLoadScene());
        Assert.Equal(true, Lua("LoadingStarted"));
        // With a nonzero template only Loading:StartLoadScene runs; Map:OnMapLoaded is left
        // uncalled.
        Assert.Null(Lua("MapLoaded"));
        int[] ev = new int[5];
        Assert.Equal(nEvents + 1, StubGetLastLogicReptEvent(ev));
        Assert.Equal((int)LogicRepEventDef.logic_rep_load_map_finish, ev[0]);

        Assert.Equal("scene", SceneMgr.MapObject.name);
        Renderer ground = SceneMgr.MapObject.GetComponentInChildren<Renderer>();
        // On load the map's renderers get shadows turned off and sorting order -1.
        Assert.False(ground.castShadows);
        Assert.Equal(-1, ground.sortingOrder);
        Assert.NotNull(SceneMgr.s_dicAniMap["Door"].sceneAniControl);
        Assert.Same(SceneMgr.s_dicAniMap["Door"].gameObject.GetComponent<SceneAniControl>(), SceneMgr.s_dicAniMap["Door"].sceneAniControl);
        // With template 5 the per-pixel light count drops to 0 and both the Sun and the NPC key
        // light are switched off.
        Assert.Equal(0, QualitySettings.pixelLightCount);
        Assert.False(s_Sun.activeSelf);
        Assert.False(s_NpcKey.activeSelf);
        Assert.Equal("SceneCamera", CameraMgr.s_CurSceneCamera.name);
        Assert.True(CameraMgr.s_CurSceneCamera.enabled);
        // The named scene camera is enabled at depth -50 with the UI layer removed from its mask;
        // the map's other camera, Spare, is disabled.
        Assert.Equal(-50f, CameraMgr.s_CurSceneCamera.depth);
        Assert.Equal(0, CameraMgr.s_CurSceneCamera.cullingMask & (1 << LayerMask.NameToLayer("UI")));
        Assert.False(GameObject.Find("/Spare").GetComponent<Camera>().enabled);
        Assert.Equal("Town", SceneMgr.szDstLevelName);
    }

    [Fact]
    public void MapSwitch_Template0_LoadsDirectly_CallsLua_KeepsOrigin_NamesTheNewMap()
    {
        LuaManager.m_Lua.DoString("Map = {} function Map:OnMapLoaded(n) MapLoaded = n end Loading = {} " +
                                  "function Loading:StartLoadScene() LoadingStarted = true end LoadingStarted = nil MapLoaded = nil");
        // Home reuses BuildTown, so a second map with the same contents can be loaded over Town.
        Host.RegisterScene("Home", BuildTown);
        // Town is loaded first with template 5, then LoadingStarted is cleared so only the second
        // switch is observed.
        LoadTown(5);
        LuaManager.m_Lua.DoString("LoadingStarted = nil");

        // Template 0 with an info name that matches nothing: the load goes straight to Home
        // without the Loading scene.
        Assert.Equal(1, StubRaiseSubWorld(1, "Home", "SceneCamera", "Nowhere", 0));
        Assert.Equal(1, StubIsLoadScene());
        StepUntil(() => !SceneMgr.s_bOnLoadingScene);

        Assert.Equal("Home", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Null(Lua("LoadingStarted"));
        Assert.Equal(0.0, Lua("MapLoaded"));
        // The origin from the Town load, (10, 3, 20), is kept.
        Assert.Equal(new Vector3(10, 3, 20), SceneMgr.s_vCurMapInfo);
        // Template 0 allows 3 pixel lights and keeps the NPC key light on while the Sun stays off.
        Assert.Equal(3, QualitySettings.pixelLightCount);
        Assert.False(s_Sun.activeSelf);
        Assert.True(s_NpcKey.activeSelf);
        // The map just loaded is the one whose bundles are released.
        Assert.Equal("Home", SceneMgr.szDstLevelName);
        // After a template-0 load the scene reports stand-alone mode.
        Assert.True(SceneMgr.IsStandAlone());
    }

    [Fact]
    public void PlayerBinding_MakesTheNpcTheCameraTarget_AndAddsItsDirectionRing()
    {
        Directory.CreateDirectory(m_szTempDir + "/Res/Setting");
        // A one-row effect table gives resource id 3 the ring prefab's path, with the
        // low-resolution path left empty.
        File.WriteAllText(m_szTempDir + "/Res/Setting/EffectRes.tab", "ResID\tResFilePath\tLowResFilePath\n3\tEffect/DirRing.prefab\t\n");
        RepresentSetting.LoadEffectRes();
        Host.PutResource("Effect/DirRing.prefab", new GameObject("DirRing"));
        NpcRepresent rep = AddNpc(7, Vector3.zero);

        // Type 2 binds the player to the representation registered under id 7, which becomes the
        // camera target at once.
        Assert.Equal(1, StubRaiseSubWorld(2, "", "", "", 7));
        Assert.Same(rep, CameraMgr.s_TargetObj);
        // The direction ring appears only after stepping; it is parented to the NPC and starts
        // hidden.
        StepUntil(() => rep.m_directionEffect != null);
        Assert.Same(rep.transform, rep.m_directionEffect.transform.parent);
        Assert.False(rep.m_directionEffect.activeSelf);

        // An unknown id 99 logs an error naming it and leaves the previous target bound.
        StubRaiseSubWorld(2, "", "", "", 99);
        Assert.Same(rep, CameraMgr.s_TargetObj);
        Assert.Contains("BindPlayerObj is null 99", Host.Errors);
    }

    [Fact]
    public void Coordinates_UseTheInfoOrigin_AndTheGroundOfTheMapLayer()
    {
        LoadTown(5);
        // Logic units are divided by 100 and added to the origin: 10 + 250 / 100 = 12.5 and 20 +
        // 400 / 100 = 24, with y 2 being the ground top under that point.
        AssertNear(new Vector3(12.5f, 2, 24), SceneMgr.LogicPos2MapPos(250, 400));
        // At x 60, z 70 there is no ground below, and the expected height is the origin's y, 3.
        AssertNear(new Vector3(60, 3, 70), SceneMgr.LogicPos2MapPos(5000, 5000));
        // MapPos2LogicPos inverts it: (12.5 - 10) * 100 = 250 and (24 - 20) * 100 = 400.
        Vector2 vLogic = SceneMgr.MapPos2LogicPos(12.5f, 24);
        Assert.Equal(250f, vLogic.x, 2);
        Assert.Equal(400f, vLogic.y, 2);

        GameObject qg = new GameObject("Bridge");
        qg.layer = LayerMask.NameToLayer("MapQG");
        qg.transform.position = new Vector3(60, 4.5f, 70);
        qg.AddComponent<BoxCollider>();
        // A MapQG collider centred at 4.5 with the default size 1 tops out at 5; it counts only
        // when the third argument is true, otherwise the height stays 3.
        Assert.Equal(3f, SceneMgr.GetMapHeight(60, 70), 3);
        Assert.Equal(5f, SceneMgr.GetMapHeight(60, 70, true), 3);
    }

    [Fact]
    public void Lighting_EnvironmentSetDuringTheSwitch_AppliesItsLightmapsOnLoad()
    {
        Texture2D far = new Texture2D(2, 2), near = new Texture2D(2, 2);
        // Lightmaps for environment 1 are looked up under these paths, far and near at index 0.
        Host.PutResource("Scenes/Lightmaps/Env1/LightmapFar-0.exr", far);
        Host.PutResource("Scenes/Lightmaps/Env1/LightmapNear-0.exr", near);

        Assert.Equal(1, StubRaiseSubWorld(1, "Town", "SceneCamera", "Town", 5));
        // Representation event 27 with argument 1 arrives while the switch is pending; its
        // lightmaps are expected in place once the map has loaded.
        Assert.Equal(1, StubRaiseRepresentEvent(27, 1, 0, 0, 0, 0));
        StepUntil(() => !SceneMgr.s_bOnLoadingScene && LightmapSettings.lightmaps.Length == 1);

        Assert.Same(far, LightmapSettings.lightmaps[0].lightmapFar);
        Assert.Same(near, LightmapSettings.lightmaps[0].lightmapNear);
        Assert.Equal(1, SceneMgr.s_nCurUseEnvID);
        // An environment id without lightmaps logs an error naming the id.
        SceneMgr.ChangeEnvironment(9);
        Assert.Contains("ChangeEnvironment EnvID9", Host.Errors);
    }

    [Fact]
    public void Toggles_CullObjHiddenAcrossLoads_StandAloneFromCoreUnlessTemplate0()
    {
        // Hiding is requested before any map exists; the new map's CullObj objects still come up
        // hidden.
        SceneMgr.SetAllCullObj(false);
        LoadTown(5);
        GameObject rock = SceneMgr.s_ArryCullGameObj[0];
        Assert.Equal("Rock", rock.name);
        Assert.False(rock.activeSelf);
        SceneMgr.SetAllCullObj(true);
        Assert.True(rock.activeSelf);

        Assert.True(SceneMgr.IsStandAlone());
        // Representation event 52 turns stand-alone mode off; a later load with template 0 turns
        // it back on.
        Assert.Equal(1, StubRaiseRepresentEvent(52, 0, 0, 0, 0, 0));
        Assert.False(SceneMgr.IsStandAlone());
        LoadTown(0, "Town");
        Assert.True(SceneMgr.IsStandAlone());
    }

    [Fact]
    public void SceneAnimationFinish_HidesCallsLuaOrBoth_Once()
    {
        // Each callback appends object/animation; to AniDone, so a repeated call would show as a
        // repeated entry.
        LuaManager.m_Lua.DoString("Ui = {} AniDone = '' function Ui:OnSceneAniFinish(o, a) AniDone = AniDone .. o .. '/' .. a .. ';' end");
        LoadTown(5);
        GameObject door = SceneMgr.s_dicAniMap["Door"].gameObject, fan = SceneMgr.s_dicAniMap["Fan"].gameObject;

        // Plays Open at speed 2 with hide and Lua callback both requested: 0.2 / 2 = 0.1 s until
        // it ends.
        RepresentMgr.PlaySceneAnimation("Door", "Open", 2f, true, true);   // 0.2 s clip at speed 2
        // Two steps are not yet enough; within two more the door is hidden and Lua has been called
        // exactly once.
        Host.Step(2);
        Assert.True(door.activeSelf);
        StepUntil(() => !door.activeSelf, 2);
        Assert.Equal("Door/Open;", Lua("AniDone"));

        // Schedules Spin to finish after 0.05 s with the third argument false, so the fan stays
        // visible, and the fourth true, so Lua is called.
        SceneMgr.s_dicAniMap["Fan"].sceneAniControl.SetFinishTime("Spin", 0.05f, false, true);
        Host.Step(10);
        Assert.True(fan.activeSelf);
        Assert.Equal("Door/Open;Fan/Spin;", Lua("AniDone"));
        // With hide set and no Lua flag, the fan is hidden and AniDone is unchanged.
        SceneMgr.s_dicAniMap["Fan"].sceneAniControl.SetFinishTime("Stop", 0.05f, true);
        Host.Step(3);
        Assert.False(fan.activeSelf);
        Assert.Equal("Door/Open;Fan/Spin;", Lua("AniDone"));
    }

    [Fact]
    public void Culling_HidesASmallPropWhenTheTargetIsOver8Away_OnOddLogicFrames()
    {
        Mesh mesh = new Mesh();
        // Bounds from -0.5 to 0.5 on each axis give a radius of about 0.87, half the diagonal
        // sqrt(3).
        mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f) };
        GameObject prop = new GameObject("Pebble");
        prop.AddComponent<MeshFilter>().sharedMesh = mesh;
        Renderer render = prop.AddComponent<MeshRenderer>();
        ObjCullRange.AddObjCullRange(prop);
        GameObject big = new GameObject("Boulder");
        big.transform.localScale = new Vector3(5, 5, 5);
        big.AddComponent<MeshFilter>().sharedMesh = mesh;
        big.AddComponent<MeshRenderer>();
        ObjCullRange.AddObjCullRange(big);
        // Scaled five times, the boulder's bounds are too large for AddObjCullRange to attach a
        // culler.
        Assert.Null(big.GetComponent<ObjCullRange>());

        CameraMgr.s_TargetObj = AddNpc(7, new Vector3(10, 0, 0));   // 10 - radius 0.87 > 8
        GameWorld.m_nLogicFrame = 1;
        Host.Step();
        Assert.False(render.enabled);
        CameraMgr.s_TargetObj.transform.position = new Vector3(8, 0, 0);
        // On even frame 2 the check does not run, so the prop stays hidden even though 8 - 0.87 is
        // within range.
        GameWorld.m_nLogicFrame = 2;
        Host.Step();
        Assert.False(render.enabled);
        GameWorld.m_nLogicFrame = 3;
        Host.Step();
        // On odd frame 3, 8 - 0.87 = 7.13 is within 8, so the renderer is back on.
        Assert.True(render.enabled);
        render.enabled = false;
        CameraMgr.s_TargetObj = null;
        // With no target the culler turns the renderer back on.
        Host.Step();
        Assert.True(render.enabled);
    }

    /// <summary>
    /// Builds a window with a root UIPanel at depth 0 and nPanels - 1 child panels at depths 1, 2
    /// and so on, so its depth span grows with nPanels.
    /// </summary>
    private static MainPanel Window(string szName, int nPanels)
    {
        GameObject obj = new GameObject(szName);
        obj.AddComponent<UIPanel>();
        for (int i = 1; i < nPanels; i++)
            Child(obj, "Sub" + i).AddComponent<UIPanel>().depth = i;
        return obj.AddComponent<MainPanel>();
    }

    [Fact]
    public void Layers_StackWindowDepths_AndLayerObjKeepsItsBookkeeping()
    {
        Layer_Info layer = new Layer_Info();
        // Windows entering this layer are stacked from depth 100 upward.
        layer.Init(100);
        MainPanel a = Window("A", 2), b = Window("B", 1);
        layer.Enter(a);
        layer.Enter(b);
        // Entering A a second time does not move it above B: B stays last and on top.
        layer.Enter(a);
        Assert.Equal(100, a.GetComponent<UIPanel>().depth);
        // B starts where A's depth range ends, and the layer's maximum follows the top window's.
        Assert.Equal(a.m_nMaxDepth, b.GetComponent<UIPanel>().depth);
        Assert.Equal(b.m_nMaxDepth, layer.nMaxLayer);
        Assert.Same(b, layer.GetLastPanel());
        layer.Leave(b);
        Assert.Equal(a.m_nMaxDepth, layer.nMaxLayer);
        // Leaving windows drops the maximum to the remaining top window's, then back to the base
        // 100 when none is left.
        layer.Leave(a);
        Assert.Equal(100, layer.nMaxLayer);
        Assert.Null(layer.GetLastPanel());

        int nRep = LayerMask.NameToLayer("SceneRep"), nNpc = LayerMask.NameToLayer("Npc");
        GameObject kept = new GameObject("Kept"), gone = new GameObject("Gone");
        kept.layer = gone.layer = nNpc;
        // AddLayerObj moves the object onto SceneRep and attaches a LayerObj recording Npc as both
        // its original and last layer.
        RepresentMgr.AddLayerObj(nRep, kept);
        RepresentMgr.AddLayerObj(nRep, gone);
        LayerObj mark = kept.GetComponent<LayerObj>();
        Assert.Equal(nRep, kept.layer);
        Assert.Equal(nNpc, mark.m_nOrgLayer);
        Assert.Equal(nNpc, mark.m_nLastLayer);
        // After a step, the destroyed object's entry is gone from the private SceneRep set,
        // leaving only Kept; the set is read by reflection because it is not public.
        Object.Destroy(gone);
        Host.Step();
        var sets = (System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<LayerObj>>)typeof(RepresentMgr)
            .GetField("m_DicLayerObj", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Assert.Single(sets[nRep]);
        RepresentMgr.ResetRemoveLayerAllObj(nRep);
        // Resetting the layer puts Kept back on its original Npc layer.
        Assert.Equal(nNpc, kept.layer);
    }

    private static void Paint(SceneProperty sp, int x, int z, byte byType)
    {
        // Aims at the centre of cell (x, z) in world units, so the brush sits squarely on that
        // cell.
        Vector3 pos = new Vector3((x + 0.5f) * SceneProperty.GRID_SIZE, 0, (z + 0.5f) * SceneProperty.GRID_SIZE);
        sp.SetBrushPos(pos);
        sp.BrushMap(pos, byType);
    }

    [Fact]
    public void MapPainter_PaintsWithTheBrush_FloodFillsFromTheBorder_KeepsNpcPoints()
    {
        SceneProperty sp = new GameObject("Painter").AddComponent<SceneProperty>();
        sp.m_nGridCountX = 4;
        sp.m_nGridCountY = 4;
        sp.m_nBrushSize = 1;
        sp.Clear();
        // Cell (1,1) opens only onto the border cell (1,0); the corners (0,0) and (0,3) are walls.
        Paint(sp, 0, 0, 255);
        Paint(sp, 0, 3, 255);
        Paint(sp, 0, 1, 255);
        Paint(sp, 2, 1, 255);
        Paint(sp, 1, 2, 255);
        // Cells are indexed z * 4 + x: index 0 is the wall at (0,0) and index 1 is the open border
        // cell (1,0).
        Assert.True(sp.IsBarrier(0));
        Assert.False(sp.IsBarrier(1));
        bool[] fill = sp.GetPathFillData();
        // Filling from the border leaves the wall false and marks both (1,1), reachable only
        // through (1,0), and the far corner (3,3) true.
        Assert.False(fill[0]);
        Assert.True(fill[1 * 4 + 1]);
        Assert.True(fill[3 * 4 + 3]);

        sp.Clear();
        sp.m_nBrushSize = 3;
        Paint(sp, 3, 3, 1);   // cells off the grid fall back on the centre
        // A 3 by 3 brush at (3,3) covers only four grid cells, (2,2), (3,2), (2,3) and (3,3), so
        // four cells hold 1.
        Assert.Equal(4, System.Array.FindAll(sp.m_gridProperty.m_propertyArray, b => b == 1).Length);
        Paint(sp, 4, 1, 1);   // a brush centred off the grid paints nothing, not cell (0,2)
        // Wrapping x 4 of row 1 would give index 1 * 4 + 4 = 8, which is cell (0,2); it must stay
        // 0.
        Assert.Equal(0, sp.m_gridProperty.m_propertyArray[2 * 4]);

        sp.m_gridProperty.m_NpcClassPointList.Add(new GridProperty.NpcPointClass("Guard"));
        // AddNpcPoint uses the brush position rather than its argument and stores x 0.5, z 0.7 as
        // 50,70.
        sp.SetBrushPos(new Vector3(0.5f, 0, 0.7f));
        sp.AddNpcPoint(Vector3.zero, 0);
        Assert.Equal("50,70", sp.m_gridProperty.m_NpcClassPointList[0].points[0].ToString());
        // Removing at the same brush position empties the class's point list.
        sp.RemoveNpcPoint(Vector3.zero, 0);
        Assert.Empty(sp.m_gridProperty.m_NpcClassPointList[0].points);
    }

    [Fact]
    public void FrameSmoothing_ReplaysServerPositions80msBehind()
    {
        // Init(10) sets the rate for this test only; the game's rate is restored at the end so
        // later tests are unaffected.
        FrameInterpolation.Init(10);
        XPositionFrameBuffer buf = new XPositionFrameBuffer();
        XSimpleFrameBuffer act = new XSimpleFrameBuffer();
        for (int i = 0; i < 3; i++)
        {
            // Samples arrive at ticks 1000, 1100 and 1200 with x 0, 10, 20, y 1, z 0, -4, -8 and w
            // 0, 2, 4.
            GameWorld.m_nLogicTickTime = 1000 + i * 100;
            FrameInterpolation.UpdateFrameInterval();
            buf.SetPosition(i * 10, 1, i * -4, i * 2);
            act.SetValue(i * 10);
        }
        GameWorld.m_nLogicTickTime = 1130;   // renders tick 1050
        buf.Update();
        act.Update();
        // Tick 1050 lies halfway between the first two samples, so x = 5, z = -2 and w = 1, with y
        // staying 1.
        Assert.Equal(5f, buf.m_fX, 3);
        Assert.Equal(1f, buf.m_fY, 3);
        Assert.Equal(-2f, buf.m_fZ, 3);
        Assert.Equal(1f, buf.m_fW, 3);
        Assert.Equal(5f, act.m_fValue, 3);
        // Tick 1050 renders 970, before the first sample, so the value holds at the first one, 0.
        GameWorld.m_nLogicTickTime = 1050;
        buf.Update();
        Assert.Equal(0f, buf.m_fX, 3);
        // Far past the last sample the value holds at the last one, 20.
        GameWorld.m_nLogicTickTime = 2000;
        buf.Update();
        Assert.Equal(20f, buf.m_fX, 3);
        FrameInterpolation.Init(GameWorld.m_nGameFPS);
    }
}
