using UnityEngine;

/// <summary>
/// Tells a double tap from a single one by the game time between two calls of DoubleClick.
/// </summary>
public class ClickManager {
	private const float DOUBLE_CLICK_TIME = 0.3f;

	public bool IsDebug = false;

	private float lastClickTime = -1f;

	/// <summary>
	/// True when this call comes within DOUBLE_CLICK_TIME of the previous one.
	/// </summary>
	public bool DoubleClick() {
		bool isDouble = lastClickTime >= 0 && (Time.time - lastClickTime) < DOUBLE_CLICK_TIME;
		lastClickTime = Time.time;
		if (IsDebug) {
			CUtility.Log("call DoubleClick isDouble:" + isDouble);
		}
		return isDouble;
	}
}
