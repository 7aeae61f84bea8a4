// Stand-in for the Lua binding's LuaTable and LuaFunction (LuaInterface-style API), as thin
// subclasses of NLua's own types, so that they go back into Lua as the same table or function.
// Results are converted by LuaConvert: Lua numbers come back as double (as the callers cast
// (int)(double)), nested tables and functions as these types. A table or function that Lua hands to a
// C# parameter, field or property typed as these arrives as these too (LuaTypeCheck).
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using KeraLua;

namespace LuaInterface
{
    public class LuaTable : NLua.LuaTable
    {
        readonly NLua.Lua m_Owner;

        internal LuaTable(int reference, NLua.Lua lua) : base(reference, lua) { m_Owner = lua; }

        public new object this[string field]
        {
            get { return LuaConvert.FromLua(m_Owner, base[(object)field]); }
            set { base[(object)field] = value; }
        }

        public new object this[object field]
        {
            get { return LuaConvert.FromLua(m_Owner, base[field]); }
            set { base[field] = value; }
        }

        public new ICollection Keys
        {
            get
            {
                List<object> keys = new List<object>();
                foreach (object k in base.Keys)
                    keys.Add(LuaConvert.FromLua(m_Owner, k));
                return keys;
            }
        }

        public new ICollection Values
        {
            get
            {
                List<object> values = new List<object>();
                foreach (object v in base.Values)
                    values.Add(LuaConvert.FromLua(m_Owner, v));
                return values;
            }
        }
    }

    public class LuaFunction : NLua.LuaFunction
    {
        readonly NLua.Lua m_Owner;

        internal LuaFunction(int reference, NLua.Lua lua) : base(reference, lua) { m_Owner = lua; }

        /// <summary>Calls the function; a Lua error raises NLua's LuaScriptException.</summary>
        public new object[] Call(params object[] args)
        {
            return LuaConvert.FromLua(m_Owner, base.Call(args ?? new object[0]));
        }
    }

    /// <summary>Converts values read from NLua into the forms the callers expect.</summary>
    internal static class LuaConvert
    {
        internal static object FromLua(NLua.Lua lua, object value)
        {
            if (value is long)
                return (double)(long)value;
            if (value is LuaTable || value is LuaFunction)
                return value;
            if (value is NLua.LuaTable || value is NLua.LuaFunction)
            {
                // Take a new registry reference for the same value and wrap it in our type.
                NLua.LuaBase original = (NLua.LuaBase)value;
                lua.Push(original);
                int reference = lua.State.Ref(LuaRegistry.Index);
                original.Dispose();
                if (value is NLua.LuaTable)
                    return new LuaTable(reference, lua);
                return new LuaFunction(reference, lua);
            }
            return value;
        }

        internal static object[] FromLua(NLua.Lua lua, object[] values)
        {
            if (values == null)
                return null;
            for (int i = 0; i < values.Length; i++)
                values[i] = FromLua(lua, values[i]);
            return values;
        }
    }

    /// <summary>
    /// NLua hands a Lua table, function or nil to a C# parameter, field or property only when its type
    /// is exactly NLua's LuaTable or LuaFunction (its internal CheckType.CheckLuaType), so one typed as
    /// ours would not match. A Harmony postfix on that check matches ours to the same values.
    /// </summary>
    internal static class LuaTypeCheck
    {
        static readonly Type s_ExtractValue = AccessTools.TypeByName("NLua.Method.ExtractValue");

        internal static void Patch()
        {
            new Harmony("LuaInterface").Patch(AccessTools.Method("NLua.CheckType:CheckLuaType"),
                postfix: new HarmonyMethod(AccessTools.Method(typeof(LuaTypeCheck), "Postfix")));
        }

        static void Postfix(KeraLua.Lua luaState, int stackPos, Type paramType, NLua.ObjectTranslator ____translator, ref Delegate __result)
        {
            if (paramType.IsByRef)
                paramType = paramType.GetElementType();
            LuaType type = luaState.Type(stackPos);
            bool bTable = paramType == typeof(LuaTable) && (type == LuaType.Table || type == LuaType.Nil);
            if (!bTable && !(paramType == typeof(LuaFunction) && (type == LuaType.Function || type == LuaType.Nil)))
                return;
            NLua.Lua lua = ____translator.Interpreter;
            Func<KeraLua.Lua, int, object> extract = (state, pos) =>
            {
                if (state.IsNil(pos))
                    return null;
                state.PushCopy(pos);
                int reference = state.Ref(LuaRegistry.Index);
                return bTable ? new LuaTable(reference, lua) : (object)new LuaFunction(reference, lua);
            };
            __result = Delegate.CreateDelegate(s_ExtractValue, extract.Target, extract.Method);
        }
    }
}
