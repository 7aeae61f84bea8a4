/*
 * A voice-message widget's settings, put on the widget by Lua through WndCom.FlyCom_Init: the Lua
 * callback for the result, the Lua check asked before starting, and the longest recording time.
 */
using LuaInterface;
using UnityEngine;

public class IFlyCom : MonoBehaviour
{
    public LuaFunction m_fnCallBack;
    public LuaFunction m_fnCheckStart;
    public double m_fMaxVoiceTick;
}
