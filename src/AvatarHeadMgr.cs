/*
 * Supplies pooled head UI objects that AddHeadUi attaches to NPC representations, and keeps lookup
 * tables of names keyed by blood type, monster style and monster level. Init must run first: it
 * loads the PlayerHead prefab asynchronously. Until that load finishes, GetOneAvatarHead returns
 * null, so AddHeadUi logs an error and attaches nothing. Delete hides a head, clears its follow
 * target and returns it to the pool for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

// Avatar三角形动态头像Ui

public class AvatarHeadMgr
{
    static List<AvatarHead>         m_Unused = new List<AvatarHead>();
    static Dictionary<byte, string>         m_BloodType  = new Dictionary<byte, string>();
    static Dictionary<int, string>          m_MonsterBlood = new Dictionary<int, string>();
    static Dictionary<int, List<string>>   m_MonsterBloodLevel = new Dictionary<int, List<string>>();

    public static void Init()
    {
        ResourceLoader.OnFinishEventHandler listener = new ResourceLoader.OnFinishEventHandler(OnFinishAvatarHead);
        ResourceLoader.LoadResourceAsync("UI/Prefabs/PlayerHead.prefab", listener, null);
    }

    /// <summary>
    /// Holds the loaded prefab; it stays null until OnFinishAvatarHead runs.
    /// </summary>
    static Object m_HeadObj = null;
    static void OnFinishAvatarHead(object obj, object param)
    {
        m_HeadObj = obj as Object;
    }
    
    // 给角色添加头像名字血条等信息
    public static void AddHeadUi(NpcRepresent Npc)
    {
        if (Npc == null)
        {
            return ;
        }

        AvatarHead avatarHead = GetOneAvatarHead();
        if( avatarHead == null )
        {
            Debug.LogError("AvatarHeadMgr AddHeadUi avatarHead == null !!!");
            return ;
        }
        Npc.AttachHeadUi(avatarHead);
    }

    static AvatarHead GetOneAvatarHead()
    {
        if (m_HeadObj == null)
            return null;

        AvatarHead head = null;

        // Pooled heads are taken from the front, first-in, first-out, and come back still inactive
        // from Delete.
        if( m_Unused.Count > 0 )
        {
            head = m_Unused[0];
            m_Unused.RemoveAt(0);
            return head;
        }
        GameObject obj = Object.Instantiate(m_HeadObj) as GameObject;
        if (obj == null)
        {
            Debug.LogError("AvatarHeadMgr GetOneAvatarHead Instantiate obj fail !! go is null !!");
            return null;
        }
        head = obj.GetComponent<AvatarHead>();
        // New heads start inactive, parented under the head UI panel with an identity local
        // transform and the panel's layer.
        obj.SetActive( false );

        obj.layer = UiManager.m_HeadUiPanel.gameObject.layer;

        Transform trans = obj.transform;
        trans.parent = UiManager.m_HeadUiPanel;
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;

        return head;
    }

    public static void Delete( AvatarHead headUiObj )
    {
        if( headUiObj == null )
        {
            Debug.LogError("AvatarHead Delete() headUiObj == null !!");
            return ;
        }
        headUiObj.gameObject.SetActive( false );
        UIFollowTarget follow = headUiObj.GetComponent<UIFollowTarget>();
        if( follow != null )
        {
            follow.enabled = false;
			follow.target = null;
        }
        else
        {
            Debug.LogError("AvatarHead Delete() headUiObj.follow == null !!");
        }

        m_Unused.Add( headUiObj );
    }

    // 注册血条名称
    public static void RegisterBloodType(byte byType, string szName)
    {
        // Registering a type again replaces its name.
        m_BloodType[byType] = szName;
    }

    public static string GetBloodString( byte byType )
    {
        if (!m_BloodType.ContainsKey(byType))
        {
            return null;
        }
        return m_BloodType[byType];
    }

    public static void RegisterMonsterBlood( int nStyle, string szName )
    {
        m_MonsterBlood[nStyle] = szName;
    }

    public static void RegisterMonsterBloodLevel( int nStyle, string szName )
    {
        // Each style keeps its names in the order they were registered; registering the same name
        // twice adds it twice.
        if( !m_MonsterBloodLevel.ContainsKey(nStyle) )
        {
            m_MonsterBloodLevel.Add(nStyle, new List<string>());
        }
        m_MonsterBloodLevel[nStyle].Add(szName);        
    }

    public static string GetMonsterBloodStyle( int nStyle )
    {
        if( !m_MonsterBlood.ContainsKey(nStyle) )
            return null;
        return m_MonsterBlood[nStyle];
    }
    public static List<string> GetMonsterBloodLevel( int nStyle )
    {
        if( !m_MonsterBloodLevel.ContainsKey(nStyle) )
            return null;
        // Returns the stored list itself, so later RegisterMonsterBloodLevel calls for that style
        // show up in it, and changes made by the caller alter the table.
        return m_MonsterBloodLevel[nStyle];
    }
}
