using UnityEngine;

public class CBoard : MonoBehaviour {
	private RectTransform rt;
	public bool isScalingEnabled = true;
	public Vector2 startPos = Vector2.zero;

	// Use this for initialization
	void Start () {
		// Cached once at start; no other method here touches it.
		rt = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
