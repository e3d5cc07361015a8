using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Plugin;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.Speech;
using UnityEngine;
using Accessibility;

namespace PlagueIncAccess.Windowless
{
    /// <summary>
    /// Speaks the difficulty choices with no visible window and reads and writes the game through
    /// reflection. Every lookup degrades to a fallback rather than throwing.
    /// </summary>
    public sealed class WindowlessDifficultyScreen : WindowlessScreen
    {
        const BindingFlags BF = BindingFlags.Public
                               | BindingFlags.NonPublic
                               | BindingFlags.Instance;

        const BindingFlags PubInstance = BindingFlags.Public
                                                   | BindingFlags.Instance;
        const BindingFlags PubStatic = BindingFlags.Public
                                             | BindingFlags.Static;

        static readonly string[] FallbackNames =
        {
            "Casual", "Normal", "Brutal", "Mega Brutal",
        };
        static readonly string[] FallbackIds =
        {
            "casual", "normal", "brutal", "mega-brutal",
        };

        static readonly string[] FallbackDescs =
        {
            "Humans barely react to your disease. "
                + "Recommended for a first run with a new plague type.",
            "The standard game. Doctors and governments respond at "
                + "normal rates.",
            "Humans react faster, hygiene is better and scientists "
                + "work harder.",
            "The hardest setting. Genetic re-shuffles can undo your "
                + "progress.",
        };

        readonly List<DifficultyEntry> _entries = new List<DifficultyEntry>();

        UnityEngine.MonoBehaviour _sub;

        public override string Title => "Difficulty";

        public void UseSubScreen(UnityEngine.MonoBehaviour sub)
        {
            if (Alive(sub)) _sub = sub;
        }

        object SubScreen()
        {
            if (Alive(_sub)) return _sub;
            // Used when no live sub-screen was handed in or the one handed in has been destroyed.
            return FindInScene("CGSDifficultySubScreen");
        }

        object CgsScreen()
        {
            try
            {
                object sub = SubScreen();
                if (sub != null)
                {
                    Type st = sub.GetType();
                    // The owning screen is taken from the sub-screen's field, and two field names
                    // are tried. If neither works, a scene search is used instead.
                    object cgs = st.GetField("cgsScreen", BF)?.GetValue(sub)
                                 ?? st.GetField("gameSetupScreen", BF)
                                       ?.GetValue(sub);
                    if (Alive(cgs)) return cgs;
                }
            }
            catch {}
            return FindInScene("CGSScreen");
        }

        bool IsCureUi()
        {
            try
            {
                object sub = SubScreen();
                object iuc = sub?.GetType().GetField("isCureUI", BF)
                                 ?.GetValue(sub);
                // The sub-screen's own isCureUI flag takes precedence. The static game flag is
                // consulted only when that field cannot be read.
                if (iuc is bool cub) return cub;
            }
            catch {}
            try
            {
                Type game = TypeOf("CGameManager");
                PropertyInfo p = game?.GetProperty("IsCureGame",
                                 BindingFlags.Public | BindingFlags.Static);
                if (p != null)
                    return Convert.ToBoolean(p.GetValue(null, null));
            }
            catch {}
            return false;
        }

        protected override void BuildRows(List<ModelRow> rows)
        {
            SyncEntriesWithGame();
            foreach (DifficultyEntry e in _entries)
            {
                // A separate local is copied so that each lambda is bound to its own entry.
                DifficultyEntry captured = e;
                rows.Add(new ModelRow
                {
                    Label  = SpokenName(captured),
                    Tag    = captured,
                    Detail = () => Describe(captured),
                    Commit = () => CommitDifficulty(captured),
                });
            }
        }

