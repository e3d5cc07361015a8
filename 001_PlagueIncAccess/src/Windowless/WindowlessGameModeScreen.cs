using System;
using System.Collections.Generic;
using System.Reflection;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;

namespace PlagueIncAccess.Windowless
{
    // The mode picker step of New Game: classic play, speed run, the cure,
    // outbreak, official scenarios and custom scenarios, with left and right to
    // choose and the screen reading out what each one is.
    //
    // The selection is driven through CMainNewSubScreen.SetGameType, and a mode is
    // started through CMainNewSubScreen.Forward.
    public sealed class WindowlessGameModeScreen : WindowlessScreen
    {
        private const BindingFlags BF = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags SF = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public override string Title
        {
            get
            {
                return "Game mode";
            }
        }

        private readonly List<ModeDescriptor> _modes = new List<ModeDescriptor>();

        /// <summary>
        /// The result of an availability check. Reason is only meaningful when Ok is false, and may
        /// still be null then.
        /// </summary>
        private struct Gate
        {
            public bool Ok;
            public string Reason;

            public static Gate Yes() { return new Gate { Ok = true, Reason = null }; }
            public static Gate No(string why) { return new Gate { Ok = false, Reason = why }; }
        }

        /// <summary>
        /// One entry per mode, in the order the rows are offered. The order here sets the
        /// left-to-right order in the picker.
        /// </summary>
        private sealed class ModeDescriptor
        {
            public string EnumName;
            public string FallbackName;

            // Localisation key of the description. Null speaks the fallback.
            public string DescKey;
            public string FallbackDesc;

            // Whether the mode can be started. Unowned modes are still listed and
            // say why they cannot be started.
            public Func<Gate> Available;

            // A fact about the mode read off the game, for example how many
            // official scenarios are loaded. Null when the mode has none.
            public Func<string> Note;

            // True when starting the mode creates the game straight away, so a
            // failed start can be detected afterwards.
            public bool CreatesGameInline;

            // The enum value, read off the game rather than written out here, so a
            // build that reorders GameType cannot make us name the wrong mode.
            public object Boxed;
            public bool BoxedResolved;
        }

        public WindowlessGameModeScreen()
        {
            _modes.Add(new ModeDescriptor
            {
                EnumName = "Classic",
                FallbackName = "Classic",
                DescKey = "FE_Game_Mode_Classic_Text",
                FallbackDesc = "The standard game. Evolve a plague and wipe out humanity "
                             + "before a cure is finished.",
                Available = Gate.Yes,
                CreatesGameInline = true
            });

            _modes.Add(new ModeDescriptor
            {
                EnumName = "SpeedRun",
                FallbackName = "Speed run",
                DescKey = "FE_Game_Mode_Speed_Run_Text",
                FallbackDesc = "Classic rules against the clock. How fast you finish is what counts.",
                Available = Gate.Yes,
                CreatesGameInline = false
            });

            _modes.Add(new ModeDescriptor
            {
                EnumName = "Cure",
                FallbackName = "The Cure",
                DescKey = null,
                FallbackDesc = "You play the other side. Run the world's health response and "
                             + "finish a cure before the plague wins.",
                Available = CureGate,
                CreatesGameInline = true
            });

            _modes.Add(new ModeDescriptor
            {
                EnumName = "Outbreak",
                FallbackName = "Outbreak",
                DescKey = null,
                FallbackDesc = "Mission based games. Contain an outbreak against a set "
                             + "objective, choosing a loadout before you start.",
                Available = Gate.Yes,
                CreatesGameInline = true
            });

            _modes.Add(new ModeDescriptor
            {
                EnumName = "Official",
                FallbackName = "Official scenarios",
                DescKey = "FE_Game_Mode_Official_Scenarios_Text",
                FallbackDesc = "Hand made scenarios from the developers, each with its own "
                             + "rules and setting.",
                Available = Gate.Yes,
                Note = OfficialScenarioNote,
                CreatesGameInline = false
            });

            _modes.Add(new ModeDescriptor
            {
                EnumName = "Custom",
                FallbackName = "Custom scenarios",
                DescKey = "FE_Game_Mode_Custom_Scenarios_Text",
                FallbackDesc = "Scenarios made by other players, browsed and subscribed "
                             + "through the Steam Workshop.",
                Available = Gate.Yes,
                CreatesGameInline = false
            });
        }

        // --- the screen ------------------------------------------------------

        private MonoBehaviour _sub;

