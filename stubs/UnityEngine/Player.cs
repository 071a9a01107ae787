// Stand-in for the Unity player loop: Awake/OnEnable/Start/Update/FixedUpdate, coroutines, deferred
// destruction, a main-thread SynchronizationContext for async handlers, and quitting. The stand-in
// host (or a test) drives it with Step, Run and RunUntil.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        public const double FrameSeconds = 1.0 / 60;
        public const double FixedSeconds = 1.0 / 50;

        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<Object> toDestroy = new List<Object>();
        private static readonly MainThreadContext context = new MainThreadContext();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static double fixedTime;

        public static bool IsQuitting { get; private set; }

        /// <summary>
        /// Every live object, with the components of each (disabled ones too, as in Unity), active
        /// objects only unless asked.
        /// </summary>
        internal static IEnumerable<Object> Objects(bool includeInactive)
        {
            foreach (GameObject go in gameObjects.ToList())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                yield return go;
                foreach (Component c in go.components.ToList())
                {
                    if (!c.destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        /// <summary>
        /// Calls a message such as "Update" that the script declares (private ones too); an
        /// exception is logged, as Unity does, and the loop goes on.
        /// </summary>
        internal static void Send(Behaviour target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                if (method.Invoke(target, args) is IEnumerator routine && target is MonoBehaviour mono)
                {
                    StartCoroutine(mono, routine);
                }
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException);
            }
        }

        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        /// <summary>
        /// Engine and plug-in component types (this assembly's), which any object can be given blank.
        /// </summary>
        internal static bool IsEngineComponent(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && !typeof(Transform).IsAssignableFrom(type);
        }

        /// <summary>
        /// What a scene would have set: each null serialized field gets a blank placeholder named
        /// after the field, a child of the script's object.
        /// </summary>
        internal static void FillSerializedFields(Component owner)
        {
            foreach (FieldInfo f in Fields(owner.GetType()))
            {
                if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                {
                    continue;
                }
                Type type = f.FieldType;
                if (f.GetValue(owner) is Array array)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        array.SetValue(array.GetValue(i) ?? Placeholder(owner, f.Name + "[" + i + "]", type.GetElementType()), i);
                    }
                    continue;
                }
                if (f.GetValue(owner) != null)
                {
                    continue;
                }
                object value = null;
                if (type == typeof(string))
                {
                    value = "";
                }
                else if (type.IsArray)
                {
                    value = Array.CreateInstance(type.GetElementType(), 0);
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    value = Activator.CreateInstance(type);
                }
                else
                {
                    value = Placeholder(owner, f.Name, type);
                }
                if (value != null)
                {
                    f.SetValue(owner, value);
                }
            }
        }

        /// <summary>
        /// A blank object of the type (a GameObject, or one carrying the engine component), a child of
        /// the owner's object; null for other types.
        /// </summary>
        public static object Placeholder(Component owner, string name, Type type)
        {
            if (type != typeof(GameObject) && !IsEngineComponent(type) && type != typeof(RectTransform) && type != typeof(Transform))
            {
                return null;
            }
            var go = new GameObject(name);
            go.transform.SetParent(owner.transform);
            return type == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(type) ? go.transform : (object)go.AddComponent(type);
        }

        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner, coroutine = new Coroutine() };
            r.stack.Push(routine);
            routines.Add(r);
            Resume(r, false);
            return r.coroutine;
        }

        internal static void Destroy(Object obj)
        {
            if (obj != null && !toDestroy.Contains(obj))
            {
                toDestroy.Add(obj);
            }
        }

        /// <summary>
        /// One frame: queued continuations, Start, FixedUpdate at 50 per second, Update,
        /// coroutines, end-of-frame coroutines, then the frame's destructions.
        /// </summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.mainThread = Thread.CurrentThread;
            context.RunPosted();
            Input.NextFrame();
            StartNew();
            double now = clock.Elapsed.TotalSeconds;
            if (fixedTime == 0 || now - fixedTime > 1)
            {
                fixedTime = now;
            }
            for (; fixedTime + FixedSeconds <= now; fixedTime += FixedSeconds)
            {
                foreach (MonoBehaviour b in Live().Where(b => b.started))
                {
                    Send(b, "FixedUpdate");
                }
            }
            foreach (MonoBehaviour b in Live().Where(b => b.started))
            {
                Send(b, "Update");
            }
            foreach (Routine r in routines.ToList())
            {
                Resume(r, false);
            }
            foreach (Routine r in routines.ToList())
            {
                Resume(r, true);
            }
            DestroyPending();
        }

        /// <summary>
        /// Start for every live script that has not had it yet; before a frame's updates, and before
        /// the input that the host hands in between frames, as Unity's input comes after Start.
        /// </summary>
        internal static void StartNew()
        {
            foreach (MonoBehaviour b in Live().Where(b => !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
        }

        /// <summary>
        /// Runs frames in real time, about 60 a second.
        /// </summary>
        public static void Run(double seconds)
        {
            RunUntil(() => false, seconds);
        }

        /// <summary>
        /// Runs frames until the condition holds (true) or the time is up (false).
        /// </summary>
        public static bool RunUntil(Func<bool> condition, double timeoutSeconds)
        {
            double end = clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds >= end || IsQuitting)
                {
                    return false;
                }
                double frameEnd = clock.Elapsed.TotalSeconds + FrameSeconds;
                Step();
                double rest = frameEnd - clock.Elapsed.TotalSeconds;
                if (rest > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
            return true;
        }

        /// <summary>
        /// OnApplicationQuit for every script, then the loop ends.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in Objects(true).OfType<MonoBehaviour>().ToList())
            {
                Send(b, "OnApplicationQuit");
            }
            IsQuitting = true;
        }

        /// <summary>
        /// A new scene: every object not kept with DontDestroyOnLoad goes, then the scene's
        /// content is made by the loader that the host registers.
        /// </summary>
        internal static void LoadScene(int index)
        {
            foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.keptOnLoad).ToList())
            {
                toDestroy.Add(go);
            }
            DestroyPending();
            SceneManagement.SceneManager.SceneLoader?.Invoke(index);
        }

        /// <summary>
        /// Clears the player between tests or runs: every object, routine and queued destruction.
        /// </summary>
        public static void Reset()
        {
            toDestroy.AddRange(gameObjects.Where(g => g.transform.parent == null));
            DestroyPending();
            routines.Clear();
            IsQuitting = false;
        }

        private static List<MonoBehaviour> Live()
        {
            return Objects(false).OfType<MonoBehaviour>().Where(b => b.awoken && b.enabled).ToList();
        }

        private static void Resume(Routine r, bool endOfFrame)
        {
            if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
            {
                Finish(r);
                return;
            }
            if (r.waitingFor is WaitForEndOfFrame != endOfFrame || (r.waitingFor is YieldInstruction y && y.Waiting))
            {
                return;
            }
            SynchronizationContext.SetSynchronizationContext(context);
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                    Finish(r);
                    return;
                }
                if (!more)
                {
                    r.stack.Pop();
                    continue;
                }
                r.waitingFor = top.Current;
                if (top.Current is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    r.waitingFor = null;
                    continue;
                }
                return;
            }
            Finish(r);
        }

        private static void Finish(Routine r)
        {
            routines.Remove(r);
            r.coroutine.done = true;
        }

        private static void DestroyPending()
        {
            while (toDestroy.Count > 0)
            {
                Object obj = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (obj.destroyed)
                {
                    continue;
                }
                if (obj is GameObject go)
                {
                    foreach (Transform child in go.transform.children.ToList())
                    {
                        toDestroy.Insert(0, child.gameObject);
                    }
                    if (go.activeInHierarchy)
                    {
                        go.Activate(false);
                    }
                    foreach (Component c in go.components.ToList())
                    {
                        DestroyComponent(c, false);
                    }
                    go.destroyed = true;
                    go.transform.SetParent(null);
                    gameObjects.Remove(go);
                }
                else if (obj is Component c)
                {
                    DestroyComponent(c, true);
                }
            }
        }

        private static void DestroyComponent(Component c, bool alone)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (alone && b.enabled && c.gameObject.activeInHierarchy)
                {
                    Send(b, "OnDisable");
                }
                Send(b, "OnDestroy");
            }
            c.destroyed = true;
            if (alone)
            {
                c.gameObject.components.Remove(c);
            }
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public Coroutine coroutine;
            public object waitingFor;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        }

        /// <summary>
        /// Posts from any thread run on the loop's thread at the start of the next frame, so an
        /// await in a script resumes on the player loop as in Unity.
        /// </summary>
        private class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public Thread mainThread;

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue((d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == mainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }

            public void RunPosted()
            {
                int count = posted.Count;
                for (int i = 0; i < count && posted.TryDequeue(out var item); i++)
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex);
                    }
                }
            }
        }
    }
}