        void SyncEntriesWithGame()
        {
            IList ids = DifficultyIds();
            // When the game exposes no difficulty list, the four built-in fallbacks stand in for
            // it.
            int count = ids != null && ids.Count > 0 ? ids.Count
                                                     : FallbackNames.Length;
            // Entries are only appended, never rebuilt. Existing rows keep their Index and Id, and
            // the list grows only when the game reports more levels than were seen before.
            for (int i = _entries.Count; i < count; i++)
            {
                string id = null;
                try
                {
                    if (ids != null && i < ids.Count) id = ids[i] as string;
                }
                catch {}
                if (string.IsNullOrEmpty(id))
                    id = i < FallbackIds.Length ? FallbackIds[i]
                                                : "difficulty-" + i;
                _entries.Add(new DifficultyEntry
                {
                    Index        = i,
                    Id           = id,
                    FallbackName = i < FallbackNames.Length ? FallbackNames[i]
                                                            : "Difficulty "
                                                                + (i + 1),
                    FallbackDesc = i < FallbackDescs.Length ? FallbackDescs[i]
                                                            : null,
                });
            }
        }

        static IList DifficultyIds()
        {
            try
            {
                Type game = TypeOf("CGameManager");
                return game?.GetField("Difficulties", BindingFlags.Public
                                                    | BindingFlags.Static)
                           ?.GetValue(null) as IList;
            }
            catch { return null; }
        }

        public void RefreshFromGame()
        {
            Refresh();
            SyncCursorFromGame();
        }

        void SyncCursorFromGame()
        {
            int committed = CommittedIndex();
            // -1 means the game value could not be read, so the cursor is left where it is.
            if (committed < 0) return;
            for (int i = 0; i < Rows.Count; i++)
            {
                DifficultyEntry e = Rows[i].Tag as DifficultyEntry;
                if (e != null && e.Index == committed)
                {
                    MoveTo(i);
                    return;
                }
            }
        }

        public string Header()
        {
            int n = Count;
            if (n == 0) return "Difficulty. No difficulties available.";

            string header = "Difficulty. " + n.ToString()
                             + (n == 1 ? " level." : " levels.");
            string current = CommittedName();
            if (!string.IsNullOrEmpty(current))
                header += " Currently " + current + ".";
            header += " Up and Down arrows navigate, Enter picks, "
                       + "Space reads what it changes.";
            return header;
        }

        string SpokenName(DifficultyEntry e)
        {
            string name = NameOf(e);
            Gate gate = Evaluate(e);
            // Unavailable levels are still listed, with the reason given, so the player learns
            // about the lock instead of the level going missing.
            if (!gate.Ok) return name + ", unavailable, "
                                   + (gate.Reason ?? "not allowed here");
            if (CommittedIndex() == e.Index) return name + ", selected";
            return name;
        }

        string Describe(DifficultyEntry e)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(NameOf(e)).Append(". ");

            Gate gate = Evaluate(e);
            if (!gate.Ok)
                sb.Append("Unavailable: ")
                  .Append(gate.Reason ?? "not allowed here")
                  .Append(". ");

            string desc = DescriptionOf(e);
            if (!string.IsNullOrEmpty(desc))
            {
                sb.Append(desc);
                sb.Append(' ');
            }

            if (CommittedIndex() == e.Index)
                sb.Append("This is the difficulty the game currently has. ");
            return sb.ToString().TrimEnd();
        }

        string NameOf(DifficultyEntry e)
        {
            try
            {
                Type game = TypeOf("CGameManager");
                MethodInfo loc = game?.GetMethod(
                    "GetDifficultyLocalisedString", BindingFlags.Public
                                                  | BindingFlags.Static,
                    null, new Type[] { typeof(int), typeof(bool) }, null);
                if (loc != null)
                {
                    string text = loc.Invoke(null, new object[]
                                     { e.Index, false }) as string;
                    // The localised name is rejected when it looks like a bare key. The dictionary
                    // route and then the English fallback are tried next.
                    if (!string.IsNullOrEmpty(text) && !LooksLikeKey(text))
                        return text;
                }
            }
            catch {}
            string key = KeyFromDict("DifficultyNames", e.Index);
            return Localise(key, e.FallbackName);
        }

