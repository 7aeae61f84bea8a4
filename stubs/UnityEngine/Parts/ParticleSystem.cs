// Stand-in for the Unity engine's ParticleSystem: its settings are set and read back; Play/Stop/Simulate
// drive a playback clock that runs with the game clock (Time.time, times playbackSpeed), and a non-looping
// system stops after its duration. No particles are simulated, so particleCount stays 0.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing;
        float m_Elapsed;      // playback seconds at m_ClockStart
        float m_ClockStart;

        public float duration = 5f;
        public bool loop = true;
        public float startSpeed = 5f;
        public float startSize = 1f;
        public float startRotation;
        public float playbackSpeed = 1f;

        float Elapsed()
        {
            if (!m_Playing) return m_Elapsed;
            float e = m_Elapsed + (Time.time - m_ClockStart) * playbackSpeed;
            if (!loop && e >= duration)
            {
                m_Playing = false;
                m_Elapsed = duration;
                return duration;
            }
            return e;
        }

        public bool isPlaying { get { Elapsed(); return m_Playing; } }
        public int particleCount { get { return 0; } }

        // Playback position within the current loop, in seconds.
        public float time
        {
            get
            {
                float e = Elapsed();
                return loop && duration > 0f ? e % duration : Mathf.Min(e, duration);
            }
            set { m_Elapsed = Mathf.Max(0f, value); m_ClockStart = Time.time; }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (ps.isPlaying) continue;
                ps.m_Playing = true;
                ps.m_Elapsed = 0f;
                ps.m_ClockStart = Time.time;
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) { ps.m_Playing = false; ps.m_Elapsed = 0f; }
        }

        // There are no particles to remove.
        public void Clear() { }

        // Moves the playback position on by t seconds (from 0 when restart) and leaves the system paused there.
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                float e = (restart ? 0f : ps.Elapsed()) + t;
                ps.m_Playing = false;
                ps.m_Elapsed = ps.loop ? e : Mathf.Min(e, ps.duration);
            }
        }

        ParticleSystem[] Targets(bool withChildren)
        {
            if (withChildren && gameObject != null) return gameObject.GetComponentsInChildren<ParticleSystem>(true);
            return new ParticleSystem[] { this };
        }
    }
}
