// Model preview in windows and the multi-part model; HeadsTest is the start these jobs and the
// overhead displays (HeadTests) share.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using AsyncBaseNP;
using UnityEngine;
using Xunit;

/// The start as Main makes it for these jobs: the host's start scene, Lua, the UI manager, the
/// representation manager; the settings tables are written in the test (other issues ship them).
public abstract class HeadsTest : EngineTest
{
    /// <summary>
    /// Protected so that test classes derived from this start can raise representation events and
    /// read finished representations through the native stub library.
    /// </summary>
    [DllImport("ClientScene")] protected static extern int StubRaiseRepresentEvent(int nType, int n1, int n2, int n3, int n4, int n5);
    [DllImport("ClientScene")] protected static extern int StubRaiseRepresentStrEvent(int nType, int n1, string sz1, string sz2);
    [DllImport("ClientScene")] protected static extern int StubGetLastRepFinish(int bMissile, out int nId, out System.IntPtr pRepData);

    /// <summary>
    /// Advances the async task list once per frame, so stepping the host moves queued loads along;
    /// Settle depends on this to see the task list empty.
    /// </summary>
    protected class Forward : MonoBehaviour { void Update() { AsyncBase.Activate(); } }
    protected GameObject m_UiRoot;

    protected HeadsTest()
    {
        // The engine's state is static and outlives a test, so the quit flag, the load queues, the
        // resource cache and the async task list are reset before each start.
        Main.m_bQuit = false;
        FtDebug.bNormalVar = false;
        Host.PersistentDataPath = m_szTempDir;
        ResourceLoader.szPersistentDataPath = m_szTempDir + "/Res/";
        ResourceLoader.s_lstLoadResAsync.Clear();
        ResourceLoader.s_RuningTask.Clear();
        ResCache.CacheResource.s_dicCacheResource.Clear();
        AsyncBase.s_lstNormalTask.Clear();
        // For each pair of manager type and field name, a private static field that exists is
        // replaced by a fresh instance of its own declared type; pairs with no such field are
        // skipped by the null check.
        foreach (System.Type t in new[] { typeof(NpcViewMgr), typeof(AvatarHeadMgr), typeof(AvatarFlyCharMgr) })
            foreach (string f in new[] { "m_ViewList", "m_Unused", "m_List" })
            {
                FieldInfo fi = t.GetField(f, BindingFlags.Static | BindingFlags.NonPublic);
                if (fi != null) fi.SetValue(null, System.Activator.CreateInstance(fi.FieldType));
            }
        UiManager.ms_UiList.Clear();
        new GameObject("Forward").AddComponent<Forward>();
        Program.BuildStartScene();
        m_UiRoot = Program.s_MainObj.GetComponent<Main>().m_UiRoot;
        // Load.tab with its header only, so no window is declared; RoleWindow overwrites it.
        // Tables land under the temp folder's Res, the persistent data path set above.
        Table("Setting/Ui/Load.tab", "Name\tPath\n");
    }

    protected void Table(string szPath, string szText)
    {
        // Directories are created as needed and an existing file is overwritten. Tests write their
        // tables before Start so the managers find them as they initialise.
        string p = Path.Combine(m_szTempDir, "Res", szPath);
        Directory.CreateDirectory(Path.GetDirectoryName(p));
        File.WriteAllText(p, szText);
    }

