/*
 * Checks the level editor, reached from the list with btnEditorMode. The tests change board rows
 * and vertical offset, add, drag, turn and delete figures, and save task files under
 * TasksDir/small_slam and open them again. Layout turns the whole editor state into one string, so
 * a save and a reopen can be compared exactly.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class EditorTests : GameTest
{
    void OpenEditor() => Start("wait 2.2", "scene List", "press btnEditorMode", "wait 0.6");
    static GameObject Board => GameObject.Find("Board");
    static int Rows => Board.transform.Cast<Transform>().Count(r => r.name.StartsWith("row_"));
    /// <summary>
    /// Figures are ordered by number, so the string does not depend on scene order. Rows counts the
    /// board's children named row_.
    /// </summary>
    string Layout() => string.Join(";", Figures().OrderBy(f => f.number).Select(f => f.number + " " + Pos(f) + " " + f.transform.eulerAngles)) + " rows " + Rows + " at " + Board.transform.localPosition;

    [Fact]
    public void EditorBuildsBoardsAndFiguresThatFollowTheBoard()
    {
        OpenEditor();
        Assert.Equal("Editor", Scene);
        Assert.Equal(3, Rows);
        // Each figure in the starting task is shown on its target.
        Assert.All(Figures(), f => Assert.Equal(Target(f), Pos(f)));
        Do("press btnBoard5");
        Assert.Equal(5, Rows);
        Assert.Equal(0f, Board.transform.localPosition.y);
        Do("press btn1", "wait 0.6");
        CFigure added = Figure(1);
        // A new figure appears at the origin. A drag of (25, 140) leaves it at (0, 140), with the
        // sideways part dropped.
        Assert.Equal(Vector2.zero, Pos(added));
        Vector2 grab = Grab(added), to = grab + new Vector2(25, 140);
        Do("down " + At(grab), "move " + At(to), "up " + At(to), "wait 0.8");
        Assert.Equal(new Vector2(0, 140), Pos(added));
        Tap(added);
        Tap(added);
        Do("wait 0.5");
        // A double tap in the editor gives the −90° turn, read back as 270.
        Assert.Equal(270f, added.transform.eulerAngles.z);
        Vector2 other = Pos(Figure(2));
        Do("set inpBoardYpos 100", "wait 0.1");
        Assert.Equal(100f, Board.transform.localPosition.y);
        // Raising the board by 100 moves the figures on it by the same 100.
        Assert.Equal(other + new Vector2(0, 100), Pos(Figure(2)));
        Tap(added);
        Do("wait 0.5");
        // The second tap is needed only when the first did not select the figure.
        if (!added.isSelected) Tap(added);
        Do("press btnDelete", "wait 0.5");
        Assert.Null(GameObject.Find("Figure_1"));
        Assert.Equal(0f, Find<CanvasGroup>("figControls").alpha);
        Do("set inpBoardYpos 800", "wait 0.1");
        Tap(Figure(2));
        Do("wait 0.5");
        // With the board at y 800, the Rotate button takes the first of the figure's ctrl_hor_pos
        // positions.
        Assert.Equal(Figure(2).ctrl_hor_pos[0], (Vector2)GameObject.Find("btnRotate").transform.localPosition);
        Do("press btnHome");
        Assert.Equal("Menu", Scene);
    }

    [Fact]
    public void SavedTaskOpensAgainInAFreshEditor()
    {
        OpenEditor();
        // Sets 4 rows, y 200, scaling off and the name "mine", then F2 saves.
        Do("press btnBoard4", "wait 1", "set inpBoardYpos 200", "wait 1", "set tglFigScaling false", "set inpTaskFilename mine", "key F2");
        Assert.Contains("box MessageBox: Task file mine.json saved", Show());
        Assert.Equal("small_slam", Find<UnityEngine.UI.Dropdown>("ddFoldersList").options.Single().text);
        string saved = Layout(), file = Path.Combine(TasksDir, "small_slam", "mine.json");
        JSONObject task = new JSONObject(File.ReadAllText(file));
        // The file stores the rows, y offset, scaling flag and the three figures.
        Assert.Equal("4 200 False 3", task.GetField("rows").i + " " + task.GetField("y").i + " " + task.GetField("scaling").b + " " + task.GetField("figs").list.Count);

        // A freshly loaded editor opens the file and shows the same layout and inputs.
        Do("scene Editor", "wait 0.6", "set inpTaskFilename mine", "press btnOpen", "wait 0.6");
        Assert.Equal(saved, Layout());
        Assert.Equal("200", Find<UnityEngine.UI.InputField>("inpBoardYpos").text);
        Assert.False(Find<UnityEngine.UI.Toggle>("tglFigScaling").isOn);
        File.Delete(file);
        Do("key F2");
        // The figure entries are sorted as text, so a save in a different order still compares
        // equal.
        string Figs(JSONObject t) => string.Join(";", t.GetField("figs").list.Select(f => f.ToString()).OrderBy(f => f));
        JSONObject again = new JSONObject(File.ReadAllText(file));
        Assert.Equal(Figs(task), Figs(again));
        Assert.Equal(task.GetField("y").ToString() + task.GetField("rows") + task.GetField("scaling"), again.GetField("y").ToString() + again.GetField("rows") + again.GetField("scaling"));
        File.Delete(file);
    }

    [Fact]
    public void NamesGetTheJsonSuffixOnceAndAnEmptyNameWarns()
    {
        OpenEditor();
        // A name that already ends in .json is saved as x.json, not x.json.json.
        Do("set inpTaskFilename x.json", "press btnSave");
        Assert.True(File.Exists(Path.Combine(TasksDir, "small_slam", "x.json")));
        File.Delete(Path.Combine(TasksDir, "small_slam", "x.json"));
        Do("wait 1.5", "press btnClearName", "press btnSave");
        Assert.Contains("Task filename is empty!", Show());
        // F3 shows a warning and keeps the three figures.
        Do("wait 1.5", "key F3");
        Assert.Contains("Warning!!!", Show());
        Assert.Equal(3, Figures().Length);
    }
}
