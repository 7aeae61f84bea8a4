/*
 * Bridges voice recording, speech recognition, text-to-speech and playback to an Android Java
 * class and the native KGAudio library. Init must run first, because it creates m_ObjJava, which
 * every Java call dereferences, and repeat calls do nothing. Recorded audio is read through
 * GetEncodeData, which copies native data into unmanaged memory that the caller must release with
 * FreeEncodeData. Playback hands a buffer pointer to native SetPlayBuffer, then asks Java to play
 * it.
 */
using System;
using System.Runtime.InteropServices;

namespace ValnoBex
{
    /// <summary>
    /// 对外提供的C#调用KGAudio库的接口。
    /// 需要有几个C++的函数解决Encode数据的结果返回（返回byte[]会导致数据复制开销）、播放Decode数据的时候也会有个数据复制的开销。
    /// </summary>
    public class instance
    {
        /// <summary>
        /// Set once Init finishes, so later Init calls return early.
        /// </summary>
        static bool m_bInit = false;

        /// <summary>
        /// Null until Init. The Java-facing methods all call through it.
        /// </summary>
        static UnityEngine.AndroidJavaClass m_ObjJava = null;

        /// <summary>
        /// Returns one string per data row, starting from row 2, taken from the strKeyWord column.
        /// A file that fails to load gives an empty array.
        /// </summary>
        public static string[] LoadKeyWordFromTabFile(string strCfgPath, string strKeyWord)
        {
            TabFile tabFile = new TabFile();
            System.Collections.Generic.List<string> listKeyWords = new System.Collections.Generic.List<string>();
            if (!tabFile.LoadFile(strCfgPath))
            {
                return listKeyWords.ToArray();
            }

            int nRowCount = tabFile.nRowCount;
            for (int j = 2; j <= nRowCount; j++)
            {
                listKeyWords.Add(tabFile.GetCell(j, strKeyWord));
            }

            return listKeyWords.ToArray();
        }

        /// <summary>
        /// Builds the userword JSON for Init. For example, ["a","b"] gives {"userword":[{
        /// "name":"default", "words": ["a","b"]}]}, and an empty array gives an empty words list.
        /// Words are placed between quotes, with backslashes and quotes escaped.
        /// </summary>
        private static string GetXFUserwordJsonString(string[] userword)
        {
            System.Text.StringBuilder sbSetUserWord = new System.Text.StringBuilder("{\"userword\":[{ \"name\":\"default\", \"words\": [");
            for (int i = 0; i < userword.Length; i++)
            {
                string szWord = userword[i].Replace("\\", "\\\\").Replace("\"", "\\\"");
                if (i == 0)
                    sbSetUserWord.AppendFormat("\"{0}\"", szWord);
                else
                    sbSetUserWord.AppendFormat(",\"{0}\"", szWord);
            }
            sbSetUserWord.Append("]}]}");
            return sbSetUserWord.ToString();
        }

