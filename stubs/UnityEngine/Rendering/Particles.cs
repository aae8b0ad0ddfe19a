// Stand-in for the Unity engine: ParticleSystem keeps its emission settings and the particles set on it; nothing is simulated or drawn.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        MinMaxCurve m_rate = new MinMaxCurve(10f);
        Particle[] m_particles = new Particle[0];

        public int particleCount => m_particles.Length;
        /// <summary>The emission module; like Unity's, a struct that writes through to its system.</summary>
        public EmissionModule emission => new EmissionModule(this);

        public void SetParticles(Particle[] particles, int size)
        {
            m_particles = new Particle[Math.Max(0, Math.Min(size, particles.Length))];
            Array.Copy(particles, m_particles, m_particles.Length);
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_system;
            internal EmissionModule(ParticleSystem system) { m_system = system; }
            public MinMaxCurve rateOverTime { get => m_system.m_rate; set => m_system.m_rate = value; }
            public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Color32 color { get; set; }
        }
    }
}
