// Stand-in for the Steam client API (Steamworks): CallResult<T>, the one-shot listener for the result of a request identified by a SteamAPICall_t.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Listens for the result of one request. <see cref="Set"/> ties it to a request handle; the
    /// handler runs once, from <see cref="SteamAPI.RunCallbacks"/>, after which the listener is
    /// no longer active.
    /// </summary>
    public sealed class CallResult<T>
    {
        public delegate void Handler(T result, bool ioFailure);

        static readonly List<CallResult<T>> s_active = new List<CallResult<T>>();

        Handler m_handler;
        SteamAPICall_t m_call;

        public CallResult(Handler handler = null)
        {
            m_handler = handler;
        }

        public static CallResult<T> Create(Handler handler = null)
        {
            return new CallResult<T>(handler);
        }

        /// <summary>
        /// Waits for <paramref name="call"/>, dropping any request this listener was waiting for.
        /// A non-null <paramref name="handler"/> replaces the one given at creation.
        /// </summary>
        public void Set(SteamAPICall_t call, Handler handler = null)
        {
            if (handler != null)
                m_handler = handler;
            Cancel();
            if (call == SteamAPICall_t.Invalid)
                return;
            lock (s_active)
            {
                m_call = call;
                s_active.Add(this);
            }
        }

        public bool IsActive()
        {
            return m_call != SteamAPICall_t.Invalid;
        }

        public void Cancel()
        {
            lock (s_active)
            {
                m_call = SteamAPICall_t.Invalid;
                s_active.Remove(this);
            }
        }

        /// <summary>Hands a finished request's result to whichever listener waits for it.</summary>
        internal static void Deliver(SteamAPICall_t call, T result)
        {
            CallResult<T> target = null;
            lock (s_active)
            {
                foreach (var listener in s_active)
                {
                    if (listener.m_call == call)
                    {
                        target = listener;
                        break;
                    }
                }
                if (target == null)
                    return;
                target.m_call = SteamAPICall_t.Invalid;
                s_active.Remove(target);
            }
            target.m_handler?.Invoke(result, false);
        }
    }
}
