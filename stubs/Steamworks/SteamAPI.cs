// Stand-in for the Steam client API (Steamworks): SteamAPI start-up/shut-down and the callback pump that delivers request results and posted callbacks.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// The Steam client is treated as always running with one local user. Nothing is delivered
    /// to game code except from <see cref="RunCallbacks"/>.
    /// </summary>
    public static class SteamAPI
    {
        static bool s_initialized;

        public static bool Init()
        {
            s_initialized = true;
            return true;
        }

        public static bool IsSteamRunning()
        {
            return true;
        }

        /// <summary>
        /// Delivers everything that was queued before this call: first posted callbacks to their
        /// <see cref="Callback{T}"/> registrations, then request results to the
        /// <see cref="CallResult{T}"/> set to each request's handle. Anything queued while
        /// handlers run waits for the next call.
        /// </summary>
        public static void RunCallbacks()
        {
            CallbackDispatcher.RunOnce();
        }

        /// <summary>
        /// Drops queued callbacks and pending request results. Stats and achievements stay as they
        /// are for the rest of the run.
        /// </summary>
        public static void Shutdown()
        {
            s_initialized = false;
            CallbackDispatcher.Clear();
        }

        internal static bool IsInitialized => s_initialized;
    }

    /// <summary>
    /// Queue behind <see cref="SteamAPI.RunCallbacks"/>. Request methods call
    /// <see cref="NewCall{T}"/> with the result the request will complete with; services that
    /// report an event call <see cref="Post{T}"/>.
    /// </summary>
    internal static class CallbackDispatcher
    {
        static readonly object s_lock = new object();
        static readonly List<Action> s_posted = new List<Action>();
        static readonly List<Action> s_completed = new List<Action>();
        static ulong s_lastCall;

        /// <summary>Starts a request that completes with <paramref name="result"/> on the next pump.</summary>
        internal static SteamAPICall_t NewCall<T>(T result)
        {
            lock (s_lock)
            {
                var handle = new SteamAPICall_t(++s_lastCall);
                s_completed.Add(() => CallResult<T>.Deliver(handle, result));
                return handle;
            }
        }

        /// <summary>Queues a callback for every <see cref="Callback{T}"/> registered when the pump runs.</summary>
        internal static void Post<T>(T value)
        {
            lock (s_lock)
            {
                s_posted.Add(() => Callback<T>.Deliver(value));
            }
        }

        internal static void RunOnce()
        {
            Action[] posted, completed;
            lock (s_lock)
            {
                posted = s_posted.ToArray();
                completed = s_completed.ToArray();
                s_posted.Clear();
                s_completed.Clear();
            }
            foreach (var deliver in posted) deliver();
            foreach (var deliver in completed) deliver();
        }

        internal static void Clear()
        {
            lock (s_lock)
            {
                s_posted.Clear();
                s_completed.Clear();
            }
        }
    }
}
