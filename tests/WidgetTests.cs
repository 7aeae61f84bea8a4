// Widgets: chat label, recycling list, rolling number, progress bar, cooldown, red points, help.
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using LuaInterface;
using UnityEngine;
using Xunit;

public class WidgetTests : EngineTest
{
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
        foreach (string f in new[] { "m_emotionInfo", "s_emotionPrefab", "s_chatLinkPrefab", "s_emotionAtlas" })
            typeof(UIMixLabel).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ResCache.CacheResource.s_dicCacheResource.Clear();
        ResourceLoader.s_RuningTask.Clear();
        ResourceLoader.s_lstLoadResAsync.Clear();

        GameObject emotion = new GameObject("Emotion");
        GameObject pic = new GameObject("TextureEmotion");
        pic.transform.parent = emotion.transform;
        pic.AddComponent<UISprite>();
        pic.AddComponent<UISpriteAnimation>();
        Host.PutResource("UI/Prefabs/Chat/Emotion.prefab", emotion);
        GameObject link = new GameObject("ChatLink");
        link.AddComponent<BoxCollider>();
        link.AddComponent<UIClick>();
        Host.PutResource("UI/Prefabs/Chat/ChatLink.prefab", link);
        GameObject atlas = new GameObject("Emotion");
        atlas.AddComponent<UIAtlas>().spriteList = new List<UISpriteData> { new UISpriteData("1-1", 24, 24) };
        Host.PutResource("UI/Atlas/Emotion/Emotion.prefab", atlas);

        UIMixLabel.LoadRes();
        StepUntil(() => ResourceLoader.s_RuningTask.Count == 0);
    }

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
        LuaManager.m_Lua.DoString("function OnLink(tb, id) table.insert(log, tb.name .. ' ' .. id) end");
        text.OnTouchEvent = LuaManager.m_Lua.GetFunction("OnLink");

        wnd.Label_SetText("Text", "Hi #1 <ab> x <cd>");

        // "#1" becomes three spaces (24 px); the line breaks where the label wraps.
        Assert.Equal("Hi     <ab> x <\ncd>", label.text);
        Transform container = label.transform.Find("UIWidget");
        List<Transform> children = new List<Transform>();
        foreach (Transform t in container) children.Add(t);
        Assert.Equal(4, children.Count);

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

        UICamera.Notify(children[1].gameObject, "OnClick", null);
        UICamera.Notify(children[3].gameObject, "OnClick", null);
        Assert.Equal(new List<string> { "Text 1", "Text 2" }, LuaLog());
    }

    [Fact]
    public void ChatLabel_EmoticonWiderThanLabel_DoesNotHang_UnknownIdStaysText_NoHandlerNoLinks()
    {
        PrepareChatRes();
        UILabel narrow = MakeChatLabel(16);
        UIMixLabel mix = narrow.GetComponent<UIMixLabel>();
        Assert.True(Task.Run(() => mix.SetEmotionText("#1")).Wait(5000), "SetEmotionText hangs");
        Assert.Single(narrow.transform.Find("UIWidget"));

        UILabel label = MakeChatLabel(400);
        label.GetComponent<UIMixLabel>().SetEmotionText("a #9 <b>");
        Assert.Equal("a #9 <b>", label.text);
        Assert.Empty(label.transform.Find("UIWidget"));
    }
}
