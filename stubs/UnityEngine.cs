// Stand-in for the game engine (namespace UnityEngine): not the engine, only the members the
// plug-in calls and the host's part sets. There is no renderer and no frame loop: the host's part
// builds the objects, advances Time.unscaledTime and calls the methods the engine would call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32 }

    public enum SystemLanguage { English, Portuguese, Unknown }

    public class Object
    {
        private string _name;
        private bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // Destroying a GameObject destroys its components and takes it out of the scene.
        public static void Destroy(Object obj)
        {
            if (obj is null) return;
            // Destruction takes effect at once here. Unity delays it until after the current
            // frame's update loop.
            obj._destroyed = true;
            if (obj is GameObject go)
            {
                foreach (var component in go.Components) component._destroyed = true;
                // Only this GameObject is detached and destroyed; its child GameObjects stay
                // alive. Unity destroys the children too.
                go.transform.SetParent(null, false);
                GameObject.Scene.Remove(go);
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Scene.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.Components).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private readonly List<Component> _notAwake = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Of the listed types, only RectTransform is used here, to choose the kind of
            // transform. Unity's constructor adds every listed component.
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            Scene.Add(this);
        }

        public int layer { get; set; }
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only this GameObject's pending components wake here. Unity also wakes the components
            // of children that become active in the hierarchy.
            AwakeAll();
        }

        // The component's Awake, private or not, runs now on an active GameObject, else at SetActive(true).
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            component.gameObject = this;
            Components.Add(component);
            _notAwake.Add(component);
            AwakeAll();
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        private void AwakeAll()
        {
            if (!activeInHierarchy) return;
            var waking = _notAwake.ToArray();
            _notAwake.Clear();
            foreach (var component in waking)
            {
                for (var type = component.GetType(); type != null; type = type.BaseType)
                {
                    var awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public |
                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (awake == null) continue;
                    awake.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
                    break;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?._children.Remove(this);
            this.parent = parent;
            parent?._children.Add(this);
        }

        /// <summary>
        /// Matches direct children by exact name only. Unity's Find also accepts a path such as
        /// "a/b".
        /// </summary>
        public Transform Find(string name) => _children.FirstOrDefault(child => child.name == name);

        public int GetSiblingIndex() => parent is null ? 0 : parent._children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parent is null) return;
            var siblings = parent._children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// The size here is always sizeDelta. In Unity that holds only when anchorMin equals
        /// anchorMax.
        /// </summary>
        public Rect rect => new Rect(sizeDelta);
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    public readonly struct Rect
    {
        public Rect(Vector2 size)
        {
            this.size = size;
        }

        public Vector2 size { get; }
    }

    public struct Vector2 : IEquatable<Vector2>
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object other) => other is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y);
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

        public static Vector3 one => new Vector3(1f, 1f, 1f);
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

        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        /// <summary>
        /// Near zero, this allows a difference of up to 1e-6. Unity's tolerance there is eight
        /// times float.Epsilon.
        /// </summary>
        public static bool Approximately(float a, float b) =>
            Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    public static class Time
    {
        // Seconds since the start, not slowed by pauses; the host's part advances it.
        public static float unscaledTime { get; set; }
    }

    /// <summary>
    /// Only Portuguese and English are recognised, and every other culture gives Unknown. Unity
    /// reports many more languages.
    /// </summary>
    public static class Application
    {
        // Read from the user interface language (LANG on Linux, the display language on Windows).
        public static SystemLanguage systemLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName switch
        {
            "pt" => SystemLanguage.Portuguese,
            "en" => SystemLanguage.English,
            _ => SystemLanguage.Unknown,
        };
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class Material : Object
    {
        private readonly Dictionary<int, Color> _colors;

        public Material()
        {
            _colors = new Dictionary<int, Color>();
        }

        public Material(Material source)
        {
            name = source.name;
            _colors = new Dictionary<int, Color>(source._colors);
        }

        public bool HasProperty(int id) => _colors.ContainsKey(id);
        public Color GetColor(int id) => _colors.TryGetValue(id, out var color) ? color : default;
        public void SetColor(int id, Color color) => _colors[id] = color;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshRenderer : Component
    {
        public Material sharedMaterial { get; set; }
    }
}
