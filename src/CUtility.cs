using System.Globalization;
using UnityEngine;

public static class CUtility {
	/// <summary>
	/// Logging is on until setLogEnabled(false) is called.
	/// </summary>
	private static bool logEnabled = true;

	//включает или выключает вывод диагностических сообщений
	public static void setLogEnabled(bool value) {
		logEnabled = value;
	}

	//advanced Debug.Log for enable-disable logging by flag
	public static void Log(string str) {
		if(logEnabled) {
			Debug.Log (str);
		}
	}

	/// <summary>
	/// Never returns null. An empty name or a missing resource gives an empty JSON object.
	/// </summary>
	public static JSONObject loadCfgFile(string filename)
	{
		Log("call loadCfgFile: " + filename);

		string sJson = "{}";

		if (!string.IsNullOrEmpty(filename))
		{
			TextAsset txt = Resources.Load(filename, typeof(TextAsset)) as TextAsset;
			if (txt != null)
			{
				sJson = txt.text;
			}
		}

		return new JSONObject(sJson);
	}

	/// <summary>
	/// Returns an empty string when the name is empty or the resource is missing.
	/// </summary>
	public static string loadTextCfgFile(string filename)
	{
		Log("call loadTextCfgFile: " + filename);
			
		string result = string.Empty;
			
		if (!string.IsNullOrEmpty(filename))
		{
			TextAsset txt = Resources.Load(filename, typeof(TextAsset)) as TextAsset;
			if (txt != null)
			{
				result = txt.text;
			}
		}

		return result;
	}

	/// <summary>
	/// Strips parentheses, spaces and quotes, so "(471.5, 38.5)" becomes x 471.5, y 38.5, read with
	/// a dot for decimals on any device locale. Fewer than two parts throws.
	/// </summary>
	public static Vector2 parseStringToVector2(string s)
	{
        //sinput:   (0.0, 1.0)
        //sinput: "(471.5, 38.5)"
        s = s.Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty).Replace("\"", string.Empty);
        string[] xy = s.Split(',');
		Vector2 v2 = new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));

		return v2;
	}

	/// <summary>
	/// Needs three comma-separated parts after stripping (the F suffix too), read with a dot for
	/// decimals on any device locale. Fewer throws IndexOutOfRangeException.
	/// </summary>
	public static Vector3 parseStringToVector3(string s)
	{
		//before parse: (-11,5.72512F,0)
		//after  parse: -11,5.72512,0
        s = s.Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty).Replace("\"", string.Empty).Replace("F", string.Empty);
        string[] xyz = s.Split(',');
		Vector3 v3 = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));

		return v3;
	}

}
