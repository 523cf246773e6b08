// Part of the Player (Unity's part): the commands a user types, turned into the engine's input and
// frames, and the `show` listing of what is on screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Commands
{
    /// <summary>Frames that each input command runs, 0.1 s of game time.</summary>
    public const int FRAMES = 5;
    readonly TextWriter output;
    readonly bool realTime;

    public Commands(TextWriter output, bool realTime)
    {
        this.output = output;
        this.realTime = realTime;
    }

    /// <summary>Registers the scenes and prefabs and loads Splash.</summary>
    public static void Start()
    {
        Scenes.Register();
        SceneManager.LoadScene("Splash");
        Engine.Step();
    }

    public void Execute(string line)
    {
        string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        switch (a[0])
        {
            case "scene": SceneManager.LoadScene(a[1]); break;
            case "down": Input.PressMouse(Point(a)); break;
            case "move": Input.MoveMouse(Point(a)); break;
            case "up": Input.ReleaseMouse(Point(a)); break;
            case "key": Input.PressKey(Enum.Parse<KeyCode>(a[1], true)); break;
            case "press": Press(a[1]); break;
            case "set": Set(a[1], string.Join(" ", a.Skip(2))); break;
            case "network":
                Application.internetReachability = a[1] == "wifi" ? NetworkReachability.ReachableViaLocalAreaNetwork
                    : a[1] == "mobile" ? NetworkReachability.ReachableViaCarrierDataNetwork : NetworkReachability.NotReachable;
                return;
            case "wait": Frames((int)Math.Round(Number(a[1]) / Engine.timeStep)); return;
            case "show": Show(); return;
            default: output.WriteLine("| unknown command: " + a[0]); return;
        }
        Frames(FRAMES);
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static Vector2 Point(string[] a) => new Vector2(Number(a[1]), Number(a[2]));

    void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Engine.Step();
            if (realTime) Thread.Sleep((int)(Engine.timeStep * 1000));
        }
    }

    void Press(string name)
    {
        Button b = GameObject.Find(name)?.GetComponent<Button>();
        if (b == null || !b.interactable || !OnScreen(b.transform)) output.WriteLine("| no button " + name + " on screen");
        else Engine.Call(b.onClick.Invoke);
    }

    void Set(string name, string value)
    {
        GameObject go = GameObject.Find(name);
        if (go == null) { output.WriteLine("| no control " + name); return; }
        Engine.Call(() =>
        {
            if (go.GetComponent<Slider>() is Slider s) s.value = Number(value);
            else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = value == "true" || value == "on" || value == "1";
            else if (go.GetComponent<InputField>() is InputField f) { f.text = value; f.onEndEdit.Invoke(f.text); }
            else if (go.GetComponent<Dropdown>() is Dropdown d)
            {
                int k = d.options.FindIndex(o => o.text == value);
                d.value = k >= 0 ? k : int.Parse(value);
            }
        });
    }

    /// <summary>Shown when no CanvasGroup or graphic on its way up is transparent.</summary>
    static bool Visible(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            if (t.GetComponent<CanvasGroup>() is CanvasGroup cg && cg.alpha < 0.01f) return false;
            if (t.GetComponent<Graphic>() is Graphic g && g.color.a < 0.01f) return false;
        }
        return true;
    }

    /// <summary>Whether the object is part of a message box (its texts are shown with the box).</summary>
    static bool InBox(Transform t)
    {
        for (; t != null; t = t.parent)
            if (t.GetComponent<CMessageBox>() != null) return true;
        return false;
    }

    static bool OnScreen(Transform t)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(t.position);
        return p.x >= 0 && p.y >= 0 && p.x <= Screen.width && p.y <= Screen.height;
    }

    static string Path(Transform t)
    {
        string p = t.name;
        for (t = t.parent; t != null && t.name != "Canvas"; t = t.parent) p = t.name + "/" + p;
        return p;
    }

    void Show()
    {
        output.WriteLine("| scene " + SceneManager.GetActiveScene().name);
        foreach (Text t in Object.FindObjectsOfType<Text>())
            if (Visible(t.transform) && !InBox(t.transform) && t.text.Length > 0) output.WriteLine("| text " + Path(t.transform) + ": " + t.text);
        foreach (CMessageBox box in Object.FindObjectsOfType<CMessageBox>())
            if (Visible(box.transform)) output.WriteLine("| box " + box.name + ": " + box.transform.Find("msgText").GetComponent<Text>().text);
        string buttons = string.Join(" ", Object.FindObjectsOfType<Button>().Where(b => Visible(b.transform) && OnScreen(b.transform)).Select(b => b.name));
        output.WriteLine("| buttons: " + buttons);
        foreach (Slider s in Object.FindObjectsOfType<Slider>()) output.WriteLine("| slider " + s.name + ": " + s.value.ToString(CultureInfo.InvariantCulture));
        foreach (Toggle t in Object.FindObjectsOfType<Toggle>()) output.WriteLine("| toggle " + t.name + ": " + t.isOn);
        foreach (InputField f in Object.FindObjectsOfType<InputField>()) output.WriteLine("| input " + f.name + ": " + f.text);
        foreach (Dropdown d in Object.FindObjectsOfType<Dropdown>())
            output.WriteLine("| dropdown " + d.name + ": " + string.Join(",", d.options.Select(o => o.text)) + " [" + d.value + "]");
        GameObject board = GameObject.Find("Board");
        if (board != null) output.WriteLine("| board pos " + board.transform.localPosition + " rows " + board.transform.Cast<Transform>().Count(r => r.name.StartsWith("row_")));
        foreach (CFigure f in Object.FindObjectsOfType<CFigure>())
        {
            Transform fill = f.transform.Find("fills")?.childCount > 0 ? f.transform.Find("fills").GetChild(0) : f.transform;
            Vector3 grab = Camera.main.WorldToScreenPoint(fill.position);
            output.WriteLine("| figure " + f.name + " pos " + f.transform.localPosition + " rot " + f.transform.eulerAngles + " scale " + f.transform.localScale.x.ToString("F1", CultureInfo.InvariantCulture)
                + " grab " + Math.Round(grab.x) + " " + Math.Round(grab.y) + (f.isSelected ? " selected" : "") + (f.isOK ? "" : " not-ok"));
        }
    }
}

