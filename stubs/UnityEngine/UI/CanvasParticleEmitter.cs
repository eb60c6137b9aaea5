// Stand-in for the UI-particle plug-in's CanvasParticleEmitter (its callers take it from namespace
// UnityEngine.UI): particles live as data on the canvas; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Emits particles on the canvas from this object's position: emissionRate a second while
    /// active, each flying off at startSpeed in a random direction within spreadAngle of up,
    /// falling with gravity and living particleLifetime seconds, coloured from
    /// ParticleColorsArray. Pause freezes them; Stop clears them.
    /// </summary>
    public class CanvasParticleEmitter : MonoBehaviour
    {
        public struct Particle
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public Color Color;
            public float Age;
        }

        public Color[] ParticleColorsArray;
        public float emissionRate = 30f;
        public float particleLifetime = 1.5f;
        public float startSpeed = 400f;
        public float spreadAngle = 45f;
        public float gravity = 600f;
        public int maxParticles = 200;

        private readonly List<Particle> particles = new List<Particle>();
        private bool paused;
        private float emitDebt;

        public bool IsEmitterActive { get; private set; }

        public IList<Particle> Particles
        {
            get { return particles; }
        }

        public void StartEmitter()
        {
            IsEmitterActive = true;
            paused = false;
        }

        public void RestartEmitter()
        {
            particles.Clear();
            emitDebt = 0f;
            StartEmitter();
        }

        public void PauseEmitter()
        {
            IsEmitterActive = false;
            paused = true;
        }

        public void StopEmitter()
        {
            IsEmitterActive = false;
            paused = false;
            particles.Clear();
            emitDebt = 0f;
        }

        void Update()
        {
            if (paused)
            {
                return;
            }
            float dt = Time.deltaTime;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.Age += dt;
                if (p.Age >= particleLifetime)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.Velocity.y -= gravity * dt;
                p.Position += p.Velocity * dt;
                particles[i] = p;
            }
            if (!IsEmitterActive)
            {
                return;
            }
            emitDebt += emissionRate * dt;
            while (emitDebt >= 1f)
            {
                emitDebt -= 1f;
                if (particles.Count < maxParticles)
                {
                    particles.Add(NewParticle());
                }
            }
        }

        private Particle NewParticle()
        {
            float angle = (90f + Random.Range(-spreadAngle, spreadAngle)) * Mathf.Deg2Rad;
            Color color = ParticleColorsArray != null && ParticleColorsArray.Length > 0 ? ParticleColorsArray[Random.Range(0, ParticleColorsArray.Length)] : Color.white;
            return new Particle
            {
                Position = transform.position,
                Velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * startSpeed,
                Color = color,
            };
        }
    }
}
