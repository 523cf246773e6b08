using UnityEngine;

/// <summary>
/// Plain data row with no logic. n picks one of the two modes listed below.
/// </summary>
public class CRotateTableRow {
	//0 rotate pos by axe, 1 rotate all by its axe
	public int n;
	public Vector3 rot ;
	public int pos ;
}
