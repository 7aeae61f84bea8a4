/*
 * Drives the overhead display of one character. InitHeadStyle picks a name style from
 * configuration tables, shows one of the three health-bar frames, and caches the five status-icon
 * slots; the setters then update text, titles, icons and health. The name label, the current bar
 * sprites and the layer list chosen during styling are shared state that SetHp, SetName and the
 * positioning helpers read, so InitHeadStyle must run before them. UpdateNameAutoPos uses the
 * name's printed width to put the honour title to its left and the series icon and special-world
 * tag to its right. Monster health can be split across stacked sprite layers, and an optional
 * tween sprite animates each drop.
 */
using UnityEngine;
using Engine;
using System.Collections.Generic;

public class AvatarHead : MonoBehaviour
{
    public UILabel PlayerName;
    public UILabel KinTitle;
    public UISprite NormalBlood;
    public UISprite MonsterBlood;
    public UISprite BossBlood;
    public UISprite HonorTitle;

    UILabel Name;
    UISprite ForeGround;
    UISprite ForeGroundDown;
    UISprite TweenSprite;
    /// <summary>
    /// Sprite names of the stacked health layers, with the first layer covering the top of the
    /// health range. It is only set for layered monster bars and is null otherwise, which makes
    /// SetHp skip the layer logic.
    /// </summary>
    List<string> m_bloodStyle;
    UISprite BloodBar;
    TweenFillAmount fillTween;

    //npc title相关
    public GameObject MainNpcTitle;
    public UILabel NpcLabelTitle;
    public UISprite NpcSpriteTitle;
    /// <summary>
    /// Starting local position of the NPC title, captured by InitHeadStyle while this is still
    /// zero, so UpdateTitlePos can restore it.
    /// </summary>
    Vector3 VeTitleInitPos;
    public UILabel NpcSpecialWorld;
    
	//////////////////////////////////////////////////////////////////////
	//对话框
	public UILabel NpcTalkContent;
	public UIMixLabel NpcTalkMix;
	public UISprite NpcTalkBg;
    public UISprite NpcSeries;
    /// <summary>
    /// True only when SetSeries found an icon sprite for this kind and series; the icon is shown
    /// only while the health bar is shown too.
    /// </summary>
    bool bHasSeries = false;
	
    GameObject CurBlood;
    GameObject MainHeadWord;
    /// <summary>
    /// Up to five status-icon sprites found under the children HeadState0 to HeadState4; a slot
    /// whose child is missing stays null and is skipped.
    /// </summary>
    UISprite[] ArryHeadWord;

    #region Talk
    public void HideTalkUi()
    {
        NpcTalkBg.gameObject.SetActive(false);
        NpcTalkContent.gameObject.SetActive(false);
    }
    public void Talk( string szTalk)
    {
        NpcTalkContent.gameObject.SetActive(true);
		NpcTalkMix.SetEmotionText(szTalk);
		NpcTalkBg.gameObject.SetActive(true);
		// Recomputes the background's anchors right after the text changes, so its anchored layout
		// follows the new text at once.
		NpcTalkBg.UpdateAnchors();
    }
    #endregion


    public void SetLoginRoleHead(string szName)
    {
        // Uses the player label without applying any name style, unlike InitHeadStyle.
        Name = PlayerName;
        
        Name.text = szName;
        Name.gameObject.SetActive(true);
    }

