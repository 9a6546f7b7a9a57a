// Stand-in for the Unity engine: only the members the game calls (objects, frame loop, resources).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed, destroyPending;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, null) ? !b : ReferenceEquals(b, null) ? !a : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj)
        {
            // Destroying a Transform returns silently here, whereas Unity logs an error and leaves
            // the Transform in place.
            if (!obj || obj.destroyPending || obj is Transform)
            {
                return;
            }
            obj.destroyPending = true;
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Hierarchy())
                {
                    g.destroyPending = true;
                }
            }
            Engine.pendingDestroy.Add(obj);
        }

        internal Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = copy.destroyPending = false;
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            Transform t = original ? (original as GameObject)?.transform ?? (original as Component)?.transform : null;
            return Instantiate(original, t?.position ?? default, t?.rotation ?? default);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                Object clone = original.CloneObject();
                clone.name = original.name + "(Clone)";
                return clone;
            }
            var map = new Dictionary<Component, Component>();
            GameObject copy = CloneHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            return original is Component comp ? map[comp] : copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Component, Component> map)
        {
            var copy = new GameObject(source.name, true) { layer = source.layer, activeSelf = source.activeSelf };
            Transform t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            map[source.transform] = t;
            if (parent is not null)
            {
                t.SetParent(parent, false);
            }
            foreach (Component c in source.components.Where(c => c is not Transform))
            {
                Component cc = c.CloneComponent();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                CloneHierarchy(child.gameObject, t, map);
            }
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.scene.Where(g => !g.destroyed && g.activeInHierarchy))
            {
                if (go is T self)
                {
                    found.Add(self);
                }
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool scene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (scene)
            {
                Engine.scene.Add(this);
            }
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

        /// <summary>
        /// Only the flag changes here, so no OnEnable or OnDisable message is sent, unlike Unity,
        /// which sends them when the active state of the hierarchy changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type == typeof(Transform))
            {
                throw new ArgumentException("Cannot add component of type " + type.Name);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default;
            }
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found != null)
                {
                    break;
                }
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (GameObject g in transform.children.ToArray().SelectMany(child => child.gameObject.Hierarchy()))
            {
                yield return g;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public Collider collider => GetComponent<Collider>();

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Configure(string[] args)
        {
        }

        internal virtual Component CloneComponent() => (Component)CloneObject();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this is a plain assignment in this stub, while Unity sends OnEnable or OnDisable
        /// to the behaviour when the value changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        internal override Component CloneComponent()
        {
            var copy = (MonoBehaviour)base.CloneComponent();
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + parentTransform.rotation * localPosition;
            set => localPosition = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (ReferenceEquals(parent, parentTransform))
            {
                return;
            }
            for (Transform p = parent; p is not null; p = p.parentTransform)
            {
                if (ReferenceEquals(p, this))
                {
                    throw new InvalidOperationException("Cannot parent a transform to itself or its descendant.");
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public Transform root => parentTransform is null ? this : parentTransform.root;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 axis, float angle) => rotation = rotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle, axis) * rotation;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true here, whereas in Unity it is false while the editor is not in play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go straight to standard error without a stack trace or context object, unlike
        /// Unity, which records them in its console and log file.
        /// </summary>
        public static void LogError(object message) => Console.Error.WriteLine(message);

        /// <summary>
        /// This method and the other Debug and Gizmos drawing methods below have empty bodies and
        /// draw nothing, while Unity draws the lines and spheres in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        /// <summary>
        /// Unlike Unity, which loads assets built from Resources folders, this reads files from a
        /// Resources directory beside the executable: a ".json" file becomes a TextAsset, and a
        /// ".txt" file is parsed as a prefab by LoadPrefab rather than returned as text. The result
        /// is cached by path until ClearCache, so later calls return the same object.
        /// </summary>
        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached))
            {
                return cached;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object loaded = File.Exists(file + ".json") ? new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".json") }
                : File.Exists(file + ".txt") ? LoadPrefab(File.ReadAllLines(file + ".txt")) : null;
            if (loaded is not null)
            {
                cache[path] = loaded;
            }
            return loaded;
        }

        internal static void ClearCache() => cache.Clear();

        private static GameObject LoadPrefab(string[] lines)
        {
            var nodes = new Dictionary<string, GameObject>();
            GameObject root = null;
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith('#')))
            {
                int colon = line.IndexOf(':');
                string[] head = Words(colon < 0 ? line : line.Substring(0, colon));
                string path = head[0];
                int slash = path.LastIndexOf('/');
                var go = new GameObject(path.Substring(slash + 1), false);
                if (root is null)
                {
                    root = go;
                }
                else if (slash < 0 || !nodes.TryGetValue(path.Substring(0, slash), out GameObject parent))
                {
                    throw new InvalidDataException("Prefab node without a known parent: " + path);
                }
                else
                {
                    go.transform.SetParent(parent.transform, false);
                }
                nodes[path] = go;
                if (head.Length >= 4)
                {
                    go.transform.localPosition = new Vector3(Number(head[1]), Number(head[2]), Number(head[3]));
                }
                foreach (string token in colon < 0 ? Enumerable.Empty<string>() : Tokenize(line.Substring(colon + 1)))
                {
                    int open = token.IndexOf('(');
                    Type type = ResolveType(open < 0 ? token : token.Substring(0, open));
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    c.Configure(open < 0 ? Array.Empty<string>() : Words(token.Substring(open + 1).TrimEnd(')')));
                }
            }
            return root;
        }

        private static string[] Words(string text) => text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

        internal static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static IEnumerable<string> Tokenize(string text)
        {
            int depth = 0, start = -1;
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i < text.Length ? text[i] : ' ';
                depth += ch == '(' ? 1 : ch == ')' ? -1 : 0;
                if (char.IsWhiteSpace(ch) && depth <= 0)
                {
                    if (start >= 0)
                    {
                        yield return text.Substring(start, i - start);
                    }
                    start = -1;
                }
                else if (start < 0)
                {
                    start = i;
                }
            }
        }

        private static Type ResolveType(string typeName)
        {
            if (types.TryGetValue(typeName, out Type known))
            {
                return known;
            }
            Assembly own = typeof(Component).Assembly;
            foreach (Assembly assembly in new[] { own }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != own)))
            {
                Type[] all;
                try
                {
                    all = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    all = e.Types.Where(t => t is not null).ToArray();
                }
                Type match = all.FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
                if (match is not null)
                {
                    return types[typeName] = match;
                }
            }
            throw new InvalidDataException("Unknown component type in prefab: " + typeName);
        }
    }

    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Awake runs inside the first Frame that finds the behaviour on a live active object, not
        /// at creation or instantiation as in Unity. Start follows in the same frame for enabled
        /// behaviours, and no OnEnable message is sent.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            MonoBehaviour[] behaviours = scene
                .Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>())
                .ToArray();
            foreach (MonoBehaviour b in behaviours)
            {
                if (Live(b) && !b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (Live(b) && b.awoken && b.enabled && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (Live(b) && b.started && b.enabled)
                {
                    Call(b, "Update");
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        public static void Reset()
        {
            pendingDestroy.Clear();
            foreach (GameObject go in scene.Where(g => g.transform.parent is null).ToArray())
            {
                DestroyNow(go);
            }
            scene.Clear();
            pendingDestroy.Clear();
            Physics.ignored.Clear();
            Time.time = Time.deltaTime = 0;
            Resources.ClearCache();
        }

        private static bool Live(MonoBehaviour b) => !b.destroyed && !b.destroyPending && !b.gameObject.destroyed && !b.gameObject.destroyPending
            && b.gameObject.activeInHierarchy;

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                GameObject[] all = go.Hierarchy().ToArray();
                foreach (MonoBehaviour b in all.SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()))
                {
                    // OnDestroy is sent to every MonoBehaviour in the hierarchy, including ones
                    // never awoken and ones on objects that were never active, whereas Unity sends
                    // it only to objects that have been active.
                    Call(b, "OnDestroy");
                }
                go.transform.SetParent(null, true);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    g.components.ForEach(c => c.destroyed = true);
                    scene.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    Call(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void Call(MonoBehaviour target, string name, params object[] args)
        {
            if (!methods.TryGetValue((target.GetType(), name), out MethodInfo m))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                Type[] parameters = args.Select(a => a.GetType()).ToArray();
                for (Type t = target.GetType(); t is not null && m is null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(name, flags, null, parameters, null);
                }
                methods[(target.GetType(), name)] = m;
            }
            // With DoNotWrapExceptions, an exception thrown by a message method propagates out of
            // Frame and skips the remaining behaviours and pending destroys, unlike Unity, which
            // logs the exception and carries on with the other scripts.
            m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}
