/*
 * Shows a long scrolling list with only a few reused row views, for a CustomScrollView found among
 * the parents. InitGrid must run first: it reads the scroll axis and direction, the viewport size
 * and the default row size from the prefab's UIWidget. UpdateCount then sets the row count,
 * creates views up to the needed number and takes fnSetItem from the scroll view's Lua script.
 * Validate places the views on the rows now in view and calls fnSetItem for each view given a new
 * row. It runs after every count, height or jump change and from Update whenever the scroll view
 * moves.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

public class CustomGrid : UIWidgetContainer {
    public WndCom WndContPrefab;

    [HideInInspector]
    public int m_cellHeight = 60;
    private float m_height = 0;
    private float m_width = 0;
    /// <summary>
    /// Number of views needed to cover the viewport with the smallest row, plus one for a row that
    /// is partly in view at each end.
    /// </summary>
    private int m_maxLine = 0;
    private bool m_bVertical = false;
    private bool m_bPositive = false;

    /// <summary>
    /// Pool of reused views; slot k only ever shows rows whose index mod the pool size is k.
    /// </summary>
    private List<CellCom> m_cellList;

    private CustomScrollView mDrag;
    /// <summary>
    /// Parking spot for unused views, far off to the left; views are moved here, not deactivated.
    /// </summary>
    private Vector3 defaultVec;
    private float lastY = -1;
    private float lastX = -1;

    private int m_childCount;
    private int m_totalCount;
    private bool isInit = false;

    private WndCom lastCom = null;
    private float lastOffset = 0.0f;

    /// <summary>
    /// Size of every row along the scroll axis in pixels, indexed from 0; its Count is the row
    /// count.
    /// </summary>
    private List<int> m_itemHeight;

    private LuaFunction m_fnSetItem;

    private class CellCom {
        /// <summary>
        /// Row shown by this view, or -1 when none is bound, which forces fnSetItem on the next
        /// Validate.
        /// </summary>
        public int nIdx;
        public WndCom WndCont;
    }

    //=================== Public
    //=====================================================================

    public void InitGrid(float fBeginX, float fBeginY) {
        // Must come first: the axis, direction and panel size below all come from this scroll
        // view.
        mDrag = NGUITools.FindInParents<CustomScrollView>(gameObject);
        m_bVertical = (mDrag.movement == CustomScrollView.Movement.Vertical);
        m_bPositive = (mDrag.direction == CustomScrollView.Direction.Positive);

        m_height = mDrag.panel.height;
        m_width = mDrag.panel.width;

        transform.localPosition = new Vector3(fBeginX, fBeginY, 0);

        // Returning here leaves isInit false, so UpdateCount refuses to run and Update does
        // nothing.
        if (WndContPrefab == null) {
            Debug.LogError("ScrollView Grid did not bind ContPrefab!!");
            return;
        }

        UIWidget widget = WndContPrefab.GetComponent<UIWidget>();

        if (widget == null) {
            Debug.LogError("ScrollView initilize fail !! Get UIWidget fail !!");
            return;
        }

        if (m_bVertical) {
            m_cellHeight = widget.height;
            // Example: a 400-high panel with 60-high cells gives ceil(6.67) + 1 = 8 views.
            m_maxLine = Mathf.CeilToInt(m_height / m_cellHeight) + 1;
        } else {
            m_cellHeight = widget.width;
            m_maxLine = Mathf.CeilToInt(m_width / m_cellHeight) + 1;
        }

        m_itemHeight = new List<int>();

        defaultVec = new Vector3(-10000, m_cellHeight, 0);
        m_cellList = new List<CellCom>();

        isInit = true;
    }

    /// <summary>
    /// 更新每一行的高度
    /// </summary>
    public void UpdateItemHeight(LuaTable tbHeight) {
        // Lua numbers arrive as doubles and the keys are 1-based: key 3 with value 80 sets row 2
        // to 80. A key at or past the current Count is appended at the end, not placed at its
        // index.
        foreach (var key in tbHeight.Keys) {
            object value = tbHeight[key];
            int nKey = (int)((double)key);
            nKey--;
            int nValue = (int)((double)value);

            if (m_itemHeight.Count > nKey) {
                m_itemHeight.RemoveAt(nKey);
                m_itemHeight.Insert(nKey, nValue);
            } else {
                m_itemHeight.Add(nValue);
            }

        }

        // Bounds depend on the total of all rows, so they are rebuilt before any view is placed.
        UpdateBounds();

        // Once the count is set, the views are recounted for the smallest row and the rows are
        // placed again at their new sizes.
        if (m_totalCount > 0) {
            UpdateMaxLine();
            for (int i = m_cellList.Count; i < Mathf.Min(m_totalCount, m_maxLine); ++i) {
                CreateItem();
            }
            Validate();
        }
    }

    private void UpdateMaxLine() {
        if (m_itemHeight.Count <= 0) {
            return;
        }

        // The smallest row sets the view count, because the most rows fit in view when all are
        // that small.
        int nMin = m_itemHeight[0];
        for (int i = 0; i < m_itemHeight.Count; ++i) {
            if (m_itemHeight[i] < nMin) {
                nMin = m_itemHeight[i];
            }
        }

        if (m_bVertical) {
            m_maxLine = Mathf.CeilToInt(m_height / nMin) + 1;
        } else {
            m_maxLine = Mathf.CeilToInt(m_width / nMin) + 1;
        }
    }

    public void UpdateCount(int nCount) {
        if (!isInit) {
            Debug.LogError("ScrollView is not inited!");
            return;
        }

        // Trims or pads the heights so that their Count equals nCount; rows already given a height
        // keep it.
        if (m_itemHeight.Count > nCount) {
            m_itemHeight.RemoveRange(nCount, (m_itemHeight.Count - nCount));
        }

        if (m_itemHeight.Count < nCount) {
            for (int i = m_itemHeight.Count; i < nCount; ++i) {
                m_itemHeight.Add(m_cellHeight);
            }
        }

        UpdateMaxLine();

        // Never more views than rows: 3 rows with m_maxLine 8 make only 3 views.
        int nNewSize = (nCount > m_maxLine) ? m_maxLine : nCount;
        // Views are only ever added, never removed, so shrinking the count leaves spare views
        // that Validate parks.
        for (int i = m_cellList.Count; i < nNewSize; ++i) {
            CreateItem();
        }

        m_totalCount = nCount;

        // Unbinds every view so that Validate calls fnSetItem for each visible row, even if the
        // row index is the same, since the data behind it may have changed.
        for (int i = 0; i < m_cellList.Count; ++i) {
            m_cellList[i].nIdx = -1;
        }

        UpdateBounds();

        // Views are created only here and in UpdateItemHeight after a count is set, so m_fnSetItem
        // is always set before Validate has a view to fill.
        WndCom panel = mDrag.gameObject.GetComponent<WndCom>();
        LuaTable tbPanelScript = panel.GetScript();
        m_fnSetItem = (LuaFunction)(tbPanelScript["fnSetItem"]);

        Validate();
    }

    public bool IsTop() {
        if (m_bVertical) {
            // At the top when the clip offset reaches the upper scroll limit: the bounds edge less
            // half the clip height and the softness.
            if (mDrag.panel.clipOffset.y >= (mDrag.bounds.max.y - 0.5f * mDrag.panel.finalClipRegion.w - mDrag.panel.clipSoftness.y)) {
                return true;
            } else if (CalcPanelHeight() < mDrag.panel.finalClipRegion.w) {
                return (m_cellList[0].nIdx == 0);
            } else {
                return false;
            }

        } else {
            if (mDrag.panel.clipOffset.x <= (mDrag.bounds.min.x + 0.5f * mDrag.panel.finalClipRegion.z + mDrag.panel.clipSoftness.x)) {
                return true;
            } else if (CalcPanelHeight() < mDrag.panel.finalClipRegion.z) {
                return (m_cellList[0].nIdx == 0);
            } else {
                return false;
            }
        }
    }

    public bool IsBottom() {
        if (m_bVertical) {
            // Mirror of IsTop: the lower scroll limit is the bounds minimum plus half the clip
            // height and the softness.
            if (mDrag.panel.clipOffset.y <= (mDrag.bounds.min.y + 0.5f * mDrag.panel.finalClipRegion.w + mDrag.panel.clipSoftness.y)) {
                return true;
            } else if (CalcPanelHeight() < mDrag.panel.finalClipRegion.w) {
                // With all rows in view, checks that the last view slot holds the last row.
                return (m_cellList[m_cellList.Count - 1].nIdx == (m_itemHeight.Count - 1));
            } else {
                return false;
            }
        } else {
            if (mDrag.panel.clipOffset.x >= (mDrag.bounds.max.x - 0.5f * mDrag.panel.finalClipRegion.z - mDrag.panel.clipSoftness.x)) {
                return true;
            } else if (CalcPanelHeight() < mDrag.panel.finalClipRegion.z) {
                return (m_cellList[m_cellList.Count - 1].nIdx == (m_itemHeight.Count - 1));
            } else {
                return false;
            }
        }
    }

    public void GoTop() {
        if (m_bVertical) {
            Vector2 v = mDrag.panel.clipOffset;
            // Sets the clip offset to the upper limit and shifts the scroll view transform by the
            // opposite amount, so the content moves while the clipped window stays in place.
            mDrag.panel.clipOffset = new Vector2(v.x, mDrag.bounds.max.y - 0.5f * mDrag.panel.finalClipRegion.w - mDrag.panel.clipSoftness.y);
            mDrag.transform.localPosition -= new Vector3(0, mDrag.panel.clipOffset.y - v.y);
        } else {
            Vector2 v = mDrag.panel.clipOffset;
            // In horizontal mode the start of the list is the minimum x edge.
            mDrag.panel.clipOffset = new Vector2(mDrag.bounds.min.x + 0.5f * mDrag.panel.finalClipRegion.z + mDrag.panel.clipSoftness.x, v.y);
            mDrag.transform.localPosition -= new Vector3(mDrag.panel.clipOffset.x - v.x, 0);
        }
        Validate();
    }

    public void GoBottom() {
        // Nothing moves if the rows are shorter than the viewport.
        int nCurHeight = CalcPanelHeight();
        if (m_bVertical) {
            int nLastHeight = nCurHeight;
            do {
                if (nCurHeight < mDrag.panel.finalClipRegion.w) {
                    return;
                }
                Vector2 v = mDrag.panel.clipOffset;
                mDrag.panel.clipOffset = new Vector2(v.x, mDrag.bounds.min.y + 0.5f * mDrag.panel.finalClipRegion.w + mDrag.panel.clipSoftness.y);
                mDrag.transform.localPosition -= new Vector3(0, mDrag.panel.clipOffset.y - v.y);
                // Validate itself never changes m_itemHeight; the total can change between passes
                // only if something called from it, such as fnSetItem, resizes rows. The loop
                // repeats the jump until the total stops changing.
                Validate();
                nLastHeight = nCurHeight;
                nCurHeight = CalcPanelHeight();
            } while (nLastHeight != nCurHeight);
        } else {
            if (nCurHeight < mDrag.panel.finalClipRegion.z) {
                return;
            }
            // Horizontal mode jumps to the maximum x limit once, without repeating.
            Vector2 v = mDrag.panel.clipOffset;
            mDrag.panel.clipOffset = new Vector2(mDrag.bounds.max.x - 0.5f * mDrag.panel.finalClipRegion.z - mDrag.panel.clipSoftness.x, v.y);
            mDrag.transform.localPosition -= new Vector3(mDrag.panel.clipOffset.x - v.x, 0);
            Validate();
        }
    }

    public void GoToIndex(int nIndex) {
        // Sum of the rows before nIndex; an index past the end clamps to the full total.
        int nCurHeight = CalcPanelIndexHeight(nIndex);

        Vector2 v = mDrag.panel.clipOffset;
        if (m_bVertical) {
            // Scrolls from the top by that sum less the viewport size, clamped at 0. Example:
            // 60-high rows, nIndex 10 and a 300-high clip give 600 - 300 = 300, so the viewport
            // covers 300 to 600 and row 10 starts at its bottom edge.
            float fTo = nCurHeight - mDrag.panel.finalClipRegion.w;
            if (fTo < 0) {
                fTo = 0;
            }
            mDrag.panel.clipOffset = new Vector2(v.x, mDrag.bounds.max.y - 0.5f * mDrag.panel.finalClipRegion.w - mDrag.panel.clipSoftness.y - fTo);
            mDrag.transform.localPosition -= new Vector3(0, mDrag.panel.clipOffset.y - v.y);
        } else {
            float fTo = nCurHeight - mDrag.panel.finalClipRegion.z;
            if (fTo < 0) {
                fTo = 0;
            }
            mDrag.panel.clipOffset = new Vector2(mDrag.bounds.min.x + 0.5f * mDrag.panel.finalClipRegion.z + mDrag.panel.clipSoftness.x + fTo, v.y);
            mDrag.transform.localPosition -= new Vector3(mDrag.panel.clipOffset.x - v.x, 0);
        }
        Validate();
    }

    //=================== Private
    //====================================================================

    void Update() {
        if (isInit) {
            // lastY and lastX start at -1, so Validate runs on the first frame unless the scroll
            // view is at exactly -1.
            if (mDrag.movement == CustomScrollView.Movement.Vertical) {
                if (mDrag.transform.localPosition.y != lastY) {
                    Validate();
                    lastY = mDrag.transform.localPosition.y;
                }
            }

            if (mDrag.movement == CustomScrollView.Movement.Horizontal) {
                if (mDrag.transform.localPosition.x != lastX) {
                    Validate();
                    lastX = mDrag.transform.localPosition.x;
                }
            }
        }
    }

    private void UpdateBounds() {

        Vector3 vBegin = new Vector3();
        vBegin.z = transform.localPosition.z;

        int nTotalHeight = CalcPanelHeight();
        if (m_bVertical) {
            // The scroll area is never shorter than the panel, so a short list still fills the
            // viewport.
            float fHeight = (nTotalHeight > mDrag.panel.height) ? nTotalHeight : mDrag.panel.height;
            // Uses the negated grid x as the other coordinate of the far corner.
            vBegin.x = -transform.localPosition.x;

            if (m_bPositive) {
                vBegin.y = transform.localPosition.y + fHeight;
            } else {
                vBegin.y = transform.localPosition.y - fHeight;
            }
        } else {
            float fWidth = (nTotalHeight > mDrag.panel.width) ? nTotalHeight : mDrag.panel.width;
            vBegin.y = -transform.localPosition.y;

            if (m_bPositive) {
                vBegin.x = transform.localPosition.x + fWidth;
            } else {
                vBegin.x = transform.localPosition.x - fWidth;
            }
        }

        // A unit box at the far corner stretched to the grid origin spans the whole list along the
        // scroll axis.
        Bounds bounds = new Bounds(vBegin, Vector3.one);
        bounds.Encapsulate(transform.localPosition);
        mDrag.bounds = bounds;
        // The scroll view reads these bounds to size its scrollbars and clamp its position, so any
        // change in height must pass through here.
        mDrag.UpdateScrollbars(true);
        mDrag.RestrictWithinBounds(true);
    }

    private int CalcPanelHeight() {
        int nTotal = 0;
        for (int i = 0; i < m_itemHeight.Count; ++i) {
            nTotal += m_itemHeight[i];
        }
        return nTotal;
    }

    private int CalcPanelIndexHeight(int nIndex) {
        // A negative index runs no loop and returns 0.
        if (nIndex > m_itemHeight.Count) {
            nIndex = m_itemHeight.Count;
        }

        int nTotal = 0;
        for (int i = 0; i < nIndex; ++i) {
            nTotal += m_itemHeight[i];
        }
        return nTotal;
    }

    private float CalcPosY(int nStart) {
        float fPos = 0;
        for (int i = 0; i < nStart; ++i) {
            fPos += m_itemHeight[i];
        }
        fPos = (float)(fPos + 0.5 * m_itemHeight[nStart]);
        return fPos;
    }

    private void Validate() {
        if (m_bPositive) {
            ValidatePositive();
        } else {
            ValidateNegative();
        }
    }

    private void ValidatePositive() {
        Vector2 vOffset = mDrag.panel.clipOffset;
        float fPos = 0;
        int nStart = 0;
        // Finds the first row whose end, plus one viewport of margin, lies past the clip offset;
        // fPos stops at that row's start.
        for (; nStart < m_itemHeight.Count; ++nStart) {
            float fEnd;
            if (m_bVertical) {
                fEnd = fPos + m_itemHeight[nStart] + m_height;
            } else {
                fEnd = fPos + m_itemHeight[nStart] + m_width;
            }

            if ((m_bVertical && fEnd > vOffset.y) || (!m_bVertical && fEnd > vOffset.x)) {
                break;
            }
            fPos += m_itemHeight[nStart];
        }

        for (int i = nStart; i < nStart + m_cellList.Count; ++i) {
            // Rows wrap around the pool: with 8 views, rows 5 and 13 both use slot 5, so a slot
            // keeps its row while that row stays in range.
            int nCell = i % m_cellList.Count;
            WndCom com = m_cellList[nCell].WndCont;

            bool bVisible;
            if (m_bVertical) {
                bVisible = fPos < vOffset.y + m_height;
            } else {
                bVisible = fPos < vOffset.x + m_width;
            }

            // Rows past the end, for example after the count shrinks, fall to the parking branch.
            if (bVisible && i < m_itemHeight.Count) {
                if (m_cellList[nCell].nIdx != i) {
                    // fnSetItem receives the view's Lua script and a 1-based row number, and runs
                    // only when the slot's row changes.
                    m_fnSetItem.Call(new object[] { com.GetScript(), i + 1 });
                    m_cellList[nCell].nIdx = i;
                }

                // Views are anchored at their centre, so each one sits half its own size past the
                // running start.
                float fCenter = (float)(fPos + 0.5 * m_itemHeight[i]);
                if (m_bVertical) {
                    com.transform.localPosition = new Vector3(0, fCenter, 0);
                } else {
                    com.transform.localPosition = new Vector3(fCenter, 0, 0);
                }
                com.gameObject.SetActive(true);
                fPos += m_itemHeight[i];
            } else {
                com.transform.localPosition = defaultVec;
            }
        }
    }

    private void ValidateNegative() {
        Vector2 vOffset = mDrag.panel.clipOffset;
        int nPos = 0;
        int nStart = 0;
        for (; nStart < m_itemHeight.Count; ++nStart) {
            // Rows grow toward negative coordinates here, and the first row is the one whose far
            // end passes the clip offset, with no viewport margin. Example: 60-high rows and
            // offset -130 stop at row 2 with nPos -120, so row 2 centres at -150.
            int nEnd = nPos - m_itemHeight[nStart];

            if ((m_bVertical && nEnd < vOffset.y) || (!m_bVertical && nEnd < vOffset.x)) {
                break;
            }
            nPos -= m_itemHeight[nStart];
        }

        for (int i = nStart; i < nStart + m_cellList.Count; ++i) {
            int nCell = i % m_cellList.Count;
            WndCom com = m_cellList[nCell].WndCont;

            bool bVisible;
            if (m_bVertical) {
                // A row counts as visible while its start lies above the clip offset less one
                // viewport size.
                bVisible = nPos > vOffset.y - m_height;
            } else {
                bVisible = nPos > vOffset.x - m_width;
            }

            if (bVisible && i < m_itemHeight.Count) {
                if (m_cellList[nCell].nIdx != i) {
                    m_fnSetItem.Call(new object[] { com.GetScript(), i + 1 });
                    m_cellList[nCell].nIdx = i;
                }

                float fCenter = (float)(nPos - 0.5 * m_itemHeight[i]);
                if (m_bVertical) {
                    com.transform.localPosition = new Vector3(0, fCenter, 0);
                } else {
                    com.transform.localPosition = new Vector3(fCenter, 0, 0);
                }
                com.gameObject.SetActive(true);
                nPos -= m_itemHeight[i];
            } else {
                com.transform.localPosition = defaultVec;
            }
        }
    }

    private void CreateItem() {
        if (WndContPrefab == null) {
            Debug.LogError("WndContPrefab == null");
            return;
        }

        GameObject go = WndContPrefab.gameObject;
        // Each view is a copy of the prefab under the grid, with scale, position and rotation
        // reset and the scroll view's layer, so the panel draws it.
        go = Instantiate<GameObject>(go);
        go.transform.parent = transform;
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.layer = mDrag.gameObject.layer;
        // Kept inactive until Validate first places it on a row.
        go.SetActive(false);

        // Names follow pool order: Item0, Item1 and so on.
        string strName = "Item" + m_cellList.Count;
        go.name = strName;

        WndCom com = go.GetComponent<WndCom>();
        WndCom parentCom = gameObject.GetComponent<WndCom>();
        // Each view is started with the grid's own Lua script as parent and an empty string as its
        // third argument.
        com.Init(strName, parentCom.GetScript(), string.Empty);

        CellCom cell = new CellCom();
        cell.nIdx = -1;
        cell.WndCont = com;
        m_cellList.Add(cell);
        m_childCount++;
    }
}
