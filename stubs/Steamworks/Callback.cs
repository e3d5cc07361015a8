// Stand-in for the Steam client API (Steamworks): Callback<T>, a standing registration for callbacks of one type posted by the client.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// While registered, the handler receives every posted callback of type
    /// <typeparamref name="T"/>, delivered from <see cref="SteamAPI.RunCallbacks"/>.
    /// </summary>
    public sealed class Callback<T>
    {
        public delegate void Handler(T value);

        static readonly List<Callback<T>> s_registered = new List<Callback<T>>();

        Handler m_handler;

        public Callback(Handler handler)
        {
            Register(handler);
        }

        public static Callback<T> Create(Handler handler)
        {
            return new Callback<T>(handler);
        }

        /// <summary>Sets the handler and makes sure this registration is listening (once).</summary>
        public void Register(Handler handler)
        {
            lock (s_registered)
            {
                m_handler = handler;
                if (!s_registered.Contains(this))
                    s_registered.Add(this);
            }
        }

        public void Unregister()
        {
            lock (s_registered)
            {
                s_registered.Remove(this);
            }
        }

        internal static void Deliver(T value)
        {
            Callback<T>[] targets;
            lock (s_registered)
            {
                targets = s_registered.ToArray();
            }
            foreach (var target in targets)
            {
                Handler handler;
                lock (s_registered)
                {
                    // A handler that unregistered another registration stops it from firing.
                    if (!s_registered.Contains(target))
                        continue;
                    handler = target.m_handler;
                }
                handler?.Invoke(value);
            }
        }
    }
}