        // The driver hands us the New Game screen directly, so we read and drive
        // that instance rather than discovering one.
        public void UseSubScreen(MonoBehaviour sub)
        {
            // A null or destroyed screen is ignored, so an earlier live one stays in use.
            if (Alive(sub))
            {
                _sub = sub;
            }
        }

        private object SubScreen()
        {
            if (Alive(_sub))
            {
                return _sub;
            }

            try
            {
                Type t = TypeCache.Resolve("CMainNewSubScreen");
                if (t == null)
                {
                    return null;
                }

                // Only used when the driver has not handed over a live screen. With several
                // instances present, FindObjectOfType returns whichever it finds first.
                UnityEngine.Object o = UnityEngine.Object.FindObjectOfType(t);
                return o == null ? (object)null : o;
            }
            catch
            {
                return null;
            }
        }

        // The Cure is not a GameType value but a bool on the New Game screen.
        private bool CureTheWorld()
        {
            try
            {
                object sub = SubScreen();
                if (sub == null)
                {
                    return false;
                }

                FieldInfo f = sub.GetType().GetField("cureTheWorld",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object v = f == null ? null : f.GetValue(sub);
                return v is bool && (bool)v;
            }
            catch
            {
                return false;
            }
        }

        // --- rows ---------------------------------------------------------------

        protected override void BuildRows(List<ModelRow> rows)
        {
            foreach (ModeDescriptor m in _modes)
            {
                // A per-iteration copy for the delegates below. The Detail and Commit closures
                // each capture their own mode.
                ModeDescriptor mode = m;

                // A mode this build does not have is not offered at all.
                if (BoxedType(mode) == null)
                {
                    continue;
                }

                rows.Add(new ModelRow
                {
                    Label = SpokenName(mode),
                    Tag = mode,
                    Detail = delegate { return Describe(mode); },
                    Commit = delegate { CommitMode(mode); }
                });
            }
        }

        public void RefreshFromGame()
        {
            Refresh();
            SyncCursorFromGame();
        }

        // Puts the cursor on the mode the game currently has selected.
        private void SyncCursorFromGame()
        {
            int current;
            if (!TryReadGameType(out current))
            {
                return;
            }

            int i;
            // This pass matches rows against the game's current GameType value. Rows without a
            // descriptor are skipped.
            for (i = 0; i < Rows.Count; i++)
            {
                ModeDescriptor m = Rows[i].Tag as ModeDescriptor;
                if (m == null)
                {
                    continue;
                }

                int value;
                if (TryValueOf(m, out value) && value == current)
                {
                    MoveTo(i);
                    return;
                }
            }

            // Cure is not a GameType value, it is its own field.
            string want = CureTheWorld() ? "Cure" : "Classic";
            for (i = 0; i < Rows.Count; i++)
            {
                ModeDescriptor m = Rows[i].Tag as ModeDescriptor;
                if (m != null && m.EnumName == want)
                {
                    MoveTo(i);
                    return;
                }
            }
        }

        public string Header()
        {
            int n = Count;
            if (n == 0)
            {
                return "Game mode. No modes available.";
            }

            return "Game mode. " + n + " modes. Left and right arrows change the mode, "
                 + "Enter starts it, Space reads the details.";
        }

        public string Current()
        {
            ModelRow row = base.Current;
            ModeDescriptor m = row == null ? (ModeDescriptor)null : row.Tag as ModeDescriptor;
            return m == null ? (row == null ? "no modes" : row.Label) : SpokenName(m);
        }

        // Left and right move the selection and select the mode. The selection is in
        // the game too, which is what makes Enter start the right thing.
        public string Slide(int direction)
        {
            if (direction == 0)
            {
                return null;
            }

            // The direction is reduced to a single step either way. A false return from Move
            // leaves the selection and the game untouched and says nothing.
            if (!Move(direction > 0 ? 1 : -1))
            {
                return null;
            }

            ModelRow row = base.Current;
            ModeDescriptor m = row == null ? (ModeDescriptor)null : row.Tag as ModeDescriptor;
            if (m == null)
            {
                return null;
            }

            // Selecting happens on every move, so Enter later starts what was last heard. A
            // failure is appended to the announcement instead of undoing the move.
            string failure = SelectInGame(m);

            var sb = new System.Text.StringBuilder();
            sb.Append(SpokenName(m));
            string desc = DescriptionOf(m);
            if (!string.IsNullOrEmpty(desc))
            {
                sb.Append(". ");
                sb.Append(desc);
            }

            if (!string.IsNullOrEmpty(failure))
            {
                sb.Append(". ");
                sb.Append(failure);
            }

            return sb.ToString();
        }

        public string Detail()
        {
            ModelRow row = base.Current;
            ModeDescriptor m = row == null ? (ModeDescriptor)null : row.Tag as ModeDescriptor;
            return m == null ? null : Describe(m);
        }

        public void Commit()
        {
            Activate();
        }

        private static string SpokenName(ModeDescriptor m)
        {
            string name = NameOf(m);
            Gate g = Evaluate(m);
            // An unavailable mode keeps its row and has the reason spoken with its name, with a
            // generic reason when the gate gave none.
            return g.Ok ? name : name + ", unavailable, " + (g.Reason ?? "not available right now");
        }

        private static string Describe(ModeDescriptor m)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append(NameOf(m)).Append(". ");

            Gate g = Evaluate(m);
            if (!g.Ok)
            {
                sb.Append("Unavailable: ").Append(g.Reason ?? "not available right now").Append(". ");

                // Enter on an unowned Cure opens its store page.
                if (m.EnumName == "Cure")
                {
                    sb.Append("Enter opens the store page for The Cure. ");
                }
            }

            string desc = DescriptionOf(m);
            if (!string.IsNullOrEmpty(desc))
            {
                sb.Append(desc);
            }

            // A note that throws or comes back empty is left out. The rest of the description is
            // still read.
            if (m.Note != null)
            {
                string note = null;
                try
                {
                    note = m.Note();
                }
                catch
                {
                }

                if (!string.IsNullOrEmpty(note))
                {
                    sb.Append(' ');
                    sb.Append(note);
                }
            }

            return sb.ToString();
        }

