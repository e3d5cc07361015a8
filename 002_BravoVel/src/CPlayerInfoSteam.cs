/*
 * Mirrors a Steam user for the game's player-info interface and, for the local player only, keeps
 * a PlayerPrefs copy of Steam stats and achievements. Every write goes to Steam and, through
 * KeepInt, KeepFloat or KeepName, into PlayerPrefs under a key prefix plus the stat name. The name
 * is also added to a newline-separated list, so the kept stats can be listed later. The
 * constructor restores the kept copy into Steam, registers the callbacks and then requests current
 * stats; OnUserStatsReceived reloads PlayerStats when they arrive. Save sweeps the stat families
 * the game uses, so values held only in Steam also reach the copy. For any other user, reads give
 * 0 or false and writes are ignored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Steamworks;
using UnityEngine;

/// <summary>
/// A Steam user: the local player, a friend or a lobby member. The local player's progress lives
/// in Steam's user stats and achievements. So that it is kept between runs, a copy is held in
/// PlayerPrefs: every value written through this class, and at each Save every stat of the
/// families the game uses (PlayerStats fields, unlocks, completions, scenarios, achievements). On
/// start the copy fills in whatever Steam does not have. Other players' stats are not readable
/// and answer 0.
/// </summary>
public class CPlayerInfoSteam : IPlayerInfo
{
    /// <summary>
    /// Key prefix for a kept int value: the full key is this prefix followed by the stat name.
    /// Floats use their own prefix on the next line, so an int and a float stat with the same name
    /// never share a key.
    /// </summary>
    private const string PREFS_INT = "SteamStat_I_";
    private const string PREFS_FLOAT = "SteamStat_F_";
    /// <summary>
    /// Key of the newline-separated list of stat names that have a kept int value. RestoreKeptStats
    /// and ClearAllSteamStats walk this list, so a value whose name is missing from it is never
    /// restored or reset.
    /// </summary>
    private const string PREFS_INT_NAMES = "SteamStatNames_I";
    private const string PREFS_FLOAT_NAMES = "SteamStatNames_F";
    /// <summary>
    /// List of achievement names only, with no values: being listed means achieved.
    /// </summary>
    private const string PREFS_ACHIEVEMENTS = "SteamAchievements";

    public CSteamID steamID { get; private set; }
    public bool isLocal { get; private set; }

    /// <summary>
    /// Both avatars are created lazily by their getters and then reused.
    /// </summary>
    private Texture2D smallAvatar;
    private Texture2D bigAvatar;

    private Callback<UserStatsReceived_t> userStatsReceived;
    private Callback<GlobalStatsReceived_t> globalStatsReceived;
    /// <summary>
    /// Set only by a successful OnGlobalStatsReceived and cleared by RequestGlobalStats. The global
    /// getters answer 0 while it is false.
    /// </summary>
    private bool globalStatsLoaded;

    public CPlayerInfoSteam(CSteamID steamID)
    {
        this.steamID = steamID;
        // Everything below depends on isLocal: only the local user reads or writes stats and
        // registers callbacks.
        isLocal = steamID == SteamUser.GetSteamID();
        name = isLocal ? SteamFriends.GetPersonaName() : SteamFriends.GetFriendPersonaName(steamID);
        if (isLocal)
        {
            // RestoreKeptStats runs before the callbacks are registered and before
            // RequestCurrentStats. It only fills stats whose Steam read fails or gives 0, so
            // non-zero Steam values are left alone.
            RestoreKeptStats();
            userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            globalStatsReceived = Callback<GlobalStatsReceived_t>.Create(OnGlobalStatsReceived);
            RefreshPlayerStats();
            SteamUserStats.RequestCurrentStats();
        }
    }

    public override string PlayerID
    {
        // The 64-bit Steam ID written in decimal.
        get { return steamID.m_SteamID.ToString(); }
    }

    public bool isOnline
    {
        // The local player always counts as online. Anyone else counts as online in every persona
        // state except offline, so away or busy still count.
        get { return isLocal || SteamFriends.GetFriendPersonaState(steamID) != EPersonaState.k_EPersonaStateOffline; }
    }

    /// <summary>Plain placeholder pictures: no avatar images are drawn.</summary>
    public override Texture2D avatar
    {
        // A blank 32 by 32 texture, made on first use and reused after that.
        get { return smallAvatar ?? (smallAvatar = new Texture2D(32, 32)); }
    }

    public override Texture2D largeAvatar
    {
        // Same pattern as avatar, at 184 by 184.
        get { return bigAvatar ?? (bigAvatar = new Texture2D(184, 184)); }
    }

    #region Stats
    public override int GetIntStat(string statName)
    {
        // The value starts at 0, so a non-local player gets 0. For the local player, the value is
        // whatever GetStat left in its out parameter, because its success flag is not checked.
        int value = 0;
        if (isLocal)
        {
            SteamUserStats.GetStat(statName, out value);
        }
        return value;
    }

    public override float GetFloatStat(string statName)
    {
        float value = 0f;
        if (isLocal)
        {
            SteamUserStats.GetStat(statName, out value);
        }
        return value;
    }

    public override void SetIntStat(string statName, int value)
    {
        if (isLocal)
        {
            // The value goes to Steam and to the kept copy. KeepInt runs whatever SetStat returns.
            SteamUserStats.SetStat(statName, value);
            KeepInt(statName, value);
        }
    }

    public override void SetFloatStat(string statName, float value)
    {
        if (isLocal)
        {
            SteamUserStats.SetStat(statName, value);
            KeepFloat(statName, value);
        }
    }

    public override bool GetAchievement(EAchievement achievement)
    {
        bool achieved;
        // True only for the local player, and only when the read succeeds and the achievement is
        // set.
        return isLocal && SteamUserStats.GetAchievement(achievement.ToString(), out achieved) && achieved;
    }

    public override void SetAchievement(EAchievement achievement)
    {
        if (isLocal)
        {
            SteamUserStats.SetAchievement(achievement.ToString());
            // Listing the name lets RestoreKeptStats set the achievement again in a later run.
            KeepName(PREFS_ACHIEVEMENTS, achievement.ToString());
        }
    }

    /// <summary>The local player's figures come from Steam; anyone else's start at the defaults.</summary>
    public override void RefreshPlayerStats()
    {
        // A fresh PlayerStats replaces the old one instead of being filled in place, so a
        // non-local player always shows the defaults.
        PlayerStats stats = new PlayerStats();
        if (isLocal)
        {
            stats.Load();
        }
        playerStats = stats;
    }

    public override void StorePlayerStats()
    {
        if (isLocal)
        {
            // Store runs before Save, so Save's read-back from Steam sees what Store has just set.
            playerStats.Store();
        }
        Save();
    }

    /// <summary>Stores the stats with Steam and brings the kept copy up to date.</summary>
    public override void Save()
    {
        if (!isLocal)
        {
            return;
        }
        // The sweep uses reflection over PlayerStats' public fields, and each field name doubles
        // as its Steam stat name. Only int and long fields are kept; fields of any other type are
        // skipped. A stat that reads 0 is not kept, so an older kept value under that name is left
        // unchanged.
        foreach (FieldInfo field in typeof(PlayerStats).GetFields())
        {
            // PlayerStats keeps whole numbers as int stats and its long totals as float stats.
            if (field.FieldType == typeof(int))
            {
                KeepIntFromSteam(field.Name);
            }
            else if (field.FieldType == typeof(long))
            {
                float value;
                if (SteamUserStats.GetStat(field.Name, out value) && value != 0f)
                {
                    KeepFloat(field.Name, value);
                }
            }
        }
        // Every enum member gets four stat names, each made of a prefix and the member's name.
        // Renaming a member therefore changes the Steam stat it maps to.
        foreach (Disease.EDiseaseType type in Enum.GetValues(typeof(Disease.EDiseaseType)))
        {
            KeepIntFromSteam(UNLOCK_PREFIX + type);
            KeepIntFromSteam(UNLOCK_MP_PREFIX + type);
            KeepIntFromSteam(UNLOCK_MP_COOP_PREFIX + type);
            KeepIntFromSteam(COMPLETE_PREFIX + type);
        }
        foreach (Disease.ECureScenario scenario in Enum.GetValues(typeof(Disease.ECureScenario)))
        {
            KeepIntFromSteam(CURE_COMPLETE_PREFIX + scenario);
        }
        foreach (Disease.ECheatType cheat in Enum.GetValues(typeof(Disease.ECheatType)))
        {
            KeepIntFromSteam(CHEAT_UNLOCK_PREFIX + cheat);
            KeepIntFromSteam(CHEAT_COMPLETE_PREFIX + cheat);
        }
        foreach (ScenarioInformation info in CGameManager.OfficialScenarios)
        {
            KeepIntFromSteam(SCENARIO_UNLOCK_PREFIX + info.id);
            KeepIntFromSteam(SCENARIO_COMPLETE_PREFIX + info.id);
            // One stars stat per difficulty index from 0 to SCENARIO_DIFFICULTIES - 1, named
            // prefix, scenario id, an underscore and the index.
            for (int i = 0; i < SCENARIO_DIFFICULTIES; i++)
            {
                KeepIntFromSteam(SCENARIO_STARS_PREFIX + info.id + "_" + i);
            }
        }
        // Achievements that Steam reports as set are added to the list. Nothing here removes a
        // name from the list.
        foreach (EAchievement achievement in Enum.GetValues(typeof(EAchievement)))
        {
            if (GetAchievement(achievement))
            {
                KeepName(PREFS_ACHIEVEMENTS, achievement.ToString());
            }
        }
        // StoreStats sends the stats to Steam, and PlayerPrefs.Save writes the kept copy to disk.
        SteamUserStats.StoreStats();
        PlayerPrefs.Save();
    }

    public override void RequestGlobalStats()
    {
        globalStatsLoaded = false;
        // Zero history days: only the current global totals are requested.
        SteamUserStats.RequestGlobalStats(0);
    }

    /// <summary>0 until the global stats have arrived.</summary>
    public override int GetGlobalIntStat(string statName)
    {
        long value;
        // Global int stats are 64-bit. Values above int.MaxValue are capped at int.MaxValue before
        // the cast.
        return globalStatsLoaded && SteamUserStats.GetGlobalStat(statName, out value) ? (int)Math.Min(int.MaxValue, value) : 0;
    }

    public override float GetGlobalFloatStat(string statName)
    {
        double value;
        // If the double read fails, the int read is used instead, which itself gives 0 when
        // nothing has loaded.
        if (globalStatsLoaded && SteamUserStats.GetGlobalStat(statName, out value))
        {
            return (float)value;
        }
        return GetGlobalIntStat(statName);
    }

    private void OnUserStatsReceived(UserStatsReceived_t result)
    {
        // This callback fires for any user's stats. Only a successful result for this player's own
        // ID reloads PlayerStats and sets statsLoaded.
        if (result.m_steamIDUser == steamID && result.m_eResult == EResult.k_EResultOK)
        {
            RefreshPlayerStats();
            statsLoaded = true;
        }
    }

    private void OnGlobalStatsReceived(GlobalStatsReceived_t result)
    {
        // A failed request leaves the flag false, so the global getters keep answering 0.
        globalStatsLoaded = result.m_eResult == EResult.k_EResultOK;
    }

    /// <summary>Resets the local player's progress: every kept stat to 0 and every achievement cleared.</summary>
    public static void ClearAllSteamStats()
    {
        // Only names in the kept lists are reset. A Steam stat that was never written through this
        // class or kept by Save keeps its value.
        foreach (string statName in KeptNames(PREFS_INT_NAMES))
        {
            SteamUserStats.SetStat(statName, 0);
            PlayerPrefs.DeleteKey(PREFS_INT + statName);
        }
        foreach (string statName in KeptNames(PREFS_FLOAT_NAMES))
        {
            SteamUserStats.SetStat(statName, 0f);
            PlayerPrefs.DeleteKey(PREFS_FLOAT + statName);
        }
        // Every EAchievement member is cleared, not only the listed ones.
        foreach (EAchievement achievement in Enum.GetValues(typeof(EAchievement)))
        {
            SteamUserStats.ClearAchievement(achievement.ToString());
        }
        // The name lists are deleted last, because both loops above still read them.
        PlayerPrefs.DeleteKey(PREFS_INT_NAMES);
        PlayerPrefs.DeleteKey(PREFS_FLOAT_NAMES);
        PlayerPrefs.DeleteKey(PREFS_ACHIEVEMENTS);
        SteamUserStats.StoreStats();
        PlayerPrefs.Save();

        // The local player's object reloads PlayerStats, so it stops showing the cleared values.
        IPlayerInfo local = CNetworkManager.network != null ? CNetworkManager.network.LocalPlayerInfo : null;
        if (local != null)
        {
            local.RefreshPlayerStats();
        }
    }
    #endregion

    #region Kept copy
    /// <summary>Fills in the stats and achievements Steam does not have from the kept copy.</summary>
    private void RestoreKeptStats()
    {
        foreach (string statName in KeptNames(PREFS_INT_NAMES))
        {
            int value;
            // A kept value replaces Steam's only when Steam's read fails or gives 0. For example,
            // Steam 3 with kept 5 stays 3, while Steam 0 with kept 5 becomes 5.
            if (!SteamUserStats.GetStat(statName, out value) || value == 0)
            {
                SteamUserStats.SetStat(statName, PlayerPrefs.GetInt(PREFS_INT + statName, 0));
            }
        }
        foreach (string statName in KeptNames(PREFS_FLOAT_NAMES))
        {
            float value;
            if (!SteamUserStats.GetStat(statName, out value) || value == 0f)
            {
                SteamUserStats.SetStat(statName, PlayerPrefs.GetFloat(PREFS_FLOAT + statName, 0f));
            }
        }
        // Every listed achievement is set in Steam again, without reading it first.
        foreach (string achievement in KeptNames(PREFS_ACHIEVEMENTS))
        {
            SteamUserStats.SetAchievement(achievement);
        }
    }

    private void KeepIntFromSteam(string statName)
    {
        int value;
        // A failed read or a 0 value is skipped, so a 0 never overwrites a kept value.
        if (SteamUserStats.GetStat(statName, out value) && value != 0)
        {
            KeepInt(statName, value);
        }
    }

    private static void KeepInt(string statName, int value)
    {
        // The name is listed first and the value written second. Both reach disk at the next
        // PlayerPrefs.Save.
        KeepName(PREFS_INT_NAMES, statName);
        PlayerPrefs.SetInt(PREFS_INT + statName, value);
    }

    private static void KeepFloat(string statName, float value)
    {
        KeepName(PREFS_FLOAT_NAMES, statName);
        PlayerPrefs.SetFloat(PREFS_FLOAT + statName, value);
    }

    private static List<string> KeptNames(string listKey)
    {
        List<string> names = new List<string>();
        // A key that was never set yields no names, and empty pieces between separators are
        // dropped.
        foreach (string entry in PlayerPrefs.GetString(listKey, "").Split('\n'))
        {
            if (entry.Length > 0)
            {
                names.Add(entry);
            }
        }
        return names;
    }

    private static void KeepName(string listKey, string entry)
    {
        // The whole list is read, checked and rewritten, which keeps every name unique. The list
        // is written back only when the name is new.
        List<string> names = KeptNames(listKey);
        if (!names.Contains(entry))
        {
            names.Add(entry);
            PlayerPrefs.SetString(listKey, string.Join("\n", names.ToArray()));
        }
    }
    #endregion
}
