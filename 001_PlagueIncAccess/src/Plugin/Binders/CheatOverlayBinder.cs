/*
 * Presents the game's cheat overlay as a list of toggle rows taken from a windowless cheat model.
 * Bind builds the screen and applies the shared key map. It rebinds Space to reading the current
 * item, detaches the overlay's continue action, attaches the model and builds the items; a second
 * build then runs on the next frame. BuildItems refreshes the model from the overlay, recreates
 * every item and refocuses the model's cursor row, and activating a toggle commits it and
 * rebuilds. Unbind clears the model's overlay, restores the detached action and drops references,
 * so any pending rebuild does nothing.
 */
using System;
using Accessibility;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for CGSCheatOverlay.
    /// </summary>
    public sealed class CheatOverlayBinder : IScreenBinder, IBinderContract
    {
        public string TargetTypeName { get { return "CGSCheatOverlay"; } }

        public string[] RequiredGameMembers
        {
            get
            {
                return new string[]
                {
                    "CGSCheatOverlay.selectedCheats", "CGSCheatOverlay.toggles",
                    "CGSCheatOverlay.cheatSelected",
                    "CGameManager.CheatDescriptions", "CGameManager.localPlayerInfo",
                };
            }
        }

        /// <summary>
        /// Set to null by Unbind; BuildItems and the deferred rebuild both test it so that they
        /// stop once the binder is unbound.
        /// </summary>
        private AccessibleScreen _screen;

        /// <summary>
        /// Created once per binder instance and reused across binds; its Overlay is reassigned
        /// before every Refresh.
        /// </summary>
        private readonly WindowlessCheatScreen _model = new WindowlessCheatScreen();

        private UnityEngine.MonoBehaviour _overlay;
        private AccessibilityCore _core;
        /// <summary>
        /// Holds the game input actions detached in Bind so that Unbind can put them back.
        /// </summary>
        private readonly CActionMgrGuard _guard = new CActionMgrGuard();

        public void Bind(AccessibilityCore core, UnityEngine.MonoBehaviour gameScreen)
        {
            _core = core;
            _overlay = gameScreen;

            _screen = new AccessibleScreen("Cheats", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, allowTabCycle: true, hasSlider: false);
            // Space explains the cheat; the overlay's own Continue (Space) would save and close it,
            // so it is held until Unbind restores it.
            _screen.Context.Bind(UnityEngine.KeyCode.Space, PlagueIncAccess.Input.LogicalAction.ReadCurrent);
            // Only INPUT_CONTINUE is detached, and only on the overlay's own GameObject.
            _guard.Detach(new[] { "INPUT_CONTINUE" }, gameScreen.gameObject);

            _model.Attach(core);
            _model.Overlay = gameScreen;
            BuildItems();

            core.SetActiveScreen(_screen);
            core.Output("Cheats. Up and Down move, Enter turns a cheat on or off, Space explains it. Cheats forfeit your score and XP.",
                SpeechPriority.UI, group: null, interrupt: true);

            // Builds once more a frame later, after the overlay has had a frame to update; the
            // null checks skip this if Unbind ran first.
            AccessibilityHost.RunNextFrame(() =>
            {
                try
                {
                    if (_screen == null || _overlay == null) return;
                    BuildItems();
                }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            });
        }

        public void Refresh()
        {
            BuildItems();
        }

        public void Unbind()
        {
            // Each cleanup step has its own try, so a failure in one still lets the others run and
            // the references get cleared.
            try { _model.Overlay = null; } catch { }
            try { _guard.Restore(); } catch { }
            _screen = null;
            _overlay = null;
            _core = null;
        }

        private void BuildItems()
        {
            if (_screen == null || _overlay == null) return;
            _model.Overlay = _overlay;
            _model.Refresh();

            _screen.ClearItems();

            foreach (ModelRow row in _model.Rows)
            {
                // A per-iteration copy, so each lambda keeps its own row.
                ModelRow captured = row;
                // A row with a Commit becomes a toggle; a row without one is static text with no
                // activate action.
                _screen.AddItem(new AccessibleItem(
                    captured.Label,
                    captured.Commit != null ? ItemRole.Toggle : ItemRole.StaticText)
                {
                    Group = captured.Group,
                    IsDisabled = false,
                    DescriptionProvider = () => captured.Detail?.Invoke(),
                    OnActivate = captured.Commit == null
                        ? (Action)null
                        : () =>
                        {
                            captured.Commit();
                            // Re-render so the rows reflect the new selection set.
                            BuildItems();
                        },
                });
            }

            // When the model gives nothing focusable, all items are replaced by one notice, so the
            // screen is never left empty.
            if (_screen.ItemCount == 0 || !_screen.HasFocusableItem())
            {
                _screen.ClearItems();
                _screen.AddItem(new AccessibleItem(
                    "No cheats are available on this screen.", ItemRole.StaticText));
                PIALog.Warn("CheatOverlayBinder: model produced no focusable rows.");
            }
            else
            {
                // BuildItems recreates every item, so focus is restored by the label of the
                // model's cursor row; a cursor outside the row range, such as -1, leaves focus as
                // the screen sets it.
                int focused = _model.Cursor;
                if (focused >= 0 && focused < _model.Rows.Count)
                    _screen.TryFocusLabel(_model.Rows[focused].Label);
            }
        }
    }
}
