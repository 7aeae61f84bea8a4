/*
 * Tracks red-point markers on UI objects. A component gets a process-wide id the first time it
 * registers under a non-empty name, is stored in ms_RedPointList, and has its id and name passed
 * to Lua. SetRedPointActive toggles a marker's GameObject by id.
 */
using UnityEngine;
using System.Collections.Generic;
using LuaInterface;
using System;

/// <summary>
/// 红点组件 
/// </summary>
public class RedPoint : MonoBehaviour
{
    public static Dictionary<int, RedPoint> ms_RedPointList = new Dictionary<int, RedPoint>();
    public string PointName;
    [NonSerialized]
    public int nPointId;
    public static int ms_nIdGenerate = 0;
    bool bRegister=false;

    /// <summary>
    /// 设置红点激活状态
    /// </summary>
    public static void SetRedPointActive(int nId,bool bActive)
    {
        if(ms_RedPointList.ContainsKey(nId)==true)
        {
            // Under Unity's null overload, an entry whose object was destroyed compares equal to
            // null. Such an entry is removed and logged instead of used.
            if (ms_RedPointList[nId] == null)
            {
                ms_RedPointList.Remove(nId);                                
                CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError,"SetRedPointActive Error!!!!!!!!!!!!!Object is already null!!!!!!!!!");
            }
            else
            {
                ms_RedPointList[nId].gameObject.SetActive(bActive);
            }
        }
    }

	void Start ()
    {
	
	}

    private void Awake()
    {
        // Registers with the name set in the Inspector. An empty name stays unregistered until a
        // name is passed in.
        if (bRegister == false)
        {
            RegisterRedPoint(null);
        }
    }

    /// <summary>
    /// 换个名，或首次注册红点
    /// </summary>
    public void RegisterRedPoint(string szName)
    {
        // Unregisters the old name before a rename, and a null argument keeps the current name.
        if(bRegister==true && PointName != null)
        {            
            LuaManager.Call("Ui:UnRegisterRedPoint", PointName );
        }
        if (szName != null)
        {
            PointName = szName;
        }

        if (!string.IsNullOrEmpty(PointName))
        {
            bRegister = true;
            // The id is assigned once and kept across renames, so the table entry never moves.
            if (nPointId == 0)
            {//首次执行，分配 Id
                nPointId = ++ms_nIdGenerate;
                ms_RedPointList[nPointId] = this;
            }
            LuaManager.Call("Ui:RegisterRedPoint", nPointId, PointName);
        }
    }

    /// <summary>
    /// 取消红点注册
    /// </summary>
    public void UnRegisterRedPoint()
    {
        if (!string.IsNullOrEmpty(PointName))
        {
            LuaManager.Call("Ui:UnRegisterRedPoint", PointName);
        }
        PointName = null;
    }

    void OnDestroy()
    {
		// Skipped while the application is quitting.
		if(Main.m_bQuit){
			return;
		}
        UnRegisterRedPoint();
        if(nPointId>0 && ms_RedPointList.ContainsKey(nPointId))
        {
            ms_RedPointList.Remove(nPointId);
        }
    }
}
