using UnityEngine;

public static class CanvasExtensions {
	/// <summary>
	/// A world point in the canvas's own space.
	/// </summary>
	public static Vector2 WorldToCanvas(this Canvas canvas, Vector3 worldPosition) {
		return canvas.transform.InverseTransformPoint(worldPosition);
	}
}
