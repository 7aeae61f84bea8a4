// Widgets: chat label, recycling list, rolling number, progress bar, cooldown, red points, help.
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using LuaInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// Exercises the UI widgets end to end through WndCom windows and a Lua state whose Ui stubs append
/// strings to a global log: chat labels with emoticons and clickable links, a recycling scroll
/// list, rolling digit counters, a levelled progress bar, cooldown sprites, red points and help
/// buttons. Each test builds GameObjects in code, registers any prefabs with Host.PutResource, and
/// wraps them in a window with MakeWindow, so WndCom.Init runs after the children are attached. It
/// then drives frames with Host.Step and reads results back from the components and from LuaLog.
/// The helpers reset static state such as UIMixLabel's resource fields and
/// UiManager.m_bForbidScrollView before use, because static fields outlive a single test.
/// </summary>
public class WidgetTests : EngineTest
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this setup runs before each one. The Ui stubs
    /// only record calls, which lets tests compare the exact order of registrations,
    /// unregistrations and help clicks.
    /// </summary>
    public WidgetTests()
    {
        Main.m_bQuit = false;
        LuaManager.Init();
        // Each WndCom gets a table named after it; calls are recorded in "log".
        LuaManager.m_Lua.DoString(@"log = {}
            Ui = {}
            function Ui:CreateComLua(com, root, name) return { name = name, root = root } end
            function Ui:RegisterEvent(com, tb) end
            function Ui:RegisterRedPoint(id, name) table.insert(log, 'reg ' .. name .. ' ' .. id) end
            function Ui:UnRegisterRedPoint(name) table.insert(log, 'unreg ' .. name) end
            function Ui:OnHelpClicked(key) table.insert(log, 'help ' .. key) end");
    }

    /// <summary>
    /// Reads the Lua array log from index 1 upward and stops at the first nil, so an empty log
    /// yields an empty list. Keys are boxed as double so they match Lua's number keys.
    /// </summary>
    protected static List<string> LuaLog()
    {
        List<string> list = new List<string>();
        LuaTable log = LuaManager.m_Lua.GetTable("log");
        for (int i = 1; log[(object)(double)i] != null; i++)
            list.Add((string)log[(object)(double)i]);
        return list;
    }

    // A window with the given children, initialised as UiManager does (Lua table per WndCom).
    protected static WndCom MakeWindow(string szName, params GameObject[] children)
    {
        // Children are attached before the WndCom is added and Init runs, so they are already in
        // place when the window sets itself up.
        GameObject go = new GameObject(szName);
        foreach (GameObject child in children)
            child.transform.parent = go.transform;
        WndCom wnd = go.AddComponent<WndCom>();
        wnd.Init(szName, null);
        return wnd;
    }

    // ---------------------------------------------------------------- chat label

    static void PrepareChatRes()
    {
        // Clears UIMixLabel's private static resource fields and the loader's caches and task
        // lists. Each test therefore loads the chat resources again instead of reusing ones from
        // an earlier test.
        foreach (string f in new[] { "s_emotionInfo", "s_emotionPrefab", "s_chatLinkPrefab", "s_emotionAtlas" })
            typeof(UIMixLabel).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ResCache.CacheResource.s_dicCacheResource.Clear();
        FtDebug.bNormalVar = false;                     // loose resources, not the packed bundles
        ResourceLoader.s_RuningTask.Clear();
        ResourceLoader.s_lstLoadResAsync.Clear();

        // Emoticon prefab: a root holding a TextureEmotion child with a sprite and a sprite
        // animation, which the test later finds by that name.
        GameObject emotion = new GameObject("Emotion");
        GameObject pic = new GameObject("TextureEmotion");
        pic.transform.parent = emotion.transform;
        pic.AddComponent<UISprite>();
        pic.AddComponent<UISpriteAnimation>();
        Host.PutResource("UI/Prefabs/Chat/Emotion.prefab", emotion);
        // The link prefab carries a collider and a UIClick so each link piece can receive OnClick.
        GameObject link = new GameObject("ChatLink");
        link.AddComponent<BoxCollider>();
        link.AddComponent<UIClick>();
        Host.PutResource("UI/Prefabs/Chat/ChatLink.prefab", link);
        // The atlas has one sprite, 1-1, 24 px square; it is what makes #1 a known emoticon 24 px
        // wide with the animation prefix 1-.
        GameObject atlas = new GameObject("Emotion");
        atlas.AddComponent<UIAtlas>().spriteList = new List<UISpriteData> { new UISpriteData("1-1", 24, 24) };
        Host.PutResource("UI/Atlas/Emotion/Emotion.prefab", atlas);

        // LoadRes starts the loads; stepping until no task runs lets them finish before any text
        // is set.
        UIMixLabel.LoadRes();
        StepUntil(() => ResourceLoader.s_RuningTask.Count == 0);
    }

    /// <summary>
    /// ResizeHeight keeps the width fixed, so text wraps at nWidth and the label grows downward.
    /// The WndCom on the label is what the window finds under the name Text and what holds the
    /// click handler.
    /// </summary>
    static UILabel MakeChatLabel(int nWidth)
    {
        GameObject go = new GameObject("Text");
        UILabel label = go.AddComponent<UILabel>();
        label.overflowMethod = UILabel.Overflow.ResizeHeight;
        label.width = nWidth;
        go.AddComponent<UIMixLabel>();
        go.AddComponent<WndCom>();
        return label;
    }

    [Fact]
    public void ChatLabel_PlacesEmoticonWrapsLinesAndClickCallsLuaWithLinkNumber()
    {
        PrepareChatRes();
        UILabel label = MakeChatLabel(120);     // 15 characters of 8 px
        WndCom wnd = MakeWindow("Chat", label.gameObject);
        WndCom text = label.GetComponent<WndCom>();
        // The handler logs the table's name, which the CreateComLua stub set to Text, followed by
        // the link number.
        LuaManager.m_Lua.DoString("function OnLink(tb, id) table.insert(log, tb.name .. ' ' .. id) end");
        text.OnTouchEvent = LuaManager.m_Lua.GetFunction("OnLink");

        wnd.Label_SetText("Text", "Hi #1 <ab> x <cd>");

        // "#1" becomes three spaces (24 px); the line breaks where the label wraps.
        Assert.Equal("Hi     <ab> x <\ncd>", label.text);
        // The placed widgets live under a UIWidget child of the label: one emoticon holder, one
        // piece for link 1 and two for link 2, which is split across lines.
        Transform container = label.transform.Find("UIWidget");
        List<Transform> children = new List<Transform>();
        foreach (Transform t in container) children.Add(t);
        Assert.Equal(4, children.Count);

        // 'Hi ' is 3 characters, so the emoticon starts at 3 x 8 = 24 px.
        Transform pic = children[0].Find("TextureEmotion");
        Assert.Equal(new Vector3(24, 0, 0), children[0].localPosition);
        UISprite sprite = pic.GetComponent<UISprite>();
        Assert.Equal("1", sprite.spriteName);
        Assert.Equal("Emotion", sprite.atlas.name);
        Assert.Equal(24, sprite.width);
        Assert.Equal("1-", pic.GetComponent<UISpriteAnimation>().namePrefix);

        // Link 1 on line 0; link 2 runs from the end of line 0 into line 1.
        BoxCollider box = children[1].GetComponent<BoxCollider>();
        Assert.Equal(new Vector3(72, -8, 0), children[1].localPosition);
        Assert.Equal(new Vector3(32, 16, 0), box.size);
        Assert.Equal(new Vector3(116, -8, 0), children[2].localPosition);
        Assert.Equal(new Vector3(12, -24, 0), children[3].localPosition);

        // Clicking the first piece of link 1 and the second piece of link 2 reports numbers 1 and
        // 2, so both pieces of a split link keep one number.
        UICamera.Notify(children[1].gameObject, "OnClick", null);
        UICamera.Notify(children[3].gameObject, "OnClick", null);
        Assert.Equal(new List<string> { "Text 1", "Text 2" }, LuaLog());
    }

    [Fact]
    public void ChatLabel_EmoticonWiderThanLabel_DoesNotHang_UnknownIdStaysText_NoHandlerNoLinks()
    {
        PrepareChatRes();
        // At 16 px the label is narrower than the 24 px emoticon, so the emoticon can never fit a
        // line. The call runs on a task with a 5 s limit, so a loop that never ends fails the test
        // instead of stalling it; the emoticon is still placed once.
        UILabel narrow = MakeChatLabel(16);
        UIMixLabel mix = narrow.GetComponent<UIMixLabel>();
        Assert.True(Task.Run(() => mix.SetEmotionText("#1")).Wait(5000), "SetEmotionText hangs");
        Assert.Single(narrow.transform.Find("UIWidget"));

        UILabel label = MakeChatLabel(400);
        // #9 has no sprite in the atlas and stays literal text, and with no OnTouchEvent on this
        // label, <b> yields no link pieces either.
        label.GetComponent<UIMixLabel>().SetEmotionText("a #9 <b>");
        Assert.Equal("a #9 <b>", label.text);
        Assert.Empty(label.transform.Find("UIWidget"));

        // Text set before the emoticon's atlas has loaded still places the emoticon.
        ((Dictionary<int, UIAtlas>)typeof(UIMixLabel).GetField("s_emotionAtlas", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        UILabel early = MakeChatLabel(400);
        early.GetComponent<UIMixLabel>().SetEmotionText("#1 x");
        Assert.Single(early.transform.Find("UIWidget"));
    }

    // ---------------------------------------------------------------- recycling list

    // Window "Bag" > "ScrollView" (clip 200 x 300, vertical) > "Grid"; rows are 60 high.
    static CustomScrollView MakeList(out WndCom wnd)
    {
        // The drag lock is static, so it is cleared here before each list is built.
        UiManager.m_bForbidScrollView = false;
        // Wraps CreateComLua so every Lua table keeps its component. The ScrollView's table also
        // gets an fnSetItem that logs view=row and writes 'Row n' into that view's Name label.
        LuaManager.m_Lua.DoString(@"local create = Ui.CreateComLua
            function Ui:CreateComLua(com, root, name)
                local t = create(self, com, root, name)
                t.com = com
                if name == 'ScrollView' then
                    t.fnSetItem = function(item, row)
                        table.insert(log, item.name .. '=' .. row)
                        item.com:Label_SetText('Name', 'Row ' .. row)
                    end
                end
                return t
            end");
        // Row prefab, 200 x 60, stored under the window's prefab folder, which the grid clones for
        // each view. Its CustomDragScrollView lets a drag that starts on a row move the list.
        GameObject row = new GameObject("Row");
        row.AddComponent<UIWidget>().SetDimensions(200, 60);
        row.AddComponent<CustomDragScrollView>();
        GameObject name = new GameObject("Name");
        name.AddComponent<UILabel>();
        name.transform.parent = row.transform;
        WndCom rowCom = row.AddComponent<WndCom>();
        Host.PutResource("UI/Prefabs/Bag/Row", row);

        // The SoftClip region makes 300 px the visible height that the view count and row
        // positions are measured against.
        GameObject sv = new GameObject("ScrollView");
        UIPanel panel = sv.AddComponent<UIPanel>();
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        panel.baseClipRegion = new Vector4(0, 0, 200, 300);
        CustomScrollView scroll = sv.AddComponent<CustomScrollView>();
        sv.AddComponent<WndCom>();
        GameObject grid = new GameObject("Grid");
        grid.transform.parent = sv.transform;
        grid.AddComponent<CustomGrid>().WndContPrefab = rowCom;
        grid.AddComponent<WndCom>();
        wnd = MakeWindow("Bag", sv);
        return scroll;
    }

    static Dictionary<string, string> Shown(CustomScrollView scroll)
    {
        // Counts only views on the panel: spare views parked at x -10000 or less are skipped. Each
        // entry pairs a view's label text with its y, e.g. 'Row 1 y-30'.
        Dictionary<string, string> shown = new Dictionary<string, string>();
        foreach (Transform item in scroll.transform.Find("Grid"))
            if (item.localPosition.x > -10000)
                shown[item.name] = item.Find("Name").GetComponent<UILabel>().text + " y" + item.localPosition.y;
        return shown;
    }

    [Fact]
    public void RecyclingList_FillsFewViewsThroughLua_ReusesThemWhileDragging()
    {
        WndCom wnd;
        CustomScrollView scroll = MakeList(out wnd);
        WndCom list = scroll.GetComponent<WndCom>();
        // InitScrollView has to come before UpdateScrollView; the next test shows the error logged
        // otherwise.
        wnd.InitScrollView("ScrollView");
        list.UpdateScrollView(20);

        // ceil(300 / 60) + 1 = 6 views; rows 1-5 fill the clip, the sixth view waits off the panel.
        Assert.Equal(6, scroll.transform.Find("Grid").childCount);
        // Only the five visible rows call fnSetItem; the parked sixth view gets no call until a
        // row needs it.
        Assert.Equal(new List<string> { "Item0=1", "Item1=2", "Item2=3", "Item3=4", "Item4=5" }, LuaLog());
        // Row n is centred at -(60 (n - 1) + 30), so row 1 sits at -30.
        Assert.Equal("Row 1 y-30", Shown(scroll)["Item0"]);
        Assert.Equal(5, Shown(scroll).Count);

        // Drag the contents up by 150 through a row's CustomDragScrollView.
        Host.Step();
        GameObject item0 = scroll.transform.Find("Grid/Item0").gameObject;
        UICamera.currentTouch.pos = new Vector2(100, 100);
        UICamera.Notify(item0, "OnPress", true);
        UICamera.currentTouch.pos = new Vector2(100, 250);
        UiManager.m_bForbidScrollView = true;     // a window locked to the guide layer
        UICamera.Notify(item0, "OnDrag", new Vector2(0, 150));
        Assert.Equal(0f, scroll.transform.localPosition.y);
        UiManager.m_bForbidScrollView = false;
        UICamera.Notify(item0, "OnDrag", new Vector2(0, 150));
        UICamera.Notify(item0, "OnPress", false);
        Host.Step();

        // The transform and the clip offset move by opposite amounts, +150 and -150.
        Assert.Equal(150f, scroll.transform.localPosition.y);
        Assert.Equal(-150f, scroll.panel.clipOffset.y);
        // Rows 3-5 keep their views; rows 6-8 go to the views that scrolled away.
        Assert.Equal(new List<string> { "Item5=6", "Item0=7", "Item1=8" }, LuaLog().GetRange(5, 3));
        // The visible band now spans 150 to 450, rows 3 to 8. Item0 carries row 7 at -(6 x 60 +
        // 30) = -390, and no views were added.
        Assert.Equal("Row 7 y-390", Shown(scroll)["Item0"]);
        Assert.Equal(6, scroll.transform.Find("Grid").childCount);

        // A row moved under another scroll view while disabled drags that one once enabled again.
        CustomScrollView other = new GameObject("Other").AddComponent<CustomScrollView>();
        item0.SetActive(false);
        item0.transform.parent = other.transform;
        item0.SetActive(true);
        Assert.Same(other, item0.GetComponent<CustomDragScrollView>().scrollView);
    }

    [Fact]
    public void RecyclingList_RowSizesFromLua_TopBottomIndex_ShrinkParksViews_NotInitedLogs()
    {
        WndCom wnd;
        CustomScrollView scroll = MakeList(out wnd);
        WndCom list = scroll.GetComponent<WndCom>();
        // Updating before InitScrollView only logs an error.
        list.UpdateScrollView(5);
        Assert.Contains(Host.Log, l => l.Contains("ScrollView is not inited!"));

        wnd.InitScrollView("ScrollView");
        list.UpdateScrollView(20);
        Assert.True(list.ScrollViewIsTop());
        Assert.False(list.ScrollViewIsBottom());

        // Row 20 sits at -(19 x 60 + 30) = -1170; after the views rotate, Item1 is the one showing
        // it.
        list.ScrollViewGoBottom();
        Assert.True(list.ScrollViewIsBottom());
        Assert.False(list.ScrollViewIsTop());
        Assert.Equal("Row 20 y-1170", Shown(scroll)["Item1"]);

        // Row 10 is centred at -(9 x 60 + 30) = -570.
        list.ScrollViewGoToIndex("ScrollView", 10);
        Assert.Equal(-304f, scroll.panel.clipOffset.y);   // less the 4 px soft edge
        Assert.Contains("Row 10 y-570", Shown(scroll).Values);
        list.ScrollViewGoTop();
        Assert.True(list.ScrollViewIsTop());

        // Row 1 becomes 30 high: 11 views are needed; a shorter list then parks the spare views.
        LuaManager.m_Lua.DoString("heights = { [1] = 30 }");
        // Heights come as a Lua table keyed by 1-based row, and unlisted rows keep 60. With a 30
        // px row, 11 views are built, matching 300 / 30 + 1, and row 2 now starts at 30 with its
        // centre at -60.
        list.UpdateItemHeight(LuaManager.m_Lua.GetTable("heights"));
        Assert.Equal(11, scroll.transform.Find("Grid").childCount);
        Assert.Contains("Row 2 y-60", Shown(scroll).Values);
        // Updating with the same or a smaller count keeps all 11 views. With 3 rows only three
        // stay on the panel, centred at -15, -60 and -120 (30 + 60 + 30).
        list.UpdateScrollView(20);
        Assert.Equal(11, scroll.transform.Find("Grid").childCount);
        list.UpdateScrollView(3);
        Dictionary<string, string> shown = Shown(scroll);
        Assert.Equal(3, shown.Count);
        Assert.Contains("Row 1 y-15", shown.Values);
        Assert.Contains("Row 3 y-120", shown.Values);
        // Three rows total 150 px, less than the 300 px clip, and the list reports itself at the
        // bottom.
        Assert.True(list.ScrollViewIsBottom());
    }

    [Fact]
    public void WndCom_TakesTableAndFunctionFromLua_RowHeightsAndClickHandler()
    {
        WndCom wnd;
        CustomScrollView scroll = MakeList(out wnd);
        WndCom list = scroll.GetComponent<WndCom>();
        wnd.InitScrollView("ScrollView");
        // The component is handed to Lua as a global, so Lua can call UpdateItemHeight with a
        // plain array and assign a Lua function to OnTouchEvent.
        LuaManager.m_Lua["com"] = list;
        LuaManager.m_Lua.DoString(@"com:UpdateItemHeight({80, 30, 30, 120})
            com.OnTouchEvent = function(tb) table.insert(log, 'click ' .. tb.name) end");
        list.UpdateScrollView(4);
        // Centres follow the given heights: 40, 80 + 15 = 95, 110 + 15 = 125, 140 + 60 = 200.
        Assert.Equal(new[] { "Row 1 y-40", "Row 2 y-95", "Row 3 y-125", "Row 4 y-200" }, Shown(scroll).Values);

        UICamera.Notify(list.gameObject, "OnClick", null);
        // Entries 0-3 are the four fnSetItem calls, so the click is entry 4, and its table is the
        // ScrollView's.
        Assert.Equal("click ScrollView", LuaLog()[4]);
    }

    // ---------------------------------------------------------------- rolling number

    // "Score" with three digit places 20 high (ones on the right).
    static WndCom MakeScore(out NumberAniBase[] digits)
    {
        // D0 is the ones place at x 40, D1 the tens at 20 and D2 the hundreds at 0. Each place's
        // 20 px label is one cell of the roll.
        GameObject score = new GameObject("Score");
        digits = new NumberAniBase[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject d = new GameObject("D" + i);
            d.transform.parent = score.transform;
            d.transform.localPosition = new Vector3(40 - 20 * i, 0, 0);
            d.AddComponent<UILabel>().SetDimensions(20, 20);
            digits[i] = d.AddComponent<NumberAniBase>();
        }
        score.AddComponent<NumberAni>();
        return MakeWindow("Panel", score);
    }

    static string Digits(NumberAniBase[] digits)
    {
        // Reads hundreds, tens, ones, so the string reads like the number.
        return digits[2].GetComponent<UILabel>().text + digits[1].GetComponent<UILabel>().text + digits[0].GetComponent<UILabel>().text;
    }

    [Fact]
    public void RollingNumber_RollsEachPlaceAndEndsOnFinalDigitsWithoutClones()
    {
        NumberAniBase[] digits;
        WndCom wnd = MakeScore(out digits);
        // Setting 5 directly writes all three places but leaves the tens place inactive.
        wnd.NumberAni_SetNumberDirect("Score", 5, true);
        Assert.Equal("005", Digits(digits));
        Assert.False(digits[1].gameObject.activeSelf);

        wnd.NumberAni_SetNumber("Score", 123, true);
        Assert.Equal(123, wnd.NumberAni_GetValue("Score"));
        // The ones place rolls 10 cells (the cap for 1 s) to 3: clones above it show 3, 4, 5.
        Transform ones = digits[0].transform;
        Assert.Equal(-200f, ones.localPosition.y);
        for (int i = 0; i < 3; i++)
        {
            // Clone i sits at 200 - 20 i and reads 3 + i.
            Assert.Equal(200f - 20 * i, ones.GetChild(i).localPosition.y);
            Assert.Equal((3 + i).ToString(), ones.GetChild(i).GetComponent<UILabel>().text);
        }
        Host.Step(6);
        // Mid roll: the ones strip has moved off its place and carries three clones.
        Assert.True(digits[1].gameObject.activeSelf);
        Assert.Equal(3, digits[0].transform.childCount);
        Assert.True(digits[0].transform.localPosition.y < 0);

        // After the roll every place shows its final digit, its clones are gone and its strip is
        // back at y 0.
        Host.Step(30);
        Assert.Equal("123", Digits(digits));
        foreach (NumberAniBase d in digits)
        {
            Assert.Equal(0, d.transform.childCount);
            Assert.Equal(0f, d.transform.localPosition.y);
        }

        // A short roll (half a second) still rolls the ones place its 2 cells.
        digits[0].transform.parent.GetComponent<NumberAni>().AnimationTime = 0.5f;
        // From 3 to 5 is 2 cells, so the strip starts at -2 x 20 = -40.
        wnd.NumberAni_SetNumber("Score", 125, true);
        Assert.Equal(-40f, ones.localPosition.y);
        Host.Step(30);
        Assert.Equal("125", Digits(digits));
        Assert.Equal(0, ones.childCount);
    }

    [Fact]
    public void RollingNumber_RestartNearTheEnd_ShowsEveryCloneAgain_AndEndsOnNewDigits()
    {
        NumberAniBase[] digits;
        WndCom wnd = MakeScore(out digits);
        // 28 steps is near the end of the roll, when at least one clone has already been hidden.
        wnd.NumberAni_SetNumber("Score", 123);
        Host.Step(28);
        Transform ones = digits[0].transform;
        Assert.Contains(false, new[] { ones.GetChild(0).gameObject.activeSelf, ones.GetChild(1).gameObject.activeSelf, ones.GetChild(2).gameObject.activeSelf });

        // Restarting must show all three clones again and still end on 456 with none left.
        wnd.NumberAni_SetNumber("Score", 456);
        Assert.Equal(3, ones.childCount);
        foreach (Transform clone in ones)
            Assert.True(clone.gameObject.activeSelf);

        Host.Step(40);
        Assert.Equal("456", Digits(digits));
        Assert.Equal(0, ones.childCount);
    }

    // ---------------------------------------------------------------- progress bar, cooldown

    [Fact]
    public void ProgressBar_RisesAcrossLevels_WritingLevelPercentAndFill()
    {
        GameObject exp = new GameObject("Exp");
        UIProgressBar bar = exp.AddComponent<UIProgressBar>();
        ProgressBarAni ani = exp.AddComponent<ProgressBarAni>();
        ani.m_Level = new GameObject("Level").AddComponent<UILabel>();
        ani.m_Percent = new GameObject("Percent").AddComponent<UILabel>();
        WndCom wnd = MakeWindow("Role", exp);

        // Runs from level 3 at 50% to level 5 at 20%; after one step the text reads 51% and the
        // fill 0.51.
        wnd.PlayProgressBarAni("Exp", 3, 5, 0.5f, 0.2f);
        Host.Step();
        Assert.Equal("3 51%", ani.m_Level.text + " " + ani.m_Percent.text);
        Assert.Equal(0.51f, bar.value, 3);
        // Level 4 is passed on the way, and after 211 steps in all the bar rests at level 5, 20%,
        // its value within 0.011 of 0.2.
        Host.Step(60);
        Assert.Equal("4", ani.m_Level.text);
        Host.Step(150);
        Assert.Equal("5 20%", ani.m_Level.text + " " + ani.m_Percent.text);
        Assert.InRange(bar.value, 0.2f, 0.211f);

        // An end not above the start plays nothing.
        wnd.PlayProgressBarAni("Exp", 5, 5, 0.5f, 0.3f);
        Host.Step();
        Assert.Equal("5 20%", ani.m_Level.text + " " + ani.m_Percent.text);
    }

    [Fact]
    public void Cooldown_FillsDownOverTimeLeft_HidesAtZero_InvertedFillsUp()
    {
        GameObject skill = new GameObject("Skill");
        UISprite sprite = skill.AddComponent<UISprite>();
        CDControl cd = skill.AddComponent<CDControl>();
        cd.m_Label = new GameObject("Sec").AddComponent<UILabel>();
        cd.m_Label.transform.parent = skill.transform;
        WndCom wnd = MakeWindow("Fight", skill);
        // The sprite starts inactive, and setting a cooldown shows it.
        skill.SetActive(false);

        wnd.Sprite_SetCDControl("Skill", 3f, 10f);
        Assert.True(skill.activeSelf);
        Host.Step(15);          // 2.5 s left
        // Each step is 1/30 s, so 15 steps leave 2.5 of 3 s and the fill is 2.5 / 10 = 0.25. The
        // label shows whole seconds rounded up: 2.5 gives 3.
        Assert.Equal(0.25f, sprite.fillAmount, 3);
        Assert.Equal("3", cd.m_Label.text);
        Host.Step(74);
        // After 89 steps about 0.03 s is left, which still shows 1.
        Assert.Equal("1", cd.m_Label.text);
        // At 91 steps 3 s have passed, so the sprite and its label are hidden.
        Host.Step(2);
        Assert.False(skill.activeSelf);
        Assert.False(cd.m_Label.gameObject.activeSelf);

        // Inverted, 30 steps into 4 s leave 3 s, and the fill is 1 - 3 / 10 = 0.7.
        cd.m_bInvert = true;
        wnd.Sprite_SetCDControl("Skill", 4f, 10f);
        Host.Step(30);
        Assert.Equal(0.7f, sprite.fillAmount, 3);
        cd.SetCDControl(null, 1f, 10f);
        Assert.False(cd.m_Label.gameObject.activeSelf);
        // A time of zero hides the sprite at once.
        wnd.Sprite_SetCDControl("Skill", 0f, 10f);
        Assert.False(skill.activeSelf);
    }

    // ---------------------------------------------------------------- red points, help

    [Fact]
    public void RedPoint_RegistersWithLua_RenamesShowsHides_UnregistersOnDestroy()
    {
        GameObject bag = new GameObject("Bag");
        GameObject mail = new GameObject("Mail");
        // Mail starts inactive so its name is set before Awake; activating it then registers mail
        // with Lua.
        mail.SetActive(false);
        RedPoint placed = mail.AddComponent<RedPoint>();
        placed.PointName = "mail";
        WndCom wnd = MakeWindow("Home", bag, mail);
        mail.SetActive(true);           // Awake: a name set on the prefab registers at once

        // RegisterRedPoint adds a RedPoint to Bag. Naming it again unregisters the old name and
        // registers the new one under the same id.
        wnd.RegisterRedPoint("Bag", "bag");
        RedPoint rp = bag.GetComponent<RedPoint>();
        wnd.RegisterRedPoint("Bag", "bag2");
        // SetRedPointActive shows or hides the point's GameObject by its id.
        UiManager.SetRedPointActive(rp.nPointId, false);
        Assert.False(bag.activeSelf);
        UiManager.SetRedPointActive(rp.nPointId, true);
        Assert.True(bag.activeSelf);

        // Destroy takes effect after a step, which unregisters bag2 and drops its id; a later
        // SetRedPointActive on that id must not fail.
        Object.Destroy(bag);
        Host.Step();
        UiManager.SetRedPointActive(rp.nPointId, false);
        Assert.False(RedPoint.ms_RedPointList.ContainsKey(rp.nPointId));
        Assert.Equal(new List<string> { "reg mail " + placed.nPointId, "reg bag " + rp.nPointId,
            "unreg bag", "reg bag2 " + rp.nPointId, "unreg bag2" }, LuaLog());
    }

    [Fact]
    public void RedPoint_BlankNameFromInspector_NeitherRegistersNorUnregisters()
    {
        // An empty name set before Awake must produce no reg on enable and no unreg on destroy.
        GameObject go = new GameObject("Shop");
        go.SetActive(false);
        go.AddComponent<RedPoint>().PointName = "";     // an unset name as the inspector saves it
        go.SetActive(true);
        Object.Destroy(go);
        Host.Step();
        Assert.Empty(LuaLog());
    }

    [Fact]
    public void HelpButton_ClickCallsLuaWithHelpKey()
    {
        GameObject help = new GameObject("Help");
        // The key set on the component serves the first click, and ResetGeneralHelp swaps it for
        // the second.
        help.AddComponent<GeneralHelp>().HelpKey = "bag_help";
        WndCom wnd = MakeWindow("Bag", help);
        UICamera.Notify(help, "OnClick", null);
        wnd.ResetGeneralHelp("Help", "shop_help");
        UICamera.Notify(help, "OnClick", null);
        Assert.Equal(new List<string> { "help bag_help", "help shop_help" }, LuaLog());
    }
}