    /// <summary>
    /// Remembered bar visibility. It is kept even when no bar exists, so a bar created later by
    /// InitBloodBar starts hidden or shown to match.
    /// </summary>
    bool bShowBlood = true;
	public void InitHeadStyle(int nNameColorId, byte nBloodType, int nBloodStyle, NpcKind eKind, bool bIsPlayer, string szName)
	{
        Vector3 zero = new Vector3();
        if (ToolFunction.Vec3Equal(ref VeTitleInitPos, ref zero ))
        {
            VeTitleInitPos = MainNpcTitle.transform.localPosition;
        }
        // The name style must run before SetName because it assigns Name, which SetName and
        // UpdateNameAutoPos need.
        SetNameStyle(nNameColorId, nBloodType, bIsPlayer, eKind);
        SetName(szName);

        SetBloodStyle(nBloodStyle, nBloodType, bIsPlayer, eKind);

        if (bIsPlayer)
        {
            // Players draw their name one depth above NPCs.
            Name.depth = 2;
        }
        else
        {
            Name.depth = 1;
        }

        // The status-icon slots and their parent are looked up only once, then reused by
        // SetHeadWord.
        if (ArryHeadWord == null )
        {
            ArryHeadWord = new UISprite[5];
            for (int i = 0; i < 5; i++)
            {
                string szChildName = "HeadState" + i.ToString();
                GameObject goWord = RepresentMgr.FindChild(gameObject, szChildName);
                if (goWord != null )
                {
                    ArryHeadWord[i] = goWord.GetComponent<UISprite>();                    
                }                
            }            
        }
        if (MainHeadWord == null )
        {
            MainHeadWord = RepresentMgr.FindChild(gameObject, "HeadState");
        }        
	}

    /// <summary>
    /// When the kin title is visible, the NPC title goes back to its captured position; when the
    /// kin title is hidden, the NPC title moves into its place.
    /// </summary>
    public void UpdateTitlePos()
    {
        if (KinTitle.gameObject.activeSelf )
        {
            MainNpcTitle.transform.localPosition = VeTitleInitPos;
        }
        else
        {
            MainNpcTitle.transform.localPosition = KinTitle.gameObject.transform.localPosition;
        }
    }

    void SetBloodStyle(int nBloodStyle,byte nBloodType, bool bIsPlayer, NpcKind eKind)
    {
        //先隐藏所有血条
        HideAllBlood();
        // Silencer, nameless silencer, dialoger and god kinds, and blood style 3, end with every
        // bar hidden.
        if ( eKind == NpcKind.npc_kind_silencer || eKind == NpcKind.npc_kind_silencer_nonename || eKind == NpcKind.npc_kind_dialoger || eKind == NpcKind.npc_kind_god)
        {
            return;
        }
        if (nBloodStyle == 3)
        {
            return;
        }

        ForeGroundDown = null;
        TweenSprite =null;
        m_bloodStyle = null;
        

        string szBloodStyle = null;
        string szForeground = null;
        string szMonsterBloodStyle = AvatarHeadMgr.GetMonsterBloodStyle(nBloodStyle);
        // Layered monster bars are used only for non-players with blood type 2 whose style maps to
        // a monster frame name, and the top layer starts as the foreground. Everything else uses
        // the NormalBlood frame with a sprite chosen by blood type.
        if (!bIsPlayer && nBloodType == 2 && szMonsterBloodStyle != null)
        {
            m_bloodStyle = AvatarHeadMgr.GetMonsterBloodLevel(nBloodStyle);
            szBloodStyle = szMonsterBloodStyle;
            szForeground = m_bloodStyle[0];            
        }
        else
        {
            szBloodStyle = "NormalBlood";
            szForeground = AvatarHeadMgr.GetBloodString(nBloodType);
        }

        InitBloodBar(szBloodStyle, szForeground);

    }
    
    /// <summary>
    /// The frame child named by szBloodStyle must exist and must have a Foreground child;
    /// ForegroundDown and TweenSprite are optional and stay null when absent. The bar takes the
    /// stored bShowBlood, so an earlier hide survives restyling.
    /// </summary>
    void InitBloodBar(string szBloodStyle,string szForeground)
    {
        Transform Frame = gameObject.transform.FindChild(szBloodStyle);
        Transform trans = Frame.FindChild("Foreground");

        CurBlood = Frame.gameObject;
        BloodBar = Frame.gameObject.GetComponent<UISprite>();
        ForeGround = trans.gameObject.GetComponent<UISprite>();
        if (szForeground != null)
        {
            ForeGround.spriteName = szForeground;
        }
        Transform trans_ForeGroundDown = Frame.FindChild("ForegroundDown");
        if (trans_ForeGroundDown)
        {
            ForeGroundDown = trans_ForeGroundDown.gameObject.GetComponent< UISprite >();
        }
        Transform trans_TweenSprite = Frame.FindChild("TweenSprite");
        if (trans_TweenSprite)
        {
            TweenSprite = trans_TweenSprite.gameObject.GetComponent<UISprite>();
        }
        BloodBar.gameObject.SetActive(bShowBlood);
        NpcSeries.gameObject.SetActive(bShowBlood && bHasSeries);
    }

