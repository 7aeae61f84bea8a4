/*
 * Shows chat text on a UILabel with animated emoticons and clickable links. LoadRes must run
 * first. It starts asynchronous loads of the emoticon prefab, the link prefab and each emoticon
 * atlas, and it reads the emoticon table into static dictionaries that every instance shares.
 * SetEmotionText then runs CalculateEmotionPos, which walks the text and breaks it into lines that
 * fit the label. Each '#' plus up to three digits naming a known emoticon is replaced with enough
 * spaces to hold its picture, and the positions of emoticons and of the spans between '<' and '>'
 * are recorded. The joined lines become the label text, and AddEmotion and AddChatLink place
 * prefab instances at those positions under a child container.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

[ExecuteInEditMode]
public class UIMixLabel : MonoBehaviour
{
    /// <summary>
    /// The UILabel on this object. It stays null until Init runs, which is how Awake and
    /// SetEmotionText tell whether setup has been done.
    /// </summary>
    UILabel m_label;
    /// <summary>
    /// Holds one Vector4 per emoticon: x and y are its offset inside the container and z is its ID.
    /// For right pivots, w holds its line index while positions are being worked out.
    /// </summary>
    ArrayList m_emotionList;
    /// <summary>
    /// Lines of the final label text in order, and each wrapped line ends in an inserted newline.
    /// Their count is the current line index during the scan.
    /// </summary>
    ArrayList m_textLineList;
    /// <summary>
    /// Holds one Vector4 per clickable rectangle: x and z are its left and right edges, y is its
    /// line index and w is the link number.
    /// </summary>
    ArrayList m_chatLinkList;
    
    /// <summary>
    /// One row of the emoticon table. nLen is the width reserved in the text, nSizeX and nSizeY are
    /// the picture size, and nAtlasIdx is the key into s_emotionAtlas.
    /// </summary>
    struct EmotionInfo
    {
        public int nLen;
        public int nSizeX;
        public int nSizeY;
        public int nAtlasIdx;
    }
    /// <summary>
    /// Static, so the table is read once and shared by every label, keyed by emoticon ID.
    /// </summary>
    static Dictionary<int, EmotionInfo> s_emotionInfo = null;
    static object s_emotionPrefab = null;
    static object s_chatLinkPrefab = null;
    /// <summary>
    /// Filled as atlases finish loading. It is keyed by the order in which each distinct asset name
    /// first appears in the table.
    /// </summary>
    static Dictionary<int, UIAtlas> s_emotionAtlas = null;

    /// <summary>
    /// Printed width of one space at the label's settings, used to turn an emoticon's width into a
    /// count of spaces.
    /// </summary>
    float m_fSpaceWidth;
    /// <summary>
    /// Child widget that holds every emoticon and link object. It is emptied on each SetEmotionText
    /// and moved by AddEmotion to match the label's pivot.
    /// </summary>
    UIWidget m_containerNode;
    /// <summary>
    /// Scales both the space reserved in the text for each emoticon and the size of its picture.
    /// </summary>
    public float EmotionScale = 1f;

    /// <summary>
    /// Ready-made strings of 0 to 7 spaces, indexed by length.
    /// </summary>
    static string[] spaceArray = { string.Empty, " ", "  ", "   ", "    ", "     ", "      ", "       "};
    /// <summary>
    /// Overwrites the label text with a single space, so a caller that needs the existing text must
    /// read it first. The container is only created if none exists yet.
    /// </summary>
    void Init()
    {
        m_label = gameObject.GetComponent<UILabel>();
        m_emotionList = new ArrayList();
        m_textLineList = new ArrayList();
        m_chatLinkList = new ArrayList();
        m_label.text = " ";
        if (m_containerNode == null)
        {
            m_containerNode = NGUITools.AddChild<UIWidget>(this.gameObject);
        }
    }
    
    /// <summary>
    /// Must run before any text containing '#' is set, since CalculateEmotionPos looks up emoticon
    /// IDs in s_emotionInfo. The loads are asynchronous, so until their callbacks run, AddEmotion
    /// and AddChatLink place nothing.
    /// </summary>
    public static void LoadRes()
    {
        if (s_emotionPrefab == null)
        {
            string fileName = "UI/Prefabs/Chat/Emotion.prefab";
            ResourceLoader.OnFinishEventHandler callback = OnFinishLoadEmotion;
            ResourceLoader.LoadResourceAsync(fileName, callback, null);
        }

        if (s_chatLinkPrefab == null)
        {
            string fileName = "UI/Prefabs/Chat/ChatLink.prefab";
            ResourceLoader.OnFinishEventHandler callback = OnFinishLoadChatLink;
            ResourceLoader.LoadResourceAsync(fileName, callback, null);
        }

        if (s_emotionInfo == null)
        {
            s_emotionAtlas = new Dictionary<int, UIAtlas>();
            s_emotionInfo = new Dictionary<int, EmotionInfo>();
            // Gives each distinct asset name the next index in order of first appearance: assets
            // A, B, A get 0, 1, 0. Each asset is loaded only once, with its index passed as the
            // callback parameter.
            Dictionary<string, int> sAssetIdx = new Dictionary<string,int>();
            TabFile file = new TabFile();
            file.LoadFile("Setting/EmotionSetting.tab");
            int nRowCount = file.nRowCount;
            // Starts at row 2, so row 1 is never read as an emoticon.
            for (int nLine = 2; nLine <= nRowCount; ++nLine)
            {
                int nEmotionID = 0;
                EmotionInfo stEmotionInfo = new EmotionInfo();
                file.GetInteger(nLine, 1, out nEmotionID);
                file.GetInteger(nLine, 2, out stEmotionInfo.nLen);
                file.GetInteger(nLine, 3, out stEmotionInfo.nSizeX);
                file.GetInteger(nLine, 4, out stEmotionInfo.nSizeY);
                string sAsset = file.GetCell(nLine, 5);
                if (!sAssetIdx.ContainsKey(sAsset))
                {
                    int nAssetIdx = sAssetIdx.Count;
                    sAssetIdx.Add(sAsset, nAssetIdx);
                    ResourceLoader.OnFinishEventHandler fun = OnFinishLoadAtlas;
                    ResourceLoader.LoadResourceAsync(sAsset, fun, nAssetIdx);
                }
                stEmotionInfo.nAtlasIdx = sAssetIdx[sAsset];
                // Dictionary.Add throws if the same emoticon ID appears on two rows.
                s_emotionInfo.Add(nEmotionID, stEmotionInfo);
            }
        }
    }

    void Awake()
    {
        // Runs only in play mode, and only once, since setup is skipped when m_label is already
        // set.
        if (Application.isPlaying)
        {
            if (m_label == null)
            {
                // The text is read before Init, which replaces it with a single space.
                string szText = gameObject.GetComponent<UILabel>().text;
                Init();
                SetEmotionText(szText);
            }
        }
    }

    /// <summary>
    /// The parameter is the atlas index given when the load started. A loaded object without a
    /// UIAtlas leaves that index absent.
    /// </summary>
    static void OnFinishLoadAtlas(object obj, object param)
    {
        int nAssetIdx = (int)param;
        GameObject goAtlas = obj as GameObject;
        UIAtlas pAtlas = goAtlas.GetComponent<UIAtlas>();

        if (pAtlas)
        {
            s_emotionAtlas[nAssetIdx] = pAtlas;
        }
    }

    static void OnFinishLoadEmotion(object obj, object param)
    {
        s_emotionPrefab = obj;
    }

    static void OnFinishLoadChatLink(object obj, object param)
    {
        s_chatLinkPrefab = obj;
    }
    /// <summary>
    /// 根据缓存生成大量前缀空格
    /// </summary>
    /// <param name="nCount"></param>
    /// <returns></returns>
    private string GetSpaceByCount(int nCount)
    {
        if (nCount < spaceArray.Length)
        {
            return spaceArray[nCount];
        }

        // Beyond the cache, it starts from the longest cached string and adds one space per
        // missing count: a count of 10 starts with 7 spaces and the loop adds 3.
        string szSpace = spaceArray[spaceArray.Length - 1];

        for (int i = spaceArray.Length - 1; i < nCount; ++i)
        {
            szSpace += " ";
        }
        return szSpace;
    }

    /// <summary>
    /// 检查字符串头大于0,小于nMax个,符合要求的数字
    /// </summary>
    /// <param name="szNumber"></param>
    /// <param name="nMax"></param>
    /// <param name="nCount"></param>
    /// <param name="nNum"></param>
    /// <returns></returns>
    bool GetNumberFromStr(string szNumber, int nMax, out int nCount, out int nNum)
    {
        bool result = false;
        int nLen = szNumber.Length;
        nNum = 0;
        nCount = 0;
        // Reads at most nMax leading digits and stops at the first non-digit. "12a" with nMax 3
        // gives nNum 12 and nCount 2, and "0456" gives 45 with nCount 3. It returns true once any
        // digit is read, so "0" alone also succeeds.
        for (int i = 0; i < nMax && i < nLen; ++i)
        {
            char chr = szNumber[i];
            if (chr < '0' || chr > '9')
            {
                break;
            }
            nNum = nNum * 10 + (chr - '0');
            ++nCount;
            result = true;
        }
        return result;
    }

    /// <summary>
    /// 首先看是否有ASCII码,并计算该该ASCII码在第几行第几列,与空格最为占位符.
    /// </summary>
    /// <param name="text"></param>
    protected void CalculateEmotionPos(string text)
    {
        int textLength = text.Length;
        int nPreCutPos = 0;
        Vector2 vTextSize = Vector2.zero;
        // 计算需要显示的文本长度,后面计算的长度会方便一些
        m_label.UpdateNGUIText();
        // UpdateNGUIText copies the label's settings into NGUIText, which every later
        // CalculatePrintedSize call uses. A freely resizing label gets an effectively unlimited
        // width, so only explicit newlines split its lines.
        if (m_label.overflowMethod == UILabel.Overflow.ResizeFreely)
            NGUIText.rectWidth = 1000000;

        m_fSpaceWidth = NGUIText.CalculatePrintedSize(" ").x;
        
        // 记载需要切割的区域
        m_emotionList.Clear();

        // 记载切割的数组
        m_textLineList.Clear();

        // 记载聊天连接列表
        m_chatLinkList.Clear();
        
        // The link being built: x is the left edge of '<', y its line, z the right edge of '>' and
        // w the link number. A value of -1 in x and z means no link is open.
        Vector4 vChatLink = new Vector4(-1, -1, -1, -1);
        // Counts each '<' that opens a link, so the first link gets number 1.
        int nChatLinkNum = 0;
        int nEmotionId = 0;
        int nNumberCount = 0;
        for (int j = 0; j < textLength; ++j)
        {
            // Skips markup runs of the form '[' plus one character plus ']', or '[' plus six
            // characters plus ']', so they are never measured as emoticons or link ends. Any other
            // '[' is treated as ordinary text.
            while (j < textLength)
            {
                if (text[j] == '[')
                {
                    if (textLength > j + 2 
                        && text[j + 2] == ']')
                    {
                        j += 3;
                    }
                    else if (textLength > j + 7 
                        && text[j + 7] == ']')
                    {
                        j += 8;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            // When the skipped markup reaches the end of the text, everything since the last cut
            // becomes the final line.
            if (j >= textLength)
            {
                m_textLineList.Add(text.Substring(nPreCutPos));
                break;
            }

            // 检查表情
            if (text[j] == '#'
                && j + 1 < textLength
                && GetNumberFromStr(text.Substring(j + 1), 3, out nNumberCount, out nEmotionId)
                && s_emotionInfo.ContainsKey(nEmotionId))
            {
                Vector4 vPos = Vector4.zero;

                // 计算出表情长度
                int nEmotionLen = (int)(s_emotionInfo[nEmotionId].nLen * EmotionScale);

                // 计算当前表情前部分字符的长度
                vTextSize = NGUIText.CalculatePrintedSize(text.Substring(nPreCutPos, j - nPreCutPos));
                
                // 检查当前行是否溢出
                if (j > nPreCutPos && Mathf.RoundToInt(vTextSize.x) > NGUIText.rectWidth - nEmotionLen)
                {
                    m_textLineList.Add((text.Substring(nPreCutPos, j - nPreCutPos) + "\n"));
                    text = text.Insert(j++, "\n");
                    textLength = text.Length;
                    nPreCutPos = j;
                    j--;
                    continue;
                }

                // Position from the line start: x is the printed width before the emoticon, and y
                // drops one line height per finished line, so the third line with height 20 gives
                // -40.
                vPos.x = vTextSize.x;
                vPos.y = -m_textLineList.Count * NGUIText.finalLineHeight;
                vPos.z = nEmotionId;
                // For right-aligned pivots, x temporarily stores the character offset within the
                // line and w the line index. The width to the right edge is only known once the
                // line is complete.
                if (m_label.pivot == UIWidget.Pivot.TopRight
                    || m_label.pivot == UIWidget.Pivot.BottomRight
                    || m_label.pivot == UIWidget.Pivot.Right)
                {
                    vPos.x = j - nPreCutPos;
                    vPos.w = m_textLineList.Count;
                }
                m_emotionList.Add(vPos);
                // Removes '#' and its digits and inserts enough spaces to cover the emoticon
                // width, rounded: 24 wide with 6-wide spaces gives 4. j is left on the last
                // inserted space.
                text = text.Remove(j, nNumberCount + 1);
                int nSpaceNeeded = (int)(nEmotionLen / m_fSpaceWidth + 0.5f);
                text = text.Insert(j, GetSpaceByCount(nSpaceNeeded));
                j += nSpaceNeeded - 1;
                textLength = text.Length;
            }

            // When no space is inserted, j steps back by one. If that lands before the current
            // line start, the rest of this pass is skipped.
            if (j < nPreCutPos)
            {
                continue;
            }
            // An explicit newline closes the current line, with the newline included.
            if (text[j] == '\n')
            {
                m_textLineList.Add(text.Substring(nPreCutPos, j - nPreCutPos + 1));
                nPreCutPos = j + 1;
            }
            else
            {
                vTextSize = NGUIText.CalculatePrintedSize(text.Substring(nPreCutPos, j - nPreCutPos + 1));

                // If the line through j prints taller than one line (with 10% slack), the label
                // wrapped at j. A newline is then inserted before j, j moves to the same
                // character, and its width is measured again as the first character of the new
                // line.
                if (vTextSize.y > NGUIText.finalLineHeight * 1.1f)
                {
                    m_textLineList.Add((text.Substring(nPreCutPos, j - nPreCutPos) + "\n"));
                    text = text.Insert(j++, "\n");
                    textLength = text.Length;
                    nPreCutPos = j;
                    vTextSize = NGUIText.CalculatePrintedSize(text.Substring(nPreCutPos, j - nPreCutPos + 1));
                }
                // 检查聊天连接
                if (text[j] == '<'
                    && vChatLink.x < 0
                    && vChatLink.z < 0)
                {
                    nChatLinkNum++;
                    vChatLink.x = vTextSize.x - NGUIText.CalculatePrintedSize("<").x;
                    vChatLink.y = m_textLineList.Count;
                }

                // A '>' closes the open link at the right edge of '>'.
                if (text[j] == '>'
                    && vChatLink.x >= 0
                    && vChatLink.z < 0)
                {
                    vChatLink.z = vTextSize.x;
                    vChatLink.w = nChatLinkNum;
                    // A link that stays on one line gives one rectangle. One that started on an
                    // earlier line gives two: from its start to the label width on the first line,
                    // and from 0 to its end on the current line.
                    if (vChatLink.y == m_textLineList.Count)
                    {
                        m_chatLinkList.Add(vChatLink);
                    }
                    else
                    {
                        m_chatLinkList.Add(new Vector4(
                            vChatLink.x,
                            vChatLink.y,
                            m_label.localSize.x,
                            vChatLink.w
                            ));
                        m_chatLinkList.Add(new Vector4(
                            0,
                            m_textLineList.Count,
                            vChatLink.z,
                            vChatLink.w
                            ));
                    }
                    // Reset so the next '<' can open a new link.
                    vChatLink = new Vector4(-1, -1, -1, -1);
                }

                // The last character closes the final line with everything since the last cut.
                if (j == textLength - 1)
                {
                    m_textLineList.Add(text.Substring(nPreCutPos));
                }
            }
        }
        // 如果中心点是右边,那么需要处理一下
        if (m_label.pivot == UIWidget.Pivot.TopRight
           || m_label.pivot == UIWidget.Pivot.BottomRight
           || m_label.pivot == UIWidget.Pivot.Right)
        {
            // Turns each stored character offset into a negative x: the printed width from the
            // emoticon's spaces to the end of its line. The picture then sits that far left of the
            // right edge, so if the rest of the line prints 60 wide, x becomes -60.
            ArrayList listNew = new ArrayList();
            for (int i = 0; i < m_emotionList.Count; ++i)
            {
                Vector4 vPos = (Vector4)m_emotionList[i];
                string sNewLine = (string)m_textLineList[(int)vPos.w];
                int nLinePos = (int)vPos.x;
                vTextSize = NGUIText.CalculatePrintedSize(sNewLine.Substring(nLinePos, sNewLine.Length - nLinePos));
                vPos.x = -vTextSize.x;
                listNew.Add(vPos);
            }
            m_emotionList = listNew;
        }
    }

    /// <summary>
    /// Clears the old objects, lays out the text, sets the label to the joined lines, and then
    /// places emoticons and links. The placement must come after the label text is set, because
    /// AddEmotion reads the label's printedSize for the new text.
    /// </summary>
    public void SetEmotionText(string szText)
    {
        if (m_label == null)
        {
            Init();
        }
        if (m_containerNode)
        {
            // Object.Destroy takes effect at the end of the frame, so the children stay in place
            // and indexing up to the original count reaches each one.
            int nCount = m_containerNode.transform.childCount;
            for (int i = 0; i < nCount; ++i)
            {
                Transform t = m_containerNode.transform.GetChild(i);
                Destroy(t.gameObject);
            }
        }

        // 计算出表情的位置，对齐参考原设计，除了NGUI的Label，表情的起始点位置均在原点
        CalculateEmotionPos(szText);
        // 拼接显示字符串（此字符串是在需要显示符，需要换行的符的替代符）
        string szShowTxt = string.Empty;
        for (int i = 0; i < m_textLineList.Count; ++i)
        {
            szShowTxt += (string)m_textLineList[i];
        }
        m_label.text = szShowTxt;        
        AddEmotion();
        AddChatLink();
    }

    /// <summary>
    /// Places one emoticon prefab per m_emotionList entry. Nothing is placed until the emoticon
    /// prefab has finished loading.
    /// </summary>
    private void AddEmotion()
    {
        if (s_emotionPrefab == null)
        {
            return;
        }
        // Moves the container to the top-left corner of the printed text for each pivot, because
        // positions are measured from there with y growing downward. For right pivots x stays 0,
        // since their x values are already negative offsets from the right edge. For example, a
        // Bottom pivot with a printed size of 120 by 40 puts the container at (-60, 40).
        switch(m_label.pivot)
        {
            case UIWidget.Pivot.BottomLeft:
            case UIWidget.Pivot.BottomRight:
                m_containerNode.transform.localPosition = new Vector3(0, m_label.printedSize.y, 0);
                break;
            case UIWidget.Pivot.Left:
            case UIWidget.Pivot.Right:
                m_containerNode.transform.localPosition = new Vector3(0, m_label.printedSize.y / 2, 0);
                break;
            case UIWidget.Pivot.Center:
                m_containerNode.transform.localPosition = new Vector3(-m_label.printedSize.x / 2, m_label.printedSize.y / 2);
                break;
            case UIWidget.Pivot.Top:
                m_containerNode.transform.localPosition = new Vector3(-m_label.printedSize.x / 2, 0, 0);
                break;
            case UIWidget.Pivot.Bottom:
                m_containerNode.transform.localPosition = new Vector3(-m_label.printedSize.x / 2, m_label.printedSize.y, 0);
                break;
            default:
                m_containerNode.transform.localPosition = new Vector3(0, 0, 0);
                break;
        }
        foreach (Vector4 vPos in m_emotionList)
        {
            int nEmotionID = (int)vPos.z;
            GameObject go = NGUITools.AddChild(this.m_containerNode.gameObject, (GameObject)s_emotionPrefab);
            go.transform.localPosition = new Vector3(vPos.x, vPos.y, 0);
            // The picture lives on the child named TextureEmotion. Its atlas comes from the
            // emoticon's atlas index once that atlas has loaded, and its sprite name is the ID.
            Transform trEmotion = go.transform.FindChild("TextureEmotion");

            UISprite sprite = trEmotion.GetComponent<UISprite>();
            if (sprite != null)
            {
                UIAtlas pAtlas;
                if (s_emotionAtlas.TryGetValue(s_emotionInfo[nEmotionID].nAtlasIdx, out pAtlas))
                    sprite.atlas = pAtlas;
                sprite.spriteName = nEmotionID.ToString();
            }

            go.transform.localScale = new Vector3(EmotionScale, EmotionScale, EmotionScale);
            UIWidget widget = trEmotion.GetComponent<UIWidget>();
            if (widget)
            {
                widget.width = s_emotionInfo[nEmotionID].nSizeX;
                widget.height = s_emotionInfo[nEmotionID].nSizeY;

                float fLabelSize = m_label.fontSize;

                // Shifts the picture up by half the extra height the scale adds to the font size:
                // font size 20 at scale 1.5 adds (30 - 20) / 2 = 5 to its current y.
                float fCenterMove = (fLabelSize * EmotionScale - fLabelSize) / 2 + trEmotion.localPosition.y;
                trEmotion.localPosition = new Vector3(0, fCenterMove, 0);
            }
            
            UISpriteAnimation spriteAnim = trEmotion.GetComponent<UISpriteAnimation>();
            if (spriteAnim != null)
            {
                // The animation frames are the sprites named with the ID followed by '-'.
                spriteAnim.namePrefix = nEmotionID.ToString() + "-";
            }
        }
    }

    /// <summary>
    /// Adds a clickable prefab for each link rectangle. This happens only once the link prefab is
    /// loaded and this object has a WndCom with a touch handler to forward clicks to.
    /// </summary>
    private void AddChatLink()
    {
        if (s_chatLinkPrefab == null)
        {
            return;
        }
        WndCom wnd = this.gameObject.GetComponent<WndCom>();
        if (wnd == null || wnd.OnTouchEvent == null)
        {
            return;
        }
        foreach (Vector4 vPos in m_chatLinkList)
        {
            int nLinkID = (int)vPos.w;
            float fLineHei = NGUIText.finalLineHeight;
            float fLineLen = (vPos.z - vPos.x);
            Vector3 vPosition = new Vector3((vPos.x + vPos.z) / 2, -fLineHei * (vPos.y + 0.5f), 0);

            GameObject go = NGUITools.AddChild(this.m_containerNode.gameObject, (GameObject)s_chatLinkPrefab);
            go.transform.localPosition = vPosition;
            BoxCollider boxCollider = go.gameObject.GetComponent<BoxCollider>();
            boxCollider.size = new Vector3(fLineLen, fLineHei, 0);
            boxCollider.center = Vector3.zero;
            // The click carries the link number, so the handler can tell which link was touched.
            // It also carries the window's touch callback and script.
            UIClick click = go.GetComponent<UIClick>();
            click.m_nClickId = nLinkID;
            click.OnTouchEvent = wnd.OnTouchEvent;
            click.luaTable = wnd.GetScript();
        }
    }
}
