using System;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Presents the graph screen as a list of series. Activating a series drills into its detail,
    /// and Back folds the detail before leaving the screen.
    /// </summary>
    public sealed class GraphScreenBinder : IScreenBinder, IBinderContract
    {
        private readonly string _target;
        private readonly string _screenName;
        private readonly WindowlessGraphScreen _model = new WindowlessGraphScreen();

        private AccessibleScreen _screen;
        private MonoBehaviour _target_mb;
        private AccessibilityCore _core;
        private Action _exit;
        private readonly CActionMgrGuard _guard = new CActionMgrGuard();

        public GraphScreenBinder(string targetTypeName = "CGraphScreen", string screenName = "Graphs")
        {
            _target = targetTypeName;
            _screenName = screenName;
        }

        public string TargetTypeName => _target;

        // The model layer's reads against the game's clock, KPI snapshot,
        // cure config and persistent history — every one declared, so the
        // dry-run binds this screen against the game that will be loaded.
        public string[] RequiredGameMembers => new[]
        {
            "CGameManager.game",
            "CGameManager.localPlayerInfo",
            "IGame.gameHistory",
            "GameStats.turn",
            "GameStats.totalInfected",
            "GameStats.cureProgress",
            "GameStats.cureRequirements",
        };

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _target_mb = gameScreen;
            _screen = new AccessibleScreen(_screenName, core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, listNav: true, escapeBack: false);

            // The screen's own exit control is preferred. The CUIManager GoBack fallback is used
            // only when no exit field holds a value.
            _exit = BackButtonHelper.ResolveClickBack(gameScreen) ?? GoBackFallback();
            // The screen's own Backspace would leave the graphs from a series as well; Unbind restores it.
            _guard.Detach(new[] { "INPUT_GOBACK" }, gameScreen.gameObject);

            _model.Attach(core);
            // Each bind opens on the series list, whatever view the shared model was last left in.
            _model.ResetToSeriesList();
            BuildItems();
            core.SetActiveScreen(_screen);

            core.Output(_model.Summary(), SpeechPriority.UI);
        }

        public void Refresh() { }

        public void Unbind()
        {
            _guard.Restore();
            _screen = null;
            _target_mb = null;
            _core = null;
            _exit = null;
        }

        /// <summary>
        /// Drive the accessible list from the windowless reader. The items
        /// come from the model's rows; activating one runs its commit, rebuilds
        /// the list and announces the new view when it switched between the
        /// series list and a chart's detail.
        /// </summary>
        private void BuildItems()
        {
            // Guards against commits that fire after Unbind has nulled the screen.
            if (_screen == null) return;
            _model.Refresh();
            _screen.ClearItems();

            foreach (var modelRow in _model.Rows)
            {
                var row = modelRow;
                _screen.AddItem(new AccessibleItem(
                    label: row.Label,
                    role: ItemRole.ListItem,
                    onActivate: null)
                {
                    Group = row.Group,
                    DescriptionProvider = () => row.Detail != null ? row.Detail() : null,
                    OnActivate = row.Commit == null ? null : (Action)(() =>
                    {
                        // The view flag is captured before the commit, so the summary is spoken
                        // only when the commit moved between the list and a detail, not on every
                        // activation.
                        var wasDetail = _model.InDetail;
                        row.Commit();
                        // Rebuilding recursively re-wires every row and the BackAction against the
                        // model's new rows.
                        BuildItems();
                        if (_model.InDetail != wasDetail) Say(_model.Summary());
                    }),
                });
            }

            // The model folds the detail view back to the series list first;
            // only from the list does the screen's own exit run.
            _screen.BackAction = () =>
            {
                if (_model.TryCloseDetail())
                {
                    BuildItems();
                    Say(_model.Summary());
                }
                else if (_exit != null) _exit();
                else Say("There is no way out of this screen from here. Press Escape.");
            };

            // An empty list and a list of only static rows both get the single placeholder, so the
            // user always has something to land on.
            if (_screen.ItemCount == 0 || !_screen.HasFocusableItem())
            {
                _screen.ClearItems();
                _screen.AddItem(new AccessibleItem(
                    label: "No graph data. The game has not recorded any days yet.",
                    role: ItemRole.StaticText,
                    onActivate: null));
                PIALog.Warn("GraphScreenBinder: model produced no focusable rows for " + _target);
            }
            else
            {
                // Keep focus where drilling left it: the model's preferred
                // label, the row at the model's cursor otherwise.
                var focus = _model.PreferredFocusLabel;
                if (string.IsNullOrEmpty(focus))
                {
                    var c = _model.Cursor;
                    // The cursor is range-checked because it may point past a list that shrank
                    // after a drill.
                    if (c >= 0 && c < _model.Rows.Count) focus = _model.Rows[c].Label;
                }
                if (!string.IsNullOrEmpty(focus)) _screen.TryFocusLabel(focus);
            }
        }

        private void Say(string text)
        {
            try
            {
                _core?.Output(text, SpeechPriority.UI);
            }
            catch (Exception e)
            {
                AccessibilityUtils.LogFatalError(e);
            }
        }

        /// <summary>
        /// Fall back to CUIManager.instance.GoBack() when no exit button resolves.
        /// </summary>
        private static Action GoBackFallback()
        {
            // Lookup is deferred to invocation, so a missing CUIManager or instance at that time
            // is a silent no-op.
            return () =>
            {
                try
                {
                    var cuiType = TypeCache.Resolve("CUIManager");
                    var inst = cuiType?.GetField("instance",
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                        ?.GetValue(null);
                    if (inst == null) return;

                    var mi = inst.GetType().GetMethod("GoBack",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                        null, Type.EmptyTypes, null);
                    mi?.Invoke(inst, null);
                }
                catch (Exception e)
                {
                    AccessibilityUtils.LogFatalError(e);
                }
            };
        }
    }
}
