using System;
using System.Collections.Generic;
using System.Diagnostics;
using PlagueIncAccess;
using PlagueIncAccess.Input;
using PlagueIncAccess.Plugin.Binders;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Accessibility
{
    /// <summary>
    /// Unity component that drives the accessibility layer each frame: queued actions first, then
    /// periodic polls, then keyboard routing to AccessibilityCore.
    /// </summary>
    public sealed class AccessibilityHost : MonoBehaviour
    {
        /// <summary>
        /// Static and unlocked, so RunNextFrame is meant to be called from the main thread; every
        /// action queued before the drain loop ends runs in that same frame.
        /// </summary>
        private static readonly Queue<Action> s_nextFrameActions = new Queue<Action>();

        /// <summary>
        /// Null actions are dropped here, so the drain loop never sees them.
        /// </summary>
        public static void RunNextFrame(Action a)
        { if (a != null) s_nextFrameActions.Enqueue(a); }

        /// <summary>
        /// Each poll keeps its own counter so the three 30-frame polls can be retimed
        /// independently.
        /// </summary>
        private int _uePollTick;
        private int _rebindPollTick;   // independent counter for the stale-listener poll
        private int _mpLobbyPollTick;  // for the MP lobby tick + zombie sweep
        /// <summary>
        /// Static, so the binder self-test runs at most once per process even if the host is
        /// recreated.
        /// </summary>
        private static bool s_selfTestDone;

        // ---- Modifier latching ----
        // Once a modifier is seen held, it is treated as held for a short
        // grace window after release, so a key pressed right after letting
        // go of the modifier still carries it.
        private const float LatchGraceSeconds = 0.4f;

        /// <summary>
        /// Latch state is static so ClearModifierLatches can reset it from outside without a host
        /// instance.
        /// </summary>
        private static bool s_shiftLatched;
        private static float s_shiftSeenAt = 0f;

        private static bool s_ctrlLatched;
        private static float s_ctrlSeenAt = 0f;

        private static bool s_altLatched;
        private static float s_altSeenAt = 0f;

        // Ctrl solo-tap (no other key in between) triggers the screen-tree dump.
        private bool _ctrlTapSolo;

        // Cached field info for UIInput.selection — a static in-game-UI
        // text-entry helper. Non-null while the player is typing a name.
        // Lazy-initialised; when the type can't be found, retries are
        // throttled rather than attempted every frame.
        private static System.Reflection.FieldInfo s_uiInputSelectionField;
        /// <summary>
        /// Counts down toward the next reflection lookup; it starts at zero, so the first call
        /// looks up straight away.
        /// </summary>
        private static int s_uiInputRetryIn;

        // Reset modifier latches whenever the Unity window loses focus.
        private void OnApplicationFocus(bool focused)
        {
            // Without this, a modifier released while the window is unfocused never sends a
            // GetKeyUp and could stay latched for the grace window.
            if (!focused) ClearModifierLatches();
        }

        /// <summary>
        /// Order matters: a held key refreshes the latch, a key-up clears it at once, and only
        /// otherwise does the 0.4s grace expire. Any exception clears the latch rather than leaving
        /// a stale modifier.
        /// </summary>
        private static void UpdateModifierLatch(KeyCode left, KeyCode right,
                                                ref bool latched, ref float seenAt)
        {
            try
            {
                bool now = UnityEngine.Input.GetKey(left) || UnityEngine.Input.GetKey(right);
                if (now)
                {
                    latched = true;
                    seenAt = UnityEngine.Time.unscaledTime;
                    return;
                }
                // If a GetKeyUp arrived for either side this frame, the
                // chord really ended — clear immediately.
                if (UnityEngine.Input.GetKeyUp(left) || UnityEngine.Input.GetKeyUp(right))
                {
                    latched = false;
                    return;
                }
                // No GetKeyUp yet but the key reads as not-held. Hold the latch
                // briefly in case the position update lags.
                if (latched && (UnityEngine.Time.unscaledTime - seenAt) > LatchGraceSeconds)
                    latched = false;
            }
            catch { latched = false; }
        }

        internal static void ClearModifierLatches()
        {
            s_shiftLatched = false;
            s_ctrlLatched  = false;
            s_altLatched   = false;
        }

        /// <summary>
        /// True while UIInput.selection is non-null. When UIInput or its field cannot be found,
        /// this returns false, so normal menu routing stays live.
        /// </summary>
        private static bool IsUIInputSelected()
        {
            try
            {
                if (s_uiInputSelectionField == null)
                {
                    // Throttle retries so we don't run reflection scans
                    // every frame. 600 frames ≈ 10s @ 60fps.
                    if (--s_uiInputRetryIn > 0) return false;
                    // Set before the lookup, so a failed lookup waits another 600 calls. Example:
                    // at 60 fps that is about 10s between attempts.
                    s_uiInputRetryIn = 600;

                    System.Type t = null;
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Some assemblies throw on type lookup; skip them and keep scanning.
                        try { t = asm.GetType("UIInput"); }
                        catch { continue; }
                        if (t != null) break;
                    }
                    if (t == null) return false;
                    s_uiInputSelectionField = t.GetField(
                        "selection",
                        System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.Static);
                    if (s_uiInputSelectionField == null) return false;
                }
                var val = s_uiInputSelectionField.GetValue(null);
                return val != null;
            }
            catch { return false; }
        }

        // Keys that still reach the game while text entry is active:
        // the function keys F1..F12. Everything else is swallowed during
        // text entry so our menu handlers can't fire over the player's typing.
        private static bool IsTextEntryPassthrough(KeyCode k)
        {
            // Relies on F1..F12 being contiguous in KeyCode; the range check covers all twelve.
            return k >= KeyCode.F1 && k <= KeyCode.F12;
        }

        // Commits or cancels an active UIInput text-entry session:
        // clears the static selection and UICamera's selected object,
        // then reports the resulting name.
        private static void CloseTextEntry(string verb)
        {
            try
            {
                System.Type t = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try { t = asm.GetType("UIInput"); }
                    catch { continue; }
                    if (t != null) break;
                }
                if (t == null) return;

                var selField = t.GetField(
                    "selection",
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.Static);
                // The value must be read before selection is cleared, because once it is null
                // there is no instance left to read.
                var sel = selField != null ? selField.GetValue(null) : null;
                string lastValue = null;
                if (sel != null)
                {
                    var valProp = t.GetProperty("value",
                        System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.Instance);
                    lastValue = valProp != null
                        ? (valProp.GetValue(sel, null) as string) : null;
                }

                selField?.SetValue(null, null);

                Type uiCamType = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try { uiCamType = asm.GetType("UICamera"); }
                    catch { continue; }
                    if (uiCamType != null) break;
                }
                var camSelectedProp = uiCamType?.GetProperty("selectedObject",
                    System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.Static);
                // Clears UICamera's focus as well, so the in-game input does not keep receiving
                // keystrokes after the session ends.
                camSelectedProp?.SetValue(null, null, null);

                var core = AccessibilityMgr.Core;
                if (core != null)
                {
                    bool hasName = !string.IsNullOrEmpty(lastValue);
                    // A null or empty name is spoken as "Name is empty" rather than as a blank.
                    string outMsg = hasName
                        ? verb + ". Name is " + lastValue + "."
                        : verb + ". Name is empty.";
                    core.Output(outMsg,
                        PlagueIncAccess.Speech.SpeechPriority.UI, null, true);
                }
            }
            catch (Exception ex)
            {
                PlagueIncAccess.AccessibilityUtils.LogFatalError(ex);
            }
        }

        /// <summary>
        /// Order matters: queued work runs before input, and when the core is null or disabled,
        /// everything after the polls is skipped.
        /// </summary>
        private void Update()
        {
            // 0. Run any actions queued via RunNextFrame.
            while (s_nextFrameActions.Count > 0)
            {
                // A failing action is logged and the drain continues, so one fault cannot block
                // the rest of the queue.
                try { s_nextFrameActions.Dequeue()?.Invoke(); }
                catch (Exception ex) { PlagueIncAccess.AccessibilityUtils.LogFatalError(ex); }
            }

            // 0a. Drain any delayed actions the binders queued.
            AccessibilityMgr.DrainDelayedActions();

            // 1. Tick the UnityExplorer polling every 30 frames.
            _uePollTick++;
            if (_uePollTick >= 30)
            {
                _uePollTick = 0;
                AccessibilityMgr.PollUnityExplorerVisibility();
            }

            // 1b. Stale-listener poll every 30 frames.
            _rebindPollTick++;
            if (_rebindPollTick >= 30)
            {
                _rebindPollTick = 0;
                AccessibilityMgr.PollRebindIfStale();
            }

            // 2. Self-test (binder method-shape sanity check).
            if (!s_selfTestDone && UnityEngine.Time.realtimeSinceStartup > 25f)
            {
                s_selfTestDone = true;
                AccessibilityMgr.RunBinderSelfTest(false);
            }

            // MP lobby tick while a lobby screen is bound, plus the
            // zombie-overlay sweep, every 30 frames.
            _mpLobbyPollTick++;
            if (_mpLobbyPollTick >= 30)
            {
                _mpLobbyPollTick = 0;
                if (AccessibilityMgr.CurrentBinder is MultiplayerLobbyBinder lobbyB)
                    try { lobbyB.LobbyTick(); } catch (Exception ex) { PlagueIncAccess.AccessibilityUtils.LogFatalError(ex); }
                if (AccessibilityMgr.OverlayStackEnabled)
                    try { AccessibilityMgr.SweepZombieOverlays(); } catch (Exception ex) { PlagueIncAccess.AccessibilityUtils.LogFatalError(ex); }
            }

            // 3. Poll keyboard and route to AccessibilityCore.
            var core = AccessibilityMgr.Core;
            // Until the core exists, no key is routed at all.
            if (core == null) return;

            // While the layer is disabled, only F8 is routed, so the
            // layer can re-enable itself.
            if (!core.Enabled)
            {
                // F8 goes through with no modifiers, so only a bare F8 press can re-enable the
                // layer.
                if (UnityEngine.Input.GetKeyDown(KeyCode.F8))
                {
                    core.OnKey(new KeyChord((int)KeyCode.F8, false, false, false));
                }
                return;
            }

            // ---- Modifier state with latching ----
            bool textEntryActive = IsUIInputSelected();
            UpdateModifierLatch(KeyCode.LeftShift, KeyCode.RightShift,
                                  ref s_shiftLatched, ref s_shiftSeenAt);
            UpdateModifierLatch(KeyCode.LeftControl, KeyCode.RightControl,
                                  ref s_ctrlLatched, ref s_ctrlSeenAt);
            UpdateModifierLatch(KeyCode.LeftAlt, KeyCode.RightAlt,
                                  ref s_altLatched, ref s_altSeenAt);
            // The live key state is ORed with the latch, so a modifier counts while held and for
            // up to 0.4s after release.
            bool shift = UnityEngine.Input.GetKey(KeyCode.LeftShift)
                          || UnityEngine.Input.GetKey(KeyCode.RightShift)
                          || s_shiftLatched;
            bool ctrl = UnityEngine.Input.GetKey(KeyCode.LeftControl)
                          || UnityEngine.Input.GetKey(KeyCode.RightControl)
                          || s_ctrlLatched;
            bool alt = UnityEngine.Input.GetKey(KeyCode.LeftAlt)
                          || UnityEngine.Input.GetKey(KeyCode.RightAlt)
                          || s_altLatched;

            // ---- Ctrl-press-and-release with no other key in between = UI dump ----
            // Suspended while text entry is open.
            if (!textEntryActive)
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.LeftControl)
                    || UnityEngine.Input.GetKeyDown(KeyCode.RightControl))
                {
                    // Any Ctrl press arms the tap. Any other key pressed while Ctrl is effective
                    // disarms it. The dump fires only if it is still armed when Ctrl fully
                    // releases.
                    _ctrlTapSolo = true;
                }
                else if (ctrl && _ctrlTapSolo && UnityEngine.Input.anyKeyDown)
                {
                    _ctrlTapSolo = false;   // real chord in progress
                }
                // The !ctrl check means a tap fires only once the latch has cleared as well, which
                // happens at once on GetKeyUp.
                if ((UnityEngine.Input.GetKeyUp(KeyCode.LeftControl)
                    || UnityEngine.Input.GetKeyUp(KeyCode.RightControl)) && !ctrl)
                {
                    if (_ctrlTapSolo)
                        AccessibilityMgr.DumpScreenTreeNow();
                    _ctrlTapSolo = false;
                }
            }

            // Walk the watched-key list once per frame. For every key that
            // just went down, route the chord to AccessibilityCore.
            int watchedCount = WatchedKeys.Length;
            for (int ki = 0; ki < watchedCount; ki++)
            {
                KeyCode k = WatchedKeys[ki];
                // Only the initial press is handled; held keys are not repeated here.
                if (!UnityEngine.Input.GetKeyDown(k)) continue;

                // When text entry is active, Enter / Escape commit or
                // cancel the edit, function keys pass through, and
                // everything else is swallowed.
                if (textEntryActive)
                {
                    if (k == KeyCode.Return || k == KeyCode.KeypadEnter)
                    {
                        // Enter and Escape are consumed by text entry and never reach core.OnKey. Enter
                        // closes next frame, so the input still sees it (its submit) whichever updates first.
                        RunNextFrame(() => CloseTextEntry("Saved"));
                        continue;
                    }
                    if (k == KeyCode.Escape)
                    {
                        CloseTextEntry("Cancelled");
                        continue;
                    }
                    if (!IsTextEntryPassthrough(k))
                        continue;
                }

                // A modifier key is not reported as carrying its own modifier.
                bool wantShiftOnThisKey = shift && k != KeyCode.LeftShift
                                                 && k != KeyCode.RightShift;
                bool wantCtrlOnThisKey  = ctrl  && k != KeyCode.LeftControl
                                                 && k != KeyCode.RightControl;
                bool wantAltOnThisKey   = alt   && k != KeyCode.LeftAlt
                                                 && k != KeyCode.RightAlt;

                // Timing covers Tab and any chord with a modifier; plain keys are not timed or
                // logged.
                Stopwatch chordSw = (k == KeyCode.Tab || wantAltOnThisKey
                                     || wantCtrlOnThisKey || wantShiftOnThisKey)
                    ? Stopwatch.StartNew()
                    : null;
                core.OnKey(new KeyChord((int)k, wantShiftOnThisKey,
                                         wantCtrlOnThisKey, wantAltOnThisKey));
                if (chordSw != null)
                {
                    chordSw.Stop();
                    long chordMs = chordSw.ElapsedMilliseconds;
                    string activeName = "none";
                    // Name lookup failures fall back to "none" so the diagnostic log line is still
                    // written.
                    try { activeName = core?.ActiveScreen?.Name ?? "none"; } catch { }
                    string detail = "Chord " + k.ToString()
                                  + " shift=" + wantShiftOnThisKey.ToString()
                                  + " ctrl="  + wantCtrlOnThisKey.ToString()
                                  + " alt="   + wantAltOnThisKey.ToString()
                                  + " | RAW ctrl=" + ctrl.ToString()
                                  + " shift="  + shift.ToString()
                                  + " alt="    + alt.ToString()
                                  + " | screen=" + activeName
                                  + " took " + chordMs.ToString() + "ms";
                    // Chords that take over 50ms are logged as warnings instead of info.
                    if (chordMs > 50)
                    {
                        PIALog.Warn("SLOW " + detail);
                    }
                    else
                    {
                        PIALog.Info(detail);
                    }
                }
            }

            // Letter and digit keys (only without Alt/Ctrl): during text
            // entry the typed character is echoed to speech; otherwise the
            // chord is routed via OnKey and, if unhandled and Shift is not
            // held, the character goes to OnText.
            if (!alt && !ctrl)
            {
                for (KeyCode k = KeyCode.A; k <= KeyCode.Z; k++)
                {
                    if (UnityEngine.Input.GetKeyDown(k))
                    {
                        // Relies on KeyCode.A..Z being contiguous. Example: KeyCode.C maps to 'c'.
                        char c = (char)('a' + ((int)k - (int)KeyCode.A));
                        if (textEntryActive)
                        {
                            try
                            {
                                core.Speech.Speak(
                                    shift ? char.ToUpperInvariant(c).ToString() : c.ToString(),
                                    PlagueIncAccess.Speech.SpeechPriority.UI,
                                    null, false);
                            }
                            catch { }
                        }
                        else
                        {
                            var chord = new PlagueIncAccess.Input.KeyChord((int)k,
                                shift, ctrl, alt);
                            // A key goes to OnText only if no handler consumed the chord and Shift
                            // is off, so Shift+letter is never typed as text.
                            if (!core.OnKey(chord) && !shift) core.OnText(c);
                        }
                    }
                }
                // Top-row digits 0-9.
                for (KeyCode k = KeyCode.Alpha0; k <= KeyCode.Alpha9; k++)
                {
                    if (UnityEngine.Input.GetKeyDown(k))
                    {
                        // Example: Alpha7 maps to '7'.
                        char c = (char)('0' + ((int)k - (int)KeyCode.Alpha0));
                        if (textEntryActive)
                        {
                            try
                            {
                                core.Speech.Speak(c.ToString(),
                                    PlagueIncAccess.Speech.SpeechPriority.UI,
                                    null, false);
                            }
                            catch { }
                        }
                        else
                        {
                            var chord = new PlagueIncAccess.Input.KeyChord((int)k,
                                shift, ctrl, alt);
                            if (!core.OnKey(chord) && !shift) core.OnText(c);
                        }
                    }
                }
                // Numpad digits 0-9, same rules as the top row.
                for (KeyCode k = KeyCode.Keypad0; k <= KeyCode.Keypad9; k++)
                {
                    if (UnityEngine.Input.GetKeyDown(k))
                    {
                        // Keypad digits give the same characters as top-row digits, so a screen's
                        // OnText cannot tell the two apart.
                        char c = (char)('0' + ((int)k - (int)KeyCode.Keypad0));
                        if (textEntryActive)
                        {
                            try
                            {
                                core.Speech.Speak(c.ToString(),
                                    PlagueIncAccess.Speech.SpeechPriority.UI,
                                    null, false);
                            }
                            catch { }
                        }
                        else
                        {
                            var chord = new PlagueIncAccess.Input.KeyChord((int)k,
                                shift, ctrl, alt);
                            if (!core.OnKey(chord) && !shift) core.OnText(c);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Letters and digits are not in this list because they are handled separately below. Shift
        /// and Alt are not watched either, so they never produce a chord themselves.
        /// </summary>
        private static readonly KeyCode[] WatchedKeys = new KeyCode[]
        {
            KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
            KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown,
            KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space,
            KeyCode.Escape, KeyCode.Tab, KeyCode.Backspace,
            KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4,
            KeyCode.F5, KeyCode.F6, KeyCode.F7, KeyCode.F8,
            KeyCode.F9, KeyCode.F10, KeyCode.F11, KeyCode.F12,
            KeyCode.LeftControl, KeyCode.RightControl,
            KeyCode.LeftBracket, KeyCode.RightBracket, KeyCode.Comma, KeyCode.Period,
            KeyCode.Slash
        };
    }
}
