// Stand-in of the Unity engine's player loop: frames, Time, Input, coroutines and the scene
// manager, in the engine's order. The host (the start, the tests) drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Time.time here stays at the frame's time during FixedUpdate, unlike Unity, where inside
        /// FixedUpdate it returns Time.fixedTime.
        /// </summary>
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        internal static bool inFixedStep;
        static float frameDelta;

        /// <summary>Inside FixedUpdate this is the fixed step, as in the engine.</summary>
        public static float deltaTime { get => inFixedStep ? fixedDeltaTime : frameDelta; internal set => frameDelta = value; }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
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
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeTime;
        internal int yieldFrame;
        internal bool done;
    }

    /// <summary>The host's side of the engine: it runs frames of 1/60 s, presses keys and resets
    /// the world between tests.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        /// <summary>Behaviours waiting to wake, one list per scene load or Instantiate in progress:
        /// each wakes its own objects when it ends, as the engine does.</summary>
        static readonly Stack<List<MonoBehaviour>> deferred = new Stack<List<MonoBehaviour>>();
        static float fixedAccumulator;
        internal static Scene DontDestroyScene = new Scene("DontDestroyOnLoad");

        /// <summary>Runs a frame: FixedUpdate steps, Update, coroutines, LateUpdate, end of frame,
        /// destroys and scene loads.</summary>
        public static void Frame()
        {
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.pressed.Clear();
            Input.pressed.UnionWith(Input.next);
            Input.next.Clear();

            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    CallAll("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                    Resume(c => c.waitingFor is WaitForFixedUpdate);
                }
                finally { Time.inFixedStep = false; }
                RunStarts();
            }
            CallAll("Update");
            Resume(c => c.yieldFrame < Time.frameCount && (c.waitingFor == null
                || (c.waitingFor is WaitForSeconds && Time.time >= c.resumeTime)
                || (c.waitingFor is AsyncOperation op && op.isDone)
                || (c.waitingFor is CustomYieldInstruction ci && !ci.keepWaiting)
                || (c.waitingFor is Coroutine other && other.done)));
            CallAll("LateUpdate");
            Resume(c => c.waitingFor is WaitForEndOfFrame);
            FlushDestroys();
            SceneManager.LoadPending();
            Time.frameCount++;
        }

        /// <summary>Lets time pass: as many frames as fit in the seconds given.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime)); i++) Frame();
        }

        /// <summary>Presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.next.Add(key);

        /// <summary>Destroys every object, scenes included, and starts time again: a fresh world.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList()) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            deferred.Clear();
            Exceptions.Clear();
            SceneManager.ResetScenes();
            Time.time = Time.unscaledTime = 0f;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            fixedAccumulator = 0f;
        }

        /// <summary>Exceptions thrown by scripts so far: like the engine, the frame logs each and
        /// goes on.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        static void Log(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogError(e);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Log(e.InnerException);
                return null;
            }
        }

        internal static IEnumerable<GameObject> LiveObjects() => objects.Where(o => !o.destroyed).ToList();

        /// <summary>Every object of the loaded scenes, inactive ones included.</summary>
        public static IEnumerable<GameObject> Objects => LiveObjects();

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        internal static void Register(GameObject go)
        {
            go.scene = SceneManager.loadingScene ?? SceneManager.GetActiveScene();
            objects.Add(go);
        }

        internal static void BeginDefer() => deferred.Push(new List<MonoBehaviour>());

        internal static void EndDefer()
        {
            foreach (MonoBehaviour mb in deferred.Pop()) Activate(mb);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!behaviours.Contains(mb)) behaviours.Add(mb);
            if (deferred.Count > 0) deferred.Peek().Add(mb);
            else Activate(mb);
        }

        /// <summary>Awake once, then OnEnable when enabled, for a behaviour whose object is active.</summary>
        static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledCalled && mb.gameObject.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Messages.Call(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            StopCoroutines(c => c.owner == mb);
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            var list = go.GetComponentsInChildren<MonoBehaviour>(true)
                .Where(mb => mb.gameObject.activeInHierarchy == active).ToList();
            BeginDefer();
            try
            {
                foreach (MonoBehaviour mb in list)
                    if (active) Wake(mb);
                    else Deactivate(mb);
            }
            finally { EndDefer(); }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!mb.awoken) return;
            if (enabled) Activate(mb);
            else if (mb.enabledCalled)
            {
                mb.enabledCalled = false;
                Messages.Call(mb, "OnDisable");
            }
        }

        static bool Running(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy;

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !Running(mb)) continue;
                mb.started = true;
                if (Messages.Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Running(mb)) Messages.Call(mb, message);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines.Where(match).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && ready(c)) Step(c);
        }

        /// <summary>Runs a coroutine to its next yield and records what it waits for.</summary>
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Log(e);
                    StopCoroutines(other => other == c);
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                        coroutines.Remove(c);
                    }
                    continue;
                }
                if (c.done) return;
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingFor = current;
                c.yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait) c.resumeTime = Time.time + wait.seconds;
                return;
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void FlushDestroys()
        {
            foreach (Object obj in pendingDestroy.ToList())
            {
                pendingDestroy.Remove(obj);
                if (obj) DestroyNow(obj);
            }
        }

        /// <summary>Like the engine, deactivates the whole hierarchy (OnDisable on every behaviour
        /// in it) before anything in it is destroyed.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>()) Deactivate(mb);
                DestroyHierarchy(go);
            }
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyHierarchy(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyHierarchy(child.gameObject);
            foreach (Component c in go.components.ToArray()) DestroyComponent(c);
            go.destroyed = true;
            go.transform.parent?.children.Remove(go.transform);
            objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy) Deactivate(mb);
                if (mb.awoken) Messages.Call(mb, "OnDestroy");
                behaviours.Remove(mb);
                StopCoroutines(co => co.owner == mb);
            }
            c.destroyed = true;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>The calls a scene or prefab file holds: a method of a behaviour by name, with an
    /// object argument. Kept as data, Instantiate copies them and points an argument inside the
    /// copied hierarchy at its copy.</summary>
    public abstract class UnityEventBase
    {
        class PersistentCall
        {
            public MonoBehaviour target;
            public string methodName;
            public Object argument;
        }

        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>The host's side: a call as the scene file keeps it.</summary>
        public void AddPersistentCall(MonoBehaviour target, string methodName, Object argument = null) =>
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });

        protected void InvokePersistentCalls(object dynamicArgument)
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
                if (call.target) Messages.Invoke(call.target, call.methodName, call.argument ?? dynamicArgument);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke()
        {
            InvokePersistentCalls(null);
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    /// <summary>
    /// UnityEvent&lt;T0&gt; in this stub has no AddListener or RemoveListener, so only persistent
    /// calls run on Invoke, unlike Unity's, which also takes runtime listeners.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokePersistentCalls(arg0);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Scene is a class in this stub, so == compares references, and GetActiveScene with no active
    /// scene gives a new object on each call; Unity's Scene is a struct that == compares by its
    /// handle.
    /// </summary>
    public class Scene
    {
        public string name { get; }
        internal Scene(string name)
        {
            this.name = name;
        }
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
        static readonly List<(int index, LoadSceneMode mode)> pending = new List<(int, LoadSceneMode)>();
        static Scene activeScene;
        internal static Scene loadingScene;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>The host registers each scene with the method that builds its objects, in
        /// build index order.</summary>
        public static void RegisterScene(string name, Action build) => registered.Add((name, build));

        public static Scene GetActiveScene() => activeScene ?? new Scene(string.Empty);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) =>
            pending.Add((sceneBuildIndex, mode));

        /// <summary>
        /// A name not registered gives index -1 here, which throws out of Engine.Frame when the
        /// load runs at the end of the frame; Unity instead logs an error and loads nothing.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            LoadScene(registered.FindIndex(s => s.name == sceneName), mode);

        internal static void ResetScenes()
        {
            registered.Clear();
            pending.Clear();
            activeScene = null;
            sceneLoaded = null;
        }

        /// <summary>Loads the scenes asked for this frame: Single first destroys every object not
        /// kept with DontDestroyOnLoad; the new scene's objects wake once all are built.</summary>
        internal static void LoadPending()
        {
            while (pending.Count > 0)
            {
                var (index, mode) = pending[0];
                pending.RemoveAt(0);
                var (name, build) = registered[index];
                var scene = new Scene(name);
                if (mode == LoadSceneMode.Single)
                {
                    foreach (GameObject go in Engine.LiveObjects())
                        if (go.transform.parent == null && go.scene != Engine.DontDestroyScene) Engine.DestroyNow(go);
                    activeScene = scene;
                }
                loadingScene = scene;
                Engine.BeginDefer();
                try { build(); }
                finally
                {
                    Engine.EndDefer();
                    loadingScene = null;
                }
                sceneLoaded?.Invoke(scene, mode);
            }
        }
    }
}
