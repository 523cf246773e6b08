/*
 * Checks the hint button. A hint shows a ghost figure at the hinted figure's target and solved
 * rotation, costs one coin per figure, and is skipped for a figure that already fits. Without
 * coins, the game either reports no connection or offers an ad that awards coins from the served
 * config.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HintTests : GameTest
{
    /// <summary>
    /// The ghost is named hintFigure…, so Figures() leaves it out.
    /// </summary>
    static CFigure Ghost() => Object.FindObjectsOfType<CFigure>().FirstOrDefault(f => f.name.StartsWith("hintFigure"));
    static CGame Game => Camera.main.GetComponent<CGame>();

    [Fact]
    public void HintShowsAFadingGhostAndChargesOncePerFigure()
    {
        OpenLevel1();
        ClearLog();
        Do("press btnHint");
        CFigure ghost = Ghost();
        CFigure hinted = Figure(ghost.number);
        Assert.Equal(Target(hinted), Pos(ghost));
        Assert.True(Same(ghost.transform.rotation, Solved(hinted)));
        Assert.True(hinted.isSelected);
        Assert.True(Played("magic"));
        // The first hint costs one coin: 20 becomes 19.
        Assert.Contains("txtCoins/Val: 19", Show());
        Do("wait 0.5");
        Assert.Empty(Engine.errors);
        // After 3.5 s the ghost is gone. Another hint for the same figure is free.
        Do("press btnHint", "wait 3.5");
        Assert.Null(Ghost());
        Assert.Equal(19, PlayerPrefs.GetInt("coins"));
        Do("press btnHint");
        Assert.NotNull(Ghost());
        Assert.Equal(19, PlayerPrefs.GetInt("coins"));
    }

    [Fact]
    public void PlacedSymmetricFigureIsNotHinted()
    {
        OpenLevel1();
        CFigure t = Figure(10);
        Place(t);
        Tap(t);
        if (!t.isSelected) Do("wait 0.5");
        if (!t.isSelected) Tap(t);
        // Figure 10 is mirrored off its solved rotation yet still counts as placed, so the level
        // completes and no hint is given.
        Do("press btnMirror", "wait 0.5");
        Assert.False(Same(t.transform.rotation, Solved(t)));
        foreach (CFigure f in Figures().Where(f => f != t)) Place(f);
        Assert.Contains("GOOD JOB!", Show());
        Do("press btnHint");
        Assert.Null(Ghost());
        Assert.Equal(20, PlayerPrefs.GetInt("coins", 20));
    }

    [Fact]
    public void WithoutCoinsOfflineOpensNoConnectionAndOnlineAdAwardsCoins()
    {
        Start("wait 2.2");
        PlayerPrefs.SetInt("coins", 0);
        // Coins are 0 and the network is off, so a hint opens the no-connection dialog and pauses
        // the game.
        Do("scene List", "press level1", "wait 0.6", "network none");
        Tap(Figure(2));
        Do("press btnHint", "wait 0.3");
        Assert.Contains("box noConnectionDialog", Show());
        Assert.True(Game.isPaused);
        Assert.Equal(0f, Find<CanvasGroup>("figControls").alpha);
        Do("press btnCloseNoConnection", "wait 0.3");
        Assert.DoesNotContain("box noConnectionDialog", Show());
        Assert.False(Game.isPaused);
        Assert.Equal(1f, Find<CanvasGroup>("figControls").alpha);
        // award_coins 4 lets one watched ad take coins from 0 to 4.
        using (new ConfigServer("{\"adCounter\":-1,\"award_coins\":4,\"banner\":{\"enabled\":false}," + AdsTests.AdMob + "}"))
        {
            Do("network wifi", "press btnHint");
            Assert.Contains("box hintDialog", Show());
            WaitFor(() => AdsManager.instance.isExtConfigLoaded);
        }
        WaitFor(() => log.ToString().Contains("HandleInterstitialLoaded"));
        Do("wait 0.3", "press btnShowAd", "wait 0.2");
        Assert.DoesNotContain("box hintDialog", Show());
        Assert.Contains("txtCoins/Val: 4", Show());
        Assert.Equal(4, PlayerPrefs.GetInt("coins"));
    }
}