    /// Lua's UI script: windows get a table; calls from C# are logged.
    protected void Start()
    {
        LuaManager.Init();
        // Lua is set up before UiManager.Init and RepresentMgr.Init. OnCallFromUnity appends "n a
        // b;" to log: a call with "UiNotify", 56 and node id 3 adds "UiNotify 56 3;".
        LuaManager.m_Lua.DoString(@"log = '' Ui = {}
            function Ui:CreateComLua(c, r, n) return {} end
            function Ui:RegisterEvent(c, t) end
            function Ui:OnCallFromUnity(n, a, b) log = log .. n .. ' ' .. tostring(a) .. ' ' .. tostring(b) .. ';' end");
        UiManager.Init(m_UiRoot);
        RepresentMgr.Init();
    }

    /// Waits until every requested load has been handed to its caller.
    protected static void Settle()
    {
        // Polls frame by frame until the running tasks, the async load list and the async task
        // list are all empty.
        StepUntil(() => ResourceLoader.s_RuningTask.Count == 0 && ResourceLoader.s_lstLoadResAsync.Count == 0 && AsyncBase.s_lstNormalTask.Count == 0);
    }

    protected static GameObject Kid(GameObject parent, string szName)
    {
        GameObject go = new GameObject(szName);
        go.transform.parent = parent.transform;
        return go;
    }

    /// A model as the art has it, put under its resource path: an Animation with clips of the given
    /// lengths ("st:1" is a 1 s "st") and child bones.
    protected static GameObject Model(string szPath, string szClips, params string[] bones)
    {
        // Named after the file, so "Npc/Body7.prefab" gives "Body7" and its copies "Body7(Clone)".
        GameObject go = new GameObject(Path.GetFileNameWithoutExtension(szPath));
        Animation ani = go.AddComponent<Animation>();
        // Splitting on spaces yields an empty entry for an empty string, which the length check
        // skips, so "" gives a model without clips. Each "name:length" entry adds a clip under
        // that name.
        foreach (string c in szClips.Split(' '))
            if (c.Length > 0)
                ani.AddClip(Clip(float.Parse(c.Split(':')[1])), c.Split(':')[0]);
        foreach (string b in bones)
            Kid(go, b);
        Host.PutResource(szPath, go);
        return go;
    }

    protected static AnimationClip Clip(float fLength)
    {
        AnimationClip clip = new AnimationClip();
        // One curve with keys at 0 and fLength makes the clip fLength long; Clip(0.9f) gives the
        // 0.9 s "jump" checked later.
        clip.SetCurve("", typeof(Transform), "localPosition.y", new AnimationCurve(new Keyframe(0, 0), new Keyframe(fLength, 1)));
        return clip;
    }

    /// The window "Role" of Load.tab, preloaded by UiManager: a panel with "Model" textures that
    /// carry an NpcView each.
    protected void RoleWindow(params string[] views)
    {
        GameObject ui = new GameObject("Role");
        ui.AddComponent<UIPanel>();
        ui.AddComponent<MainPanel>();
        foreach (string v in views)
        {
            // Each view is a "Model"-style child with a UITexture and an NpcView; Find returns the
            // first child of that name.
            Kid(ui, v).AddComponent<UITexture>();
            ui.transform.Find(v).gameObject.AddComponent<NpcView>();
        }
        Host.PutResource("UI/Prefabs/Role.prefab", ui);
        // The row preloads Role (IsPreLoad 1) from the path the prefab was put under.
        Table("Setting/Ui/Load.tab", "Name\tPath\tIsPreLoad\tLayer\nRole\tUI/Prefabs/Role.prefab\t1\tLAYER_NORMAL\n");
    }

    protected static string LuaLog() { return (string)LuaManager.m_Lua.DoString("return log")[0]; }
}

public class PreviewTests : HeadsTest
{
    /// <summary>
    /// Header of the part tables: a resource id, up to two files and an attribute id for each file.
    /// </summary>
    const string PartTab = "ResId\tResFile\tResFile2\tResAttribID\tResAttribID2\n";
    static readonly int UiModel = LayerMask.NameToLayer("UiModel");

