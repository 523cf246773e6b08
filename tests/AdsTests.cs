/*
 * Checks how ads follow a remote config. StartWithConfig serves JSON from a local ConfigServer,
 * lets the game start, and waits until the log shows the config was parsed. Only then does it hook
 * a counter to onInterstitialShow, so shows during startup loading are not counted. Each test then
 * asks for interstitials and compares the count with what the served config should allow.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    /// <summary>
    /// A JSON fragment without outer braces, so tests here and in HintTests can splice it into a
    /// full config. It turns on an AdMob interstitial that is not shown on load and turns Appodeal
    /// off.
    /// </summary>
    internal const string AdMob = "\"interstitial\":{\"enabled\":true,\"adMobId\":\"unit\",\"showOnLoad\":false},\"appodeal\":{\"enabled\":false}";
    int shown;

    /// <summary>
    /// The server is disposed once the parse is logged, so only the startup fetch gets this body.
    /// </summary>
    void StartWithConfig(string json)
    {
        using (new ConfigServer(json))
        {
            Start();
            WaitFor(() => log.ToString().Contains("call ParseAnswer"));
        }
        AdsManager.instance.onInterstitialShow += () => shown++;
    }

    /// <summary>
    /// The short wait after each request lets frames run, so a show can finish before the next
    /// request.
    /// </summary>
    void ShowAds(int calls)
    {
        for (int i = 0; i < calls; i++)
        {
            AdsManager.instance.showInterstitial();
            Do("wait 0.1");
        }
    }

    [Fact]
    public void ServedConfigIsAppliedAndAdsShowOnTheCounter()
    {
        StartWithConfig(File.ReadAllText(Path.Combine(Repo, "stubs", "adconfig", "ads.json")));
        Assert.True(AdsManager.instance.isExtConfigLoaded);
        Assert.True(AdsManager.instance.tagForChildrenUse);
        Assert.Equal(",splash,editor,", AdsManager.instance.disabledScenes[(int)AdsType.banner]);
        Do("wait 2.2");
        Assert.Contains("admob.HandleAdLoaded", log.ToString());
        // The counter starts at 1. With the served ads.json, four requests raise it to 5 and only
        // two of them show an ad.
        PlayerPrefs.SetInt("adCounter", 1);
        ShowAds(4);
        Assert.Equal(2, shown);
        Assert.Equal(5, PlayerPrefs.GetInt("adCounter"));
        // The scene name is checked against ",splash,editor," without regard to letter case. The
        // ad is refused, and the counter stays at 5.
        AdsManager.instance.showInterstitialForScene("EDITOR");
        Assert.Equal(5, PlayerPrefs.GetInt("adCounter"));
    }

    [Fact]
    public void DisabledScenesIgnoreLetterCaseAndMinusOneShowsEveryTime()
    {
        // The disabled list "Board,MENU" should match scene names in any letter case. An adCounter
        // of -1 should make every request show an ad.
        StartWithConfig("{\"adCounter\":-1,\"banner\":{\"enabled\":true,\"adMobId\":\"b\",\"disabled\":\"Board,MENU\"}," + AdMob + "}");
        Assert.False(AdsManager.instance.checkEnabledAdsForScene("board", AdsType.banner));
        Assert.False(AdsManager.instance.checkEnabledAdsForScene("Menu", AdsType.banner));
        Assert.True(AdsManager.instance.checkEnabledAdsForScene("List", AdsType.banner));
        Assert.True(AdsManager.instance.checkEnabledAdsForScene("Board", AdsType.interstitial));
        Do("wait 0.1");
        ShowAds(3);
        Assert.Equal(3, shown);
    }

    [Fact]
    public void AppodealShowsBothOrOneAtRandomWhenMixed()
    {
        // The fragment leaves the appodeal object open, so each use closes it with "}}", with or
        // without mixFullAds in front.
        const string appodeal = "\"banner\":{\"enabled\":false},\"interstitial\":{\"enabled\":false},\"appodeal\":{\"enabled\":true,\"appKey\":\"k\",\"banner\":false,\"interstitial\":true,\"video\":true";
        StartWithConfig("{\"adCounter\":-1," + appodeal + "}}");
        Do("wait 0.1");
        // Without mixFullAds, one show happens on load and each of the two requests shows two ads:
        // 1 + 2 × 2 = 5.
        Assert.Equal(1, shown);
        ShowAds(2);
        Assert.Equal(5, shown);
        using (new ConfigServer("{\"adCounter\":-1," + appodeal + ",\"mixFullAds\":true}}"))
        {
            AdsManager.instance.Init();
            // The split yields three pieces once the second Init has logged its own ParseAnswer.
            WaitFor(() => log.ToString().Split("call ParseAnswer").Length == 3);
        }
        Do("wait 0.1");
        shown = 0;
        ShowAds(4);
        // With mixFullAds on, each request shows exactly one of the two ad kinds: four requests,
        // four shows.
        Assert.Equal(4, shown);
    }

    [Fact]
    public void FailedAdMobInterstitialHandsOverToAppodeal()
    {
        // An empty adMobId makes AdMob fail to load the interstitial, and Appodeal shows one
        // instead, even though Appodeal is disabled in the config.
        StartWithConfig("{\"banner\":{\"enabled\":false},\"interstitial\":{\"enabled\":true,\"adMobId\":\"\"},\"appodeal\":{\"enabled\":false}}");
        Do("wait 0.2");
        Assert.Contains("admob HandleInterstitialFailedToLoad", log.ToString());
        Assert.Contains("Appodeal.onInterstitialShown", log.ToString());
        Assert.Equal(1, shown);
    }

    [Fact]
    public void UnparsableOrDisabledConfigLeavesTheGameWithoutAds()
    {
        StartWithConfig("not json");
        Assert.False(AdsManager.instance.isExtConfigLoaded);
        // A root "enabled":false turns ads off. The coin display still reads 20, so start_coins
        // from this config is not applied.
        using (new ConfigServer("{\"enabled\":false,\"start_coins\":5," + AdMob + "}"))
        {
            AdsManager.instance.Init();
            WaitFor(() => AdsManager.instance.isExtConfigLoaded);
        }
        Do("wait 2.2", "scene List", "press level1");
        Assert.Contains("txtCoins/Val: 20", Show());
        ShowAds(2);
        Assert.Equal(0, shown);
        Assert.Empty(Engine.errors);
    }
}
