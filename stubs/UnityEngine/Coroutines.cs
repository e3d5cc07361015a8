// Stand-in for the Unity engine (UnityEngine): coroutines (Coroutine, yield instructions, AsyncOperation) and MonoBehaviour.Invoke scheduling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>Resumes the coroutine once this many seconds of game (scaled) time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>Resumes the coroutine at the end of the current frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Work that finishes later (such as a web request); yield it to wait until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;

        public bool isDone => m_IsDone;

        // May be called from another thread.
        internal void SetDone() => m_IsDone = true;
    }

    /// <summary>Yield one to wait while keepWaiting is true (checked once a frame).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>A running coroutine; yield it to wait until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;

        // What the coroutine waits for: resume at the end of frame, not before frame m_Frame,
        // not before game time m_Time, or not before m_Other has finished.
        internal bool m_EndOfFrame;
        internal int m_Frame;
        internal float m_Time;
        internal Coroutine m_Other;
        internal AsyncOperation m_Operation;

        // Set when started by method name, for StopCoroutine(string).
        internal string m_MethodName;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.m_Owner == owner) c.m_Done = true;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in s_Running)
                if (c.m_Owner == owner && c.m_Routine == routine) c.m_Done = true;
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in s_Running)
                if (ReferenceEquals(c.m_Owner, owner) && c.m_MethodName == methodName) c.m_Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running)
                if (ReferenceEquals(c.m_Owner, owner)) c.m_Done = true;
        }

        internal static void Clear() => s_Running.Clear();

        // Resumes every coroutine whose wait is over; endOfFrame selects the WaitForEndOfFrame ones.
        internal static void RunPhase(bool endOfFrame)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Done || c.m_EndOfFrame != endOfFrame || Time.frameCount < c.m_Frame) continue;
                if (c.m_Other != null && !c.m_Other.m_Done) continue;
                if (c.m_Operation != null && !c.m_Operation.isDone) continue;
                if (!endOfFrame && Time.time < c.m_Time) continue;
                Advance(c);
            }
            s_Running.RemoveAll(c => c.m_Done);
        }

        // Runs the coroutine until its next yield and records what that yield waits for.
        static void Advance(Coroutine c)
        {
            c.m_EndOfFrame = false;
            c.m_Other = null;
            c.m_Operation = null;
            c.m_Time = 0f;
            c.m_Frame = Time.frameCount + 1;
            while (!c.m_Done)
            {
                if (c.m_Owner == null) { c.m_Done = true; return; }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.m_Done = true; return; }
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count > 0) continue;
                    c.m_Done = true;
                    // Coroutines waiting for this one go on at once, in the same frame.
                    foreach (Coroutine waiter in s_Running.ToArray())
                        if (waiter.m_Other == c && !waiter.m_Done) Advance(waiter);
                    return;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        c.m_Other = other;
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.m_Operation = op;
                        return;
                    case WaitForSeconds wait:
                        c.m_Time = Time.time + wait.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.m_EndOfFrame = true;
                        if (!EngineLoop.InEndOfFrame) c.m_Frame = Time.frameCount;
                        return;
                    default:
                        return; // null or anything else: next frame
                }
            }
        }
    }

    internal static class Invokes
    {
        sealed class Pending
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        static readonly List<Pending> s_Pending = new List<Pending>();

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_Pending.Add(new Pending { Owner = owner, Method = method, Time = UnityEngine.Time.time + delay, Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (Pending p in s_Pending)
                if (ReferenceEquals(p.Owner, owner) && (method == null || p.Method == method)) p.Cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (Pending p in s_Pending)
                if (!p.Cancelled && ReferenceEquals(p.Owner, owner) && (method == null || p.Method == method)) return true;
            return false;
        }

        internal static void Clear() => s_Pending.Clear();

        // Calls every invoke whose time has come (by name, any visibility, no parameters).
        internal static void RunDue()
        {
            float now = UnityEngine.Time.time;
            foreach (Pending p in s_Pending.ToArray())
            {
                if (p.Cancelled || now < p.Time) continue;
                if (p.Owner == null) { p.Cancelled = true; continue; }
                if (p.Repeat > 0f) p.Time += p.Repeat; else p.Cancelled = true;
                MethodInfo m = EngineLoop.FindMessage(p.Owner.GetType(), p.Method, null);
                if (m == null) Debug.LogError("Trying to Invoke method: " + p.Owner.GetType().Name + "." + p.Method + " couldn't be called.");
                else EngineLoop.Call(p.Owner, m, null);
            }
            s_Pending.RemoveAll(p => p.Cancelled);
        }
    }
}