    [Fact]
    public void ModelPreview_WindowModelLoadsForTheOffscreenCameraAndPlaysAtItsSpeed()
    {
        // Body 7 is Body7.prefab with no attribute; slot 152 is named Seat.
        Table("Setting/Npc/Res/PartBody.tab", PartTab + "7\tNpc/Body7.prefab\t\t0\t0\n");
        Table("Setting/Npc/Res/PartSlot.tab", "SlotId\tSlotName\n152\tSeat\n");
        Model("Npc/Body7.prefab", "st:1 atk:0.8");
        RoleWindow("Model");
        Start();
        // The preview camera sits under the UI root and stays inactive until a view opens. It sees
        // only the UiModel layer and draws into the shared 768 x 768 render texture with a 16-bit
        // depth buffer.
        Camera cam = m_UiRoot.transform.Find("UiModelCamera").GetComponent<Camera>();
        Assert.False(cam.gameObject.activeSelf);
        Assert.Equal(1 << UiModel, cam.cullingMask);
        Assert.Same(NpcViewMgr.m_RT, cam.targetTexture);
        Assert.Equal(new[] { 768, 768, 16 }, new[] { NpcViewMgr.m_RT.width, NpcViewMgr.m_RT.height, NpcViewMgr.m_RT.depth });
        // Settled before ShowUi so the preload of Role has finished.
        Settle();
        UiManager.ShowUi("Role", -1, -1);
        WndCom wnd = UiManager.GetUiGameObject("Role").GetComponent<WndCom>();
        NpcView view = wnd.FindChildTransform("Model").GetComponent<NpcView>();

        wnd.NpcViewSetTextureToCamera("Model");
        Assert.Same(NpcViewMgr.m_RT, view.GetComponent<UITexture>().mainTexture);
        // Part 0 is the body, so resource 7 loads Body7 for this view's node.
        wnd.NpcView_ChangePartRes("Model", 0, 7);
        wnd.NpcView_Open("Model");
        Assert.True(cam.gameObject.activeSelf);
        Settle();
        FeatureNode node = NpcViewMgr.GetFeatureNode(view.m_nNodeId);
        NpcPart body = node.m_NpcFeature.GetBodyPart();
        Assert.Equal("Body7(Clone)", body.m_GameObject.name);
        Assert.Same(node.m_GameObject.transform, body.m_GameObject.transform.parent);
        Assert.Equal(UiModel, body.m_GameObject.layer);
        // The body plays the idle "st" at speed 1, and Lua hears of the loaded model through
        // UiNotify 56 with the node id.
        Assert.True(body.m_Animation.IsPlaying("st"));
        Assert.Equal(1f, body.m_AnimationState.speed);
        Assert.Contains("UiNotify 56 " + view.m_nNodeId + ";", LuaLog());

        // The speed set first carries over to the next clip played. PlayAnimation returns the clip
        // length, 0.8 for "atk", and a false loop flag gives WrapMode.Once.
        wnd.NpcView_SetAnimationSpeed("Model", 2f);
        Assert.Equal(0.8f, wnd.NpcView_PlayAnimation("Model", "atk", 0.1f, false), 3);
        Assert.Equal(2f, body.m_AnimationState.speed);
        Assert.Equal(WrapMode.Once, body.m_AnimationState.wrapMode);
        // Closing the only open view turns off both the camera and the node.
        wnd.NpcView_Close("Model");
        Assert.False(cam.gameObject.activeSelf);
        Assert.False(node.m_GameObject.activeSelf);
    }

