/*
 * Builds the accessible list for the difficulty sub-screen. Rows come from a model object that
 * reads the game screen, and each row commits through the model's action. While bound, a guard
 * detaches four named game input actions, and Unbind restores them. Each BuildItems points the
 * model at the current screen, refreshes it and rebuilds the list. The list is built once during
 * Bind and again on the next frame. When the model yields no rows, a fallback reads the screen's
 * buttons field, with fixed names and descriptions. Cheats and Continue items close the list when
 * the game exposes them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Windowless;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Plugin;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Accessible Difficulty picker. Lists the difficulty rows read by the model and commits through each row's action.
    /// Falls back to the widget-walk path when the model reads nothing.
    /// </summary>
    public sealed class DifficultyBinder : IScreenBinder, IBinderContract
    {
        public string TargetTypeName { get { return "CGSDifficultySubScreen"; } }
        public string[] RequiredGameMembers
        {
            get
            {
                return new[] {
                    "CGameManager.Difficulties", "CGameManager.GetDifficultyLocalisedString", "CGameManager.DifficultyDescriptions",
                    "CGSDifficultySubScreen.ChooseDifficulty", "CGSDifficultySubScreen.buttons", "CGSDifficultySubScreen.cgsScreen", "CGSScreen.Difficulty"
                };
            }
        }

        private AccessibleScreen _screen;

        private readonly WindowlessDifficultyScreen _model = new WindowlessDifficultyScreen();
        private MonoBehaviour _target;
        private AccessibilityCore _core;
        private CActionMgrGuard _guard;
        /// <summary>
        /// Static, so the orientation header is spoken once for the whole process, not once per
        /// visit to the screen.
        /// </summary>
        private static bool s_orientationSpoken;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _target = gameScreen;
            _screen = new AccessibleScreen("Difficulty", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            // Assigned after Apply, so it replaces any back action Apply resolved, even with null
            // when ResolveBack finds none.
            _screen.BackAction = GsBack.ResolveBack(_target);
            // Detached before the model attaches and the list is built. A failure is logged and
            // binding carries on without the guard.
            try
            {
                _guard = new CActionMgrGuard();
                _guard.Detach(new[] { "INPUT_ACCEPT", "INPUT_GOBACK", "INPUT_CONTINUE", "INPUT_EXIT" });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            _model.Attach(core);
            _model.UseSubScreen(gameScreen);
            BuildItems();
            core.SetActiveScreen(_screen);
            if (!s_orientationSpoken)
            {
                s_orientationSpoken = true;
                core.Output(_model.Header(), SpeechPriority.UI);
            }
            // Builds a second time one frame later. It rechecks _screen and _target because Unbind
            // may have run in between, and it logs errors instead of letting them escape the frame
            // callback.
            Accessibility.AccessibilityHost.RunNextFrame(() => { try { if (_screen != null && _target != null) BuildItems(); } catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); } });
        }

        public void Unbind()
        {
            // Restores the detached input actions and ignores any error so the remaining fields
            // are still cleared.
            try { _guard?.Restore(); } catch { }
            _guard = null;
            _screen = null;
            _target = null;
            _core = null;
        }

        public void Refresh() { BuildItems(); }

        private void BuildItems()
        {
            if (_screen == null || _target == null) return;
            _model.UseSubScreen(_target);
            _model.RefreshFromGame();
            _screen.ClearItems();
            // An empty model is the only case that takes the fallback. That path still ends with
            // Cheats and Continue, so both paths end the list the same way.
            if (_model.Count == 0)
            {
                // Model read nothing — last-resort widget-walk with the hardcoded vanilla descriptions.
                BuildLegacyItems();
                AddContinue();
                return;
            }
            foreach (ModelRow row in _model.Rows)
            {
                // Each item holds its own row. The description is fetched lazily through the row's
                // Detail, and activation commits and then rebuilds so the new choice is read back.
                ModelRow captured = row;
                _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.ListItem)
                {
                    IsDisabled = false,
                    DescriptionProvider = () => captured.Detail != null ? captured.Detail() : null,
                    OnActivate = () => { if (captured.Commit != null) captured.Commit(); BuildItems(); }
                });
            }
            AddContinue();
        }

        private void AddContinue()
        {
            // Runs first, so Cheats always sits just above Continue. Continue appears only when
            // ResolveContinue returns an action.
            AddCheats();
            Action cont = GsContinue.ResolveContinue(_target);
            if (cont != null)
                _screen.AddItem(new AccessibleItem("Continue", ItemRole.Button, cont));
        }

        /// <summary>
        /// Exposes the screen's own Cheats button, invoking PressCheats when present and clicking the button otherwise.
        /// </summary>
        private void AddCheats()
        {
            try
            {
                if (_target == null) return;
                // Looks for the field whether public or not. With no cheatButton there is no item,
                // even if PressCheats exists.
                var btnF = _target.GetType().GetField("cheatButton", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var btn = btnF != null ? btnF.GetValue(_target) as Component : null;
                if (btn == null) return;
                var press = _target.GetType().GetMethod("PressCheats", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, Type.EmptyTypes, null);
                _screen.AddItem(new AccessibleItem("Cheats", ItemRole.Button, () =>
                {
                    // Prefers the parameterless PressCheats method and clicks the button only when
                    // that method is absent. Errors are logged rather than thrown.
                    try { if (press != null) press.Invoke(_target, null); else NguiClick.Click(btn); }
                    catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                })
                {
                    Description = "Opens the cheats list. Cheats are unlocked by playing, and using one forfeits your score and XP for the run."
                });
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        // ---------------------------------------------------------------------
        // Legacy widget-walk path (model-empty fallback)
        // ---------------------------------------------------------------------

        private void BuildLegacyItems()
        {
            Type t = _target.GetType();
            var buttonsF = t.GetField("buttons", BindingFlags.Public | BindingFlags.Instance);
            var chooseM = t.GetMethod("ChooseDifficulty", BindingFlags.Public | BindingFlags.Instance);
            System.Collections.IList buttons = buttonsF != null ? buttonsF.GetValue(_target) as System.Collections.IList : null;
            PIALog.Warn("DifficultyBinder: model empty, falling back to widget walk. buttons=" + (buttons != null ? buttons.Count : -1));
            // The index starts at the loop position and is replaced by the button's own difficulty
            // field when present. Example: an index of 7 has no level name or description, so it
            // is labelled "Difficulty 7" with no description.
            if (buttons != null && buttons.Count > 0)
            {
                int i = 0;
                foreach (object b in buttons)
                {
                    int idx = i;
                    try
                    {
                        var diff = b?.GetType().GetField("difficulty", BindingFlags.Public | BindingFlags.Instance);
                        if (diff != null) idx = Convert.ToInt32(diff.GetValue(b));
                    }
                    catch { }
                    string label = (idx >= 0 && idx < GameConstants.DifficultyLevels.Length) ? GameConstants.DifficultyLevels[idx] : "Difficulty " + idx;
                    string desc = (idx >= 0 && idx < DefaultDescriptions.Length) ? DefaultDescriptions[idx] : null;
                    var item = new AccessibleItem(label, ItemRole.ListItem, MakeLegacyChooseAction(chooseM, b, label))
                    {
                        Description = desc
                    };
                    _screen.AddItem(item);
                    i++;
                }
            }
            else
            {
                // With no buttons list, the fixed level names are listed with descriptions but get
                // no activation action.
                for (int i = 0; i < GameConstants.DifficultyLevels.Length; i++)
                {
                    var item = new AccessibleItem(GameConstants.DifficultyLevels[i], ItemRole.ListItem);
                    if (i < DefaultDescriptions.Length) item.Description = DefaultDescriptions[i];
                    _screen.AddItem(item);
                }
            }
        }

        /// <summary>
        /// Calls ChooseDifficulty with the button object and false. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        private Action MakeLegacyChooseAction(MethodInfo choose, object button, string label)
        {
            return () =>
            {
                try
                {
                    choose?.Invoke(_target, new object[] { button, false });
                    PIALog.Info("DifficultyBinder (legacy): ChooseDifficulty invoked for " + label);
                }
                catch (Exception ex) { PIALog.Error("ChooseDifficulty failed", ex); }
            };
        }

        /// <summary>Vanilla difficulty descriptions, one per level, used by the widget-walk fallback.</summary>
        private static readonly string[] DefaultDescriptions = new[] {
            "Casual: humans don't take action against your disease. Recommended for new players.",
            "Normal: standard difficulty. Doctors and governments respond at typical rates.",
            "Brutal: humans react faster, scientists work harder, hygiene is better.",
            "Mega Brutal: hardest setting. Genetic re-shuffles can wipe progress."
        };
    }
}
