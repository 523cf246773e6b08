// The engine stand-in's own loop, in place of the Unity player: scenes, prefabs, frames, life-cycle
// messages, coroutines, end-of-frame destroys and scene loads. The Player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly string[] Messages = { "Awake", "Start", "Update", "LateUpdate", "OnGUI", "OnDestroy", "OnTriggerEnter2D", "OnTriggerExit2D" };
        internal static List<Transform> roots = new List<Transform>();
        internal static bool building;
        static bool buildingTemplate;
        static int serial;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static string pendingScene;
        internal static string activeScene = "";

        /// <summary>Game time that one frame adds.</summary>
        public static float timeStep = 0.02f;
        /// <summary>Run after the coroutines of each frame; the tween library hooks in here.</summary>
        public static event Action tweenPhase;
        /// <summary>Exceptions that scripts threw; the engine logs them and goes on, as Unity does.</summary>
        public static readonly List<string> errors = new List<string>();

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        /// <summary>Builds a prefab template: it stays outside the scene and never runs.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> builder)
        {
            buildingTemplate = true;
            try { prefabs[path] = builder(); }
            finally { buildingTemplate = false; }
        }

        internal static void Register(GameObject go)
        {
            go.serial = serial++;
            if (buildingTemplate) return;
            go.inScene = true;
            roots.Add(go.transform);
        }

        /// <summary>Scene objects in hierarchy order, which is also their drawing order.</summary>
        internal static IEnumerable<GameObject> SceneObjects() =>
            roots.ToList().SelectMany(r => r.Tree()).Select(t => t.gameObject).Where(g => !g.destroyed);

        /// <summary>
        /// Behaviours run in the order their objects were created (serial), then component order,
        /// so every frame has the same order; Unity gives no fixed order between scripts unless an
        /// execution order is set.
        /// </summary>
        static IEnumerable<MonoBehaviour> Behaviours() =>
            SceneObjects().OrderBy(g => g.serial).ToList().SelectMany(g => g.components.ToList()).OfType<MonoBehaviour>();

        /// <summary>Runs a script callback; what it throws is logged and kept in errors, and the frame goes on.</summary>
        public static void Call(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                errors.Add(e.ToString());
                Debug.Log("Exception: " + e);
            }
        }

        internal static void CallAwake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            if (mb.Message("Awake") is Action a) Call(a);
        }

        internal static void AwakeTree(GameObject go)
        {
            if (building || !go.inScene) return;
            foreach (Transform t in go.transform.Tree().ToList())
                if (t.gameObject.activeInHierarchy)
                    foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>().ToList()) CallAwake(mb);
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken && mb.Message("OnDestroy") is Action a) Call(a);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            GameObject go = (GameObject)obj;
            foreach (Transform t in go.transform.Tree().Reverse().ToList())
            {
                foreach (MonoBehaviour mb in t.gameObject.components.OfType<MonoBehaviour>())
                    if (mb.awoken && mb.Message("OnDestroy") is Action a) Call(a);
                t.gameObject.destroyed = true;
                foreach (Component comp in t.gameObject.components) comp.destroyed = true;
            }
            (go.transform.parentT is not null ? go.transform.parentT.children : roots).Remove(go.transform);
        }

        /// <summary>Deep copy of the hierarchy; references inside the copy point into the copy.</summary>
        internal static Object Instantiate(Object original)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = building;
            building = true;
            GameObject copy;
            try
            {
                copy = CloneTree(src, null, map);
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            finally { building = wasBuilding; }
            copy.name = src.name + "(Clone)";
            copy.transform.localPosition = src.transform.position;
            copy.transform.localRotation = src.transform.rotation;
            AwakeTree(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name) { tag = src.tag, activeSelfFlag = src.activeSelfFlag };
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent is not null) go.transform.SetParent(parent, false);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            ((RectTransform)go.transform).sizeDelta = ((RectTransform)src.transform).sizeDelta;
            foreach (Component c in src.components.Where(c => !(c is Transform)))
                map[c] = go.AddComponent(c.GetType());
            foreach (Transform child in src.transform.children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>Scripts get their serialized fields (public or [SerializeField]); engine parts get all.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool script = from is MonoBehaviour;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!script || Serialized(f))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, script));
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        static bool Serialized(FieldInfo f) => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static object CopyValue(object v, Dictionary<Object, Object> map, bool script)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array a)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, script), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map, script));
                return copy;
            }
            if (v.GetType().IsSerializable && !(v is Delegate))
            {
                object copy = Activator.CreateInstance(v.GetType(), true);
                foreach (FieldInfo f in v.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (Serialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, script));
                return copy;
            }
            return script ? null : v;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.frame = Time.frameCount;
            bool more = false;
            Call(() => more = co.routine.MoveNext());
            if (!more) { co.done = true; return; }
            co.wait = co.routine.Current;
            if (co.wait is WaitForSeconds w) co.resumeAt = Time.now + w.seconds;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.now >= co.resumeAt - 1e-6;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case Coroutine inner: return inner.done;
                default: return co.frame < Time.frameCount;
            }
        }

        public static void LoadScene(string name) => pendingScene = name;

        /// <summary>One frame: starts, physics, Update, coroutines, tweens, LateUpdate, OnGUI, end of frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            // Every frame adds exactly timeStep, e.g. 0.02 s, so Run(1) is 50 frames; in Unity,
            // deltaTime is the measured length of the frame and changes from frame to frame.
            Time.deltaTime = timeStep;
            Time.now += timeStep;
            List<MonoBehaviour> pending;
            while ((pending = Behaviours().Where(b => b.awoken && !b.started && b.isActiveAndEnabled).ToList()).Count > 0)
                foreach (MonoBehaviour mb in pending)
                {
                    mb.started = true;
                    if (mb.Message("Start") is Action a) Call(a);
                }
            // Physics advances once per frame here, whereas Unity steps physics on its fixed
            // timestep, which can run zero, one or several times in a frame.
            Physics2D.Step();
            Send("Update");
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) co.done = true;
                if (!co.done && Ready(co)) Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
            tweenPhase?.Invoke();
            Send("LateUpdate");
            // OnGUI gets one call per frame with a single event, where Unity calls it at least
            // twice per frame (a layout event and then a repaint) and again for each input event.
            Event.current = new Event { type = Input.GuiEvent() };
            Send("OnGUI");
            EndOfFrame();
            Input.EndFrame();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in Behaviours().ToList())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled && mb.Message(message) is Action a) Call(a);
        }

        static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
            if (pendingScene == null) return;
            string name = pendingScene;
            pendingScene = null;
            foreach (Transform r in roots.ToList())
                if (!r.gameObject.keepOnLoad) DestroyNow(r.gameObject);
            if (!scenes.TryGetValue(name, out Action builder))
            {
                Debug.Log("Scene '" + name + "' couldn't be loaded");
                return;
            }
            activeScene = name;
            List<GameObject> before = SceneObjects().ToList();
            building = true;
            try { builder(); }
            finally { building = false; }
            foreach (GameObject go in SceneObjects().Except(before).OrderBy(g => g.serial).ToList())
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) CallAwake(mb);
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            double end = Time.now + seconds - 1e-6;
            while (Time.now < end) Step();
        }

        /// <summary>Destroys every object, kept ones too, and drops pending work; registrations stay.</summary>
        public static void Reset()
        {
            pendingScene = null;
            pendingDestroy.Clear();
            foreach (Transform r in roots.ToList()) DestroyNow(r.gameObject);
            coroutines.Clear();
            errors.Clear();
            Input.EndFrame();
            activeScene = "";
        }
    }
}
