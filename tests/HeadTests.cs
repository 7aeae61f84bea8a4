// Overhead display, portrait and scene labels, floating combat text; the core stand-in creates the
// characters and raises their events as the logic core would.
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

public class HeadTests : HeadsTest
{
    /// <summary>
    /// The head found under UiManager.m_HeadUiPanel, so assertions read the widgets the game drives
    /// and not those of the prefab that StartWithNpc builds.
    /// </summary>
    AvatarHead m_Head;

    /// The core's NPC settings (the representation tables) and the head prefab as the art has it;
    /// then NPC 5 ("Hero", blood type 0) appears.
    void StartWithNpc()
    {
        // Representation row 1 (height 2, width 1) is the NPC res id that the creating events
        // pass. Series 1 maps to Metal, and Camp1 points at colour row 3, pure red.
        Table("Setting/Npc/Res/NpcRes.tab", "NpcResId\tNpcResFile\tHeight\tWidth\tResAttribID\n1\t\t2\t1\t0\n");
        Table("Setting/Npc/NpcRepresent.ini", "[Represent]\nOtherShadowImge=\n[Series]\n1=Metal\n[CampColor]\nCamp1=3\n");
        Table("Setting/ColorSetting.tab", "ColorID\tRed\tGreen\tBlue\tAlpha\n3\t255\t0\t0\t255\n");
        Table("Setting/EffectRes.tab", "ResID\tResFilePath\tLowResFilePath\n1\tEffect/Arrow.prefab\t\n2\tEffect/Circle.prefab\t\n");
        GameObject go = new GameObject("PlayerHead");
        AvatarHead h = go.AddComponent<AvatarHead>();
        go.AddComponent<UIFollowTarget>();
        h.PlayerName = Kid(go, "Name").AddComponent<UILabel>();
        h.KinTitle = Kid(go, "Kin").AddComponent<UILabel>();
        // Kin starts hidden at y 20 and the title at y 30; the title test expects the title to
        // drop to 20 while kin is hidden.
        h.KinTitle.gameObject.SetActive(false);
        h.KinTitle.transform.localPosition = new Vector3(0, 20, 0);
        h.NormalBlood = Bar(go, "NormalBlood");
        h.MonsterBlood = Bar(go, "MonsterBlood", "ForegroundDown", "TweenSprite");
        // The trailing drop of the monster bar fills this sprite through TweenFillAmount.
        h.MonsterBlood.transform.Find("TweenSprite").gameObject.AddComponent<TweenFillAmount>();
        h.BossBlood = Bar(go, "BossBlood");
        h.HonorTitle = Kid(go, "Honor").AddComponent<UISprite>();
        h.MainNpcTitle = Kid(go, "Title");
        h.MainNpcTitle.transform.localPosition = new Vector3(0, 30, 0);
        h.NpcLabelTitle = Kid(h.MainNpcTitle, "Label").AddComponent<UILabel>();
        h.NpcSpriteTitle = Kid(h.MainNpcTitle, "Sprite").AddComponent<UISprite>();
        h.NpcSpecialWorld = Kid(go, "World").AddComponent<UILabel>();
        h.NpcTalkBg = Kid(go, "TalkBg").AddComponent<UISprite>();
        h.NpcTalkContent = Kid(go, "Talk").AddComponent<UILabel>();
        h.NpcTalkMix = h.NpcTalkContent.gameObject.AddComponent<UIMixLabel>();
        h.NpcSeries = Kid(go, "Series").AddComponent<UISprite>();
        // Honor and sprite titles get animations because the tests read namePrefix from them.
        foreach (UISprite s in new[] { h.HonorTitle, h.NpcSpriteTitle })
            s.gameObject.AddComponent<UISpriteAnimation>();
        // Five status slots, HeadState0 to HeadState4, which the status event fills by position.
        GameObject state = Kid(go, "HeadState");
        for (int i = 0; i < 5; i++)
            Kid(state, "HeadState" + i).AddComponent<UISprite>();
        // Registered under its path so that AvatarHeadMgr.Init can load it.
        Host.PutResource("UI/Prefabs/PlayerHead.prefab", go);
        GameObject hud = new GameObject("HUDText");
        hud.AddComponent<HUDText>();
        hud.AddComponent<UIFollowTarget>();
        Host.PutResource("UI/Prefabs/HUDText.prefab", hud);
        Start();
        AvatarHeadMgr.Init();
        // Blood type 0 must be registered before the NPC appears, so that its normal bar gets the
        // sprite BloodGreen.
        AvatarHeadMgr.RegisterBloodType(0, "BloodGreen");
        // Settle lets the loads started by Start and Init finish before any event is raised.
        Settle();
        // Each raise returns 1 when handled; this pair creates NPC 5 and then names it Hero.
        Assert.Equal(1, StubRaiseRepresentEvent(13, 5, 100, 100, 1, 0));
        Assert.Equal(1, StubRaiseRepresentStrEvent(0, 5, "Hero", ""));
        // true also finds the head while it is inactive.
        m_Head = UiManager.m_HeadUiPanel.GetComponentInChildren<AvatarHead>(true);
    }

