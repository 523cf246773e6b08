/*
 * Persistent singleton that plays named sound clips and applies three mixer volumes saved in
 * PlayerPrefs. Start gives each configured Sound its own child AudioSource, then GetVolumeLevels
 * restores the saved levels through SetVolume, which writes the mixer parameter and the stored
 * value together. The constant names serve both as mixer parameter names and as PlayerPrefs keys.
 */
using UnityEngine;

using UnityEngine.Audio;

public class AudioManager : MonoBehaviour {
    public const string MASTER_VOLUME_NAME = "masterVolume";
    public const string MUSIC_VOLUME_NAME = "musicVolume";
    public const string SFX_VOLUME_NAME = "sfxVolume";

    public static AudioManager instance;

    [SerializeField]
    public AudioMixer audioMixer;

    [SerializeField]
    public Sound[] sound;

    public float masterVolume = 1.0f;
    public float musicVolume = 1.0f;
    public float sfxVolume = 1.0f;

    private void Awake() {
		CUtility.Log("call Awake");
        if (instance == null) {
			CUtility.Log("instance null");
            instance = this;
            DontDestroyOnLoad(gameObject);

        } else if (instance != this) {
			CUtility.Log("instance != this");
            Destroy(gameObject);
        }
	}

    // Use this for initialization
    void Start () {
		CUtility.Log("call Start");
        // Each Sound gets its source here, and this has to happen before PlaySound is used.
        for (int i = 0; i < sound.Length; i++) {
            GameObject soundObject = new GameObject("Sound_" + i + "_" + sound[i].clipName);
            soundObject.transform.SetParent(this.transform);
            sound[i].SetSource(soundObject.AddComponent<AudioSource>());
        }

        GetVolumeLevels();
    }

	public void PlaySound (string _name) {
		CUtility.Log("call PlaySound _name:" +  _name);
	    // Plays only the first Sound whose clipName matches; an unknown name does nothing.
	    for (var i = 0; i < sound.Length; i++) {
	        if (sound[i].clipName == _name)
	        {
	            sound[i].Play();
	            break;
	        }
	    }
	}


	public void SetVolume(string _name, float value){
		CUtility.Log("call SetVolume _name:" + _name + " value:" + value);
		// Maps the 0 to 1 value linearly onto -80 to 0 dB, with Lerp clamping the input; for
		// example 0.5 gives -40.
		audioMixer.SetFloat(_name, Mathf.Lerp(-80.0f, 0.0f, value));
		PlayerPrefs.SetFloat(_name, value);
		switch (_name)
		{
			case MASTER_VOLUME_NAME:
				masterVolume = value;
			break;

			case MUSIC_VOLUME_NAME:
				musicVolume = value;
				// Only a non-zero level is copied to the key with 2 appended, so setting 0 leaves
				// the last audible level stored there.
				if (value > 0) PlayerPrefs.SetFloat(_name + "2", value);
			break;

			case SFX_VOLUME_NAME:
				sfxVolume = value;
				if (value > 0) PlayerPrefs.SetFloat(_name + "2", value);
			break;
		}
	}

	public void GetVolumeLevels(){
		CUtility.Log("call GetVolumeLevels");
		masterVolume = PlayerPrefs.GetFloat(MASTER_VOLUME_NAME, masterVolume);
		musicVolume = PlayerPrefs.GetFloat(MUSIC_VOLUME_NAME, musicVolume);
		sfxVolume = PlayerPrefs.GetFloat(SFX_VOLUME_NAME, sfxVolume);

		SetVolume(MASTER_VOLUME_NAME, masterVolume);
		SetVolume(MUSIC_VOLUME_NAME, musicVolume);
		SetVolume(SFX_VOLUME_NAME, sfxVolume);
	}
}
