using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BoardTests : GameTest
{
    static Vector2 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
    static Vector2 Grab(CFigure f) => Screen(f.transform.Find("fills").GetChild(0).position);
    static string At(Vector2 p) => Math.Round(p.x) + " " + Math.Round(p.y);
    static bool Same(Quaternion a, Quaternion b) =>
        Vector3.Distance(a * Vector3.right, b * Vector3.right) < 1e-3f && Vector3.Distance(a * Vector3.up, b * Vector3.up) < 1e-3f;
    static Quaternion Solved(CFigure f) => Quaternion.Euler(CUtility.parseStringToVector3(f.data.GetField("rot").str));
    static Vector2 Target(CFigure f) => CUtility.parseStringToVector2(f.data.GetField("target").str);

    void Tap(CFigure f) => Do("down " + At(Grab(f)), "up " + At(Grab(f)));

    /// <summary>Mirrors and turns the figure by input until it faces as solved, then drags it into place.</summary>
    void Place(CFigure f)
    {
        if (Math.Abs((f.transform.rotation * Vector3.forward).z - (Solved(f) * Vector3.forward).z) > 0.5f)
        {
            Tap(f);
            Do("press btnMirror", "wait 0.5");
            if (f.isSelected) Tap(f);
            Do("wait 0.5");
        }
        for (int i = 0; i < 4 && !Same(f.transform.rotation, Solved(f)); i++)
        {
            Tap(f);
            Tap(f);
            Do("wait 0.5");
        }
        Assert.True(Same(f.transform.rotation, Solved(f)));
        Vector2 from = Grab(f);
        Vector2 to = from + Target(f) - (Vector2)f.transform.localPosition;
        Do("down " + At(from), "move " + At((from + to) / 2), "move " + At(to), "wait 0.5", "up " + At(to), "wait 0.6");
    }

    CFigure[] Figures() => UnityEngine.Object.FindObjectsOfType<CFigure>().Where(f => f.name.StartsWith("Figure_")).ToArray();

    void OpenLevel1() => Start("wait 2.2", "scene List", "press level1", "wait 0.6");

    [Fact]
    public void PlaySolvesTheFirstLevelByInput()
    {
        OpenLevel1();
        CFigure[] figs = Figures();
        Assert.Equal(3, figs.Length);
        GameObject board = GameObject.Find("Board");
        float boardBottom = board.transform.position.y - 1.5f * Prefabs.CELL;
        foreach (CFigure f in figs)
        {
            Assert.Equal(0.6f, f.transform.localScale.x, 3);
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
            Place(f);
            Assert.Equal(1f, f.transform.localScale.x, 3);
            Assert.True(f.isOK);
        }
        Assert.Contains("box MessageBox: GOOD JOB!", Show());
        Assert.Equal(2, PlayerPrefs.GetInt("small_slam_lastLevel"));
        Assert.True(Played("positive"));
        Assert.Empty(Engine.errors);
    }
}