    [Fact]
    public void ModelPreview_OnlyTheLatestBodyIsKept_SameBodyReplaysIdle_ZeroRemoves_DestroyedNodeDropsLoads()
    {
        Table("Setting/Npc/Res/NpcRes.tab", "NpcResId\tNpcResFile\n8\tNpc/Body7.prefab\n");
        Table("Setting/Npc/Res/PartBody.tab", PartTab + "7\tNpc/Body7.prefab\t\t0\t0\n8\tNpc/Body8.prefab\t\t0\t0\n");
        Table("Setting/Npc/Res/PartSlot.tab", "SlotId\tSlotName\n152\tSeat\n");
        Model("Npc/Body7.prefab", "st:1");
        Model("Npc/Body8.prefab", "st:1");
        Start();
        // The first three values become the node's local position; the node is named after its id
        // and lies on the UI layer.
        int id = NpcViewMgr.CreateUiViewFeature(1, 2, 3, 0, 90, 0);
        GameObject go = NpcViewMgr.GetFeatureNode(id).m_GameObject;
        Assert.Equal("UiViewModel" + id, go.name);
        Assert.Equal(LayerMask.NameToLayer("UI"), go.layer);
        Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);
        // Two requests before settling: only the latest, Body8, ends up under the node.
        NpcViewMgr.ChangePartBody(id, 7);
        NpcViewMgr.ChangePartBody(id, 8);
        Settle();
        Assert.Equal(new[] { "Body8(Clone)" }, Children(go));

        NpcPart body = NpcViewMgr.GetFeatureNode(id).m_NpcFeature.GetBodyPart();
        body.m_Animation.Stop();
        // Asking for the body already shown queues no load and only restarts the idle clip.
        NpcViewMgr.ChangePartBody(id, 8);
        Assert.True(body.m_Animation.IsPlaying("st"));
        Assert.Equal(0, ResourceLoader.s_lstLoadResAsync.Count);
        // Body 0 removes the body; the object is gone after one frame.
        NpcViewMgr.ChangePartBody(id, 0);
        Host.Step();
        Assert.Empty(Children(go));

        NpcViewMgr.ChangePartBody(id, 8);
        // With the third argument, id 8 is looked up in NpcRes.tab, whose row 8 names
        // Body7.prefab, so Body7 appears instead of Body8.
        NpcViewMgr.ChangePartBody(id, 8, true);
        Settle();
        Assert.Equal(new[] { "Body7(Clone)" }, Children(go));

        NpcViewMgr.ChangePartBody(id, 8);
        // Destroying the node while its Body8 load is pending: the load's result never appears in
        // the scene and the node itself is destroyed.
        NpcViewMgr.DestroyUiViewFeature(id);
        Settle();
        Assert.Null(GameObject.Find("Body8(Clone)"));
        Assert.True(go == null);
    }

    [Fact]
    public void ModelPreview_AMissingClipLoadsFromTheModelsAnimationTable_ALateClipDoesNotOverrideANewerRequest()
    {
        Table("Setting/Npc/Res/PartBody.tab", PartTab + "7\tNpc/Body7.prefab\t\t0\t0\n");
        Table("Setting/Npc/Res/PartSlot.tab", "SlotId\tSlotName\n152\tSeat\n");
        // Main.tab ties the model's path to the "Man" animation table; Man.tab names a clip file
        // for each animation missing from the model.
        Table("Setting/Npc/Res/Animation/Main.tab", "ResPath\tAniFile\nNpc/Body7.prefab\tMan\n");
        Table("Setting/Npc/Res/Animation/Man.tab", "AniName\tAniPath\nrun\tAni/Run.anim\njump\tAni/Jump.anim\n");
        Model("Npc/Body7.prefab", "st:1");
        Host.PutResource("Ani/Run.anim", Clip(0.6f));
        Host.PutResource("Ani/Jump.anim", Clip(0.9f));
        Start();
        int id = NpcViewMgr.CreateSceneViewFeature(0, 0, 0);
        NpcViewMgr.ChangePartBody(id, 7);
        Settle();
        Animation ani = NpcViewMgr.GetFeatureNode(id).m_NpcFeature.GetBodyPart().m_Animation;
        // "run" is not yet on the model, so 0 is returned while its clip loads; once settled it
        // plays and loops.
        Assert.Equal(0f, NpcViewMgr.PlayAnimation(id, "run"));
        Settle();
        Assert.True(ani.IsPlaying("run"));
        Assert.Equal(WrapMode.Loop, ani["run"].wrapMode);

        // "st" is asked for after "jump", so when the jump clip arrives it is added (0.9 s long)
        // but "st" keeps playing.
        NpcViewMgr.PlayAnimation(id, "jump");
        NpcViewMgr.PlayAnimation(id, "st");
        Settle();
        Assert.Equal(0.9f, ani.GetClip("jump").length, 3);
        Assert.True(ani.IsPlaying("st"));
    }

