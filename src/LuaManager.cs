/*
 * Keeps one shared Lua state for the game. Init creates it once and sets platform and version
 * globals, and Exit releases it. Call looks up a Lua function by path and runs it. A name written
 * as Table:Func also passes that table as the first argument. Every failure logs an error and
 * returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using LuaInterface;

public class LuaManager
{
	public static LuaState m_Lua = null;

	public static void Init()
	{
		// A second Init reuses the state but sets the globals again.
		if (m_Lua == null)
		{
			m_Lua = new LuaState();
		}
		m_Lua ["ANDROID"] = 1;
		m_Lua ["IS_XG_SDK"] = SdkInterface.IsXgSdk();
		m_Lua ["XG_CHANNEL_ID"] = SdkInterface.GetChannelId();
		m_Lua ["GAME_VERSION"] = Updater.s_nGameVesion; 
	}

	public static void Exit ()
	{
		if (m_Lua != null)
		{
			m_Lua.Dispose();
			m_Lua.Close();
			// After Exit, Call logs an error until Init runs again.
			m_Lua = null;
		}
	}

	/**
	 * @brief 执行 LUA 方法<br />
	 * @remarks 传入方法参数前<b>请先检查</b>是否有 .net 中 <b>long</b> <b>ulong</b>数据类型<br />
	 * 因为 LUA 中没有该数据类型，将会出现转换型异常<br />
	 * 请进行完整的数据类型转换后再传入<br />
	 *
	 * @param szFunction 需要调用的 LUA 方法名<br />
	 * 如果方法在 LUA 的 table 中，需写出完整路径，例：GM.Query<br />
	 * 如果需要传入 table 本身，则建议使用冒号分割所在 Table 及 Funciton 名，例：GM:OnCommand
	 *
	 * @param vecParams 方法参数列表
	 *
	 * @return LUA 方法调用后的返回值列表
	 */
	public static object[] Call(string szFunction, params object[] vecParams)
	{
		if(m_Lua == null) {
			Debug.LogError("[LuaManager] Call ERR ?? m_Lua is nil !! " + szFunction);
			return null;
		}
		
		int nFlagIndex = szFunction.IndexOf(":");
		// Rejects a colon that comes before the last dot, e.g. A:B.C, since only the final part
		// may follow the colon.
		if(nFlagIndex > 0 && nFlagIndex < szFunction.LastIndexOf(".")) {
			Debug.LogError("[LuaManager] Call ERR ?? szFunction is " + szFunction);			
			return null;
		}
		
		LuaTable lTable = null;
		// A colon at index 0 is not treated as a table separator.
		if(nFlagIndex > 0) {
			lTable = m_Lua.GetTable(szFunction.Substring(0, nFlagIndex));	
			if(lTable == null) {
				Debug.LogError("[LuaManager] Call ERR ?? szFunction is " + szFunction);			
				return null;
			}
			// GM:OnCommand is looked up as GM.OnCommand, with GM sent first as its own argument.
			szFunction = szFunction.Replace(":", ".");
		}
		
		LuaFunction func = m_Lua.GetFunction(szFunction);
		if (func == null)
		{
			Debug.LogError("[LuaManager] Call ERR ?? func is null, szFunction is " + szFunction);			
			return null;
		}
		
		List<object> objParams = new List<object>();
		if(lTable != null) {
			objParams.Add(lTable);
		}
		if(vecParams != null)	 {
			for(int i = 0; i < vecParams.Length; i++) {
				objParams.Add(vecParams[i]);
			}
		}
		return func.Call(objParams.ToArray());
	}
}
