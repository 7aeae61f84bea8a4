/*
 * The start-up MonoBehaviour on "MainObj" (activated by Launcher after the splash). For now only
 * the statics that other files read; the start-up itself is added later.
 */
using UnityEngine;

public class Main : MonoBehaviour
{
    /// <summary>Set while the application quits; callbacks and OnDestroy clean-up check it.</summary>
    public static bool m_bQuit = false;

    /// <summary>Set once the start-up has finished (memory collection waits for it).</summary>
    public static bool m_bInit = false;

    /// <summary>Measured render frames per second; starts at the 30 frames the game aims for.</summary>
    public static int m_nRenderFPS = 30;

    /// <summary>Time of the last rendered frame, in milliseconds.</summary>
    public static int m_nPerFrameTime = 0;

    /// <summary>Free text shown in the debug info.</summary>
    public static string m_szInfo = string.Empty;

    /// <summary>Resource text shown in the debug info.</summary>
    public static string m_szResInfo = string.Empty;
}
