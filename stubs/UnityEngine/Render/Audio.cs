// Stand-in for UnityEngine.AudioSource and AudioClip (the engine is not available here): no sound is made; a source keeps its settings and knows whether its clip is still playing, from the clip length, pitch and time.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public class AudioSource : Behaviour, IEngineHooks
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f, maxDistance = 500f;
        public bool loop, mute, playOnAwake = true;
        Dictionary<AudioSourceCurveType, AnimationCurve> curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        bool playing, paused;
        float position; // seconds into the clip at the last update of the clock
        float clockAt;   // unscaled time of that update (sound does not follow Time.timeScale)

        void Advance()
        {
            float now = Time.unscaledTime;
            if (playing && !paused && clip != null)
            {
                position += (now - clockAt) * Math.Abs(pitch);
                if (position >= clip.length)
                {
                    if (loop && clip.length > 0) position %= clip.length;
                    else { playing = false; position = 0f; }
                }
            }
            clockAt = now;
        }

        public bool isPlaying { get { Advance(); return playing && !paused; } }
        public float time { get { Advance(); return position; } set { Advance(); position = Mathf.Clamp(value, 0f, clip != null ? clip.length : 0f); } }

        public void Play()
        {
            Advance();
            if (clip == null) return;
            playing = true; paused = false; position = 0f;
        }
        public void Stop() { Advance(); playing = false; paused = false; position = 0f; }
        public void Pause() { Advance(); if (playing) paused = true; }
        public void UnPause() { Advance(); paused = false; }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) { curves[type] = new AnimationCurve(curve.keys); }

        public void OnActivated() { if (playOnAwake && enabled) Play(); }
        public void OnDeactivated() { Stop(); }
    }
}
