/*
 * Gives the game-mode picker a spoken list built around a slider backed by
 * WindowlessGameModeScreen. Bind installs a ModeScreen, maps the arrows and Space, detaches the
 * page's accept and continue actions, attaches the model, and builds the items. Rebuild clears the
 * list and reads the game's state again; it runs at Bind, again on the next frame, on Refresh, and
 * after each commit. When the model reports no modes, Rebuild lists one toggle per mode field
 * instead. Toggles, labels and start buttons are found by public instance field name, and only
 * objects active in the hierarchy are counted.
 */
using System;
using System.Reflection;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using Accessibility;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Accessible screen for CMainNewSubScreen (game mode picker).
    /// Items:
    ///   Game mode    slider over the modes the selection model finds
    ///   Start        clicks whichever start button is active
    ///   Tutorial     starts the tutorial as the game's Q key does
    ///   Ultimate board game and Santa's little helper toggles.
    /// When the model finds no modes, one toggle per mode is listed instead.
    /// </summary>
    public sealed class NewGameBinder : IScreenBinder, IBinderContract
    {
        private AccessibilityCore _core;
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;
        /// <summary>
        /// This flag is static, so the header is spoken on the first Bind only and never again
        /// while the class stays loaded, whatever the instance.
        /// </summary>
        private static bool s_orientationSpoken;

        // Selection model behind the game mode slider.
        private readonly Windowless.WindowlessGameModeScreen _model = new Windowless.WindowlessGameModeScreen();
        private readonly CActionMgrGuard _guard = new CActionMgrGuard();

        private const string SliderHint = "Left and Right arrows change the mode. Enter starts it.";

        /// <summary>
        /// In the fallback list, toggles appear in this order; any entry whose field is missing or
        /// is not a Component is skipped.
        /// </summary>
        private static readonly (string field, string label)[] ModeToggles =
        {
            ("buttonClassic", "Classic"),
            ("buttonSpeed", "Speed run"),
            ("buttonCure", "The Cure"),
            ("buttonOutbreak", "Outbreak"),
            ("buttonOfficial", "Official scenarios"),
            ("buttonCustom", "Custom scenarios"),
            ("buttonTutorial", "Tutorial"),
            ("buttonUltimateBoardGame", "Ultimate board game"),
            ("buttonSantasLittleHelper", "Santa's little helper")
        };

        /// <summary>
        /// The order is a priority: ClickActiveStart clicks the first of these that is active in
        /// the hierarchy.
        /// </summary>
        private static readonly string[] StartButtons =
        {
            "buttonStart", "buttonStartCure", "buttonStartCureTutorial",
            "buttonStartOutbreak", "buttonStartSTWScenario", "buttonStartTutorial"
        };

        // Left/Right, Enter and Space with nothing focused move focus to the
        // mode slider before the action is handled.
        private sealed class ModeScreen : AccessibleScreen
        {
            public ModeScreen(PlagueIncAccess.Speech.SpeechMgr speech, PlagueIncAccess.Input.InputMgr input)
                : base("New Game", speech, input) { }

            /// <summary>
            /// With nothing focused, the slider is focused first, and the same action then goes to
            /// the base handler, so a single Left press can both focus the slider and move it.
            /// </summary>
            public override void HandleAction(LogicalAction action)
            {
                if ((action == LogicalAction.NudgeLeft || action == LogicalAction.NudgeRight
                     || action == LogicalAction.Activate || action == LogicalAction.ReadCurrent)
                    && Current == null)
                {
                    TryFocusLabel("Game mode");
                }
                base.HandleAction(action);
            }
        }

        public string TargetTypeName { get { return "CMainNewSubScreen"; } }

        /// <summary>
        /// Names the game members this binder reaches, each written as type and member.
        /// </summary>
        public string[] RequiredGameMembers
        {
            get
            {
                return new[]
                {
                    // Game members this screen depends on.
                    "CMainNewSubScreen.SetGameType",
                    "CMainNewSubScreen.Forward",
                    "CMainNewSubScreen.cureTheWorld",
                    "CMainNewSubScreen.buttonStart",
                    "CMainNewSubScreen.buttonClassic",
                    "CMainNewSubScreen.buttonSpeed",
                    "CMainNewSubScreen.buttonCure",
                    "CMainNewSubScreen.buttonOutbreak",
                    "CMainNewSubScreen.buttonOfficial",
                    "CMainNewSubScreen.buttonCustom",
                    "CMainNewSubScreen.PressTutorial",
                    "CGameManager.gameType",
                    "CGameManager.GameTypeNames"
                };
            }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _screen = new ModeScreen(core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, isList: false, hasTabs: false);

            // The Left and Right arrows change the mode on this page; Space reads its details.
            _screen.Context.Bind(KeyCode.LeftArrow, LogicalAction.NudgeLeft);
            _screen.Context.Bind(KeyCode.RightArrow, LogicalAction.NudgeRight);
            _screen.Context.Bind(KeyCode.Space, LogicalAction.ReadCurrent);
            // The page's own Enter and Space would start the mode as well; Unbind restores them.
            _guard.Detach(new[] { "INPUT_ACCEPT", "INPUT_CONTINUE" }, gameScreen.gameObject);

            // Attach runs before UseSubScreen, and both run before the first Rebuild reads the
            // model.
            _model.Attach(core);
            _model.UseSubScreen(gameScreen);
            Rebuild();

            core.SetActiveScreen(_screen);

            if (!s_orientationSpoken)
            {
                s_orientationSpoken = true;
                core.Output(_model.Header(), PlagueIncAccess.Speech.SpeechPriority.UI, null, false);
            }

            // Rebuild once more on the next frame, after the game has finished
            // setting up the page.
            AccessibilityHost.RunNextFrame(() =>
            {
                try
                {
                    // This check covers a deferred call that runs after Unbind has cleared the
                    // references.
                    if (_screen != null && _gameScreen != null) Rebuild();
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            });
        }

        public void Refresh() { Rebuild(); }

        public void Unbind()
        {
            _guard.Restore();
            _screen = null;
            _gameScreen = null;
            _core = null;
        }

        private void Rebuild()
        {
            // ClearItems runs before repopulating, so each build replaces the items instead of
            // adding to them.
            if (_screen == null || _gameScreen == null) return;
            _screen.ClearItems();

            // Re-resolve the subscreen and re-read the game's state on every
            // build.
            _model.UseSubScreen(_gameScreen);
            _model.RefreshFromGame();

            // A count of zero sends the build to the per-mode toggles and skips the slider,
            // Tutorial and extra toggles.
            if (_model.Count == 0)
            {
                BuildLegacyItems();
                return;
            }

            // Activating the slider commits the mode; Left and Right only move the model and speak
            // the result.
            _screen.AddItem(new AccessibleItem("Game mode", ItemRole.Slider, CommitSelectedMode)
            {
                ValueProvider = () => _model.Current(),
                OnLeft = () => AnnounceSlide(-1),
                OnRight = () => AnnounceSlide(1),
                DescriptionProvider = () =>
                {
                    string detail = _model.Detail();
                    // When the model has no detail for the mode, the arrow-key hint is read
                    // instead.
                    return string.IsNullOrEmpty(detail) ? SliderHint : detail;
                },
                Description = SliderHint
            });

            _screen.AddItem(new AccessibleItem("Start", ItemRole.Button, ClickActiveStart));

            _screen.AddItem(new AccessibleItem("Tutorial", ItemRole.Button, StartTutorial)
            {
                Description = "Starts the tutorial of the chosen mode, Classic or The Cure."
            });
            AddToggleItem("Ultimate board game", "buttonUltimateBoardGame", previewOnFocus: true);
            AddToggleItem("Santa's little helper", "buttonSantasLittleHelper", previewOnFocus: true);
        }

        // Moves one step and speaks the new mode on the next frame.
        private void AnnounceSlide(int direction)
        {
            // Slide returns the line to speak; an empty or null line, or an exception, means
            // nothing is spoken. The speech is queued for the next frame under the key
            // "sp-gamemode".
            string line = null;
            try { line = _model.Slide(direction); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            if (string.IsNullOrEmpty(line)) return;

            AccessibilityHost.RunNextFrame(() =>
            {
                try { _core?.Speech.Speak(line, PlagueIncAccess.Speech.SpeechPriority.UI, "sp-gamemode", false); }
                catch { }
            });
        }

        private void CommitSelectedMode()
        {
            try { _model.Commit(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            // The list is rebuilt even if Commit threw, so the items follow the game's state after
            // the attempt.
            try { if (_screen != null && _gameScreen != null) Rebuild(); }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        private void BuildLegacyItems()
        {
            _screen.AddItem(new AccessibleItem("Game modes", ItemRole.GroupHeader, null));

            foreach ((string field, string label) in ModeToggles)
            {
                AddToggleItem(label, field, previewOnFocus: true);
            }

            _screen.AddItem(new AccessibleItem("Start", ItemRole.Button, ClickActiveStart));
        }

        private void AddToggleItem(string label, string fieldName, bool previewOnFocus)
        {
            // Only public instance fields are searched; a missing field or a non-Component value
            // adds no item.
            FieldInfo field = _gameScreen.GetType().GetField(fieldName,
                BindingFlags.Public | BindingFlags.Instance);
            object obj = field?.GetValue(_gameScreen);
            Component toggle = obj as Component;
            if (toggle == null) return;

            // The disabled state is taken once at build time and is refreshed only by the next
            // Rebuild.
            bool disabled = !toggle.gameObject.activeInHierarchy;

            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () =>
            {
                // Activation sets the toggle's value property to true; it does not turn it off.
                try { toggle.GetType().GetProperty("value")?.SetValue(toggle, true, null); }
                catch { }
            })
            {
                ValueProvider = () =>
                {
                    try
                    {
                        object v = toggle.GetType().GetProperty("value")?.GetValue(toggle, null);
                        // Reads as "selected" only when the value is the boolean true; otherwise
                        // the item has no value text.
                        return (v is bool b && b) ? "selected" : null;
                    }
                    catch { return null; }
                },
                IsDisabled = disabled,
                OnFocus = previewOnFocus ? () =>
                {
                    try
                    {
                        // With preview on, moving focus onto a toggle selects it in the game, as
                        // activating it would.
                        toggle.GetType().GetProperty("value")?.SetValue(toggle, true, null);
                    }
                    catch { }
                } : (Action)null,
                // Reads the active mode title and description labels.
                DescriptionProvider = () =>
                {
                    string title = ReadFirstActiveLabel(new[] { "textTypeTitle", "textTypeTitleCure", "textTypeTitleSTWScenario" });
                    string text = ReadFirstActiveLabel(new[] { "textTypeDescription", "textTypeDescriptionCure", "textTypeDescriptionSTWScenario" });
                    // Joins the title and description with ". " when both exist; when one is empty
                    // it returns the other, and when both are empty it returns null.
                    if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(text)) return null;
                    if (string.IsNullOrEmpty(text)) return title;
                    if (string.IsNullOrEmpty(title)) return text;
                    return title + ". " + text;
                }
            });
        }

        private string ReadFirstActiveLabel(string[] candidateFields)
        {
            if (_gameScreen == null) return null;
            // Returns the text of the first candidate that is a Component, is active in the
            // hierarchy, and has non-empty text; candidates are tried in array order.
            foreach (string name in candidateFields)
            {
                FieldInfo f = _gameScreen.GetType().GetField(name,
                    BindingFlags.Public | BindingFlags.Instance);
                Component w = f?.GetValue(_gameScreen) as Component;
                if (w == null) continue;
                if (!w.gameObject.activeInHierarchy) continue;
                try
                {
                    string text = w.GetType().GetProperty("text")?.GetValue(w, null) as string;
                    if (!string.IsNullOrEmpty(text)) return text;
                }
                catch { }
            }
            return null;
        }

        // The game's Q key on this page: the tutorial of the chosen mode. The Cure's tutorial
        // is The Cure's: unowned, the row goes where Start goes, to the store page.
        private void StartTutorial()
        {
            // When The Cure is chosen but not owned, this row clicks the active start button
            // instead, as Start does.
            if (Windowless.WindowlessGameModeScreen.CureChosenUnowned()) { ClickActiveStart(); return; }
            MethodInfo press = _gameScreen?.GetType().GetMethod("PressTutorial", BindingFlags.NonPublic | BindingFlags.Instance);
            // The argument is the enum value whose underlying number is 0, built from the method's
            // own first parameter type; nothing is called if PressTutorial is not found.
            press?.Invoke(_gameScreen, new[] { Enum.ToObject(press.GetParameters()[0].ParameterType, 0) });
        }

        private void ClickActiveStart()
        {
            if (_gameScreen == null) return;
            // Only the first active start button is clicked. If none is active, the user hears
            // that Start is not available yet.
            foreach (string name in StartButtons)
            {
                FieldInfo f = _gameScreen.GetType().GetField(name,
                    BindingFlags.Public | BindingFlags.Instance);
                Component btn = f?.GetValue(_gameScreen) as Component;
                if (btn == null) continue;
                if (!btn.gameObject.activeInHierarchy) continue;
                NguiClick.Click(btn);
                return;
            }
            _core?.Speech.Speak("Start is not available yet.", PlagueIncAccess.Speech.SpeechPriority.UI, null, true);
        }
    }
}
