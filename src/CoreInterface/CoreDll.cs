/*
 * Binds managed code to the native ClientScene library through P/Invoke. Every import uses the
 * Cdecl convention and names its entry point explicitly. The exports cover engine start, run and
 * exit, callback registration using the delegate types declared at the bottom, packed resource
 * reads, logging, file compression, and IOS-prefixed device queries. Two native functions, LogExt
 * and DecommpressToFile, are private and are reached only through the managed Log and the
 * two-argument DecommpressToFile overload, which build the native arguments first. A delegate
 * handed to a Reg, Register or Set function must stay referenced by the caller while native code
 * can still call it, because the garbage collector does not see native references.
 */
using System;
using System.Runtime.InteropServices;
namespace CoreInterface
{
    public static class CoreDll
    {
        /// <summary>
        /// Matches the library name written out in each DllImport attribute below, so renaming the
        /// library means changing both.
        /// </summary>
        public const string CLIENT_SCENE = "ClientScene";
        public static VERSION g_Version = default(VERSION);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegGetTickCount")]
        public static extern void RegGetTickCount(DelegateRegGetTickCount Callback);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegActivity")]
        public static extern void RegActivity(DelegateRegActivity Callback);
        /// <summary>
        /// With the default DllImport settings, strings are marshalled as ANSI and each bool as a
        /// 4-byte Win32 BOOL, so the native signature must use those sizes.
        /// </summary>
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="CoreInit")]
        public static extern bool CoreInit(IntPtr L, string szUserPath, bool bIsXgSdk, string szChannelId);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="CoreRun")]
        public static extern void CoreRun();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="CoreExit")]
        public static extern void CoreExit();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="SetEventCallback")]
        public static extern void SetEventCallback(OnEventCallback fnOnEvent);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegisterSubWorldCallback")]
        public static extern void RegisterSubWorldCallback(int nType, SubWorldCallback fnCallback);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegisterIsLoadSceneCallback")]
        public static extern void RegisterIsLoadSceneCallback(IsLoadSceneCallback fnCallback);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="FilePackOpenInfo")]
        public static extern void FilePackOpenInfo(string szIndexFilePath);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="FilePackCloseInfo")]
        public static extern void FilePackCloseInfo();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="SetDebugPathInfo")]
        public static extern void SetDebugPathInfo(string szDebugPath);
        /// <summary>
        /// Native code writes into pbyBuffer, which is pinned for the duration of the call.
        /// nMaxLength tells it how many bytes it may write, so it must not exceed pbyBuffer.Length.
        /// GetResFileSize for the same path gives a size to allocate.
        /// </summary>
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="ReadResFile")]
        public static extern bool ReadResFile(string szPath, byte[] pbyBuffer, int nMaxLength);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="GetResFileSize")]
        public static extern int GetResFileSize(string szPath);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="GetClientTickCount")]
        public static extern ulong GetClientTickCount();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="OnApplicationPause")]
        public static extern void OnApplicationPause(bool bPause);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegisterAddItemObjCallback")]
        public static extern void RegisterAddItemObjCallback(AddItemObjCallback fnCallback);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegisterAddObjCallback")]
        public static extern void RegisterAddObjCallback(AddObjCallback fnCallback);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="RegisterDeleteObjCallback")]
        public static extern void RegisterDeleteObjCallback(DeleteObjCallback fnCallback);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="LogExt")]
        private static extern void LogExt(CLogType eLevel, string szLog);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="LogOpenExt")]
        public static extern void LogOpenExt(string szUserPath, bool bEncrypt);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="FileCommpress")]
        public static extern bool FileCommpress(string szFilePath, string szDstPath);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="FileDeCommpress")]
        public static extern bool FileDeCommpress(string szFilePath, string szDstPath);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="DecommpressToFile")]
        private static extern bool DecommpressToFile(byte[] byBuffer, int nBufferLength, string szDstPath);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="IOSOpenUrl")]
        public static extern void IOSOpenUrl(string szUrl);
        /// <summary>
        /// Returns a raw pointer rather than a string. The caller converts it, for example with
        /// Marshal.PtrToStringAnsi, and the marshaller frees nothing.
        /// </summary>
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="GetAppleEquipIdEx")]
        public static extern IntPtr GetAppleEquipIdEx();
        /// <summary>
        /// Both ints are passed by reference, so the native side writes its values back into the
        /// caller's variables.
        /// </summary>
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="IOSGetMemInfo")]
        public static extern bool IOSGetMemInfo(ref int nUsedMemSize, ref int nFreeMemSize);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="IOSGetTotalMem")]
        public static extern int IOSGetTotalMem();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="IOSGetNetWorkType")]
        public static extern int IOSGetNetWorkType();
        /// <summary>
        /// Returns a raw pointer, handled the same way as the GetAppleEquipIdEx result.
        /// </summary>
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="IOSGetLibraryPath")]
        public static extern IntPtr IOSGetLibraryPath();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="IOSSetScreenBrightness")]
        public static extern void IOSSetScreenBrightness(float fBrightness);
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="GetTabFileEncode")]
        public static extern int GetTabFileEncode();
        [DllImport("ClientScene", CallingConvention=CallingConvention.Cdecl, EntryPoint="GetLanguageVersion")]
        public static extern int GetLanguageVersion();
        /// <summary>
        /// Joins the arguments with tab characters, adding no tab after the last one, and passes
        /// the text to LogExt. For example, Log(level, "hp", 12, true) sends "hp\t12\tTrue". An
        /// empty argument list sends an empty string, and a null element throws
        /// NullReferenceException at ToString.
        /// </summary>
        public static void Log(CLogType eLevel, params object[] objs)
        {
            string szLog = string.Empty;
            for (int i = 0; i < objs.Length; i++)
            {
                szLog += objs[i].ToString();
                if (i != objs.Length - 1)
                {
                    szLog += "\t";
                }
            }
            LogExt(eLevel, szLog);
        }
        public static bool DecommpressToFile(byte[] byBuffer, string szDstPath)
        {
            // Passes the full array length as nBufferLength, so byBuffer must hold exactly the
            // bytes to decompress. A null array throws here, before any native call.
            return DecommpressToFile(byBuffer, byBuffer.Length, szDstPath);
        }

        /// <summary>
        /// The native side calls these through marshalled function pointers, so parameter order and
        /// types must match the native declarations exactly.
        /// </summary>
        public delegate void AddItemObjCallback(int nObjID, string szName, int nQuality, int nPosX, int nPosY);

        public delegate void AddObjCallback(int nId, int nType, int nTemplateId, int nPosX, int nPosY);

        public delegate void DelegateRegActivity();

        public delegate long DelegateRegGetTickCount();

        public delegate void DeleteObjCallback(int nId);

        public delegate bool IsLoadSceneCallback();

        public delegate void OnEventCallback(int nEventType, int Param1, int Param2, int Param3);

        /// <summary>
        /// Each call creates new managed strings from the native character pointers.
        /// </summary>
        public delegate void SubWorldCallback(string szParam1, string szParam2, string szParam3, int nParam);
    }
}
