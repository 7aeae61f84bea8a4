/*
 * The root component of every window (a WndCom on the prefab root next to its UIPanel), managed by
 * UiManager: the layer it shows on, whether it dims the screen behind it, when it was created and
 * how often it was shown (for freeing hidden windows), whether it wants to hear about clicks
 * outside itself, and the depths its panels take inside its layer (Layer_Info stacks windows by
 * passing each one the depth the previous one left free).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MainPanel : WndCom
{
    public int m_nLayer;
    public bool m_bBlackBg;
    public float m_fCreateTime;
    public int nShowTimes;
    public bool m_bScreenClickNotify;
    /// <summary>
    /// The first depth above this window's panels (0 until its depths are first set).
    /// </summary>
    public int m_nMaxDepth;

    // Each panel's depth as the prefab had it, which orders the panels when they are renumbered.
    private Dictionary<UIPanel, int> m_OrgDepth = new Dictionary<UIPanel, int>();

    /// <summary>
    /// Gives the window's own panel depth nBase and each child panel the next free depth, a step of
    /// UiManager.PANEL_DEPTH_STEP apart in the order of their prefab depths; the step leaves room
    /// for the dimmer UiManager puts one below a window. Returns the first depth above them.
    /// </summary>
    public int UpdateUiDepth(int nBase)
    {
        UIPanel[] panels = GetComponentsInChildren<UIPanel>(true);
        List<UIPanel> order = new List<UIPanel>();
        foreach (UIPanel panel in panels)
        {
            // A widget lifted onto the guide layer keeps its guide depth.
            if (panel == UiManager.mLockGuideWnd)
                continue;
            if (!m_OrgDepth.ContainsKey(panel))
                m_OrgDepth[panel] = panel.depth;
            order.Add(panel);
        }
        // The window's own panel first, then the others by prefab depth (OrderBy keeps hierarchy
        // order for equal depths).
        UIPanel selfPanel = GetComponent<UIPanel>();
        List<UIPanel> sorted = new List<UIPanel>();
        if (selfPanel != null && order.Remove(selfPanel))
            sorted.Add(selfPanel);
        sorted.AddRange(order.OrderBy(panel => m_OrgDepth[panel]));

        int nDepth = nBase;
        foreach (UIPanel panel in sorted)
        {
            panel.depth = nDepth;
            nDepth += UiManager.PANEL_DEPTH_STEP;
        }
        m_nMaxDepth = nDepth;
        return m_nMaxDepth;
    }

    /// <summary>
    /// Redraws the panels below root (not root's own) after an animation moved their contents.
    /// </summary>
    public static void RebuildChildPanelDrawCall(Transform root)
    {
        foreach (UIPanel panel in root.GetComponentsInChildren<UIPanel>(true))
        {
            if (panel.transform != root)
                panel.Refresh();
        }
    }

    /// <summary>
    /// Tells the window's script about a click outside it: the name of the window clicked, or an
    /// empty name for a click on no window.
    /// </summary>
    public void OnScreenClick(MainPanel clickPanel)
    {
        LuaManager.Call("Ui:OnScreenClick", m_tbComLua, clickPanel != null ? clickPanel.name : string.Empty);
    }
}
