/*
 * Static holder for the app config that init loads from configs/app through CUtility.loadCfgFile;
 * getConfig returns null until init has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class CAppConfig {
	private static string appConfigName = "configs/app";   
	private static JSONObject cfg;
	
	public static List<string> stage = new List<string> ();

	public static JSONObject getConfig() {
		return cfg;
    }

    public static void init() {
        cfg = CUtility.loadCfgFile( appConfigName );
    }
}