        string DescriptionOf(DifficultyEntry e)
        {
            if (IsCureUi())
            {
                string cure = CureDescription(e.Index);
                if (!string.IsNullOrEmpty(cure)) return cure;
            }

            string key = KeyFromDict("DifficultyDescriptions", e.Index);
            string localised = string.IsNullOrEmpty(key)
                                 ? null : LocaliseRaw(key);
            // An empty or key-looking result means localisation failed, so the built-in English
            // description is used.
            if (string.IsNullOrEmpty(localised) || LooksLikeKey(localised))
                return e.FallbackDesc;

            var sb = new System.Text.StringBuilder();
            // Localised descriptions are multi-line. Joining the lines with ". " turns them into
            // one spoken sentence chain, and a final full stop is added if missing.
            foreach (string line in localised.Split('\n'))
            {
                string text = line.Trim();
                if (text.Length == 0) continue;
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(text);
            }
            if (sb.Length == 0) return e.FallbackDesc;
            if (sb[sb.Length - 1] != '.') sb.Append('.');
            return sb.ToString();
        }

        static string CureDescription(int index)
        {
            try
            {
                Type game = TypeOf("CGameManager");
                if (game == null) return null;
                IList labels = game.GetField("CureDifficultyLabel",
                                              BindingFlags.Public
                                            | BindingFlags.Static)
                                   ?.GetValue(null) as IList;
                IList bullets = game.GetField("CureDifficultyBullets",
                                               BindingFlags.Public
                                             | BindingFlags.Static)
                                    ?.GetValue(null) as IList;
                var sb = new System.Text.StringBuilder();
                if (labels != null && index >= 0 && index < labels.Count)
                {
                    // If the label cannot be localised, the raw string is used as it stands.
                    string label = LocaliseRaw(labels[index] as string)
                                    ?? labels[index] as string;
                    if (!string.IsNullOrEmpty(label))
                        sb.Append(label.Replace('\n', ' ').Trim()).Append('.');
                }
                if (bullets != null && index >= 0 && index < bullets.Count)
                {
                    IList lines = bullets[index] as IList;
                    if (lines != null)
                        foreach (object item in lines)
                        {
                            string raw = item as string;
                            if (string.IsNullOrEmpty(raw)) continue;
                            string text = LocaliseRaw(raw) ?? raw;
                            if (sb.Length > 0) sb.Append(' ');
                            sb.Append(text.Trim());
                            // Each bullet ends with a full stop so the screen reader pauses
                            // between points.
                            if (text.Length > 0
                                && text[text.Length - 1] != '.')
                                sb.Append('.');
                        }
                }
                return sb.Length == 0 ? null : sb.ToString();
            }
            catch { return null; }
        }

        static string KeyFromDict(string fieldName, int index)
        {
            try
            {
                Type game = TypeOf("CGameManager");
                IDictionary dict = game?.GetField(fieldName,
                                               BindingFlags.Public | BindingFlags.Static)
                                      ?.GetValue(null) as IDictionary;
                if (dict == null || index < 0) return null;
                // The game's dictionaries are keyed by uint, so a boxed int would never match;
                // index 2 has to become (uint)2 before Contains.
                object key = (uint)index;
                return dict.Contains(key) ? dict[key] as string : null;
            }
            catch { return null; }
        }

        static string Localise(string key, string fallback)
        {
            string text = LocaliseRaw(key);
            if (string.IsNullOrEmpty(text) || LooksLikeKey(text))
                return fallback;
            return text;
        }

        static string LocaliseRaw(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;
            try { return AccessibilityMgr.LocaliseGameKey(key); }
            catch { return null; }
        }

        /// <summary>
        /// A single word containing an underscore is treated as an untranslated key, so the caller
        /// swaps in a fallback. Text with a space never counts as a key.
        /// </summary>
        static bool LooksLikeKey(string s)
        {
            return !string.IsNullOrEmpty(s) && s.IndexOf(' ') < 0
                    && s.IndexOf('_') >= 0;
        }

