/*
 * Plays level 1 of small_slam through Player commands and checks figure handling. Figures start in
 * a tray at 0.6 scale and are driven by touches, mouse drags, taps and the control buttons. Each
 * test checks positions, size, rotation, isOK and isSelected flags, and the UI text returned by
 * Show(). Pos gives local coordinates and Grab gives screen pixels. The drag tests show that both
 * move by the same amount here.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests : GameTest
{
    [Fact]
    public void PlaySolvesTheFirstLevelByInput()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A culture with comma decimals checks that loading and showing the level does not depend
        // on number formatting. The old culture is restored at the end.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        OpenLevel1();
        CFigure[] figs = Figures();
        Assert.Equal(3, figs.Length);
        GameObject board = GameObject.Find("Board");
        // Level 1 has three rows, so the board's lower edge lies 1.5 cells below its centre.
        float boardBottom = board.transform.position.y - 1.5f * Prefabs.CELL;
        foreach (CFigure f in figs)
        {
            Assert.Equal(0.6f, f.transform.localScale.x, 3);
            // Every waiting figure is shrunk to 0.6 and sits wholly below the board.
            Assert.True(f.transform.position.y + f.getFigureSize().y / 2 < boardBottom);
        }
        string shown = Show();
        Assert.Contains("txtTask/Val: 1", shown);
        Assert.Contains("txtStage/Val: Small slam", shown);
        Assert.Contains("txtConfigName: small_slam/a3", shown);
        Do("wait 2");
        Assert.Contains("00:00:02", Show());

        foreach (CFigure f in figs)
        {
            // Placing a figure on its target scales it back to 1 and marks it isOK.
            Place(f);
            Assert.Equal(1f, f.transform.localScale.x, 3);
            Assert.True(f.isOK);
        }
        Assert.Contains("box MessageBox: GOOD JOB!", Show());
        // Solving level 1 records level 2 as the last level reached.
        Assert.Equal(2, PlayerPrefs.GetInt("small_slam_lastLevel"));
        Assert.True(Played("positive"));
        Assert.Empty(Engine.errors);
        CultureInfo.CurrentCulture = culture;
    }


    [Fact]
    public void TouchDragStopsShortOfTheEdgeAndDropPullsBackIn()
    {
        OpenLevel1();
        CFigure f = Figure(3);
        Vector2 grab = Grab(f), start = Pos(f);
        // The touch is held for two frames before it moves.
        Input.SetTouch(TouchPhase.Began, grab);
        Engine.Step();
        Engine.Step();
        Input.SetTouch(TouchPhase.Moved, grab + new Vector2(0, -200));
        Do("wait 0.1");
        // A 200 px downward touch move shifts the local position by exactly 200.
        Assert.Equal(start + new Vector2(0, -200), Pos(f));
        // A move that would put the figure's centre at x = 500 is refused, and the figure keeps
        // its last position. Moving to x = 480 is accepted.
        Input.SetTouch(TouchPhase.Moved, grab + new Vector2(500 - start.x, -200));
        Do("wait 0.1");
        Assert.Equal(start + new Vector2(0, -200), Pos(f));
        Input.SetTouch(TouchPhase.Moved, grab + new Vector2(480 - start.x, -200));
        Do("wait 0.1");
        Assert.Equal(480f, Pos(f).x, 3);
        Input.SetTouch(TouchPhase.Ended, grab + new Vector2(480 - start.x, -200));
        Do("wait 0.5");
        // On release the figure is pulled back until its right edge is 20 units inside x = 540.
        Assert.Equal(540 - 20 - f.getFigureSize().x / 2, Pos(f).x, 0);
    }

    [Fact]
    public void DropSnapsToNearestCellAndOverlapsAreMarked()
    {
        OpenLevel1();
        CFigure a = Figure(10), b = Figure(3);
        Place(a);
        // A drop 30 right and 40 up from the target snaps back onto the target.
        Do("down " + At(Grab(a)), "move " + At(Grab(a) + new Vector2(30, 40)), "up " + At(Grab(a) + new Vector2(30, 40)), "wait 1");
        Assert.Equal(Target(a), Pos(a));
        // The shift puts b's grab point where a's target plus (30, 40) lies, so b lands over a.
        Vector2 from = Grab(b), shift = Target(a) + new Vector2(30, 40) - Pos(b);
        Do("down " + At(from), "move " + At(from + shift), "up " + At(from + shift), "wait 1");
        Vector3 cell = UnityEngine.Object.FindObjectsOfType<CCell>()[0].transform.position;
        foreach (Transform fill in b.transform.Find("fills"))
        {
            Vector2 d = (fill.position - cell) / Prefabs.CELL;
            // Each fill of b must lie a whole number of cells from the first cell, within 1e-3,
            // which proves it snapped to the grid.
            Assert.True(Math.Abs(d.x - Math.Round(d.x)) < 1e-3 && Math.Abs(d.y - Math.Round(d.y)) < 1e-3);
        }
        Assert.False(a.isOK);
        Assert.False(b.isOK);
        Assert.Contains("not-ok", Show());

        // Dragging b back by the same shift returns it to the tray at 0.6 scale, and a counts as
        // OK again.
        Do("down " + At(Grab(b)), "move " + At(Grab(b) - shift), "up " + At(Grab(b) - shift), "wait 1");
        Assert.Equal(0.6f, b.transform.localScale.x, 3);
        Assert.True(a.isOK);
        Assert.True(b.isOK);

        // Moving a 280 units left takes it off its target.
        Do("down " + At(Grab(a)), "move " + At(Grab(a) + new Vector2(-280, 0)), "up " + At(Grab(a) + new Vector2(-280, 0)), "wait 1");
        Assert.False(a.isOK);
    }

    [Fact]
    public void FigureSizeSwapsAtNinetyDegrees()
    {
        OpenLevel1();
        CFigure f = Figure(2);
        // Figure 2 is four cells by two. A 90° turn about z swaps its width and height, while 180°
        // does not, whatever the y flip. Both sizes include the 0.6 tray scale.
        f.transform.eulerAngles = new Vector3(0, 180, 90);
        Assert.Equal(new Vector2(2 * Prefabs.CELL, 4 * Prefabs.CELL) * 0.6f, f.getFigureSize());
        f.transform.eulerAngles = new Vector3(0, 0, 180);
        Assert.Equal(new Vector2(4 * Prefabs.CELL, 2 * Prefabs.CELL) * 0.6f, f.getFigureSize());
    }

    [Fact]
    public void TapSelectsDoubleTapTurnsAndButtonsActOnlyWhenShown()
    {
        OpenLevel1();
        CFigure f = Figure(2);
        GameObject controls = GameObject.Find("figControls");
        Quaternion before = f.transform.rotation;
        // A single tap selects the figure: its frame turns red, and the controls appear within 200
        // units of it.
        Tap(f);
        Do("wait 0.5");
        Assert.True(f.isSelected);
        Assert.Equal(Color.red, f.transform.Find("frame2").GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(1f, controls.GetComponent<CanvasGroup>().alpha);
        Assert.True(Vector2.Distance(controls.transform.position, f.transform.position) < 200);
        Do("press btnRotate", "wait 0.5");
        // Rotate turns the figure −90° about z.
        Assert.True(Same(f.transform.rotation, before * Quaternion.Euler(0, 0, -90)));
        Do("press btnMirror", "wait 0.5");
        // Mirror flips the sign of the figure's forward z.
        Assert.Equal(-(before * Vector3.forward).z, (f.transform.rotation * Vector3.forward).z, 3);
        Tap(f);
        Do("wait 0.5");
        Assert.False(f.isSelected);
        Assert.Equal(0f, controls.GetComponent<CanvasGroup>().alpha);
        Quaternion now = f.transform.rotation;
        // With the figure deselected the controls are hidden, and pressing Rotate changes nothing.
        Do("press btnRotate", "wait 0.5");
        Assert.True(Same(f.transform.rotation, now));
        // Two quick taps turn the figure −90°, the same as Rotate.
        Tap(f);
        Tap(f);
        Do("wait 0.5");
        Assert.True(Same(f.transform.rotation, now * Quaternion.Euler(0, 0, -90)));

        CFigure g = Figure(3);
        Vector2 edge = Grab(g) + new Vector2(480 - Pos(g).x, 0);
        // Figure g is dragged to x = 480, then turned. It must still fit inside x = 540 after the
        // turn.
        Do("wait 0.5", "down " + At(Grab(g)), "move " + At(edge), "up " + At(edge), "wait 0.5");
        Tap(g);
        Tap(g);
        Do("wait 0.6");
        Assert.True(Pos(g).x + g.getFigureSize().x / 2 <= 540);
        Quaternion turned = g.transform.rotation;
        // Five quick taps give two turns, 180° in all.
        for (int i = 0; i < 5; i++) Tap(g);
        Do("wait 1");
        Assert.True(Same(g.transform.rotation, turned * Quaternion.Euler(0, 0, 180)));
    }

    /// <summary>
    /// Solved means every figure is within 1 unit of its target and at full scale.
    /// </summary>
    bool Solved() => Figures().All(f => Vector2.Distance(Pos(f), Target(f)) < 1 && f.transform.localScale.x == 1);

    [Fact]
    public void PauseReloadNextLevelAndBackToTheList()
    {
        Start("wait 2.2");
        // With lastLevel set to 4, level 1 opens already solved.
        PlayerPrefs.SetInt("small_slam_lastLevel", 4);
        Do("scene List", "press level1", "wait 0.6");
        Assert.True(Solved());
        Do("key Escape");
        Assert.Contains("box MessageBox2", Show());
        Vector2 p = Pos(Figure(2));
        // While paused, a drag does not move the figure.
        Do("down " + At(Grab(Figure(2))), "move 540 300", "up 540 300");
        Assert.Equal(p, Pos(Figure(2)));
        Do("press btnResume", "wait 0.5");
        Assert.DoesNotContain("box MessageBox2", Show());
        // Escape, Resume, Escape leaves the pause box open, with btnResume still listed.
        Do("key Escape", "press btnResume", "key Escape", "wait 0.5");
        Assert.Contains(" btnResume", Show());
        Do("press btnResume", "wait 0.5");
        // Reload puts the same level back with its figures off the board.
        Do("press btnHome", "press btnReload", "wait 0.6");
        Assert.Equal("Board", Scene);
        Assert.False(Solved());

        Do("press btnHome", "press btnLevels");
        Assert.Equal("List", Scene);
        // Tapping figure 9 solves level 3. Next Level from there leads to Menu.
        Do("press level3", "wait 0.6");
        Tap(Figure(9));
        Do("wait 0.6");
        Assert.Contains("box MessageBox: GOOD JOB!", Show());
        Do("press btnNextLevel");
        Assert.Equal("Menu", Scene);

        // Clearing the stage and setting curLevel and taskConf opens the Board scene straight on
        // task a3.
        CAppConfig.stage.Clear();
        PlayerPrefs.SetInt("curLevel", 1);
        PlayerPrefs.SetString("taskConf", "small_slam/a3");
        Do("scene Board", "wait 0.6");
        Assert.True(Solved());
        Tap(Figure(2));
        Do("wait 0.6", "press btnNextLevel", "wait 0.6");
        // Next Level moves to task a4 and stores curLevel 2.
        Assert.Equal("small_slam/a4", PlayerPrefs.GetString("taskConf"));
        Assert.Equal(2, PlayerPrefs.GetInt("curLevel"));
        Assert.Contains("txtConfigName: small_slam/a4", Show());
        Assert.False(Solved());
        Do("scene Board", "wait 0.6");
        Tap(Figure(6));
        Do("wait 0.6", "key Escape");
        // Escape after solving a4 returns to the level list.
        Assert.Equal("List", Scene);
    }

    [Fact]
    public void SoundSwitchesMuteAndRestoreWithTheirIcons()
    {
        Start("wait 2.2");
        AudioManager.instance.SetVolume("musicVolume", 0.4f);
        Do("scene List", "press level1", "press btnMusic");
        float Alpha(string icon) => Find<UnityEngine.UI.Image>(icon).color.a;
        // Muting sets music to 0 and swaps which of the two icons is visible. A second press
        // restores the earlier 0.4.
        Assert.Equal(0f, AudioManager.instance.musicVolume);
        Assert.Equal(0f, Alpha("btnMusic/Image"));
        Assert.Equal(1f, Alpha("btnMusic/Image1"));
        Do("press btnMusic");
        Assert.Equal(0.4f, AudioManager.instance.musicVolume);
        Assert.Equal(1f, Alpha("btnMusic/Image"));
        Do("press btnEffects");
        AudioManager.instance.audioMixer.GetFloat("sfxVolume", out float db);
        // Muting effects sets the mixer's sfxVolume to −80 dB rather than changing sfxVolume,
        // which reads 1 once restored.
        Assert.Equal(-80f, db);
        Assert.Equal(0f, Alpha("btnEffects/Image"));
        Do("press btnEffects");
        Assert.Equal(1f, AudioManager.instance.sfxVolume);
        Assert.Equal(0f, Alpha("btnEffects/Image1"));
    }
}
