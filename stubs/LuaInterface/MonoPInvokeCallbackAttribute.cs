// Stand-in for the Lua binding's MonoPInvokeCallbackAttribute: marks a static method that native
// code calls back through a delegate of the given type. Only records the type (nothing reads it on
// .NET, where any static method can be marshalled as a callback).
using System;

namespace LuaInterface
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public Type DelegateType { get; private set; }

        public MonoPInvokeCallbackAttribute(Type type)
        {
            DelegateType = type;
        }
    }
}