    [Fact]
    public void ModelPreview_EffectsLoopOrFlyOnTheNodesLayer_SortWithTheWindowWidget_HideDropsThem()
    {
        Table("Setting/EffectRes.tab", "ResID\tResFilePath\tLowResFilePath\n50\tEffect/Glow.prefab\t\n");
        RoleWindow("Model");
        Start();
        Settle();
        UiManager.ShowUi("Role", -1, -1);
        WndCom wnd = UiManager.GetUiGameObject("Role").GetComponent<WndCom>();
        wnd.NpcView_SetModePos("Model", 0, 0, 0);
        int id = wnd.FindChildTransform("Model").GetComponent<NpcView>().m_nNodeId;
        GameObject go = NpcViewMgr.GetFeatureNode(id).m_GameObject;
        // Effect 50 plays on the node and is tied to the Role window's "Model" widget; the bullet
        // call adds a flying "Effect" child. Id 99 has no row in EffectRes.tab and is only logged.
        NpcViewMgr.PlayNpcEffect(id, 50, 1, "Role", "Model");
        NpcViewMgr.PlayNpcEffectBullect(id, 50, 0.5f, 0, 0, 0, 0, 1, 0);
        NpcViewMgr.PlayNpcEffect(id, 99);
        Assert.Contains("No Effect Res99", Host.Log);
        Settle();
        Assert.Equal(new[] { "EffectNormal", "Effect" }, Children(go));
        Assert.Equal(UiModel, go.transform.Find("EffectNormal").gameObject.layer);
        Assert.Same(wnd.FindChildTransform("Model").GetComponent<UITexture>(), go.GetComponent<EffectRenderQueue>().ParentWidget);
        Transform bullet = go.transform.Find("Effect");
        // The bullet's MoveEffect turns off on arrival, about 1 above the node; 30 frames later
        // both children are still there.
        StepUntil(() => !bullet.GetComponent<MoveEffect>().enabled);
        Assert.InRange(bullet.localPosition.y, 0.9f, 1f);
        Host.Step(30);
        Assert.Equal(new[] { "EffectNormal", "Effect" }, Children(go));

        // HideEffect leaves only EffectNormal after a frame; deactivating the node removes that as
        // well.
        NpcViewMgr.HideEffect(id);
        Host.Step();
        Assert.Equal(new[] { "EffectNormal" }, Children(go));
        NpcViewMgr.SetUiViewFeatureActive(id, false);
        Host.Step();
        Assert.False(go.activeSelf);
        Assert.Empty(Children(go));
    }

