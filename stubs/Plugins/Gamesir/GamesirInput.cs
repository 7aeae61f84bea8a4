// Stand-in for the GameSir gamepad SDK's GamesirInput: connection state, stick axes and buttons of
// a Bluetooth pad. There is no Bluetooth here: a test or the host says whether a pad is in range
// (padInRange) and sets its axes and buttons; onStart starts the service and AutoConnectToGCM
// connects to a pad in range (state 3 = connected).
using System.Collections.Generic;

namespace Gamesir
{
    public class GamesirInput
    {
        public const int STATE_NONE = 0;
        public const int STATE_STARTED = 1;
        public const int STATE_CONNECTED = 3;

        public const string AXIS_X = "AXIS_X";
        public const string AXIS_Y = "AXIS_Y";
        public const string BTN_R1 = "BTN_R1";
        public const string BTN_R2 = "BTN_R2";
        public const string BTN_L1 = "BTN_L1";
        public const string BTN_L2 = "BTN_L2";
        public const string BTN_A = "BTN_A";
        public const string BTN_B = "BTN_B";
        public const string BTN_X = "BTN_X";
        public const string BTN_Y = "BTN_Y";
        public const string BTN_SELECT = "BTN_SELECT";
        public const string BTN_START = "BTN_START";

        static GamesirInput s_Instance;

        readonly Dictionary<string, float> m_Axes = new Dictionary<string, float>();
        readonly Dictionary<string, bool> m_Buttons = new Dictionary<string, bool>();
        int m_nState = STATE_NONE;

        /// <summary>Whether a pad is switched on and in range (set by the host or a test).</summary>
        public bool padInRange;

        public bool hiddenConnectIcon { get; private set; }

        static GamesirInput()
        {
            UnityEngine.Host.Resetting += () => s_Instance = null;
        }

        public static GamesirInput Instance()
        {
            if (s_Instance == null)
                s_Instance = new GamesirInput();
            return s_Instance;
        }

        public int GetGameSirState() { return m_nState; }

        public void setHiddenConnectIcon() { hiddenConnectIcon = true; }

        public void onStart()
        {
            if (m_nState == STATE_NONE)
                m_nState = STATE_STARTED;
        }

        public void AutoConnectToGCM()
        {
            if (m_nState != STATE_NONE && padInRange)
                m_nState = STATE_CONNECTED;
        }

        /// <summary>The pad goes out of range or is switched off: the connection drops.</summary>
        public void Disconnect()
        {
            padInRange = false;
            if (m_nState == STATE_CONNECTED)
                m_nState = STATE_STARTED;
            m_Axes.Clear();
            m_Buttons.Clear();
        }

        public void SetAxis(string axis, float value) { m_Axes[axis] = value; }

        public void SetButton(string button, bool pressed) { m_Buttons[button] = pressed; }

        public float GetAxis(string axis)
        {
            float v;
            return m_nState == STATE_CONNECTED && m_Axes.TryGetValue(axis, out v) ? v : 0f;
        }

        public bool GetButton(string button)
        {
            bool b;
            return m_nState == STATE_CONNECTED && m_Buttons.TryGetValue(button, out b) && b;
        }
    }
}
