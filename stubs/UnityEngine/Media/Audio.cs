// Stand-in for the Unity engine: AudioClip, AudioSource and the AudioMixer (silent; playback is timed only).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        // A silent clip of lengthSamples samples per channel at frequency Hz.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    // Plays in real (unscaled) time, pitch scaling the rate; Play's clip and PlayOneShot's clips each
    // last their length (Play's forever when loop). Only a live, enabled source plays.
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> live = new List<AudioSource>();
        static AudioSource()
        {
            EngineLoop.AfterLateUpdate += Tick;
            EngineHost.OnReset += live.Clear;
        }

        public AudioClip clip;
        public float volume = 1, pitch = 1, spatialBlend;
        public bool loop, playOnAwake = true;
        public float time { get; private set; }
        bool playing;
        float oneShotLeft;

        public bool isPlaying => playing || oneShotLeft > 0;

        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            playing = true;
            time = 0;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (isActiveAndEnabled && oneShot != null) oneShotLeft = Mathf.Max(oneShotLeft, oneShot.length);
        }

        public void Stop()
        {
            playing = false;
            time = oneShotLeft = 0;
        }

        static void Tick()
        {
            foreach (var s in live.ToArray()) s.Advance(Time.unscaledDeltaTime * Mathf.Abs(s.pitch));
        }

        void Advance(float dt)
        {
            const float eps = 1e-4f;   // float sums of frame times
            oneShotLeft = oneShotLeft - dt > eps ? oneShotLeft - dt : 0;
            if (!playing) return;
            if (clip == null) { Stop(); return; }
            time += dt;
            if (time < clip.length - eps) return;
            if (loop && clip.length > 0) time %= clip.length;
            else { playing = false; time = 0; }
        }

        internal override void EngineEnable()
        {
            live.Add(this);
            if (playOnAwake) Play();
        }

        internal override void EngineDisable()
        {
            live.Remove(this);
            Stop();
        }

        internal override void EngineAfterCopy() => Stop();
    }
}

namespace UnityEngine.Audio
{
    // Keeps the exposed parameters' values as they are set.
    public sealed class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
    }
}
