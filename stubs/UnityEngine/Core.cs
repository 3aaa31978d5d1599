// Stand-in for the Unity engine's object model (UnityEngine): game objects, components, the transform
// hierarchy and the messages the engine sends. Not the engine: no physics, rendering or audio.
// Engine is the host's side: it steps frames and runs the gizmo pass.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;

        public virtual string name { get => m_name; set => m_name = value; }

        /// <summary>Clones the object with its children and components; references inside the clone point at the clone.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, null, map);
            clone.name = original.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (Object copy in map.Values)
            {
                for (Type t = copy.GetType(); copy is Component && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Only fields that hold an object directly are remapped to the clone;
                        // references inside arrays or lists keep pointing at the original, whereas
                        // Unity remaps those too.
                        if (f.GetValue(copy) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(copy, mapped);
                    }
                }
            }
            if (clone.activeInHierarchy) Engine.Activate(clone, true);
            return clone;
        }

        private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer };
            copy.activeSelf = original.activeSelf;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components)
            {
                if (c is Transform) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and shares any list or array with the original; Unity's Instantiate copies only
                // serialized fields and leaves the rest as a newly created component would have
                // them.
                Component cc = (Component)c.MemberwiseClone();
                cc.gameObject = copy;
                if (cc is MonoBehaviour mb) mb.awoken = mb.started = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in original.transform) Copy(child.gameObject, copy.transform, map);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Activator.CreateInstance(transformType);
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type t in components)
            {
                if (t != transformType) AddComponent(t);
            }
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Engine.Activate(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the components a [RequireComponent] asks for first; Awake and OnEnable follow at once on an active object.</summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t) return t;
            }
            return default(T);
        }

        /// <summary>Calls the named message on every behaviour of this object, as the engine does for physics events.</summary>
        public void SendMessage(string methodName, object value)
        {
            // A method name that no behaviour declares is silently skipped here; Unity's
            // SendMessage logs an error in that case, because by default it requires a receiver.
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) Engine.Send(mb, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Walks up whether or not the objects are active; Unity's default form returns components
        /// from active objects only.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components)
            {
                if (c is T tc) found.Add(tc);
            }
            foreach (Transform child in t) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && gameObject.activeInHierarchy) Engine.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => m_parent;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
        }

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        /// <summary>True for this transform itself and for anything below the given one.</summary>
        public bool IsChildOf(Transform t)
        {
            for (Transform c = this; c != null; c = c.m_parent)
            {
                if (c == t) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }

    /// <summary>The host's side of the stand-in engine: the scene's objects, the frame loop and the gizmo pass.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        public static IReadOnlyList<GameObject> Objects => objects;

        /// <summary>Empties the scene and the engine's clocks and records.</summary>
        public static void Reset()
        {
            objects.Clear();
            Time.time = Time.deltaTime = 0f;
            Application.isPlaying = false;
            Gizmos.Drawn.Clear();
            AudioSource.PlayedAtPoint.Clear();
        }

        /// <summary>One frame: Start where due, then FixedUpdate, Update and LateUpdate on every enabled behaviour of every active object.</summary>
        public static void Step(float deltaTime)
        {
            Application.isPlaying = true;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> live = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour mb) live.Add(mb);
                }
            }
            foreach (MonoBehaviour mb in live)
            {
                if (mb.started || !Runs(mb)) continue;
                mb.started = true;
                Send(mb, "Start");
            }
            // Each behaviour gets exactly one FixedUpdate per Step; Unity runs FixedUpdate on its
            // own fixed timestep, so a frame there can have none or several.
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour mb in live)
                {
                    if (mb.started && Runs(mb)) Send(mb, message);
                }
            }
        }

        /// <summary>Sends OnDrawGizmos to every behaviour of every active object, as the editor does.</summary>
        public static void DrawGizmos()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb) Send(mb, "OnDrawGizmos");
                }
            }
        }

        private static bool Runs(MonoBehaviour mb) => mb.enabled && mb.gameObject.activeInHierarchy;

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled) Send(mb, "OnEnable");
        }

        internal static void Activate(GameObject go, bool on)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (on) Wake(c);
                else if (c is MonoBehaviour mb && mb.awoken && mb.enabled) Send(mb, "OnDisable");
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject, on);
            }
        }

        /// <summary>Calls the message declared nearest the most derived type, private and hidden ones included.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            (Type, string) key = (mb.GetType(), message);
            if (!Messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = mb.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                Messages[key] = method;
            }
            method?.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// The context is ignored; Unity uses it to link the message to that object in the console.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + message);
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();

        /// <summary>
        /// The upper bound is never returned here, since NextDouble stays below 1; Unity's float
        /// Range includes max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
        public static int Range(int min, int max) => max > min ? Source.Next(min, max) : min;
    }

    public static class LayerMask
    {
        /// <summary>
        /// Knows only these two names and gives -1 for any other; Unity reads layer names from the
        /// project's settings.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : layerName == "NoCol" ? 26 : -1;
    }

    /// <summary>Keeps each draw call (what was asked, at which point, in which colour); nothing is rendered.</summary>
    public static class Gizmos
    {
        public static readonly List<(string Shape, Vector3 At, Color Color)> Drawn = new List<(string, Vector3, Color)>();

        public static Color color { get; set; } = Color.white;

        /// <summary>
        /// The radius and the line's end point are not kept.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius) => Drawn.Add(("Sphere", center, color));
        public static void DrawWireSphere(Vector3 center, float radius) => Drawn.Add(("WireSphere", center, color));
        public static void DrawLine(Vector3 from, Vector3 to) => Drawn.Add(("Line", from, color));
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }
}
