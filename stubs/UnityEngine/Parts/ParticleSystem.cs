// Stand-in for the Unity engine's ParticleSystem: its settings are set and read back; Play/Stop/Pause/
// Simulate drive a playback clock that runs with the game clock (a non-looping system stops after its
// duration). No particles are simulated, so particleCount stays 0.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }

    public class ParticleSystem : Component
    {
        enum State { Stopped, Playing, Paused }

        State m_State;
        float m_Elapsed;      // playback time at m_ClockStart (unscaled by playbackSpeed)
        float m_ClockStart;

        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        public float startDelay;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public float startSize = 1f;
        public float startRotation;
        public Color startColor = Color.white;
        public float gravityModifier;
        public float emissionRate = 10f;
        public bool enableEmission = true;
        public int maxParticles = 1000;
        public float playbackSpeed = 1f;
        public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        public uint randomSeed;

        float Elapsed()
        {
            if (m_State != State.Playing) return m_Elapsed;
            float e = m_Elapsed + (Time.time - m_ClockStart) * playbackSpeed;
            if (!loop && e >= startDelay + duration)
            {
                m_State = State.Stopped;
                m_Elapsed = startDelay + duration;
                return m_Elapsed;
            }
            return e;
        }

        public bool isPlaying { get { Elapsed(); return m_State == State.Playing; } }
        public bool isStopped { get { Elapsed(); return m_State == State.Stopped; } }
        public bool isPaused { get { return m_State == State.Paused; } }
        public bool isEmitting { get { return isPlaying && enableEmission; } }
        public int particleCount { get { return 0; } }

        // Playback position within the current loop, in seconds.
        public float time
        {
            get
            {
                float e = Elapsed() - startDelay;
                if (e <= 0f) return 0f;
                return loop && duration > 0f ? e % duration : Mathf.Min(e, duration);
            }
            set
            {
                m_Elapsed = startDelay + Mathf.Max(0f, value);
                m_ClockStart = Time.time;
            }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (ps.isPlaying) continue;
                if (ps.m_State == State.Stopped) ps.m_Elapsed = 0f;
                ps.m_State = State.Playing;
                ps.m_ClockStart = Time.time;
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.m_State = State.Stopped;
                ps.m_Elapsed = 0f;
            }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.isPlaying) continue;
                ps.m_Elapsed = ps.Elapsed();
                ps.m_State = State.Paused;
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }

        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren)) if (ps.isPlaying) return true;
            return false;
        }

        public void Emit(int count) { }

        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                float start = restart ? 0f : ps.Elapsed();
                ps.m_State = State.Paused;
                ps.m_Elapsed = start + t;
                if (!ps.loop && ps.m_Elapsed >= ps.startDelay + ps.duration)
                {
                    ps.m_Elapsed = ps.startDelay + ps.duration;
                    ps.m_State = State.Stopped;
                }
            }
        }

        ParticleSystem[] Targets(bool withChildren)
        {
            if (withChildren && gameObject != null) return gameObject.GetComponentsInChildren<ParticleSystem>(true);
            return new ParticleSystem[] { this };
        }
    }
}