        private static string NameOf(ModeDescriptor m)
        {
            string key = NameKeyFromGame(m);
            return Localise(key, m.FallbackName);
        }

        private static string DescriptionOf(ModeDescriptor m)
        {
            // Modes without a description key never call the localiser and always speak the
            // fallback text.
            if (string.IsNullOrEmpty(m.DescKey))
            {
                return m.FallbackDesc;
            }

            return Localise(m.DescKey, m.FallbackDesc);
        }

        // The name key the game keeps for this mode in CGameManager.GameTypeNames.
        private static string NameKeyFromGame(ModeDescriptor m)
        {
            try
            {
                object boxed = BoxedType(m);
                if (boxed == null)
                {
                    return null;
                }

                Type gameManager = TypeOf("CGameManager");
                var keys = (gameManager == null
                    ? null
                    : gameManager.GetField("GameTypeNames",
                        BindingFlags.Public | BindingFlags.Static)
                        ?.GetValue(null)) as System.Collections.IDictionary;
                // The localised name key comes from the game's own table. A missing entry or an
                // empty key falls through to null, and Localise then speaks FallbackName.
                if (keys != null && keys.Contains(boxed))
                {
                    string k = keys[boxed] as string;
                    if (!string.IsNullOrEmpty(k))
                    {
                        return k;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        // A miss in the table comes back as the key itself. Then speak the fallback.
        private static string Localise(string key, string fallback)
        {
            if (string.IsNullOrEmpty(key))
            {
                return fallback;
            }

            string spoken = null;
            try
            {
                spoken = Accessibility.AccessibilityMgr.LocaliseGameKey(key);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(spoken))
            {
                return fallback;
            }

            // A single word with an underscore and no space is taken to be the key coming back
            // untranslated, for example "FE_Game_Mode_Classic_Text". A real one-word translation
            // has no underscore and passes.
            if (spoken.IndexOf(' ') < 0 && spoken.IndexOf('_') >= 0)
            {
                return fallback;
            }

            return spoken;
        }

        private static Gate Evaluate(ModeDescriptor m)
        {
            if (m.Available == null)
            {
                return Gate.Yes();
            }

            try
            {
                return m.Available();
            }
            catch (Exception e)
            {
                // A gate that throws means we cannot tell, so we let the mode through
                // and log what went wrong rather than locking the player out.
                PIALog.Error("WindowlessGameMode gate " + m.EnumName, e);
                return Gate.Yes();
            }
        }

        // --- the cure ------------------------------------------------------------

        // Ownership of The Cure, asked of Main.HasCureDLC. A build without that
        // check lets the mode through.
        private static Gate CureGate()
        {
            try
            {
                Type main = GameType("Main");
                MethodInfo m = main == null ? null : main.GetMethod("HasCureDLC",
                    BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                // No HasCureDLC means no ownership check exists. The mode is offered, and
                // HasCureMethod then keeps the store-page path shut.
                if (m == null)
                {
                    return Gate.Yes();
                }

                // Convert.ToBoolean also accepts a null return, which it reads as false, meaning
                // not owned.
                bool owned = Convert.ToBoolean(m.Invoke(null, null));
                return owned ? Gate.Yes() : Gate.No("requires The Cure expansion");
            }
            catch
            {
                // Unlike a missing method, a check that throws blocks the mode. The reason is
                // spoken in place of the ownership message.
                return Gate.No("ownership of The Cure expansion could not be checked");
            }
        }

        // --- the one fact the rows carry -------------------------------------------

        private static string OfficialScenarioNote()
        {
            try
            {
                Type gm = TypeOf("CGameManager");
                var prop = gm == null ? null : gm.GetProperty("OfficialScenarios",
                    BindingFlags.Public | BindingFlags.Static);
                var scenarios = (prop == null ? null : prop.GetValue(null, null)) as System.Collections.ICollection;
                if (scenarios == null)
                {
                    return null;
                }

                // For example, 1 gives "1 scenario loaded." and 12 gives "12 scenarios loaded.". A
                // property that is not an ICollection gives no note.
                return scenarios.Count + (scenarios.Count == 1 ? " scenario loaded." : " scenarios loaded.");
            }
            catch
            {
                return null;
            }
        }

        // --- driving the game ----------------------------------------------------

        // Puts the selection on the mode in the game's own strip, by the stock path.
        // Returns the reason when that was not possible, otherwise null.
        private string SelectInGame(ModeDescriptor m)
        {
            object sub = SubScreen();
            if (sub == null)
            {
                return "the new game screen is not ready yet";
            }

            object boxed = BoxedType(m);
            if (boxed == null)
            {
                return "this build does not have that mode";
            }

            try
            {
                Type gameTypeType = GameTypeEnum();
                // When the enum type is known, the overload is matched on it. Without it, the
                // lookup is by name alone and would throw AmbiguousMatchException if SetGameType
                // were overloaded. The catch below turns that into a refusal.
                MethodInfo m2 = gameTypeType == null
                    ? sub.GetType().GetMethod("SetGameType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    : sub.GetType().GetMethod("SetGameType",
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { gameTypeType }, null);
                if (m2 == null)
                {
                    return "the game will not let us change mode";
                }

                m2.Invoke(sub, new[] { boxed });
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                return "the game refused that mode";
            }

            int current;
            int want;
            // When either value cannot be read, the call is taken as successful, because there is
            // nothing to compare against.
            if (!TryReadGameType(out current) || !TryValueOf(m, out want))
            {
                return null;
            }

            // SetGameType can return normally and still leave the old mode in place, so the value
            // in CGameManager.gameType is what decides success.
            return current == want ? null : "the game did not accept that mode";
        }

        // --- start ---------------------------------------------------------------

        // Selects the mode and then runs CMainNewSubScreen.Forward, the step the
        // New Game button takes.
        private void CommitMode(ModeDescriptor m)
        {
            Gate g = Evaluate(m);
            string name = NameOf(m);

            // Cure is the one mode allowed through when unowned: going forward then
            // opens its store page.
            bool storePage = !g.Ok && m.EnumName == "Cure" && HasCureMethod();
            if (!g.Ok && !storePage)
            {
                Say(name + " is unavailable. " + (g.Reason ?? "It cannot be started right now") + ".", true);
                return;
            }

            object sub = SubScreen();
            if (sub == null)
            {
                Say("The new game screen is not ready yet.", true);
                return;
            }

            string failure = SelectInGame(m);
            if (failure != null)
            {
                Say(name + " could not be selected: " + failure + ".", true);
                return;
            }

            if (storePage)
            {
                Say("You do not own The Cure. Opening the store page.", true);
            }
            else
            {
                Say("Starting " + name + ".", true);
            }

            // Read before Forward runs, so a game left over from earlier is not mistaken for one
            // this start created.
            bool gameExisted = GameExists();
            try
            {
                MethodInfo forward = sub.GetType().GetMethod("Forward",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
                if (forward == null)
                {
                    Say(name + " could not be started.", true);
                    return;
                }

                forward.Invoke(sub, null);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
                Say(name + " failed to start.", true);
                return;
            }

            // Only modes that create their game straight away can be checked here.
            if (storePage || !m.CreatesGameInline)
            {
                return;
            }

            // The check only fires when no game existed before and none exists now. If one already
            // existed, a failed start cannot be told apart and nothing is said.
            if (!gameExisted && !GameExists())
            {
                Say(name + " did not start.", true);
            }
        }

        private static bool HasCureMethod()
        {
            try
            {
                Type main = GameType("Main");
                return main == null
                    ? false
                    : main.GetMethod("HasCureDLC", BindingFlags.Public | BindingFlags.Static, null,
                        Type.EmptyTypes, null) != null;
            }
            catch
            {
                return false;
            }
        }

        private static bool GameExists()
        {
            try
            {
                Type gm = TypeOf("CGameManager");
                FieldInfo fi = gm == null ? null : gm.GetField("game", BindingFlags.Public | BindingFlags.Static);
                object v = fi == null ? null : fi.GetValue(null);
                return Alive(v);
            }
            catch
            {
                return false;
            }
        }

        // --- the static field, by reflection -------------------------------------

        // CGameManager.gameType is public and static and holds the selected mode.
        /// <summary>Whether the chosen mode is The Cure and the game's ownership check says no.</summary>
        internal static bool CureChosenUnowned()
        {
            object mode = GameTypeField()?.GetValue(null);
            return mode?.ToString() == "Cure" && HasCureMethod() && !CureGate().Ok;
        }

        private static FieldInfo GameTypeField()
        {
            try
            {
                Type gm = TypeOf("CGameManager");
                return gm == null ? null : gm.GetField("gameType", BindingFlags.Public | BindingFlags.Static);
            }
            catch
            {
                return null;
            }
        }

        private static Type GameTypeEnum()
        {
            FieldInfo fi = GameTypeField();
            return fi == null ? null : fi.FieldType;
        }

        private static bool TryReadGameType(out int value)
        {
            // -1 is only a placeholder for the out parameter. Callers act on the bool return,
            // never on this value.
            value = -1;
            try
            {
                FieldInfo fi = GameTypeField();
                if (fi == null)
                {
                    return false;
                }

                object v = fi.GetValue(null);
                if (v == null)
                {
                    return false;
                }

                // Converting to int lets enum values be compared with TryValueOf without the enum
                // type known at compile time.
                value = Convert.ToInt32(v);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // The boxed enum, or null when this build does not have that value.
        private static object BoxedType(ModeDescriptor m)
        {
            if (m.BoxedResolved)
            {
                return m.Boxed;
            }

            // Set before the lookup, so a mode this build lacks, or a lookup that throws, is
            // resolved once to null and never retried on later refreshes.
            m.BoxedResolved = true;
            try
            {
                Type et = GameTypeEnum();
                // IsDefined guards Parse, which would throw on an unknown name, so a missing mode
                // becomes null instead of an exception.
                if (et != null && et.IsEnum && Enum.IsDefined(et, m.EnumName))
                {
                    m.Boxed = Enum.Parse(et, m.EnumName);
                }
            }
            catch
            {
                m.Boxed = null;
            }

            return m.Boxed;
        }

        private static bool TryValueOf(ModeDescriptor m, out int value)
        {
            value = -1;
            object boxed = BoxedType(m);
            if (boxed == null)
            {
                return false;
            }

            try
            {
                value = Convert.ToInt32(boxed);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static Type TypeOf(string name)
        {
            try
            {
                return TypeCache.Resolve(name);
            }
            catch
            {
                return null;
            }
        }

        // Types such as Main live in the same game assembly as CMainNewSubScreen.
        private static Type GameType(string name)
        {
            try
            {
                // CGameManager is the anchor when CMainNewSubScreen cannot be resolved. Both are
                // taken to live in the game assembly.
                Type anchor = TypeOf("CMainNewSubScreen") ?? TypeOf("CGameManager");
                return anchor == null ? null : anchor.Assembly.GetType(name, false);
            }
            catch
            {
                return null;
            }
        }

        // A destroyed Unity object compares equal to null, though it is not null.
        private static bool Alive(object o)
        {
            if (o == null)
            {
                return false;
            }

            var uo = o as UnityEngine.Object;
            // A plain C# object that is not a Unity object counts as alive once non-null. A Unity
            // object is tested with Unity's overloaded inequality, which is false after it has
            // been destroyed.
            return (object)uo == null ? true : uo != null;
        }
    }
}
