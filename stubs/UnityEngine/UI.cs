// Stand-in for Unity's UI: Canvas, CanvasGroup, Image, Text, Button, Slider, Toggle, InputField,
// Dropdown, ScrollRect, UnityEvent and the EventSystem's raycast. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Texture2D : Object
    {
        public int width, height;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot arguments are ignored in this stub, while Unity's sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (Action a in listeners.ToList()) a(); }
    }

    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) => listeners.Add(call);
        public void Invoke(T value) { foreach (Action<T> a in listeners.ToList()) a(value); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>Setting the value raises onValueChanged when it changes, as in Unity.</summary>
    public class Slider : Behaviour
    {
        float current;
        public float minValue = 0f, maxValue = 1f;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Behaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
        public bool isOn
        {
            get => on;
            set { if (value == on) return; on = value; onValueChanged.Invoke(value); }
        }
    }

    public class InputField : Behaviour
    {
        string current = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();
        public string text
        {
            get => current;
            set { string v = value ?? ""; if (v == current) return; current = v; onValueChanged.Invoke(v); }
        }
    }

    public class Dropdown : Behaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        int current;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        /// <summary>Clamped to the options, as Unity's.</summary>
        public int value
        {
            get => current;
            set
            {
                int v = Math.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}

namespace UnityEngine.EventSystems
{
    using UnityEngine.UI;

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : Behaviour
    {
        public static EventSystem current => Object.FindObjectsOfType<EventSystem>().FirstOrDefault();

        /// <summary>The UI objects under the pointer's screen point, front-most first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Vector2 p = new Vector2(eventData.position.x - Screen.width / 2f, eventData.position.y - Screen.height / 2f);
            // Unlike Unity's graphic raycaster, this stub ignores canvas sort order and does not
            // skip a disabled Graphic.
            foreach (GameObject go in Engine.SceneObjects().Where(g => g.activeInHierarchy).Reverse())
            {
                Graphic g = go.GetComponent<Graphic>();
                if (g == null || !g.raycastTarget) continue;
                Rect r = ((RectTransform)go.transform).rect;
                Vector2 local = go.transform.InverseTransformPoint(p);
                if (r.Contains(local)) raycastResults.Add(new RaycastResult { gameObject = go });
            }
        }
    }
}
