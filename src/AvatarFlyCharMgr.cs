/*
 * Keeps a pool of HUDText floating-text objects for NPC representations. AddFlyChar hands out a
 * pooled object when one is free; otherwise it loads the prefab asynchronously and builds a new
 * object once loading finishes. Delete hides an object and returns it to the pool. Both handout
 * paths end in NpcRepresent.AttachFlyChar.
 */
using UnityEngine;
using System.Collections.Generic;

// 场景飘影控制
public class AvatarFlyCharMgr
{
    /// <summary>
    /// Incremented once for each HUDText instantiated in OnFinishHUDText; handing out a pooled
    /// object does not change it.
    /// </summary>
    public static int   nCount = 0;

    static List<HUDText> m_List = new List<HUDText>();
    static List<HUDText> m_Unused = new List<HUDText>();

    //给人物添加Avatar飘影
    public static void AddFlyChar(NpcRepresent Npc)
    {
        if (m_Unused.Count > 0)
        {
            int nUnused = m_Unused.Count;
            // Takes the most recently returned object, so the pool is used last-in, first-out.
            HUDText flyChar = m_Unused[nUnused - 1];
            m_Unused.RemoveAt(nUnused - 1);
            m_List.Add(flyChar);

            if (Npc != null)
            {
                Npc.AttachFlyChar(flyChar);
            }
        }
        else
        {
            ResourceLoader.OnFinishEventHandler listener = new ResourceLoader.OnFinishEventHandler(OnFinishHUDText);
            // Passes the NPC id rather than the object, so the callback can look the NPC up again
            // once loading finishes.
            ResourceLoader.LoadResourceAsync("UI/Prefabs/HUDText.prefab", listener, Npc.m_nNpcID);
        }
    }

    static void OnFinishHUDText(object obj, object param)
    {
        int nID = (int)param;

        NpcRepresent Npc = RepresentMgr.GetNpcRepresent(nID);
        // If the NPC is gone by the time loading ends, nothing is instantiated.
        if (Npc == null)
        {
            return ;
        }

        GameObject go = Object.Instantiate(obj as Object) as GameObject;
        if (go == null)
        {
            return ;
        }

        HUDText flyChar = go.GetComponent<HUDText>();
        go.SetActive(false);

        Transform parent = UiManager.m_HeadUiPanel;
        Transform trans = go.transform;
        trans.parent = parent;
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
        go.layer = parent.gameObject.layer;

        nCount++;
        Npc.AttachFlyChar(flyChar);
    }

    public static void Delete( HUDText flyChar )
    {
        if( flyChar == null )
        {
            Debug.LogError("AvatarHead Delete() headUiObj == null !!");
            return ;
        }
        flyChar.gameObject.SetActive( false );
        UIFollowTarget follow = flyChar.GetComponent<UIFollowTarget>();
        if( follow != null )
        {
			follow.target = null;
            follow.enabled = false;
        }
        else
        {
            Debug.LogError("AvatarHead Delete() headUiObj.follow == null !!");
        }

        m_List.Remove( flyChar );
        m_Unused.Add( flyChar );
    }
}