    [Fact]
    public void ModelPreview_OpenViewsStack_OnlyTheTopShows_CameraOffWhenNoneIsOpen_TurnAndCameraPose()
    {
        RoleWindow("A", "B");
        Start();
        Settle();
        UiManager.ShowUi("Role", -1, -1);
        WndCom wnd = UiManager.GetUiGameObject("Role").GetComponent<WndCom>();
        GameObject cam = m_UiRoot.transform.Find("UiModelCamera").gameObject;
        // Open views stack: only the most recently opened shows, reopening A brings it to the top,
        // closing the top shows the one below, and the camera turns off once none is open.
        wnd.NpcView_Open("A");
        wnd.NpcView_Open("B");
        GameObject a = NpcViewMgr.GetFeatureNode(wnd.FindChildTransform("A").GetComponent<NpcView>().m_nNodeId).m_GameObject;
        GameObject b = NpcViewMgr.GetFeatureNode(wnd.FindChildTransform("B").GetComponent<NpcView>().m_nNodeId).m_GameObject;
        Assert.Equal(new[] { false, true, true }, new[] { a.activeSelf, b.activeSelf, cam.activeSelf });
        wnd.NpcView_Open("A");
        Assert.Equal(new[] { true, false, true }, new[] { a.activeSelf, b.activeSelf, cam.activeSelf });
        wnd.NpcView_Close("A");
        Assert.Equal(new[] { false, true, true }, new[] { a.activeSelf, b.activeSelf, cam.activeSelf });
        wnd.NpcView_Close("B");
        Assert.Equal(new[] { false, false, false }, new[] { a.activeSelf, b.activeSelf, cam.activeSelf });
        // Turning A by 30 and then 15 leaves its yaw at 45.
        wnd.NpcView_ChangeDir("A", 30, false);
        wnd.NpcView_ChangeDir("A", 15, true);
        Assert.Equal(45f, a.transform.localEulerAngles.y, 3);
        // A last argument of 0 leaves the field of view at 36.6. Each call returns the six pose
        // values it replaces, so feeding them back restores the camera and returns 1, 2, 3, 10,
        // 20, 0, rounded to 3 places to absorb float error; 30 sets the field of view.
        float[] old = NpcViewMgr.SetCameraWorldPos(1, 2, 3, 10, 20, 0, 0);
        Assert.Equal(36.6f, cam.GetComponent<Camera>().fieldOfView);
        Assert.Equal(new[] { 1f, 2f, 3f, 10f, 20f, 0f }, System.Array.ConvertAll(NpcViewMgr.SetCameraWorldPos(old[0], old[1], old[2], old[3], old[4], old[5], 30), f => (float)System.Math.Round(f, 3)));
        Assert.Equal(30f, cam.GetComponent<Camera>().fieldOfView);
        // Destroying the window destroys its view nodes after a frame.
        UiManager.DestroyUi("Role");
        Host.Step();
        Assert.True(a == null && b == null);
    }

