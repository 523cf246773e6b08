/*
 * Shared static numbers; they are plain fields, so any code can reassign them.
 */
using UnityEngine;
using UnityEngine.UI;

using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;

public class CConstants {
    public static int BANNER_HEIGHT = 90;
    public static int START_COINS_COUNT = 20;
}
