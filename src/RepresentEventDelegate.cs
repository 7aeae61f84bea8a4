/*
 * The two callbacks the native core calls for representation events (registered by
 * RepresentMgr.RegisterCallBack through RepresentDLL.RegRepresentEvent/RegRepresentStrEvent and
 * served by ReprentEvent.OnEevent/OnEeventStr): an event type plus numbers, or plus one number and
 * two UTF-8 strings. Both return 1 when handled, 0 otherwise.
 */
using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int RepresentEventDelegate(int nType, int nParam1, int nParam2, int nParam3, int nParam4, int nParam5);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int RepresentEventStrDelegate(int nType, int nParam1,
    [MarshalAs(UnmanagedType.LPUTF8Str)] string szParam1, [MarshalAs(UnmanagedType.LPUTF8Str)] string szParam2);
