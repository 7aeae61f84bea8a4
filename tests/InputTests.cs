// Touch, stick and pad input to Lua (TouchMgr), dropped items and buffs (ItemObjMgr), the skill stick
// (SkillController). Lua's Operation functions are defined here and record their calls.
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class InputTests : EngineTest
{
    [DllImport("ClientScene")] static extern int StubAddItemObj(int nObjID, string szName, int nQuality, int nPosX, int nPosY);
    [DllImport("ClientScene")] static extern int StubAddObj(int nId, int nType, int nTemplateId, int nPosX, int nPosY);
    [DllImport("ClientScene")] static extern int StubDeleteObj(int nId);
    [DllImport("ClientScene")] static extern int StubRaiseSubWorld(int nType, string sz1, string sz2, string sz3, int nParam);

    Camera m_Cam;
    EasyJoystick m_Stick;

    // Lua records each Operation call as "Name arg1 arg2 ..." in the global list calls.
    static void DefineOperation()
    {
        LuaManager.Init();
        LuaManager.m_Lua.DoString(@"calls = {}
            Operation = setmetatable({}, { __index = function(t, name)
                return function(self, ...)
                    local s = name
                    for i = 1, select('#', ...) do s = s .. ' ' .. tostring((select(i, ...))) end
                    calls[#calls + 1] = s
                end end })");
    }

    // The calls so far, joined by '|'; the list starts again empty.
    static string Calls()
    {
        return (string)LuaManager.m_Lua.DoString("local s = table.concat(calls, '|') calls = {} return s")[0];
    }

    // A map 100 x 100 with its top at y 0 seen from above by an orthographic scene camera (72 pixels a
    // unit on a 1280 x 720 screen, screen up = world +z); the map origin is half a logic unit off so
    // that each point below falls in the middle of a logic unit. MainObj gets TouchMgr as Main adds it,
    // with the movement stick the start scene holds.
    void BuildScene()
    {
        DefineOperation();
        Screen.SetResolution(1280, 720, true);
        GameObject cam = new GameObject("SceneCamera");
        m_Cam = cam.AddComponent<Camera>();
        m_Cam.orthographic = true;
        cam.transform.position = new Vector3(0, 10, 0);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        CameraMgr.s_CurSceneCamera = m_Cam;
        GameObject map = new GameObject("Map");
        map.layer = LayerMask.NameToLayer("Map");
        map.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
        map.transform.position = new Vector3(0, -0.5f, 0);
        SetMapOrigin(new Vector3(-50.005f, 0, -50.005f));
        UiManager.m_bDisableSceneControl = false;
        UiManager.m_bForbidenOperation = false;
        GameObject mainObj = new GameObject("MainObj");
        m_Stick = mainObj.AddComponent<EasyJoystick>();
        mainObj.AddComponent<TouchMgr>();
    }

    // The map origin and base height that SceneMgr reads from the map's info.ini (SceneMgr is internal).
    static void SetMapOrigin(Vector3 v)
    {
        typeof(GameWorld).Assembly.GetType("SceneMgr").GetField("s_vCurMapInfo").SetValue(null, v);
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }

    static Vector2 Px(float x, float z) { return new Vector2(640 + x * 72, 360 + z * 72); }

    static NpcRepresent Npc(int nId, Vector3 pos)
    {
        GameObject obj = new GameObject("Npc" + nId);
        obj.layer = LayerMask.NameToLayer("Npc");
        obj.AddComponent<BoxCollider>();
        obj.transform.position = pos;
        NpcRepresent rep = obj.AddComponent<NpcRepresent>();
        rep.m_nNpcID = nId;
        rep.enabled = false;        // stands still: no server positions here
        return rep;
    }

    [Fact]
    public void MapTap_ClickMap_HeldTouchRepeats_QuickSwipeSlides()
    {
        BuildScene();
        EasyTouch.FeedTap(Px(1, 2));
        Assert.Equal("ClickMap 5100 5200 true", Calls());

        EasyTouch.FeedTouchStart(Px(0, 0));
        EasyTouch.FeedTouchDown(Px(0, 0), 0.45f);
        EasyTouch.FeedTouchDown(Px(3, 0), 0.5f);
        EasyTouch.FeedTouchDown(Px(3, 0), 0.55f);
        EasyTouch.FeedTouchDown(Px(4, 0), 0.65f);
        EasyTouch.FeedTouchUp(Px(4, 0), 0.7f);     // too slow for a swipe
        Assert.Equal("ClickMap 5000 5000 true|ClickMap 5300 5000|ClickMap 5400 5000", Calls());

        EasyTouch.FeedTouchStart(Px(0, 0));
        EasyTouch.FeedTouchUp(Px(2, -1), 0.2f);
        Assert.Equal("ClickMap 5000 5000 true|Slide 200.0 -100.0", Calls());
        EasyTouch.FeedTouchStart(Px(0, 0));
        EasyTouch.FeedTouchUp(Px(0.5f, 0), 0.2f);   // 36 pixels: too short
        Assert.Equal("ClickMap 5000 5000 true", Calls());
    }

    [Fact]
    public void NpcTapAndLongTap_NameTheNpc_DoubleTapAndTwoFingers()
    {
        BuildScene();
        Npc(42, new Vector3(5, 0.5f, 5));
        EasyTouch.FeedTap(Px(5, 5));
        EasyTouch.FeedTouchDown(Px(5, 5), 0.6f);
        EasyTouch.FeedLongTapStart(Px(5, 5), 0.8f);
        Assert.Equal("SimpleTap 42|LongTapStart 42 1000.0 720.0", Calls());

        // A tap on the map names no NPC; the double tap counts only near the tap before it.
        EasyTouch.FeedTap(Px(1, 1));
        EasyTouch.FeedLongTapStart(Px(1, 1), 0.8f);
        EasyTouch.FeedTap(Px(1, 1));
        EasyTouch.FeedDoubleTap(Px(1, 1));
        EasyTouch.FeedTap(Px(-3, 1));
        EasyTouch.FeedDoubleTap(Px(-3, 1));
        Assert.Equal("ClickMap 5100 5100 true|ClickMap 5100 5100 true|DoubleTap 5100 5100|ClickMap 4700 5100 true", Calls());

        EasyTouch.FeedTouchStart2Fingers(Px(0, 0), 200);
        EasyTouch.FeedTouchDown2Fingers(Px(0, 0), 290, 0.1f);
        EasyTouch.FeedTouchDown2Fingers(Px(0, 0), 310, 0.2f);
        EasyTouch.FeedTouchDown2Fingers(Px(0, 0), 400, 0.3f);
        EasyTouch.FeedTouchStart2Fingers(Px(0, 0), 300);
        EasyTouch.FeedTouchDown2Fingers(Px(0, 0), 150, 0.1f);
        Assert.Equal("ClearScreen|RecoverScreen", Calls());
    }

    [Fact]
    public void Stick_GoesInCameraRelativeSteps_Throttled_ThenStops()
    {
        BuildScene();
        m_Cam.transform.rotation = Quaternion.Euler(60, 100, 0);
        m_Stick.FeedMove(new Vector2(0, 1));
        Host.Step(3);
        Assert.Equal("", Calls());      // the stick starts disabled

        TouchMgr.SetJoyStick(true);
        m_Stick.FeedMove(new Vector2(0, 1));      // up + yaw 100 = 100 degrees
        Host.Step(3);
        m_Stick.FeedMove(new Vector2(-1, 0));     // 270 + 100 wraps to 10 degrees
        Host.Step(2);
        m_Stick.FeedMove(new Vector2(-0.99f, 0.1f));    // one step on: held back
        Host.Step(2);
        m_Stick.FeedMove(new Vector2(-0.985f, 0.174f));  // two steps on
        Host.Step(2);
        m_Stick.FeedTouchUp();
        Host.Step(2);
        Assert.Equal("HideFakeJoystick|GoDirection 17|GoDirection 1|GoDirection 3|ShowFakeJoystick|StopGoDir", Calls());
    }

    [Fact]
    public void Pad_ReplacesStickWhenConnected_ButtonsRepeatWhileHeld()
    {
        BuildScene();
        m_Cam.transform.rotation = Quaternion.Euler(60, 100, 0);
        Host.frameTime = 0.04f;
        TouchMgr.SetJoyStick(true);
        Gamesir.GamesirInput pad = Gamesir.GamesirInput.Instance();
        pad.padInRange = true;
        TouchMgr.InitGamesirStick();
        GameWorld.OnApplicationFocus(true);
        Assert.Equal(3, pad.GetGameSirState());

        pad.SetAxis(Gamesir.GamesirInput.AXIS_X, 1);       // right, with the pad's y downwards
        pad.SetAxis(Gamesir.GamesirInput.AXIS_Y, 0);
        pad.SetButton(Gamesir.GamesirInput.BTN_A, true);
        Host.Step(5);                                       // 0.2 s
        pad.SetButton(Gamesir.GamesirInput.BTN_A, false);
        pad.SetAxis(Gamesir.GamesirInput.AXIS_X, 0);
        Host.Step(2);
        Assert.Equal("GoDirection 33|OnGamesirStickClick BTN_A|OnGamesirStickClick BTN_A|StopGoDir", Calls());
    }

    [Fact]
    public void TouchesOverUiOrWithSceneControlOff_AreIgnored()
    {
        BuildScene();
        GameObject uiCam = new GameObject("Camera");
        uiCam.layer = LayerMask.NameToLayer("UI");
        uiCam.transform.position = new Vector3(0, 0, 1000);
        Camera cam = uiCam.AddComponent<Camera>();
        cam.orthographic = true;
        cam.cullingMask = 1 << uiCam.layer;
        uiCam.AddComponent<UICamera>();
        GameObject button = new GameObject("Button");
        button.layer = uiCam.layer;
        button.transform.position = new Vector3(-5, 0, 1010);
        button.AddComponent<BoxCollider>();

        EasyTouch.FeedTap(Px(-5, 0));
        EasyTouch.FeedTouchDown(Px(-5, 0), 0.6f);
        EasyTouch.FeedTap(Px(5, 0));
        Assert.Equal("ClickMap 5500 5000 true", Calls());

        UiManager.m_bDisableSceneControl = true;
        EasyTouch.FeedTap(Px(5, 0));
        EasyTouch.FeedTouchUp(Px(0, 0), 0.2f);
        Assert.Equal("", Calls());
    }

    // The engine's start: Lua, resources, UI colours, then the item manager; the Lua quality colour.
    void StartItems()
    {
        DefineOperation();
        LuaManager.m_Lua.DoString("Item = {} function Item:GetQualityColor(q) if q == 3 then return 'purple' end end");
        ResCache.CacheResource.s_dicCacheResource.Clear();    // assets of an earlier test's engine
        bool bDone = false;
        CoroutineManager.FTStartCoroutine(Run(ResourceLoader.Init(), () => bDone = true));
        StepUntil(() => bDone);
        UiLoadSetting.InitColorSetting();
        UiLoadSetting.m_ColorDefine["purple"] = new Color(0.5f, 0, 1);
        SetMapOrigin(new Vector3(10, 0.5f, 20));
        CameraMgr.s_CurSceneCamera = new GameObject("SceneCamera").AddComponent<Camera>();
        Host.PutResource("Effect/Item/DropItem.prefab", new GameObject("DropItem"));
        Host.PutResource("Effect/Item/FllowObj.prefab", new GameObject("FllowObj"));
        ItemObjMgr.Init();
    }

    static IEnumerator Run(IEnumerator inner, System.Action done)
    {
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }

    static ItemObjBehaviour[] Items() { return Object.FindObjectsOfType<ItemObjBehaviour>(); }

    [Fact]
    public void DroppedItem_HopsShowsItsNameInQualityColour_ThenFliesToThePlayer()
    {
        StartItems();
        NpcRepresent player = Npc(1, new Vector3(13, 0.5f, 26));
        CameraMgr.s_TargetObj = player;

        Assert.Equal(1, StubAddItemObj(77, "Sword", 3, 150, 250));   // unknown ObjID 77: the row 1 prefab
        StepUntil(() => Items().Length == 1, 10);
        ItemObjBehaviour item = Items()[0];
        Assert.Equal("DropItem(Clone)", item.name);
        Assert.Equal("Sword", item.szTitle);
        Assert.Equal(new Color(0.5f, 0, 1), item.color);
        Assert.False(item.m_bIsFllow);
        float fTop = 0;
        for (int i = 0; i < 8; i++)
        {
            Host.Step();
            fTop = Mathf.Max(fTop, item.transform.position.y);
        }
        Assert.True(fTop > 1.2f, "hops up to 1 above its rest point: " + fTop);
        Near(new Vector3(11.5f, 0.7f, 22.5f), item.transform.position);   // 0.2 above the ground

        StepUntil(() => Items().Length == 1 && Items()[0].m_bIsFllow, 70);   // after 2 s a follow copy takes its place
        Assert.True(item == null);
        ItemObjBehaviour follow = Items()[0];
        float fDist = Vector3.Distance(follow.transform.position, player.transform.position);
        Host.Step(5);
        Assert.True(Vector3.Distance(follow.transform.position, player.transform.position) < fDist - 0.3f);
        StepUntil(() => Items().Length == 0, 60);  // reached the player and gone
        Assert.DoesNotContain(Host.Errors, e => e.Contains("Exception") || e.Contains("ItemObjMgr"));
    }

    [Fact]
    public void Buffs_AddedAndRecorded_DeletedById_ForgottenOnMapChange_UnknownIdUsesFollowPrefab()
    {
        StartItems();
        GameObject ground = new GameObject("Ground");
        ground.layer = LayerMask.NameToLayer("Map");
        ground.AddComponent<BoxCollider>().size = new Vector3(100, 2, 100);   // top at 1
        StubAddObj(5, 1, 1, 100, 100);
        StubAddObj(6, 1, 999, 200, 100);
        StubAddObj(7, 2, 1, 100, 100);              // not a buff: refused
        Host.Step(10);
        Assert.Equal(2, Items().Length);
        GameObject buff = GameObject.Find("DropItem(Clone)");
        GameObject unknown = GameObject.Find("FllowObj(Clone)");
        Near(new Vector3(11, 1.2f, 21), buff.transform.position);
        Assert.Equal(99999f, buff.GetComponent<ItemObjBehaviour>().m_fLeaveTime);
        Assert.NotNull(unknown);
        Assert.Contains(Host.Errors, e => e.Contains("unknow obj type 2"));

        StubDeleteObj(5);
        StubDeleteObj(8);
        Host.Step();
        Assert.True(buff == null);
        StubAddObj(9, 1, 1, 100, 100);
        StubDeleteObj(9);                           // deleted while its load is in flight
        AsyncBaseNP.AsyncBase.Activate();           // the cached prefab's load finishes
        Assert.Single(Items());
        ((System.Collections.Generic.Dictionary<int, string>)typeof(ItemObjMgr).GetField("m_dicResPath",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Remove(-1);
        ItemObjMgr.AddObj(10, 1, 999, 100, 100);    // no prefab row for it: refused
        Assert.Contains(Host.Errors, e => e.Contains("AddObj ERR"));

        typeof(GameWorld).Assembly.GetType("SceneMgr").GetMethod("Init").Invoke(null, null);
        Assert.Equal(1, StubRaiseSubWorld(1, "Map2", "Camera", "Map2", 0));   // the core changes map
        StubDeleteObj(6);
        Assert.True(unknown.activeSelf);            // no longer recorded, left to the scene unload
    }

    [Fact]
    public void SkillStick_AimsTheBoundEffect_BlocksMapTaps_TellsLuaOnRelease()
    {
        BuildScene();
        RepresentMgr.m_NpcRepMap = new System.Collections.Generic.Dictionary<int, NpcRepresent>();
        NpcRepresent npc = Npc(9, new Vector3(2, 0, 3));
        RepresentMgr.AddNpcRepresent(9, npc);
        GameObject effect = new GameObject("Effect");
        effect.transform.SetParent(npc.transform, false);
        NpcEffectInfo info = new NpcEffectInfo();
        info.m_EffectPlay = effect.AddComponent<EffectPlay>();
        npc.m_NpcEffect = new System.Collections.Generic.Dictionary<int, NpcEffectInfo>();
        npc.m_NpcEffect[300] = info;

        GameObject skillObj = new GameObject("SkillStick");
        EasyJoystick stick = skillObj.AddComponent<EasyJoystick>();
        stick.reservedArea = new Rect(1000, 0, 280, 300);
        skillObj.AddComponent<SkillController>();
        Assert.False(stick.enable);
        EasyTouch.FeedTap(Px(6, -3));               // in the stick's area, but the stick is off
        Assert.Equal("ClickMap 5600 4700 true", Calls());

        m_Cam.transform.rotation = Quaternion.Euler(60, 90, 0);
        SkillController.BindNpcEffect(1, 9, 300, 4, 0.1f);
        SkillController.SetJoyStick(true);
        EasyTouch.FeedTap(Px(1, 0));
        stick.FeedMove(new Vector2(0, 0.2f));
        stick.FeedMove(new Vector2(0, 0.25f));       // inside the first-move dead zone
        Near(new Vector3(2, 0, 3), effect.transform.position);
        stick.FeedMove(new Vector2(0, 0.5f));        // up the stick is +x with the camera turned 90
        Near(new Vector3(4, 0, 3), effect.transform.position);
        Near(new Vector3(5400.5f, 5300.5f, 0), SkillController.GetTargetPos());
        Assert.Equal(16, SkillController.GetJoyStickDir());
        stick.FeedTouchUp();
        Assert.Equal("OnSkillControllerTouchUp", Calls());
        Assert.False(stick.enable);
    }
}
