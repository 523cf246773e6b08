using System.Globalization;
using UnityEngine;

public static class Config {
    public static string cfgName = "configs/config";
    public static JSONObject cfg;

    /// <summary>
    /// Never returns null. An empty name or a missing resource gives an empty JSON object.
    /// </summary>
    public static JSONObject loadCfgFile(string cfgName)
    {
        Debug.Log("call loadCfgFile: " + cfgName);

        string sJson = "{}";

        if (cfgName != null && cfgName != string.Empty)
        {
            // The name is a path under a Resources folder, without the file extension.
            TextAsset txt = Resources.Load(cfgName, typeof(TextAsset)) as TextAsset;
            if (txt != null)
            {
                sJson = txt.text;
            }
        }

        return new JSONObject(sJson);
    }

    public static void load()
    {
        Debug.Log("call load: " + cfgName);
        cfg = loadCfgFile(cfgName);
    }

    public static JSONObject getJSON(string key)
    {
        // cfg stays null until load() has been called.
        return cfg.GetField(key);
    }

    public static string get(string key)
    {
        return cfg.GetField(key).str;
    }

    /// <summary>
    /// Strips parentheses, spaces and the F suffix, then needs three comma-separated numbers, read
    /// with a dot for decimals on any device locale. Fewer parts throw IndexOutOfRangeException.
    /// </summary>
    public static Vector3 parseStringToVector3(string s)
    {
        //befor parse:(-11,5.72512F,0)
        //after parse: -11,5.72512,0
        s = s.Replace("(", string.Empty).Replace(")", string.Empty).Replace(" ", string.Empty).Replace("F", string.Empty);
        string[] xyz = s.Split(',');
        Vector3 v3 = new Vector3(float.Parse(xyz[0], CultureInfo.InvariantCulture), float.Parse(xyz[1], CultureInfo.InvariantCulture), float.Parse(xyz[2], CultureInfo.InvariantCulture));

        return v3;
    }

}
