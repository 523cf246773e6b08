// Stand-in for Unity's audio: AudioSource, AudioClip, AudioMixer and AudioMixerGroup. Nothing is
// heard; a source plays for its clip's length (or on, when it loops).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank clip of a given length.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        double playedAt = double.NaN;
        public AudioClip clip;
        public float pitch = 1f, volume = 1f;
        public bool playOnAwake, loop;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public void Play() => playedAt = Time.now;
        public bool isPlaying => !double.IsNaN(playedAt) && (loop || Time.now - playedAt <= (clip != null ? clip.length : 0));
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    /// <summary>Keeps the values of its exposed parameters.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
