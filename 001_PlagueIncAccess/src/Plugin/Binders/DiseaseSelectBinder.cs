/*
 * Turns the game's disease pick sub-screen into a spoken list. Bind detaches the game's accept,
 * back, continue and exit input through a guard, points the windowless model at the game screen
 * and builds the rows; Unbind restores that input. BuildItems runs at bind, again one frame later,
 * on Refresh and after each activation. Each run refreshes the model from the game and rebuilds
 * every item. When the model yields no rows, the rows come from the game screen's buttons field by
 * reflection, and selecting one calls the game's SelectDisease. Either way, a Continue button ends
 * the list when the game resolves one.
 */
using System;
using System.Reflection;
using PlagueIncAccess.Input;
using Accessibility;
using UnityEngine;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for CGSDiseaseSubScreen — the disease pick dialog. Rows come from the windowless
    /// disease-select model; when the model is empty the game's own button list is walked instead.
    /// </summary>
    public sealed class DiseaseSelectBinder : IScreenBinder, IBinderContract
    {
        public string TargetTypeName { get { return "CGSDiseaseSubScreen"; } }

        /// <summary>
        /// Only declared for the binder contract; nothing in this class reads the list.
        /// </summary>
        public string[] RequiredGameMembers { get { return new[] {
            "CGSDiseaseSubScreen.allDiseases", "CGSDiseaseSubScreen.GetButton",
            "CGSDiseaseSubScreen.SelectDisease", "CGSDiseaseSubScreen.selectedType",
            "CGSDiseaseSubScreen.buttons", "CGSScreen.DiseaseType",
            "CGSScreen.DiseaseTypesUnlocked", "CGameManager.ActiveDiseases",
            "CGameManager.DiseaseUnlockOrder" }; } }

        private AccessibleScreen _screen;
        private MonoBehaviour _target;
        private AccessibilityCore _core;
        private CActionMgrGuard _guard;
        /// <summary>
        /// Static, so the model header is spoken only on the first bind of any instance, not on
        /// every return to this screen.
        /// </summary>
        private static bool s_orientationSpoken;
        /// <summary>
        /// Created once per binder and reused across binds; each Bind re-attaches it to the core
        /// and to the current game screen.
        /// </summary>
        private readonly WindowlessDiseaseSelectScreen _model = new WindowlessDiseaseSelectScreen();

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _target = gameScreen;
            _screen = new AccessibleScreen("Disease Select", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            _screen.BackAction = GsBack.ResolveBack(_target);
            // Runs before the screen is made active. If resolving fails or throws, _guard stays
            // null and Unbind has nothing to restore.
            DetachCgsActionListeners();
            _model.Attach(core);
            // UseSubScreen is called here and again in every BuildItems, so the model always reads
            // the screen currently held in _target.
            _model.UseSubScreen(gameScreen);
            BuildItems();
            core.SetActiveScreen(_screen);

            if (!s_orientationSpoken)
            {
                s_orientationSpoken = true;
                core.Output(_model.Header(), SpeechPriority.UI);
            }

            // Rebuild once more on the next frame.
            Accessibility.AccessibilityHost.RunNextFrame(() =>
            {
                try
                {
                    // Unbind may run before this frame arrives and null _screen and _target, so
                    // the rebuild is skipped then. Exceptions are logged rather than propagated.
                    if (_screen != null && _target != null) BuildItems();
                }
                catch (Exception e)
                {
                    AccessibilityUtils.LogFatalError(e);
                }
            });
        }

        public void Unbind()
        {
            // Restore errors are swallowed so the remaining fields are still cleared. Clearing
            // _screen and _target also turns the pending next-frame rebuild into a no-op.
            try { _guard?.Restore(); }
            catch { }
            _guard = null;
            _screen = null;
            _target = null;
            _core = null;
        }

        public void Refresh()
        {
            BuildItems();
        }

        /// <summary>
        /// Detaches the game's accept / back / continue / exit input listeners while this screen
        /// is bound; Unbind restores them.
        /// </summary>
        private void DetachCgsActionListeners()
        {
            try
            {
                // The resolved screen only decides whether the guard is created. A null result
                // logs a warning and leaves the game's input attached.
                MonoBehaviour cgsScreen = GsContinue.ResolveCgsScreen(_target);
                if (cgsScreen == null)
                {
                    PIALog.Warn("DiseaseSelectBinder: CGSScreen not resolved for guard");
                    return;
                }
                _guard = new CActionMgrGuard();
                _guard.Detach(new[] { "INPUT_ACCEPT", "INPUT_GOBACK", "INPUT_CONTINUE", "INPUT_EXIT" },
                              new GameObject[0]);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        private void BuildItems()
        {
            // Returns quietly after Unbind, when these fields are null.
            if (_screen == null || _target == null) return;
            _model.UseSubScreen(_target);
            _model.RefreshFromGame();
            // Items are cleared and rebuilt in full each time, so labels, details and the row set
            // follow whatever the model now reports.
            _screen.ClearItems();

            // With zero model rows, the list is built from the game's button widgets instead;
            // Continue is still appended last.
            if (_model.Count == 0)
            {
                BuildLegacyItems();
                AddContinue();
                return;
            }

            foreach (ModelRow row in _model.Rows)
            {
                // Copied into a local so each lambda keeps its own row.
                ModelRow captured = row;
                // Selection state and detail are providers evaluated on demand rather than fixed
                // here, so they can follow the game without a rebuild. No model row is marked
                // disabled.
                _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.ListItem, null)
                {
                    IsDisabled = false,
                    IsSelectedProvider = () => _model.IsSelectedInGame(captured.Tag),
                    DescriptionProvider = () => captured.Detail != null ? captured.Detail() : null,
                    OnActivate = () =>
                    {
                        if (captured.Commit != null) captured.Commit();
                        // Rebuilding after Commit re-reads the model so labels and selection
                        // reflect the disease just chosen.
                        BuildItems();
                    }
                });
            }
            AddContinue();
        }

        private void AddContinue()
        {
            // ResolveContinue gives null when no continue action is found, and then no Continue
            // item is added.
            Action onContinue = GsContinue.ResolveContinue(_target);
            if (onContinue != null)
            {
                _screen.AddItem(new AccessibleItem("Continue", ItemRole.Button, onContinue));
            }
        }

        private void BuildLegacyItems()
        {
            var type = _target.GetType();
            // The field may be public or private. A missing field, or a value that is not an
            // IList, gives null, which is logged as count -1 below.
            var buttons = type.GetField("buttons", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                              ?.GetValue(_target) as System.Collections.IList;
            PIALog.Warn("DiseaseSelectBinder: model empty, falling back to widget walk. buttons=" +
                        (buttons != null ? buttons.Count : -1));
            if (buttons == null) return;

            foreach (object button in buttons)
            {
                // Null slots and buttons without a readable diseaseType are skipped. A failed
                // locked read leaves the button counted as unlocked.
                if (button == null) continue;
                var buttonType = button.GetType();
                object diseaseType = null;
                bool locked = false;

                try
                {
                    diseaseType = buttonType.GetField("diseaseType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                            ?.GetValue(button);
                }
                catch { }

                try
                {
                    object lockedRaw = buttonType.GetField("locked", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                                 ?.GetValue(button);
                    // Only a boxed bool true counts as locked; any other type, or a missing field,
                    // means unlocked.
                    locked = lockedRaw is bool && (bool)lockedRaw;
                }
                catch { }

                if (diseaseType == null) continue;

                string label = Prettify(diseaseType.ToString());
                Action select = MakeLegacySelectAction(button, locked, label);
                // Locked entries are not marked disabled. Their action speaks the lock message
                // instead of selecting, and Description carries the longer explanation.
                _screen.AddItem(new AccessibleItem(locked ? label + ", locked" : label, ItemRole.ListItem, select)
                {
                    IsDisabled = false,
                    Description = locked
                        ? "This disease is locked. Complete the previous disease type on Normal difficulty or higher to unlock it. Expansion diseases need the relevant content pack."
                        : null
                });
            }
        }

        private Action MakeLegacySelectAction(object button, bool locked, string label)
        {
            return () =>
            {
                // locked is captured when the item is built, so a button that unlocks later keeps
                // this behaviour until BuildItems runs again.
                if (locked)
                {
                    _core?.Output(label + " is locked. Complete the previous disease type on Normal difficulty or higher to unlock it.",
                                  SpeechPriority.Critical, null, true);
                    return;
                }
                try
                {
                    // Looked up on each activation against the current _target. If the target is
                    // gone or has no public SelectDisease, the null-conditional calls make this a
                    // no-op.
                    var select = _target?.GetType().GetMethod("SelectDisease", BindingFlags.Instance | BindingFlags.Public);
                    select?.Invoke(_target, new object[] { button, false, false });
                }
                catch (Exception e)
                {
                    AccessibilityUtils.LogFatalError(e);
                }
            };
        }

        private static string Prettify(string enumName)
        {
            // Null or empty gives Unknown. Otherwise underscores become spaces, everything is
            // lowercased and the first letter is capitalised, so SOME_TYPE becomes Some type.
            // Replace keeps the length, so spaced[0] exists.
            if (string.IsNullOrEmpty(enumName)) return "Unknown";
            string spaced = enumName.Replace('_', ' ').ToLowerInvariant();
            return char.ToUpperInvariant(spaced[0]) + spaced.Substring(1);
        }
    }
}
