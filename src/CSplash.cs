/*
 * Splash screen: Start loads the app config, sets up the data for running the last level on first
 * launch, then after two seconds fades to Menu, starts the background sound and asks AdsManager
 * for the start banner and interstitial.
 */
using UnityEngine;
using System.Collections;

public class CSplash : MonoBehaviour {

    // Use this for initialization
    void Start() {
		CAppConfig.init ();

		initRunLastButtonData ();

		StartCoroutine(WaitASec(2));
	}

    IEnumerator WaitASec(float waitTime)
	{
		CUtility.Log ("call Splash.WaitASec");
		yield return new WaitForSeconds(waitTime);
		string sceneName = "Menu";
		Initiate.Fade(sceneName, Color.black, 10);
		AudioManager.instance.PlaySound ("bg");
		AdsManager.instance.showBannerForScene ("start");
		AdsManager.instance.showInterstitialForScene ("start");
	}

  	//инит кнопки запуска последней задачи если еще нет данных об этой задаче
	void initRunLastButtonData() {
		CUtility.Log ("call initRunLastButtonData");
		int lastLevel = PlayerPrefs.GetInt("curLevel", -1);
		// curLevel is missing only until a level has been chosen, so the defaults point to level 1
		// of small_slam with List as the back scene; the count and name come from the config
		// loaded by CAppConfig.init above.
		if(lastLevel < 0) {
			string listName = "small_slam";
			int cnt = (int)CAppConfig.getConfig ().GetField ("stages").GetField (listName).GetField ("cnt").i;
			string stageName = CAppConfig.getConfig ().GetField ("stages").GetField (listName).GetField ("name").str;
			PlayerPrefs.SetInt("curLevel", 1);
			PlayerPrefs.SetString ("taskConf", "small_slam/a3");
			PlayerPrefs.SetString ("backScene", "List");
			PlayerPrefs.SetString ("listName", listName);
			PlayerPrefs.SetString ("stageName", stageName);
			PlayerPrefs.SetInt ("levelsCount", cnt);
			PlayerPrefs.SetFloat (listName + "_scrollPos", 0);
		}
	}
}
