/*
 * Inspector-editable settings for one clip, which SetSource copies onto an AudioSource.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class Sound {
	public AudioMixerGroup audioMixerGroup;

    private AudioSource source;
    public string clipName;
    public AudioClip clip;

    public bool loop;
    public bool playOnAwake;

    [Range(0f, 1.0f)]
    public float volume = 1.0f;
    [Range(0f, 3.0f)]
    public float pitch = 1.0f;

    /// <summary>
    /// Copies the settings once; later changes to these fields do not reach the source.
    /// </summary>
    public void SetSource(AudioSource _source) {
        source = _source;
        source.clip = clip;
        source.pitch = pitch;
        source.volume = volume;
        source.playOnAwake = playOnAwake;
        source.loop = loop;
        source.outputAudioMixerGroup = audioMixerGroup;
    }

    /// <summary>
    /// Works only after SetSource, which AudioManager.Start calls for each entry.
    /// </summary>
    public void Play() {
        source.Play();
    }
}
