using System;
using System.Collections.Generic;
using PlagueIncAccess.Config;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.ScreenReader;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess
{
    /// <summary>
    /// Joins the layer's parts: the screen reader picked from the backend chain, the speech queue
    /// over it, the global input contexts, and the screen that keys and speech are about. A key
    /// goes, in order, to a pending notification (Enter), a shown popup UI, the global contexts,
    /// then the active screen's own context.
    /// </summary>
    public sealed class AccessibilityCore
    {
        static readonly InputContext s_uiKeys = CreateUiKeys();

        readonly List<AccessibleScreen> _overlays = new List<AccessibleScreen>();
        AccessibleScreen _screen;
        AccessibleUI _ui;
        Action _notification;

        public AccessibilityCore(AccessibilityConfig config, IScreenReaderBackend[] backends)
        {
            Config = config ?? new AccessibilityConfig();
            Reader = PlagueIncAccess.ScreenReader.ScreenReader.CreateWithFallback(backends ?? new IScreenReaderBackend[0]);
            Speech = new SpeechMgr(Reader);
            Input = new InputMgr();
            Enabled = Config.SpeechEnabled;
        }

        public AccessibilityConfig Config { get; }
        public PlagueIncAccess.ScreenReader.ScreenReader Reader { get; }
        public SpeechMgr Speech { get; }
        public InputMgr Input { get; }
        public bool Enabled { get; set; }

        /// <summary>The topmost pushed overlay, else the screen set last.</summary>
        public AccessibleScreen ActiveScreen => _overlays.Count > 0 ? _overlays[_overlays.Count - 1] : _screen;

        /// <summary>Makes a screen the active one, opens the input gate and names the screen.</summary>
        public void SetActiveScreen(AccessibleScreen screen)
        {
            _screen = screen;
            Input.IsBlocked = false;
            if (screen != null) Output(screen.Name, SpeechPriority.UI, interrupt: true);
        }

        public void PushOverlayScreen(AccessibleScreen screen)
        {
            if (screen == null) return;
            screen.IsOverlay = true;
            _overlays.Remove(screen);
            _overlays.Add(screen);
            Output(screen.Name, SpeechPriority.UI, interrupt: true);
        }

        public void PopOverlayScreen(AccessibleScreen screen) { _overlays.Remove(screen); }

        /// <summary>The old screen is gone and the new one not bound yet: keys wait for SetActiveScreen.</summary>
        public void TransitioningScreens() { Input.IsBlocked = true; }

        public void ResetInputGate() { Input.IsBlocked = false; }

        /// <summary>
        /// Speaks through the queue while the layer is enabled. key, coalesceKey, dedupKey and group
        /// all name the coalesce slot: a newer line with the same one replaces a queued older one.
        /// flush drops everything still queued first.
        /// </summary>
        public void Output(string text, SpeechPriority priority = SpeechPriority.UI, string key = null,
            bool interrupt = false, bool flush = false, string group = null, string coalesceKey = null,
            string dedupKey = null)
        {
            if (!Enabled || string.IsNullOrEmpty(text)) return;
            if (flush) Speech.FlushAll();
            Speech.Speak(text, priority, key ?? coalesceKey ?? dedupKey ?? group, interrupt);
        }

        /// <summary>Returns true when something took the key.</summary>
        public bool OnKey(KeyChord chord)
        {
            bool enter = (chord.KeyCode == (int)UnityEngine.KeyCode.Return || chord.KeyCode == (int)UnityEngine.KeyCode.KeypadEnter)
                         && !chord.Shift && !chord.Ctrl && !chord.Alt;
            if (enter && _notification != null)
            {
                Action dismiss = _notification;
                _notification = null;
                Run(dismiss);
                return true;
            }
            if (_ui != null && s_uiKeys.TryGetAction(chord, out LogicalAction uiAction) && HandleUiAction(uiAction)) return true;

            switch (Input.Route(chord))
            {
                case KeyRoute.Handled: return true;
                case KeyRoute.Blocked: return false;
            }
            AccessibleScreen screen = ActiveScreen;
            if (screen == null || !screen.Context.TryGetAction(chord, out LogicalAction action)) return false;
            screen.HandleAction(action);
            // Binders that act on keys of their own screen hear them on Input.OnAction, while that
            // screen is still the active one; the screen, which has the action already, is not
            // given it again through DispatchAction.
            if (ActiveScreen != screen) return true;
            _screenActionRaised = true;
            try { Input.Raise(action); }
            finally { _screenActionRaised = false; }
            return true;
        }

        bool _screenActionRaised;

        public void OnText(char ch)
        {
            if (_ui != null) { _ui.HandleAccessibleText(ch); return; }
            ActiveScreen?.HandleText(ch);
        }

        /// <summary>An action raised by a global context: the popup UI first, then the active screen.</summary>
        public void DispatchAction(LogicalAction action)
        {
            if (_screenActionRaised) return;
            if (_ui != null && HandleUiAction(action)) return;
            ActiveScreen?.HandleAction(action);
        }

        public void ShowUI(AccessibleUI ui)
        {
            _ui = ui;
            if (ui != null) Output(ui.GetFocusAnnouncement(), SpeechPriority.Gameplay, interrupt: true);
        }

        public void HideUI(AccessibleUI ui)
        {
            if (ReferenceEquals(_ui, ui)) _ui = null;
        }

        /// <summary>Arms a one-shot callback that the next plain Enter runs.</summary>
        public void SetNotification(Action onDismiss) { _notification = onDismiss; }

        public void ToggleEnabled()
        {
            // Speaks while still enabled when turning off, and once enabled when turning on.
            if (Enabled) Output("Accessibility off.", SpeechPriority.Critical, interrupt: true);
            Enabled = !Enabled;
            if (Enabled) Output("Accessibility on.", SpeechPriority.Critical, interrupt: true);
        }

        bool HandleUiAction(LogicalAction action)
        {
            AccessibleUI ui = _ui;
            if (ui.HandleAccessibleInput(action)) return true;
            if (action == LogicalAction.ReadCurrent || action == LogicalAction.ReadContext)
                Output(ui.GetFocusAnnouncement(), SpeechPriority.UI, interrupt: true);
            else if (action == LogicalAction.ToggleHelp)
                Output(ui.GetAccessibleHelp(), SpeechPriority.UI, interrupt: true);
            else return false;
            return true;
        }

        static InputContext CreateUiKeys()
        {
            var keys = new InputContext("Popup");
            keys.Bind(UnityEngine.KeyCode.Return, LogicalAction.Activate);
            keys.Bind(UnityEngine.KeyCode.KeypadEnter, LogicalAction.Activate);
            keys.Bind(UnityEngine.KeyCode.Space, LogicalAction.ReadCurrent);
            keys.Bind(UnityEngine.KeyCode.F11, LogicalAction.ToggleHelp);
            return keys;
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }
    }
}