    [Fact]
    public void MultiPart_PartsBindToTheBodysSlots_BodyRidesTheHorse_SwapsRebind()
    {
        // Slot ids name bones on the body (BackL, BackR, HandR) and the horse's Seat (152).
        Table("Setting/Npc/Res/PartSlot.tab", "SlotId\tSlotName\n1\tBackL\n2\tBackR\n3\tHandR\n152\tSeat\n");
        Table("Setting/Npc/Res/PartBody.tab", PartTab + "7\tNpc/Body7.prefab\t\t0\t0\n8\tNpc/Body8.prefab\t\t0\t0\n");
        Table("Setting/Npc/Res/PartWeapon.tab", PartTab + "20\tNpc/WingA.prefab\tNpc/WingB.prefab\t0\t0\n");
        Table("Setting/Npc/Res/PartWing.tab", PartTab + "30\tNpc/Sword.prefab\t\t0\t0\n");
        Table("Setting/Npc/Res/PartWingEffect.tab", PartTab + "31\tNpc/SwordFx.prefab\t\t0\t0\n");
        Table("Setting/Npc/Res/PartHorse.tab", PartTab + "40\tNpc/Horse.prefab\t\t0\t0\n");
        Model("Npc/Body7.prefab", "st:1 hst:1", "BackL", "BackR", "HandR");
        Model("Npc/Body8.prefab", "st:1 hst:1", "BackL", "BackR", "HandR");
        Model("Npc/Horse.prefab", "hst:1", "Seat");
        foreach (string part in new[] { "WingA", "WingB", "Sword", "SwordFx" })
            Model("Npc/" + part + ".prefab", "");
        Start();
        int id = NpcViewMgr.CreateSceneViewFeature(0, 0, 0);
        NpcFeature feature = NpcViewMgr.GetFeatureNode(id).m_NpcFeature;
        NpcViewMgr.ChangePartBody(id, 7);
        // Part 20 has two files: the main object goes to BackL and the second to BackR. Parts 30
        // and 31 (sub-index 1) both bind to HandR.
        NpcViewMgr.ChangeNpcPart(id, 1, 20);
        NpcViewMgr.ChangeNpcPart(id, 2, 30);
        NpcViewMgr.ChangeNpcPart(id, 2, 31, 1);
        // Layer 0 through ChangeNpcPart writes this log line and the body stays Body7; bodies
        // change through ChangePartBody.
        NpcViewMgr.ChangeNpcPart(id, 0, 8);
        Settle();
        Assert.Contains("ChangeNpcPart 0 , ResId8", Host.Log);
        Assert.Equal("Body7(Clone)/HandR", Where(feature.GetLayerPart(2, 0).m_GameObject));
        Assert.Equal("Body7(Clone)/HandR", Where(feature.GetLayerPart(2, 1).m_GameObject));
        Assert.Equal("WingB(Clone) Body7(Clone)/BackL", feature.GetLayerPart(1).m_GameObject.name + " " + Where(feature.GetLayerPart(1).m_GameObject));
        Assert.Equal("WingA(Clone) Body7(Clone)/BackR", feature.GetLayerPart(1).m_GameObjectExt.name + " " + Where(feature.GetLayerPart(1).m_GameObjectExt));
        Assert.Equal(UiModel, feature.GetLayerPart(2).m_GameObject.layer);

        // Riding puts the body on the horse's Seat, and both play "hst".
        NpcViewMgr.ChangeNpcHorse(id, 40);
        Settle();
        Assert.Equal("Horse(Clone)/Seat", Where(feature.GetBodyGameObj()));
        Assert.True(feature.GetBodyPart().m_Animation.IsPlaying("hst") && feature.GetHorsePart().m_Animation.IsPlaying("hst"));
        // A new body while riding goes onto the same seat, the parts rebind to its HandR and Body7
        // is destroyed.
        NpcViewMgr.ChangePartBody(id, 8);
        Settle();
        Assert.Equal("Horse(Clone)/Seat", Where(feature.GetBodyGameObj()));
        Assert.Equal("Body8(Clone)/HandR", Where(feature.GetLayerPart(2, 0).m_GameObject));
        Assert.Null(GameObject.Find("Body7(Clone)"));
        Assert.True(feature.GetBodyPart().m_Animation.IsPlaying("hst"));

        // Without a horse the body returns under the node root with no rotation, plays "st" again
        // and the feature no longer rides; this holds at once, without settling.
        NpcViewMgr.ChangeNpcHorse(id, 0);
        Assert.Same(NpcViewMgr.GetFeatureNode(id).m_GameObject.transform, feature.GetBodyGameObj().transform.parent);
        Assert.True(feature.GetBodyGameObj().transform.localRotation == Quaternion.identity);
        Assert.True(feature.GetBodyPart().m_Animation.IsPlaying("st"));
        Assert.False(feature.IsRide());
    }

