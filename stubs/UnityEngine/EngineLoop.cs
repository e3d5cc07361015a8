// Stand-in for the Unity engine (UnityEngine): the player loop that runs frames (Start, Update, coroutines, Invoke, LateUpdate, destruction).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Drives frames. The start program calls Run; tests call Step and Reset.
    /// One frame: advance Time and Input, Start for new behaviours, Update, Invoke, coroutines,
    /// LateUpdate, WaitForEndOfFrame coroutines, then the objects Destroy was called on are removed.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<Object> s_Objects = new List<Object>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_MessageCache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Unscaled seconds one frame takes (Time.unscaledDeltaTime); default 1/60.</summary>
        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        /// <summary>When true (default) Run sleeps so frames follow the wall clock; Step never sleeps.</summary>
        public static bool RealTimePacing { get; set; } = true;

        /// <summary>True once Application.Quit was called (cleared by Reset).</summary>
        public static bool QuitRequested { get; internal set; }

        internal static bool InEndOfFrame { get; private set; }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.Advance(FrameDeltaTime);
            Input.BeginFrame();

            RunStarts();
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled) SendLifecycle(b, "Update");
            Invokes.RunDue();
            Coroutines.RunPhase(endOfFrame: false);
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.m_Started && b.isActiveAndEnabled) SendLifecycle(b, "LateUpdate");

            InEndOfFrame = true;
            Coroutines.RunPhase(endOfFrame: true);
            InEndOfFrame = false;

            ProcessDestroys();
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void Step(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        /// <summary>Runs frames until Application.Quit is called or keepGoing (checked before each frame) returns false.
        /// On quit, OnApplicationQuit is sent to every live behaviour.</summary>
        public static void Run(Func<bool> keepGoing = null)
        {
            var clock = Stopwatch.StartNew();
            double due = 0;
            while (!QuitRequested && (keepGoing == null || keepGoing()))
            {
                Step();
                if (!RealTimePacing) continue;
                due += FrameDeltaTime;
                double wait = due - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            if (QuitRequested)
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                    if (b.IsAlive && b.m_Awoken) SendLifecycle(b, "OnApplicationQuit");
        }

        /// <summary>Forgets every object (without calling OnDisable/OnDestroy; they all compare equal to null
        /// afterwards), coroutines, invokes, time, input and the quit flag.</summary>
        public static void Reset()
        {
            foreach (Object o in s_Objects) o.m_Destroyed = true;
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Time.Reset();
            Input.Reset();
            QuitRequested = false;
            InEndOfFrame = false;
        }

        // ---- registry ----

        internal static void Register(Object o) => s_Objects.Add(o);

        internal static IEnumerable<Object> AllObjects() => s_Objects.ToArray();

        // ---- lifecycle ----

        static void RunStarts()
        {
            // Behaviours that appear during a Start get their own Start in the same frame.
            for (bool again = true; again;)
            {
                again = false;
                foreach (MonoBehaviour b in s_Behaviours.ToArray())
                {
                    if (b.m_Started || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    again = true;
                    SendLifecycle(b, "Start");
                }
            }
        }

        // The component's GameObject is active in the hierarchy: Awake (first time), then OnEnable.
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour b) || !b.IsAlive) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Behaviours.Add(b);
                SendLifecycle(b, "Awake");
            }
            if (b.enabled && b.IsAlive && b.gameObject.activeInHierarchy) SendLifecycle(b, "OnEnable");
        }

        static void Deactivate(Component c)
        {
            if (!(c is MonoBehaviour b) || !b.m_Awoken) return;
            Coroutines.StopAll(b);
            if (b.enabled) SendLifecycle(b, "OnDisable");
        }

        // Called after go (or an ancestor) changed activeSelf or parent; wasActive is activeInHierarchy before.
        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (GameObject g in new List<GameObject>(go.transform.Subtree(includeInactive: !now)))
            {
                if (now ? !g.activeInHierarchy : !Reaches(go, g)) continue;
                foreach (Component c in g.m_Components.ToArray())
                    if (now) Activate(c); else Deactivate(c);
            }
        }

        // True when every object from g up to (not including) top has activeSelf, i.e. the change at top reaches g.
        static bool Reaches(GameObject top, GameObject g)
        {
            for (Transform t = g.transform; t != null && t != top.transform; t = t.parent)
                if (!t.gameObject.m_ActiveSelf) return false;
            return true;
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o) => s_PendingDestroy.Add(o);

        static void ProcessDestroys()
        {
            while (s_PendingDestroy.Count > 0)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            s_Objects.RemoveAll(o => o.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (!o.IsAlive) return;
            if (o is GameObject go) DestroyGameObject(go);
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
            else if (o is Component c) DestroyComponent(c);
            else o.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>(go.transform.Subtree(includeInactive: true));
            if (go.activeInHierarchy)
                foreach (GameObject g in all)
                    if (Reaches(go, g))
                        foreach (Component c in g.m_Components.ToArray()) Deactivate(c);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour b && b.m_Awoken) SendLifecycle(b, "OnDestroy");
                    Forget(c);
                }
                g.m_Destroyed = true;
            }
            go.transform.DetachFromParent();
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b && b.m_Awoken)
            {
                if (b.enabled && b.gameObject.activeInHierarchy) SendLifecycle(b, "OnDisable");
                SendLifecycle(b, "OnDestroy");
            }
            c.gameObject?.m_Components.Remove(c);
            Forget(c);
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Coroutines.StopAll(b);
                Invokes.Cancel(b, null);
            }
            c.m_Destroyed = true;
        }

        // ---- messages ----

        // Finds the most derived instance method with this name (any visibility), taking no parameter,
        // or one parameter when arg is given (or a bool one, as for OnApplicationFocus).
        internal static MethodInfo FindMessage(Type type, string name, object arg)
        {
            int arity = arg == null ? 0 : 1;
            var key = (type, name, arity);
            if (s_MessageCache.TryGetValue(key, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (n == 1 && arity == 1)) { found = m; if (n == arity) break; }
                }
            }
            s_MessageCache[key] = found;
            return found;
        }

        // Calls a Unity message such as Awake or Update if the behaviour declares it; exceptions are logged.
        internal static void SendLifecycle(Behaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMessage(b.GetType(), message, arg);
            if (m != null) Call(b, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        internal static void Call(Object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
