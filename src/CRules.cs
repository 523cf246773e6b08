using UnityEngine;
using UnityEngine.UI;

public class CRules : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Shifts the panel down by the banner height so the banner does not overlap it.
		GameObject.Find ("Panel").transform.localPosition = new Vector2 (0, -CConstants.BANNER_HEIGHT);
	}

	// Update is called once per frame
	void Update() {
		// Escape, which is the Android back key, returns to the menu.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			onBtnHome ();
		}
	}

	public void onBtnHome() {
		CUtility.Log ("call onBtnHome");
		AudioManager.instance.PlaySound ("pop");
		Initiate.Fade("Menu", Color.black, 3);
	}

}
