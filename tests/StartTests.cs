/*
 * Drives the game through scripted steps and checks the splash-to-menu flow, the defaults and
 * choices saved to PlayerPrefs, the single audio and ads managers, level locking and scroll
 * restore on the list, and the config, vector and JSON helpers. The first test shows the splash
 * still up at 1 second and the menu reached by 2.1 seconds. That is why most tests begin with
 * "wait 2.2" before acting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void FirstRunSavesDefaultsThenFadesToMenuWithMusicAndAds()
    {
        // A saved music volume exists before start, yet one second in the mixer is expected at -60
        // dB and "bg" has not played.
        PlayerPrefs.SetFloat("musicVolume", 0.25f);
        // One second in, the game is still on Splash, but every default level and stage key has
        // already been written.
        Start("wait 1");
        Assert.Equal("Splash", Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("curLevel"));
        Assert.Equal("small_slam/a3", PlayerPrefs.GetString("taskConf"));
        Assert.Equal("List", PlayerPrefs.GetString("backScene"));
        Assert.Equal("small_slam", PlayerPrefs.GetString("listName"));
        Assert.Equal("Small slam", PlayerPrefs.GetString("stageName"));
        Assert.Equal(3, PlayerPrefs.GetInt("levelsCount"));
        Assert.True(PlayerPrefs.HasKey("small_slam_scrollPos"));
        Assert.Equal(5, AudioManager.instance.transform.childCount);
        AudioManager.instance.audioMixer.GetFloat("musicVolume", out float db);
        Assert.Equal(-60f, db);
        Assert.False(Played("bg"));

        // Adds 1.1 seconds for 2.1 in total, enough for the splash to hand over to Menu and start
        // the background music.
        Do("wait 1.1");
        Assert.Equal("Menu", Scene);
        Assert.True(Played("bg"));
        Assert.Contains("showBannerForScene: start", log.ToString());
        Assert.Contains("showInterstitialForScene: start", log.ToString());
        // The external ads config load fails only into the log. The flag stays false and
        // Engine.errors stays empty.
        WaitFor(() => log.ToString().Contains("Error: "));
        Assert.False(AdsManager.instance.isExtConfigLoaded);
        Assert.Empty(Engine.errors);
    }

    [Fact]
    public void LaterPassThroughSplashKeepsSavedLevel()
    {
        // A second pass through Splash must keep the saved level and task. It must also leave
        // exactly one AudioManager and one AdsManager.
        Start("wait 2.2");
        PlayerPrefs.SetInt("curLevel", 2);
        PlayerPrefs.SetString("taskConf", "small_slam/a4");
        Do("scene Splash", "wait 2.2");
        Assert.Equal(2, PlayerPrefs.GetInt("curLevel"));
        Assert.Equal("small_slam/a4", PlayerPrefs.GetString("taskConf"));
        Assert.Equal("Menu", Scene);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioManager>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<AdsManager>());
    }

    [Fact]
    public void LevelListUnlocksUpToLastLevelAndRestoresScroll()
    {
        Start("wait 2.2");
        // With lastLevel 2, levels 1 and 2 are open and level 3 shows the lock. The scroll
        // position is read back from small_slam_scrollPos.
        PlayerPrefs.SetInt("small_slam_lastLevel", 2);
        PlayerPrefs.SetFloat("small_slam_scrollPos", 0.4f);
        Do("scene List");
        string shown = Show();
        Assert.Contains("level1/Image/Text: 1", shown);
        Assert.Contains("level2/Image/Text: 2", shown);
        Assert.Contains("level3/lock/Text: locked", shown);
        Assert.False(Find<CLevelItem>("level2").isLocked);
        Assert.True(Find<CLevelItem>("level3").isLocked);
        Assert.Equal(0.4f, Find<ScrollRect>("ScrollView").verticalNormalizedPosition);
        Assert.Contains("btnEditorMode", shown);
    }

    [Fact]
    public void PressingLevelsSavesTheChoiceOrOnlyPops()
    {
        // No lastLevel is saved, so level2 is locked. Pressing it only plays "pop", and the scene
        // and curLevel stay unchanged.
        Start("wait 2.2", "scene List", "press level2");
        Assert.True(Played("pop"));
        Assert.Equal("List", Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("curLevel"));

        // Clearing these keys and moving the scroll to 0.7 makes the next asserts prove that
        // pressing level1 writes them again before Board loads.
        PlayerPrefs.SetString("backScene", "");
        PlayerPrefs.SetString("taskConf", "");
        Find<ScrollRect>("ScrollView").verticalNormalizedPosition = 0.7f;
        Do("press level1");
        Assert.Equal("Board", Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("curLevel"));
        Assert.Equal("small_slam/a3", PlayerPrefs.GetString("taskConf"));
        Assert.Equal("List", PlayerPrefs.GetString("backScene"));
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("small_slam_scrollPos"));
        Assert.Equal(3, PlayerPrefs.GetInt("levelsCount"));
        Assert.Equal(new[] { "small_slam/a3", "small_slam/a4", "small_slam/a5" }, CAppConfig.stage);
    }

    [Fact]
    public void ListReturnsToMenuAndOpensEditorOnAndroidOnly()
    {
        Start("wait 2.2", "scene List", "key Escape");
        Assert.Equal("Menu", Scene);
        Do("scene List", "press btnHome");
        Assert.Equal("Menu", Scene);
        Do("scene List", "press btnEditorMode");
        Assert.Equal("Editor", Scene);

        // Off the default platform, the list no longer contains the editor button.
        Application.platform = RuntimePlatform.LinuxPlayer;
        Do("scene List");
        Assert.Null(GameObject.Find("btnEditorMode"));
    }

    [Fact]
    public void MissingConfigResourceLoadsAsEmptyObject()
    {
        // Missing resources give an empty JSON object or an empty string, not an exception.
        Assert.Equal("{}", CUtility.loadCfgFile("configs/none").ToString());
        Assert.Equal("{}", Config.loadCfgFile("configs/none").ToString());
        Assert.Equal("", CUtility.loadTextCfgFile("tasks/none"));
    }

    [Fact]
    public void VectorParsingStripsBracketsQuotesAndNeedsAllParts()
    {
        // Outer quotes and parentheses are stripped. Config's parser also takes a bare comma list,
        // and only two parts throws.
        Assert.Equal(new Vector2(471.5f, 38.5f), CUtility.parseStringToVector2("\"(471.5, 38.5)\""));
        Assert.Equal(new Vector3(-11f, 5.5f, 0f), CUtility.parseStringToVector3("(-11,5.5,0)"));
        Assert.Equal(new Vector3(0f, 180f, 90f), Config.parseStringToVector3("0.0,180.0,90.0"));
        Assert.Throws<IndexOutOfRangeException>(() => CUtility.parseStringToVector3("(1, 2)"));
    }

    [Fact]
    public void JsonPrintsAsTheEditorWritesIt()
    {
        JSONObject fig = new JSONObject();
        fig.SetField("n", 2);
        // Vector2.ToString gives "(-70.0, 140.0)", and the replaces reduce it to "-70.0,140.0".
        fig.SetField("pos", new Vector2(-70f, 140f).ToString().Replace("(", "").Replace(")", "").Replace(" ", ""));
        JSONObject figs = new JSONObject();
        figs.Add(fig);
        JSONObject task = new JSONObject();
        task.SetField("rows", 3);
        task.SetField("y", 0);
        task.SetField("scaling", true);
        task.SetField("figs", figs);
        // Setting "rows" again replaces its value but keeps its first position in the printed
        // order.
        task.SetField("rows", 4);
        string text = task.ToString();
        Assert.Equal("{\"rows\":4,\"y\":0,\"scaling\":true,\"figs\":[{\"n\":2,\"pos\":\"-70.0,140.0\"}]}", text);
        // Parsing the printed text and printing it again gives the same string.
        Assert.Equal(text, new JSONObject(text).ToString());
        Assert.Equal("\"(0.0, 0.0, 90.0)\"", new JSONObject("{\"rot\":\"(0.0, 0.0, 90.0)\"}").GetField("rot").ToString());
    }
}