    /// <summary>
    /// A bar sprite with a Foreground child and any extra named children; Fore finds one of them by
    /// name.
    /// </summary>
    static UISprite Bar(GameObject head, string szName, params string[] extra)
    {
        UISprite bar = Kid(head, szName).AddComponent<UISprite>();
        Kid(bar.gameObject, "Foreground").AddComponent<UISprite>();
        foreach (string e in extra)
            Kid(bar.gameObject, e).AddComponent<UISprite>();
        return bar;
    }

    static UISprite Fore(UISprite bar, string szName = "Foreground") { return bar.transform.Find(szName).GetComponent<UISprite>(); }

    /// The core writes the NPC's blood type and hit points into its shared block and activates it.
    static void CoreSetsHp(byte byBloodType, int nCur, int nMax)
    {
        int nId;
        System.IntPtr ptr;
        // The last finished representation block is the shared memory the head reads; it is copied
        // out, changed and written back in place.
        StubGetLastRepFinish(0, out nId, out ptr);
        NpcRepresentData data = Marshal.PtrToStructure<NpcRepresentData>(ptr);
        data.m_byBloodType = byBloodType;
        data.m_nCurHP = nCur;
        data.m_nMaxHP = nMax;
        Marshal.StructureToPtr(data, ptr, false);
        // This raise for the same id makes the head reread HP and blood type from the block.
        Assert.Equal(1, StubRaiseRepresentEvent(44, nId, 0, 0, 0, 0));
    }

    [Fact]
    public void OverheadDisplay_NpcGetsAStyledNameHealthBarStatusIconsAndTalk()
    {
        StartWithNpc();
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(5);
        Assert.Same(npc.transform.Find("HeadUiPoint"), m_Head.GetComponent<UIFollowTarget>().target);
        Assert.True(m_Head.gameObject.activeSelf);
        UILabel name = m_Head.PlayerName;
        Assert.Equal("Hero", name.text);
        Assert.Equal(new Color(1, 1, 0), name.color);
        Assert.Equal(UILabel.Effect.Shadow, name.effectStyle);
        Assert.Equal(new object[] { 20, 1 }, new object[] { name.fontSize, name.depth });
        Assert.Equal(new[] { true, false, false }, new[] { m_Head.NormalBlood.gameObject.activeSelf, m_Head.MonsterBlood.gameObject.activeSelf, m_Head.BossBlood.gameObject.activeSelf });
        Assert.Equal("BloodGreen", Fore(m_Head.NormalBlood).spriteName);
        CoreSetsHp(0, 30, 120);
        // 30 of 120 HP gives a fill of 30 / 120 = 0.25.
        Assert.Equal(0.25f, Fore(m_Head.NormalBlood).fillAmount, 3);

        // "Poison||Stun" splits into Poison, an empty entry and Stun. The empty entry leaves slot
        // 1 hidden, and slots 3 and 4 have nothing to show.
        Assert.Equal(1, StubRaiseRepresentStrEvent(8, 5, "Poison||Stun", ""));
        Transform state = m_Head.transform.Find("HeadState");
        Assert.Equal("Poison - Stun - -", string.Join(" ", System.Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, i =>
            state.Find("HeadState" + i).gameObject.activeSelf ? state.Find("HeadState" + i).GetComponent<UISprite>().spriteName : "-")));
        // The second string, "3", goes with the talk text; the test checks only that the bubble
        // and its text show.
        Assert.Equal(1, StubRaiseRepresentStrEvent(7, 5, "Hello", "3"));
        Assert.True(m_Head.NpcTalkBg.gameObject.activeSelf && m_Head.NpcTalkContent.gameObject.activeSelf);
        Assert.Contains("Hello", m_Head.NpcTalkContent.text);