    public void SetBloodVisable(bool bShow)
    {
        if (BloodBar != null )
        {
            BloodBar.gameObject.SetActive(bShow);
            NpcSeries.gameObject.SetActive(bShow && bHasSeries);
        }        
        bShowBlood = bShow;
    }

    void HideAllBlood()
    {
        // Clearing BloodBar keeps SetBloodVisable from reshowing a frame that is no longer in use.
        BloodBar = null;
        NormalBlood.gameObject.SetActive(false);
        MonsterBlood.gameObject.SetActive(false);
        BossBlood.gameObject.SetActive(false);
        NpcSeries.gameObject.SetActive(false);        
    }

    void SetNameLabel(string szKey)
    {
        // An unknown style key leaves the label unchanged.
        if (UiLoadSetting.m_NameStyle.ContainsKey(szKey))
        {
            NameStyleSetting nameInfo = UiLoadSetting.m_NameStyle[szKey];
            if (nameInfo.bGradient == true)
            {
                string szTop = nameInfo.szColorName + "Top";
                string szBottom = nameInfo.szColorName + "Bottom";

                // A white base colour lets the gradient colours show untinted. They are looked up
                // by the style's colour name plus Top or Bottom.
                Name.color = Color.white;
                Name.applyGradient = true;
                Name.gradientTop = UiLoadSetting.m_ColorDefine[szTop];
                Name.gradientBottom = UiLoadSetting.m_ColorDefine[szBottom];
            }
            else
            {
                Name.applyGradient = false;
                // A non-gradient name takes the kin title colour set by SetCamp only if the kin
                // title is active at this moment. Changing the kin title later does not recolour
                // the name until a style is applied again.
                if (KinTitle.gameObject.activeSelf)
                {
                    Name.color = KinTitle.color;
                }  
                else
                { 
                    Name.color = UiLoadSetting.m_ColorDefine[nameInfo.szColorName];
                }                
            }
            // An effect string other than these three keeps the previous effect style.
            if (nameInfo.szEffect == "None")
            {
                Name.effectStyle = UILabel.Effect.None;
            }
            else if (nameInfo.szEffect == "Outline")
            {
                Name.effectStyle = UILabel.Effect.Outline;
            }
            else if (nameInfo.szEffect == "Shadow")
            {
                Name.effectStyle = UILabel.Effect.Shadow;
            }
            Name.effectColor = UiLoadSetting.m_ColorDefine[nameInfo.szEffectColor];
            Name.fontSize = nameInfo.nFontSize;
        }
    }

    void SetNameStyle(int nNameColorId, byte nBloodType, bool bIsPlayer, NpcKind eKind)
    { 
        Name = PlayerName;

        Dictionary<int, string> NameSetting = UiLoadSetting.m_NameColorSetting[nNameColorId];

        // The order of choice is: own player, then another player-kind character with blood type
        // 0, 1 or 5, then the table entry for this colour id and blood type, then the fixed
        // switch. For example, an NPC with blood type 3 and no table entry gets EliteName.
        string szNameStyle = "NpcName";
        if (bIsPlayer == true)
        {
            szNameStyle = "PlayerName";
        }
        else if ( eKind == NpcKind.npc_kind_player && ( (nBloodType == 1) || (nBloodType == 0) || (nBloodType == 5) ) )
        {
            //其他玩家
            szNameStyle = "OtherPlayerName";
        }
        else
        {
            if (NameSetting.ContainsKey(nBloodType))
            {
                szNameStyle = NameSetting[nBloodType];
            }
            else
            {
                switch (nBloodType)
                {
                case 0:
                case 1:
                    szNameStyle = "NpcName";
                    break;
                case 2:
                    szNameStyle = "EnemyName";
                    break;
                case 3:
                    szNameStyle = "EliteName";
                    break;
                case 4:
                    szNameStyle = "LeaderName";
                    break;
                default:
                    szNameStyle = null;
                    UnityEngine.Debug.Log("ERROR in SetNameStyle, Can't find Style" + nBloodType);
                    break;
                }
            }
        }
        
        // Unknown blood types were logged above and fall back to the NPC style.
        if (szNameStyle == null)
        {
            szNameStyle = "NpcName";
        }
        SetNameLabel(szNameStyle);

        // Nameless silencers and god kinds never show a name.
        Name.gameObject.SetActive((eKind != NpcKind.npc_kind_silencer_nonename) && (eKind != NpcKind.npc_kind_god));
    }
    

