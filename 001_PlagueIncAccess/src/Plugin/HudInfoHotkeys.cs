/*
 * Binds function keys and punctuation keys to logical actions in a single input context, then
 * answers each action by reading the running game through reflection and speaking the result. The
 * constructor registers the bindings, pushes the context and subscribes OnAction, which routes
 * each action to one handler inside a catch-all. Shutdown removes that subscription. Handlers find
 * game objects by type and member name, such as World.instance and its first disease, CHUDScreen,
 * CGameManager, TutorialSystem and the AccessibilityMgr statics. A missing member gets a spoken
 * fallback instead of an error. The diagnostic handlers instead write the active screen, binder
 * and patch state, or a bounded walk of the scene hierarchy, to PIALog.
 */
using System;
using System.Reflection;
using System.Text;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Plugin;
using PlagueIncAccess.Plugin.Binders;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Plugin {
    /// <summary>
    /// No game values are cached between key presses; each readout looks up the world, disease or
    /// manager again when its action arrives, so it reflects the game as it is at that moment.
    /// </summary>
    public sealed class HudInfoHotkeys {
        /// <summary>
        /// Supplies the input layer, the speech output, the active screen and the enable toggle
        /// used by every handler; the constructor dereferences it at once, so it must not be null.
        /// </summary>
        private readonly AccessibilityCore _core;
        private readonly Action<string>    _log;
        /// <summary>
        /// The only context built here; it is pushed once in the constructor and holds every
        /// binding below.
        /// </summary>
        private readonly InputContext      _global;

        /// <summary>
        /// All bindings are registered before the context is pushed and before OnAction is
        /// subscribed, so the context is complete by the time input can reach it.
        /// </summary>
        public HudInfoHotkeys(AccessibilityCore core, Action<string> log = null) {
            _core = core;
            _log  = log;

            // The name given here is what DeepStateDump logs as InputContext.Top while this
            // context is on top.
            _global = new InputContext("Global HUD") { FallThrough = true };
            // Each plain function key maps to exactly one action. F1, F2, F3 and F12 are reused
            // below with modifier flags, and each such chord is a separate binding from the plain
            // key.
            _global.Bind(UnityEngine.KeyCode.F2,  LogicalAction.ReadDnaPoints);
            _global.Bind(UnityEngine.KeyCode.F3,  LogicalAction.ReadStats);
            _global.Bind(UnityEngine.KeyCode.F4,  LogicalAction.ReadCureProgress);
            _global.Bind(UnityEngine.KeyCode.F5,  LogicalAction.ReadLatestNews);
            _global.Bind(UnityEngine.KeyCode.F6,  LogicalAction.ReadDay);
            _global.Bind(UnityEngine.KeyCode.F7,  LogicalAction.ReadDiseaseSummary);
            _global.Bind(UnityEngine.KeyCode.F8,  LogicalAction.ToggleAccessibility);
            _global.Bind(UnityEngine.KeyCode.F9,  LogicalAction.ListAbilities);
            // F10 and Slash both raise ToggleMpChat, so either key opens or closes the chat
            // overlay.
            _global.Bind(UnityEngine.KeyCode.F10, LogicalAction.ToggleMpChat);
            _global.Bind(UnityEngine.KeyCode.Slash, LogicalAction.ToggleMpChat);
            _global.Bind(UnityEngine.KeyCode.F12, LogicalAction.DumpState);
            _global.Bind(UnityEngine.KeyCode.F1,  LogicalAction.PopBubbles);
            _global.Bind(UnityEngine.KeyCode.F11, LogicalAction.ToggleHelp);
            // Game-speed chords on F1-F3.
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F1, false, false, true), LogicalAction.GameTogglePause);
            // These chords set only the third KeyChord flag, which is all that separates them from
            // the plain F1 to F3 bindings for popping bubbles, DNA and stats.
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F2, false, false, true), LogicalAction.GameSlowDown);
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F3, false, false, true), LogicalAction.GameSpeedUp);

            // Notification buffer navigation. [ and ] cycle the
            // active type filter; , and . step through the queue. Stepping
            // past either end of the queue is a silent no-op.
            _global.Bind(UnityEngine.KeyCode.LeftBracket,  LogicalAction.BufferCycleTypePrev);
            _global.Bind(UnityEngine.KeyCode.RightBracket, LogicalAction.BufferCycleTypeNext);
            _global.Bind(UnityEngine.KeyCode.Comma,        LogicalAction.BufferPrev);
            _global.Bind(UnityEngine.KeyCode.Period,       LogicalAction.BufferNext);
            // Setting the first chord flag turns comma and period from single steps into jumps to
            // the oldest and newest buffer entries.
            _global.Bind(new KeyChord(UnityEngine.KeyCode.Comma,  true, false, false), LogicalAction.BufferToBeginning);
            _global.Bind(new KeyChord(UnityEngine.KeyCode.Period, true, false, false), LogicalAction.BufferToEnd);

            // F1 now carries five bindings, told apart by its flags: plain for PopBubbles, third
            // for pause, first for the tutorial step, first and second for skipping the whole
            // tutorial, and second alone for auto-pop.
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F1,  true, false, false), LogicalAction.TutorialReadStep);
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F1,  true, true, false),  LogicalAction.TutorialSkipAll);
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F1,  false, true, false), LogicalAction.ToggleAutoPop);
            // F12 with the first flag rebinds the active screen. Plain F12 speaks the short state,
            // and F12 with the second and third flags writes the full dump.
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F12, true, false, false), LogicalAction.SelfHeal);
            // Deep state dump for diagnostics.
            _global.Bind(new KeyChord(UnityEngine.KeyCode.F12, false, true, true),  LogicalAction.DeepStateDump);

            // OnAction receives whatever the input layer raises; any action the switch does not
            // list is ignored there.
            _core.Input.Push(_global);
            _core.Input.OnAction += OnAction;
        }

        /// <summary>
        /// Removes only the event handler. The context pushed in the constructor is not popped
        /// here, so its bindings stay registered.
        /// </summary>
        public void Shutdown() {
            _core.Input.OnAction -= OnAction;
        }

        /// <summary>
        /// Every action is logged before dispatch. The switch has no default branch, so an unlisted
        /// action has no effect. Any exception that escapes a handler goes to LogFatalError instead
        /// of propagating to the input layer, so one failing read does not break later key
        /// handling.
        /// </summary>
        private void OnAction(LogicalAction action) {
            PIALog.Info("HudInfoHotkeys.OnAction: " + action);
            try {
                switch (action) {
                    case LogicalAction.ReadDnaPoints:      SpeakDnaPoints(); break;
                    case LogicalAction.ReadStats:          SpeakWorldStats(); break;
                    case LogicalAction.ReadCureProgress:   SpeakCureProgress(); break;
                    case LogicalAction.ReadDay:            SpeakDay(); break;
                    case LogicalAction.ReadDiseaseSummary: SpeakDiseaseSummary(); break;
                    case LogicalAction.ReadLatestNews:     SpeakLatestNews(); break;
                    case LogicalAction.ListAbilities:      SpeakAbilityList(); break;
                    case LogicalAction.ToggleMpChat:       ToggleMpChat(); break;
                    // The only case handled inline; it flips the core's enabled state and speaks
                    // nothing here.
                    case LogicalAction.ToggleAccessibility: _core.ToggleEnabled(); break;
                    case LogicalAction.DumpState:          SpeakDiagnosticState(); break;
                    case LogicalAction.PopBubbles:         PopBubblesAndAnnounce(); break;
                    case LogicalAction.ToggleAutoPop:      ToggleAutoPop(); break;
                    case LogicalAction.SelfHeal:           SelfHeal(); break;
                    case LogicalAction.GameTogglePause:    ChangeSpeed(SpeedOp.Toggle); break;
                    case LogicalAction.GameSlowDown:       ChangeSpeed(SpeedOp.Down);   break;
                    case LogicalAction.GameSpeedUp:        ChangeSpeed(SpeedOp.Up);     break;
                    case LogicalAction.BufferCycleTypePrev:
                        // The notification queue calls return the text to speak. SpeakBuffer drops
                        // a null or empty result, so a call that yields nothing makes no sound.
                        SpeakBuffer(Accessibility.AccessibilityMgr.Notifications.CycleType(forward: false));
                        break;
                    case LogicalAction.BufferCycleTypeNext:
                        SpeakBuffer(Accessibility.AccessibilityMgr.Notifications.CycleType(forward: true));
                        break;
                    case LogicalAction.BufferPrev:
                        SpeakBuffer(Accessibility.AccessibilityMgr.Notifications.Previous());
                        break;
                    case LogicalAction.BufferNext:
                        SpeakBuffer(Accessibility.AccessibilityMgr.Notifications.Next());
                        break;
                    case LogicalAction.BufferToBeginning:
                        SpeakBuffer(Accessibility.AccessibilityMgr.Notifications.JumpToOldest());
                        break;
                    case LogicalAction.BufferToEnd:
                        SpeakBuffer(Accessibility.AccessibilityMgr.Notifications.JumpToNewest());
                        break;
                    case LogicalAction.TutorialReadStep:   ReadTutorialStep(); break;
                    case LogicalAction.TutorialSkipAll:    SkipTutorialAll(); break;
                    case LogicalAction.DeepStateDump:      DeepStateDump(); break;
                }
            } catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        /// <summary>
        /// Selects which CHUDScreen method ChangeSpeed calls; only Up and Down can use the SetSpeed
        /// fallback.
        /// </summary>
        private enum SpeedOp { Toggle, Up, Down }

        // ---------- reflection helpers ----------

        private object GetWorldInstance() {
            try {
                // Resolves the World type by name and reads its public static instance field. A
                // null at any step, or any exception, yields null, which callers treat as the game
                // world not being available.
                Type t = TypeCache.Resolve("World");
                return t == null ? null : t.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            } catch { return null; }
        }

        // Invokes a parameterless World count method; Convert.ToInt64
        // accepts both int and long return types. Returns -1 when the
        // method is missing or the call fails.
        private static long WorldCountLong(object w, string method) {
            try {
                if (w == null) return -1;
                // Only a public instance method with no parameters matches, so an overload that
                // takes arguments is not found. An int result of 1500 converts to 1500L, and a
                // null result converts to 0.
                var m = w.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
                if (m == null) return -1;
                object v = m.Invoke(w, null);
                return System.Convert.ToInt64(v);
            } catch { return -1; }
        }

        /// <summary>
        /// Treats the first entry of World.diseases as the player's disease. It returns null when
        /// there is no world, when the field is absent or is not an IList, or when the list is
        /// empty, so every caller checks for null first.
        /// </summary>
        private object GetPlayerDisease() {
            try {
                object w = GetWorldInstance(); if (w == null) return null;
                var diseases = w.GetType().GetField("diseases", BindingFlags.Public | BindingFlags.Instance)?.GetValue(w) as System.Collections.IList;
                if (diseases == null || diseases.Count == 0) return null;
                return diseases[0];
            } catch { return null; }
        }

        /// <summary>
        /// Speaks the disease's evolution point total as "N DNA". If neither property name exists,
        /// the value stays 0 and "0 DNA" is spoken; a read that throws speaks the failure message
        /// instead.
        /// </summary>
        private void SpeakDnaPoints() {
            object d = GetPlayerDisease();
            if (d == null) { _core.Speech.Speak("DNA not available", SpeechPriority.UI); return; }
            try {
                // evoPoints is a property, not a field.
                var pi = d.GetType().GetProperty("evoPoints", BindingFlags.Public | BindingFlags.Instance)
                      ?? d.GetType().GetProperty("evo_points", BindingFlags.Public | BindingFlags.Instance);
                // Convert.ToInt32 rounds a floating value to the nearest integer, with ties going
                // to even, before it is spoken.
                int v = pi != null ? System.Convert.ToInt32(pi.GetValue(d, null)) : 0;
                _core.Speech.Speak(v + " DNA", SpeechPriority.UI);
            } catch { _core.Speech.Speak("DNA read failed", SpeechPriority.UI); }
        }

        // The readout depends on the disease's mode. SIMIAN_FLU adds ape
        // stats, NECROA adds the Z-Day zombie count, FAKE_NEWS and CURE
        // read their own figures; every other mode speaks the infected
        // percentage plus World.GetTotalInfected / GetTotalDead counts.
        private void SpeakWorldStats() {
            // Both objects are required even though the SIMIAN_FLU branch never reads the world,
            // so a missing world silences every mode.
            object d = GetPlayerDisease();
            object w = GetWorldInstance();
            if (d == null || w == null) { _core.Speech.Speak("Stats not available", SpeechPriority.UI); return; }
            try {
                // The mode name is the ToString of diseaseType, so each case label must match an
                // enum member name exactly; a null name falls through to the default branch.
                string dt  = GetDlcModeName(d);
                long pop   = 0;
                // totalPopulation is a field, not a property.
                try { var pf = w.GetType().GetField("totalPopulation", BindingFlags.Public | BindingFlags.Instance); if (pf != null) pop = System.Convert.ToInt64(pf.GetValue(w)); } catch {}
                switch (dt) {
                    case "SIMIAN_FLU": {
                        // Percent values are stored as fractions and scaled by 100: 0.1234 becomes
                        // 12.34, which "{0:0.0}" speaks as "12.3". GetFloat returns 0 for any
                        // missing property, so an absent figure reads "0.0 percent" instead of
                        // failing.
                        float infH = GetFloat(d, "globalInfectedPercent") * 100f;
                        float infA = GetFloat(d, "apeTotalInfectedPerc")  * 100f;
                        float healA= GetFloat(d, "apeTotalHealthyPerc")   * 100f;
                        // The cast truncates, so an intelligence of 7.9 is spoken as 7.
                        int apeInt = (int) GetFloat(d, "apeIntelligence");
                        _core.Speech.Speak(string.Format(
                            "{0:0.0} percent humans infected. {1:0.0} percent apes infected, {2:0.0} percent healthy. Ape intelligence {3}.",
                            infH, infA, healA, apeInt), SpeechPriority.UI);
                        break;
                    }
                    case "NECROA": {
                        // GetBool checks fields, public or not, before public properties, while
                        // GetFloat only sees public properties.
                        bool z = GetBool(d, "zdayOrDone");
                        float infH = GetFloat(d, "globalInfectedPercent") * 100f;
                        // Try a property first, then the GetCurrentTotalZombie method.
                        long zomb = (long) GetFloat(d, "GetCurrentTotalZombie");
                        // When the property read yields zero, the parameterless method with the
                        // same name is called directly; a failed call leaves the count at 0.
                        if (zomb == 0) {
                            try {
                                var pi = d.GetType().GetMethod("GetCurrentTotalZombie", BindingFlags.Public | BindingFlags.Instance, null, System.Type.EmptyTypes, null);
                                if (pi != null) zomb = System.Convert.ToInt64(pi.Invoke(d, null));
                            } catch {}
                        }
                        // The zombie prefix appears only while the flag is true; otherwise the
                        // sentence starts with the infected percentage. "N0" groups digits by the
                        // current culture, so 1234567 reads "1,234,567" under an English culture.
                        string zNote = z ? string.Format("Z-Day active, {0:N0} zombies, ", zomb) : "";
                        _core.Speech.Speak(zNote + string.Format("{0:0.0} percent infected. World population {1:N0}.", infH, pop), SpeechPriority.UI);
                        break;
                    }
                    case "FAKE_NEWS": {
                        float infH = GetFloat(d, "globalInfectedPercent") * 100f;
                        float drop = GetFloat(d, "fakeNewsInformDropPercent") * 100f;
                        // The informed-drop figure is spoken before the infected figure, the
                        // reverse of the order in which the two are read.
                        _core.Speech.Speak(string.Format("{0:0.0} percent informed-drop. {1:0.0} percent infected.", drop, infH), SpeechPriority.UI);
                        break;
                    }
                    case "CURE": {
                        // The intel count goes through GetFloat and is truncated, which works
                        // whether the property holds an int or a float, because Convert.ToSingle
                        // accepts both.
                        int numIntel = (int) GetFloat(d, "numCountriesIntel");
                        float avgC = GetFloat(d, "globalAvgCompliance") * 100f;
                        _core.Speech.Speak(string.Format("{0} countries with intel. Global compliance {1:0.0} percent. World population {2:N0}.", numIntel, avgC, pop), SpeechPriority.UI);
                        break;
                    }
                    default: {
                        float infH = GetFloat(d, "globalInfectedPercent") * 100f;
                        // Each count is -1 when its method is missing or throws, and a negative
                        // count is left out of the sentence. With infected at 5000 and dead at -1,
                        // the output is "12.3 percent infected. 5,000 infected. World population
                        // ...".
                        long infT  = WorldCountLong(w, "GetTotalInfected");
                        long deadT = WorldCountLong(w, "GetTotalDead");
                        string counts = "";
                        if (infT >= 0) counts += string.Format(" {0:N0} infected.", infT);
                        if (deadT >= 0) counts += string.Format(" {0:N0} dead.", deadT);
                        _core.Speech.Speak(string.Format("{0:0.0} percent infected.{1} World population {2:N0}.", infH, counts, pop), SpeechPriority.UI);
                        break;
                    }
                }
            } catch { _core.Speech.Speak("Stats read failed", SpeechPriority.UI); }
        }

        // CURE mode speaks the vaccine stage instead of a percentage.
        // NEURAX adds whether transcendence has been achieved.
        private void SpeakCureProgress() {
            object d = GetPlayerDisease();
            if (d == null) { _core.Speech.Speak("Cure progress not available", SpeechPriority.UI); return; }
            try {
                // A null mode name matches neither special case and takes the generic percentage
                // path at the end.
                string dt = GetDlcModeName(d);
                if (dt == "CURE") {
                    // Non-public members are searched too, so a private vaccineStage property is
                    // still found.
                    PropertyInfo fi = d.GetType().GetProperty("vaccineStage", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                    // The stage is spoken through ToString, so an enum value reads as its member
                    // name. A missing property or a null value reads "unknown".
                    string stage = fi != null ? (fi.GetValue(d) ?? "unknown").ToString() : "unknown";
                    _core.Speech.Speak("Vaccine stage: " + stage + ".", SpeechPriority.UI);
                    return;
                }
                if (dt == "NEURAX") {
                    // A value of exactly 0 under the first name triggers a read under the second
                    // name. Where both are 0 the result stays 0. A value of 0.456 is spoken as
                    // "45.6 percent complete".
                    float pct = GetFloat(d, "cureCompletePercent");
                    if (pct == 0f) pct = GetFloat(d, "cureCompletePerc");
                    pct *= 100f;
                    // A missing flag reads as false and is spoken as "not yet".
                    bool tr = GetBool(d, "transcendenceFlag");
                    _core.Speech.Speak(string.Format("Cure {0:0.0} percent complete. Transcendence: {1}.", pct, tr ? "achieved" : "not yet"), SpeechPriority.UI);
                    return;
                }
                // Always speak a percent, even at zero, so the key never
                // goes silent.
                float cp = GetFloat(d, "cureCompletePercent");
                // Same two-name lookup as the NEURAX branch, so the generic path and the NEURAX
                // path agree on the percentage.
                if (cp == 0f) cp = GetFloat(d, "cureCompletePerc");
                cp *= 100f;
                _core.Speech.Speak(string.Format("Cure {0:0.0} percent complete", cp), SpeechPriority.UI);
            } catch { _core.Speech.Speak("Cure read failed", SpeechPriority.UI); }
        }

        /// <summary>
        /// Returns the ToString of diseaseType, or null when the property is missing, its value is
        /// null, or the read throws. Callers compare the result against string literals.
        /// </summary>
        private static string GetDlcModeName(object disease) {
            try {
                PropertyInfo fi = disease.GetType().GetProperty("diseaseType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                object dlc = fi != null ? fi.GetValue(disease) : null;
                return dlc == null ? null : dlc.ToString();
            } catch { return null; }
        }

        /// <summary>
        /// Returns false for a missing member, for a null obj (the exception is swallowed), and for
        /// a value that Convert.ToBoolean rejects, so callers cannot tell a false flag from an
        /// unreadable one.
        /// </summary>
        private static bool GetBool(object obj, string name) {
            try {
                FieldInfo fi = obj.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (fi != null) return System.Convert.ToBoolean(fi.GetValue(obj));
                PropertyInfo pi = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (pi != null) return System.Convert.ToBoolean(pi.GetValue(obj, null));
            } catch {}
            return false;
        }

        // F10 / Slash: toggle the multiplayer chat overlay via
        // CChatOverlay.Toggle() and speak a hint so the user knows the
        // chat is ready for typing. The game sets an overlay up (Init
        // gives it its game) only in a match against another player, not
        // against the computer; without one a notice is spoken instead.
        private void ToggleMpChat() {
            try {
                Type t = TypeCache.Resolve("CChatOverlay");
                // game is read as a non-public instance field. An overlay whose field is still
                // null is skipped, which is how an overlay that has been set up for a match is
                // told apart from idle copies.
                FieldInfo gameField = t != null ? t.GetField("game", BindingFlags.NonPublic | BindingFlags.Instance) : null;
                UnityEngine.Object overlay = null;
                if (gameField != null)
                    foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(t))
                        if (gameField.GetValue(o) != null) { overlay = o; break; }
                if (overlay == null) {
                    _core.Speech.Speak("Chat is only available in a match against another player.", SpeechPriority.UI);
                    return;
                }
                // The open state is read before toggling, so the message describes the result:
                // open before means the toggle closed the chat. If isOpen cannot be read, the chat
                // is taken as closed and the typing hint is spoken.
                bool wasOpen = false;
                try {
                    PropertyInfo openProp = t.GetProperty("isOpen", BindingFlags.Public | BindingFlags.Instance);
                    if (openProp != null) {
                        object v = openProp.GetValue(overlay, null);
                        if (v is bool) wasOpen = (bool)v;
                    }
                } catch {}
                MethodInfo tog = t.GetMethod("Toggle", BindingFlags.Public | BindingFlags.Instance);
                // Toggle is invoked with a single true argument, which must match its parameter
                // list or the call throws into the outer catch.
                tog?.Invoke(overlay, new object[] { true });
                _core.Speech.Speak(wasOpen ? "Chat closed." : "Chat open. Type your message and press Enter to send. Escape closes the chat.", SpeechPriority.UI);
            } catch (Exception e) {
                AccessibilityUtils.LogFatalError(e);
                _core.Speech.Speak("Chat could not be opened.", SpeechPriority.UI);
            }
        }

        /// <summary>
        /// Reads the public DiseaseTurn property of World; when the property is missing, the
        /// readout is "Day 0".
        /// </summary>
        private void SpeakDay() {
            object w = GetWorldInstance();
            if (w == null) { _core.Speech.Speak("Day not available", SpeechPriority.UI); return; }
            try {
                // DiseaseTurn is a property.
                PropertyInfo pi = w.GetType().GetProperty("DiseaseTurn", BindingFlags.Public | BindingFlags.Instance);
                int d = pi != null ? System.Convert.ToInt32(pi.GetValue(w, null)) : 0;
                _core.Speech.Speak("Day " + d, SpeechPriority.UI);
            } catch { _core.Speech.Speak("Day read failed", SpeechPriority.UI); }
        }

        private void SpeakLatestNews() {
            try {
                // Type.GetType with an unqualified name searches only the calling assembly and the
                // core library, so this finds AccessibilityMgr only because it lives in the same
                // assembly as this class.
                Type t = System.Type.GetType("Accessibility.AccessibilityMgr");
                MethodInfo m = t?.GetMethod("GetRecentNews", BindingFlags.Public | BindingFlags.Static);
                var list = m?.Invoke(null, null) as System.Collections.IEnumerable;
                if (list == null) { _core.Speech.Speak("No recent news.", SpeechPriority.UI); return; }
                // Only the first entry with non-empty Text is spoken, after which the method
                // returns. Entries are read through their public fields Text and Day.
                foreach (object entry in list) {
                    string text = entry?.GetType().GetField("Text")?.GetValue(entry) as string;
                    // Day must box an int for the unboxing cast, or the catch speaks the failure
                    // message. A missing field gives 0, which drops the prefix, while a Day of 42
                    // produces "Day 42: " followed by the text.
                    int day = (int)(entry?.GetType().GetField("Day")?.GetValue(entry) ?? 0);
                    if (string.IsNullOrEmpty(text)) continue;
                    string spoken = day > 0 ? "Day " + day + ": " + text : text;
                    _core.Speech.Speak(spoken, SpeechPriority.UI);
                    return;
                }
                _core.Speech.Speak("No recent news.", SpeechPriority.UI);
            } catch { _core.Speech.Speak("News read failed.", SpeechPriority.UI); }
        }

        private void SpeakAbilityList() {
            try {
                Type t = System.Type.GetType("Accessibility.AccessibilityMgr");
                // Reads a non-public static dictionary on AccessibilityMgr. A missing type or
                // field, or an empty dictionary, all lead to "No abilities yet."
                FieldInfo fi = t?.GetField("s_abilityByKey", BindingFlags.NonPublic | BindingFlags.Static);
                var dict = fi?.GetValue(null) as System.Collections.IDictionary;
                if (dict == null || dict.Count == 0) { _core.Speech.Speak("No abilities yet.", SpeechPriority.UI); return; }
                var sb = new System.Text.StringBuilder();
                sb.Append("Abilities. ");
                // Produces one sentence per entry, in the dictionary's enumeration order, using
                // the ToString of each key and value; two entries produce "Abilities. Key 1: A.
                // Key 2: B. ".
                foreach (object k in dict.Keys) {
                    sb.Append("Key ");
                    sb.Append(k);
                    sb.Append(": ");
                    sb.Append(dict[k]);
                    sb.Append(". ");
                }
                _core.Speech.Speak(sb.ToString(), SpeechPriority.UI);
            } catch { _core.Speech.Speak("Ability list unavailable.", SpeechPriority.UI); }
        }

        /// <summary>
        /// Spoken counterpart of DeepStateDump. The same text is also written to the log with an
        /// "F12 STATE" prefix, so what the user heard can be matched against the log afterwards.
        /// </summary>
        private void SpeakDiagnosticState() {
            try {
                var sb = new System.Text.StringBuilder();
                AccessibleScreen s = _core.ActiveScreen;
                if (s == null)
                    sb.Append("No active screen. Try F8 to toggle accessibility, or press Backspace to back out.");
                else {
                    sb.Append(s.Name);
                    var f = s.Current;
                    // A focused item with a null Label is spoken as "unlabeled".
                    sb.Append(f == null ? ", no focus" : ", focus " + (f.Label ?? "unlabeled"));
                    // BLOCKED is appended only when the input layer exists and reports blocked; a
                    // null input layer counts as not blocked.
                    if (_core.Input?.IsBlocked ?? false) sb.Append(", BLOCKED");
                    sb.Append('.');
                }
                string msg = sb.ToString();
                // Uses Critical priority, unlike the UI priority of the game readouts.
                _core.Speech.Speak(msg, SpeechPriority.Critical);
                PIALog.Info("F12 STATE: " + msg);
            } catch (Exception ex) {
                _core.Speech.Speak("Diagnostic failed.", SpeechPriority.UI);
                PIALog.Error("SpeakDiagnosticState", ex);
            }
        }

        // Chord-bound state dump: active screen and items, binder state,
        // input state, Harmony patches and game state, all written
        // through PIALog.Info.
        private void DeepStateDump() {
            try {
                // After the screen section, each section has its own try, so a failure is logged
                // under that section's name and the dump continues. Only a failure in the header
                // or the screen items falls to the outer catch and ends the dump.
                PIALog.Info("==================== DEEP STATE DUMP ====================");
                PIALog.Info("PIE access version: 1.9.68");
                // Null-conditional access throughout lets the dump run even when the core or its
                // reader is missing.
                PIALog.Info("Speech backend: " + (_core?.Reader?.Name ?? "<null>"));

                var s = _core?.ActiveScreen;
                if (s == null) PIALog.Info("ActiveScreen: <null>");
                else {
                    PIALog.Info("ActiveScreen: '" + s.Name + "' (Type=" + s.GetType().Name + ")");
                    PIALog.Info("  ItemCount: " + s.ItemCount);
                    var cur = s.Current;
                    PIALog.Info("  Current: " + (cur == null ? "<null>" : ("'" + cur.Label + "' (role=" + cur.Role + ")")));
                    // Every index up to ItemCount is visited, including null items, so gaps show
                    // at their positions. The handler flags only record whether a delegate is
                    // attached, not what it does.
                    for (int i = 0; i < s.ItemCount; i++) {
                        var it = s.GetItemAt(i);
                        if (it == null) PIALog.Info("  [" + i + "] <null>");
                        else PIALog.Info("  [" + i + "] '" + it.Label + "' role=" + it.Role
                            + " disabled=" + it.IsDisabled
                            + " onActivate=" + (it.OnActivate != null)
                            + " onFocus=" + (it.OnFocus != null)
                            + " onLeft="  + (it.OnLeft  != null)
                            + " onRight=" + (it.OnRight != null)
                            + " hasDesc=" + (!string.IsNullOrEmpty(it.Description) || it.DescriptionProvider != null)
                            + " group=" + (it.Group ?? "-"));
                    }
                }

                // AccessibilityMgr internal state — useful when binder dispatch
                // is not firing as expected. Both reads are best-effort.
                try {
                    // Passing false makes GetType return null instead of throwing when the type
                    // cannot be found.
                    Type mgrType = Type.GetType("Accessibility.AccessibilityMgr", false);
                    if (mgrType != null) {
                        var activeKey   = mgrType.GetField("s_activeBinder",      BindingFlags.NonPublic | BindingFlags.Static);
                        var activeInst  = mgrType.GetField("s_activeInstance",    BindingFlags.NonPublic | BindingFlags.Static);
                        var bgKey       = mgrType.GetField("s_backgroundBinder",  BindingFlags.NonPublic | BindingFlags.Static);
                        var bgInst      = mgrType.GetField("s_backgroundInstance",BindingFlags.NonPublic | BindingFlags.Static);
                        var binders     = mgrType.GetField("s_binders",           BindingFlags.NonPublic | BindingFlags.Static);
                        // Only the runtime type names of these four values are logged, not their
                        // contents.
                        object a = activeKey?.GetValue(null);
                        object ai = activeInst?.GetValue(null);
                        object bg = bgKey?.GetValue(null);
                        object bgi = bgInst?.GetValue(null);
                        PIALog.Info("AccessibilityMgr.s_activeBinder: " + (a?.GetType().Name ?? "<null>"));
                        PIALog.Info("AccessibilityMgr.s_activeInstance: " + (ai?.GetType().Name ?? "<null>"));
                        PIALog.Info("AccessibilityMgr.s_backgroundBinder: " + (bg?.GetType().Name ?? "<null>"));
                        PIALog.Info("AccessibilityMgr.s_backgroundInstance: " + (bgi?.GetType().Name ?? "<null>"));
                        var dict = binders?.GetValue(null) as System.Collections.IDictionary;
                        // A missing field, or one that is not a dictionary, is logged as "0
                        // registered".
                        PIALog.Info("AccessibilityMgr.s_binders: " + (dict?.Count ?? 0) + " registered");
                    }
                } catch (Exception ex) { PIALog.Error("dump AccessibilityMgr", ex); }

                // Input state.
                PIALog.Info("InputContext.IsBlocked: " + _core?.Input?.IsBlocked);
                // The top context is logged by name; it reads "Global HUD" while the context
                // created in the constructor is on top.
                PIALog.Info("InputContext.Top: " + (_core?.Input?.Top?.Name ?? "<null>"));

                // Harmony patches — best-effort, reported as not loaded if
                // the 0Harmony assembly cannot be found.
                try {
                    // The assembly-qualified name lets GetType look in the 0Harmony assembly. The
                    // result of GetAllPatchedMethods is enumerated only to count its entries.
                    Type hType = Type.GetType("HarmonyLib.Harmony, 0Harmony", false);
                    if (hType != null) {
                        var m = hType.GetMethod("GetAllPatchedMethods", BindingFlags.Public | BindingFlags.Static);
                        var iter = m?.Invoke(null, null) as System.Collections.IEnumerable;
                        int n = 0;
                        if (iter != null) foreach (var _ in iter) n++;
                        PIALog.Info("Harmony: " + n + " methods patched total.");
                    } else PIALog.Info("Harmony: not loaded");
                } catch (Exception ex) { PIALog.Error("dump Harmony", ex); }

                // Game state — only meaningful during a match.
                try {
                    // Repeats the World lookup inline so the log can tell a missing world apart
                    // from a world without a player disease.
                    Type worldType = TypeCache.Resolve("World");
                    FieldInfo wInst = worldType?.GetField("instance", BindingFlags.Public | BindingFlags.Static);
                    object w = wInst?.GetValue(null);
                    PIALog.Info("World.instance: " + (w == null ? "<null>" : "alive"));
                    object d = GetPlayerDisease();
                    if (d != null) {
                        // The disease name falls back to "?" when the name field is missing or
                        // does not hold a string.
                        string dName = d.GetType().GetField("name", BindingFlags.Public | BindingFlags.Instance)?.GetValue(d) as string ?? "?";
                        object dlc = d.GetType().GetProperty("diseaseType", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(d);
                        PIALog.Info("Player disease: name='" + dName + "' type=" + (dlc?.ToString() ?? "?"));
                    }
                } catch (Exception ex) { PIALog.Error("dump game state", ex); }

                // UnityExplorer presence.
                try {
                    // Presence is checked by assembly-qualified type name without throwing, so an
                    // absent tool is logged as false.
                    Type ux = Type.GetType("UnityExplorer.ExplorerStandalone, UnityExplorer.STANDALONE.Mono", false);
                    PIALog.Info("UnityExplorer loaded: " + (ux != null));
                } catch {}

                PIALog.Info("================== END DEEP STATE DUMP ==================");
                // Spoken once all sections have run, even if some of them logged errors. Only an
                // exception outside the per-section guards speaks the failure text with its
                // message.
                _core?.Speech?.Speak("State dump written to log.", SpeechPriority.Critical);
            } catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
                _core?.Speech?.Speak("Dump failed: " + ex.Message, SpeechPriority.Critical);
            }
        }

        // ---------------------------------------------------------------
        // Scene-tree dump — logs every active GameObject in the loaded
        // scenes (up to 4000 nodes, depth 20) with its interesting
        // scripts, visible text and interactive component tags.
        // Read-only: walks the scene and never mutates it.
        // ---------------------------------------------------------------
        public void DumpScreenTree() {
            // The traversal is bounded by one shared node counter: the loops stop once 4000 nodes
            // have been logged, and the closing line adds TRUNCATED when that limit is reached.
            try {
                PIALog.Info("==================== SCREEN TREE DUMP ====================");
                PIALog.Info("PIE access 1.9.68");
                var s = _core?.ActiveScreen;
                PIALog.Info("Mod ActiveScreen: " + (s == null ? "<null>" : ("'" + s.Name + "' items=" + s.ItemCount + " current='" + (s.Current?.Label ?? "<none>") + "'")));
                int nodes = 0;
                int sceneCount = UnityEngine.SceneManagement.SceneManager.sceneCount;
                // Scenes are visited in SceneManager order. Scenes that are not loaded are
                // skipped, and only active root objects start a walk.
                for (int si = 0; si < sceneCount && nodes < 4000; si++) {
                    var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(si);
                    if (!scene.isLoaded) continue;
                    var roots = scene.GetRootGameObjects();
                    foreach (var go in roots) {
                        if (go == null || !go.activeInHierarchy) continue;
                        // nodes is passed by ref, so every recursive call adds to the same running
                        // total that the outer loops check.
                        WalkNode(go.transform, 0, 20, ref nodes, 4000);
                        if (nodes >= 4000) break;
                    }
                }
                // The final count includes every logged node, so a full run reads "(4000 nodes,
                // TRUNCATED)".
                PIALog.Info("==================== END SCREEN TREE (" + nodes + " nodes" + (nodes >= 4000 ? ", TRUNCATED" : "") + ") ====================");
                _core?.Speech?.Speak("Screen tree dumped to log.", SpeechPriority.Critical);
            } catch (Exception ex) {
                AccessibilityUtils.LogFatalError(ex);
                _core?.Speech?.Speak("Screen dump failed.", SpeechPriority.Critical);
            }
        }

        /// <summary>
        /// Pre-order depth-first walk that logs a node before its children. Depth starts at 0 and
        /// the test is depth &gt; maxDepth, so depths 0 through 20, which is 21 levels, are logged.
        /// An inactive object cuts off its whole subtree.
        /// </summary>
        private static void WalkNode(UnityEngine.Transform t, int depth, int maxDepth, ref int nodes, int maxNodes) {
            if (t == null || nodes >= maxNodes || depth > maxDepth) return;
            UnityEngine.GameObject go = t.gameObject;
            if (go == null || !go.activeInHierarchy) return;
            // Two spaces per level, so a node at depth 3 is indented six spaces and the log shows
            // the hierarchy by indentation alone.
            string indent = new string(' ', depth * 2);
            string text = ExtractText(go);
            string tags = ExtractTags(go);
            string scripts = ExtractScripts(go);
            // A line is the object name followed by script=, text= in quotes and the tags in
            // brackets, each part left out when empty.
            string line = indent + go.name;
            if (!string.IsNullOrEmpty(scripts)) line += "  script=" + scripts;
            if (!string.IsNullOrEmpty(text))    line += "  text=\"" + text + "\"";
            if (!string.IsNullOrEmpty(tags))    line += "  [" + tags + "]";
            PIALog.Info(line);
            nodes++;
            int kids = t.childCount;
            // The child loop also checks the limit, so no new child is started once the cap is
            // reached partway through a parent.
            for (int i = 0; i < kids && nodes < maxNodes; i++) WalkNode(t.GetChild(i), depth + 1, maxDepth, ref nodes, maxNodes);
        }

        // Names of the node's components whose type name suggests a
        // screen, menu, panel, manager or similar script — how the real
        // class behind an opaque GameObject is found.
        private static string ExtractScripts(UnityEngine.GameObject go) {
            // Matches by type-name suffix or substring, so any component with such a name counts;
            // a type named PauseMenu matches by its "Menu" suffix. Returns null instead of an
            // empty string when nothing matches. Null component entries are skipped.
            try {
                System.Text.StringBuilder sb = null;
                var comps = go.GetComponents<UnityEngine.Component>();
                for (int i = 0; i < comps.Length; i++) {
                    UnityEngine.Component c = comps[i];
                    if (c == null) continue;
                    string tn = c.GetType().Name;
                    bool interesting = tn.EndsWith("Screen") || tn.EndsWith("SubScreen") || tn.EndsWith("Overlay")
                                    || tn.EndsWith("Menu") || tn.EndsWith("Manager") || tn.EndsWith("Controller")
                                    || tn.EndsWith("Panel") || tn.EndsWith("Popup") || tn.EndsWith("UI")
                                    || tn.Contains("Multiplayer") || tn.Contains("Lobby") || tn.Contains("Coop")
                                    || tn.Contains("GameMode");
                    if (!interesting) continue;
                    if (sb == null) sb = new System.Text.StringBuilder();
                    if (sb.Length > 0) sb.Append(',');
                    sb.Append(tn);
                }
                return sb != null ? sb.ToString() : null;
            } catch { return null; }
        }

        /// <summary>
        /// Returns the text of the first component, in component order, whose type name qualifies
        /// and whose "text" property holds a non-empty string. A qualifying type without such a
        /// property is passed over, because the property lookup returns null.
        /// </summary>
        private static string ExtractText(UnityEngine.GameObject go) {
            // Reads the "text" property of label-like components via reflection.
            try {
                var components = go.GetComponents<UnityEngine.Component>();
                for (int i = 0; i < components.Length; i++) {
                    UnityEngine.Component c = components[i];
                    if (c == null) continue;
                    string tn = c.GetType().Name;
                    if (tn == "UILabel" || tn == "UIInput" || tn == "UI2DSprite"
                        || tn.Contains("Label") || tn.Contains("Text")) {
                        PropertyInfo pi = c.GetType().GetProperty("text");
                        object val = pi?.GetValue(c, null);
                        if (val is string s && !string.IsNullOrEmpty(s))
                            return s.Replace("\n", " ").Replace("\r", " ").Trim();
                    }
                }
            } catch {}
            return null;
        }

        /// <summary>
        /// Returns an empty string, not null, when nothing matches; WalkNode treats both the same.
        /// Each component adds at most one tag, so a UIButton plus a BoxCollider produces
        /// "button,clickable".
        /// </summary>
        private static string ExtractTags(UnityEngine.GameObject go) {
            // Tag a node by its interactive components: a node that
            // carries a button or toggle component is something the
            // user could click; a node that is just a transform is layout.
            try {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                var comps = go.GetComponents<UnityEngine.Component>();
                for (int i = 0; i < comps.Length; i++) {
                    UnityEngine.Component c = comps[i];
                    if (c == null) continue;
                    string tn = c.GetType().Name;
                    string tag = null;
                    // Exact names are tested before the "Collider" substring, so a component with
                    // one of these exact names never reaches the clickable branch.
                    if (tn == "UIButton" || tn == "UIButtonMessage" || tn == "UIImageButton") tag = "button";
                    else if (tn == "UIToggle")    tag = "toggle";
                    else if (tn == "UISlider")    tag = "slider";
                    else if (tn == "UIInput")     tag = "input";
                    else if (tn == "UIWidgetContainer") tag = "widget";
                    else if (tn.Contains("Collider")) tag = "clickable";
                    if (tag == null) continue;
                    if (sb.Length > 0) sb.Append(',');
                    sb.Append(tag);
                }
                return sb.ToString();
            } catch { return null; }
        }

        // Self-heal: rebind the active screen through
        // AccessibilityMgr.ForceRebindActiveScreen(). Use when the mod's
        // screen state has drifted from the game's.
        private void SelfHeal() {
            // ForceRebindActiveScreen is looked up among both public and non-public static methods
            // of AccessibilityMgr.
            try {
                Type mgr = System.Type.GetType("Accessibility.AccessibilityMgr");
                // When the method is missing, a spoken notice reports that self-heal is
                // unavailable instead of failing silently.
                MethodInfo sb = mgr?.GetMethod("ForceRebindActiveScreen", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (sb != null) {
                    sb.Invoke(null, null);
                    _core.Speech.Speak("Reset. Re-bound active screen.", SpeechPriority.Critical);
                } else {
                    _core.Speech.Speak("Self-heal unavailable.", SpeechPriority.Critical);
                }
            } catch (Exception e) {
                AccessibilityUtils.LogFatalError(e);
                _core.Speech.Speak("Self-heal failed: " + e.Message, SpeechPriority.Critical);
            }
        }

        /// <summary>
        /// Game-speed control through CHUDScreen.ToggleSpeed /
        /// IncreaseSpeed / DecreaseSpeed, falling back to SetSpeed(int)
        /// when the call leaves CGameManager.WantedSpeed unchanged.
        /// </summary>
        private void ChangeSpeed(SpeedOp op) {
            // Logged on entry so the log shows the action arrived even when a check below returns
            // early.
            PIALog.Info("ChangeSpeed op=" + op + " — Alt+F-key dispatched.");
            try {
                Type hud = TypeCache.Resolve("CHUDScreen");
                if (hud == null) {
                    PIALog.Warn("ChangeSpeed: CHUDScreen type not resolved.");
                    _core.Speech.Speak("Time controls only work in gameplay.", SpeechPriority.UI);
                    return;
                }
                // A null instance means no HUD object is set up, which is reported as the game not
                // running.
                var inst = hud.GetField("instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
                if (inst == null) {
                    PIALog.Warn("ChangeSpeed: CHUDScreen.instance is null (between screens?).");
                    _core.Speech.Speak("Game not running.", SpeechPriority.UI);
                    return;
                }
                // Each operation maps to one non-public instance method on CHUDScreen, looked up
                // by name.
                string method = op == SpeedOp.Toggle ? "ToggleSpeed"
                              : op == SpeedOp.Up     ? "IncreaseSpeed"
                                                     : "DecreaseSpeed";
                var m = hud.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
                if (m == null) {
                    PIALog.Warn("ChangeSpeed: " + method + " method not found.");
                    _core.Speech.Speak("Speed control unavailable.", SpeechPriority.UI);
                    return;
                }
                // Pass CONTROL.START as the control argument.
                Type controlEnum = m.GetParameters()[0].ParameterType;
                object start = null;
                // If "START" is not a member name, Enum.Parse throws and the value is built from
                // the underlying number 1 instead.
                try { start = System.Enum.Parse(controlEnum, "START"); }
                catch { start = System.Enum.ToObject(controlEnum, 1); }

                // The speed is read before and after the call through CGameManager.WantedSpeed, so
                // the fallback can detect a call that changed nothing; -1 means unreadable.
                int prev = ReadCurrentSpeed();
                m.Invoke(inst, new object[] { start });
                int now = ReadCurrentSpeed();
                PIALog.Info("ChangeSpeed " + op + ": " + prev + " → " + now);

                // Fallback: if the call was a silent no-op, set the
                // neighbouring speed preset directly.
                if (prev == now && op != SpeedOp.Toggle && prev >= 0) {
                    // Example: prev 1 with Up and no change gives target 2, so SetSpeed(2) is
                    // called. With prev 3 and Up, min(3, 4) is 3, which equals prev, so nothing
                    // happens; Down at 0 works the same way. Toggle never falls back, and neither
                    // does an unreadable speed.
                    int target = op == SpeedOp.Up ? Math.Min(3, prev + 1) : Math.Max(0, prev - 1);
                    if (target != prev) {
                        MethodInfo sbm = hud.GetMethod("SetSpeed", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(int) }, null);
                        if (sbm != null) {
                            sbm.Invoke(inst, new object[] { target });
                            PIALog.Info("ChangeSpeed fallback SetSpeed(" + target + ") applied.");
                        } else {
                            PIALog.Warn("ChangeSpeed: SetSpeed(int) not found for fallback.");
                        }
                    }
                }
                // Announced after any fallback, so the spoken speed is the final value.
                AnnounceCurrentSpeed();
            } catch (Exception e) {
                AccessibilityUtils.LogFatalError(e);
                _core.Speech.Speak("Speed control failed.", SpeechPriority.UI);
            }
        }

        /// <summary>
        /// Returns WantedSpeed from the static CGameManager.game, or -1 when the type, the game,
        /// the property or the conversion fails. ChangeSpeed relies on -1 to skip its fallback.
        /// </summary>
        internal static int ReadCurrentSpeed() {
            try {
                Type cgm = TypeCache.Resolve("CGameManager");
                FieldInfo g = cgm?.GetField("game", BindingFlags.Public | BindingFlags.Static);
                object gm = g?.GetValue(null);
                if (gm == null) return -1;
                PropertyInfo pi = gm.GetType().GetProperty("WantedSpeed", BindingFlags.Public | BindingFlags.Instance);
                if (pi == null) return -1;
                return System.Convert.ToInt32(pi.GetValue(gm, null));
            } catch { return -1; }
        }

        private void ReadTutorialStep() {
            // TutorialSystem.IsModuleActive("") tells whether a tutorial
            // step is active; GetActiveModuleName() names it.
            try {
                // The type is resolved by name, so without a tutorial system the user hears a
                // notice instead of an error.
                Type t = TypeCache.Resolve("TutorialSystem");
                if (t == null) { _core.Speech.Speak("No tutorial system found.", SpeechPriority.UI); return; }
                var isActive = t.GetMethod("IsModuleActive", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null);
                // A missing IsModuleActive counts as inactive. The result is cast to bool, so any
                // other return type throws into the catch.
                bool active = isActive != null && (bool)isActive.Invoke(null, new object[] { "" });
                if (!active) { _core.Speech.Speak("No tutorial step currently active.", SpeechPriority.UI); return; }
                var getName = t.GetMethod("GetActiveModuleName", BindingFlags.Public | BindingFlags.Static);
                string name = getName?.Invoke(null, null) as string;
                // A null or empty module name is spoken as "(unnamed)".
                if (string.IsNullOrEmpty(name)) name = "(unnamed)";
                _core.Speech.Speak("Tutorial active. Module: " + name + ".", SpeechPriority.UI);
            } catch (Exception e) { AccessibilityUtils.LogFatalError(e); _core.Speech.Speak("Tutorial read failed.", SpeechPriority.UI); }
        }

        private void SkipTutorialAll() {
            try {
                Type t = TypeCache.Resolve("TutorialSystem");
                if (t == null) { _core.Speech.Speak("Cannot find tutorial system.", SpeechPriority.Critical); return; }
                // DisableTutorial must be a public static method with no arguments, since it is
                // invoked with none.
                var dt = t.GetMethod("DisableTutorial", BindingFlags.Public | BindingFlags.Static);
                if (dt == null) { _core.Speech.Speak("Tutorial skip unavailable.", SpeechPriority.UI); return; }
                // The confirmation is spoken at Critical priority and logged only after the call
                // returns, so a thrown call speaks the failure message instead.
                dt.Invoke(null, null);
                _core.Speech.Speak("Tutorial disabled. All remaining tutorial popups skipped.", SpeechPriority.Critical);
                PIALog.Info("TutorialSkipAll: TutorialSystem.DisableTutorial() invoked.");
            } catch (Exception e) { AccessibilityUtils.LogFatalError(e); _core.Speech.Speak("Tutorial skip failed.", SpeechPriority.UI); }
        }

        /// <summary>
        /// Any exception from speech is swallowed, so buffer navigation never reports an error
        /// aloud.
        /// </summary>
        private void SpeakBuffer(string text) {
            if (string.IsNullOrEmpty(text)) return;
            try { _core.Speech.Speak(text, SpeechPriority.UI); } catch { }
        }

        /// <summary>
        /// Follows the same lookup path as ReadCurrentSpeed but speaks instead of returning. A
        /// missing property gives -1, which is spoken as "Speed -1.", and an exception produces no
        /// speech at all.
        /// </summary>
        private void AnnounceCurrentSpeed() {
            try {
                Type cgm = TypeCache.Resolve("CGameManager");
                FieldInfo g = cgm?.GetField("game", BindingFlags.Public | BindingFlags.Static);
                object gm = g?.GetValue(null);
                if (gm == null) { _core.Speech.Speak("Game speed unknown.", SpeechPriority.UI); return; }
                PropertyInfo pi = gm.GetType().GetProperty("WantedSpeed", BindingFlags.Public | BindingFlags.Instance);
                int sp = pi != null ? System.Convert.ToInt32(pi.GetValue(gm, null)) : -1;
                // Values 0 to 3 have fixed labels; any other value is spoken as its number, so a
                // speed of 5 reads "Speed 5.".
                string label = sp == 0 ? "Game paused"
                             : sp == 1 ? "Speed normal"
                             : sp == 2 ? "Speed fast"
                             : sp == 3 ? "Speed very fast"
                             : "Speed " + sp;
                _core.Speech.Speak(label + ".", SpeechPriority.Critical);
            } catch { }
        }

        /// <summary>
        /// Nothing is spoken here on success, and a missing type or method ends the
        /// null-conditional chain with no call and no sound; only a thrown exception speaks.
        /// </summary>
        private void ToggleAutoPop() {
            try {
                Type t = System.Type.GetType("Accessibility.AccessibilityMgr");
                t?.GetMethod("ToggleAutoPopBubbles", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
            } catch (Exception e) { AccessibilityUtils.LogFatalError(e); _core.Speech.Speak("Toggle failed.", SpeechPriority.UI); }
        }

        private void PopBubblesAndAnnounce() {
            try {
                Type t = System.Type.GetType("Accessibility.AccessibilityMgr");
                MethodInfo m = t?.GetMethod("PopAllDnaBubbles", BindingFlags.Public | BindingFlags.Static);
                // A missing method yields null, which is treated as 0 and spoken as "No bubbles to
                // pop."; the result must box an int for the cast.
                int popped = (int)(m?.Invoke(null, null) ?? 0);
                // Singular and plural forms are chosen by count: 1 gives "Popped 1 bubble." and 3
                // gives "Popped 3 bubbles.".
                if (popped == 0) _core.Speech.Speak("No bubbles to pop.", SpeechPriority.UI);
                else _core.Speech.Speak(string.Format("Popped {0} bubble{1}.", popped, popped == 1 ? "" : "s"), SpeechPriority.UI);
            } catch (Exception e) { AccessibilityUtils.LogFatalError(e); _core.Speech.Speak("Pop failed.", SpeechPriority.UI); }
        }

        /// <summary>
        /// Unlike the percentages in SpeakWorldStats, these values are spoken raw at one decimal
        /// without scaling, so 3.14 reads "3.1".
        /// </summary>
        private void SpeakDiseaseSummary() {
            object d = GetPlayerDisease();
            if (d == null) { _core.Speech.Speak("Disease not available", SpeechPriority.UI); return; }
            try {
                // The name falls back to "Disease" when the name field is missing or does not hold
                // a string.
                string name = d.GetType().GetField("name", BindingFlags.Public | BindingFlags.Instance)?.GetValue(d) as string ?? "Disease";
                float infct = GetFloat(d, "globalInfectiousness");
                float sev   = GetFloat(d, "globalSeverity");
                float leth  = GetFloat(d, "globalLethality");
                float air   = GetFloat(d, "globalAirRate");
                float sea   = GetFloat(d, "globalSeaRate");
                float land  = GetFloat(d, "globalLandRate");
                _core.Speech.Speak(string.Format("{0}. Infectiousness {1:0.0}, severity {2:0.0}, lethality {3:0.0}. Air {4:0.0}, sea {5:0.0}, land {6:0.0}.",
                                                 name, infct, sev, leth, air, sea, land), SpeechPriority.UI);
            } catch { _core.Speech.Speak("Disease read failed", SpeechPriority.UI); }
        }

        /// <summary>
        /// Sees public instance properties only, never fields. A missing property, a null value or
        /// a failed conversion all give 0f, so a spoken 0 may mean unreadable.
        /// </summary>
        private static float GetFloat(object obj, string propName) {
            try {
                PropertyInfo pi = obj.GetType().GetProperty(propName, BindingFlags.Public | BindingFlags.Instance);
                if (pi == null) return 0f;
                object v = pi.GetValue(obj, null);
                return v == null ? 0f : System.Convert.ToSingle(v);
            } catch { return 0f; }
        }

        // ---------------------------------------------------------------
        // Returns the first UILabel text longer than one character found
        // under root, optionally skipping inactive subtrees.
        // ---------------------------------------------------------------
        private static string FindAnyUILabel(UnityEngine.Transform root, bool mustBeActive) {
            // Iterative depth-first search with an explicit stack. Children are pushed in index
            // order, so the last child is examined first. With mustBeActive, an inactive node is
            // skipped together with its subtree, because its children are never pushed.
            if (root == null) return null;
            var stack = new System.Collections.Generic.Stack<UnityEngine.Transform>();
            stack.Push(root);
            while (stack.Count > 0) {
                var t = stack.Pop();
                if (mustBeActive && !t.gameObject.activeInHierarchy) continue;
                var comps = t.GetComponents<UnityEngine.Component>();
                foreach (var c in comps) {
                    // Only components whose type name is exactly UILabel are read.
                    if (c == null || c.GetType().Name != "UILabel") continue;
                    try {
                        string text = c.GetType().GetProperty("text")?.GetValue(c, null) as string;
                        // The trimmed text must be longer than one character, so "A" and " x " are
                        // rejected while "OK" is accepted; the text is returned untrimmed.
                        if (!string.IsNullOrEmpty(text) && text.Trim().Length > 1) return text;
                    } catch { }
                }
                for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
            }
            return null;
        }
    }
}
