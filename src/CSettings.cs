/*
 * Settings screen. Start copies AudioManager's current master, music and sound effect volumes onto
 * the three sliders. Each slider change passes its value to AudioManager.SetVolume under the
 * matching channel name and plays a click sound. OK or Escape fades back to Menu, and clearing
 * levels resets every stage's saved progress.
 */
using UnityEngine;
using UnityEngine.UI;
public class CSettings : MonoBehaviour {

    public Slider masterSlider;
    public Slider musSlider;
    public Slider sfxSlider;

	// Use this for initialization
	void Start () {
		GameObject.Find ("Panel").transform.localPosition = new Vector2 (0, -CConstants.BANNER_HEIGHT);

        masterSlider.value = AudioManager.instance.masterVolume;
        musSlider.value = AudioManager.instance.musicVolume;
        sfxSlider.value = AudioManager.instance.sfxVolume;
    }

	// Update is called once per frame
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			onOkButtonClick ();
		}
	}

    public void onChangeMasterSlider() {
        Debug.Log("call onChangeMasterSlider "+ masterSlider.value);
        AudioManager.instance.SetVolume(AudioManager.MASTER_VOLUME_NAME, masterSlider.value);
        AudioManager.instance.PlaySound("pop");
    }

    public void onChangeMusicSlider()
    {
        Debug.Log("call onChangeMusicSlider "+ musSlider.value);

        AudioManager.instance.SetVolume(AudioManager.MUSIC_VOLUME_NAME, musSlider.value);
        AudioManager.instance.PlaySound("pop");
    }

    public void onChangeSfxSlider()
    {
        Debug.Log("call onChangeSfxSlider " + sfxSlider.value);
        AudioManager.instance.SetVolume(AudioManager.SFX_VOLUME_NAME, sfxSlider.value);
        AudioManager.instance.PlaySound("pop");
    }

    public void onOkButtonClick()
    {
        Debug.Log("call onOkButtonClick");
        AudioManager.instance.PlaySound("pop");
		Initiate.Fade("Menu", Color.black, 3);
    }

	public void onClearAllLevelsClick() {
		Debug.Log("call onClearAllLevelsClick");
		AudioManager.instance.PlaySound("pop");
		JSONObject js = CAppConfig.getConfig ().GetField ("stages");

		// Each key of the config's stages object gets lastLevel 1, which CList reads as only the
		// first level being unlocked; curLevel and the saved scroll positions are left unchanged.
		foreach (string key in js.keys) {
			//unlock one root level for user
			PlayerPrefs.SetInt(key+"_lastLevel", 1);
		}
	}
}
