// Stand-in for the Lua binding's LuaState (LuaInterface-style API), as a thin layer over the NuGet
// package NLua (class NLua.Lua, with KeraLua underneath). Globals are read and written by dotted path
// ("Ui.OnWndEvent"); a path through a missing or non-table value reads as null instead of raising a
// Lua error. Values coming back from Lua are converted by LuaConvert (numbers as double, tables and
// functions as the LuaInterface types); NLua's type check is patched once (LuaTypeCheck) so that tables
// and functions that Lua hands to C# arrive as the LuaInterface types too.
using System;
using KeraLua;

namespace LuaInterface
{
    public class LuaState : IDisposable
    {
        NLua.Lua m_Lua;

        static LuaState()
        {
            LuaTypeCheck.Patch();
        }

        public LuaState()
        {
            m_Lua = new NLua.Lua();
        }

        /// <summary>The raw lua_State pointer, handed to the native core.</summary>
        public IntPtr L { get { return m_Lua == null ? IntPtr.Zero : m_Lua.State.Handle; } }

        public object this[string path]
        {
            get { return LuaConvert.FromLua(m_Lua, GetPath(path)); }
            set { SetPath(path, value); }
        }

        public LuaTable GetTable(string path)
        {
            return this[path] as LuaTable;
        }

        public LuaFunction GetFunction(string path)
        {
            return this[path] as LuaFunction;
        }

        public object[] DoString(string chunk)
        {
            return LuaConvert.FromLua(m_Lua, m_Lua.DoString(chunk));
        }

        public object[] DoFile(string fileName)
        {
            return LuaConvert.FromLua(m_Lua, m_Lua.DoFile(fileName));
        }

        object GetPath(string path)
        {
            if (m_Lua == null || string.IsNullOrEmpty(path))
                return null;
            string[] parts = path.Split('.');
            object cur = m_Lua[parts[0]];
            for (int i = 1; i < parts.Length; i++)
            {
                NLua.LuaTable table = cur as NLua.LuaTable;
                if (table == null)
                    return null;
                cur = table[(object)parts[i]];
            }
            return cur;
        }

        void SetPath(string path, object value)
        {
            if (m_Lua == null)
                throw new ObjectDisposedException("LuaState");
            int dot = path.LastIndexOf('.');
            if (dot < 0)
            {
                m_Lua[path] = value;
                return;
            }
            NLua.LuaTable parent = GetPath(path.Substring(0, dot)) as NLua.LuaTable;
            if (parent == null)
                throw new InvalidOperationException("LuaState: no table at " + path.Substring(0, dot));
            parent[(object)path.Substring(dot + 1)] = value;
        }

        public void Dispose()
        {
            Close();
        }

        public void Close()
        {
            if (m_Lua != null)
            {
                m_Lua.Dispose();
                m_Lua = null;
            }
        }
    }
}
