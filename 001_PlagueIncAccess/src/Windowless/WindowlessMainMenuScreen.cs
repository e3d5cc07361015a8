/*
 * Builds the main menu as a list of rows from a fixed set of entries created once in the
 * constructor. Each entry pairs menu wording with a gate delegate that decides whether it can be
 * used, and with a routine that reaches the game's own menu objects through reflection. Building
 * rows, describing a row and committing a row each evaluate the gate again, so the answer reflects
 * the game's state at that moment. For entries that navigate, Commit records the start sub-screen
 * before running the routine and compares it afterwards to report a menu that did not move. The
 * game objects are looked up afresh on every call, and most lookup failures become null, -1 or a
 * gate answer instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Accessibility;
using PlagueIncAccess.Plugin.Binders;

namespace PlagueIncAccess.Windowless
{
    // The game's main menu as an ordinary screen: one list of everything reachable from it, in the data model.
    // Every entry is one of the menu's own buttons and runs the game's own routine for it: New game, Continue a saved
    // game (Load), Multiplayer, Leaderboards and statistics, Scenario creator, Options and Quit on the start
    // sub-screen, the expansion buttons on the menu screen, and Help and info through the menu's About or Help
    // sub-screen. An entry that cannot be used right now says why.

    /// <summary>
    /// The main menu's own options.
    /// </summary>
    public sealed class WindowlessMainMenuScreen : WindowlessScreen
    {
        /// <summary>
        /// Both visibilities are included so that the game's non-public fields and methods can be
        /// reached; BF covers instance members and SF covers static members.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        private const BindingFlags SF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;

        // The start sub-screen's category, used if the screen cannot be read.
        private const string StartCategoryFallback = "Start";

        public override string Title { get { return "Main menu"; } }

        /// <summary>One entry in the list.</summary>
        private sealed class MenuAction
        {
            public string Label;                         // the menu's own wording
            public string What;                          // what the thing does, shown and spoken with the Label
            public Func<Gate> Available;                 // whether the thing can be used right now, and why not if not
            public Func<string> Note;                    // read at the same time, for what the Label and What do not say: a count
            public Action Run;                           // opens the thing, or does what it says; null if there is no action, only the page
            public bool Navigates;                       // opening it takes the menu to another screen
        }

        /// <summary>
        /// A default Gate has Ok false and Reason null, which is why every reader falls back to its
        /// own wording when Reason is null.
        /// </summary>
        private struct Gate
        {
            public bool Ok;
            public string Reason;                        // read with "unavailable, …"
            public static Gate Yes() { return new Gate { Ok = true, Reason = null }; }
            public static Gate No(string why) { return new Gate { Ok = false, Reason = why }; }
        }

        /// <summary>
        /// The order of this list is the order of the rows. The shown code fills it only in the
        /// constructor.
        /// </summary>
        private readonly List<MenuAction> _actions = new List<MenuAction>();

        public WindowlessMainMenuScreen()
        {
            _actions.Add(new MenuAction
            {
                Label = "New game",
                What = "Opens the game type list: classic, speed run, official scenarios, custom scenarios, tutorial and the Cure.",
                Available = delegate { return Gate.Yes(); },
                Navigates = true,
                Run = delegate { InvokeOnStartSub("SinglePlayer"); },
            });

            _actions.Add(new MenuAction
            {
                Label = "Continue a saved game",
                What = "Opens the load screen and lists your saved games.",
                Available = delegate { int n = SavedGameCount(); if (n == 0) return Gate.No("you have no saved games"); return Gate.Yes(); },
                // The most recent save's name, day, infection and date.
                Note = delegate
                {
                    // For example, with n = 3 and a summary "Foo, day 12", the note reads "3 saved
                    // games. Most recent: Foo, day 12."
                    int n = SavedGameCount();
                    if (n < 0) return "The save list could not be read; the screen may be empty.";
                    string last = LastSaveSummary();
                    string text = n + (n == 1 ? " saved game." : " saved games.");
                    return string.IsNullOrEmpty(last) ? text : text + " Most recent: " + last + ".";
                },
                Navigates = true,
                Run = delegate { InvokeOnStartSub("Load"); },
            });

            // The method group is converted to a Func<Gate>, so the multiplayer checks run each
            // time the gate is read.
            _actions.Add(new MenuAction
            {
                Label = "Multiplayer",
                What = "Opens the multiplayer lobby browser. Needs a working internet connection and an up to date game.",
                // The online service, its internet check and the multiplayer version check.
                Available = MultiplayerGate,
                Navigates = true,
                Run = delegate { InvokeOnStartSub("MultiPlayer"); },
            });

            // The expansion buttons, each only when the expansion is owned.
            _actions.Add(new MenuAction
            {
                Label = "The Cure",
                What = "Starts the Cure campaign, where you fight an outbreak instead of spreading one.",
                Available = delegate { return DlcGate("HasCureDLC", "The Cure"); },
                Navigates = false,
                Run = delegate { InvokeOnMenuScreen("JumpToCureGame"); },
            });
            // Navigates is false, so Commit skips the before-and-after start sub-screen comparison
            // for this entry.
            _actions.Add(new MenuAction
            {
                Label = "Xenolith",
                What = "Starts a new game with the Xenolith disease preselected.",
                Available = delegate { return DlcGate("HasXenolithDLC", "Xenolith"); },
                Navigates = false,
                Run = delegate { InvokeOnMenuScreen("JumpToXenolithGame"); },
            });

            _actions.Add(new MenuAction
            {
                Label = "Leaderboards and statistics",
                What = "Opens the leaderboards and statistics chooser.",
                Available = delegate { return Gate.Yes(); },
                Navigates = true,
                Run = delegate { InvokeOnStartSub("Leaderboard"); },
            });

            // The gate always says No and Run is null, so Commit always stops at the gate. The row
            // is still listed, carrying its reason.
            _actions.Add(new MenuAction
            {
                Label = "Achievements",
                What = "This build never opens its achievements page — the game hides that tab. Your achievements still unlock normally and are announced when they do. To read them, press Control Tab during a game to reach the achievements view, or open the Steam overlay with Shift Tab.",
                Available = delegate { return Gate.No("the game hides this page; Control Tab in-game lists them"); },
                Navigates = false,
                Run = null,
            });

            // Not navigating: the routine's confirmation step leaves the start sub-screen in
            // place, so no "did not open" message is wanted here.
            _actions.Add(new MenuAction
            {
                Label = "Scenario creator",
                What = "Asks for confirmation, then launches the separate Scenario Creator application. That application is a different program and is not covered by this mod.",
                Available = delegate { return Gate.Yes(); },
                Navigates = false,
                Run = delegate { InvokeOnStartSub("ScenarioCreator"); },
            });

            // This entry calls OpenHelpAndInfo, which switches sub-screens itself, instead of a
            // method on the start sub-screen.
            _actions.Add(new MenuAction
            {
                Label = "Help and info",
                What = "Opens how to play, credits, licences, privacy policy, report a bug, and the game version.",
                Available = delegate { return Gate.Yes(); },
                Navigates = true,
                Run = delegate { OpenHelpAndInfo(); },
            });

            _actions.Add(new MenuAction
            {
                Label = "Options",
                What = "Opens settings: accessibility, audio, controls, gameplay and video.",
                Available = delegate { return Gate.Yes(); },
                Navigates = true,
                Run = delegate { InvokeOnStartSub("Options"); },
            });

            _actions.Add(new MenuAction
            {
                Label = "Quit",
                What = "Asks for confirmation, then closes Plague Inc.",
                Available = delegate { return Gate.Yes(); },
                Navigates = false,
                Run = delegate { InvokeOnStartSub("Quit"); },
            });
        }

        /// <summary>
        /// The gate is evaluated once here, for the label only. The Detail and Commit delegates
        /// evaluate it again when they are called, so a row built while something was unavailable
        /// can still act once that has changed.
        /// </summary>
        protected override void BuildRows(List<ModelRow> rows)
        {
            foreach (MenuAction action in _actions)
            {
                MenuAction a = action;
                Gate g = Evaluate(a);
                // For example, a blocked load entry is labelled "Continue a saved game,
                // unavailable, you have no saved games".
                string label = g.Ok ? a.Label : a.Label + ", unavailable, " + (g.Reason ?? "not available right now");
                rows.Add(new ModelRow
                {
                    Label = label,
                    Tag = a,
                    Detail = delegate { return Describe(a); },
                    Commit = delegate { Commit(a); },
                });
            }
        }

        /// <summary>The menu's header line: its title and how many options it lists.</summary>
        public string Header()
        {
            // With n = 1 this gives "Main menu. 1 option."; with n = 0 the whole line is replaced
            // by "Nothing available."
            int n = Count;
            return n == 0 ? "Main menu. Nothing available." : "Main menu. " + n + (n == 1 ? " option." : " options.");
        }

        // --- the entries ---------------------------------------------------------------------------------------

        private static Gate Evaluate(MenuAction a)
        {
            // A missing gate counts as available. A gate that throws is logged and also treated as
            // available, so a broken check never hides an entry, and Commit still runs the
            // routine.
            if (a.Available == null) return Gate.Yes();
            try { return a.Available(); }
            catch (Exception ex) { PIALog.Error("WindowlessMainMenu gate " + a.Label, ex); return Gate.Yes(); }
        }

        private static string Describe(MenuAction a)
        {
            var sb = new StringBuilder();
            sb.Append(a.Label).Append(". ");
            Gate g = Evaluate(a);
            if (!g.Ok) sb.Append("Unavailable: ").Append(g.Reason ?? "not available right now").Append(". ");
            if (!string.IsNullOrEmpty(a.What)) sb.Append(a.What);
            if (a.Note != null)
            {
                string note = null;
                // A failing note is dropped silently, and the rest of the detail is still
                // returned.
                try { note = a.Note(); } catch { }
                if (!string.IsNullOrEmpty(note)) { sb.Append(' '); sb.Append(note); }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The steps run in order: gate, then the null Run check, then the run itself, then the
        /// navigation check. Each failure speaks its own message and stops there.
        /// </summary>
        private void Commit(MenuAction a)
        {
            Gate g = Evaluate(a);
            if (!g.Ok) { Say(a.Label + " is unavailable. " + (g.Reason ?? "It cannot be used right now") + ".", true); return; }
            if (a.Run == null) { Say(a.Label + " cannot be opened from here.", true); return; }

            // The start sub-screen before running, to tell whether the menu moved on.
            object backTo = a.Navigates ? StartSub() : null;
            try { a.Run(); }
            catch (Exception ex)
            {
                // This also catches MissingMethodException from Invoke0, reflection invocation
                // errors from the game's routine, and exceptions from SetSubScreen in NavigateTo.
                AccessibilityUtils.LogFatalError(ex);
                Say(a.Label + " failed.", true);
                return;
            }
            if (!a.Navigates) return;
            // If backTo was null, StillOnStartScreen returns false, so an unknown starting point
            // never produces "did not open".
            if (StillOnStartScreen(backTo)) Say(a.Label + " did not open.", true);
        }

        /// <summary>Help and info: the menu's About sub-screen, or its Help sub-screen where there is no About.</summary>
        private void OpenHelpAndInfo()
        {
            // The About sub-screen is preferred, and the Help sub-screen is used only when no
            // About sub-screen exists.
            object info = FindSubScreenByType("CMainAboutSubScreen") ?? FindSubScreenByType("CMainHelpSubScreen");
            if (info == null) { Say("Help and info is not reachable.", true); return; }
            NavigateTo(info);
        }

        /// <summary>Saves CUIManager's breadcrumb, hides the start category's sub-screen and makes the target the
        /// current sub-screen.</summary>
        private void NavigateTo(object targetSub)
        {
            // Saving the breadcrumb and hiding the start sub-screen are best effort and any
            // failure is ignored. Only a missing SetSubScreen stops with a message, and an
            // exception from SetSubScreen itself propagates to Commit.
            object cui = CUI();
            object menu = MenuScreen();
            if (cui == null || menu == null) { Say("The menu is not ready yet.", true); return; }
            try { Invoke0(cui, "SaveBreadcrumbCurrent"); } catch { }
            try
            {
                MethodInfo hide = menu.GetType().GetMethod("HideSubScreen", BF, null, new Type[] { typeof(string) }, null);
                // The lookup asks for the overload taking exactly one string, and passes it the
                // start category key under which the start sub-screen is stored.
                if (hide != null) hide.Invoke(menu, new object[] { StartCategory() });
            }
            catch { }
            MethodInfo set = cui.GetType().GetMethod("SetSubScreen", BF);
            if (set == null) { Say("The menu is not reachable.", true); return; }
            set.Invoke(cui, new object[] { targetSub });
        }

        // --- facts, each read where the menu reads it ----------------------------------------------------------

        /// <summary>CGameManager.saves.GetSavedGames().Count — the load screen's list length.</summary>
        private static int SavedGameCount()
        {
            // Returns -1, not 0, when the saves object, the method or its result cannot be read,
            // so callers can tell "unknown" from "none".
            try
            {
                object saves = SavesObj();
                if (saves == null) return -1;
                MethodInfo m = saves.GetType().GetMethod("GetSavedGames", BF, null, Type.EmptyTypes, null);
                // The result must implement the non-generic ICollection; anything else counts as
                // unreadable.
                ICollection list = m == null ? null : m.Invoke(saves, null) as ICollection;
                return list == null ? -1 : list.Count;
            }
            catch { return -1; }
        }

        private static object SavesObj()
        {
            try
            {
                // Tries a static field named saves first, then a static property with that name.
                Type game = TypeCache.Resolve("CGameManager");
                if (game == null) return null;
                object saves = game.GetField("saves", SF)?.GetValue(null);
                if (saves == null) saves = game.GetProperty("saves", SF)?.GetValue(null, null);
                return saves;
            }
            catch { return null; }
        }

        /// <summary>Name, day, infection and date of the save GetLastSave returns.</summary>
        private static string LastSaveSummary()
        {
            try
            {
                object saves = SavesObj();
                if (saves == null) return null;
                MethodInfo m = saves.GetType().GetMethod("GetLastSave", BF, null, Type.EmptyTypes, null);
                object last = m == null ? null : m.Invoke(saves, null);
                if (last == null) return null;
                Type t = last.GetType();
                var parts = new List<string>();
                // Each part is added only if present. The disease name uses the localised text
                // when there is one, and the raw key otherwise.
                string name = t.GetField("diseaseName", BF)?.GetValue(last) as string;
                if (!string.IsNullOrEmpty(name))
                {
                    string localised = null;
                    try { localised = AccessibilityMgr.LocaliseGameKey(name); } catch { }
                    parts.Add(string.IsNullOrEmpty(localised) ? name : localised);
                }
                object day = t.GetField("gameTurn", BF)?.GetValue(last);
                // Convert.ToInt32 rounds a floating value to the nearest integer, so 37.6 becomes
                // 38. Zero or negative values are left out.
                if (day != null) { int d = Convert.ToInt32(day); if (d > 0) parts.Add("day " + d); }
                object pct = t.GetField("infectedPercent", BF)?.GetValue(last);
                if (pct != null) { int p = Convert.ToInt32(pct); if (p > 0) parts.Add(p + "% infected"); }
                object date = t.GetField("date", BF)?.GetValue(last);
                // The year test skips a DateTime left at its default. The format gives the day,
                // the full month name and a four-digit year in the current culture.
                if (date is DateTime dd && dd.Year > 2000) parts.Add(dd.ToString("d MMMM yyyy"));
                // For example, a name "Foo", turn 12 and 38 percent join to "Foo, day 12, 38%
                // infected". An empty result becomes null, so the note shows only the count.
                return parts.Count == 0 ? null : string.Join(", ", parts.ToArray());
            }
            catch { return null; }
        }

        /// <summary>Multiplayer's rule: a running online service object, its IsInternetAvailable, and
        /// CGameManager.multiplayerVersionRequired against the service's GameNetworkVersion.</summary>
        private static Gate MultiplayerGate()
        {
            // The checks run in order: service present, then internet, then version. An exception
            // in either of the last two is ignored and leaves multiplayer available.
            object net;
            try { Type t = TypeOf("CNetworkManager"); net = t == null ? null : t.GetField("network", SF)?.GetValue(null); }
            catch { net = null; }
            if (!Alive(net)) return Gate.No("the online service is not running");
            try { PropertyInfo pi = net.GetType().GetProperty("IsInternetAvailable", BF); if (pi != null && !Convert.ToBoolean(pi.GetValue(net, null))) return Gate.No("no internet connection"); }
            catch { }
            try
            {
                object mine = net.GetType().GetField("GameNetworkVersion", BF)?.GetValue(net);
                object required = TypeOf("CGameManager")?.GetField("multiplayerVersionRequired", SF)?.GetValue(null);
                // Only a strictly lower version blocks the entry; an equal version passes. A
                // missing value on either side skips the check.
                if (mine != null && required != null && Convert.ToInt32(mine) < Convert.ToInt32(required))
                    return Gate.No("this copy of the game is too old for multiplayer, update it");
            }
            catch { }
            return Gate.Yes();
        }

        /// <summary>The game's own ownership checks for the expansions (Main.HasCureDLC / HasXenolithDLC).</summary>
        private static Gate DlcGate(string hasMethod, string productName)
        {
            try
            {
                Type main = GameType("Main");
                MethodInfo has = main?.GetMethod(hasMethod, SF, null, Type.EmptyTypes, null);
                if (has == null) return Gate.Yes();
                return Convert.ToBoolean(has.Invoke(null, null)) ? Gate.Yes() : Gate.No("you do not own the " + productName + " expansion");
            }
            catch { return Gate.No("ownership of the " + productName + " expansion could not be checked"); }
        }

        // --- game handles --------------------------------------------------------------------------------------

        private static Type TypeOf(string name) { try { return TypeCache.Resolve(name); } catch { return null; } }

        /// <summary>
        /// "Main" is looked up in the assembly that contains CMainMenuScreen rather than through
        /// TypeCache.
        /// </summary>
        private static Type GameType(string name) { try { Type t = TypeOf("CMainMenuScreen"); return t != null ? t.Assembly.GetType(name, false) : null; } catch { return null; } }

        private static object CUI() { try { Type t = TypeOf("CUIManager"); return t == null ? null : t.GetField("instance", SF)?.GetValue(null); } catch { return null; } }

        /// <summary>
        /// The lookup tries three sources in order: the UI manager's screen dictionary, then its
        /// current screen, then a scene-wide search. Only a live object whose type name is exactly
        /// CMainMenuScreen is accepted.
        /// </summary>
        private static object MenuScreen()
        {
            object cui = CUI();
            if (cui != null)
            {
                try
                {
                    IDictionary screens = cui.GetType().GetField("mGameScreens", BF)?.GetValue(cui) as IDictionary;
                    if (screens != null)
                        foreach (DictionaryEntry e in screens)
                            if (Alive(e.Value) && e.Value.GetType().Name == "CMainMenuScreen") return e.Value;
                }
                catch { }
                try
                {
                    MethodInfo m = cui.GetType().GetMethod("GetCurrentScreen", BF, null, Type.EmptyTypes, null);
                    object current = m?.Invoke(cui, null);
                    if (Alive(current) && current.GetType().Name == "CMainMenuScreen") return current;
                }
                catch { }
            }
            return FindInScene("CMainMenuScreen");
        }

        /// <summary>The menu's startSubScreen field, or the start sub-screen found in the scene.</summary>
        private static object StartSub()
        {
            object menu = MenuScreen();
            // A destroyed or missing startSubScreen falls through to a scene search for any
            // CMainStartSubScreen.
            if (menu != null) { try { object s = menu.GetType().GetField("startSubScreen", BF)?.GetValue(menu); if (Alive(s)) return s; } catch { } }
            return FindInScene("CMainStartSubScreen");
        }

        private static object FindSubScreenByType(string typeName)
        {
            object menu = MenuScreen();
            if (menu == null) return null;
            try
            {
                IEnumerable subs = menu.GetType().GetField("subScreens", BF)?.GetValue(menu) as IEnumerable;
                if (subs == null) return null;
                foreach (object s in subs) if (Alive(s) && s.GetType().Name == typeName) return s;
            }
            catch { }
            return null;
        }

        private static object FindInScene(string typeName)
        {
            // FindObjectOfType can return a destroyed Unity object that compares equal to null.
            // The conditional turns that into a real null reference for the callers.
            try { Type t = TypeOf(typeName); if (t == null) return null; UnityEngine.Object o = UnityEngine.Object.FindObjectOfType(t); return o == null ? null : o; }
            catch { return null; }
        }

        /// <summary>
        /// Unity objects are tested with their overloaded inequality, which is false for destroyed
        /// objects. Any other non-null object counts as alive.
        /// </summary>
        private static bool Alive(object o) { if (o == null) return false; UnityEngine.Object uo = o as UnityEngine.Object; return !ReferenceEquals(uo, null) ? uo != null : true; }

        // --- reaching the menu's own routines --------------------------------------------------------------------

        private void InvokeOnStartSub(string method)
        {
            object sub = StartSub();
            if (sub == null) { Say("The main menu is not ready yet.", true); return; }
            Invoke0(sub, method);
        }

        private void InvokeOnMenuScreen(string method)
        {
            object menu = MenuScreen();
            if (menu == null) { Say("The main menu is not ready yet.", true); return; }
            Invoke0(menu, method);
        }

        /// <summary>
        /// A missing method throws instead of returning quietly, so Commit reports the entry as
        /// failed rather than staying silent. A null target returns without any message.
        /// </summary>
        private static void Invoke0(object target, string method)
        {
            if (target == null) return;
            MethodInfo m = target.GetType().GetMethod(method, BF, null, Type.EmptyTypes, null);
            if (m == null) throw new MissingMethodException(target.GetType().Name + "." + method);
            m.Invoke(target, null);
        }

        /// <summary>CMainStartSubScreen.category, the key the start sub-screen sits under in the menu's sub-screen
        /// dictionary.</summary>
        private static string StartCategory()
        {
            // Any failure, or an empty category, falls back to the "Start" constant.
            try { object s = StartSub(); string c = s?.GetType().GetField("category", BF)?.GetValue(s) as string; if (!string.IsNullOrEmpty(c)) return c; }
            catch { }
            return StartCategoryFallback;
        }

        /// <summary>Whether the menu's current sub-screen under the start category is still the one seen before the
        /// routine ran, that is, the routine did not take the menu anywhere.</summary>
        private static bool StillOnStartScreen(object startBefore)
        {
            // Every uncertain case returns false. Only the same object still sitting under the
            // start category counts as "did not open".
            if (startBefore == null) return false;
            object menu = MenuScreen();
            if (menu == null) return false;
            try
            {
                // currentSubScreen is read as a dictionary keyed by category, and the start
                // category's entry is compared by reference with the object captured before the
                // routine ran.
                IDictionary subs = menu.GetType().GetField("currentSubScreen", BF)?.GetValue(menu) as IDictionary;
                if (subs == null) return false;
                string cat = StartCategory();
                if (cat == null || !subs.Contains(cat)) return false;
                return ReferenceEquals(subs[cat], startBefore);
            }
            catch { return false; }
        }
    }
}