    [Fact]
    public void MultiPart_ResourceScaleAndSlotColoursApplyOnLoad_TintBrightAlphaReplaceTheirLastValue_MeshHeight()
    {
        Table("Setting/Npc/Res/PartSlot.tab", "SlotId\tSlotName\n152\tSeat\n");
        // Body 7 uses attribute row 4: scale 2 on each axis, and slot 1 is the "Cloth" renderer
        // with gray 0.5, min cast 0.3, colour 255|0|0|255 and light 0.7.
        Table("Setting/Npc/Res/PartBody.tab", PartTab + "7\tNpc/Body7.prefab\t\t4\t0\n");
        Table("Setting/Npc/Res/ResAttrib.tab", "AttribID\tScale\tSlotName1\tSlotGray1\tSlotMinCast1\tSlot1Color1\tSlot1Light1\n"
            + "4\t2|2|2\tCloth\t0.5\t0.3\t255|0|0|255\t0.7\n");
        GameObject model = Model("Npc/Body7.prefab", "st:1", "Cloth");
        SkinnedMeshRenderer mesh = model.transform.Find("Cloth").gameObject.AddComponent<SkinnedMeshRenderer>();
        mesh.localBounds = new Bounds(Vector3.zero, new Vector3(0.9f, 0.3f, 0.3f));
        Material mat = new Material();
        mat.SetColor("_Color", new Color(0.8f, 0.8f, 0.8f, 1));
        foreach (string f in new[] { "_Bright", "_AlphaValue", "_GrayValue", "_MinCastValue", "_CastLight1" })
            mat.SetFloat(f, 0.2f);
        mat.SetColor("_CastColor1", Color.white);
        mesh.sharedMaterial = mat;
        Start();
        int id = NpcViewMgr.CreateSceneViewFeature(0, 0, 0);
        NpcViewMgr.ChangePartBody(id, 7);
        Settle();
        NpcFeature feature = NpcViewMgr.GetFeatureNode(id).m_NpcFeature;
        NpcPart body = feature.GetBodyPart();
        // The row's values are written into the renderer's material when the body loads;
        // 255|0|0|255 becomes (1, 0, 0, 1). A mesh height of 1.8 equals the bounds' 0.9 times the
        // scale 2.
        Material m = body.m_Renders[0].materials[0];
        Assert.Equal(new Vector3(2, 2, 2), body.m_GameObject.transform.localScale);
        Assert.Equal(new[] { 0.5f, 0.3f, 0.7f }, new[] { m.GetFloat("_GrayValue"), m.GetFloat("_MinCastValue"), m.GetFloat("_CastLight1") });
        Assert.Equal(new Color(1, 0, 0, 1), m.GetColor("_CastColor1"));
        Assert.Equal(1.8f, body.GetMeshHeight(), 3);

        // Each setter replaces its last value over the material's start value: colour 0.8 x 0.25 =
        // 0.2 (not 0.8 x 0.5 x 0.25), bright 0.2 + 0.3 = 0.5, alpha 0.2 - 0.1 = 0.1.
        feature.SetAllPartColor(new Color(0.5f, 0.5f, 0.5f));
        feature.SetAllPartColor(new Color(0.25f, 0.25f, 0.25f));
        feature.SetAllPartBright(0.5f);
        feature.SetAllPartBright(0.3f);
        feature.SetAllPartAlpha(-0.1f);
        Assert.Equal(0.2f, m.GetColor("_Color").r, 3);
        Assert.Equal(0.5f, m.GetFloat("_Bright"), 3);
        Assert.Equal(0.1f, m.GetFloat("_AlphaValue"), 3);
        // ScaleModel scales the node root, not the body.
        NpcViewMgr.ScaleModel(id, 1.5f);
        Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), NpcViewMgr.GetFeatureNode(id).m_GameObject.transform.localScale);
        GameObject ext = new GameObject("Ext");
        body.SetGameObjExt(ext);
        // Applying row 4 twice to the body and to its second object leaves each at scale 2, not 4.
        for (int i = 0; i < 2; i++)
        {
            body.ChangeResAttrib(4);
            body.ChangeResAttribExt(4);
        }
        Assert.Equal(new Vector3(2, 2, 2), body.m_GameObject.transform.localScale);   // applied again, not compounded
        Assert.Equal(new Vector3(2, 2, 2), ext.transform.localScale);
    }

    /// Parent and own name below the model root, e.g. "Body7(Clone)/HandR".
    static string Where(GameObject go)
    {
        Transform p = go.transform.parent;
        return p.parent.name + "/" + p.name;
    }

    /// <summary>
    /// Names of direct children only, in their transform order.
    /// </summary>
    static string[] Children(GameObject go)
    {
        List<string> names = new List<string>();
        foreach (Transform t in go.transform)
            names.Add(t.name);
        return names.ToArray();
    }
}
