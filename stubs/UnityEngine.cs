// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems) with the
// members that SearchMod calls. It is no engine: it keeps a transform hierarchy, lays out
// RectTransforms as Unity does on a screen-space-overlay canvas at scale 1, and reads input from
// a state that the host sets for each frame. Members in PascalCase are the host's, not Unity's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2})");
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        public bool Contains(Vector2 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);

        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32,
        /// <summary>
        /// Only a subset of Unity's KeyCode members, with Unity's values. Parsing a name that is
        /// not listed here fails, though Unity defines it.
        /// </summary>
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightControl = 305, LeftControl,
    }

    public enum IMECompositionMode { Auto, On, Off }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public enum TextAnchor { MiddleLeft = 3, MiddleCenter = 4 }

    public enum EventType { KeyDown = 4, Repaint = 7, Layout = 8 }

    public class Object : Il2CppObjectBase
    {
        public string name { get; set; }

        /// <summary>There are no scene loads here, so every object lives on.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            Attach(new Transform());
            All.Add(this);
        }

        /// <summary>The first component is always the transform.</summary>
        public Transform transform => (Transform)_components[0];

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Matches the whole name only. Unlike Unity, a name containing '/' is not followed as a
        /// path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => All.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

        /// <summary>
        /// Adding a RectTransform, or a Canvas to an object without one, makes the object's
        /// transform a RectTransform, keeping its place in the hierarchy.
        /// </summary>
        public Component AddComponent(Il2CppSystem.Type type)
        {
            var component = (Component)Activator.CreateInstance(type.ManagedType);
            if (component is RectTransform rect)
            {
                rect.TakePlaceOf(transform);
                rect.gameObject = this;
                _components[0] = rect;
                return rect;
            }
            if (component is Canvas && !(transform is RectTransform))
                AddComponent(Il2CppType.Of<RectTransform>());
            Attach(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => AddComponent(Il2CppType.Of<T>()).TryCast<T>();

        public Component GetComponent(Il2CppSystem.Type type) => _components.FirstOrDefault(type.ManagedType.IsInstanceOfType);

        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>
        /// Walks up from this object, inactive ancestors included. Unity's overload without
        /// arguments skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Camera : Behaviour
    {
    }

    public class Transform : Component
    {
        private List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>Kept as set; no local space is modelled, so SetParent never moves it.</summary>
        public Vector3 position { get; set; }

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        /// <summary>Finds a direct child by name.</summary>
        public Transform Find(string n) => _children.FirstOrDefault(child => child.gameObject.name == n);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        internal void TakePlaceOf(Transform old)
        {
            parent = old.parent;
            position = old.position;
            if (parent != null)
                parent._children[parent._children.IndexOf(old)] = this;
            _children = old._children;
            foreach (Transform child in _children)
                child.parent = this;
        }
    }

    /// <summary>
    /// Placed in its parent's rect as Unity does. One without a RectTransform parent is a root
    /// canvas and fills the screen.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>The lower left corner, from the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        /// <summary>The upper right corner, from the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }

        /// <summary>The rect in its own space: the pivot is the origin.</summary>
        public Rect rect
        {
            get
            {
                Rect r = ScreenRect();
                return new Rect(-pivot.x * r.width, -pivot.y * r.height, r.width, r.height);
            }
        }

        internal Rect ScreenRect()
        {
            if (!(parent is RectTransform p))
                return new Rect(0f, 0f, Screen.width, Screen.height);
            Rect area = p.ScreenRect();
            float minX = area.x + area.width * anchorMin.x, maxX = area.x + area.width * anchorMax.x;
            float minY = area.y + area.height * anchorMin.y, maxY = area.y + area.height * anchorMax.y;
            float width = maxX - minX + sizeDelta.x, height = maxY - minY + sizeDelta.y;
            float pivotX = minX + (maxX - minX) * pivot.x + anchoredPosition.x;
            float pivotY = minY + (maxY - minY) * pivot.y + anchoredPosition.y;
            return new Rect(pivotX - width * pivot.x, pivotY - height * pivot.y, width, height);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The camera argument is ignored and the rect is taken as laid out on an overlay canvas,
        /// whereas Unity projects through the camera when one is given.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => rect.ScreenRect().Contains(screenPoint);

        /// <summary>The rect on screen; at scale 1 it already lies on whole pixels.</summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.ScreenRect();
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class Font : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D { name = "UnityWhite" };
    }

    public static class Resources
    {
        /// <summary>
        /// Any path gives a fresh object named by it, so two calls never return the same object.
        /// Unity returns its one built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here so the host can choose a resolution. In Unity, width and height are
        /// read-only and change through Screen.SetResolution.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Time
    {
        /// <summary>The host advances it once a frame.</summary>
        public static int frameCount { get; set; }
    }

    /// <summary>Reads the state that the host sets for the current frame.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static readonly bool[] MouseDown = new bool[3];
        public static readonly bool[] MouseUp = new bool[3];

        /// <summary>
        /// mousePosition, inputString and compositionString have setters for the host; in Unity all
        /// three are read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";
        public static string compositionString { get; set; } = "";
        public static IMECompositionMode imeCompositionMode { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetKey(KeyCode key) => Held.Contains(key);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);

        /// <summary>
        /// An axis not set this frame reads 0 here, where Unity throws ArgumentException for an
        /// axis name that is not set up. No smoothing is applied, so GetAxis and GetAxisRaw agree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out float value) ? value : 0f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float GetAxisRaw(string axisName) => Axes.TryGetValue(axisName, out float value) ? value : 0f;

        public static bool GetMouseButtonDown(int button) => MouseDown[button];

        public static bool GetMouseButtonUp(int button) => MouseUp[button];

        /// <summary>Clears what lasts one frame; the mouse stays where it is.</summary>
        public static void EndFrame()
        {
            Held.Clear();
            Down.Clear();
            Up.Clear();
            Axes.Clear();
            Array.Clear(MouseDown, 0, MouseDown.Length);
            Array.Clear(MouseUp, 0, MouseUp.Length);
            inputString = "";
            compositionString = "";
        }
    }

    public class Event
    {
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Layout;

        /// <summary>What the host types into the focused text field with this event.</summary>
        public string TypedText { get; set; } = "";
    }

    /// <summary>Immediate-mode GUI: one focused control, found by the name given to it.</summary>
    public static class GUI
    {
        private static string _nextControlName;
        private static string _focusedControl = "";

        public static void SetNextControlName(string name) => _nextControlName = name;

        public static string GetNameOfFocusedControl() => _focusedControl;

        public static void FocusControl(string name) => _focusedControl = name ?? "";

        /// <summary>The focused field takes what the current event types into it.</summary>
        public static string TextField(Rect position, string text, int maxLength)
        {
            // The position is ignored and nothing is drawn. Focus changes only through
            // FocusControl, and typed text is only appended, with no cursor, selection or
            // backspace, unlike Unity's field.
            string controlName = _nextControlName;
            _nextControlName = null;
            if (controlName == null || controlName != _focusedControl || Event.current.type != EventType.KeyDown)
                return text;
            string typed = text + Event.current.TypedText;
            return typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        public Font font { get; set; }
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    /// <summary>
    /// Empty here, so no child is clipped to the mask's rect as it is in Unity.
    /// </summary>
    public class Mask : UIBehaviour
    {
    }

    /// <summary>
    /// Empty, so no scaling is applied and the canvas stays at scale 1, which the RectTransform
    /// layout assumes.
    /// </summary>
    public class CanvasScaler : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
