// Stand-in for the Unity engine: a scene of GameObjects with components, deep copies, destroys at
// the end of a frame and coroutines, run one frame at a time by MonoBehaviour.RunFrame in place of
// the engine's loop. Nothing is rendered; layout values are kept as set. Only what the plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        static readonly List<Object> destroyed = new List<Object>();

        /// <summary>A deep copy of the GameObject with its components and children, under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = Copy(original);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return copy;
        }

        static GameObject Copy(GameObject original)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.components.Clear();
            foreach (var component in original.components)
            {
                copy.components.Add(component.CopyFor(copy));
            }
            copy.transform = copy.GetComponent<Transform>();
            foreach (var child in original.transform.children)
            {
                Copy(child.gameObject).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            // In Unity a destroyed object compares equal to null. Here it stays non-null and
            // usable, and EndFrame only unlinks it: a component from its GameObject, or a
            // GameObject from its parent and the scene.
            destroyed.Add(obj);
        }

        internal static void EndFrame()
        {
            foreach (var obj in destroyed)
            {
                if (obj is Component component)
                {
                    component.gameObject.components.Remove(component);
                }
                else if (obj is GameObject gameObject)
                {
                    gameObject.transform.parent?.children.Remove(gameObject.transform);
                    GameObject.Leave(gameObject);
                }
            }
            destroyed.Clear();
        }
    }

    public class GameObject : Object
    {
        static readonly List<GameObject> scene = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; internal set; }

        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform; here every one gets a RectTransform.
            transform = AddComponent<RectTransform>();
            scene.Add(this);
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also calls OnEnable or OnDisable on the
            // components.
            activeSelf = value;
        }

        /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            components.Add(component);
            // Awake runs here even on an inactive GameObject, while Unity waits until the object
            // is active.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        /// <summary>A live object by name; "A/B" finds a B whose parent is named A.</summary>
        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            // Unlike Unity, which finds only active objects, this also finds inactive ones.
            return scene.FirstOrDefault(gameObject => OnPath(gameObject.transform, path, path.Length - 1));
        }

        static bool OnPath(Transform transform, string[] path, int i)
        {
            return transform != null && transform.gameObject.name == path[i] && (i == 0 || OnPath(transform.parent, path, i - 1));
        }

        internal static void Leave(GameObject gameObject)
        {
            scene.Remove(gameObject);
            foreach (var child in gameObject.transform.children)
            {
                Leave(child.gameObject);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObject.GetComponent(type);
        }

        /// <summary>A copy for another GameObject; as in Unity, listeners added at run time are not copied.</summary>
        internal virtual Component CopyFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            foreach (var field in GetType().GetFields().Where(field => field.FieldType == typeof(UnityEvent)))
            {
                field.SetValue(copy, new UnityEvent());
            }
            return copy;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 eulerAngles;

        public int childCount => children.Count;

        public Transform Find(string childName)
        {
            // Only direct children match, by exact name; Unity's Transform.Find also takes a path
            // such as "a/b".
            return children.FirstOrDefault(child => child.gameObject.name == childName);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, since no world positions are kept.
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            parent.children.Remove(this);
            parent.children.Insert(0, this);
        }

        internal override Component CopyFor(GameObject owner)
        {
            var copy = (Transform)base.CopyFor(owner);
            copy.parent = null;
            copy.children = new List<Transform>();
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, pivot, sizeDelta, anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        /// <summary>Runs to the first yield now, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Coroutines here belong to no object, so they keep running after their MonoBehaviour
            // is destroyed; Unity stops them.
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        /// <summary>One frame: each running coroutine one step, then the frame's destroys.</summary>
        public static void RunFrame()
        {
            foreach (var routine in coroutines.ToArray())
            {
                if (!routine.MoveNext())
                {
                    coroutines.Remove(routine);
                }
            }
            EndFrame();
        }
    }

    /// <summary>Every yield waits one frame here, so the seconds are not counted.</summary>
    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds) { }
    }

    public class Sprite : Object { }

    public class AssetBundle
    {
        readonly string[] assets;

        AssetBundle(string[] assets)
        {
            this.assets = assets;
        }

        /// <summary>Null where no file is; else a bundle of the asset paths the file lists, one a line.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            return File.Exists(path) ? new AssetBundle(File.ReadAllLines(path)) : null;
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            return assets.Contains(name) ? new T { name = name } : null;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        static byte ToByte(float value) => (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);
    }

    public static class ColorUtility
    {
        /// <summary>Reads "#RRGGBB" or "#RRGGBBAA".</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Unity also reads "#RGB", "#RGBA" and colour names such as "red"; this stub accepts
            // only the two long forms.
            if (htmlString == null || !htmlString.StartsWith("#") || (htmlString.Length != 7 && htmlString.Length != 9)
                || !uint.TryParse(htmlString.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }
            if (htmlString.Length == 7)
            {
                value = value << 8 | 0xFF;
            }
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite overrideSprite;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}
