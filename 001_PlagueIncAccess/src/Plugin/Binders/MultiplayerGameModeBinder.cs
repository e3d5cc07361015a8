/*
 * Presents the multiplayer mode picker as one adjustable item plus Play and Back buttons. It reads
 * and drives the game screen's public fields by reflection. Rebuild copies whichever of the three
 * mode toggles is on into _modeIndex. Left and Right step that index without wrapping, switch the
 * matching toggle on in the game, and one frame later speak the game's mode title and text. Enter
 * on the mode item clicks Play, or Next if Play is not active. RequiredGameMembers lists the
 * fields this reflection relies on.
 */
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders {
    public sealed class MultiplayerGameModeBinder : IScreenBinder, IBinderContract {
        private AccessibilityCore _core;
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;
        /// <summary>
        /// Index into s_modeLabels and s_modeFields, from 0 to 2. It keeps its previous value when
        /// no toggle reports true.
        /// </summary>
        private int _modeIndex;

        public string TargetTypeName { get { return "MultiplayerGameModeScreen"; } }
        public string[] RequiredGameMembers {
            get {
                return new string[] {
                    "MultiplayerGameModeScreen.quickMatch",
                    "MultiplayerGameModeScreen.coop",
                    "MultiplayerGameModeScreen.howToPlay",
                    "MultiplayerGameModeScreen.play",
                    "MultiplayerGameModeScreen.next",
                    "MultiplayerGameModeScreen.back",
                    "MultiplayerGameModeScreen.gameModeTitle",
                    "MultiplayerGameModeScreen.gameModeText",
                };
            }
        }

        /// <summary>
        /// Parallel to s_modeFields: the same index must name the same mode in both arrays.
        /// </summary>
        private static readonly string[] s_modeLabels = { "Quick match", "Coop", "How to play" };
        private static readonly string[] s_modeFields = { "quickMatch", "coop", "howToPlay" };

        /// <summary>
        /// When Left or Right arrives with nothing focused, focus moves to the "Game mode" item
        /// first, so the base handler sends the nudge to that item's OnLeft or OnRight.
        /// </summary>
        private sealed class ModeScreen : AccessibleScreen {
            public ModeScreen(PlagueIncAccess.Speech.SpeechMgr speech, InputMgr input)
                : base("Multiplayer", speech, input) { }

            public override void HandleAction(LogicalAction action) {
                if ((action == LogicalAction.NudgeLeft || action == LogicalAction.NudgeRight)
                    && Current == null) {
                    TryFocusLabel("Game mode");
                }
                base.HandleAction(action);
            }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen) {
            _core = core;
            _gameScreen = gameScreen;
            _screen = new ModeScreen(core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            // Arrow keys become nudges on this screen's context; the mode item consumes them
            // through CycleMode.
            _screen.Context.Bind((int)UnityEngine.KeyCode.LeftArrow, LogicalAction.NudgeLeft);
            _screen.Context.Bind((int)UnityEngine.KeyCode.RightArrow, LogicalAction.NudgeRight);
            Rebuild();
            core.SetActiveScreen(_screen);
        }

        public void Refresh() => Rebuild();

        public void Unbind() {
            _screen = null;
            _gameScreen = null;
            _core = null;
        }

        private void Rebuild() {
            if (_screen == null || _gameScreen == null) return;
            _screen.ClearItems();

            // Synced before the item is built, so ValueProvider reports the mode the game
            // currently has selected.
            SyncModeIndexFromGame();

            // Enter on this item calls ClickPlay. Its spoken value is the label at _modeIndex, and
            // its extra description is the game's current mode title and text.
            AccessibleItem mode = new AccessibleItem("Game mode", ItemRole.Slider,
                () => ClickPlay())
            {
                ValueProvider = () => s_modeLabels[_modeIndex],
                OnLeft = () => CycleMode(-1),
                OnRight = () => CycleMode(1),
                DescriptionProvider = () => ReadModeDetails(),
                Description = "Left and Right arrows change the mode. Enter starts it.",
            };
            _screen.AddItem(mode);

            // Each button is added only if its field exists and its object is active at the time
            // of the rebuild.
            AddButton("Play", "play");
            AddButton("Back", "back");
        }

        /// <summary>
        /// The first toggle whose "value" property is true wins. If none is true, the index stays
        /// as it was.
        /// </summary>
        private void SyncModeIndexFromGame() {
            for (int i = 0; i < s_modeFields.Length; i++) {
                Component c = GetComponentField(s_modeFields[i]);
                if (c == null) continue;
                try {
                    object v = c.GetType().GetProperty("value")?.GetValue(c, null);
                    if (v is bool && (bool)v) { _modeIndex = i; return; }
                } catch { }
            }
        }

        /// <summary>
        /// Does not wrap. From 0, a step of -1 gives -1, which is rejected with nothing spoken.
        /// From 0, a step of +1 gives 1, sets coop's value to true, and queues speech of the
        /// details.
        /// </summary>
        private void CycleMode(int dir) {
            int next = _modeIndex + dir;
            if (next < 0 || next >= s_modeFields.Length) return;
            _modeIndex = next;

            Component c = GetComponentField(s_modeFields[_modeIndex]);
            if (c != null) {
                try {
                    c.GetType().GetProperty("value")?.SetValue(c, true, null);
                } catch { }
            }

            // _core is read inside the callback, so an Unbind before the next frame makes it speak
            // nothing. Empty details are not spoken.
            AccessibilityHost.RunNextFrame(() => {
                SpeechMgr speech = _core?.Speech;
                if (speech == null) return;
                string detail = ReadModeDetails();
                if (!string.IsNullOrEmpty(detail))
                    speech.Speak(detail, SpeechPriority.UI, "mp-mode", false);
            });
        }

        /// <summary>
        /// Tries Play, then Next, each only when active in the hierarchy. If neither is active, it
        /// says that play is unavailable.
        /// </summary>
        private void ClickPlay() {
            Component play = GetComponentField("play");
            if (play != null && play.gameObject.activeInHierarchy) {
                NguiClick.Click(play);
                return;
            }
            Component next = GetComponentField("next");
            if (next != null && next.gameObject.activeInHierarchy) {
                NguiClick.Click(next);
                return;
            }
            _core?.Speech.Speak("Play is not available yet.",
                SpeechPriority.UI, null, true);
        }

        /// <summary>
        /// Joins title and text, e.g. "Coop. " followed by the text. With no title it returns the
        /// text alone, or "" if both are missing.
        /// </summary>
        private string ReadModeDetails() {
            string title = ReadLabelText("gameModeTitle");
            string details = ReadLabelText("gameModeText");
            if (string.IsNullOrEmpty(title)) return details ?? "";
            return string.IsNullOrEmpty(details) ? title : title + ". " + details;
        }

        private string ReadLabelText(string fieldName) {
            try {
                Component lbl = GetComponentField(fieldName);
                return lbl?.GetType().GetProperty("text")?.GetValue(lbl, null) as string;
            } catch { return null; }
        }

        /// <summary>
        /// Only public instance fields are found. A missing field, a value that is not a Component,
        /// or any exception, including a null _gameScreen, gives null.
        /// </summary>
        private Component GetComponentField(string fieldName) {
            try {
                FieldInfo f = _gameScreen.GetType().GetField(fieldName,
                    BindingFlags.Public | BindingFlags.Instance);
                return f?.GetValue(_gameScreen) as Component;
            } catch { return null; }
        }

        private void AddButton(string label, string fieldName) {
            Component btn = GetComponentField(fieldName);
            if (btn == null) return;
            if (!btn.gameObject.activeInHierarchy) return;
            _screen.AddItem(new AccessibleItem(label, ItemRole.Button,
                () => NguiClick.Click(btn)));
        }
    }
}
