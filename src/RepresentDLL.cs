/*
 * Declares Cdecl P/Invoke entry points into the native ClientScene library: managed code reports
 * finished NPC and missile representations, forwards logic events, and registers delegates for
 * representation events.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class RepresentDLL
{
#region RepresentInterface

	//创建Npc表现完成
    [DllImport("ClientScene", CallingConvention = CallingConvention.Cdecl)]
	public static extern int OnCreateNpcRepFinish(int nNpcId, IntPtr RepDataPtr);
	
#endregion
	
#region RepresentEvent
	
    /// <summary>
    /// If native code keeps this delegate for later calls, the caller must hold a reference to it,
    /// because the marshaled function pointer alone does not stop garbage collection.
    /// </summary>
    [DllImport("ClientScene", CallingConvention = CallingConvention.Cdecl)]
	public static extern void RegRepresentEvent(RepresentEventDelegate Callback);
	
		
    /// <summary>
    /// Registers a RepresentEventStrDelegate; the same delegate-lifetime rule applies.
    /// </summary>
    [DllImport("ClientScene", CallingConvention = CallingConvention.Cdecl)]
	public static extern void RegRepresentStrEvent(RepresentEventStrDelegate Callback);
	
	//接受逻辑层表现事件
    [DllImport("ClientScene", CallingConvention = CallingConvention.Cdecl)]
    public static extern int OnLogicReptEvent(int nType, int nParam1, int nParam2, int nParam3, int nParam4);
	
	#endregion
	
#region MissileInterface
	
	//创建Missile表现完成
    [DllImport("ClientScene", CallingConvention = CallingConvention.Cdecl)]
	public static extern int OnCreateMissileRepFinish(int nMissileId, IntPtr RepDataPtr);
	
	
#endregion

}