        struct Gate
        {
            public bool   Ok;
            public string Reason;

            public static Gate Yes() { return new Gate { Ok = true }; }
            public static Gate No(string why) { return new Gate { Ok = false, Reason = why }; }
        }

        Gate Evaluate(DifficultyEntry e)
        {
            try { return Available(e); }
            catch (Exception ex)
            {
                PIALog.Error("WindowlessDifficulty gate " + e.Id, ex);
                // A failing gate check is logged and then treated as allowed, so an exception
                // never blocks a choice the game itself might accept.
                return Gate.Yes();
            }
        }

        Gate Available(DifficultyEntry e)
        {
            object p = SetupParameters();
            if (p == null) return Gate.Yes();

            bool locked;
            try
            {
                object v = p.GetType().GetField("lockDifficulty", BF)
                                   ?.GetValue(p);
                locked = v is bool && (bool)v;
            }
            catch { return Gate.Yes(); }
            if (!locked) return Gate.Yes();

            string list = null;
            try { list = p.GetType().GetField("difficulty", BF)?.GetValue(p) as string; }
            catch {}
            // A locked scenario with an empty list is treated as unrestricted, not as one that
            // forbids every level.
            if (string.IsNullOrEmpty(list)) return Gate.Yes();

            // Spaces are removed before the split, so "casual, normal" yields "casual" and
            // "normal". A scenario lock lists the allowed ids, and they are compared
            // case-insensitively.
            string[] parts = list.Replace(" ", "").Split(',');
            foreach (string part in parts)
                if (string.Equals(part, e.Id, StringComparison.OrdinalIgnoreCase))
                    return Gate.Yes();
            return Gate.No("this scenario fixes the difficulty");
        }

        static object SetupParameters()
        {
            try
            {
                object g = GameObj();
                if (g == null) return null;
                object p = g.GetType().GetProperty("SetupParameters", BF)
                                    ?.GetValue(g, null);
                return p ?? g.GetType().GetField("SetupParameters", BF)
                              ?.GetValue(g);
            }
            catch { return null; }
        }

