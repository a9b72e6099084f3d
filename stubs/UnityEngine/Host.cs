// Stand-in for the Unity player's frame loop (Unity engine): the host runs frames, messages, coroutines and scene builders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Seconds of game time each frame advances.</summary>
        public static float FrameStep = 1f / 30f;
        /// <summary>Folder that holds the PlayerPrefs file.</summary>
        public static string PlayerPrefsFolder = System.IO.Path.GetTempPath();
        /// <summary>Folder that Resources.Load reads text assets from.</summary>
        public static string ResourcesFolder;
        public static bool QuitRequested { get; internal set; }

        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

        /// <summary>
        /// Makes Resources.Load give this inactive object for the path; it is kept across scene loads
        /// and its copies start active, as a prefab's do.
        /// </summary>
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            if (Prefab(path) != null) Object.Destroy(prefabs[path]);
            prefab.dontDestroyOnLoad = true;
            prefabs[path] = prefab;
        }

        internal static GameObject Prefab(string path) { return prefabs.TryGetValue(path, out GameObject prefab) ? prefab : null; }

        internal static bool IsPrefab(GameObject go) { return prefabs.ContainsValue(go); }

        internal static bool BuildScene(string name)
        {
            if (!sceneBuilders.TryGetValue(name, out Action builder)) return false;
            builder();
            return true;
        }

        /// <summary>Destroys every object and coroutine and resets time, for a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) go.DestroyNow();
            objects.Clear();
            prefabs.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            QuitRequested = false;
            Time.Reset();
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed).ToArray(); }
        internal static IEnumerable<GameObject> RootObjects() { return LiveObjects().Where(g => g.transform.parent == null).ToArray(); }

        internal static void ScheduleDestroy(Object obj, float at) { pendingDestroy.Add(new KeyValuePair<Object, float>(obj, at)); }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, then the destroys that are due.</summary>
        public static void RunFrame()
        {
            Time.Advance(FrameStep);
            Behaviour[] behaviours = objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
            foreach (Behaviour b in behaviours)
            {
                if (!b.started && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            // FixedUpdate and OnGUI are never called in these frames, while Unity's player loop
            // calls both.
            foreach (Behaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (Behaviour b in behaviours)
                if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            var due = pendingDestroy.Where(p => p.Value <= Time.time).ToList();
            pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) p.Key.DestroyNow();
        }

        /// <summary>The app goes to the background or comes back: OnApplicationPause reaches every behaviour of the active objects.</summary>
        public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused); }

        internal static void SendToAll(string message, object arg = null)
        {
            foreach (MonoBehaviour b in LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed) Call(b, message, arg, arg != null);
        }

        /// <summary>Runs frames until the condition holds or maxFrames have run; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame();
                System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner && !c.done && match(c)) { c.done = true; break; }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == (object)owner) c.done = true;
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
            methods[key] = found;
            return found;
        }

        /// <summary>Calls a message method by name (private ones included); an exception it throws is logged.</summary>
        internal static bool Call(object target, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = withArg ? FindMethod(target.GetType(), name, 1) : null;
            object[] args = null;
            if (m != null && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))) args = new[] { arg };
            else m = FindMethod(target.GetType(), name, 0);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && name == "Start") StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static object CallReturning(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? FindMethod(target.GetType(), name, 0);
            if (m == null) return null;
            return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        object waitingOn;
        int yieldFrame;
        float yieldTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }

        bool Ready()
        {
            switch (waitingOn)
            {
                case null: return Time.frameCount > yieldFrame;
                case WaitForSeconds w: return Time.frameCount > yieldFrame && Time.time >= yieldTime + w.seconds;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation a: return a.isDone;
                default: return Time.frameCount > yieldFrame;
            }
        }

        internal void Step()
        {
            if (done) return;
            if (owner == null || !owner.gameObject.activeInHierarchy) { done = true; return; }
            if (!Ready()) return;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            object current = routine.Current;
            yieldFrame = Time.frameCount;
            yieldTime = Time.time;
            waitingOn = current is IEnumerator nested && !(current is CustomYieldInstruction) ? Host.StartCoroutine(owner, nested, null) : current;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone starts true here, so an operation counts as finished when it is made, while in
        /// Unity it becomes true only when its work completes.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }
}
