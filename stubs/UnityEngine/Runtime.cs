// Stand-in for Unity's runtime services: Input, Event, Time, Screen, Camera, Application, Debug,
// PlayerPrefs, Resources, WWW, coroutine yields and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum KeyCode { None, Backspace, Tab, Return, Escape, Space, Delete, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, Repaint, Layout }
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public class Event
    {
        public static Event current;
        public EventType type;
    }

    /// <summary>Input state for the next frame; the Player or a test sets it before the frame.</summary>
    public static class Input
    {
        static bool held, down, up, moved;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly List<Touch> touchList = new List<Touch>();
        public static Vector3 mousePosition;

        /// <summary>
        /// In this stub, only button 0 ever reports a press, while Unity also reports buttons 1 and
        /// 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];

        public static void PressMouse(Vector2 p) { mousePosition = p; held = down = true; }
        public static void MoveMouse(Vector2 p) { moved = mousePosition != (Vector3)p; mousePosition = p; }
        public static void ReleaseMouse(Vector2 p) { mousePosition = p; held = false; up = true; }
        public static void PressKey(KeyCode key) => keysDown.Add(key);
        public static void SetTouch(TouchPhase phase, Vector2 p) => touchList.Add(new Touch { phase = phase, position = p });

        internal static EventType GuiEvent() => down ? EventType.MouseDown : up ? EventType.MouseUp : held && moved ? EventType.MouseDrag : EventType.Repaint;

        internal static void EndFrame()
        {
            down = up = moved = false;
            keysDown.Clear();
            touchList.Clear();
        }
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values here, while Unity reports the real screen size.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    /// <summary>One pixel is one world unit, the screen centre is the world origin; the camera looks along +z.</summary>
    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z);
        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(p.x + Screen.width / 2f, p.y + Screen.height / 2f, p.z);
        public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, -10)), Vector3.forward);
    }

    public static class Application
    {
        /// <summary>
        /// This is fixed to Android, while Unity reports the platform the game is running on.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Kept in memory only.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        static T Get<T>(string key, T def) => values.TryGetValue(key, out object v) && v is T t ? t : def;
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetFloat(string key, float value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteAll() => values.Clear();
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>The folder that holds the game's resources.</summary>
        public static string root = "Assets/Resources";

        public static Object Load(string path, Type type)
        {
            if (type == typeof(GameObject)) return Engine.prefabs.TryGetValue(path, out GameObject go) ? go : null;
            if (type != typeof(TextAsset) && type != typeof(Object)) return null;
            // Only .json and .txt files are looked up here, while Unity also loads other text
            // extensions such as .bytes, .xml and .csv.
            foreach (string ext in new[] { ".json", ".txt" })
            {
                string file = Path.Combine(root, path + ext);
                if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            return null;
        }

        public static Object Load(string path) => Load(path, typeof(Object)) ?? Load(path, typeof(GameObject));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal double resumeAt;
        internal int frame;
        internal bool done;
    }

    /// <summary>Fetches the URL in the background; a coroutine that yields it waits until it is done.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<string> task;
        public WWW(string url)
        {
            task = client.GetStringAsync(url);
        }

        public bool isDone => task.IsCompleted;
        public override bool keepWaiting => !isDone;
        public string text => task.IsCompletedSuccessfully ? task.Result : "";
        public string error => !task.IsCompleted || task.IsCompletedSuccessfully ? null : task.Exception?.GetBaseException().Message ?? "canceled";
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame; objects marked DontDestroyOnLoad stay.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