        void CommitDifficulty(DifficultyEntry e)
        {
            string name = NameOf(e);
            Gate gate = Evaluate(e);
            if (!gate.Ok)
            {
                Say(name + " is not available. "
                     + Capitalise(gate.Reason ?? "It is not allowed here") + ".");
                return;
            }

            object sub = SubScreen();
            if (sub == null)
            {
                Say("The difficulty screen is not ready yet.");
                return;
            }

            bool handled = false;
            object button = FindButton(sub, e.Index);
            if (Alive(button))
            {
                try
                {
                    MethodInfo m = sub.GetType().GetMethod("ChooseDifficulty",
                        BindingFlags.Public | BindingFlags.Instance,
                        null, new Type[] { button.GetType(), typeof(bool) }, null)
                        ?? MethodByArity(sub.GetType(), "ChooseDifficulty", 2);
                    if (m != null)
                    {
                        // The second argument is passed as false to the game's own handler, the
                        // same value used for the evolve calls elsewhere.
                        m.Invoke(sub, new object[] { button, false });
                        handled = true;
                    }
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }

            if (!handled)
            {
                // Runs only when no matching button or ChooseDifficulty method was usable. It
                // writes the value to the setup screen and to PlayerPrefs instead.
                WriteDifficultyDirect(e.Index);
            }

            // The outcome is read back from the game rather than assumed, so a silent refusal is
            // spoken as a failure that names the level still in force.
            int now = CommittedIndex();
            if (now == e.Index)
            {
                Say(name + " selected.");
            }
            else
            {
                string current = NameOfIndex(now);
                Say(string.IsNullOrEmpty(current)
                    ? name + " could not be selected."
                    : name + " could not be selected. The game still has "
                       + current + ".");
            }
        }

        static object FindButton(object sub, int index)
        {
            try
            {
                IList buttons = sub.GetType().GetField("buttons",
                                     BindingFlags.Public | BindingFlags.Instance)
                                   ?.GetValue(sub) as IList;
                if (buttons == null) return null;
                foreach (object b in buttons)
                {
                    if (b == null) continue;
                    try
                    {
                        FieldInfo f = b.GetType().GetField("difficulty",
                            BindingFlags.Public | BindingFlags.Instance);
                        // Buttons are matched by their difficulty field, not by list position,
                        // because the order of the buttons list is not assumed.
                        if (f != null && Convert.ToInt32(f.GetValue(b)) == index)
                            return b;
                    }
                    catch {}
                }
            }
            catch {}
            return null;
        }

        void WriteDifficultyDirect(int index)
        {
            try
            {
                object screen = CgsScreen();
                screen?.GetType().GetProperty("Difficulty", BF)
                     ?.SetValue(screen, (uint)index, null);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            try { PlayerPrefs.SetInt("CGSDifficulty-last", index); }
            catch {}
        }

        public int CommittedIndex()
        {
            try
            {
                object screen = CgsScreen();
                object v = screen?.GetType().GetProperty("Difficulty", BF)
                                   ?.GetValue(screen, null);
                if (v != null) return Convert.ToInt32(v);
            }
            catch {}
            return -1;
        }

        public string CommittedName()
        {
            return NameOfIndex(CommittedIndex());
        }

        string NameOfIndex(int index)
        {
            // A negative index, the unreadable case, yields no name.
            if (index < 0) return null;
            foreach (DifficultyEntry e in _entries)
                if (e.Index == index) return NameOf(e);
            return null;
        }

        public int GameDifficultyOrMinusOne()
        {
            try
            {
                object game = GameObj();
                object v = game?.GetType().GetProperty("Difficulty", BF)
                               ?.GetValue(game, null);
                if (v != null) return Convert.ToInt32(v);
            }
            catch {}
            return -1;
        }

        static object GameObj()
        {
            try
            {
                Type game = TypeOf("CGameManager");
                object v = game?.GetField("game", BindingFlags.Public
                                                 | BindingFlags.Static)
                                 ?.GetValue(null);
                return Alive(v) ? v : null;
            }
            catch { return null; }
        }

        static Type TypeOf(string name)
        {
            try { return TypeCache.Resolve(name); }
            catch { return null; }
        }

        static MethodInfo MethodByArity(Type t, string name, int argc)
        {
            if (t == null) return null;
            MethodInfo found = null;
            try
            {
                foreach (MethodInfo m in t.GetMethods(BF))
                {
                    if (m.Name != name) continue;
                    if (m.GetParameters().Length != argc) continue;
                    // A second overload with the same arity makes the choice ambiguous, so null is
                    // returned and no guess is made.
                    if (found != null) return null;
                    found = m;
                }
            }
            catch { return null; }
            return found;
        }

        static object FindInScene(string typeName)
        {
            try
            {
                Type t = TypeOf(typeName);
                if (t == null) return null;
#pragma warning disable CS0618
                UnityEngine.Object o = UnityEngine.Object.FindObjectOfType(t);
#pragma warning restore CS0618
                return o == null ? null : (object)o;
            }
            catch { return null; }
        }

        static bool Alive(object o)
        {
            if (o == null) return false;
            UnityEngine.Object u = o as UnityEngine.Object;
            // Separates a destroyed Unity object from a plain null. A non-Unity object has u as
            // null by cast and counts as alive; a Unity object counts only while Unity's
            // overloaded != still reports it live.
            return (object)u == null || u != null;
        }

        static string Capitalise(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return char.ToUpperInvariant(s[0])
                   + (s.Length > 1 ? s.Substring(1) : "");
        }

        void Say(string text)
        {
            try { Core?.Output(text, SpeechPriority.UI, "select", true); }
            catch {}
        }

        sealed class DifficultyEntry
        {
            public int    Index;
            public string Id;
            public string FallbackName;
            public string FallbackDesc;
        }
    }
}
