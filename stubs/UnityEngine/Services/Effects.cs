// Stand-in for UnityEngine.ParticleSystem (with its EmitParams and ShapeModule),
// ParticleSystemRenderer, ParticleSystemShapeType and ParticleSystemMeshShapeType. A system counts
// its live particles: those it emits while playing (from its creation on), at emissionRate, and those Emit makes, each
// living startLifetime seconds of scaled time, at most maxParticles at once. None is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        MeshRenderer = 13,
    }

    public enum ParticleSystemMeshShapeType
    {
        Vertex = 0,
        Edge = 1,
        Triangle = 2,
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class ParticleSystem : Component
    {
        private readonly ShapeSettings shapeSettings = new ShapeSettings();
        private readonly List<float> deaths = new List<float>();
        private bool playing = true;
        private float sampledAt = Time.time;
        private float owed;

        public float duration { get; set; } = 5f;

        public float startLifetime { get; set; } = 5f;

        public Color startColor { get; set; } = Color.white;

        public float emissionRate { get; set; } = 10f;

        public int maxParticles { get; set; } = 1000;

        /// <summary>The emitter's shape: a view of this system's settings, so changes stick.</summary>
        public ShapeModule shape
        {
            get { return new ShapeModule(shapeSettings); }
        }

        public int particleCount
        {
            get
            {
                Sample();
                return deaths.Count;
            }
        }

        public void Play()
        {
            Sample();
            playing = true;
        }

        /// <summary>Stops emitting; the particles out live on to the end of their lifetime.</summary>
        public void Stop()
        {
            Sample();
            playing = false;
            owed = 0f;
        }

        public void Emit(int count)
        {
            Sample();
            Add(count);
        }

        public void Emit(EmitParams emitParams, int count)
        {
            // This stub ignores emitParams and emits plain particles, whereas Unity applies the
            // given values, such as the position, to the emitted particles.
            Emit(count);
        }

        private void Sample()
        {
            deaths.RemoveAll(t => t <= Time.time);
            if (playing)
            {
                // Emission is credited only when something samples, and each particle due since
                // the last sample is dated to now, so particles outlive Unity's, which are born
                // over time: at emissionRate 10 and startLifetime 5, a first look after 10 s finds
                // 100 particles where Unity would hold about 50.
                owed += (Time.time - sampledAt) * emissionRate;
                int due = (int)owed;
                owed -= due;
                Add(due);
            }
            sampledAt = Time.time;
        }

        private void Add(int count)
        {
            for (int i = 0; i < count && deaths.Count < maxParticles; i++)
                deaths.Add(Time.time + startLifetime);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }

        public struct ShapeModule
        {
            private readonly ShapeSettings settings;

            internal ShapeModule(ShapeSettings settings)
            {
                this.settings = settings;
            }

            public ParticleSystemShapeType shapeType
            {
                get { return settings.shapeType; }
                set { settings.shapeType = value; }
            }

            public ParticleSystemMeshShapeType meshShapeType
            {
                get { return settings.meshShapeType; }
                set { settings.meshShapeType = value; }
            }

            public MeshRenderer meshRenderer
            {
                get { return settings.meshRenderer; }
                set { settings.meshRenderer = value; }
            }

            public float radius
            {
                get { return settings.radius; }
                set { settings.radius = value; }
            }
        }

        internal sealed class ShapeSettings
        {
            public ParticleSystemShapeType shapeType;
            public ParticleSystemMeshShapeType meshShapeType;
            public MeshRenderer meshRenderer;
            public float radius = 1f;
        }
    }
}
