/*
 * Two ad kinds, banner and interstitial; banner is the enum's default value.
 */
using UnityEngine;

public enum AdsType {
    banner,
    interstitial,
};
