/*
 * Grid cell component whose fill overlay is shown while the cell is disabled and hidden while it
 * is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCell : MonoBehaviour {
	public int x;
	public int y;	
	
	public GameObject fill;

	public GameObject bg;

	public bool isFree = true;
	public bool isEnabled = true;

	// Use this for initialization
	void Start () {
		// Syncs the overlay with the inspector value of isEnabled.
		showFill(!isEnabled);
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public int getNumber(){
		// Row-major index for five columns: x 2 and y 3 give 17.
		return x + y * 5;
	}

	public void setEnabled(bool value){
		isEnabled = value;
		showFill(!value);
	}

	public void setFillCollor(Color c){
		Image img = fill.GetComponent<Image>();
		img.color = c;
	}

	public void showFill(bool show){
		Debug.Log("call showShtrih cell:" + getNumber() + " show:" + show);
		fill.SetActive(show);
	}
}
