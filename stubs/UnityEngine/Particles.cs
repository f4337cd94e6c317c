// Stand-in for Unity's engine (UnityEngine): ParticleSystem, keeping play state and manually emitted particles (nothing is simulated or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
            public float rotation { get; set; }
        }

        // Replaced, never changed in place, so a clone made by Instantiate may share it.
        Particle[] particles = new Particle[0];
        float agedAt;
        bool playing;
        float playedAt;
        float stoppedTime;

        public float duration { get; set; } = 5f;
        public bool loop { get; set; } = true;
        public float startDelay { get; set; }
        public float startLifetime { get; set; } = 5f;
        public float startSpeed { get; set; } = 5f;
        public Color startColor { get; set; } = Color.white;
        /// <summary>
        /// This stub never adds particles by itself from emissionRate while playing, unlike Unity,
        /// where a playing system emits at this rate; only Emit adds particles here.
        /// </summary>
        public float emissionRate { get; set; } = 10f;
        public int maxParticles { get; set; } = 1000;

        // Playing from Play until Stop; a system that does not loop ends when its duration has passed and its last particles have died.
        public bool isPlaying
        {
            get { return playing && (loop || Time.time - playedAt < startDelay + duration + startLifetime); }
        }

        // Playback position within the duration.
        public float time
        {
            get
            {
                if (!playing)
                    return stoppedTime;
                float t = Math.Max(0f, Time.time - playedAt - startDelay);
                return loop ? t % duration : Math.Min(t, duration);
            }
            set
            {
                if (playing)
                    playedAt = Time.time - startDelay - value;
                else
                    stoppedTime = value;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? (IEnumerable<ParticleSystem>)GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.isPlaying)
                    continue;
                ps.playing = true;
                ps.playedAt = Time.time - ps.stoppedTime;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.stoppedTime = 0f;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.particles = new Particle[0];
        }

        public void Emit(int count)
        {
            Age();
            int n = Math.Max(0, Math.Min(count, maxParticles - particles.Length));
            var a = new Particle[particles.Length + n];
            Array.Copy(particles, a, particles.Length);
            // New particles get only their lifetimes, and their position and rotation stay zero.
            // Unlike Unity, startSpeed and startColor are not applied, and particles are not
            // placed by the emitter's shape.
            for (int i = particles.Length; i < a.Length; i++)
            {
                a[i].lifetime = startLifetime;
                a[i].startLifetime = startLifetime;
            }
            particles = a;
        }

        public int GetParticles(Particle[] particles)
        {
            Age();
            int n = Math.Min(this.particles.Length, particles.Length);
            Array.Copy(this.particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            var a = new Particle[Math.Max(0, Math.Min(size, particles.Length))];
            Array.Copy(particles, a, a.Length);
            this.particles = a;
            agedAt = Time.time;
        }

        // Particles lose lifetime as time passes; dead ones are removed.
        void Age()
        {
            float dt = Time.time - agedAt;
            agedAt = Time.time;
            if (dt <= 0f || particles.Length == 0)
                return;
            var alive = new List<Particle>(particles.Length);
            foreach (Particle p in particles)
            {
                Particle q = p;
                q.lifetime -= dt;
                if (q.lifetime > 0f)
                    alive.Add(q);
            }
            particles = alive.ToArray();
        }
    }
}
