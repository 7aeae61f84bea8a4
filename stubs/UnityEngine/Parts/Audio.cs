// Stand-in for the Unity engine's AudioListener: the listener component and the global volume/pause
// settings, set and read back. No sound is played.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        internal static void ResetAll() { volume = 1f; pause = false; }
    }
}