    public void SetSeries( int nSeries, NpcKind eKind )
    {
        
        if (NpcSeries == null )
        {
            return;
        }
        bHasSeries = false;

        // Only generic, partner and call kinds can show an element icon; a null or empty sprite
        // name leaves it hidden, and it shows only beside a shown health bar.
        if (eKind == NpcKind.npc_kind_generic || eKind == NpcKind.npc_kind_partner || eKind == NpcKind.npc_kind_call)
        {
            string szSprite = RepresentSetting.GetSeriesSprite(nSeries);
            if (szSprite != null && szSprite != string.Empty)
            {
                bHasSeries = true;
                NpcSeries.spriteName = szSprite;
            }
        }
        NpcSeries.gameObject.SetActive(BloodBar != null && bShowBlood && bHasSeries);
    }


    public void SetName(string szName)
	{
	    // Before any styling Name is null, so only the positioning step runs, and it returns
	    // early.
	    if (Name)
	    {
		    Name.text = szName;
        }

        UpdateNameAutoPos();
	}

    public void UpdateNameAutoPos()
    {
        if ( Name == null )
        {
            return;
        }
        // The name is taken as centred on its x. Example: a name at x 0 with printed width 100 has
        // edges at -50 and 50. A 40-wide honour title goes to -70, so its right edge meets the
        // name. The series icon goes to 53, and the special-world tag to 53, or to 71 when the
        // series icon is active.
        float PrintX = Name.printedSize.x;
        
        float CurPosX = Name.gameObject.transform.localPosition.x;
        float LeftPos = CurPosX - PrintX / 2;
        float RightPos = CurPosX + PrintX / 2;
       
        if (HonorTitle != null)
        {
            Vector3 vecHon = HonorTitle.gameObject.transform.localPosition;
            vecHon.x = LeftPos - HonorTitle.localSize.x / 2;
            HonorTitle.gameObject.transform.localPosition = vecHon;
        }

        float fSeriesLHorSize = 0.0f;
        if ( NpcSeries != null )
        {
            Vector3 vecSer = NpcSeries.gameObject.transform.localPosition;
            vecSer.x = RightPos + 3;
            NpcSeries.gameObject.transform.localPosition = vecSer;
            if (NpcSeries.gameObject.activeSelf)
            {
                //缺省值
                fSeriesLHorSize += 18.0f;
            }
        }

        if (NpcSpecialWorld != null)
        {
            Vector3 vecWorld = NpcSpecialWorld.gameObject.transform.localPosition;
            vecWorld.x = RightPos + 3 + fSeriesLHorSize;
            NpcSpecialWorld.gameObject.transform.localPosition = vecWorld;
        }
    }

