/*
 * Forwards a click to a Lua function, passing its table and the click id; an id of 0 does nothing.
 */
using UnityEngine;
using LuaInterface;

public class UIClick : MonoBehaviour
{
    public int m_nClickId;
    public LuaFunction OnTouchEvent;
    public LuaTable luaTable;

    void OnClick()
    {
        if (m_nClickId == 0)
        {
            return;
        }

        if (OnTouchEvent != null && luaTable != null)
        {
            OnTouchEvent.Call(luaTable, m_nClickId);
        }
    }
}
