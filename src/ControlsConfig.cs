/*
 * Data holder for control settings. It keeps two entries each of enabled flags, horizontal,
 * vertical and scale delta positions, plus angle, position, scale and a rotate-disable flag.
 */
using UnityEngine;

public class ControlsConfig {
	public bool[] enabledControls = new bool[2];
	public Vector2[] ctrl_hor_pos = new Vector2[2];
	public Vector2[] ctrl_vert_pos = new Vector2[2];
	public Vector2[] scaleDeltaPos = new Vector2[2];
	public int angle = 0;
	public Vector3 pos;
	public float scale = 1;
	public bool disableCtrlRotate = true;
}
