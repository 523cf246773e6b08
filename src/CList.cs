/*
 * Level list screen for one stage, named by ListName. Start reads the stage's level count and name
 * from the app config and the last unlocked level and scroll position from PlayerPrefs. It then
 * unlocks the first lastLevel buttons and rebuilds CAppConfig.stage from each button's cfgName in
 * child order. Clicking an unlocked item writes the chosen level, its config and the data to
 * return here into PlayerPrefs, then fades to Board. Escape or the home button fades to Menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CList : MonoBehaviour {
    public string ListName = string.Empty;
    public string StageName = string.Empty;
    public int levelsCount = 0;
    public int lastLevel = 0;

	ScrollRect sr;

	// Use this for initialization
	void Start () {
        levelsCount = (int)CAppConfig.getConfig().GetField("stages").GetField(ListName).GetField("cnt").i;
        StageName = CAppConfig.getConfig().GetField("stages").GetField(ListName).GetField("name").str;
 		// The default of 1 keeps the first level open when nothing has been saved yet.
 		lastLevel = PlayerPrefs.GetInt(ListName+"_lastLevel", 1);

		unlockLevelsButtons();

		GameObject.Find ("Panel").transform.localPosition = new Vector2 (0, -CConstants.BANNER_HEIGHT);

		sr = GameObject.Find ("ScrollView").GetComponent<ScrollRect> ();
		float scrollPos = PlayerPrefs.GetFloat (ListName + "_scrollPos", 0);
		sr.verticalNormalizedPosition = scrollPos;

		if(Application.platform != RuntimePlatform.Android) {
			GameObject.Find("btnEditorMode").SetActive(false);
		}
	}

	// Update is called once per frame
	void Update() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			onHomeClick ();
		}
	}

	void unlockLevelsButtons() {
        //отпираем доступные уровни
		CUtility.Log ("call unlockLevelsButtons");
        CAppConfig.stage.Clear();
        GameObject oPanel = GameObject.Find("Content");
        CLevelItem lvlItem;
        Transform tf;
        int cnt = oPanel.transform.childCount;
        for (int i = 0; i < cnt; i++) {
            tf = oPanel.transform.GetChild(i);
            if (tf != null) {
                lvlItem = tf.GetComponent<CLevelItem>();
                lvlItem.num = i + 1;
                // i is 0-based and num is 1-based, so lastLevel 3 unlocks children 0 to 2, which
                // are levels 1 to 3.
                if (i < lastLevel) {
                    lvlItem.unlockItem();
                }
                // Locked levels are added too, so each index in the stage list matches the child
                // order.
                CAppConfig.stage.Add(lvlItem.cfgName);
            }
        }
	}

	public void onHomeClick() {
		CUtility.Log ("call onHomeClick");
		AudioManager.instance.PlaySound ("pop");
		Initiate.Fade("Menu", Color.black, 3);
	}

	public void onItemClick(GameObject o) {
		CUtility.Log ("call onItemClick o:"+o);

		AudioManager.instance.PlaySound ("pop");
		CLevelItem item = o.GetComponent<CLevelItem> ();
		// A click on a locked item only plays the sound.
		if(!item.isLocked) {
			string prevScene = SceneManager.GetActiveScene().name;

			PlayerPrefs.SetInt("curLevel", item.num);
			PlayerPrefs.SetString ("taskConf", item.cfgName);
			PlayerPrefs.SetString ("backScene", prevScene);
            PlayerPrefs.SetString ("listName", ListName);
			PlayerPrefs.SetString ("stageName", StageName);
			PlayerPrefs.SetInt ("levelsCount", levelsCount);
			// Saved so that Start restores the same scroll position when the player comes back to
			// this list.
			PlayerPrefs.SetFloat (ListName + "_scrollPos", sr.verticalNormalizedPosition);

			Initiate.Fade ("Board", Color.black, 3);
		}
	}

	public void onEditorClick() {
		Initiate.Fade ("Editor", Color.black, 3);
	}

	public void onScrollRectPositionChange(Vector2 pos) {
		CUtility.Log ("call onScrollRectPositionChange pos:"+pos+" sr.verticalNormalizedPosition:"+sr.verticalNormalizedPosition);
	}
}