    public void SetHp(int nCurHP, int nMaxHP, bool bIsPlayer)
    {        
        float Percentage = (float)nCurHP / nMaxHP;        
        // For layered bars, the overall fraction is mapped onto one layer. With 3 layers and 50%
        // health, i=1 gives 0.5-2/3<0 and is skipped. i=2 gives 0.5-1/3=0.167, so the foreground
        // shows layer 1 at 0.167*3=0.5 fill and ForegroundDown shows layer 2 beneath it. At full
        // health layer 0 shows full; at zero no layer matches, so the fill becomes 0 and the
        // sprite is unchanged.
        if ( m_bloodStyle != null)
        {
            int bloodLevelCnt = m_bloodStyle.Count;
            
            if (bloodLevelCnt >= 1)
            {
                for (int i = 1; i <= bloodLevelCnt; i++)
                {
                    float newPercentage = Percentage - (float)(bloodLevelCnt - i) / bloodLevelCnt;
                    if (newPercentage > 0)
                    {
                        Percentage = newPercentage * bloodLevelCnt;
                        ForeGround.spriteName = m_bloodStyle[i - 1];

                        if (i == bloodLevelCnt)
                        { 
                            // The last layer has nothing beneath it, so the lower sprite is
                            // hidden.
                            ForeGroundDown.gameObject.SetActive(false);
                        }
                        else
                        {
                            ForeGroundDown.gameObject.SetActive(true);
                            ForeGroundDown.spriteName = m_bloodStyle[i];

                        }
                        
                        break;
                    }
                }
            }
        }

        if (ForeGround)
        {
            // The tween sprite animates from the old fill to the new one while the foreground
            // jumps straight there, so the lost health shows as a trailing bar. ResetToBeginning
            // restarts a tween that may still be running.
            if (TweenSprite)
            {
                fillTween = TweenSprite.GetComponent<TweenFillAmount>();
                if (fillTween)
                {
                    fillTween.from = ForeGround.fillAmount;
                    fillTween.to = Percentage;
                    fillTween.ResetToBeginning();
                    fillTween.PlayForward();
                }

            }
            ForeGround.fillAmount = Percentage;
        }        
    }

    public void SetKinTitle(string strKinTitle)
    {
        // An empty title hides the label, which also changes where UpdateTitlePos puts the NPC
        // title.
        KinTitle.text = strKinTitle;
        if (strKinTitle == string.Empty)
        {
            KinTitle.gameObject.SetActive(false);
        }
        else
        {
            KinTitle.gameObject.SetActive(true);            
        }

        UpdateTitlePos();
    }

    public void SetActive(bool bActive)
    {
        gameObject.SetActive(bActive);
    }

    public void SetCamp(int nCamp)
    {
        if (KinTitle == null)
        {
            return;
        }

        // The camp colour goes only on the kin title; the name copies it the next time a
        // non-gradient style is applied.
        KinTitle.color = RepresentSetting.GetCampColor(nCamp);
    }

    public void SetHonorTitle(string szHonorTitle)
    {
        if (HonorTitle == null || szHonorTitle == string.Empty)
        {
            if (HonorTitle != null)
            {
                HonorTitle.gameObject.SetActive(false);
            }            
            return;
        }
        HonorTitle.gameObject.SetActive(true);
        // The sprite animation cycles through the atlas sprites whose names start with this
        // prefix.
        UISpriteAnimation anim = HonorTitle.gameObject.GetComponent<UISpriteAnimation>();
        if (anim != null)
        {
            anim.namePrefix = szHonorTitle;
        }
    }


    //npc titile
    public void SetNpcTitleActive(bool bActive)
    {
        if (MainNpcTitle == null )
        {
            return;
        }
        MainNpcTitle.SetActive(bActive);
    }
    public void SetNpcTitleTxt(LabelShowInfo LabelInfo)
    {
        // Empty text keeps whatever title is shown now; otherwise the label replaces the sprite
        // title.
        if (LabelInfo.m_szTxt == string.Empty)
        {
            return;
        }
        NpcLabelTitle.gameObject.SetActive(true);
        NpcSpriteTitle.gameObject.SetActive(false);
        SetNpcTitleActive(true);

        NpcLabelTitle.text = LabelInfo.m_szTxt;
        NpcLabelTitle.color = LabelInfo.m_ColorTint;

        NpcLabelTitle.applyGradient = LabelInfo.m_bGradient;
        NpcLabelTitle.gradientTop = LabelInfo.m_GTopColor;
        NpcLabelTitle.gradientBottom = LabelInfo.m_GBottomColor;
        NpcLabelTitle.effectColor = LabelInfo.m_OutlineColor;
        
        UpdateTitlePos();
    }

