/*
 * Tracks an ordered stack of panels in one layer and the highest depth in use, starting from the
 * base set by Init; Enter stacks a panel's depth above the current maximum, and Leave recomputes
 * that maximum.
 */
using UnityEngine;

public class Layer_Info
{
    public int m_nBeginLayer;
    public int   nMaxLayer;
    public System.Collections.Generic.LinkedList<MainPanel> m_UiList=new System.Collections.Generic.LinkedList<MainPanel>();
		
    #region 对外接口
    public Layer_Info()
    {

    }
    public void Init(int nBeginLayer)
    {
        m_nBeginLayer =nBeginLayer;
        nMaxLayer	 =m_nBeginLayer;
    }
    public MainPanel GetLastPanel()
    {
        if (m_UiList.Last != null)
        {
            return m_UiList.Last.Value;
        }
        return null;
    }
    public void Leave(MainPanel mainPanel)
    {
        if (m_UiList.Contains(mainPanel))
        {
            m_UiList.Remove(mainPanel);
            if (m_UiList.Last != null)
            {
                // Enter stacked the last remaining panel highest, so its top depth becomes the new
                // maximum.
                nMaxLayer = m_UiList.Last.Value.m_nMaxDepth; 
            }
            else
            {
                nMaxLayer = m_nBeginLayer;
            }
        }
    }

    public void Enter(MainPanel mainPanel)
    {
        // A panel already in the list is ignored, so its depth is never stacked twice.
        if (!m_UiList.Contains(mainPanel))
        {
            m_UiList.AddLast(mainPanel);
            nMaxLayer = mainPanel.UpdateUiDepth(nMaxLayer);
        }
    }
    #endregion
}
