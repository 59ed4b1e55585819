// Stand-in of the Unity engine's ParticleSystem, written from the game's calls.
namespace UnityEngine
{
    /// <summary>Keeps whether it plays and its settings; no particles are made.</summary>
    public class ParticleSystem : Component
    {
        bool playing;
        bool emissionEnabled = true;
        MinMaxCurve emissionRate = 10f;

        /// <summary>The legacy start size of new particles.</summary>
        public float startSize = 1f;

        public bool isPlaying => playing;

        /// <summary>Starts, or goes on after a Pause.</summary>
        public void Play() => playing = true;

        public void Stop() => playing = false;

        /// <summary>A paused system is not playing.</summary>
        public void Pause() => playing = false;

        /// <summary>Removes the particles alive; there are none to remove here.</summary>
        public void Clear() { }

        /// <summary>Like the engine's modules, a view: its setters write to the system.</summary>
        public EmissionModule emission => new EmissionModule(this);

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled
            {
                get => system.emissionEnabled;
                set => system.emissionEnabled = value;
            }

            public MinMaxCurve rateOverTime
            {
                get => system.emissionRate;
                set => system.emissionRate = value;
            }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
