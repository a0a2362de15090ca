// Stand-in for the Unity engine, written for this project: the frame loop (Awake, OnEnable, Start,
// FixedUpdate, the touches, Update, coroutines, LateUpdate, destroys), Time, and EngineHost, the
// host-facing entry that is not part of Unity's API: the host steps frames, feeds input and names
// the scene loader. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        // The length of one frame, in unscaled seconds.
        public static float FrameLength = 0.02f;
        // Builds the scene again after SceneManager.LoadScene has cleared it.
        public static Action<Scene> SceneLoader;
        // Where each log line goes.
        public static Action<string> Log = Console.WriteLine;

        public static void Step() { Engine.Step(FrameLength); }
        public static void Run(float seconds) { for (float t = 0f; t < seconds - 1e-4f; t += FrameLength) Step(); }

        // A blank stand-in for a scene object: what it lacks is made blank when asked for.
        public static GameObject Placeholder(string name, Transform parent = null)
        {
            var go = new GameObject(name, true);
            go.placeholder = true;
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }
        // A prefab for Resources.Load: kept out of the scene; Instantiate makes scene objects of it.
        public static GameObject Prefab(string path, bool placeholder = true)
        {
            if (Resources.Registered(path) is GameObject known) return known;
            var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1), placeholder);
            go.placeholder = placeholder;
            go.asset = true;
            Resources.Register(path, go);
            return go;
        }
        // The same prefab under a second path.
        public static void Prefab(string path, GameObject prefab) { Resources.Register(path, prefab); }
        public static void KeyDown(KeyCode key) { Input.Press(key, true); }
        public static void KeyUp(KeyCode key) { Input.Press(key, false); }
        public static void Mouse(int button, bool down) { Input.PressMouse(button, down); }
        public static void Cursor(float x, float y) { Input.mousePosition = new Vector3(x, y, 0f); }
        public static void Type(string text) { Input.inputString = text; }
        public static void Scroll(float y) { Input.mouseScrollDelta = new Vector2(0f, y); }
        // Clears the world for a fresh start: every scene object, kept ones too, and what was due.
        public static void Clear() { Engine.Clear(); }
    }

    public static class Time
    {
        internal static bool inFixed;
        static float delta;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : delta; } internal set { delta = value; } }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// In Unity, Time.time read inside FixedUpdate returns fixedTime. Here only deltaTime looks
        /// at inFixed, so time always holds the frame's time.
        /// </summary>
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        /// <summary>
        /// Step advances this by the unscaled frame length instead of the wall clock, as Unity
        /// does, so WaitForSecondsRealtime counts stepped frames.
        /// </summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int waitFrame, waitFixed;
        internal bool done;
    }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        internal static int fixedSteps;

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            running.Add(co);
            Advance(co);
            return co;
        }
        public static void Stop(Coroutine co) { if (co != null) co.done = true; }
        public static void Stop(MonoBehaviour owner, IEnumerator routine) { foreach (Coroutine co in running) if (co.owner == owner && co.root == routine) co.done = true; }
        public static void StopAll(MonoBehaviour owner) { foreach (Coroutine co in running) if (ReferenceEquals(co.owner, owner)) co.done = true; }
        public static void StopAll(GameObject go) { foreach (Coroutine co in running) if (!ReferenceEquals(co.owner, null) && ReferenceEquals(co.owner.gameObject, go)) co.done = true; }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.Report(e); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.wait = y;
                co.waitFrame = Time.frameCount;
                co.waitFixed = fixedSteps;
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine co, int phase)
        {
            object y = co.wait;
            if (y is WaitForFixedUpdate) return phase == 0 && fixedSteps > co.waitFixed;
            if (y is WaitForEndOfFrame) return phase == 2;
            if (phase != 1 || Time.frameCount <= co.waitFrame) return false;
            if (y is WaitForSeconds) return Time.time >= co.resumeAt;
            if (y is Coroutine other) return other.done;
            if (y is CustomYieldInstruction c) return !c.keepWaiting;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        // phase 0: after FixedUpdate, 1: after Update, 2: at the end of the frame.
        public static void Resume(int phase)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                if (Ready(co, phase)) Advance(co);
            }
            running.RemoveAll(c => c.done);
        }
    }

    static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        internal static Scene? sceneToLoad;
        static float fixedAccumulator;

        public static bool IsEngineType(Type t) { return t.Assembly == engineAssembly; }
        public static void Register(GameObject go) { objects.Add(go); }
        public static List<GameObject> SceneObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject go in objects) if (!go.destroyed && !go.asset) list.Add(go);
            return list;
        }

        public static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static MethodInfo Message(Type type, string name, Type arg)
        {
            string key = type.FullName + "." + name;
            if (messages.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, arg == null ? Type.EmptyTypes : new[] { arg }, null);
                if (m != null) break;
            }
            messages[key] = m;
            return m;
        }
        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Message(mb.GetType(), name, arg?.GetType());
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, arg == null ? null : new[] { arg });
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (Exception e) { Report(e); }
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) yield return mb;
        }
        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed || mb.gameObject.asset || !mb.gameObject.activeInHierarchy) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }
        public static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) { behaviours.Add(mb); Awake(mb); }
        }
        // Wakes a fresh copy once all of it is made.
        public static void Awaken(GameObject root)
        {
            var all = new List<MonoBehaviour>();
            Collect(root, all);
            behaviours.AddRange(all);
            foreach (MonoBehaviour mb in all) Awake(mb);
        }
        static void Collect(GameObject go, List<MonoBehaviour> into)
        {
            into.AddRange(Behaviours(go));
            foreach (Transform child in go.transform) Collect(child.gameObject, into);
        }

        public static void ActiveChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after || go.asset) return;
            var all = new List<MonoBehaviour>();
            Collect(go, all);
            foreach (MonoBehaviour mb in all)
            {
                if (mb.destroyed) continue;
                bool now = mb.gameObject.activeInHierarchy;
                if (now && !mb.awoken) Awake(mb);
                else if (now && mb.enabled) Send(mb, "OnEnable");
                else if (!now && mb.awoken)
                {
                    if (mb.enabled) Send(mb, "OnDisable");
                    Coroutines.StopAll(mb);
                }
            }
        }
        public static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            Send(mb, mb.enabled ? "OnEnable" : "OnDisable");
        }

        public static void Clear()
        {
            foreach (GameObject go in SceneObjects()) if (go.transform.parent == null) DestroyNow(go);
            pendingDestroys.Clear();
            sceneToLoad = null;
        }

        public static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, t > 0f ? Time.time + t : -1f));
        }
        public static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (MonoBehaviour mb in Behaviours(go)) DestroyBehaviour(mb);
                foreach (Component c in go.components) c.destroyed = true;
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is MonoBehaviour mb)
            {
                DestroyBehaviour(mb);
                mb.gameObject.components.Remove(mb);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }
        static void DestroyBehaviour(MonoBehaviour mb)
        {
            if (mb.awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
            }
            Coroutines.StopAll(mb);
            mb.destroyed = true;
            behaviours.Remove(mb);
        }

        // Sends a frame message to every live behaviour, with Start first for one that has not had it.
        static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.awoken || !mb.isActiveAndEnabled) continue;
                if (!mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                    if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                }
                Send(mb, message);
            }
        }

        public static void Step(float length)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = length;
            Time.realtimeSinceStartup += length;
            Time.deltaTime = length * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;

            fixedAccumulator += Time.deltaTime;
            Time.inFixed = true;
            // Unity caps deltaTime and the catch-up of fixed steps with Time.maximumDeltaTime.
            // Here there is no cap: a frame runs as many FixedUpdate steps as the accumulator
            // holds, so a FrameLength of 1 with fixedDeltaTime 0.02 gives about 50 in one frame.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Coroutines.fixedSteps++;
                Each("FixedUpdate");
                Physics.Touches();
                Coroutines.Resume(0);
            }
            Time.inFixed = false;
            Each("Update");
            Coroutines.Resume(1);
            Each("LateUpdate");
            Coroutines.Resume(2);

            foreach (var pending in pendingDestroys.ToArray())
            {
                if (pending.Value > Time.time) continue;
                pendingDestroys.Remove(pending);
                if (pending.Key) DestroyNow(pending.Key);
            }
            if (sceneToLoad.HasValue)
            {
                Scene scene = sceneToLoad.Value;
                sceneToLoad = null;
                foreach (GameObject go in SceneObjects()) if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
                pendingDestroys.Clear();
                Time.timeSinceLevelLoad = 0f;
                if (EngineHost.SceneLoader != null) EngineHost.SceneLoader(scene);
            }
            Input.EndFrame();
        }
    }
}
