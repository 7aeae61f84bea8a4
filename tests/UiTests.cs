// Windows: the UI tables, UiManager, WndCom/MainPanel and the table-driven window animations, run as
// Main starts them (host start scene, Lua, UiManager.Init, frames through GameWorld.Update).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class UiTests : EngineTest
{
    // The window scripts' side: every call is written to Log as one line of its arguments.
    const string LuaUi = @"
Log = {}
local function add(...) local t = {} for i = 1, select('#', ...) do t[i] = tostring((select(i, ...))) end Log[#Log + 1] = table.concat(t, ' ') end
Ui = {}
function Ui:InitGame() add('InitGame') end
function Ui:CreateComLua(com, root, name) add('Create', name, root and root.name or 'nil') return { com = com, name = name } end
function Ui:RegisterEvent(com, t) add('Register', t.name) if t.name == 'Dialog' then com:RegisterEvent(0, 'BtnOk') end end
function Ui:OnWndEvent(e, t, name, ...) add('Event', e, t.name, name, ...) end
function Ui:OnDestroyUi(name) add('Destroy', name) end
function Ui:OnAniEnd(t, name) add('AniEnd', t.name, name) end
function Ui:OnAniCommander(t, cmd) add('Cmd', t.name, cmd) end
function Ui:OnScreenClick(t, name) add('ScreenClick', t.name, name) end
function Ui:RegisterRedPoint(id, name) add('RedPoint', id, name) RedPointId = id end
function Ui:UnRegisterRedPoint(name) end
";

    /// <summary>
    /// The start scene's UI root, set by StartUi; the tests look up the dimmer, drag icon and other
    /// fixed children under it.
    /// </summary>
    protected GameObject m_UiRoot;

    public override void Dispose()
    {
        // Clears the Res path that PutTable sets, so later tests read their tables from the usual
        // place again.
        ResourceLoader.szPersistentDataPath = null;
        base.Dispose();
    }

    protected static string LuaLog()
    {
        // Log entries are joined with '|', and the words inside an entry are separated by spaces.
        return (string)LuaManager.m_Lua.DoString("return table.concat(Log, '|')")[0];
    }

    // One frame as Main.Update runs it once started.
    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            // The order is a host frame, then GameWorld.Update, then async callbacks; the tests
            // use this wherever they check animation or freeing of windows.
            Host.Step();
            GameWorld.Update();
            AsyncBaseNP.AsyncBase.Activate();
        }
    }

    protected static GameObject Child(GameObject parent, string szName)
    {
        GameObject go = new GameObject(szName);
        go.transform.parent = parent.transform;
        return go;
    }

    // The Dialog window as the editor's prefab would hold it: panel, MainPanel, a button with a label,
    // a title label and an icon sprite.
    protected static GameObject PutDialogPrefab(string szPath = "UI/Prefabs/Dialog.prefab", Action<GameObject> extra = null)
    {
        // extra can add children before the prefab is registered under szPath; m_Label wires
        // BtnLabel so that Button_SetText can reach it.
        GameObject root = new GameObject("Dialog");
        root.AddComponent<UIPanel>();
        root.AddComponent<MainPanel>();
        GameObject btn = Child(root, "BtnOk");
        btn.AddComponent<UISprite>();
        btn.AddComponent<BoxCollider>();
        btn.AddComponent<UIButton>().m_Label = Child(btn, "BtnLabel").AddComponent<UILabel>();
        Child(root, "Title").AddComponent<UILabel>();
        Child(root, "Icon").AddComponent<UISprite>();
        if (extra != null) extra(root);
        Host.PutResource(szPath, root);
        return root;
    }

    // Main's start-up up to UiManager.Init, on the host's start scene, with the UI statics of earlier
    // tests cleared (the program starts them once).
    protected void StartUi()
    {
        // UiManager keeps its state in static fields, so they are reset before each start.
        ResetStatics();
        Main.m_bQuit = false;
        FtDebug.bNormalVar = false;     // resources come from the engine's Resources (PutResource)
        LuaManager.Init();
        LuaManager.m_Lua.DoString(LuaUi);
        // The object that BuildStartScene returns is destroyed at once, while Program.s_MainObj
        // and its UI root are kept.
        UnityEngine.Object.DestroyImmediate(Program.BuildStartScene());
        m_UiRoot = Program.s_MainObj.GetComponent<Main>().m_UiRoot;
        // GameWorld.Init runs before UiManager.Init, in Main's order.
        GameWorld.Init(m_UiRoot);
        UiManager.Init(m_UiRoot);
    }

    /// <summary>
    /// Resets every static field of UiManager by kind. Any non-null object that is not an array and
    /// has a parameterless Clear is emptied in place; MainPanel and UIPanel references become null,
    /// m_nCurMaxLayer becomes 0, and floats and bools become 0 and false. Other ints, strings and
    /// arrays keep their values.
    /// </summary>
    static void ResetStatics()
    {
        foreach (FieldInfo f in typeof(UiManager).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
        {
            object v = f.GetValue(null);
            MethodInfo clear = v == null || v is Array ? null : f.FieldType.GetMethod("Clear", Type.EmptyTypes);
            if (clear != null) clear.Invoke(v, null);
            else if (f.FieldType == typeof(MainPanel) || f.FieldType == typeof(UIPanel)) f.SetValue(null, null);
            else if (f.FieldType == typeof(int) && !f.IsLiteral && f.Name == "m_nCurMaxLayer") f.SetValue(null, 0);
            else if (f.FieldType == typeof(float)) f.SetValue(null, 0f);
            else if (f.FieldType == typeof(bool)) f.SetValue(null, false);
        }
        // Restores the window limit, because one test sets it to 0.
        UiManager.m_nMaxUiCount = 20;
        // The animation manager's lists are separate statics, so they are cleared here.
        UiAnimationMgr.mRuningAni.Clear();
        UiAnimationMgr.mAnimationList.Clear();
    }

    // Writes a table under <persistent>/Res/, which ResourceLoader.LoadText reads before StreamingAssets.
    protected void PutTable(string szPath, string szText)
    {
        // For example, "Setting/Ui/Load.tab" is written to <temp>/Res/Setting/Ui/Load.tab.
        ResourceLoader.szPersistentDataPath = m_szTempDir + "/Res/";
        string szFull = Path.Combine(m_szTempDir, "Res", szPath);
        Directory.CreateDirectory(Path.GetDirectoryName(szFull));
        File.WriteAllText(szFull, szText);
    }

    protected GameObject OpenDialog(Action<GameObject> extra = null)
    {
        PutDialogPrefab(extra: extra);
        // MountUi only starts the load; the window appears in ms_UiList a few steps later.
        Assert.True(UiManager.MountUi("Dialog"));
        StepUntil(() => UiManager.ms_UiList.ContainsKey("Dialog"));
        return UiManager.ms_UiList["Dialog"];
    }

    [Fact]
    public void UiTables_InitLoadsWindowColourNameAndFlyCharTables()
    {
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // Init runs under de-DE, where ',' is the decimal mark, so the float checks below show
        // that the tables are parsed the same way on such a device.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a comma-decimal device
        try { StartUi(); } finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        UiSetting dialog = UiLoadSetting.m_DicLoadInfo["Dialog"];
        Assert.Equal("UI/Prefabs/Dialog.prefab", dialog.szPath);
        Assert.Equal((int)UiManager.Ui_Layer.LAYER_NORMAL, dialog.nLayer);
        Assert.True(dialog.bBlackBg && dialog.bCloseByGoBackBtn && !dialog.bIsStay);
        Assert.Equal("WndOpen", dialog.szOpenAni);
        Assert.Equal("WndClose", dialog.szCloseAni);
        UiSetting mainUi = UiLoadSetting.m_DicLoadInfo["MainUi"];
        Assert.Equal((int)UiManager.Ui_Layer.LAYER_HOME, mainUi.nLayer);
        Assert.True(mainUi.bIsStay && mainUi.bAutoHideInFight && !mainUi.bBlackBg);

        // Colour parts in the table are 0 to 255 and are divided by 255; 240 becomes 240/255.
        Assert.Equal(new Color(1f, 240f / 255f, 150f / 255f), UiLoadSetting.m_ColorDefine["GoldTop"]);
        Assert.Equal("Outline", UiLoadSetting.m_NameStyle["Normal"].szEffect);
        Assert.Equal(20, UiLoadSetting.m_NameStyle["Normal"].nFontSize);
        Assert.Equal("Normal", UiLoadSetting.m_NameColorSetting[1][0]);
        // The first fly-char "Scale" curve gives 1.2 at time 0.2, and the angle and offset lists
        // are filled from their tables.
        Assert.Equal(1.2f, UiLoadSetting.m_flyCharList[0]["Scale"].Evaluate(0.2f), 3);
        Assert.Equal(new Vector2(0, 0), UiLoadSetting.m_flyCharAngleList[0][0]);
        Assert.Equal(new Vector2(1.2f, 60), UiLoadSetting.m_flyCharOffsetList[0][1]);
    }

    [Fact]
    public void UiTables_UnknownLayerFallsBackToNormal_RepeatedNameKeepsFirst()
    {
        // The layer name "LAYER_NOWHERE" is unknown, and "Pop" appears twice with different paths
        // and layers.
        PutTable("Setting/Ui/Load.tab", "Name\tPath\tLayer\nOdd\tUI/Prefabs/Dialog.prefab\tLAYER_NOWHERE\n"
            + "Pop\tUI/Prefabs/Pop.prefab\tLAYER_POPUP\nPop\tUI/Prefabs/Other.prefab\tLAYER_BG\n");
        StartUi();
        // The unknown layer is stored as 0; when the window opens it is placed on LAYER_NORMAL and
        // an error is logged with that text.
        Assert.Equal(0, UiLoadSetting.m_DicLoadInfo["Odd"].nLayer);
        Assert.Equal("UI/Prefabs/Pop.prefab", UiLoadSetting.m_DicLoadInfo["Pop"].szPath);
        Assert.Equal((int)UiManager.Ui_Layer.LAYER_POPUP, UiLoadSetting.m_DicLoadInfo["Pop"].nLayer);

        PutDialogPrefab();
        UiManager.MountUi("Odd");
        StepUntil(() => UiManager.ms_UiList.ContainsKey("Odd"));
        Assert.Equal((int)UiManager.Ui_Layer.LAYER_NORMAL, UiManager.ms_UiList["Odd"].GetComponent<MainPanel>().m_nLayer);
        Assert.Contains("Odd Layer is invailable!!!", Host.Errors);
        // A name that is not in the table is refused at once.
        Assert.False(UiManager.MountUi("Nothing"));
    }
    [Fact]
    public void WindowManager_InitOpenShowInBandWithDimmer_HideAfterCloseAnimation()
    {
        StartUi();
        // InitGame is the first call Lua sees.
        Assert.StartsWith("InitGame", LuaLog());
        Transform root = m_UiRoot.transform;
        Assert.False(root.FindChild("DragSprite").gameObject.activeSelf);
        Assert.False(root.FindChild("BlackBg").gameObject.activeSelf);
        // The guide dimmer's depth is 69999, below the input-lock panel's 99999.
        Assert.Equal(69999, root.FindChild("GuideBlackBg").GetComponent<UIPanel>().depth);
        Assert.NotNull(root.FindChild("UiView/HeadUiPanel").GetComponent<UIPanel>());

        GameObject dialog = OpenDialog();
        // A mounted window stays hidden under UiView until it is shown; Lua sees Create with a nil
        // root and then Register.
        Assert.False(dialog.activeSelf);
        Assert.Equal("UiView", dialog.transform.parent.name);
        Assert.Contains("Create Dialog nil|Register Dialog", LuaLog());

        // -1, -1 keep the window's position, and true plays its open animation, WndOpen.
        UiManager.ShowUi("Dialog", -1, -1, true);
        Assert.True(dialog.activeSelf);
        // The window's depth is 3 × LAYER_OFFSET, and the dimmer sits just below it at 3 ×
        // LAYER_OFFSET − 1.
        Assert.Equal(3 * UiManager.LAYER_OFFSET, dialog.GetComponent<UIPanel>().depth);
        UIPanel blackBg = root.FindChild("UiView/BlackBg").GetComponent<UIPanel>();
        Assert.True(blackBg.gameObject.activeSelf);
        Assert.Equal(3 * UiManager.LAYER_OFFSET - 1, blackBg.depth);
        Assert.Equal("Dialog", UiManager.GetTopPanelName());
        Frames(2);
        // The open animation scales from below 1: after 2 frames the scale is between 0.8 and 0.9,
        // and after 10 it is 1, with AniEnd sent to Lua.
        Assert.InRange(dialog.transform.localScale.x, 0.8f, 0.9f);
        Frames(8);
        Assert.Equal(1f, dialog.transform.localScale.x, 3);
        Assert.Contains("AniEnd Dialog WndOpen", LuaLog());

        UiManager.HideUi("Dialog", true);
        // The close animation fades the alpha, and the window is hidden only when it ends; the
        // dimmer and the top name go with it.
        Frames(3);
        Assert.True(dialog.activeSelf);
        Assert.InRange(dialog.GetComponent<UIPanel>().alpha, 0.01f, 0.99f);
        Frames(6);
        Assert.False(dialog.activeSelf);
        Assert.Contains("AniEnd Dialog WndClose", LuaLog());
        Assert.False(blackBg.gameObject.activeSelf);
        Assert.Equal("", UiManager.GetTopPanelName());
    }

    [Fact]
    public void WindowManager_FreesHiddenWindows_NeverVisibleOrStay_ShownDuringCloseAnimationStays()
    {
        StartUi();
        // MainUi uses a copy of the Dialog prefab under its own path.
        PutDialogPrefab("UI/Prefabs/MainUi.prefab");
        GameObject dialog = OpenDialog();
        UiManager.MountUi("MainUi");
        StepUntil(() => UiManager.ms_UiList.ContainsKey("MainUi"));
        UiManager.ShowUi("Dialog", -1, -1);
        UiManager.HideUi("Dialog", true);
        UiManager.ShowUi("Dialog", -1, -1);      // again while its close animation runs

        // With the limit at 0, one frame frees nothing: Dialog was shown again during its close
        // animation, and MainUi is a stay window.
        UiManager.m_nMaxUiCount = 0;
        Frames(1);
        Assert.True(dialog != null && dialog.activeSelf);
        Assert.NotNull(UiManager.ms_UiList["MainUi"]);
        Assert.DoesNotContain("Destroy", LuaLog());

        UiManager.HideUi("Dialog");
        // After hiding, the one-second wait lets the next frame free Dialog: it leaves the list,
        // Lua gets Destroy, and the lookups return null.
        System.Threading.Thread.Sleep(1000);
        Frames(1);
        Assert.False(UiManager.ms_UiList.ContainsKey("Dialog"));
        Assert.Contains("Destroy Dialog", LuaLog());
        Assert.DoesNotContain("Destroy MainUi", LuaLog());
        Assert.Null(UiManager.GetUiGameObject("Dialog"));
        Assert.Null(UiManager.GetWidgetByName("Dialog"));
        Host.Step();
        // The object itself is gone only after the following host step.
        Assert.True(dialog == null);
    }

    [Fact]
    public void WindowManager_DestroyVisibleOrReshownDimmed_ReleasesDimmerTopAndBackPress()
    {
        StartUi();
        // Logs each back press with its two arguments.
        LuaManager.m_Lua.DoString("Operation = {} function Operation:OnTouchReturn(a, b) Log[#Log + 1] = 'Return ' .. tostring(a) .. ' ' .. tostring(b) end");
        GameObject dialog = OpenDialog();
        UiManager.ShowUi("Dialog", 10, 20);
        UiManager.ShowUi("Dialog", -1, -1);      // shown twice, hidden once: the dimmer goes
        // The first ShowUi call sets the position, and the second, with -1, -1, leaves it
        // unchanged.
        Assert.Equal(new Vector3(10, 20, 0), dialog.transform.localPosition);
        // A back press with Dialog on top passes "Dialog" and true.
        UiManager.OnEscape();
        UiManager.HideUi("Dialog");
        Transform bg = m_UiRoot.transform.FindChild("UiView/BlackBg");
        Assert.False(bg.gameObject.activeSelf);

        UiManager.ShowUi("Dialog", -1, -1);
        Assert.True(bg.gameObject.activeSelf);
        // Destroying a visible, dimmed window turns the dimmer off and clears the top; a back
        // press then passes nil and nil, and a second destroy returns false.
        Assert.True(UiManager.DestroyUi("Dialog"));
        Assert.False(bg.gameObject.activeSelf);
        Assert.Equal("", UiManager.GetTopPanelName());
        UiManager.OnEscape();
        Assert.EndsWith("Return Dialog true|Destroy Dialog|Return nil nil", LuaLog());
        Assert.False(UiManager.DestroyUi("Dialog"));
    }
    protected static UIAtlas PutAtlas(string szPath)
    {
        // The atlas object is named after the file, without the extension.
        GameObject go = new GameObject(Path.GetFileNameWithoutExtension(szPath));
        UIAtlas atlas = go.AddComponent<UIAtlas>();
        Host.PutResource(szPath, go);
        return atlas;
    }

    [Fact]
    public void WindowManager_InputLockGuideFocusDragIconAndScreenClickNotice()
    {
        StartUi();
        MainPanel dialog = OpenDialog().GetComponent<MainPanel>();
        UiManager.ShowUi("Dialog", -1, -1);
        Transform root = m_UiRoot.transform;

        UiManager.SetForbiddenOperation(true);
        Assert.True(UiManager.m_bForbidenOperation);
        Assert.True(root.FindChild("ForbiddenOperation").gameObject.activeSelf);
        // The input-lock panel sits above everything, at depth 99999.
        Assert.Equal(99999, root.FindChild("ForbiddenOperation").GetComponent<UIPanel>().depth);
        UiManager.SetForbiddenOperation(false);
        Assert.False(root.FindChild("ForbiddenOperation").gameObject.activeSelf);

        // An unknown child name is refused.
        Assert.False(UiManager.LockWndToGuideLayer(dialog, "Nope", true, true));
        // BtnOk gets its own UIPanel at 7 × LAYER_OFFSET, the guide dimmer is shown, and scroll
        // views are blocked.
        Assert.True(UiManager.LockWndToGuideLayer(dialog, "BtnOk", true, false));
        Transform btn = dialog.FindChildTransform("BtnOk");
        Assert.Equal(7 * UiManager.LAYER_OFFSET, btn.GetComponent<UIPanel>().depth);
        Assert.True(root.FindChild("GuideBlackBg").gameObject.activeSelf && UiManager.m_bForbidScrollView);
        // "Main" names the window root, which already has a panel of its own.
        Assert.False(UiManager.LockWndToGuideLayer(dialog, "Main", false, false));   // has its own panel
        // Moving the lock to Icon removes BtnOk's added panel, but only after the next step.
        Assert.True(UiManager.LockWndToGuideLayer(dialog, "Icon", false, false));     // releases BtnOk
        Host.Step();
        Assert.Null(btn.GetComponent<UIPanel>());
        Assert.False(root.FindChild("GuideBlackBg").gameObject.activeSelf);
        UiManager.ReleaseWndFromGuideLayer();
        Assert.False(UiManager.m_bForbidScrollView);

        UIAtlas atlas = PutAtlas("UI/Atlas/Items.prefab");
        // One frame lets the atlas prefab be found before dragging starts.
        Frames(1);
        dialog.StartDrag("UI/Atlas/Items.prefab", "sword");
        UISprite drag = root.FindChild("DragSprite").GetComponent<UISprite>();
        Assert.True(drag.gameObject.activeSelf);
        // The sprite is set only after the atlas has loaded.
        StepUntil(() => drag.spriteName == "sword");
        Assert.Equal(atlas, drag.atlas);
        dialog.OnWndDragEnd(dialog.gameObject);
        Assert.False(drag.gameObject.activeSelf);
        // The end of the drag reaches Lua as event 3 with the name Main.
        Assert.EndsWith("Event 3 Dialog Main", LuaLog());

        Input.mousePosition = new Vector3(-100, -100, 0);   // off the screen: no hit
        // With notify off, a touch off the screen is not over the UI; with notify on and true it
        // counts as over the UI, and Lua is told with an empty name.
        Assert.False(UiManager.IsTouchOverUI(true));
        dialog.m_bScreenClickNotify = true;
        Assert.True(UiManager.IsTouchOverUI(true));
        Assert.False(UiManager.IsTouchOverUI(false));
        Assert.EndsWith("ScreenClick Dialog ", LuaLog());
    }
    // A real press, drag and release through the start scene's UI camera (1280 x 720, 720 UI units high).
    [Fact]
    public void UiCamera_ClickAndDragOnAButton_ReachLuaInUiPoints_IconUnderTheFinger()
    {
        StartUi();
        MainPanel dialog = OpenDialog(root =>
        {
            Transform btn = root.transform.Find("BtnOk");
            // The button is put on the UI layer so the UI camera's ray can hit it.
            btn.gameObject.layer = LayerMask.NameToLayer("UI");
            btn.localPosition = new Vector3(110, 70, 0);
            btn.GetComponent<BoxCollider>().size = new Vector3(40, 40, 1);
        }).GetComponent<MainPanel>();
        UiManager.ShowUi("Dialog", -1, -1);
        dialog.GetComponent<WndCom>().RegisterEvent((int)UI_EVENT.emON_DRAG, "BtnOk");
        PutAtlas("UI/Atlas/Items.prefab");
        dialog.StartDrag("UI/Atlas/Items.prefab", "sword");

        // With 720 units over 720 pixels, a unit is a pixel and the centre is (640, 360), so
        // (750.5, 430.5) maps to (110.5, 70.5), inside the 40 × 40 box around (110, 70).
        Input.mousePosition = new Vector3(750.5f, 430.5f, 0);     // a touch inside UI point (110, 70)
        Assert.True(UiManager.IsTouchOverUI(false));
        Input.SetMouseButton(0, true);
        Frames(1);
        Input.SetMouseButton(0, false);
        // Press and release in separate frames make a click, reported as event 0 with the point
        // 110 70.
        Frames(1);
        Assert.EndsWith("Event 0 Dialog BtnOk 110 70", LuaLog());

        Input.SetMouseButton(0, true);
        Frames(1);
        // Dragging to (960, 540): the drag icon follows the finger, and projecting it back gives
        // the same screen point.
        Input.mousePosition = new Vector3(960, 540, 0);
        Frames(1);
        Transform drag = m_UiRoot.transform.FindChild("DragSprite");
        Vector3 vScreen = CameraMgr.GetUiCamera().WorldToScreenPoint(drag.position);
        Assert.Equal(960f, vScreen.x, 2);
        Assert.Equal(540f, vScreen.y, 2);
        Input.SetMouseButton(0, false);
        Frames(1);
        // After the release at (960, 540), the UI point (320, 180) lies outside the button.
        Assert.False(UiManager.IsTouchOverUI(false));
    }

    [Fact]
    public void Services_NotificationsThroughJava_DeviceInfo_RedDots()
    {
        StartUi();
        // Answers only the two device queries; every other Java call gets null.
        AndroidJavaObject.Responder = call => call.Member == "GetEquipId" ? "EQ-1" : call.Member == "getNumberOfCPUCores" ? (object)8 : null;
        Assert.Equal("EQ-1", UiManager.GetEquipId());
        Assert.Equal(8, UiManager.GetCPUCores());

        // One hour ahead, with seconds dropped by passing hour and minute, so the delay is between
        // 59 and 60 minutes in ms; 86400000 ms repeats the notification daily.
        DateTime at = DateTime.Now.AddHours(1);
        UiManager.NotificationMessage("Hi", at.Hour, at.Minute, true, 7);
        UiManager.CleanNotification(7);
        AndroidJavaCall set = AndroidJavaObject.Calls.Find(c => c.Member == "SetRepeatingNotification");
        Assert.Equal(new object[] { 7, "", "Hi", "Hi", 86400000L, "", "app_icon" },
            new object[] { set.Args[0], set.Args[2], set.Args[3], set.Args[4], set.Args[5], set.Args[9], set.Args[10] });
        Assert.InRange((long)set.Args[1], 3540000L, 3600000L);
        // CleanNotification passes only the id.
        Assert.Equal(new object[] { 7 }, AndroidJavaObject.Calls.Find(c => c.Member == "CancelNotification").Args);
        UiManager.NotificationMessage("Gone", 0, 0, false, 8);     // a one-off whose time passed today
        Assert.DoesNotContain(AndroidJavaObject.Calls, c => c.Member == "SetNotification");

        MainPanel dialog = OpenDialog().GetComponent<MainPanel>();
        dialog.RegisterRedPoint("Icon", "Bag");
        // Lua numbers come back as double.
        int nId = (int)(double)LuaManager.m_Lua["RedPointId"];
        Assert.EndsWith("RedPoint " + nId + " Bag", LuaLog());
        GameObject icon = dialog.FindChildTransform("Icon").gameObject;
        // The red point switches the Icon object on and off.
        UiManager.SetRedPointActive(nId, false);
        Assert.False(icon.activeSelf);
        UiManager.SetRedPointActive(nId, true);
        Assert.True(icon.activeSelf);
    }
    [Fact]
    public void Services_HttpReportToLocalServer_WebImageDownloadedThenFromCache()
    {
        StartUi();
        Host.PersistentDataPath = m_szTempDir;
        // A 2 × 1 image with red at (1, 0), encoded as PNG.
        Texture2D img = new Texture2D(2, 1);
        img.SetPixel(1, 0, Color.red);
        byte[] png = img.EncodeToPNG();
        // Binding to port 0 picks a free port, which is released for HttpListener.
        System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int nPort = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string szBase = "http://127.0.0.1:" + nPort + "/";
        List<string> posts = new List<string>();
        System.Net.HttpListener server = new System.Net.HttpListener();
        server.Prefixes.Add(szBase);
        server.Start();
        // A POST is stored as its content type and body; any other request gets the PNG.
        System.Threading.Tasks.Task.Run(() =>
        {
            while (server.IsListening)
            {
                System.Net.HttpListenerContext ctx;
                try { ctx = server.GetContext(); } catch (Exception) { return; }
                if (ctx.Request.HttpMethod == "POST")
                    lock (posts) posts.Add(ctx.Request.ContentType + " " + new StreamReader(ctx.Request.InputStream).ReadToEnd());
                else
                    ctx.Response.OutputStream.Write(png, 0, png.Length);
                ctx.Response.Close();
            }
        });
        try
        {
            FtDebug.szReportDataUrl = szBase + "report";   // as debug.ini's ReportDataUrl sets it
            // Non-ASCII text is expected to arrive unchanged, with the type text/json.
            UiManager.PostWebRequest("{\"msg\":\"é✓\"}");
            UITexture tex = new GameObject("Tex").AddComponent<UITexture>();
            UiManager.LoadWebTexture(szBase + "a.png", tex, false);
            StepUntil(() => { lock (posts) return posts.Count == 1 && tex.mainTexture != null; }, 3000);   // first connection can be slow
            Assert.Equal("text/json {\"msg\":\"é✓\"}", posts[0]);
            Assert.Equal(Color.red, ((Texture2D)tex.mainTexture).GetPixel(1, 0));
        }
        finally
        {
            // Closing the listener makes GetContext throw, which ends the serving task; the report
            // URL is cleared for later tests.
            server.Close();
            FtDebug.szReportDataUrl = string.Empty;
        }
        // With the server gone, b.png still ends with some texture set, but only a.png's file is
        // in ImgCache.
        UITexture failed = new GameObject("Tex3").AddComponent<UITexture>();
        UiManager.LoadWebTexture(szBase + "b.png", failed, false);    // the server is gone: nothing cached
        StepUntil(() => failed.mainTexture != null);
        Assert.Single(Directory.GetFiles(Path.Combine(m_szTempDir, "ImgCache")));
        UITexture cached = new GameObject("Tex2").AddComponent<UITexture>();
        // a.png is then read from the cache while the server is closed.
        UiManager.LoadWebTexture(szBase + "a.png", cached, false);
        StepUntil(() => cached.mainTexture != null);
        Assert.Equal(Color.red, ((Texture2D)cached.mainTexture).GetPixel(1, 0));
    }
    [Fact]
    public void WndCom_RegistersChildrenByName_NestedComOwnsItsChildren_EventsToLua()
    {
        StartUi();
        MainPanel dialog = OpenDialog(prefab =>
        {
            GameObject sub = Child(prefab, "Sub");
            sub.AddComponent<WndCom>();
            Child(sub, "SubLabel").AddComponent<UILabel>();
            // VersionCtrl marks "Other" as not for this version.
            Child(prefab, "Other").AddComponent<VersionCtrl>();      // not for this version: hidden, unregistered
        }).GetComponent<MainPanel>();

        // Sub is created with Dialog as its root and is registered before Dialog.
        Assert.Contains("Create Dialog nil|Create Sub Dialog|Register Sub|Register Dialog", LuaLog());
        Assert.NotNull(dialog.FindChildTransform("BtnLabel"));
        Assert.Equal(dialog.transform, dialog.FindChildTransform("Main"));
        Assert.NotNull(dialog.FindChildTransform("Sub"));
        // SubLabel is found only through Sub's own WndCom.
        Assert.Null(dialog.FindChildTransform("SubLabel"));
        Assert.NotNull(dialog.transform.FindChild("Sub").GetComponent<WndCom>().FindChildTransform("SubLabel"));
        Assert.Null(dialog.FindChildTransform("Other"));
        Assert.False(dialog.transform.FindChild("Other").gameObject.activeSelf);

        UiManager.ShowUi("Dialog", -1, -1);
        // Lua's RegisterEvent already registered click event 0 on BtnOk for Dialog.
        dialog.RegisterEvent((int)UI_EVENT.emON_PRESS, "Title");
        dialog.RegisterEvent((int)UI_EVENT.emON_CLICK, "Nope");
        UICamera.Notify(dialog.FindChildTransform("BtnOk").gameObject, "OnClick", null);
        UICamera.Notify(dialog.FindChildTransform("Title").gameObject, "OnPress", true);
        // A click sent through Notify reports 0 0, and the press reports true followed by an empty
        // trailing field.
        Assert.Contains("|Event 0 Dialog BtnOk 0 0|Event 6 Dialog Title true ", LuaLog());
        Assert.Contains(Host.Errors, e => e.StartsWith("RegisterEvent Failed!") && e.EndsWith("Nope"));
    }

    [Fact]
    public void WndCom_LuaFacingMethods_LabelsButtonsSpritesTweensPreviewScrollList_UnknownNameLogged()
    {
        StartUi();
        GameObject cell = new GameObject("Cell");
        // Each list row is 60 high.
        cell.AddComponent<UIWidget>().height = 60;
        Host.PutResource("UI/Prefabs/Cell.prefab", cell);
        MainPanel dialog = OpenDialog(prefab =>
        {
            Child(prefab, "Preview").AddComponent<UITexture>();
            GameObject list = Child(prefab, "List");
            // The list clips to 200 × 150.
            list.AddComponent<UIPanel>().baseClipRegion = new Vector4(0, 0, 200, 150);
            list.AddComponent<CustomScrollView>();
            list.AddComponent<WndCom>();
            GameObject grid = Child(list, "Grid");
            grid.AddComponent<WndCom>();
            grid.AddComponent<CustomGrid>().WndContPrefab = cell.AddComponent<WndCom>();
        }).GetComponent<MainPanel>();
        UiManager.ShowUi("Dialog", -1, -1);
        // Log files go to <temp>/Log for the error check below.
        CoreInterface.CoreDll.LogOpenExt(m_szTempDir, false);

        dialog.Label_SetText("Title", "Hello");
        Assert.Equal("Hello", dialog.Label_GetText("Title"));
        // A gradient named "Gold" uses the colour table's "GoldBottom" entry for the bottom.
        dialog.Label_SetGradientColor("Title", "Gold");
        Assert.Equal(UiLoadSetting.m_ColorDefine["GoldBottom"], dialog.FindChildTransform("Title").GetComponent<UILabel>().gradientBottom);
        // The button's text goes to its m_Label, BtnLabel.
        dialog.Button_SetText("BtnOk", "OK");
        Assert.Equal("OK", dialog.Label_GetText("BtnLabel"));
        dialog.Label_SetText("Nope", "x");
        Assert.Contains("Label_SetText ERR ?? ChildWnd is null !! Nope", File.ReadAllText(Directory.GetFiles(Path.Combine(m_szTempDir, "Log"))[0]));

        // Sprites: the newest atlas request wins even when an older one finishes later.
        UIAtlas atlasA = PutAtlas("UI/Atlas/A.prefab"), atlasB = PutAtlas("UI/Atlas/B.prefab");
        UISprite icon = dialog.FindChildTransform("Icon").GetComponent<UISprite>();
        dialog.Sprite_SetSprite("Icon", "b0", "UI/Atlas/B.prefab");
        StepUntil(() => icon.atlas == atlasB);
        dialog.Sprite_SetSprite("Icon", "a1", "UI/Atlas/A.prefab");
        dialog.Sprite_SetSprite("Icon", "b1", "UI/Atlas/B.prefab");     // cached: done before A
        Frames(10);
        Assert.Equal(atlasB, icon.atlas);
        Assert.Equal("b1", icon.spriteName);
        // Graying the sprite marks its atlas as gray.
        dialog.Sprite_SetSpriteGray("Icon", "b1");
        Assert.True(icon.atlas.isGray);

        // Moves Icon to (100, 50) over 0.2 s; 10 frames are enough for it to arrive.
        dialog.Tween_Run("Icon", 100, 50, 0.2f);
        Frames(10);
        Assert.Equal(new Vector3(100, 50, 0), dialog.GetPosition("Icon"));

        dialog.NpcViewSetTextureToCamera("Preview");
        Assert.Equal(NpcViewMgr.m_RT, dialog.FindChildTransform("Preview").GetComponent<UITexture>().mainTexture);

        WndCom listCom = dialog.FindChildTransform("List").GetComponent<WndCom>();
        // Lua gives the list an fnSetItem callback that records each item's name and index.
        LuaManager.m_Lua.DoString("Rows = {} function Ui:OnList(t) t.fnSetItem = function(item, i) Rows[#Rows + 1] = item.name .. '=' .. i end end");
        LuaManager.Call("Ui:OnList", listCom.GetScript());
        dialog.InitScrollView("List");
        // Two items come out as Item0 and Item1, with 1-based indexes.
        listCom.UpdateScrollView(2);
        Assert.Equal("Item0=1,Item1=2", (string)LuaManager.m_Lua.DoString("return table.concat(Rows, ',')")[0]);
    }
    [Fact]
    public void WndCom_TweensReplayFromStart_RotationFromLocal_SameEffectShownAgain()
    {
        StartUi();
        // Effect 5 is Hit.prefab, with no low-resolution path.
        PutTable("Setting/EffectRes.tab", "ResID\tResFilePath\tLowResFilePath\n5\tEffect/Prefabs/Hit.prefab\t\n");
        RepresentSetting.LoadEffectRes();
        MainPanel dialog = OpenDialog().GetComponent<MainPanel>();
        UiManager.ShowUi("Dialog", -1, -1);

        dialog.Tween_RunScale("Icon", 0, 0, 2, 2, 0.2f);
        Frames(10);
        Assert.Equal(2f, dialog.GetScale("Icon").x, 3);
        // A second run starts again from 0 instead of staying at 2.
        dialog.Tween_RunScale("Icon", 0, 0, 2, 2, 0.2f);
        Frames(2);
        Assert.InRange(dialog.GetScale("Icon").x, 0.1f, 1.9f);

        // The window root is turned by 90°, yet Icon's own z angle goes from 0 to 45, so the tween
        // works on local rotation.
        dialog.ChangeRotate("Main", 90f);
        dialog.Tween_Rotate("Icon", 45f, 0.3f);
        Assert.Equal(0f, dialog.GetRotate("Icon").eulerAngles.z, 2);
        Frames(12);
        Assert.Equal(45f, dialog.GetRotate("Icon").eulerAngles.z, 2);

        Transform icon = dialog.FindChildTransform("Icon");
        dialog.ShowEffect("Icon", 5, 1);
        // The effect is put under Icon as "Effect5".
        StepUntil(() => icon.childCount == 1 && icon.GetChild(0).name == "Effect5");
        GameObject effect = icon.GetChild(0).gameObject;
        Frames(10);     // a looping effect replays when it ends
        Assert.True(effect != null && effect.activeSelf);
        dialog.HideEffect("Icon");
        Assert.False(effect.activeSelf);
        // Showing the effect again reuses the same object instead of adding a second child.
        dialog.ShowEffect("Icon", 5, 1);
        Assert.True(effect.activeSelf);
        Assert.Equal(1, icon.childCount);

        LuaManager.m_Lua.DoString("Ends = 0 function OnEnd() Ends = Ends + 1 end");
        dialog.FindChildTransform("Title").gameObject.AddComponent<TweenProgressBar>();
        // Two loops with two tweens each give four ends, one callback each.
        for (int i = 0; i < 2; i++)
        {
            dialog.Tween_FillAmountPlayWhithCallback("Icon", 0, 1, 0.1f, LuaManager.m_Lua.GetFunction("OnEnd"));
            dialog.Tween_ProgressBarWhithCallback("Title", 0, 1, 0.1f, LuaManager.m_Lua.GetFunction("OnEnd"));
            Frames(6);
        }
        Assert.Equal(4.0, (double)LuaManager.m_Lua["Ends"]);     // each end calls its own callback once
    }

    [Fact]
    public void WindowAnimation_RowsInterpolateOverTheirFrames_ParamsFromCaller_CommanderEndAndStop()
    {
        StartUi();
        // Rows give the type, start and end frames, target and two values. "@1" and "@2" take
        // PlayUiAnimation's extra arguments, and "null" starts from the current value. Commander
        // fires "done" on frame 45.
        PutTable("Setting/Ui/Animation/Test.tab", "Type\tStartFrame\tEndFrame\tTarget\tValue1\tValue2\n"
            + "Move\t0\t45\t@1\t{0,0,0}\t@2\nScalc\t0\t45\tIcon\tnull\t{3,3,1}\nRotation\t0\t45\tIcon\t{0,0,0}\t{0,0,90}\n"
            + "Fill\t0\t45\tIcon\t{0,0,0}\t{1,0,0}\nAlpha\t0\t45\tTitle\t1\t0\nAnchorMove\t0\t45\tTitle\t{0,0,0}\t{10,20,0}\n"
            + "Commander\t45\t45\tMain\tdone\t\n");
        MainPanel dialog = OpenDialog(prefab => prefab.transform.FindChild("Title").gameObject.AddComponent<UIAnchor>()).GetComponent<MainPanel>();
        UiManager.ShowUi("Dialog", -1, -1);
        Transform icon = dialog.FindChildTransform("Icon"), title = dialog.FindChildTransform("Title");

        string szId = dialog.PlayUiAnimation("Test", false, false, "Icon", "{90,0,0}");
        // The id joins the animation, window and arguments with '_'.
        Assert.Equal("Test_Dialog_Icon_{90,0,0}", szId);
        // The same id while it is still running is refused.
        Assert.Null(dialog.PlayUiAnimation("Test", false, false, "Icon", "{90,0,0}"));
        Frames(15);     // 0.5 s of 1 s (45 frames at 45 a second)
        // At the halfway point each row is half done: a move from 0 to 90 gives 45, a scale from 1
        // to 3 gives 2, and the rotation, fill, alpha and anchor give 45°, 0.5, 0.5 and y 10.
        Assert.Equal(45f, icon.localPosition.x, 1);
        Assert.Equal(2f, icon.localScale.x, 1);
        Assert.Equal(45f, icon.localRotation.eulerAngles.z, 1);
        Assert.Equal(0.5f, icon.GetComponent<UISprite>().fillAmount, 1);
        Assert.Equal(0.5f, title.GetComponent<UILabel>().alpha, 1);
        Assert.Equal(10f, title.GetComponent<UIAnchor>().pixelOffset.y, 1);
        Assert.DoesNotContain("Cmd", LuaLog());
        Frames(16);
        Assert.Equal(new Vector3(90, 0, 0), icon.localPosition);
        Assert.Equal(0f, title.GetComponent<UILabel>().alpha);
        // At the end the command goes to Lua before AniEnd.
        Assert.EndsWith("Cmd Dialog done|AniEnd Dialog Test", LuaLog());
        Assert.False(UiAnimationMgr.IsAnimationPlaying(szId));

        // With the loop flag set, the animation is still playing after 40 frames.
        szId = dialog.PlayUiAnimation("Test", false, true, "Icon", "{0,0,0}");
        Frames(40);
        Assert.True(UiAnimationMgr.IsAnimationPlaying(szId));    // looping
        dialog.StopUiAnimation(szId);
        Frames(5);
        Assert.False(UiAnimationMgr.IsAnimationPlaying(szId));
        Assert.EndsWith("AniEnd Dialog Test|Cmd Dialog done", LuaLog());   // the loop's command once, no end
    }

    [Fact]
    public void WindowAnimation_ZeroLengthRowLandsOnEnd_UnknownTypeLoggedAndSkipped_MissingTableNull()
    {
        StartUi();
        CoreInterface.CoreDll.LogOpenExt(m_szTempDir, false);
        // A zero-length move at frame 0, an unknown "Wobble" row, a zero-length alpha at frame 9,
        // and "@3" with no third argument given.
        PutTable("Setting/Ui/Animation/Edge.tab", "Type\tStartFrame\tEndFrame\tTarget\tValue1\tValue2\n"
            + "Move\t0\t0\tIcon\tnull\t{5,6,0}\nWobble\t0\t9\tIcon\t1\t2\nAlpha\t9\t9\tTitle\t1\t0.25\nMove\t0\t9\t@3\t{0,0,0}\t{1,1,1}\n");
        MainPanel dialog = OpenDialog().GetComponent<MainPanel>();
        UiManager.ShowUi("Dialog", -1, -1);

        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a comma-decimal device
        // The table is parsed under de-DE, and 0.25 must still be read as a quarter.
        try { Assert.NotNull(dialog.PlayUiAnimation("Edge", false, false)); } finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        // A zero-length row at frame 0 lands on its end value as soon as the animation starts.
        Assert.Equal(new Vector3(5, 6, 0), dialog.GetPosition("Icon"));
        Frames(8);
        Assert.Equal(0.25f, dialog.FindChildTransform("Title").GetComponent<UILabel>().alpha);
        string szLog = File.ReadAllText(Directory.GetFiles(Path.Combine(m_szTempDir, "Log"))[0]);
        Assert.Contains("Undefine Ui Animation Type!!! Wobble", szLog);
        // A missing table returns null and is logged.
        Assert.Null(dialog.PlayUiAnimation("Missing", false, false));
        Assert.Contains("Missing Animation Load Failed!!", File.ReadAllText(Directory.GetFiles(Path.Combine(m_szTempDir, "Log"))[0]));
    }
}