    public void SetNpcTitleSprite(SpriteShowInfo SpriteInfo)
    {
        // Does nothing when the atlas, the sprite name and the prefix are all empty.
        if (SpriteInfo.m_szAltas == string.Empty && SpriteInfo.m_szSpriteName == string.Empty && SpriteInfo.m_szSpritePrefix == string.Empty )
        {
            return;
        }
        NpcLabelTitle.gameObject.SetActive(false);
        NpcSpriteTitle.gameObject.SetActive(true);
        SetNpcTitleActive(true);
         
        if( SpriteInfo.m_szSpriteName != string.Empty )
        {            
            NpcSpriteTitle.spriteName = SpriteInfo.m_szSpriteName;      
        }
        if (SpriteInfo.m_szAltas != string.Empty)
        {
            // With no fixed sprite name, the first animation frame (prefix plus 1) is passed with
            // the target sprite to the async atlas load, whose finish handler is
            // WndCom.OnFinishLoadAtlas.
            string szSpriteName = SpriteInfo.m_szSpriteName;
            if (szSpriteName == string.Empty )
            {
                szSpriteName = SpriteInfo.m_szSpritePrefix + "1";
            }
            ResourceLoader.OnFinishEventHandler onFinishHandler = new ResourceLoader.OnFinishEventHandler(WndCom.OnFinishLoadAtlas);
            ResourceLoader.LoadResourceAsync(SpriteInfo.m_szAltas, onFinishHandler, new object[] { NpcSpriteTitle, szSpriteName, false, false, ++NpcSpriteTitle.nVersion });
                                
        }
        if (SpriteInfo.m_szSpritePrefix != string.Empty)
        {
            UISpriteAnimation anim = NpcSpriteTitle.GetComponent<UISpriteAnimation>();
            if (anim != null)
            {
                anim.namePrefix = SpriteInfo.m_szSpritePrefix;
            }
        }
        UpdateTitlePos();
    }

    public void SetSpecialWorld(string strWorld)
    {
        // Only the text and colour are set here; the tag's x position comes from
        // UpdateNameAutoPos.
        if (NpcSpecialWorld == null )
        {
            return;
        }
        if (strWorld == string.Empty)
        {
            NpcSpecialWorld.gameObject.SetActive(false);            
            return;
        }
        NpcSpecialWorld.gameObject.SetActive(true);
        NpcSpecialWorld.text = strWorld;
        UpdateSpecialWorldType();
    }

    public void SetHeadWord(string strHeadWord)
    {

        if (ArryHeadWord == null || MainHeadWord == null )
        {
            return;
        }
        if (strHeadWord == string.Empty)
        {            
            MainHeadWord.SetActive(false);
            return;
        }
        MainHeadWord.SetActive(true);        
        // Entries separated by '|' map to the slots in order. Example "a||b": slot 0 shows a, slot
        // 1 is hidden for the empty entry, slot 2 shows b, and slots 3 and 4 are hidden. Entries
        // past the fifth are ignored.
        string[] strArry = strHeadWord.Split('|');
        int nCnt = strArry.Length;


        for (int i = 0; i < ArryHeadWord.Length; i++)
        {
            if (ArryHeadWord[i] != null )
            {
                if (nCnt > i && strArry[i] != "")
                {
                    ArryHeadWord[i].spriteName = strArry[i];
                    ArryHeadWord[i].gameObject.SetActive(true);
                }
                else
                {
                    ArryHeadWord[i].gameObject.SetActive(false);
                }
            }
        }
    }

    public void UpdateSpecialWorldType()
    {
        if (NpcSpecialWorld == null || Name == null)
        {
            return;
        }
        // Keeps the special-world tag in the name's current colour; for a gradient name this is
        // the white base colour.
        NpcSpecialWorld.color = Name.color;
    }
}
