using System;
using System.Collections.Generic;
using System.Reflection;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// A windowless view of the game's achievement catalogue: every active achievement
    /// the game defines, whether it is unlocked, and what it is called and what it needs.
    ///
    /// Unlock state is read from the local player's record; titles and descriptions
    /// come from the game and are localised, with a name derived from the enum member
    /// as the fallback title.
    /// </summary>
    public sealed class WindowlessAchievementsScreen : WindowlessScreen
    {
        const BindingFlags PublicStatic = BindingFlags.Public | BindingFlags.Static;
        const BindingFlags AnyStatic    = BindingFlags.Public | BindingFlags.NonPublic
                                        | BindingFlags.Static;
        const BindingFlags AnyInstance  = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        AchievementView _view = AchievementView.All;
        int _totalUnlocked;
        int _totalActive;
        bool _stateReadable;
        bool _statsLoaded;

        public override string Title
        {
            get
            {
                switch (_view)
                {
                case AchievementView.Unlocked: return "Achievements, unlocked";
                case AchievementView.Locked:   return "Achievements, locked";
                default:                        return "Achievements";
                }
            }
        }

        public AchievementView View { get { return _view; } }

        public string ViewName
        {
            get
            {
                switch (_view)
                {
                case AchievementView.Unlocked: return "Unlocked";
                case AchievementView.Locked:   return "Locked";
                default:                        return "All";
                }
            }
        }

        /// <summary>All -> Unlocked -> Locked -> All, rebuilding the filtered list.</summary>
        public void ToggleView()
        {
            switch (_view)
            {
            case AchievementView.All:        _view = AchievementView.Unlocked; break;
            case AchievementView.Unlocked:   _view = AchievementView.Locked;   break;
            default:                         _view = AchievementView.All;      break;
            }
            Refresh();
        }

        public void SetView(AchievementView view)
        {
            if (_view == view) return;
            _view = view;
            Refresh();
        }

        public string ViewHeader()
        {
            // Totals are left at zero when BuildRows fails, so a zero here means the table could
            // not be read.
            if (_totalActive <= 0)
                return "Achievements unavailable. The game has not loaded its achievement table yet.";

            // The percentage is rounded, so for example 7 of 9 unlocked reads as 78 percent.
            string tail = string.Format("{0} of {1} unlocked, ", _totalUnlocked, _totalActive)
                        + string.Format("{0} percent",
                            (int)Math.Round(100.0 * _totalUnlocked / _totalActive));

            if (Count == 0)
            {
                string what =
                      _view == AchievementView.Unlocked ? "Nothing unlocked yet. Win a game to open some."
                    : _view == AchievementView.Locked   ? "Nothing left to unlock. Every achievement is yours."
                    :                                       "No achievements listed.";
                return ViewName + ". " + what + " " + tail + "." + Caveat();
            }
            return string.Format("{0}. {1} achievement{2} listed. {3}.{4}",
                                 ViewName, Count, Count == 1 ? "" : "s", tail, Caveat());
        }

        /// <summary>
        /// Unlock state is read per entry, but it is not always a truthful answer; say
        /// so rather than letting a blind player conclude that they own nothing.
        /// </summary>
        string Caveat()
        {
            if (!_stateReadable)
                return " Unlock state could not be read; every achievement is being reported as locked.";
            // Zero unlocked while the stats flag is false is the case most likely to be a false
            // answer, so only then is the hint added.
            if (_totalUnlocked == 0 && !_statsLoaded)
                return " Steam has not sent your stats yet, so this may be showing everything as locked. Try again in a moment.";
            return "";
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            // Totals and flags are reset first so that an early return leaves the header reporting
            // the table as unavailable.
            _totalUnlocked = 0;
            _totalActive   = 0;
            _stateReadable = false;
            _statsLoaded   = false;

            Type game = null, enumType = null;
            try
            {
                game     = Plugin.Binders.TypeCache.Resolve("CGameManager");
                enumType = Plugin.Binders.TypeCache.Resolve("EAchievement");
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            if (game == null || enumType == null) return;

            // Title, description and activity are resolved once, not once per entry.
            MethodInfo isActive = null, getTitle = null, getDesc = null;
            try
            {
                isActive = game.GetMethod ("IsAchievementActive",         PublicStatic);
                getTitle = game.GetMethod ("GetAchievementTitle",         PublicStatic);
                getDesc  = game.GetMethod ("GetAchievementDescription",   PublicStatic);
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            // Without IsAchievementActive every enum member counts as active.
            bool haveActive = isActive != null;

            // Unlock state lives on the local player. One read covers every entry.
            object player = LocalPlayerInfo();
            MethodInfo getAchievement = ResolveGetAchievement(player);
            // If the state cannot be read, every entry counts as locked, and Caveat says so.
            _stateReadable = player != null && getAchievement != null;
            _statsLoaded   = ReadStatsLoaded(player);

            Array all;
            try { all = Enum.GetValues(enumType); }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); return; }

            var unlocked = new List<Entry>();
            var locked   = new List<Entry>();

            foreach (object raw in all)
            {
                if (raw == null) continue;
                int ordinal;
                try { ordinal = Convert.ToInt32(raw); } catch { continue; }

                AchievementId id = IdFor(raw, ordinal);
                // The None member is treated as a placeholder and never listed or counted.
                if (id.EnumName == "None") continue;
                if (haveActive && !InvokeBool(isActive, null, id.Value, false)) continue;
                // Totals cover every active achievement whatever the view, so the header shows
                // overall progress even in a filtered list.
                _totalActive++;

                bool done = _stateReadable && InvokeBool(getAchievement, player, id.Value, false);
                if (done) _totalUnlocked++;

                // Filtering comes after counting so that the totals stay independent of the view.
                if (_view == AchievementView.Unlocked && !done)  continue;
                if (_view == AchievementView.Locked   &&  done)  continue;

                string name = TitleOf(getTitle, id);
                string desc = DescriptionOf(getDesc, id);
                var entry = new Entry(id, name, desc, done);
                if (done) unlocked.Add(entry); else locked.Add(entry);
            }

            // Alphabetical within each state, ties broken by ordinal.
            unlocked.Sort(CompareByName);
            locked.Sort(CompareByName);

            // Unlocked rows always come before locked ones in the All view.
            foreach (Entry e in unlocked) rows.Add(RowFor(e));
            foreach (Entry e in locked)   rows.Add(RowFor(e));
        }

        static int CompareByName(Entry a, Entry b)
        {
            int byName = string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
            return byName != 0 ? byName : a.Id.Ordinal.CompareTo(b.Id.Ordinal);
        }

        ModelRow RowFor(Entry e)
        {
            Entry captured = e;
            return new ModelRow
            {
                Label  = captured.Name + (captured.Unlocked ? ", unlocked" : ", locked"),
                Group  = captured.Unlocked ? "Unlocked" : "Locked",
                Tag    = captured.Id,
                Detail = () => DetailOf(captured),
            };
        }

        static string DetailOf(Entry entry)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(entry.Name).Append(". ");
            sb.Append(entry.Unlocked ? "Unlocked. " : "Locked. ");
            sb.Append(string.IsNullOrEmpty(entry.Description)
                ? "No description available."
                : entry.Description);
            return sb.ToString();
        }

        /// <summary>
        /// The game's own title for an achievement, localised. Falls back to a name
        /// derived from the enum member, so something is always announced.
        /// </summary>
        static string TitleOf(MethodInfo getTitle, AchievementId id)
        {
            string raw = InvokeString(getTitle, null, id.Value);
            return Localise(raw, PrettifyEnumName(id.EnumName));
        }

        static string DescriptionOf(MethodInfo getDesc, AchievementId id)
        {
            string raw = InvokeString(getDesc, null, id.Value);
            return Localise(raw, null);
        }

        /// <summary>
        /// Resolve a localisation key. A key the localiser returns unchanged is not
        /// announced; the fallback is used instead, unless the text contains a space.
        /// </summary>
        static string Localise(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key)) return fallback;

            string text = null;
            try { text = Accessibility.AccessibilityMgr.LocaliseGameKey(key); }
            catch { }

            if (!string.IsNullOrEmpty(text) && !string.Equals(text, key, StringComparison.Ordinal))
                return text;

            // If the key did not resolve, fall through to the fallback rather than
            // reporting a key, but keep a genuine sentence if one came back.
            if (key.IndexOf(' ') >= 0) return key;
            return fallback;
        }

        /// <summary>
        /// A readable name for a member, for when no localised title exists. Strips a
        /// leading "A_" and splits on underscores and case changes.
        /// </summary>
        static string PrettifyEnumName(string enumName)
        {
            if (string.IsNullOrEmpty(enumName)) return "Unknown achievement";

            string s = enumName;
            // For example "A_FirstWin" becomes "FirstWin" and then "First Win"; a bare "A_" is
            // left alone.
            if (s.Length > 2 && s[0] == 'A' && s[1] == '_') s = s.Substring(2);
            s = s.Replace('_', ' ');

            var sb = new System.Text.StringBuilder(s.Length + 8);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A space goes only before an uppercase letter that follows a lowercase one, so
                // runs like "DNA" stay whole.
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(s[i - 1]) && s[i - 1] != ' ')
                    sb.Append(' ');
                sb.Append(c);
            }
            string spaced = sb.ToString().Trim();
            if (spaced.Length == 0) return "Unknown achievement";
            return char.ToUpperInvariant(spaced[0]) + spaced.Substring(1);
        }

        /// <summary>
        /// The cache is keyed by ordinal, so enum members that share a value share one entry, with
        /// the name of whichever came first.
        /// </summary>
        static readonly Dictionary<int, AchievementId> _ids = new Dictionary<int, AchievementId>();

        /// <summary>
        /// Build (once) the value used to address an achievement: the boxed enum
        /// instance, so it can be handed straight back to the game, with its integer
        /// and member name.
        /// </summary>
        static AchievementId IdFor(object boxedValue, int ordinal)
        {
            AchievementId id;
            if (_ids.TryGetValue(ordinal, out id)) return id;

            string enumName = null;
            try { enumName = boxedValue.ToString(); } catch { }

            id = new AchievementId(boxedValue, ordinal, enumName ?? ordinal.ToString());
            _ids[ordinal] = id;
            return id;
        }

        /// <summary>
        /// The local player's achievement record, read from the LocalPlayerInfo property
        /// of the network manager held in CNetworkManager's static field <c>network</c>.
        /// CGameManager's static localPlayerInfo is the fallback.
        /// </summary>
        static object LocalPlayerInfo()
        {
            try
            {
                var netType = Plugin.Binders.TypeCache.Resolve("CNetworkManager");
                // The network manager's record is preferred, and CGameManager's record is used
                // only when this yields null or throws.
                object network = (netType != null) ? netType.GetField("network", AnyStatic)?.GetValue(null) : null;
                if (network != null)
                {
                    var prop = network.GetType().GetProperty("LocalPlayerInfo", AnyInstance);
                    object info = (prop != null) ? prop.GetValue(network, null) : null;
                    if (info != null) return info;
                }
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }

            try
            {
                var gameType = Plugin.Binders.TypeCache.Resolve("CGameManager");
                return (gameType != null) ? gameType.GetField("localPlayerInfo", AnyStatic)?.GetValue(null) : null;
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); return null; }
        }

        /// <summary>
        /// GetAchievement takes the game's achievement enum. Rather than naming that
        /// type, the accessor is selected by its single enum parameter.
        /// </summary>
        static MethodInfo ResolveGetAchievement(object player)
        {
            if (player == null) return null;
            try
            {
                foreach (MethodInfo m in player.GetType().GetMethods(AnyInstance))
                {
                    if (m.Name != "GetAchievement") continue;
                    ParameterInfo[] ps = m.GetParameters();
                    // Requiring exactly one enum parameter skips any other GetAchievement
                    // overloads.
                    if (ps.Length == 1 && ps[0].ParameterType.IsEnum) return m;
                }
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
            return null;
        }

        static bool ReadStatsLoaded(object player)
        {
            if (player == null) return false;
            try
            {
                FieldInfo f = player.GetType().GetField("statsLoaded",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object v = (f != null) ? f.GetValue(player) : null;
                // A missing or non-bool field reads as not loaded.
                return v is bool && (bool)v;
            }
            catch { return false; }
        }

        static bool InvokeBool(MethodInfo m, object target, object arg, bool fallback)
        {
            if (m == null) return fallback;
            // Any failure gives the fallback, so a throwing activity check drops the entry and a
            // throwing unlock check reports it as locked.
            try { return Convert.ToBoolean(m.Invoke(target, new object[] { arg })); }
            catch { return fallback; }
        }

        static string InvokeString(MethodInfo m, object target, object arg)
        {
            if (m == null) return null;
            try { return m.Invoke(target, new object[] { arg }) as string; }
            catch { return null; }
        }

        /// <summary>
        /// Everything the list shows, captured per entry so the detail closure does
        /// not have to resolve anything again.
        /// </summary>
        sealed class Entry
        {
            public readonly AchievementId Id;
            public readonly string Name;
            public readonly string Description;
            public readonly bool Unlocked;

            public Entry(AchievementId id, string name, string description, bool unlocked)
            {
                Id = id;
                Name = name;
                Description = description;
                Unlocked = unlocked;
            }
        }
    }

    /// <summary>
    /// How an achievement is addressed: the boxed <c>EAchievement</c> value, its
    /// underlying integer, and its member name.
    /// </summary>
    public sealed class AchievementId
    {
        /// <summary>The boxed enum value, usable directly in a reflection invoke.</summary>
        public readonly object Value;
        /// <summary>The underlying integer.</summary>
        public readonly int Ordinal;
        /// <summary>The member name, or the integer as text where that could not be recovered.</summary>
        public readonly string EnumName;

        internal AchievementId(object value, int ordinal, string enumName)
        {
            Value    = value;
            Ordinal  = ordinal;
            EnumName = enumName;
        }
    }
}