        // Removing NPC 5 hides the head and clears its follow target, so a later NPC can reuse it.
        Assert.Equal(1, StubRaiseRepresentEvent(0, 5, 0, 0, 0, 0));
        Assert.False(m_Head.gameObject.activeSelf);
        Assert.Null(m_Head.GetComponent<UIFollowTarget>().target);
    }

    [Fact]
    public void OverheadDisplay_MonsterHealthSpansStackedLayers_TheDropTweensBehind()
    {
        StartWithNpc();
        // Style 9 uses the MonsterBlood bar with three layers, registered from Red to Green.
        AvatarHeadMgr.RegisterMonsterBlood(9, "MonsterBlood");
        foreach (string layer in new[] { "Red", "Yellow", "Green" })
            AvatarHeadMgr.RegisterMonsterBloodLevel(9, layer);
        // Passing style 9 here switches NPC 5 from the normal bar to the monster bar.
        Assert.Equal(1, StubRaiseRepresentEvent(54, 5, (int)NpcKind.npc_kind_generic, 9, 1, 0));
        // 90 of 100 HP over three layers is 2.7 layers, so Red is on top at 0.70 and Yellow shows
        // beneath it in ForegroundDown.
        CoreSetsHp(2, 90, 100);
        UISprite bar = m_Head.MonsterBlood, down = Fore(bar, "ForegroundDown"), tween = Fore(bar, "TweenSprite");
        Assert.Equal(new[] { false, true }, new[] { m_Head.NormalBlood.gameObject.activeSelf, bar.gameObject.activeSelf });
        Assert.Equal("Red 0.70 Yellow", Fore(bar).spriteName + " " + Fore(bar).fillAmount.ToString("F2") + " " + down.spriteName);
        // The name turns red in this state, unlike the yellow Hero gets at first.
        Assert.Equal(new Color(1, 0, 0), m_Head.PlayerName.color);

        // Forty frames let any tween from the first HP write settle before the drop.
        Host.Step(40);
        // 50 of 100 is 1.5 layers, so Yellow is on top at 0.50 with Green beneath.
        CoreSetsHp(2, 50, 100);
        Assert.Equal("Yellow 0.50 Green", Fore(bar).spriteName + " " + Fore(bar).fillAmount.ToString("F2") + " " + down.spriteName);
        Host.Step(5);
        // Five frames in, the tween lies between the old 0.70 and the new 0.50.
        Assert.InRange(tween.fillAmount, 0.51f, 0.69f);
        StepUntil(() => Mathf.Abs(tween.fillAmount - 0.5f) < 0.001f);
        // 20 of 100 is 0.6 layers: Green is the bottom layer, so nothing is left to show beneath
        // it.
        CoreSetsHp(2, 20, 100);
        Assert.Equal("Green 0.60", Fore(bar).spriteName + " " + Fore(bar).fillAmount.ToString("F2"));
        Assert.False(down.gameObject.activeSelf);
    }

    [Fact]
    public void OverheadDisplay_NameStyleByPlayerThenTableThenBloodType_GradientStyles_HiddenKinds()
    {
        // Name colour row 3 sets column 2 to EliteName, and row 5 is absent.
        Table("Setting/Ui/NameColorSetting.tab", "NameColorId\t0\t1\t2\t3\t4\t5\t6\t7\t8\t9\t10\n0\n3\t\t\tEliteName\n");
        StartWithNpc();
        UILabel name = m_Head.PlayerName;
        // Own player at style 2 is green with an outline, size 22, depth 2; other players at style
        // 1 are blue and at style 2 red.
        m_Head.InitHeadStyle(0, 2, 0, NpcKind.npc_kind_player, true, "Me");
        Assert.Equal(new object[] { new Color(0, 1, 0), UILabel.Effect.Outline, 22, 2 }, new object[] { name.color, name.effectStyle, name.fontSize, name.depth });
        m_Head.InitHeadStyle(0, 1, 0, NpcKind.npc_kind_player, false, "You");
        Assert.Equal(new Color(0, 160 / 255f, 1), name.color);
        m_Head.InitHeadStyle(0, 2, 0, NpcKind.npc_kind_player, false, "Foe");
        Assert.Equal(new Color(1, 0, 0), name.color);
        // Row 3, column 2 names EliteName, purple, which wins over the red that style 2 gives a
        // player.
        m_Head.InitHeadStyle(3, 2, 0, NpcKind.npc_kind_generic, false, "Elite");
        Assert.Equal(new Color(180 / 255f, 0, 1), name.color);
        // Style 7 has no entry, so an error is logged and the name falls back to the same yellow
        // Hero got.
        m_Head.InitHeadStyle(0, 7, 0, NpcKind.npc_kind_generic, false, "Odd");
        Assert.Contains("ERROR in SetNameStyle, Can't find Style7", Host.Log);
        Assert.Equal(new Color(1, 1, 0), name.color);
        // Style 4 uses a white base colour with a gradient from pale yellow to orange.
        m_Head.InitHeadStyle(0, 4, 0, NpcKind.npc_kind_generic, false, "Boss");
        Assert.Equal(new object[] { true, Color.white, new Color(1, 240 / 255f, 150 / 255f), new Color(1, 170 / 255f, 0) },
            new object[] { name.applyGradient, name.color, name.gradientTop, name.gradientBottom });
        Assert.True(name.gameObject.activeSelf && m_Head.NormalBlood.gameObject.activeSelf);

        // This kind hides both the name and the bar.
        m_Head.InitHeadStyle(0, 0, 0, NpcKind.npc_kind_silencer_nonename, false, "Stone");
        Assert.False(name.gameObject.activeSelf || m_Head.NormalBlood.gameObject.activeSelf);
        // The third argument 3 hides the bar but keeps the name.
        m_Head.InitHeadStyle(0, 0, 3, NpcKind.npc_kind_generic, false, "Ghost");
        Assert.True(name.gameObject.activeSelf);
        Assert.False(m_Head.NormalBlood.gameObject.activeSelf);
        // A row that is not in the table throws out of InitHeadStyle.
        Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => m_Head.InitHeadStyle(5, 0, 0, NpcKind.npc_kind_generic, false, "X"));
    }

    [Fact]
    public void OverheadDisplay_HonourTitleLeftOfTheName_SeriesAndWorldTagRight_TitlesReplaceEachOther()
    {
        StartWithNpc();
        // With width 40, the honor title sits 20 left of the name's left edge.
        m_Head.HonorTitle.width = 40;
        Assert.Equal(1, StubRaiseRepresentEvent(54, 5, (int)NpcKind.npc_kind_generic, 0, 1, 0));
        Assert.Equal(1, StubRaiseRepresentEvent(43, 5, 0, 0, 0, 0));
        // The second raise carries 1, which the ini's Series section maps to Metal.
        Assert.Equal(1, StubRaiseRepresentEvent(43, 5, 1, 0, 0, 0));
        Assert.Equal(1, StubRaiseRepresentStrEvent(2, 5, "Hon_", ""));
        Assert.Equal(1, StubRaiseRepresentStrEvent(3, 5, "S1", ""));
        // The name is set last, so the positions below follow the width of "Heroic".
        Assert.Equal(1, StubRaiseRepresentStrEvent(0, 5, "Heroic", ""));
        float half = m_Head.PlayerName.printedSize.x / 2;
        Assert.True(half > 0);
        Assert.Equal("Hon_", m_Head.HonorTitle.GetComponent<UISpriteAnimation>().namePrefix);
        Assert.Equal("(S1)", m_Head.NpcSpecialWorld.text);
        Assert.Equal("Metal", m_Head.NpcSeries.spriteName);
        // Honor at -half - 40 / 2, series at half + 3 and world tag at half + 21.
        Assert.Equal(new[] { -half - 20, half + 3, half + 21 }, new[] { m_Head.HonorTitle.transform.localPosition.x,
            m_Head.NpcSeries.transform.localPosition.x, m_Head.NpcSpecialWorld.transform.localPosition.x });

        // Field 3 of "3,0,0,0" picks colour row 3, so the label title is red, and the sprite title
        // hides.
        Assert.Equal(1, StubRaiseRepresentStrEvent(4, 5, "Warden", "3,0,0,0"));
        Assert.Equal(new object[] { true, false, "Warden", new Color(1, 0, 0, 1) }, new object[] { m_Head.NpcLabelTitle.gameObject.activeSelf,
            m_Head.NpcSpriteTitle.gameObject.activeSelf, m_Head.NpcLabelTitle.text, m_Head.NpcLabelTitle.color });
        // With kin hidden, the title takes kin's y of 20; showing kin puts it back at 30.
        Assert.Equal(20f, m_Head.MainNpcTitle.transform.localPosition.y);
        Assert.Equal(1, StubRaiseRepresentStrEvent(1, 5, "Clan", ""));
        Assert.True(m_Head.KinTitle.gameObject.activeSelf);
        Assert.Equal(30f, m_Head.MainNpcTitle.transform.localPosition.y);
    }

    [Fact]
    public void OverheadDisplay_TitleImage_TheNewestAtlasWinsEvenWhenAnOlderOneArrivesLater()
    {
        StartWithNpc();
        foreach (string a in new[] { "Old", "New" })
        {
            GameObject atlas = new GameObject(a);
            atlas.AddComponent<UIAtlas>();
            Host.PutResource("UI/Atlas/" + a + ".prefab", atlas);
        }
        // Prefix "new" gives the first frame new1 on the New atlas.
        Assert.Equal(1, StubRaiseRepresentStrEvent(5, 5, "UI/Atlas/New.prefab", "new"));
        Settle();
        UISprite title = m_Head.NpcSpriteTitle;
        Assert.Equal("New new1", title.atlas.name + " " + title.spriteName);
        Assert.Equal("new", title.GetComponent<UISpriteAnimation>().namePrefix);
        // Old is asked for and then New again; after loading, New still shows, so a load that
        // finishes late does not override the newest request.
        Assert.Equal(1, StubRaiseRepresentStrEvent(5, 5, "UI/Atlas/Old.prefab", "old"));
        Assert.Equal(1, StubRaiseRepresentStrEvent(5, 5, "UI/Atlas/New.prefab", "new"));
        Settle();
        Assert.Equal("New new1", title.atlas.name + " " + title.spriteName);
        Assert.True(m_Head.MainNpcTitle.activeSelf && title.gameObject.activeSelf);
        Assert.False(m_Head.NpcLabelTitle.gameObject.activeSelf);
    }

    /// The portrait prefab: AvatarHeadInfo with its three labels and icon, following a target.
    static void RoleDataPrefab()
    {
        GameObject go = new GameObject("RoleData");
        AvatarHeadInfo info = go.AddComponent<AvatarHeadInfo>();
        go.AddComponent<UIFollowTarget>();
        info.Name = Kid(go, "Name").AddComponent<UILabel>();
        info.Level = Kid(go, "Level").AddComponent<UILabel>();
        info.Faction = Kid(go, "Faction").AddComponent<UILabel>();
        info.Icon = Kid(go, "Icon").AddComponent<UISprite>();
        Host.PutResource("UI/Prefabs/Login/RoleData.prefab", go);
    }

    static string Texts(AvatarHeadInfo info)
    {
        return info.Name.text + " " + info.Faction.text + " " + info.Level.text + " " + info.Icon.spriteName;
    }

    [Fact]
    public void Portrait_AModelNpcGetsALabelThatFollowsItsHead_SettersWriteLabelsAndIcon()
    {
        // The portrait prefab must be registered before AvatarHeadInfoMgr.Init loads it.
        RoleDataPrefab();
        StartWithNpc();
        AvatarHeadInfoMgr.Init();
        Settle();
        // Creating model NPC 8 gives it a portrait under the UI view that follows its HeadUiPoint.
        RepresentMgr.CreateModelNpcRepresent(8, 0, 0, 1);
        AvatarHeadInfo info = UiManager.GetUiView().GetComponentInChildren<AvatarHeadInfo>(true);
        NpcRepresent npc = RepresentMgr.GetNpcRepresent(8);
        Assert.Same(npc.transform.Find("HeadUiPoint"), info.GetComponent<UIFollowTarget>().target);
        npc.SetHeadUiInfo("Mira", "Blade", "12", "Icon_Mira");
        Assert.Equal("Mira Blade 12 Icon_Mira", Texts(info));
        npc.SetHeadInfoUiVisible(true);
        Assert.True(info.gameObject.activeSelf);
        Assert.Equal(1, StubRaiseRepresentEvent(0, 8, 0, 0, 0, 0));
        Host.Step();
        // Unity's == reports a destroyed object as null while the reference itself remains, so
        // Assert.Null would not fit here.
        Assert.True(info == null);
    }

    [Fact]
    public void SceneLabels_FollowTheObjectsHeadUiPoint_SetShowDestroyFindThemByPath_OrDoNothing()
    {
        RoleDataPrefab();
        Start();
        AvatarHeadInfoMgr.Init();
        Settle();
        GameObject scene = new GameObject("scene");
        Transform point = Kid(Kid(scene, "Gate"), "HeadUiPoint").transform;
        // Paths given to AvatarHeadInfoMgr are looked up under SceneMgr.MapObject.
        SceneMgr.MapObject = scene;
        AvatarHeadInfoMgr.AddHeadUiToGameObj("Gate");
        // Each label is named HeadUi_ plus the path and starts hidden.
        Transform view = UiManager.GetUiView().transform, label = view.Find("HeadUi_Gate");
        Assert.False(label.gameObject.activeSelf);
        Assert.Same(point, label.GetComponent<UIFollowTarget>().target);
        Assert.Same(CameraMgr.GetUiCamera(), label.GetComponent<UIFollowTarget>().uiCamera);
        AvatarHeadInfoMgr.SetAvatarHeadInfo("Gate", "Keeper", "Guard", "30");
        // No icon was set, so the sprite name is empty and the text ends in a space.
        Assert.Equal("Keeper Guard 30 ", Texts(label.GetComponent<AvatarHeadInfo>()));
        AvatarHeadInfoMgr.SetAvatarHeadInfoVisible("Gate", true);
        Assert.True(label.gameObject.activeSelf);
        // Adding the same path again hides the label and still leaves a single one.
        AvatarHeadInfoMgr.AddHeadUiToGameObj("Gate");
        Assert.False(label.gameObject.activeSelf);
        Assert.Single(view.GetComponentsInChildren<AvatarHeadInfo>(true));

        AvatarHeadInfoMgr.DestroyAvatarHeadInfo("Gate");
        // The destroyed label is gone only after a frame.
        Host.Step();
        Assert.Null(view.Find("HeadUi_Gate"));
        // Calls for a missing object only log and change nothing.
        AvatarHeadInfoMgr.AddHeadUiToGameObj("Nowhere");
        AvatarHeadInfoMgr.SetAvatarHeadInfo("Gate", "Keeper", "Guard", "31");
        AvatarHeadInfoMgr.SetAvatarHeadInfoVisible("Gate", true);
        AvatarHeadInfoMgr.DestroyAvatarHeadInfo("Gate");
        Assert.Contains("AddHeadUiToGameObj not obj Nowhere", Host.Log);
        Assert.Contains("SetAvatarHeadInfo not obj Gate", Host.Log);
        Assert.Empty(view.GetComponentsInChildren<AvatarHeadInfo>(true));
        Kid(Kid(Kid(scene, "Town"), "Gate"), "HeadUiPoint");
        // A nested path also resolves, and adding it twice again gives one label.
        AvatarHeadInfoMgr.AddHeadUiToGameObj("Town/Gate");
        AvatarHeadInfoMgr.AddHeadUiToGameObj("Town/Gate");
        AvatarHeadInfoMgr.SetAvatarHeadInfoVisible("Town/Gate", true);
        Assert.True(view.GetComponentInChildren<AvatarHeadInfo>(true).gameObject.activeSelf);
        Assert.Single(view.GetComponentsInChildren<AvatarHeadInfo>(true));
    }

    [Fact]
    public void FlyChar_EachNpcGetsAPooledPanel_NumbersFloatInTheFlyCharStyle_Staggered()
    {
        StartWithNpc();
        Settle();
        HUDText hud = UiManager.m_HeadUiPanel.GetComponentInChildren<HUDText>(true);
        Assert.Same(RepresentMgr.GetNpcRepresent(5).transform.Find("HeadUiPoint"), hud.GetComponent<UIFollowTarget>().target);
        Assert.True(hud.gameObject.activeSelf);
        // Pool size before the damage numbers, compared at the end to show reuse.
        int nCreated = AvatarFlyCharMgr.nCount;
        Assert.Equal(1, StubRaiseRepresentEvent(1, 5, 0, 123, 0, 0));
        Assert.Equal(1, StubRaiseRepresentEvent(1, 5, 0, 45, 0, 0));
        Assert.Equal("123 45", hud.entries[0].label.text + " " + hud.entries[1].label.text);
        // The second number starts 0.1 s after the first, so numbers raised together do not
        // overlap.
        Assert.Equal(0.1f, hud.entries[1].time - hud.entries[0].time, 3);
        UILabel first = hud.entries[0].label;
        float fShown = hud.entries[0].time;
        // After 0.2 s of unscaled time, the first label should be at scale 1.2 and at the Offset
        // curve of the first fly-char style.
        StepUntil(() => Time.unscaledTime > fShown + 0.199f);
        Assert.Equal(1.2f, first.transform.localScale.x, 2);
        Assert.Equal(UiLoadSetting.m_flyCharList[0]["Offset"].Evaluate(0.2f), first.transform.localPosition.y, 1);
        Assert.True(first.alpha > 0.9f);
        // Within 60 frames every entry expires and its label hides.
        StepUntil(() => hud.entries.Count == 0, 60);
        Assert.False(first.gameObject.activeSelf);

        Assert.Equal(1, StubRaiseRepresentEvent(0, 5, 0, 0, 0, 0));
        Assert.False(hud.gameObject.activeSelf);
        // NPC 6 gets the same HUDText back from the pool, so the created count stays the same.
        Assert.Equal(1, StubRaiseRepresentEvent(13, 6, 100, 100, 1, 0));
        Assert.Same(RepresentMgr.GetNpcRepresent(6).transform.Find("HeadUiPoint"), hud.GetComponent<UIFollowTarget>().target);
        Assert.Single(UiManager.m_HeadUiPanel.GetComponentsInChildren<HUDText>(true));
        Assert.Equal(nCreated, AvatarFlyCharMgr.nCount);
    }
}
