/*
 * Level button state: unlockItem hides the lock image and shows the number image by setting their
 * alpha, then clears isLocked, which CList.onItemClick checks before opening a level.
 */
using UnityEngine;
using UnityEngine.UI;

public class CLevelItem : MonoBehaviour {
    public string cfgName = string.Empty;
    public int num = 0;
    public bool isLocked = true;
	GameObject oLock;
	GameObject oNumber;

	// Use this for initialization
	void Start () {
		oLock = transform.Find("lock").gameObject;
		oNumber = transform.Find ("Image").gameObject;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void unlockItem() {
		CUtility.Log ("call unlockItem "+gameObject.name);

		// Found again here because CList calls this from its own Start, which may run before this
		// object's Start.
		oLock = transform.Find("lock").gameObject;
		oNumber = transform.Find ("Image").gameObject;

		Image img;
		Color clr;

		img = oLock.GetComponent<Image>();
		clr = img.color;
		clr.a = 0;
		img.color = clr;

		img = oNumber.GetComponent<Image>();
		clr = img.color;
		clr.a = 1;
		img.color = clr;

		isLocked = false;
	}
}
