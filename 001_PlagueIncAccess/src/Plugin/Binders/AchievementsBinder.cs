/*
 * Presents the achievements sub-screen as a list that switches between a completed view and a
 * locked view. Bind creates a screen whose tab actions all call CycleView, binds key code 9 plain
 * and with Shift to the local tab actions, sets the game's toggles to match the view and fills
 * rows from a shared static data model. CycleView flips the model's view, the binder's own view
 * enum and the game's toggle widgets together, without reading any of them back. The three
 * therefore agree only if they agree at the start, and the binder's view starts at Completed.
 */
using System;
using System.Reflection;
using UnityEngine;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;

namespace PlagueIncAccess.Plugin.Binders
{
    // CMainAchievementsSubScreen — Completed/Locked toggle plus the badge list.
    // Ctrl+Tab flips Completed↔Locked and rebuilds the list.
    public sealed class AchievementsBinder : IScreenBinder
    {
        public string TargetTypeName { get => "CMainAchievementsSubScreen"; }

        /// <summary>Shared achievements data model used to build the rows.</summary>
        private static readonly WindowlessAchievementsScreen Model = new WindowlessAchievementsScreen();

        /// <summary>
        /// Incomplete is spoken as "Locked" through ViewName.
        /// </summary>
        private enum View { Completed, Incomplete }

        private AchievementsTabScreen _screen;
        private MonoBehaviour _gameScreen;
        private AccessibilityCore _core;
        private View _view = View.Completed;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;
            _screen = new AchievementsTabScreen("Achievements",
                core.Speech, core.Input,
                cycle: CycleView);
            DefaultKeyMap.Apply(_screen, gameScreen);
            _screen.BackAction = BackButtonHelper.ResolveClickBack(gameScreen);
            // Both bindings map to the local tab actions, which AchievementsTabScreen treats
            // alike, so the Shift variant also just flips between the two views.
            _screen.Context.Bind(9, LogicalAction.NextLocalTab);
            _screen.Context.BindShift(9, LogicalAction.PrevLocalTab);

            // The game's toggles are set to the current view before the rows are built and the
            // view is announced.
            ApplyToggle();
            Rebuild();
            core.SetActiveScreen(_screen);
            // For example, 12 rows in the completed view are announced as "Achievements, Completed
            // view. 12 items." followed by the switch hint.
            core.Output("Achievements, " + ViewName + " view. " + _screen.ItemCount + " items. Ctrl+Tab switches between Completed and Locked.",
                SpeechPriority.UI, flush: false);
        }

        /// <summary>
        /// Refresh re-reads the model without changing the view.
        /// </summary>
        public void Refresh() => Rebuild();

        public void Unbind()
        {
            // Once _screen is null, Rebuild returns early.
            _screen = null;
            _gameScreen = null;
            _core = null;
        }

        internal void CycleView()
        {
            // Flips the model's view, then the binder's view and the game's own toggles, and rebuilds.
            Model.ToggleView();
            _view = (_view == View.Completed) ? View.Incomplete : View.Completed;
            ApplyToggle();
            Rebuild();
            // Flushes so the new view and count cut off any speech still playing.
            _core?.Output(ViewName + " view. " + _screen.ItemCount + " items.", SpeechPriority.UI, flush: true);
        }

        private string ViewName => _view == View.Completed ? "Completed" : "Locked";

        // Sets the game's toggleComplete/toggleIncomplete "value" properties to match the current view.
        private void ApplyToggle()
        {
            try
            {
                Type t = _gameScreen.GetType();
                // In the Completed view, toggleIncomplete is set false first and toggleComplete
                // true second, so at no point are both set true by this code.
                string onFieldName  = (_view == View.Completed) ? "toggleComplete" : "toggleIncomplete";
                string offFieldName = (_view == View.Completed) ? "toggleIncomplete" : "toggleComplete";
                Component onTog  = t.GetField(onFieldName,  BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(_gameScreen) as Component;
                Component offTog = t.GetField(offFieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(_gameScreen) as Component;
                if (offTog != null)
                    offTog.GetType().GetProperty("value")?.SetValue(offTog, false, null);
                if (onTog != null)
                    onTog.GetType().GetProperty("value")?.SetValue(onTog, true, null);
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); }
        }

        private void Rebuild()
        {
            if (_screen == null) return;
            Model.Attach(_core);
            Model.Refresh();
            // Rows are cleared only after the model has refreshed, then filled again from its
            // current rows.
            _screen.ClearItems();
            // One list item per model row; an empty model gets a single header line instead.
            foreach (ModelRow r in Model.Rows)
            {
                ModelRow captured = r;
                // Each row keeps the model's group and fetches its description through Detail each
                // time it is asked.
                _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.ListItem)
                {
                    Group = captured.Group,
                    DescriptionProvider = () => captured.Detail?.Invoke()
                });
            }
            if (Model.Count == 0)
            {
                _screen.AddItem(new AccessibleItem(Model.ViewHeader(), ItemRole.StaticText));
            }
        }

        /// <summary>
        /// Reads the text property of the Component held in the named field, returning null at any
        /// missing step or on an exception.
        /// </summary>
        private static string ReadLabel(object obj, string fieldName)
        {
            if (obj == null) return null;
            try
            {
                FieldInfo f = obj.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Component c = f?.GetValue(obj) as Component;
                if (c == null) return null;
                return c.GetType().GetProperty("text")?.GetValue(c, null) as string;
            }
            catch { return null; }
        }
    }

    // Screen whose tab actions (screen and local, next and previous) all cycle the achievements view.
    internal sealed class AchievementsTabScreen : AccessibleScreen
    {
        /// <summary>
        /// This is the callback that all four tab actions invoke.
        /// </summary>
        private readonly Action _cycle;

        public AchievementsTabScreen(string name, SpeechMgr speech, InputMgr input, Action cycle)
            : base(name, speech, input)
        {
            _cycle = cycle;
        }

        /// <summary>
        /// Next and previous, for both screen and local tabs, run the same cycle because there are
        /// only two views. Exceptions from the cycle are swallowed, and every other action goes to
        /// the base screen.
        /// </summary>
        public override void HandleAction(LogicalAction action)
        {
            switch (action)
            {
                case LogicalAction.NextScreenTab:
                case LogicalAction.PrevScreenTab:
                case LogicalAction.NextLocalTab:
                case LogicalAction.PrevLocalTab:
                    try { _cycle?.Invoke(); } catch { }
                    break;
                default:
                    base.HandleAction(action);
                    break;
            }
        }
    }
}
