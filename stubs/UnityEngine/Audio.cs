// Stand-in for the Unity engine: AudioClip and AudioSource (playback state and time, no sound output; every play is recorded for the host and tests, and logged).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? lengthSamples / (float)frequency : 0f,
            };
        }
    }

    /// <summary>
    /// Play starts the clip from 0; time advances by unscaled frame time (audio ignores
    /// Time.timeScale) times pitch; at the clip's end a looping source wraps, any other stops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        /// <summary>Every Play and PlayOneShot, in order: the source, the clip, and the volume it played at.</summary>
        internal static readonly List<(AudioSource source, AudioClip clip, float volume)> Played =
            new List<(AudioSource source, AudioClip clip, float volume)>();

        float _volume = 1f;
        bool _playing, _paused;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get => _volume; set => _volume = Math.Clamp(value, 0f, 1f); }
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public bool isPlaying => _playing;
        internal bool Paused => _paused;
        public float time { get; private set; }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            _playing = true;
            _paused = false;
            time = 0f;
            Record(clip, volume);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null)
            {
                Debug.LogError("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!CanPlay()) return;
            Record(clip, volume * volumeScale);
        }

        /// <summary>Keeps the play for the host and tests, and writes it to the console as it starts.</summary>
        void Record(AudioClip played, float playedVolume)
        {
            Played.Add((this, played, playedVolume));
            Engine.Print("sound ", $"{played.name} on {name}, volume {playedVolume:F2}");
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (!_playing) return;
            _playing = false;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused) return;
            _paused = false;
            _playing = true;
        }

        internal override void EngineFrame(float dt, float unscaledDt)
        {
            if (!enabled || !_playing) return;
            if (clip == null || clip.length <= 0f) { Stop(); return; }
            time += unscaledDt * Math.Max(0f, pitch);
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }
}
