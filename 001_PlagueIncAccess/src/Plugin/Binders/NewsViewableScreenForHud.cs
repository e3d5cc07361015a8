/*
 * Intercepts screen-level actions before AccessibleScreen's list navigation. Next and previous tab
 * call the section callback with true and false. NudgeRight and NudgeLeft call the filter callback
 * the same way, so nudges never reach the base class. Gem list, describe, cancel and the five fire
 * actions go to static helpers. Every other action falls through to the base handler.
 */
using System;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;

using Accessibility;

namespace PlagueIncAccess.Plugin.Binders {
    /// <summary>
    /// <see cref="PlagueIncAccess.Menu.AccessibleScreen"/> with section cycling
    /// and category-filter cycling for scrollable news readers. The binder
    /// supplies the cycle callbacks; the armed-ability actions are handled here
    /// as well.
    /// </summary>
    internal sealed class NewsViewableScreenForHud : PlagueIncAccess.Menu.AccessibleScreen {
        /// <summary>
        /// Receives true for the next section and false for the previous one. A null callback makes
        /// tab actions do nothing.
        /// </summary>
        private readonly System.Action<bool> _cycleSection;
        /// <summary>
        /// Receives true for right and false for left. When it is null, nudges are still consumed
        /// and do nothing.
        /// </summary>
        private readonly System.Action<bool> _cycleFilter;
        /// <summary>
        /// Called after a cancel or a fire, but only if that call did not throw.
        /// </summary>
        private readonly System.Action _refreshTargetLabels;

        public NewsViewableScreenForHud(string name, PlagueIncAccess.Speech.SpeechMgr speech,
            PlagueIncAccess.Input.InputMgr input,
            System.Action<bool> cycleSection, System.Action<bool> cycleFilter = null,
            System.Action refreshTargetLabels = null)
            : base(name, speech, input) {
            _cycleSection = cycleSection;
            _cycleFilter = cycleFilter;
            _refreshTargetLabels = refreshTargetLabels;
        }

        public override void HandleAction(PlagueIncAccess.Input.LogicalAction action) {
            if (action == PlagueIncAccess.Input.LogicalAction.NextScreenTab) {
                // Exceptions from the section, filter, gem list and describe calls are swallowed
                // without logging. Cancel and fire failures, by contrast, are logged.
                try { _cycleSection?.Invoke(true); } catch { }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.PrevScreenTab) {
                try { _cycleSection?.Invoke(false); } catch { }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.NudgeRight) {
                try { _cycleFilter?.Invoke(true); } catch { }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.NudgeLeft) {
                try { _cycleFilter?.Invoke(false); } catch { }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.OpenGemList) {
                try { AccessibilityMgr.OpenGemList(); }
                catch { }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.DescribeArmedAbility) {
                try { AbilityTargeting.Describe(); }
                catch { }
                return;
            }
            if (action == PlagueIncAccess.Input.LogicalAction.CancelArmedAbility) {
                try {
                    AbilityTargeting.Cancel();
                    _refreshTargetLabels?.Invoke();
                }
                catch (System.Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                return;
            }

            // FireAbility1 to FireAbility5 map to slots 0 to 4; for example, FireAbility3 calls
            // FireAbility(2). Any other action leaves the slot at -1 and goes to the base handler.
            int fireSlot = -1;
            if (action == PlagueIncAccess.Input.LogicalAction.FireAbility1) fireSlot = 0;
            else if (action == PlagueIncAccess.Input.LogicalAction.FireAbility2) fireSlot = 1;
            else if (action == PlagueIncAccess.Input.LogicalAction.FireAbility3) fireSlot = 2;
            else if (action == PlagueIncAccess.Input.LogicalAction.FireAbility4) fireSlot = 3;
            else if (action == PlagueIncAccess.Input.LogicalAction.FireAbility5) fireSlot = 4;
            if (fireSlot >= 0) {
                try {
                    AccessibilityMgr.FireAbility(fireSlot);
                    _refreshTargetLabels?.Invoke();
                }
                catch (System.Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                return;
            }

            base.HandleAction(action);
        }
    }
}
