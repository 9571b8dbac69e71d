// Stand-in for the engine's particle system (UnityEngine.ParticleSystem, ParticleSystemRenderer):
// whether it plays is held; no particles are made or drawn.
using System;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        [NonSerialized] private bool _playing;

        public bool isPlaying
        {
            get { return _playing && gameObject.activeInHierarchy; }
        }

        public void Play()
        {
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
        }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
    }
}
