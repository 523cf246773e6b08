/*
 * Checks the settings screen and sound persistence. The sliders write volumes and PlayerPrefs, and
 * mixer levels are read back in dB. Clear Levels resets progress, and the Rules panel sits below
 * the banner.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>
    /// Reads the mixer parameter's current level in dB.
    /// </summary>
    static float Db(string name)
    {
        AudioManager.instance.audioMixer.GetFloat(name, out float db);
        return db;
    }

    [Fact]
    public void SlidersSetVolumesUsedByTheBoardAndTheNextStart()
    {
        Start("wait 2.2");
        AudioManager.instance.SetVolume("sfxVolume", 0.3f);
        Do("scene Settings");
        Assert.Equal(0.3f, Find<Slider>("effectsSlider").value);
        Assert.Equal(1f, Find<Slider>("masterSlider").value);
        ClearLog();
        Do("set musicSlider 0.5");
        Assert.True(Played("pop"));
        Assert.Equal(0.5f, AudioManager.instance.musicVolume);
        // The asserted points fit dB = 80 × (v − 1): 0.5 gives −40, 0.25 gives −60 and 0 gives
        // −80.
        Assert.Equal(-40f, Db("musicVolume"));
        Do("set musicSlider 0", "set masterSlider 0.25");
        Assert.Equal(0f, PlayerPrefs.GetFloat("musicVolume"));
        // musicVolume2 keeps the last nonzero level, which the board's music button restores.
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("musicVolume2"));
        Assert.Equal(-60f, Db("masterVolume"));
        Do("key Escape");
        Assert.Equal("Menu", Scene);

        Do("scene List", "press level1", "press btnMusic");
        Assert.Equal(0.5f, AudioManager.instance.musicVolume);
        Do("press btnMusic");
        // A restart reads the saved values: music 0 gives −80 dB, and master stays at −60 dB.
        Engine.Reset();
        Start("wait 0.1");
        Assert.Equal(0f, AudioManager.instance.musicVolume);
        Assert.Equal(-80f, Db("musicVolume"));
        Assert.Equal(-60f, Db("masterVolume"));
    }

    [Fact]
    public void ClearAllLevelsLocksEveryLevelButTheFirst()
    {
        Start("wait 2.2");
        PlayerPrefs.SetInt("small_slam_lastLevel", 3);
        Do("scene Settings", "press btnClearLevels");
        // Progress drops to level 1 at once, before OK is pressed.
        Assert.Equal(1, PlayerPrefs.GetInt("small_slam_lastLevel"));
        Do("press btnOk");
        Assert.Equal("Menu", Scene);
        Do("scene List");
        Assert.False(Find<CLevelItem>("level1").isLocked);
        Assert.True(Find<CLevelItem>("level2").isLocked);
    }

    [Fact]
    public void RulesSitBelowTheBannerAndReturnToMenu()
    {
        Start("wait 2.2", "scene Rules");
        // The panel is lowered by exactly the banner height.
        Assert.Equal(new Vector2(0, -CConstants.BANNER_HEIGHT), (Vector2)GameObject.Find("Panel").transform.localPosition);
        Do("press btnHome");
        Assert.Equal("Menu", Scene);
        Do("scene Rules", "key Escape");
        Assert.Equal("Menu", Scene);
    }
}
