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
        private string objectName;
        internal bool destroyed;
        internal bool destroyPending;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null))
            {
                return !b;
            }
            if (ReferenceEquals(b, null))
            {
                return !a;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object obj)
        {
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

        public static void DestroyImmediate(Object obj)
        {
            if (obj is Transform)
            {
                return;
            }
            Engine.DestroyNow(obj);
        }

        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.destroyed = false;
            copy.destroyPending = false;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is GameObject go)
            {
                return Instantiate(original, go.transform.position, go.transform.rotation);
            }
            if (original is Component c)
            {
                return Instantiate(original, c.transform.position, c.transform.rotation);
            }
            Object copy = original.CloneObject();
            copy.name = original.name + "(Clone)";
            return copy;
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
                return Instantiate(original);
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
            var copy = new GameObject(source.name, true);
            copy.layer = source.layer;
            copy.activeSelf = source.activeSelf;
            Transform t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source.transform] = t;
            if (parent is not null)
            {
                t.SetParent(parent, false);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component cc = c.CloneComponent();
                cc.destroyed = false;
                cc.destroyPending = false;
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
            foreach (GameObject go in Engine.scene)
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T self)
                {
                    found.Add(self);
                }
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool isScene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool scene)
        {
            this.name = name;
            isScene = scene;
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

        public bool activeInHierarchy
        {
            get
            {
                Transform p = transform.parent;
                return activeSelf && (p is null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value) => activeSelf = value;

        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();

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

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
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
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject g in child.gameObject.Hierarchy())
                {
                    yield return g;
                }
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
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Configure(string[] args)
        {
        }

        internal virtual Component CloneComponent() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        internal override Component CloneComponent()
        {
            var copy = (MonoBehaviour)base.CloneComponent();
            copy.awoken = false;
            copy.started = false;
            return copy;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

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

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform is not null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void Rotate(Vector3 axis, float angle) => rotation = rotation * Quaternion.AngleAxis(angle, axis);

        public void RotateAround(Vector3 axis, float angle) => rotation = Quaternion.AngleAxis(angle, axis) * rotation;

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f)
            {
                rotation = Quaternion.LookRotation(dir);
            }
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 InverseTransformPoint(Vector3 p) => Quaternion.Inverse(rotation) * (p - position);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir)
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

        public static void DrawWireSphere(Vector3 center, float radius)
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

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object cached))
            {
                return cached;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object loaded = null;
            if (File.Exists(file + ".json"))
            {
                loaded = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file + ".json") };
            }
            else if (File.Exists(file + ".txt"))
            {
                loaded = LoadPrefab(File.ReadAllLines(file + ".txt"));
            }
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
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith('#'))
                {
                    continue;
                }
                int colon = line.IndexOf(':');
                string[] head = (colon < 0 ? line : line.Substring(0, colon)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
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
                if (colon >= 0)
                {
                    foreach (string token in Tokenize(line.Substring(colon + 1)))
                    {
                        int open = token.IndexOf('(');
                        string typeName = open < 0 ? token : token.Substring(0, open);
                        string[] args = open < 0
                            ? Array.Empty<string>()
                            : token.Substring(open + 1).TrimEnd(')').Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        Type type = ResolveType(typeName);
                        Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                        c.Configure(args);
                    }
                }
            }
            return root;
        }

        internal static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        private static IEnumerable<string> Tokenize(string text)
        {
            int depth = 0;
            int start = -1;
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i < text.Length ? text[i] : ' ';
                if (ch == '(')
                {
                    depth++;
                }
                else if (ch == ')')
                {
                    depth--;
                }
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
            IEnumerable<Assembly> assemblies = new[] { own }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != own));
            foreach (Assembly assembly in assemblies)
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
                    types[typeName] = match;
                    return match;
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
            FlushDestroy();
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
            Physics.ClearIgnored();
            Time.time = 0;
            Time.deltaTime = 0;
            Resources.ClearCache();
        }

        private static bool Live(MonoBehaviour b)
        {
            return !b.destroyed && !b.destroyPending && !b.gameObject.destroyed && !b.gameObject.destroyPending
                && b.gameObject.activeInHierarchy;
        }

        private static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                GameObject[] all = go.Hierarchy().ToArray();
                foreach (GameObject g in all)
                {
                    foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                    {
                        Call(b, "OnDestroy");
                    }
                }
                go.transform.SetParent(null, true);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components)
                    {
                        c.destroyed = true;
                    }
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
            MethodInfo m = Find(target.GetType(), name, args.Select(a => a.GetType()).ToArray());
            m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        private static MethodInfo Find(Type type, string name, Type[] parameters)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t is not null && found is null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, parameters, null);
            }
            methods[(type, name)] = found;
            return found;
        }
    }
}
