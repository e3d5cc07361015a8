/*
 * Mirrors the shared static WindowlessMainMenuScreen model as a list of buttons. Bind attaches the
 * core to the model, builds the items, and activates the screen. Each item's activation runs its
 * row's Commit and then rebuilds from a refreshed model, so labels follow any state the commit
 * changed.
 */
using Accessibility;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;

namespace PlagueIncAccess.Plugin.Binders {
    public sealed class MainMenuBinder : IScreenBinder {
        private static readonly
            PlagueIncAccess.Windowless.WindowlessMainMenuScreen Model
            = new PlagueIncAccess.Windowless.WindowlessMainMenuScreen();

        private AccessibleScreen _screen;
        private AccessibilityCore _core;
        /// <summary>
        /// Static, so the header and key help are spoken only on the first Bind in the process, not
        /// each time the main menu is re-entered.
        /// </summary>
        private static bool s_orientationSpoken;

        public string TargetTypeName { get { return "CMainStartSubScreen"; } }

        public void Bind(AccessibilityCore core, UnityEngine.MonoBehaviour gameScreen) {
            _core = core;
            _screen = new AccessibleScreen("Main Menu", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            Model.Attach(core);
            BuildItems();
            core.SetActiveScreen(_screen);
            if (!s_orientationSpoken) {
                s_orientationSpoken = true;
                core.Output(Model.Header()
                    + " Up and Down arrows navigate, Enter selects, type a letter to jump. Shift+Space reads what an option does.",
                    SpeechPriority.UI);
            }
        }

        /// <summary>
        /// Does nothing after Unbind. The model is refreshed before the old items are cleared, and
        /// each row is copied into a local so every lambda keeps its own row.
        /// </summary>
        private void BuildItems() {
            if (_screen == null) return;
            Model.Refresh();
            _screen.ClearItems();
            foreach (PlagueIncAccess.Windowless.ModelRow row in Model.Rows) {
                PlagueIncAccess.Windowless.ModelRow captured = row;
                _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.Button)
                {
                    DescriptionProvider = () => captured.Detail != null ? captured.Detail() : null,
                    OnActivate = () => {
                        if (captured.Commit != null) captured.Commit();
                        BuildItems();
                    },
                });
            }
        }

        public void Unbind() {
            _screen = null;
            _core = null;
        }

        public void Refresh() {
            BuildItems();
        }
    }
}
