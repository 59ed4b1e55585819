// Stand-in of the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): lifecycle messages, Instantiate's deep copy, Destroy, Find and SendMessage,
// written from the game's calls. The frame loop that drives it is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

    public class Object
    {
        static int lastId;
        [NonSerialized] readonly int instanceId = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName = string.Empty;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => instanceId;

        /// <summary>
        /// The type's short name is used here, unlike Unity, whose ToString gives the type's full
        /// name with its namespace, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, null, null, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, position, rotation, null);

        /// <summary>Destroys at the end of the frame, like the engine.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            // The delay t is ignored: the object goes at the end of the current frame, unlike
            // Unity, which waits t seconds before destroying it.
            if (obj) Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any object's whole root is kept across loads here, unlike Unity, which keeps only
            // root objects or components on them and warns for any other.
            if (go != null) go.transform.root.gameObject.scene = Engine.DontDestroyScene;
        }

        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).Cast<T>().ToArray();
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfFlag = true;
        [NonSerialized] internal bool asset;
        public SceneManagement.Scene scene { get; internal set; }
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            asset = Assets.Building;
            AddComponentInternal(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            if (!asset) Engine.Register(this);
            foreach (Type t in components)
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool Live => !asset && !destroyed;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            if (Live && wasActive != activeInHierarchy) Engine.HierarchyActiveChanged(this, activeInHierarchy);
        }

        internal void AddComponentInternal(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                // The engine replaces the plain Transform when a RectTransform is added.
                var rect = new RectTransform();
                transform.CopyTo(rect);
                components[0] = rect;
                rect.gameObject = this;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            AddComponentInternal(c);
            if (Live && activeInHierarchy) Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            result.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t) Collect(child, includeInactive, result);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                received |= Messages.Invoke(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        /// <summary>Finds an active object by name, or by a path of names from an object down.</summary>
        public static GameObject Find(string name)
        {
            // Leading slashes are trimmed, so "/Name" matches an object of that name anywhere
            // here, unlike Unity, where a leading slash limits the search to root objects.
            string[] parts = name.Trim('/').Split('/');
            foreach (var go in Engine.LiveObjects())
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (parts.Length == 1) return go;
                Transform t = go.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set => SetEnabled(value);
        }

        internal virtual void SetEnabled(bool value)
        {
            if (enabledFlag == value) return;
            enabledFlag = value;
            if (this is MonoBehaviour mb && gameObject != null && gameObject.Live && gameObject.activeInHierarchy)
                Engine.EnabledChanged(mb, value);
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, enabledCalled;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // A name with no such parameterless method throws here, unlike Unity, which logs an
            // error and starts nothing.
            MethodInfo m = Messages.Find(GetType(), methodName, 0);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c.owner == this && c.root == routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
    }

    /// <summary>Builds prefabs: objects made inside Build are assets, outside every scene, with
    /// no lifecycle, until Instantiate copies them into the scene.</summary>
    public static class Assets
    {
        static int depth;
        internal static bool Building => depth > 0;

        public static T Build<T>(Func<T> make)
        {
            depth++;
            try { return make(); }
            finally { depth--; }
        }
    }

    /// <summary>Finds and calls message methods (Awake, Update, SendMessage targets) by name, as the
    /// engine does, whatever their visibility.</summary>
    static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
                if (found != null) break;
            }
            return cache[key] = found;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, 0);
            return m == null ? null : Engine.Invoke(m, mb, null);
        }

        internal static bool Invoke(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = Find(mb.GetType(), name, 1);
            if (m != null)
            {
                Engine.Invoke(m, mb, new[] { Convert(value, m.GetParameters()[0].ParameterType) });
                return true;
            }
            m = Find(mb.GetType(), name, 0);
            if (m == null) return false;
            object result = Engine.Invoke(m, mb, null);
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
            return true;
        }

        /// <summary>Passes an object argument as the type the method takes: a GameObject, its
        /// Transform or one of its components.</summary>
        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            GameObject go = value as GameObject ?? (value as Component)?.gameObject;
            if (go != null) return type == typeof(GameObject) ? go : go.GetComponent(type);
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Instantiate's copy: the whole hierarchy with its components' serialized fields,
    /// references into the copied hierarchy pointing at the copies.</summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);

            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject clone;
            Engine.BeginDefer();
            try
            {
                clone = CopyObject(source.transform, map, pairs);
                clone.name = source.name + "(Clone)";
                foreach (var (from, to) in pairs) CopyFields(from, to, map);
                Transform t = clone.transform;
                if (parent != null) t.SetParent(parent, position.HasValue);
                if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
                if (clone.Live)
                    foreach (var (_, to) in pairs)
                        if (to.gameObject.activeInHierarchy) Engine.ComponentAdded(to);
            }
            finally { Engine.EndDefer(); }
            return original is GameObject ? clone : map[original];
        }

        static GameObject CopyObject(Transform source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject src = source.gameObject;
            var go = new GameObject(src.name, source is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                layer = src.layer, tag = src.tag
            };
            go.activeSelfFlag = src.activeSelfFlag;
            source.CopyTo(go.transform);
            map[src] = go;
            map[source] = go.transform;
            foreach (Component c in src.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AddComponentInternal(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source)
                CopyObject(child, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                // Delegate fields keep the original's reference here; Unity does not serialize
                // delegates, so its copy does not take them from the original.
                case Delegate _: return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map, depth));
                    return copy;
            }
            Type type = value.GetType();
            bool copied = type.Assembly == typeof(Object).Assembly || (type.IsSerializable && type.Assembly != typeof(object).Assembly);
            // Core-library types not handled above, such as Dictionary, are not copied, so the
            // copy shares the original's instance. Unity does not serialize them and leaves the
            // copy with the value its own construction gave.
            if (type.IsValueType || depth > 10 || !copied) return value;
            object nested = type.GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(type)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, nested, map, depth + 1);
            return nested;
        }
    }
}
