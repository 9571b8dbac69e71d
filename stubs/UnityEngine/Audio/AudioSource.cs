// Stand-in for the engine's audio (UnityEngine.AudioSource, AudioClip): nothing is heard, but a
// source keeps its clip, volume, pitch and loop, and plays for the clip's length (divided by the
// pitch, in unscaled time), so isPlaying turns false when the sound would end. Each sound started is
// told to the host through Played, which prints what would be heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        /// <summary>Seconds; the host's placeholder clips set it.</summary>
        public float length { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        /// <summary>The host's hook: a source started a clip (Play) or a one-shot, at the source's pitch.</summary>
        public static event Action<AudioSource, AudioClip> Played;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _position;
        // Seconds left of each one-shot still sounding.
        [NonSerialized] private readonly List<float> _oneShots = new List<float>();

        public bool isPlaying
        {
            get { return isActiveAndEnabled && !_paused && (_playing || _oneShots.Count > 0); }
        }

        public void Play()
        {
            _paused = false;
            _position = 0f;
            _playing = clip != null && isActiveAndEnabled;
            if (_playing) Played?.Invoke(this, clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShots.Add(clip.length / Mathf.Max(Mathf.Abs(pitch), 0.01f));
            Played?.Invoke(this, clip);
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _position = 0f;
            _oneShots.Clear();
        }

        public void Pause()
        {
            _paused = true;
        }

        public void UnPause()
        {
            _paused = false;
        }

        private void Update()
        {
            if (_paused) return;
            float dt = Time.unscaledDeltaTime;
            for (int i = _oneShots.Count - 1; i >= 0; i--)
            {
                _oneShots[i] -= dt;
                if (_oneShots[i] <= 0f) _oneShots.RemoveAt(i);
            }
            if (!_playing) return;
            if (clip == null)
            {
                _playing = false;
                return;
            }
            _position += dt * Mathf.Abs(pitch);
            if (_position < clip.length) return;
            if (loop && clip.length > 0f) _position %= clip.length;
            else _playing = false;
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