        public static void PlayAudioBufferFromByte(byte[] audioBuffer)
        {
            if (audioBuffer != null)
            {
                // Pinned so the GC cannot move the array while native code reads its address. The
                // pin is released after PlayAudioBuffer returns.
                GCHandle handle = GCHandle.Alloc(audioBuffer, GCHandleType.Pinned);
                IntPtr nativeBuffer = handle.AddrOfPinnedObject();
                PlayAudioBuffer(nativeBuffer, audioBuffer.Length);

                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        public static void Init(string XfAppKey, string[] userword, bool bUse8K, int nAudioQuality)
        {
            // Only 4, 6 or 8 are passed through. Any other value, such as 5, falls back to 4.
            int nSpeexQuality = 4;
            if(m_bInit)
            {
                return;
            }
            switch(nAudioQuality)
            {
                case 4:
                case 6:
                case 8:
                    nSpeexQuality = nAudioQuality;
                    break;
            }
            m_ObjJava = new UnityEngine.AndroidJavaClass("com.braririx.KGSpeakerEx.KGXFAPI");
            UnityEngine.AndroidJavaClass jcontext = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // The current Unity activity is passed to the Java initialiser.
            UnityEngine.AndroidJavaObject jobject = jcontext.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
            m_ObjJava.CallStatic("setSpeexCompression", new object[] { nSpeexQuality });
            // These names match the GameObject that KGSpeechCallBack.CreateSDKManager creates and
            // its SpeechCallback method.
            m_ObjJava.CallStatic("InitXFForUnity", new object[] { jobject, 2, XfAppKey, "KGSpeechCallBack", "SpeechCallback",
                                                                  GetXFUserwordJsonString(userword), bUse8K });
            // Set only after both Java calls return. If one throws, the flag stays false and Init
            // can be tried again.
            m_bInit = true;
        }

        public static void SetRecognize(bool bRecognize)
        {
            m_ObjJava.CallStatic("SetRecognize", new object[] { bRecognize });
        }

        public static void SetGoogleSpeechAPIKey(string googleKey)
        {
            m_ObjJava.CallStatic("SetGoogleSpeechAPIKey", new object[] { googleKey });
        }

        public static void setSpeexCompression(int nQuality)
        {
            m_ObjJava.CallStatic("setSpeexCompression", new object[] { nQuality });
        }

        public static void UnInit()
        {
        }

        public static void SpeechRecognize()
        {
            m_ObjJava.CallStatic("DoSpeechRecognize", new object[] {});
        }

        public static void SpeechFinish()
        {
            m_ObjJava.CallStatic("SpeechFinish", new object[] {});
        }

        public static void StopPlayAudioBuffer()
        {
            m_ObjJava.CallStatic("StopPlayAudioBuffer", new object[] { });
        }

        public static void SetRecognizeTimeout(int mseconds)
        {
            m_ObjJava.CallStatic("SetRecognizeTimeout", new object[] { mseconds });
        }

        public static bool SetSpeechLanguage(int nLang)
        {
            return m_ObjJava.CallStatic<bool>("SetSpeechLanguage", new object[] { nLang });
        }

        public static void Say(string strText)
        {
            m_ObjJava.CallStatic("Play", new object[] { strText });
        }

        public static void SayStop()
        {
            m_ObjJava.CallStatic("Cancel", new object[] { });
        }

        public static void SayPause()
        {
            m_ObjJava.CallStatic("pause", new object[] { });
        }

        public static void SayResume()
        {
            m_ObjJava.CallStatic("resume", new object[] { });
        }

        public static int GetPID()
        {
            return m_ObjJava.CallStatic<int>("getPID", new object[] { });
        }

        public static int GetSpeechEngineID()
        {
            return m_ObjJava.CallStatic<int>("GetSpeechEngineID", new object[] { });
        }

        /// <summary>
        /// 获取Encode数据，注意最后需要调用FreeEncodeData释放数据。
        /// </summary>
        /// <returns>Encode数据指针.</returns>
        public static IntPtr GetEncodeData()
        {
            // Stored in a static field so that GetEncodeDataLen can report it afterwards. A length
            // of 0 or less allocates nothing and returns IntPtr.Zero.
            m_nEncodeBufferLen = GetEncodeDataLength();
            if (m_nEncodeBufferLen > 0)
            {
                IntPtr buffer = Marshal.AllocHGlobal(m_nEncodeBufferLen);
                ReadEncodeData(buffer, m_nEncodeBufferLen);
                return buffer;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// 获取最后Encode数据的大小。
        /// </summary>
        /// <returns>Encode数据的大小.</returns>
        public static int GetEncodeDataLen()
        {
            // Reports the length from the most recent GetEncodeData call, or 0 before any call, so
            // it must be called after GetEncodeData.
            return m_nEncodeBufferLen;
        }

        /// <summary>
        /// 释放Encode数据。
        /// </summary>
        public static void FreeEncodeData(IntPtr buffer)
        {
            Marshal.FreeHGlobal(buffer);
        }

        /// <summary>
        /// 播放过来的缓存语音数据
        /// </summary>
        /// <param name="buffer">Revert data buffer.</param>
        /// <param name="size">Revert data buffer size.</param>
        public static void PlayAudioBuffer(IntPtr buffer, int size)
        {
            // Returns early when the pointer is zero or size is 2 or less.
            if (buffer == IntPtr.Zero || size <= 2)
            {
                return;
            }

            SetPlayBuffer(buffer, size);
            m_ObjJava.CallStatic("playAudioBuffer", new object[] { });
        }

        [DllImport("KGAudio")]
        private static extern int GetEncodeDataLength();

        [DllImport("KGAudio")]
        private static extern int ReadEncodeData(IntPtr buffer, int size);

        [DllImport("KGAudio")]
        private static extern void SetPlayBuffer(IntPtr buffer, int size);

        /// <summary>
        /// Written by GetEncodeData and read by GetEncodeDataLen.
        /// </summary>
        static int m_nEncodeBufferLen = 0;        
    }
}
