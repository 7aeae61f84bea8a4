/*
 * Binds an NGUI widget subtree to a Lua script table and exposes name-addressed UI operations to
 * that script. Init asks Lua to create the component's table and finds the UI name by walking up
 * the parents. It then indexes every descendant transform by name into m_WndList, with nested
 * WndCom objects initialising their own subtrees against the same Lua root, and finally asks Lua
 * to register events. RegisterEvent hooks NGUI listeners whose handlers forward each event, the
 * table and the widget name to "Ui:OnWndEvent". Almost every other public method resolves a child
 * through FindChildTransform, adjusts one component on it and mostly logs and returns when the
 * name is unknown. Asset loads go through ResourceLoader with an object[] of state that static
 * callbacks unpack by position, so Init must run before any name-based call.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;
using System;



/// <summary>
/// 界面组件类
/// </summary>
public class WndCom : MonoBehaviour
{   
    /// <summary>
    /// Name used as UiName whenever no explicit UI name has been assigned.
    /// </summary>
    public string UiClass;

    /// <summary>
    /// String.Empty acts as the "not set" marker: while the backing field holds it, UiName reports
    /// UiClass instead.
    /// </summary>
    private string _uiName = string.Empty;
    public string UiName
    {
        get
        {
            // Assigning string.Empty restores the UiClass fallback, while assigning null does not
            // match this test, so UiName would then return null.
            if (_uiName == string.Empty)
            {
                return UiClass;
            }
            else
            {
                return _uiName;
            }
        }
        set
        {
            _uiName = value;
        }
    }



    /// <summary>
    /// Name-to-transform index built in Init and InitChildWnd; keys are the children's names after
    /// szExtName has been appended, and "Main" is never stored because FindChildTransform answers
    /// it directly.
    /// </summary>
    protected Dictionary<string, Transform> m_WndList;
    //Lua 界面组件
    protected LuaTable m_tbComLua;
    /// <summary>
    /// Lua callback that OnClick invokes with this component's table; when it is null, clicks on
    /// the component's own object are ignored.
    /// </summary>
    public LuaFunction OnTouchEvent;
    /// <summary>
    /// True between StartDrag and the end of the drag; it makes StartDrag idempotent and tells the
    /// drag handlers whether the floating drag sprite must be moved or hidden.
    /// </summary>
    private bool m_bStartDrag; 

    //引导功能
    int m_nGuideKey;
    /// <summary>
    /// Together with m_nGuideKey this marks an active guide click: key greater than zero and a
    /// non-null name means OnGuideClick is attached to that child's onClick.
    /// </summary>
    string m_szGuideWnd;

    void Update()
    {
    }

    /// <summary>
    /// The Lua guide is told about the destruction first, while m_nGuideKey still holds the key,
    /// because RemoveButtonGuideClick resets it to zero.
    /// </summary>
    void OnDestroy()
    {
        if (m_nGuideKey > 0 && m_szGuideWnd != null)
        {
            LuaManager.Call("Guide:OnCheckClickWndDestroy", m_nGuideKey);
            RemoveButtonGuideClick();
        }
    }

    /// <summary>
    /// Adds nDepth to the depth of every widget below tfParent, not to tfParent itself; recursion
    /// only descends into children that carry a UIWidget, so a plain node hides its whole subtree.
    /// Example: child widgets at depths 3 and 5 with nDepth 10 end at 13 and 15.
    /// </summary>
    public static void UpdateChildPanelDepth(Transform tfParent, int nDepth)
    {
        foreach (Transform child in tfParent)
        {
            UIWidget childWidget = child.GetComponent<UIWidget>();
            if (childWidget)
            {
                childWidget.depth = childWidget.depth + nDepth;
                UpdateChildPanelDepth(child, nDepth);
            }
        }
    }

    /// <summary>
    /// Must be called before any other member that looks up children, since it creates m_WndList; a
    /// nested WndCom receives its name with the suffix already appended and the parent's Lua table
    /// as tbRoot.
    /// </summary>
    public virtual void Init(string szSelfName, LuaTable tbRoot, string szExtName = "")
    {
        //Init成员
        m_WndList = new Dictionary<string, Transform>();

        // Naming the GameObject here means a nested component's object carries the suffixed name
        // that its parent registered it under.
        this.name = szSelfName;
        // Lua is expected to return the new component table as the first result; the component
        // passes itself so the script can call back into it.
        object[] objRt = LuaManager.Call("Ui:CreateComLua", this, tbRoot, szSelfName);
        // On failure the method returns before any child is indexed or events registered, leaving
        // m_tbComLua null and m_WndList empty, so every later lookup by name fails.
        if (objRt == null || objRt[0] == null)
        {
            Debug.Log("Ui Com Init Failed!" + szSelfName);
            return;
        }
        m_tbComLua = objRt[0] as LuaTable;

        #region 获取界面名称
        // Climbs toward the root until the parent is a "AutoHideUiView" or "UiView" container; the
        // node directly under that container gives the UI name, e.g.
        // Root/UiView/BagPanel/List/Item yields "BagPanel". If no such container exists, UiName
        // keeps its UiClass fallback.
        Transform tfCurParent = this.transform;
        while (tfCurParent.parent != null)
        {
            if (tfCurParent.parent.name == "AutoHideUiView" || tfCurParent.parent.name == "UiView")
            {
                UiName = tfCurParent.name;
                break;
            }

            tfCurParent = tfCurParent.parent;
        }
        #endregion

        // Only direct children are visited here; InitChildWnd recurses into the deeper levels.
        foreach (Transform ChildWnd in transform)
        {
            InitChildWnd(ChildWnd, szExtName);
        }
        // Event registration runs last so that the Lua side can already resolve every child name
        // through RegisterEvent.
        LuaManager.Call("Ui:RegisterEvent", this, m_tbComLua);
    }

    /// <summary>
    /// Renames the node by appending szExtName before anything else, so all keys carry the suffix:
    /// with "_2", a child "Btn" is stored and found as "Btn_2". Children are registered before
    /// their parent because registration happens after the recursion.
    /// </summary>
    protected void InitChildWnd(Transform ChildWnd, string szExtName = "")
    {
        ChildWnd.name = ChildWnd.name + szExtName;
        
		// A VersionCtrl whose check fails hides the node and returns early, so neither it nor any
		// of its descendants are renamed or registered, and lookups for them return null.
		VersionCtrl versionCtrl  = ChildWnd.GetComponent<VersionCtrl>();
        if (versionCtrl != null)
        {
            bool isMatch = versionCtrl.CheckVersion();
            if (isMatch == false)
            {
                NGUITools.SetActive(ChildWnd.gameObject, false);
                return;
            }
        }

        // A nested WndCom takes over its own subtree: it is initialised with this component's Lua
        // table as root and its children go into its own m_WndList, while only the nested node
        // itself is registered here.
        WndCom wndCom = ChildWnd.GetComponent<WndCom>();
        if (wndCom != null)
        {
            wndCom.Init(ChildWnd.name, m_tbComLua, szExtName);
        }
        else
        {
            foreach (Transform child in ChildWnd)
            {
                InitChildWnd(child, szExtName);
            }
        }

        // The first registration of a name wins; a later node with the same name is left out of
        // the map, and because of the post-order walk a descendant beats an ancestor that shares
        // its name.
        if (!m_WndList.ContainsKey(ChildWnd.name))
        {
            m_WndList[ChildWnd.name] = ChildWnd;
        }
    }

    /// <summary>
    /// "Main" is reserved and always means this component's own transform, even if a child of that
    /// name exists; any other unknown name gives null. Throws if Init has not created m_WndList
    /// yet.
    /// </summary>
    public Transform FindChildTransform(string szName)
    {
        if(szName == "Main")
        {
            return transform;
        }
        else if (!m_WndList.ContainsKey(szName))
        {
            return null;
        }
        else
        {
            return m_WndList[szName];
        }
    }

    /// <summary>
    /// nType is cast to UI_EVENT and values without a case are ignored. The listener slots are
    /// assigned with "=", so this replaces any earlier handler in that slot, including a guide
    /// handler added by AddButtonGuideClick; input and popup changes are appended to their onChange
    /// lists instead.
    /// </summary>
    public void RegisterEvent(int nType, string szWndName)
    {
        Transform trans = FindChildTransform(szWndName);
        if (trans == null)
        {
            Debug.LogError("RegisterEvent Failed! Ui " + UiName + " " + name + " Can not found Wnd " + szWndName);
            return;
        }
        // A drag registration also hooks drag end, so the drag sprite can be hidden and Lua
        // notified when the drag stops.
        switch ((UI_EVENT)nType)
        {
            case UI_EVENT.emON_CLICK:
                UIEventListener.Get(trans.gameObject).onClick = OnWndClick;
                break;
            case UI_EVENT.emON_SUBMIT:
                UIEventListener.Get(trans.gameObject).onSubmit = OnWndSubmit;
                break;
            case UI_EVENT.emON_DRAG:
                UIEventListener.Get(trans.gameObject).onDrag = OnWndDrag;
                UIEventListener.Get(trans.gameObject).onDragEnd = OnWndDragEnd;
                break;
            case UI_EVENT.emON_DROP:
                UIEventListener.Get(trans.gameObject).onDrop = OnWndDrop;
                break;
            case UI_EVENT.emON_HOVER:
                UIEventListener.Get(trans.gameObject).onHover = OnWndHover;
                break;
            case UI_EVENT.emON_PRESS:
                UIEventListener.Get(trans.gameObject).onPress = OnWndPress;
                break;
            case UI_EVENT.emON_DOUBLECLICK:
                UIEventListener.Get(trans.gameObject).onDoubleClick = OnWndDoubleClick;
                break;
            case UI_EVENT.emON_SELECT:
                UIEventListener.Get(trans.gameObject).onSelect = OnWndSelect;
                break;
            case UI_EVENT.emON_LONGPRESS:
                UIEventListener.Get(trans.gameObject).onLongPress = OnWndLongPress;
                break;
            case UI_EVENT.emON_UIINPUT_ONCHANGE:
                // The change handlers take no arguments, so they identify the widget through
                // UIInput.current or UIPopupList.current at the moment the event fires.
                UIInput uiInput = trans.gameObject.GetComponent<UIInput>();
                if (uiInput != null)
                {
                    EventDelegate.Add(uiInput.onChange, OnUIInputOnChange);
                }
                break;
            case UI_EVENT.emON_POPUP_ONCHANGE:
                UIPopupList uiPopUp = trans.gameObject.GetComponent<UIPopupList>();
                if (uiPopUp != null)
                {
                    EventDelegate.Add(uiPopUp.onChange, OnPopupListOnChange);
                }
                break;
            default:
                break;
        }
    }

    public LuaTable GetScript()
    {
        return m_tbComLua;
    }

    /// <summary>
    /// Reached as a message on this component's own object rather than through RegisterEvent; the
    /// default click sound is skipped when the object carries its own UISound.
    /// </summary>
    void OnClick()
    {

        if (OnTouchEvent != null)
        {
            UISound sound = this.gameObject.GetComponent<UISound>();
            if (sound == null)
            {
                SoundManager.PlayUISound(UiManager.nClickSoundID);
            }

            OnTouchEvent.Call(m_tbComLua);
        }
    }

    /// <summary>
    /// Hides the drag sprite only if StartDrag actually showed it, so repeated calls are harmless.
    /// </summary>
    void OnDragEnd()
    {
        if (m_bStartDrag)
        {
            m_bStartDrag = false;
            UiManager.DisableDragSprite();
        }
    }

    /// <summary>
    /// A second call while a drag is running is ignored, so the sprite chosen first stays until the
    /// drag ends.
    /// </summary>
    public void StartDrag(string szAtlas, string szSprite)
    {
        if (m_bStartDrag)
        {
            return;
        }
        UiManager.EnableDragSprite(szAtlas, szSprite);
        m_bStartDrag = true;
    }

    public void OnAniCommander(string szCommander)
    {
        LuaManager.Call("Ui:OnAniCommander", m_tbComLua, szCommander);
    }

    /// <summary>
    /// The click position comes from the last NGUI raycast hit and is divided by the UIRoot x scale
    /// to get UI units, then truncated toward zero. Example: hit x 1.5 with scale 0.0025 gives 600;
    /// the same x scale is also used for y.
    /// </summary>
    public void OnWndClick(GameObject go)
    {
        UISound sound = go.GetComponent<UISound>();
        if (sound == null)
        {
            SoundManager.PlayUISound(UiManager.nClickSoundID);
        }
        float screenScale = UIRoot.GetScale(go).x;
   
        int x = (int)(UICamera.lastHit.point.x /screenScale);
        int y = (int)(UICamera.lastHit.point.y /screenScale);
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_CLICK, m_tbComLua, go.name, x, y);
    }


    /// <summary>
    /// Same coordinate conversion as OnWndClick, but no click sound is played.
    /// </summary>
    void OnWndLongPress(GameObject go)
    {
        float screenScale = UIRoot.GetScale(go).x;
        int x = (int)(UICamera.lastHit.point.x /screenScale);
        int y = (int)(UICamera.lastHit.point.y / screenScale);
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_LONGPRESS, m_tbComLua, go.name, x, y);
    }

    void OnUIInputOnChange()
    {
        // Lua receives the name of the input that raised the change, which is its suffixed name as
        // registered in m_WndList.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_UIINPUT_ONCHANGE, m_tbComLua, UIInput.current.name);
    }

    void OnPopupListOnChange()
    {
        // Both the popup's name and its newly selected value are passed so Lua needn't read the
        // value back.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_POPUP_ONCHANGE, m_tbComLua, UIPopupList.current.name, UIPopupList.current.value);
    }

    public void OnWndSubmit(GameObject go)
    {
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_SUBMIT, m_tbComLua, go.name);
    }
    /// <summary>
    /// While a custom drag is active the floating sprite follows the pointer before Lua is told;
    /// the delta is forwarded unscaled.
    /// </summary>
    public void OnWndDrag(GameObject go, Vector2 delta)
    {
        if (m_bStartDrag)
        {
            UiManager.UpdateDragImagePos();
        }

        // A drag on the component's own object is reported as "Main", matching the alias
        // FindChildTransform understands, so Lua can pass the name straight back.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_DRAG, m_tbComLua, go.transform == this.transform ? "Main" : go.name, delta.x, delta.y);
    }
    public void OnWndDragEnd(GameObject go)
    {
        // The drag sprite is torn down before Lua hears about the drag end.
        if (m_bStartDrag)
        {
            OnDragEnd();
        }
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_DRAGEND, m_tbComLua, go.transform == this.transform ? "Main" : go.name);
    }
    public void OnWndDrop(GameObject go, GameObject target)
    {
        // Reports the dragged object's name together with the name of the object it was dropped
        // on.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_DROP, m_tbComLua, go.name, target.name);
    }
    public void OnWndHover(GameObject go, bool bIsOver)
    {
        // Hover state is sent with real time since startup, which keeps advancing when the game's
        // time scale is zero.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_HOVER, m_tbComLua, go.name, bIsOver, Time.realtimeSinceStartup);
    }
    public void OnWndDoubleClick(GameObject go)
    {
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_DOUBLECLICK, m_tbComLua, go.name);
    }
    public void OnWndPress(GameObject go, bool b)
    {
        // Press and release share one event type; the bool tells them apart and the real-time
        // stamp lets Lua measure press duration.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_PRESS, m_tbComLua, go.name, b, Time.realtimeSinceStartup);
    }
    public void OnWndSelect(GameObject go, bool b)
    {
        // Only the name is forwarded; the selected flag from NGUI is not passed on.
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_SELECT, m_tbComLua, go.name);
    }

    //为引导功能设置，不提供普通使用
    public void OnGuideClick(GameObject go)
    {
        // The guide system identifies the click by the key stored in AddButtonGuideClick, not by
        // the clicked object.
        LuaManager.Call("Guide:OnGuideClick", m_tbComLua, m_nGuideKey);
    }

    public void OnAnimationEnd(string szAniName)
    {
        // Both a MainPanel and a UIPanel on this object are needed for the refresh; Lua is
        // notified of the animation end either way.
        MainPanel mainPanel = GetComponent<MainPanel>();
        UIPanel panel = GetComponent<UIPanel>();
        if (mainPanel != null && panel != null)
        {
            panel.Refresh();
            // Draw calls are rebuilt only for panels whose depth is still below the MainPanel's
            // maximum depth.
            if (panel.depth < mainPanel.m_nMaxDepth) //active
            {
                MainPanel.RebuildChildPanelDrawCall(panel.transform);
            }
        }

        LuaManager.Call("Ui:OnAniEnd", m_tbComLua, szAniName);
    }

    public void SetActive(string szWndName, bool bVisible)
    {
        // NGUITools.SetActive is used instead of GameObject.SetActive.
        Transform trans = FindChildTransform(szWndName);
        if (!trans)
        {
            LogConsole("WndCom.SetActive ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }
        NGUITools.SetActive(trans.gameObject, bVisible);
    }
    public bool IsActive(string szWndName)
    {
        Transform trans = FindChildTransform(szWndName);
        if (!trans)
        {
            LogConsole("WndCom.IsActive ERR ?? ChildWnd is null !! " + szWndName);
            return false;
        }

        // Reports activeSelf, so a child whose own flag is on counts as active even when an
        // ancestor is hidden.
        return trans && trans.gameObject.activeSelf;
    }

    /// <summary>
    /// 检测是否存在该子界面
    /// </summary>
    public bool CheckHasChildren(string szWndName)
    {
        // Unlike the other lookups this logs nothing, so it can be used to probe names quietly;
        // "Main" always counts as present.
        Transform trans = FindChildTransform(szWndName);
        return trans != null;

    }

    /// <summary>
    /// Called by Widget_SetSize after every resize; its body is empty.
    /// </summary>
    public void OnAutoSize()
    {
    }

    //重建界面
    [ContextMenu("Rebuild")]
    public void ReBulid()
    {
        // Shared by reference across the per-child rebuild calls.
        bool bModify = false;

        // The children are copied first so that hierarchy changes made while rebuilding don't
        // disturb the enumeration.
        List<Transform> ChildList = new List<Transform>();
        foreach (Transform child in transform)
        {
            ChildList.Add(child);
        }

        foreach (Transform child in ChildList)
        {
            // Rebuilding stops at the first child for which the rebuild reports false; later
            // children are left untouched.
            if (RebulidBasePrefab.ReBulid(child, ref bModify, child.name, true) == false)
            {
                return;
            }
        }
    }

    /************************************************************************/
    /* 以下为逻辑界面脚本可调用函数 control系列                                     */
    /************************************************************************/

    //Log to Console
    public static void LogConsole(string szInfo)
    {
        // Every message written through this helper is logged at error level by the core logger.
        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, szInfo);
    }

    /// <summary>
    /// Returns the UIWidget's width and height in pixels, or zero when the child or its widget is
    /// missing.
    /// </summary>
    public Vector2 Widget_GetSize(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Widget_GetSize ERR ?? ChildWnd is null !! " + szWndName);
            return Vector2.zero;
        }

        UIWidget widget = item.GetComponent<UIWidget>();
        if (widget)
        {
            return new Vector2(widget.width, widget.height);
        }
        return new Vector2(0, 0);
    }

    /// <summary>
    /// Same as Widget_GetSize but reads the size of a UIPanel instead.
    /// </summary>
    public Vector2 Panel_GetSize(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Panel_GetSize ERR ?? ChildWnd is null !! " + szWndName);
            return Vector2.zero;
        }

        UIPanel Panel = item.GetComponent<UIPanel>();
        if (Panel)
        {
            return new Vector2(Panel.width, Panel.height);
        }
        return new Vector2(0, 0);
    }

    /// <summary>
    /// After resizing, the box collider is refit only when the widget is set to resize it
    /// automatically.
    /// </summary>
    public void Widget_SetSize(string szWndName, int nWidth, int nHeight)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Widget_SetSize ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIWidget widget = item.GetComponent<UIWidget>();
        if (widget)
        {
            widget.height = nHeight;
            widget.width = nWidth;
            OnAutoSize();
            if (widget.autoResizeBoxCollider == true)
                widget.ResizeCollider();
        }
    }

    /// <summary>
    /// A UIMixLabel takes precedence over a plain UILabel on the same object, so text with emotion
    /// markup goes through SetEmotionText.
    /// </summary>
    public void Label_SetText(string szWndName, string szText)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetText ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIMixLabel mixLabel = item.GetComponent<UIMixLabel>();
        UILabel label = item.GetComponent<UILabel>();
        szText = szText.ToString();
        if (mixLabel)
        {
            mixLabel.SetEmotionText(szText);
        }
        else if (label)
        {
            label.text = szText;
        }
    }

    /// <summary>
    /// Assigning the static UIInput.selection gives that input the keyboard focus.
    /// </summary>
    public void UIInput_OnSelect(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.UIInput_OnSelectt ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIInput input = item.GetComponent<UIInput>();
        if (input)
        {
            UIInput.selection = input;
        }
    }

    public void UIInput_SetCharLimit(string szWndName, int nLimit)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.UIInput_OnSelectt ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIInput input = item.GetComponent<UIInput>();
        if (input)
        {
            input.characterLimit = nLimit;
        }
    }

    /// <summary>
    /// Returns an empty string both for an unknown name and for a child without a UILabel.
    /// </summary>
    public string Label_GetText(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_GetText ERR ?? ChildWnd is null !! " + szWndName);
            return string.Empty;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            return label.text;
        }
        return string.Empty;
    }

    /// <summary>
    /// printedSize measures the text as rendered, which can differ from the widget's own size
    /// returned by Label_GetSize.
    /// </summary>
    public Vector2 Label_GetPrintSize(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_GetPrintSize ERR ?? ChildWnd is null !! " + szWndName);
            return Vector2.zero;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            return label.printedSize;
        }
        return Vector2.zero;
    }

    public void Label_SetFontSize(string szWndName, int nFontSize)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetFontSize ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            label.fontSize = nFontSize;
        }
    }

    public void Label_SetAlpha(string szWndName, float fAlpha)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetAlpha ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            label.alpha = fAlpha;
        }
    }

    /// <summary>
    /// Changes only a UITexture; UIRect_SetAlpha below works on any NGUI rect, widgets and panels
    /// included.
    /// </summary>
    public void Texture_SetAlpha(string szWndName, float fAlpha)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetAlpha ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITexture texture = item.GetComponent<UITexture>();
        if (texture)
        {
            texture.alpha = fAlpha;
        }
    }

    public void UIRect_SetAlpha(string szWndName, float fAlpha)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetAlpha ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIRect uirect = item.GetComponent<UIRect>();
        if (uirect)
        {
            uirect.alpha = fAlpha;
        }
    }

    /// <summary>
    /// Channels are given as 0 to 255 and divided by 255 with alpha left at 1; e.g. (255, 128, 0)
    /// becomes (1, 0.502, 0). Values are not clamped here.
    /// </summary>
    public void Label_SetColor(string szWndName, int nR, int nG, int nB)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetColor ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            label.color = new Color(nR / 255.0f, nG / 255.0f, nB / 255.0f);
        }
    }

    public void Label_SetColorById(string szWndName, int nColorId)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetColorById ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            // The colour comes from a numbered preset table rather than from raw channels.
            Color color = RepresentSetting.GetColorSet(nColorId);
            label.color = color;
        }
    }

    public void Label_SetColorByName(string szWndName, string szColor)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetColorByName ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            // The gradient is switched off so the named flat colour is actually shown.
            label.applyGradient = false;
            label.color = UiLoadSetting.m_ColorDefine[szColor];
        }
    }

    public void Label_SetGradientColor(string szWndName, string szColor)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetGradientColor ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            // Named gradients are stored as two entries with fixed suffixes: "Gold" reads
            // "GoldTop" and "GoldBottom".
            string szColorTop = szColor + "Top";
            string szColorBottom = szColor + "Bottom";
            // White is used as the base so it does not tint the two gradient ends.
            label.color = Color.white;
            label.applyGradient = true;
            label.gradientTop = UiLoadSetting.m_ColorDefine[szColorTop];
            label.gradientBottom = UiLoadSetting.m_ColorDefine[szColorBottom];
        }
    }
    public void Label_SetGradientActive(string szWndName,bool bActive)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetGradientActive ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            label.applyGradient = bActive;
        }
    }

    /// <summary>
    /// Same as Label_SetGradientColor but with explicit colours instead of named ones, and the base
    /// colour is left as it is.
    /// </summary>
    public void Label_SetGradientByColor(string szWndName, Color ColorTop, Color ColorBottom)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetGradientColor ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            label.applyGradient = true;
            label.gradientTop = ColorTop;
            label.gradientBottom = ColorBottom;
        }
    }

    /// <summary>
    /// The effect colour is used by whatever outline or shadow style Label_SetEffect has selected.
    /// </summary>
    public void Label_SetOutlineColor(string szWndName, Color CurColor)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetGradientColor ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {
            label.effectColor = CurColor;
        }
    }

    public void Label_SetEffect(string szWndName, int nEffect)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetGradientColor ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label)
        {

            // 0 means no effect, 1 outline and 2 shadow; any other number is logged and the
            // current style is kept.
            if (nEffect == 0)
                label.effectStyle = UILabel.Effect.None;
            else if(nEffect == 1)
                label.effectStyle = UILabel.Effect.Outline;
            else if (nEffect == 2)
                label.effectStyle = UILabel.Effect.Shadow;
            else
                LogConsole("WndCom.Label_SetEffect ERR ?? nEffect isn't exist !! " + nEffect);
        }
    }

    public Vector2 Label_GetSize(string szWndName)
    {
       Vector2 vecSize = Vector2.zero;

        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_GetSize ERR ?? ChildWnd is null !! " + szWndName);
            return vecSize;
        }

        UILabel label = item.GetComponent<UILabel>();
        if (label == null)
        {
            return vecSize;
        }

        // Returns the widget's local size, not the rendered text extent given by
        // Label_GetPrintSize.
        return label.localSize;
    }

    public void Button_SetState(string szWndName, int nState)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetState ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIButton button = item.GetComponent<UIButton>();
        if (button)
        {
            // The int maps straight onto UIButtonColor.State, and true asks NGUI to switch
            // instantly instead of fading.
            UIButtonColor.State eState = ((UIButtonColor.State)nState);
            button.SetState(eState, true);
        }
    }

    /// <summary>
    /// Returns 0 both for an unknown name and for a child without a UIButton.
    /// </summary>
    public int Button_GetState(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetState ERR ?? ChildWnd is null !! " + szWndName);
            return 0;
        }

        UIButton button = item.GetComponent<UIButton>();
        if (button)
        {
            return (int)button.state;
        }
        return 0;
    }

    public void Button_SetEnabled(string szWndName, bool bEnabled)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetEnabled ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIButton button = item.GetComponent<UIButton>();
        if (button)
        {
            button.isEnabled = bEnabled;
        }
    }

    //按钮换图
    public void Button_SetSprite(string szWndName, string szSpriteName, int nState = 0)
    {
        // nState 1 to 4 replaces one sprite (normal, hover, pressed, disabled); 0 or any other
        // value replaces normal, hover and pressed together but leaves the disabled sprite alone.
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetSprite ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIButton button = item.GetComponent<UIButton>();
        if (button)
        {
            switch (nState)
            {
                case 1:
                    button.normalSprite = szSpriteName;
                    break;
                case 2:
                    button.hoverSprite = szSpriteName;
                    break;
                case 3:
                    {
                        button.pressedSprite = szSpriteName;
                    }
                    break;
                case 4:
                    button.disabledSprite = szSpriteName;
                    break;
                default:
                    {
                        button.normalSprite = szSpriteName;
                        button.hoverSprite = szSpriteName;
                        button.pressedSprite = szSpriteName;
                    }
                    break;
            }
        }
    }
    public void Button_SetPressedSprite(string szWndName, string szSpriteName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetSprite ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIButton button = item.GetComponent<UIButton>();
        if (button)
        {
            button.pressedSprite = szSpriteName;
        }
    }
    public bool Button_GetCheck(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_GetCheck ERR ?? ChildWnd is null !! " + szWndName);
            return false;
        }

        UIButton button = item.GetComponent<UIButton>();
        return button.bCheck;
    }

    public void Button_SetCheck(string szWndName, bool bCheck)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetCheck ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIButton button = item.GetComponent<UIButton>();
        if (button)
        {
            button.bCheck = bCheck;
        }
    }

    public void Button_SetText(string szWndName, string szText)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Button_SetText ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIButton button = item.GetComponent<UIButton>();
        // The text is written only when the button has a label reference.
        if (button && button.m_Label)
        {
            button.m_Label.text = szText;
        }
    }

    public void Sprite_SetFillPercent(string szWndName, float fPercent)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_SetFillPercent ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // A running fill tween is switched off first so that it doesn't overwrite the new fill
        // value on its next update.
        TweenFillAmount pTween = item.GetComponent<TweenFillAmount>();
        if (pTween != null && pTween.enabled == true)
        {
            pTween.enabled = false;
        }

        UISprite sprite = item.GetComponent<UISprite>();
        if (sprite)
        {
            sprite.fillAmount = fPercent;
        }
    }

    public void Sprite_SetGray(string szWndName, bool bGray)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_SetSprite ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UISprite sprite = item.GetComponent<UISprite>();
        if (sprite != null && sprite.atlas != null)
        {
            // Switches between the grey and original variants of the sprite's current atlas; the
            // sprite name stays unchanged.
            sprite.atlas = bGray ? sprite.atlas.GetGrayAtlas(item.gameObject) : sprite.atlas.GetOrgAtlas();
        }
    }

    public void Sprite_SetColor(string szWndName, int nR, int nG, int nB)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Label_SetColor ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UISprite sprite = item.GetComponent<UISprite>();
        if (sprite)
        {
            sprite.color = new Color(nR / 255.0f, nG / 255.0f, nB / 255.0f);
        }
    }

    //图片换图--置灰
    public void Sprite_SetSpriteGray(string szWndName, string szSpriteName, string szAtlas = null)
    {
        // Same as Sprite_SetSprite but the result uses the grey variant of the atlas.
        SetSprite(szWndName, szAtlas, szSpriteName, true);
    }

    //图片换图
    public void Sprite_SetSprite(string szWndName, string szSpriteName, string szAtlas = null)
    {
        // Note the argument order: the public wrappers take the sprite name before the atlas,
        // SetSprite takes the atlas first.
        SetSprite(szWndName, szAtlas, szSpriteName, false);
    }
    /// <summary>
    /// Without an atlas path the sprite is swapped inside its current atlas at once; with one, the
    /// atlas loads asynchronously and the sprite is finished in OnFinishLoadAtlas.
    /// </summary>
    private void SetSprite(string szWndName, string szAtlas, string szSpriteName, bool bIsGray)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_SetSprite ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

		// An empty name is refused before the version is bumped, so pending loads are not
		// cancelled by such a call.
		if(string.IsNullOrEmpty(szSpriteName))
		{
			LogConsole("WndCom.Sprite_SetSprite ERR ?? szSpriteName is null or empty !!" + szWndName);
			return ;
		}
		
        UISprite sprite = item.GetComponent<UISprite>();
        if (sprite)
        {
            // Every call advances the sprite's version, and OnFinishLoadAtlas drops any load whose
            // stored version no longer matches. Example: loads started at versions 5 and 6 finish
            // in reverse order; the late version-5 result is ignored.
            ++sprite.nVersion;
            if (szAtlas != null)
            {
                ResourceLoader.LoadResourceAsync(szAtlas, OnFinishLoadAtlas, new object[] { sprite, szSpriteName, false, bIsGray, sprite.nVersion });

                // The name is set right away on the current atlas while the load is in flight, and
                // set again when the new atlas arrives.
                sprite.spriteName = szSpriteName;
            }
            else
            {
                sprite.atlas = bIsGray ? sprite.atlas.GetGrayAtlas(item.gameObject) : sprite.atlas.GetOrgAtlas();
                sprite.spriteName = szSpriteName;
            }
        }
    }

    //播放动画
    public void Sprite_Animation(string szWndName, string szNamePrefix, string szAtlas = null, int nFrameRate = 0)
    {
        // Only acts on a child that has both a UISpriteAnimation and a UISprite; a frame rate of 0
        // keeps the existing one.
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_Animation ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UISpriteAnimation spriAni = item.GetComponent<UISpriteAnimation>();
        if (spriAni != null)
        {
            UISprite sprite = item.GetComponent<UISprite>();
            if (sprite == null)
            {
                LogConsole("WndCom.Sprite_Animation ERR ?? sprite is null !! " + szWndName);
                return;
            }
            sprite.enabled = true;
            if (szAtlas != null)
            {
                // The object stays hidden until the animation atlas has loaded, so the old frames
                // are not shown with the new prefix; OnFinishLoadAnimationAtlas reactivates it.
                item.gameObject.SetActive(false);
                ResourceLoader.LoadResourceAsync(szAtlas, OnFinishLoadAnimationAtlas, new object[] { sprite, szNamePrefix,false, spriAni, nFrameRate });
            }
            else
            {
                if (nFrameRate != 0)
                    spriAni.framesPerSecond = nFrameRate;
                spriAni.namePrefix = szNamePrefix;

            }
        }
    }

    public void Sprite_SetEnable(string szWndName,bool bEnable)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_SetEnable ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UISprite sprite = item.GetComponent<UISprite>();
        if (sprite)
        {
            sprite.enabled = bEnable;
        }
    }


    /// <summary>
    /// Fails silently when the name is unknown or no Animator is attached.
    /// </summary>
    public void Play_Animator(string szWndName, string AniName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            return;
        }

        Animator animator = item.GetComponent<Animator>();
        if (animator != null)
        {
            animator.Play(AniName);
        }
    }

    //图集载入加载
    public static void OnFinishLoadAtlas(object obj, object param)
    {
        //释设置，其中atlas会被替换

        object[] allParam = param as object[];
        // The parameter array is positional and must match SetSprite: sprite, sprite name,
        // pixel-perfect flag, grey flag and version.
        UISprite sprite = (UISprite)allParam[0];
        string szSpriteName = (string)allParam[1];
        bool bMakePixelPerfect = (bool)allParam[2];
        bool bIsGray = (bool)allParam[3];
        int nVersion = (int)allParam[4];

        GameObject goAtlas = obj as GameObject;
        // The version check comes before the null check, so a superseded load is dropped without
        // logging even if it failed.
        if (sprite.nVersion != nVersion)
        {
            return;
        }
        if (goAtlas == null)
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogDebug, "Load Atlas Failed! Sprite Name " + szSpriteName);
            return;
        }

        UIAtlas atlas = goAtlas.GetComponent<UIAtlas>();
        // For a grey request the grey variant is derived from the loaded atlas; otherwise a
        // UIAtlas on the sprite's own object is disabled.
        if (bIsGray)
            atlas = atlas.GetGrayAtlas(sprite.gameObject, true);
        else
        {
            UIAtlas ownAtlas = sprite.gameObject.GetComponent<UIAtlas>();
            if (ownAtlas != null)
            {
                ownAtlas.enabled = false;
            }
        }

        // If the loaded object has no UIAtlas, the sprite keeps its atlas and name, but the
        // pixel-perfect step below still runs when requested.
        if (atlas)
        {
            sprite.spriteName = szSpriteName;
            sprite.atlas = atlas;
        }
        if (bMakePixelPerfect)
        {
            sprite.MakePixelPerfect();
        }
    }
    public static void OnFinishLoadAnimationAtlas(object obj, object param)
    {
        //释设置，其中atlas会被替换
        object[] allParam = param as object[];
        // Positional parameters from Sprite_Animation: sprite, name prefix, pixel-perfect flag,
        // animation component and frame rate.
        UISprite sprite = (UISprite)allParam[0];
        string szNamePrefix = (string)allParam[1];
        bool bMakePixelPerfect = (bool)allParam[2];
        UISpriteAnimation spriteAni = (UISpriteAnimation)allParam[3];
        int nFrameRate = (int)allParam[4];
        // A sprite disabled while the load was pending cancels the result, and the object is then
        // left inactive.
        if (sprite.enabled == false)
        {
            return;
        }

        GameObject goAtlas = obj as GameObject;

        if (goAtlas == null)
        {
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogDebug, "Load Atlas Failed! Sprite Name " + szNamePrefix);
            return;
        }

        UIAtlas atlas = goAtlas.GetComponent<UIAtlas>();
        // The object is only reactivated when the loaded asset actually contains a UIAtlas.
        if (atlas)
        {
            if (nFrameRate != 0)
                spriteAni.framesPerSecond = nFrameRate;

            sprite.atlas = atlas;
            spriteAni.namePrefix = szNamePrefix;
            sprite.gameObject.SetActive(true);
        }
        if (bMakePixelPerfect)
        {
            sprite.MakePixelPerfect();
        }
    }

    public void Sprite_SetCDControl(string szWndName, float fLeftTime, float fTotalTime)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_SetCDControl ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }
        UISprite sprite = item.GetComponent<UISprite>();
        CDControl cdControl = item.GetComponent<CDControl>();
        // The cooldown is driven by the CDControl component and needs both it and a UISprite on
        // the child.
        if (sprite != null && cdControl != null)
        {
            cdControl.SetCDControl(sprite, fLeftTime, fTotalTime);
        }
    }

    /// <summary>
    /// Logs separately for a missing child and for a child without a UISprite, and returns zero in
    /// both cases.
    /// </summary>
    public Vector2 Sprite_GetSize(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Sprite_GetSize ERR ?? ChildWnd is null !! " + szWndName);
            return Vector2.zero;
        }

        UISprite sprite = item.GetComponent<UISprite>();
        if (!sprite)
        {
            LogConsole("WndCom.Sprite_GetSize ERR ?? sprite is null !! " + szWndName);
            return Vector2.zero;
        }
        return sprite.localSize;
    }

    public void Toggle_SetChecked(string szWndName, bool bChecked)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Toggle_SetChecked ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIToggle pToggle = item.GetComponent<UIToggle>();
        if (pToggle)
        {
            // With optionCanBeNone off, NGUI refuses to uncheck the only checked toggle of a
            // group; allowing it briefly lets the value be forced, then the original setting is
            // restored.
            bool bOptionCanBeNoneBack = pToggle.optionCanBeNone;
            pToggle.optionCanBeNone = true;
            pToggle.value = bChecked;
            pToggle.optionCanBeNone = bOptionCanBeNoneBack;
        }
    }

    public bool Toggle_GetChecked(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Toggle_GetChecked ERR ?? ChildWnd is null !! " + szWndName);
            return false;
        }

        UIToggle pToggle = item.GetComponent<UIToggle>();
        return pToggle.value;
    }

    /// <summary>
    /// Besides enabling the toggle this sets the CheckBox flag on a UIButton of the same object, if
    /// one is present.
    /// </summary>
    public void Toggle_SetEnale(string szWndName, bool bEnabled)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Toggle_GetChecked ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIToggle pToggle = item.GetComponent<UIToggle>();
        if (pToggle)
        {
            pToggle.enabled = bEnabled;
        }

        //按钮 check 状态更换
        UIButton pButton = item.GetComponent<UIButton>();
        if(pButton)
        {
            pButton.CheckBox = bEnabled ;
        }

    }

    /// <summary>
    /// Toggles that share a non-zero group number behave as radio buttons in NGUI.
    /// </summary>
    public void Toggle_SetGroup(string szWndName, int nGroup)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Toggle_SetGroup ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIToggle pToggle = item.GetComponent<UIToggle>();
        if (pToggle)
        {
            pToggle.group = nGroup;
        }
    }

    public void ProgressBar_SetValue(string szWndName, float fValue)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ProgressBar_SetValue ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIProgressBar pProgressbar = item.GetComponent<UIProgressBar>();
        if (pProgressbar)
        {
            pProgressbar.value = fValue;
        }
    }

    public float ProgressBar_GetValue(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ProgressBar_GetValue ERR ?? ChildWnd is null !! " + szWndName);
            return 0.0f;
        }

        UIProgressBar pProgressbar = item.GetComponent<UIProgressBar>();
        if (pProgressbar)
        {
            return pProgressbar.value;
        }
        return 0.0f;
    }

    /// <summary>
    /// NGUI snaps the progress value to this many steps; 0 leaves it continuous.
    /// </summary>
    public void ProgressBar_SetSteps(string szWndName, int nValue)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ProgressBar_SetSteps ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIProgressBar pProgressbar = item.GetComponent<UIProgressBar>();
        if (pProgressbar)
        {
            pProgressbar.numberOfSteps = nValue;
        }
    }

    /// <summary>
    /// Returns 0 both for an unknown name and for a child without a UISlider.
    /// </summary>
    public float SliderBar_GetValue(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ProgressBar_GetValue ERR ?? ChildWnd is null !! " + szWndName);
            return 0.0f;
        }

        UISlider slider = item.GetComponent<UISlider>();
        if (slider == null)
        {
            return 0.0f;
        }
        return slider.value;
    }

    public void SliderBar_SetValue(string szWndName, float fValue)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ProgressBar_GetValue ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UISlider slider = item.GetComponent<UISlider>();
        if (slider == null)
        {
            return;
        }
        slider.value = fValue;
    }

    //为ProgressBar注册ChangeValue事件
    public void SetOnChangeFunc(string szWndName, LuaFunction funcOnChange)
    {
        // Each call appends another delegate, so registering twice makes the Lua function run
        // twice per change; it gets the bar's current value.
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.SetOnChangeFunc ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIProgressBar progressBar = item.GetComponent<UIProgressBar>();
        if (progressBar)
        {
            EventDelegate.Add(progressBar.onChange, new EventDelegate.Callback(()=>{ funcOnChange.Call(progressBar.value); }));
        }
    }

    public void Input_SetText(string szWndName, string szText)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Input_SetText ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIInput input = item.GetComponent<UIInput>();
        if (input)
        {
            input.value = szText;
        }
    }

    public void Input_SetDefaultText(string szWndName, string szText)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Input_SetDefaultText ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIInput input = item.GetComponent<UIInput>();
        if (input)
        {
            input.defaultText = szText;
        }
    }

    /// <summary>
    /// Turning the collider off stops the child from receiving NGUI touch events.
    /// </summary>
    public void SetBoxColliderEnable(string szWndName, bool bEnable)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.SetBoxColliderEnable ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        BoxCollider boxCollider = item.GetComponent<BoxCollider>();
        if (boxCollider)
        {
            boxCollider.enabled = bEnable;
        }
    }

    /// <summary>
    /// Logs separately for a missing child and for a child without a UIInput, returning an empty
    /// string in both cases.
    /// </summary>
    public string Input_GetText(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Input_GetText ERR ?? ChildWnd is null !! " + szWndName);
            return string.Empty;
        }

        UIInput input = item.GetComponent<UIInput>();
        if (!input)
        {
            LogConsole("WndCom.Input_GetText ERR ?? input is null !! " + szWndName);
            return string.Empty;
        }
        return input.value;
    }

    public void Input_SetCharLimit(string szWndName, int nLimit)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Input_SetCharLimit ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIInput input = item.GetComponent<UIInput>();
        input.characterLimit = nLimit; 
    }

	//PopupList
    public void PopupList_AddItem(string szWndName,string szText)
    {
        // Items are appended as given, with no check for duplicates.
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.PopupList_AddText ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIPopupList Popuplist = item.GetComponent<UIPopupList>();
        if (Popuplist)
        {
            Popuplist.items.Add(szText);
        }
    }

    public void PopupList_Clear(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.PopupList_Clear ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIPopupList Popuplist = item.GetComponent<UIPopupList>();
        if (Popuplist)
        {
            Popuplist.items.Clear();
        }
    }

    /// <summary>
    /// Setting the value selects the matching entry and raises the popup's onChange, which reaches
    /// Lua if it was registered.
    /// </summary>
    public void PopupList_Select(string szWndName, string szValue)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.PopupList_Clear ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIPopupList Popuplist = item.GetComponent<UIPopupList>();
        if (Popuplist)
        {
            Popuplist.value = szValue;
        }
    }

	//Text list
    public void TextList_AddText(string szWndName, string szText)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.TextList_AddText ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITextList textlist = item.GetComponent<UITextList>();
        if (textlist)
        {
            textlist.Add(szText);
        }
    }

    public void TextList_Clear(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.TextList_Clear ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITextList textlist = item.GetComponent<UITextList>();
        if (textlist)
        {
            textlist.Clear();
        }
    }

    //纹理图片换图
    public void Texture_SetTexture(string szWndName, string szTexturePath)
    {
        // The child and its texture are checked now, but only the name is handed to the callback,
        // which looks the child up again when the load completes; overlapping loads are applied in
        // completion order.
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            LogConsole("WndCom.Texture_SetTexture ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITexture texture = Item.GetComponent<UITexture>();
        if (texture == null)
        {
            LogConsole("WndCom.Texture_SetTexture ERR ?? texture is null !! " + szWndName);
            return;
        }
        ResourceLoader.LoadResourceAsync(szTexturePath, OnFinishLoadTextureRes, szWndName);
    }

    //URL纹理图片换图
    public void Texture_SetUrlTexture(string szWndName, string szImgUrl, bool bRemote = false)
    {
        // The download and assignment are delegated to UiManager; bRemote is passed through
        // unchanged.
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            LogConsole("WndCom.Texture_SetUrlTexture ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITexture texture = Item.GetComponent<UITexture>();
        if (texture == null)
        {
            LogConsole("WndCom.Texture_SetUrlTexture ERR ?? texture is null !! " + szWndName);
            return;
        }
        UiManager.LoadWebTexture(szImgUrl, texture, bRemote);
    }

    /// <summary>
    /// A duration of 0 sets the scale immediately; otherwise a one-shot TweenScale runs from the
    /// current scale. The z scale is fixed at 1 in both cases.
    /// </summary>
    public void Wnd_Scale(string szWndName, float fx, float fy, float fTime = 0)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            LogConsole("WndCom.Texture_SetSize ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        if (fTime == 0)
        {
            Item.localScale = new Vector3(fx, fy, 1);
            return;
        }

        // A TweenScale is added on first use and reused afterwards.
        TweenScale mTween = Item.GetComponent<TweenScale>();
        if (mTween == null)
        {
            Item.gameObject.AddComponent<TweenScale>();
            mTween = Item.GetComponent<TweenScale>();
        }

        mTween.from = Item.localScale;
        mTween.to = new Vector3(fx, fy, 1);
        mTween.duration = fTime;
        mTween.style = UITweener.Style.Once;
        mTween.ResetToBeginning();
        mTween.enabled = true;
    }

    /// <summary>
    /// Instance callback for Texture_SetTexture; param is the child name, and an asset that is not
    /// a Texture leaves the texture empty.
    /// </summary>
    public void OnFinishLoadTextureRes(object obj, object param)
    {
        string szWndName = param as string;
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            LogConsole("WndCom.Texture_SetTexture ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITexture texture = Item.GetComponent<UITexture>();
        if (texture == null)
        {
            LogConsole("WndCom.Texture_SetTexture ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        texture.mainTexture = obj as Texture;
    }

    /***************** scroll view ********************/				
    //客户端动态scroll view完成初始化设定（读表完成后有确切的Items数量之后才可以调用）
    //重要前提：游戏UI界面层级树结构:ScrollView/Grid(带UIGrid)/Cell_01,Cell_02,Cell_03,...... (带UIDragScrolview,XScript)
    //附加考虑：Cell可能是异形，并且出现在complex UI里面（其他类型Item组合在一起）
    //UIScroll View初始化回调，如果是竖的则第一个item默认位于最顶部，如果是横行则默认位于最左端
    public void InitScrollView(string szWndName)
    {
        // Expects a CustomScrollView on the named child with a direct child "Grid" that holds a
        // CustomGrid; any failure, including an unknown name, is caught and logged.
        Transform Item = FindChildTransform(szWndName);

        try
        {
            CustomScrollView scrollView = Item.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }

            UIPanel pPanel = Item.GetComponent<UIPanel>();
            // The grid start is offset by half the clip size along the scroll axis, using the clip
            // region's height (w) when vertical and its width (z) when horizontal; a vertical
            // 400×800 clip gives InitGrid(0, 400).
            if (scrollView.movement == CustomScrollView.Movement.Vertical)
            {
                grid.InitGrid(0.0f, pPanel.baseClipRegion.w / 2);
            }
            else
            {
                grid.InitGrid(pPanel.baseClipRegion.z / 2, 0.0f);
            }
        }
        catch (Exception e)
        {
            LogConsole("InitScrollView fail !! " + e.ToString());
        }
    }

    /// <summary>
    /// Unlike InitScrollView this works on this component's own object, which must itself be the
    /// scroll view.
    /// </summary>
    public void UpdateScrollView(int nCount)
    {
        try
        {
            CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }

            // The spring is stopped before the item count changes so it doesn't keep pulling
            // toward an old position.
            scrollView.DisableSpring();
            grid.UpdateCount(nCount);
        }
        catch (Exception e)
        {
            LogConsole("UpdateScrollView fail !! " + e.ToString());
        }
    }

    public void ScrollViewGoToIndex(string szWndName,int nIndex)
    {
        // szWndName only appears in the log messages; the scroll view is this component's own
        // object.
        CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();

      
        if (scrollView == null)
        {
            LogConsole("ScrollViewGoToIndex  scrollView is Nill!! " + szWndName);
            return;
        }

        // This method has no try block, so an exception from a missing "Grid" child reaches the
        // caller instead of being logged.
        CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
        if (grid == null)
        {
            LogConsole("ScrollViewGoToIndex  grid is null !! " + szWndName);
            return;
        }

        grid.GoToIndex(nIndex);
    }

    /// <summary>
    /// These helpers use this component's own scroll view and hand the request to its grid;
    /// failures are logged and the Is* queries then return false.
    /// </summary>
    public void ScrollViewGoTop()
    {
        try
        {
            CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }
            grid.GoTop();
        }
        catch (Exception e)
        {
            LogConsole("UpdateScrollView fail !! " + e.ToString());
        }
    }

    public void ScrollViewGoBottom()
    {
        try
        {
            CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }
            grid.GoBottom();
        }
        catch (Exception e)
        {
            LogConsole("UpdateScrollView fail !! " + e.ToString());
        }
    }

    public bool ScrollViewIsTop()
    {
        try
        {
            CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }
            return grid.IsTop();
        }
        catch (Exception e)
        {
            LogConsole("UpdateScrollView fail !! " + e.ToString());
            return false;
        }
    }

    public bool ScrollViewIsBottom()
    {
        try
        {
            CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }
            return grid.IsBottom();
        }
        catch (Exception e)
        {
            LogConsole("UpdateScrollView fail !! " + e.ToString());
            return false;
        }
    }

    /// <summary>
    /// The Lua table is forwarded to the grid unchanged; its layout is up to CustomGrid.
    /// </summary>
    public void UpdateItemHeight(LuaTable tbItems)
    {
        try
        {
            CustomScrollView scrollView = gameObject.GetComponent<CustomScrollView>();
            if (scrollView == null)
            {
                throw new Exception("scrollView is null !!");
            }
            CustomGrid grid = scrollView.transform.FindChild("Grid").GetComponent<CustomGrid>();
            if (grid == null)
            {
                throw new Exception("grid is null !!");
            }

            grid.UpdateItemHeight(tbItems);
        }
        catch (Exception e)
        {
            LogConsole("UpdateScrollItems fail !! " + e.ToString());
        }
    }

    public void UpdateDragScrollView(string szWndName)
    {
        // Rebuilds the bounds of the nearest parent CustomScrollView so that they cover the named
        // widget; every missing piece makes it return silently.
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        { return; }

        UIWidget pSelfWidget = tfSelf.GetComponent<UIWidget>();
        if (!pSelfWidget)
        { return; }

        CustomScrollView pScrollView = NGUITools.FindInParents<CustomScrollView>(tfSelf.gameObject);
        UIPanel pPanel = pScrollView != null ? pScrollView.GetComponent<UIPanel>() : null;

        if (pScrollView == null || pPanel == null)
        { return; }

        // A 1-unit box is placed at (−x, y − max(widget height, panel height), z) and grown to
        // include the widget's position. Example: position (20, 100), widget height 500, panel
        // height 300 gives y bounds from −400.5 to 100.
        Vector3 vecCenter = new Vector3();
        vecCenter.x = -tfSelf.localPosition.x;

        //! 开宝箱后奖励过多 加入卷轴 scrollview 滑不全           //开宝箱给太多宝石 宝箱界面 宝石滑块
        vecCenter.y = tfSelf.localPosition.y - ((pSelfWidget.height > pPanel.height) ? pSelfWidget.height : pPanel.height);

        vecCenter.z = tfSelf.localPosition.z;

        Bounds bounds = new Bounds(vecCenter, Vector3.one); 
        bounds.Encapsulate(tfSelf.localPosition);

        pScrollView.bounds = bounds;
        // Scrollbars are refreshed and the content is snapped back inside the new bounds
        // immediately.
        pScrollView.UpdateScrollbars(true);
        pScrollView.RestrictWithinBounds(true);

    }

    public void DragScrollViewGoTop(string szWndName)
    {
        // Resets the clipping of the nearest parent scroll view panel so the content shows from
        // the top.
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        { return; }

        UIWidget pSelfWidget = tfSelf.GetComponent<UIWidget>();
        if (!tfSelf)
        { return; }

        CustomScrollView pScrollView = NGUITools.FindInParents<CustomScrollView>(tfSelf.gameObject);
        UIPanel pPanel = pScrollView != null ? pScrollView.GetComponent<UIPanel>() : null;

        if (pScrollView == null || pPanel == null)
        { return; }

        // Panel y and clip offset y are shifted in opposite directions, so their sum stays the
        // same. Example: y 50, offset −50, softness 4 gives y 4 and offset −4, sum 0 before and
        // after. The x offset becomes 0 and z becomes 0.
        float fPosY = pPanel.transform.localPosition.y + pPanel.clipOffset.y;
        float fPosX = pPanel.transform.localPosition.x;

        float fClipSoftnessY = pPanel.clipSoftness.y;
        pPanel.transform.localPosition = new Vector3(fPosX, fPosY + fClipSoftnessY, 0);
        pPanel.clipOffset = new Vector2(0, -fClipSoftnessY);
    }

    //改变scroll view 滚动条
    public void ResizeScrollViewBound(string szWndName, float fMin, float fMax)
    {
        // Sets the scrollable extent along the view's movement axis only; the other axis is fixed
        // at 0.
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        { return; }

        CustomScrollView pScrollView = tfSelf.GetComponent<CustomScrollView>();
        if (!pScrollView)
        { return; }
        Bounds bounds;

        bool isHorizontal = pScrollView.movement == CustomScrollView.Movement.Horizontal;
        if (isHorizontal)
        {
            // A 1-unit box at fMin is grown to reach fMax; fMin −100 and fMax 500 give x bounds
            // from −100.5 to 500.
            bounds = new Bounds(new Vector3(fMin, 0), Vector3.one);
            bounds.Encapsulate(new Vector3(fMax, 0));
        }
        else
        {
            bounds = new Bounds(new Vector3(0, fMin), Vector3.one);
            bounds.Encapsulate(new Vector3(0, fMax));
        }

        pScrollView.bounds = bounds;
        pScrollView.UpdateScrollbars(true);
        // Only the movement axis is restricted, so the cross axis keeps its current position.
        pScrollView.RestrictWithinBounds(true, isHorizontal, !isHorizontal);
    }

    /**********用于置顶**********/
    public void SpringPanel_SetEnabled(string szWndName, bool bEnabled)
    {
        // Turning the SpringPanel off stops any spring-driven scroll movement that is in progress.
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.SpringPanel_SetEnabled ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        SpringPanel springPanel = item.GetComponent<SpringPanel>();
        if (springPanel)
        {
            springPanel.enabled = bEnabled;
        }
    }


    /************************************************************************/
    /* 动态创建                                                                     */
    /************************************************************************/
    public void CreateWnd(string szWndName, string szNewWndName = "", string szExtName = "")
    {
        // Clones the named child under the same parent with the same local transform and registers
        // the clone through InitChildWnd.
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            Debug.LogError("WndCom::CreateItem ERR ?? ChildWnd is null !! " + szWndName + "\t" + szExtName);
            return;
        }

        Transform wnd = GameObject.Instantiate(item) as Transform;
        if (wnd == null)
        {
            Debug.LogError("WndCom::CreateItem ERR ?? obj is null !! " + szWndName + "\t" + szExtName);
            return;
        }

        wnd.SetParent(item.parent);
        wnd.position = item.position;
        wnd.rotation = item.rotation;
        // The local values are assigned after the world ones, so they decide the final placement.
        wnd.localRotation = item.localRotation;
        wnd.localPosition = item.localPosition;
        wnd.localScale = item.localScale;
        // Without a new name the clone keeps the source name; once InitChildWnd adds the suffix
        // the key may already be taken, and the clone is then not registered. Example: "Cell" with
        // suffix "_5" is stored as "Cell_5".
        if (szNewWndName != string.Empty)
        {
            wnd.name = szNewWndName;
        }
        else
        {
            wnd.name = item.name;
        }
        // The clone's children are renamed with the same suffix, so they are only reachable by
        // name when the suffix makes them unique.
        InitChildWnd(wnd, szExtName);
    }

    /************************************************************************/
    /* 以下为动画相关函数                                                                       */
    /************************************************************************/
    public void Tween_FillAmountPlay(string szWndName, float from, float to, float duration)
    {
        // Same as the callback version with no finish callback, so any callback set earlier on the
        // reused tween stays attached.
        Tween_FillAmountPlayWhithCallback(szWndName, from, to, duration, null);
    }

    public void Tween_FillAmountPlayWhithCallback(string szWndName, float from, float to, float duration, LuaFunction callback)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Tween_SpriteFillmentPlay ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // A TweenFillAmount is added on first use and reused afterwards.
        TweenFillAmount spriteFillTween = item.GetComponent<TweenFillAmount>();
        if (!spriteFillTween)
        {
            spriteFillTween = item.gameObject.AddComponent<TweenFillAmount>();
        }
        spriteFillTween.from = from;
        spriteFillTween.to = to;
        spriteFillTween.duration = duration;
        if (callback != null)
        {
            // The callback replaces the one of an earlier call on the reused tween.
            spriteFillTween.SetOnFinished(new EventDelegate.Callback(() => { callback.Call(); }));
        }
        // The tween is rewound before playing forward, so it always starts at the new from value.
        spriteFillTween.ResetToBeginning();
        spriteFillTween.PlayForward();
    }

    public void Tween_ProgressBarWhithCallback(string szWndName, float from, float to, float duration, LuaFunction callback)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Tween_ProgressBarWhithCallback ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // Unlike the fill tween, this does not add a TweenProgressBar; the child must already have
        // one.
        TweenProgressBar progressTween = item.GetComponent<TweenProgressBar>();

        if (!progressTween )
        {
            LogConsole("WndCom.Tween_ProgressBarWhithCallback ERR ?? TweenFillAmount is null !! " + szWndName);
            return;
        }
        progressTween.from = from;
        progressTween.to = to;
        progressTween.duration = duration;
        if (callback != null)
        {
            progressTween.SetOnFinished(new EventDelegate.Callback(() => { callback.Call(); }));
        }
        progressTween.ResetToBeginning();
        progressTween.PlayForward();
    }

    public void PlayProgressBarAni(string szWndName,int nBegin,int nEnd,float fBeginPer,float fEndPer)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.PlayProgressBarAni ?? ChildWnd is null !! " + szWndName);
            return;
        }
        ProgressBarAni progressAni = item.GetComponent<ProgressBarAni>();
        if (!progressAni)
        {
            LogConsole("WndCom.PlayProgressBarAni ERR ?? ProgressBarAni is null !! " + szWndName);
            return;
        }
        progressAni.PlayAni(nBegin, nEnd, fBeginPer, fEndPer);
    }
    /// <summary>
    /// Restarts every tweener on the child whose tweenGroup equals nGroupId and disables all
    /// others; e.g. with tweens in groups 0, 1, 1 and nGroupId 1, two play and one stops.
    /// </summary>
    public void Tween_Play(string szWndName, int nGroupId = 0)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.Tween_Play ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITweener[] tweeners = item.GetComponents<UITweener>();
        foreach (UITweener tween in tweeners)
        {
            if (tween.tweenGroup == nGroupId)
            {
                tween.ResetToBeginning();
                tween.enabled = true;
            }
            else
            {
                tween.enabled = false;
            }
        }
    }

    //支持循环播放动效，程序最好检测是否正在播放
    public void Tween_RunWhithStartPos(string szWndName, float fFromX, float fFromY, float fToX, float fToY, float fDuration)
    {
        // Positions are local with z set to 0; a TweenPosition is added on first use.
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.Tween_RunWhithStartPos ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        TweenPosition mTween = item.GetComponent<TweenPosition>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenPosition>();
            mTween = item.GetComponent<TweenPosition>();
            mTween.from = item.localPosition;
        }
        // Rewinding happens before the new from and to values are set.
        mTween.ResetToBeginning();
        mTween.from = new Vector3(fFromX, fFromY, 0);
        mTween.to = new Vector3(fToX, fToY, 0);
        mTween.duration = fDuration;
        mTween.enabled = true;
        mTween.style = UITweener.Style.Once;
    }

    /// <summary>
    /// The TweenScale is added when missing and reused; style Once means it stops at the end scale.
    /// </summary>
    public void Tween_RunScale(string szWndName, float fStartX, float fStartY, float fEndX, float fEndY, float fDuration)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.Tween_RunScale ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        TweenScale mTween = item.GetComponent<TweenScale>();
        if (mTween == null)
        {
            mTween = item.gameObject.AddComponent<TweenScale>();

        }
        // The scale tween sets z to 0 in both ends.
        mTween.from = new Vector3(fStartX, fStartY, 0);
        mTween.to = new Vector3(fEndX, fEndY, 0);
        mTween.duration = fDuration;
        mTween.ResetToBeginning();
        mTween.enabled = true;
        mTween.style = UITweener.Style.Once;
    }

    /// <summary>
    /// Rewinds the tween, then fades from fFrom to fTo once over fDuration.
    /// </summary>
    public void Tween_AlphaWithStart(string szWndName, float fFrom, float fTo, float fDuration)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.Tween_AlphaWith ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        TweenAlpha mTween = item.GetComponent<TweenAlpha>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenAlpha>();
            mTween = item.GetComponent<TweenAlpha>();
        }
        mTween.ResetToBeginning();
        mTween.from = fFrom;
        mTween.to = fTo ;
        mTween.duration = fDuration;
        mTween.enabled = true;
        mTween.style = UITweener.Style.Once;
    }

    /// <summary>
    /// Pins the position tween to the current position, so a later reset or replay of that tween
    /// leaves the child where it is.
    /// </summary>
    public void Tween_SetPos(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        TweenPosition mTween = item.GetComponent<TweenPosition>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenPosition>();
            mTween = item.GetComponent<TweenPosition>();
        }

        Vector3 vecCur = item.localPosition;
        mTween.from = vecCur;
        mTween.to = vecCur;
    }

    /// <summary>
    /// Same idea as Tween_SetPos for the rotation tween: both ends become the current local angles.
    /// </summary>
    public void Tween_SetRotate(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        TweenRotation mTween = item.GetComponent<TweenRotation>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenRotation>();
            mTween = item.GetComponent<TweenRotation>();
        }
        Vector3 vecEuler = item.localRotation.eulerAngles;

        mTween.from = vecEuler;
        mTween.to = vecEuler;
    }

    /// <summary>
    /// Does nothing when the child is already within 0.5 units of the target on both x and y; e.g.
    /// at (10, 20), a target of (10.3, 19.8) is skipped.
    /// </summary>
    public void Tween_Run(string szWndName, float fToX, float fToY, float fDuration)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        if (Mathf.Abs(item.localPosition.x - fToX) < 0.5f
            && Mathf.Abs(item.localPosition.y - fToY) < 0.5f)
        {
            return;
        }

        TweenPosition mTween = item.GetComponent<TweenPosition>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenPosition>();
            mTween = item.GetComponent<TweenPosition>();
        }

        // The tween starts from wherever the child is now, even mid-way through an earlier tween.
        mTween.from = item.localPosition;
        mTween.to = new Vector3(fToX, fToY, 0);
        mTween.duration = fDuration;
        mTween.style = UITweener.Style.Once;
        mTween.ResetToBeginning();
        mTween.enabled = true;
    }

    public void Tween_RunFromTo(string szWndName, float fFromX, float fFromY, float fToX, float fToY, float fDuration)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        //开始坐标为target，转化为本地坐标系坐标
        Vector3 vecFrom = gameObject.transform.InverseTransformPoint(new Vector3(fFromX, fFromY,0));
        // The half-unit skip test compares the converted start with the target, not the child's
        // current position.
        if (Mathf.Abs(vecFrom.x - fToX) < 0.5f
            && Mathf.Abs(vecFrom.y - fToY) < 0.5f)
        {
            return;
        }

        TweenPosition mTween = item.GetComponent<TweenPosition>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenPosition>();
            mTween = item.GetComponent<TweenPosition>();
        }

        mTween.from = vecFrom;
        mTween.to = new Vector3(fToX, fToY, 0);
        mTween.duration = fDuration;
        mTween.style = UITweener.Style.Once;

        mTween.ResetToBeginning();
        mTween.enabled = true;

        // EventDelegate.Set replaces earlier finish handlers, so only one end notification fires
        // per run.
        EventDelegate.Set(mTween.onFinished, Tween_RunFromToCallBack);
    }

    public void Tween_RunFromToCallBack()
    {
        // The end of a Tween_RunFromTo move is always reported to Lua as a panel-move-end on
        // "Main".
        LuaManager.Call("Ui:OnWndEvent", (int)UI_EVENT.emON_PANELMOVEEND, m_tbComLua, "Main");
    }

    //提供实时关闭功能
    public void Tween_Disable(string szWndName)
    {
        // Stops every tweener on the child where it currently is, without rewinding or changing
        // group settings.
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.Tween_Disable ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITweener[] tweeners = item.gameObject.GetComponents<UITweener>();
        for (int i = 0; i < tweeners.Length; ++i)
        {
            tweeners[i].enabled = false;
        }
    }

    public void Tween_Reset(string szWndName, int nGroupId = 0)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.Tween_Reset ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // Rewinds only the tweeners of the given group; they are neither enabled nor disabled
        // here.
        UITweener[] tweeners = item.GetComponents<UITweener>();
        foreach (UITweener tween in tweeners)
        {
            if (tween.tweenGroup == nGroupId)
            {
                tween.ResetToBeginning();
            }
        }
    }

    public void Tween_Rotate(string szWndName, float x, float y, float z, float w, float fDuration)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.Tween_Rotate ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        TweenRotation mTween = item.GetComponent<TweenRotation>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenRotation>();
            mTween = item.GetComponent<TweenRotation>();
        }
        // The tween runs from the current local Euler angles toward the given quaternion in Euler
        // form.
        mTween.from = item.localRotation.eulerAngles;
        // The target quaternion is converted to Euler angles.
        mTween.to = new Quaternion(x, y, z, w).eulerAngles;

        mTween.duration = fDuration;
        mTween.style = UITweener.Style.Once;
        mTween.ResetToBeginning();
        mTween.enabled = true;
    }

    /// <summary>
    /// Rotates about z only: the target's x and y angles are fixed at 0, whatever the child's
    /// current x and y rotation is.
    /// </summary>
    public void Tween_Rotate(string szWndName,  float z, float fDuration)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        TweenRotation mTween = item.GetComponent<TweenRotation>();
        if (mTween == null)
        {
            item.gameObject.AddComponent<TweenRotation>();
            mTween = item.GetComponent<TweenRotation>();
        }
        mTween.from = item.localRotation.eulerAngles;
        mTween.to = new Vector3(0, 0, z);

        mTween.duration = fDuration;
        mTween.style = UITweener.Style.Once;
        mTween.ResetToBeginning();
        mTween.enabled = true;
    }


    //number in ui
    public void NumberAni_SetNumberDirect(string szWndName, int nNumber, bool bHideZero = false)
    {
        // Shows the number on the NumberAni immediately, while NumberAni_SetNumber passes the
        // change to NumberAni's SetNumber.
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.NumberAni_SetNumber ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        NumberAni component = item.GetComponent<NumberAni>();
        if (component)
        {
            component.SetNumberDirect(nNumber, bHideZero);
        }
    }

    public void NumberAni_SetNumber(string szWndName ,  int nNumber , bool bHideZero = false)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.NumberAni_SetNumber ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        NumberAni component = item.GetComponent<NumberAni>();
        if (component)
        {
            component.SetNumber(nNumber, bHideZero);
        }
    }

    /// <summary>
    /// Returns 0 both for an unknown name and for a child without NumberAni.
    /// </summary>
    public float NumberAni_GetAniTime(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.NumberAni_SetNumber ERR ?? ChildWnd is null !! " + szWndName);
            return 0;
        }

        NumberAni component = item.GetComponent<NumberAni>();
        if (component == null)
        {
            return 0;
        }
        return component.AnimationTime;
    }

    /// <summary>
    /// Reads the NumberAni's stored nNumber field.
    /// </summary>
    public int NumberAni_GetValue(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.NumberAni_SetNumber ERR ?? ChildWnd is null !! " + szWndName);
            return 0;
        }

        NumberAni component = item.GetComponent<NumberAni>();
        if (component == null)
        {
            return 0;
        }
        return component.nNumber;
    }

    //改变而ui盒子的位置
    public void ChangePosition(string szWndName, float x, float y, float z = 0)
    {
        // Sets the local position, relative to the child's parent.
        Transform item = FindChildTransform(szWndName);
        if(item == null)
        {
            LogConsole("WndCom.ChangeLocalPosition ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }
        
        item.localPosition = new Vector3(x, y, z);
    }

    //这是裁剪panel 裁剪框左上角位置，直接调用可能不能实现预期效果
    public void ChangePanelOffset(string szWndName, float x, float y)
    {
        // Sets the clip offset of the child's UIPanel only; the panel's transform does not move.
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            LogConsole("WndCom.ChangePanelOffset ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UIPanel panel = item.GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.clipOffset = new Vector2(x, y);
        }
    }

    //获得相应的盒子的位置getposition
    public Vector3 GetPosition(string szWndName)
    {
        // Local position; GetRealPosition and GetWorldPosition give the world-based alternatives.
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.GetPosition ERR ?? ChildWnd is null !! " + szWndName);
            return Vector3.zero;
        }

        return item.localPosition;
    }

    public Vector3 GetRealPosition(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.GetRealPosition ERR ?? ChildWnd is null !! " + szWndName);
            return Vector3.zero;
        }

        // The world position is divided by the UIRoot x scale, the same conversion used for click
        // coordinates, so both are in the same units; world (1.5, −0.5) with scale 0.0025 gives
        // (600, −200).
        float screenScale = UIRoot.GetScale(gameObject).x;

        return item.position / screenScale;
    }

    public Vector3 GetWorldPosition(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.GetRealPosition2 ERR ?? ChildWnd is null !! " + szWndName);
            return Vector3.zero;
        }
        return item.position;
    }

    public Vector3 GetRelativePosition(string szWndName, float x, float y, float z = 0)
    {
        Transform tf = FindChildTransform(szWndName);
        if (!tf)
        {
            LogConsole("WndCom.GetRelativePosition ERR ?? ChildWnd is null !! " + szWndName);
            return Vector3.zero;
        }
        // Converts a world-space point into the named child's local space.
        return tf.transform.InverseTransformPoint(new Vector3(x, y, z));
    }

    /// <summary>
    /// Copies the world position of a child of another WndCom onto a child of this one, so the two
    /// may have different parents.
    /// </summary>
    public void ChangeWnd2SamePosition(string szWndName, WndCom pPanel, string szWndName2)
    {
        Transform item = FindChildTransform(szWndName);
        Transform tf = pPanel.FindChildTransform(szWndName2);

        if (!item)
        {
            LogConsole("WndCom.GetPosition ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        item.transform.position = tf.position;
    }

    //改变当前组件的旋转
    public void ChangeRotate(string szWndName, float x, float y, float z, float w)
    {
        // Assigns a world rotation from raw quaternion components, while GetRotate reads the local
        // one.
        Transform item = FindChildTransform(szWndName);
        if(!item)
        {
            LogConsole("WndCom.ChangeRotate ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        item.rotation = new Quaternion(x,y,z , w);
    }

    public Quaternion GetRotate(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ChangeRotate ERR ?? ChildWnd is null !! " + szWndName);
            // An unknown name returns this component's own local rotation rather than identity.
            return this.transform.localRotation;
        }

        return item.localRotation;
    }

    public void ChangeScale(string szWndName, float fX, float fY, float fZ)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ChangeScale ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        item.localScale = new Vector3(fX, fY, fZ);
    }

    /// <summary>
    /// Returns zero scale for an unknown name, which callers can tell apart from a real scale.
    /// </summary>
    public Vector3 GetScale(string szWndName)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            LogConsole("WndCom.ChangeScale ERR ?? ChildWnd is null !! " + szWndName);
            return Vector3.zero;
        }

        return item.localScale;
    }

    /// <summary>
    /// Adds nDepth to every widget in the subtree, the start node included; unlike
    /// UpdateChildPanelDepth the recursion also passes through nodes without a widget.
    /// </summary>
    void WidgetChangeDepth(Transform tf, int nDepth)
    {
        int nCount = tf.childCount;
        for (int i = 0; i < nCount; ++i)
        {
            WidgetChangeDepth(tf.GetChild(i), nDepth);
        }

        UIWidget pWidget = tf.GetComponent<UIWidget>();
        if (pWidget == null)
        {
            return;
        }
 
        pWidget.depth += nDepth;

    }

    /// <summary>
    /// Fails silently on an unknown name or a child without UIWidget.
    /// </summary>
    public void Widget_ChangeAlpha(string szWndName, float alpha)
    {
        Transform tf = FindChildTransform(szWndName);
        if (!tf)
        {
            return;
        }

        UIWidget pWidget = tf.GetComponent<UIWidget>();
        if (pWidget == null)
        {
            return;
        }
        pWidget.alpha = alpha;
    }

    //改变物体的深度
    public void Widget_ChangeDepth(string szWndName, int nDepth )
    {
        // Shifts the depth of the named child and all widgets beneath it by nDepth.
        Transform tf = FindChildTransform(szWndName);
        if (!tf)
        {
            return;
        }
        WidgetChangeDepth(tf, nDepth);
    }

    /// <summary>
    /// Reads a UIPanel's depth, not a widget's; both a missing child and a child without a panel
    /// give 0.
    /// </summary>
    public int GetDepth(string szWndName)
    {
        Transform tf = FindChildTransform(szWndName);
        if (!tf)
        {
            return 0;
        }
        UIPanel panel = tf.GetComponent<UIPanel>();
   
        if (!panel)
        {
            return 0;
        }

        return panel.depth;
    }

    /// <summary>
    /// Sets a world rotation about z only; ChangeLocalRotate below does the same relative to the
    /// parent.
    /// </summary>
    public void ChangeRotate(string szWndName, float z)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        item.rotation = Quaternion.Euler(new Vector3(0, 0, z));
    }

    public void ChangeLocalRotate(string szWndName, float z)
    {
        Transform item = FindChildTransform(szWndName);
        if (item == null)
        {
            return;
        }

        item.localRotation = Quaternion.Euler(new Vector3(0, 0, z));
    }

    /// <summary>
    /// Part 0 goes to the body with a false flag, part 3 to the horse, and every other part id to
    /// ChangeNpcPart with mode 0.
    /// </summary>
    public void NpcView_ChangePartRes(string szWndName, int nPartId, int nResId)
    {

        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            if (nPartId == 0)
            {
                pNpc.ChangePartBody(nResId, false);
            }
            else if (nPartId == 3)
            {
                pNpc.ChangePartHorse(nResId);
            }
            else
            {
                pNpc.ChangeNpcPart(nPartId, nResId, 0);
            }
        }
    }

    public void NpcView_ChangePartEffect(string szWndName, int nPartId, int nResId)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc == null)
        {
            return;
        }
        // The body and horse parts (0 and 3) take no effect; other parts call ChangeNpcPart with
        // mode 1.
        if (nPartId == 3 || nPartId == 0)
        {
            return;
        }

        pNpc.ChangeNpcPart(nPartId, nResId, 1);
    }

    /// <summary>
    /// Unlike part 0 in NpcView_ChangePartRes, the body change here passes true.
    /// </summary>
    public void NpcView_ShowNpc(string szWndName, int nResId)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.ChangePartBody(nResId, true);
        }
    }

    /// <summary>
    /// The NpcView helpers below all fail silently when the child or its NpcView is missing.
    /// </summary>
    public void NpcView_SetModePos(string szWndName, float x, float y, float z)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.SetModePos(x, y, z);
        }
    }

    public void NpcView_SetAnimationSpeed(string szWndName, float fSpeed)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.SetAnimationSpeed(fSpeed);
        }
    }

    public void NpcView_SetWeaponState(string szWndName, int nState)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.SetWeaponState(nState);
        }
    }

    public void NpcView_SetScale(string szWndName, float fScale)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }
        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.SetScale(fScale);
        }
    }

    public void NpcView_Open(string szWndName)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.Open();
        }
    }

    public void NpcView_Close(string szWndName)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.Close();
        }
    }

    public void NpcView_ChangeDir(string szWndName, int nChangeAngleX, bool bAltValue)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }
        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            pNpc.ChangeDir(nChangeAngleX, bAltValue);
        }
    }

    //return animaiton 持续时间
    public float NpcView_PlayAnimation(string szWndName, string szAnimation, float fCross, bool bLoop)
    {
        // Returns the duration reported by NpcView.PlayAnimation, or 0 when the child or NpcView
        // is missing.
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return 0;
        }

        NpcView pNpc = Item.GetComponent<NpcView>();
        if (pNpc)
        {
            return pNpc.PlayAnimation(szAnimation, fCross, bLoop);
        }
        return 0;
    }

	public void NpcViewSetTextureToCamera(string szWndName)
    {
        // Shows the shared render texture from NpcViewMgr on the child's UITexture.
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            LogConsole("NpcViewSetTextureToCamera ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        UITexture texture = Item.GetComponent<UITexture>();
        if (texture == null)
        {
            LogConsole("NpcViewSetTextureToCamera ERR ?? texture is null !! " + szWndName);
            return;
        }

        texture.mainTexture = NpcViewMgr.m_RT;
    }
	
    public void FlyCom_Init(string szWndName ,LuaFunction fnCallBack ,LuaFunction fnCheckStart, double fMaxVoiceTick)
    {
        // Hands the two Lua callbacks and the voice-length limit to the child's IFlyCom.
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        IFlyCom pCom = Item.GetComponent<IFlyCom>();
        if (pCom)
        {
            pCom.m_fnCallBack = fnCallBack;
            pCom.m_fnCheckStart = fnCheckStart;
            pCom.m_fMaxVoiceTick = fMaxVoiceTick;
        }
    }

    /// <summary>
    /// An anchor is added only when bCreate is true; otherwise a child without UIAnchor is left
    /// unchanged.
    /// </summary>
    public void Anchor_SetInfo(string szWndName, bool bCreate, UIAnchor.Side eSide, float rx, float ry, bool bRunOnlyOnce, bool bEnable)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            return;
        }

        UIAnchor pAnchor = Item.GetComponent<UIAnchor>();
        if (bCreate && pAnchor == null)
        {
            pAnchor = Item.gameObject.AddComponent<UIAnchor>();
        }

        if (pAnchor)
        {
            pAnchor.side = eSide;
            pAnchor.relativeOffset = new Vector2(rx, ry);
            pAnchor.runOnlyOnce = bRunOnlyOnce;
            pAnchor.enabled = bEnable;
        }
    }

    /// <summary>
    /// Refuses a name that is already registered, then loads the prefab asynchronously and lets
    /// OnFinishLoadPrefab attach it under the named child.
    /// </summary>
    public void AddPrefab(string szWndName, string szPrefabPath, string szPrefabName)
    {
        Transform item = FindChildTransform(szWndName);
        Transform tfChildWnd = FindChildTransform(szPrefabName);
        if (!item)
        {
            LogConsole("WndCom.AddPrefab ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        if (tfChildWnd)
        {
            LogConsole("WndCom.AddPrefab ERR ?? Prefab Name is already exist !! " + szWndName);
            return;
        }

        // The name check only runs now, so two pending loads with the same name both complete and
        // the later one replaces the map entry.
        ResourceLoader.LoadResourceAsync(szPrefabPath, OnFinishLoadPrefab, new object[] { this, item, szPrefabName });
    }

    public void PlayParticleSystem(string szWndName)
    {
        // Fails silently when the child or its ParticleSystem is missing.
        Transform tfSelf = FindChildTransform(szWndName);
        if (tfSelf)
        {
            ParticleSystem particle = tfSelf.GetComponent<ParticleSystem>();
            if (particle)
            {
                particle.Play();
            }
        }
    }

    public static void OnFinishLoadPrefab(object obj, object param)
    {
        // Positional parameters from AddPrefab: owning WndCom, parent transform and name to
        // register.
        object[] allParam = param as object[];
        WndCom wndCom = (WndCom)allParam[0];
        Transform parent = (Transform)allParam[1];
        string szPrefabName = (string)allParam[2];
        GameObject goPrefab = obj as GameObject;
        if (goPrefab == null)
        {
        	LogConsole("Load Prefab Failed! Prefab Name " + szPrefabName);
            return;
        }

        GameObject goInstance = GameObject.Instantiate(goPrefab) as GameObject;
        Transform tf = goInstance.transform;
        tf.parent = parent;
        tf.localScale = Vector3.one;
        tf.localRotation = Quaternion.identity;
        // The instance gets the owner's layer so the same UI camera renders it and receives its
        // input.
        tf.gameObject.layer = wndCom.gameObject.layer;
        tf.name = szPrefabName;
        tf.transform.localPosition = Vector3.zero;
        // Only the instance itself is registered, without a suffix and without passing through
        // InitChildWnd, so its own children can't be looked up by name.
        wndCom.m_WndList[tf.name] = tf;
    }

    public string PlayUiAnimation(string szAniName, bool bReload, bool bLoop, params object[] objParam)
    {
        // Passes this component to the animation manager.
        return UiAnimationMgr.PlayUiAnimation(this, szAniName, bReload, bLoop, objParam);
    }

    public void StopUiAnimation(string szAniName)
    {
        UiAnimationMgr.StopUiAnimation(szAniName);
    }

    public void AddButtonGuideClick(string szWndName, int nGuideKey)
    {
        // Only one guide click per component: an earlier one is removed before the new one is
        // attached.
        if (m_nGuideKey > 0 && m_szGuideWnd != null)
        {
            RemoveButtonGuideClick();
        }

        Transform item = FindChildTransform(szWndName);
        // Added with "+=", so a normal click handler from RegisterEvent stays in place alongside
        // the guide handler.
        UIEventListener.Get(item.gameObject).onClick += OnGuideClick;
        m_nGuideKey = nGuideKey;
        m_szGuideWnd = szWndName;
    }

    public void RemoveButtonGuideClick()
    {
        // Uses the stored guide name, then clears key and name so that OnDestroy and
        // AddButtonGuideClick see no active guide.
        Transform item = FindChildTransform(m_szGuideWnd);
        UIEventListener.Get(item.gameObject).onClick -= OnGuideClick;
        m_nGuideKey = 0;
        m_szGuideWnd = null;
    }
    public void ChangePivot(string szWndName, int nPivot)
    {
        Transform item = FindChildTransform(szWndName);
        if (item)
        {
            UIWidget widget = item.GetComponent<UIWidget>();
            // The int is cast straight to UIWidget.Pivot.
            widget.pivot = (UIWidget.Pivot)nPivot;
        }
    }

    //飘字
    public void DoFlyChar(string szWndName, int nType, int nValue)
    {
        Transform item = FindChildTransform(szWndName);
        if (!item)
        {
            return;
        }

        HUDText pText = item.GetComponent<HUDText>();
        if (pText)
        {
            // Adds one floating-text entry with the given type and value; the last argument is
            // always 0.
            pText.Add(nType, nValue, 0);
        }
    }

	//用于 打字机效果的
    public void ResetTypewriterEffect(string szWndName)
    {
        Transform Item = FindChildTransform(szWndName);
        if (Item == null)
        {
            LogConsole("WndCom.ResetTypewriterEffect ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // Restarts the typewriter effect from the first character.
        TypewriterEffect typewriter = Item.GetComponent<TypewriterEffect>();
        if (typewriter)
        {
            typewriter.ResetToBeginning();
        }
    }

    public void ChangeBoxColliderSize(string szWndName, int width, int height, int z = 0, int centerX = 0 , int centerY = 0 )
    {
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        {
            LogConsole("WndCom.PlayAnimationQueued ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // The collider's z size comes from the parameter while its center z is fixed at 0.
        BoxCollider pBox = tfSelf.GetComponent<BoxCollider>();
        if (pBox)
        {
            pBox.size = new Vector3( width, height, z);
            pBox.center = new Vector3( centerX, centerY, 0);
        }
    }

    public void RegisterRedPoint(string szWndName, string szRedPoint)
    {
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        {
            LogConsole("WndCom.RegisterRedPoint ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }
        // A RedPoint component is added on first use so any child can show a red point.
        RedPoint pRP = tfSelf.GetComponent<RedPoint>();
        if (!pRP)
        {
            pRP = tfSelf.gameObject.AddComponent<RedPoint>();
        }

        pRP.RegisterRedPoint(szRedPoint);
    }

    public void UnRegisterRedPoint(string szWndName)
    {
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        {
            LogConsole("WndCom.RegisterRedPoint ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // A child without a RedPoint is ignored.
        RedPoint pRP = tfSelf.GetComponent<RedPoint>();
        if (pRP)
        {
            pRP.UnRegisterRedPoint();
        }
    }

    public void ShowEffect(string szWndName, int nEffectID, int nLoop)
    {
        Transform tfSelf = FindChildTransform(szWndName);
        if (tfSelf == null)
        {
            LogConsole("WndCom.ShowEffect ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        // The effect id is first resolved to a resource path; an id with no path is logged and
        // nothing changes.
        System.String szPath = RepresentSetting.GetEffectRes(nEffectID);
        if (szPath == null)
        {
            Debug.LogError("No Effect Res" + nEffectID);
            return;
        }

        // The effect is kept as the first child. When it has the same id, it is just reactivated;
        // otherwise that first child, if an effect, is destroyed and the new effect is loaded.
        if (tfSelf.childCount > 0)
        {
            Transform childTf = tfSelf.GetChild(0);
            if (childTf)
            {
                if (childTf.name == "Effect" + nEffectID)
                {
                    childTf.gameObject.SetActive(true);
                    return;
                }
                else if (childTf.name.StartsWith("Effect"))
                {
                    UnityEngine.Object.Destroy(childTf.gameObject);
                }
            }
        }

        // The parameter array order must match what LoadEffectFinish reads by position.
        ResourceLoader.LoadResourceAsync(szPath, LoadEffectFinish, new object[] { tfSelf, nLoop, nEffectID });
    }

    public void HideEffect(string szWndName)
    {
        Transform tfSelf = FindChildTransform(szWndName);
        if (tfSelf == null)
        {
            LogConsole("WndCom.HideEffect ERR ?? ChildWnd is null !! " + szWndName);
            return;
        } 

        // Hiding only deactivates the effect, so a later ShowEffect with the same id reactivates
        // it without reloading.
        if (tfSelf.childCount == 0)
        {
            return;
        }
        Transform childTf = tfSelf.GetChild(0);
        if (childTf && childTf.name.StartsWith("Effect"))
        {
            childTf.gameObject.SetActive(false);
        }
    }

    static private void LoadEffectFinish(System.Object obj, System.Object param)
    {
        if (obj == null)
        {
            Debug.LogError("Error Obj Is Null");
            return;
        }

        // The param layout is { parent, loop flag, effectId }. When the parent has no UIWidget,
        // the instance is destroyed.
        System.Object[] allParam = param as System.Object[];
        Transform tfPanel = (Transform)allParam[0];
        int nLoop = (int)allParam[1];
        int nEffectID = (int)allParam[2];

        if (obj == null || !(obj is GameObject))
        {
            Debug.Log("[WndCom] LoadEffectFinish Load Res Fail !! " + nEffectID);
            return;
        }

        GameObject go = GameObject.Instantiate((GameObject)obj) as GameObject;

        // A newly added EffectPlay is initialised right away; an existing one is used as it is.
        EffectPlay pPlay = go.GetComponent<EffectPlay>();
        if (pPlay == null)
        {
            pPlay = go.AddComponent<EffectPlay>();
            pPlay.InitInfo();
        }

        EffectRenderQueue pRQ = go.GetComponent<EffectRenderQueue>();
        if (pRQ == null)
        {
            pRQ = go.AddComponent<EffectRenderQueue>();
            // ParentWidget is only set when the render-queue component is newly added, so a prefab
            // that already has one keeps its own settings.
            UIWidget pWidget = tfPanel.GetComponent<UIWidget>();
            if (!pWidget)
            {
                LogConsole("WndCom.ShowEffect ERR ?? widget is null !! " + tfPanel.name);
                GameObject.Destroy(go);
                return;
            }

            pRQ.ParentWidget = pWidget;
        }
        go.transform.parent = tfPanel;
        // Placing the effect first among the siblings and naming it after its id is what
        // ShowEffect and HideEffect rely on when they check child 0.
        go.transform.SetAsFirstSibling();
        go.transform.name = "Effect" + nEffectID;

        // The loop flag from ShowEffect is passed back to EffectEnd when playback finishes.
        pPlay.RegisterEndCallback(EffectEnd, nLoop);

        go.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        go.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
    }

    static private void EffectEnd(EffectPlay EffPlay, System.Object Param)
    {
        // A loop value of 1 restarts the effect; any other value destroys its object when it ends.
        int nLoop = (int)Param;
        if (nLoop == 1)
        {
            EffPlay.PlayAnimation(1.0f);
        }
        else
        {
            UnityEngine.Object.Destroy(EffPlay.gameObject); 
            
        }
      
    }

    public void ResetGeneralHelp(string szWndName, string szHelpKey)
    {
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        {
            LogConsole("WndCom.ResetGeneralHelp ERR ?? ChildWnd is null !! " + szWndName);
            return;
        }

        GeneralHelp generalHelp = tfSelf.GetComponent<GeneralHelp>();
        // A null key leaves the existing help key unchanged.
        if (generalHelp && szHelpKey != null)
        {
            generalHelp.HelpKey = szHelpKey;
        }
    }

    public string GetOpenAni(string szPerfabName)
    {
        // Looks the prefab up in the UI load settings; an unknown name is logged and yields null.
        if (UiLoadSetting.m_DicLoadInfo.ContainsKey(szPerfabName))
        {
            return UiLoadSetting.m_DicLoadInfo[szPerfabName].szOpenAni;
        }
        LogConsole("GetOpenAni ERR ?? PerfabName " + szPerfabName);
        return null;
    }

    public string GetCloseAni(string szPerfabName)
    {
        // Same lookup as GetOpenAni but returns the close animation.
        if (UiLoadSetting.m_DicLoadInfo.ContainsKey(szPerfabName))
        {
            return UiLoadSetting.m_DicLoadInfo[szPerfabName].szCloseAni;
        }
        LogConsole("GetCloseAni ERR ?? PerfabName " + szPerfabName);
        return null;
    }

    bool IsPosHoverOnObject(GameObject obj, Vector3 pos) 
    {
        // True only when the first collider hit at that screen position belongs to obj itself, not
        // to one of its children.
        return obj == (UICamera.Raycast(pos) ? UICamera.lastHit.collider.gameObject : null);
    }

    //判断手指是否悬停在该界面上
   public bool IsFingerHoverOn(string szWndName)
   {
        Transform tfSelf = FindChildTransform(szWndName);
        if (!tfSelf)
        {
            LogConsole("WndCom.IsFingerHoverOn ERR ?? ChildWnd is null !! " + szWndName);
            return false;
        }

        // Stops at the first touch over the child; with no touches, such as mouse-only input, it
        // returns false.
        bool bWasHover = false;
        foreach (Touch touch in Input.touches)
        { 
            bWasHover = IsPosHoverOnObject(tfSelf.gameObject, new Vector3(touch.position.x, touch.position.y, 0));       
            if (bWasHover)
            {
                break;
            }
        }
        return bWasHover; 
    }
}
