// Stand-in for Unity's engine (UnityEngine): AudioSource and AudioClip, tracking what plays and for how long (no sound).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int samples;
        int frequency;

        // As in Unity 4: a clip of lengthSamples samples per channel at frequency Hz.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
        {
            var clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.frequency = frequency;
            return clip;
        }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }
    }

    public sealed class AudioSource : Behaviour
    {
        float playEnd = float.NegativeInfinity;
        float oneShotEnd = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;

        // True from Play (or PlayDelayed, or PlayOneShot) until the clip's length has passed at the current pitch, or until Stop.
        public bool isPlaying
        {
            get { return Time.time < playEnd || Time.time < oneShotEnd; }
        }

        float Duration(AudioClip c)
        {
            return c.length / Math.Abs(pitch);
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playEnd = clip == null ? float.NegativeInfinity : Time.time + delay + Duration(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null)
                oneShotEnd = Math.Max(oneShotEnd, Time.time + Duration(clip));
        }

        public void Stop()
        {
            playEnd = float.NegativeInfinity;
            oneShotEnd = float.NegativeInfinity;
        }
    }
}
