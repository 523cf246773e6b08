/*
 * Base class for every test, plus a stub HTTP config server. The static constructor runs once: it
 * copies Assets into a temporary folder per process, makes that the working directory and starts
 * Commands. Each test instance resets the engine, PlayerPrefs and stage, then sets Android, LAN
 * reachability and random seed 7. Console output goes to log, and Player commands run through a
 * fresh Commands object. Tests run one at a time because they share this static state. The helpers
 * turn figures into screen points and command strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game as the Player does, on a copy of Assets/ in a temporary folder, and
/// types the Player's commands (without real-time pacing).
/// </summary>
public abstract class GameTest : IDisposable
{
    static readonly string root;
    protected static readonly string Repo;
    protected readonly StringWriter log = new StringWriter();
    readonly StringWriter output = new StringWriter();
    protected readonly Commands player;

    static GameTest()
    {
        string repo = Program.RepoRoot();
        // The process id keeps the folders of parallel runs apart.
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        foreach (string f in Directory.GetFiles(Path.Combine(repo, "Assets"), "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(dir, Path.GetRelativePath(repo, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to, true);
        }
        // Relative paths, such as the one ConfigServer reads, resolve against the copy.
        Environment.CurrentDirectory = dir;
        Repo = repo;
        Commands.Start();
        root = dir;
    }

    protected GameTest()
    {
        Console.SetOut(log);
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        CAppConfig.stage.Clear();
        Application.platform = RuntimePlatform.Android;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        UnityEngine.Random.InitState(7);
        player = new Commands(output, false);
    }

    protected static string TasksDir => Path.Combine(root, "Assets", "Resources", "tasks");

    /// <summary>Loads Splash as the Player's start does, then types the commands.</summary>
    protected void Start(params string[] commands)
    {
        SceneManager.LoadScene("Splash");
        Engine.Step();
        Do(commands);
    }

    protected void Do(params string[] commands)
    {
        foreach (string c in commands) player.Execute(c);
    }

    protected string Show()
    {
        // The output is cleared first, so Show returns only the latest listing.
        output.GetStringBuilder().Clear();
        player.Execute("show");
        return output.ToString();
    }

    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    /// <summary>Whether AudioManager was asked for the sound since the log was last cleared.</summary>
    protected bool Played(string sound) => log.ToString().Contains("call PlaySound _name:" + sound + "\n");

    protected void ClearLog() => log.GetStringBuilder().Clear();

    /// <summary>Runs frames until the condition holds, letting real time pass for background fetches.</summary>
    protected static void WaitFor(Func<bool> condition)
    {
        // The loop runs at most 1000 frames, with 5 ms sleeps, so at least 5 s of real time. It
        // then asserts, so a timeout fails the test.
        for (int i = 0; i < 1000 && !condition(); i++)
        {
            Engine.Step();
            Thread.Sleep(5);
        }
        Assert.True(condition());
    }

    protected static Vector2 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
    protected static Vector2 Grab(CFigure f) => Screen(f.transform.Find("fills").GetChild(0).position);
    /// <summary>
    /// Rounds to whole pixels, so (12.6, 3.4) becomes "13 3".
    /// </summary>
    protected static string At(Vector2 p) => Math.Round(p.x) + " " + Math.Round(p.y);
    /// <summary>
    /// Comparing where two axes point treats q and −q as the same orientation.
    /// </summary>
    protected static bool Same(Quaternion a, Quaternion b) =>
        Vector3.Distance(a * Vector3.right, b * Vector3.right) < 1e-3f && Vector3.Distance(a * Vector3.up, b * Vector3.up) < 1e-3f;
    protected static Quaternion Solved(CFigure f) => Quaternion.Euler(CUtility.parseStringToVector3(f.data.GetField("rot").str));
    protected static Vector2 Target(CFigure f) => CUtility.parseStringToVector2(f.data.GetField("target").str);

    protected void Tap(CFigure f) => Do("down " + At(Grab(f)), "up " + At(Grab(f)));

    /// <summary>Mirrors and turns the figure by input until it faces as solved, then drags it into place.</summary>
    protected void Place(CFigure f)
    {
        // A forward-z gap over 0.5 means the figure is mirrored relative to its solved pose, so it
        // is mirrored first. Then up to four double taps of −90° each reach the solved turn.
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
        // Adds a local offset to a screen point, which relies on one local unit per pixel, as the
        // drag tests check.
        Vector2 to = from + Target(f) - (Vector2)f.transform.localPosition;
        // Going through the midpoint and holding before release lets the drag follow and settle.
        Do("down " + At(from), "move " + At((from + to) / 2), "move " + At(to), "wait 0.5", "up " + At(to), "wait 0.6");
    }

    /// <summary>
    /// Only Figure_ objects count, which leaves out hint ghosts.
    /// </summary>
    protected CFigure[] Figures() => UnityEngine.Object.FindObjectsOfType<CFigure>().Where(f => f.name.StartsWith("Figure_")).ToArray();

    protected void OpenLevel1() => Start("wait 2.2", "scene List", "press level1", "wait 0.6");

    protected CFigure Figure(int n) => Find<CFigure>("Figure_" + n);
    protected static Vector2 Pos(CFigure f) => f.transform.localPosition;

    public void Dispose()
    {
        Engine.Reset();
    }
}

/// <summary>Serves a remote ad config on the address that configs/config.json names.</summary>
public sealed class ConfigServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();

    public ConfigServer(string body)
    {
        string url = new JSONObject(File.ReadAllText("Assets/Resources/configs/config.json")).GetField("cfgUrl").str;
        listener.Prefixes.Add(url.Substring(0, url.IndexOf('/', 8) + 1));
        listener.Start();
        // The body travels as the async state. Serve arms the next wait after each reply, so every
        // request gets the same body.
        listener.BeginGetContext(Serve, body);
    }

    void Serve(IAsyncResult ar)
    {
        try
        {
            HttpListenerContext ctx = listener.EndGetContext(ar);
            byte[] data = Encoding.UTF8.GetBytes((string)ar.AsyncState);
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
            listener.BeginGetContext(Serve, ar.AsyncState);
        }
        catch (Exception) { }
    }

    public void Dispose() => listener.Close();
}
