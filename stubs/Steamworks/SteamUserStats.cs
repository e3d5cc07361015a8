// Stand-in for the Steam client API (Steamworks): SteamUserStats, the local user's stats and achievements, kept in memory for the run; global stats are the local user's own.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Stats and achievements start empty (zero, locked) and keep whatever the game sets until
    /// the process ends. Any name is accepted. StoreStats keeps them where they are.
    /// </summary>
    public static class SteamUserStats
    {
        static readonly object s_lock = new object();
        static readonly HashSet<string> s_achieved = new HashSet<string>();
        static readonly Dictionary<string, int> s_intStats = new Dictionary<string, int>();
        static readonly Dictionary<string, float> s_floatStats = new Dictionary<string, float>();

        /// <summary>Posts <see cref="UserStatsReceived_t"/> (<c>k_EResultOK</c>, the local user) for the next pump.</summary>
        public static bool RequestCurrentStats()
        {
            CallbackDispatcher.Post(new UserStatsReceived_t
            {
                m_nGameID = SteamUtils.GetAppID().m_AppId,
                m_eResult = EResult.k_EResultOK,
                m_steamIDUser = SteamUser.GetSteamID(),
            });
            return true;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            lock (s_lock)
                achieved = name != null && s_achieved.Contains(name);
            return name != null;
        }

        public static bool SetAchievement(string name)
        {
            if (name == null) return false;
            lock (s_lock)
                s_achieved.Add(name);
            return true;
        }

        public static bool ClearAchievement(string name)
        {
            if (name == null) return false;
            lock (s_lock)
                s_achieved.Remove(name);
            return true;
        }

        public static bool GetStat(string name, out int value)
        {
            value = 0;
            if (name == null) return false;
            lock (s_lock)
                s_intStats.TryGetValue(name, out value);
            return true;
        }

        public static bool GetStat(string name, out float value)
        {
            value = 0f;
            if (name == null) return false;
            lock (s_lock)
                s_floatStats.TryGetValue(name, out value);
            return true;
        }

        public static bool SetStat(string name, int value)
        {
            if (name == null) return false;
            lock (s_lock)
                s_intStats[name] = value;
            return true;
        }

        public static bool SetStat(string name, float value)
        {
            if (name == null) return false;
            lock (s_lock)
                s_floatStats[name] = value;
            return true;
        }

        public static bool StoreStats()
        {
            return true;
        }

        /// <summary>
        /// Completes with <see cref="GlobalStatsReceived_t"/> (<c>k_EResultOK</c>) for the next pump,
        /// both as this request's result and as a posted callback. The history length is accepted
        /// and changes nothing.
        /// </summary>
        public static SteamAPICall_t RequestGlobalStats(int historyDays)
        {
            var result = new GlobalStatsReceived_t
            {
                m_eResult = EResult.k_EResultOK,
            };
            CallbackDispatcher.Post(result);
            return CallbackDispatcher.NewCall(result);
        }

        // The local user is the only player, so a global stat is the local user's own value. The
        // whole-number form answers for stats set as int, the fractional form for stats set as
        // float; any other name answers false and 0.

        public static bool GetGlobalStat(string name, out long value)
        {
            value = 0;
            if (name == null) return false;
            int stat;
            lock (s_lock)
            {
                if (!s_intStats.TryGetValue(name, out stat))
                    return false;
            }
            value = stat;
            return true;
        }

        public static bool GetGlobalStat(string name, out double value)
        {
            value = 0d;
            if (name == null) return false;
            float stat;
            lock (s_lock)
            {
                if (!s_floatStats.TryGetValue(name, out stat))
                    return false;
            }
            value = stat;
            return true;
        }
    }
}
