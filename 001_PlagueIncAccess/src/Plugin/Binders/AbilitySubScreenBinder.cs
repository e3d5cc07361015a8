/*
 * Exposes the game's ability sub-screen as a list of accessible rows. Bind makes the screen, sets
 * Back to cancel ability targeting, builds the rows, activates the screen and announces how many
 * rows it holds. Rows come first from a shared static data model whose rows supply a label plus
 * detail and commit callbacks. If the model has no rows or throws, the binder reads the game
 * screen's abilityButtons list by reflection and builds one numbered row per button, which fires
 * the ability by its slot index. Refresh rebuilds the same way, and after Unbind nulls the screen,
 * rebuilding does nothing.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using UnityEngine;
using Accessibility;
using PlagueIncAccess.Input;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using PlagueIncAccess.Windowless;

namespace PlagueIncAccess.Plugin.Binders
{
    // CHUDAbilitySubScreen — abilities sub-screen under the HUD. One row per ability; each row reads the
    // name, DNA cost and uses, and fires the ability on Enter.
    public sealed class AbilitySubScreenBinder : IScreenBinder
    {
        public string TargetTypeName { get => "CHUDAbilitySubScreen"; }

        /// <summary>Shared abilities data model used to build the rows.</summary>
        private static readonly WindowlessAbilityScreen Model = new WindowlessAbilityScreen();

        private AccessibleScreen _screen;
        private MonoBehaviour _target;
        private AccessibilityCore _core;

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _target = gameScreen;
            _screen = new AccessibleScreen("Abilities", core.Speech, core.Input);
            // BackAction is assigned after this call, so any back handling that
            // DefaultKeyMap.Apply set on the screen is replaced.
            DefaultKeyMap.Apply(_screen, gameScreen);
            // Back cancels active ability targeting.
            _screen.BackAction = () => Accessibility.AccessibilityMgr.FireAbilityCancel();
            // Items are built before the screen is made active, so the ItemCount read below
            // already counts the new rows.
            BuildItems();
            core.SetActiveScreen(_screen);

            // An empty list gets a flushing announcement with guidance, while a filled one is
            // queued without flushing; for example, 3 rows are announced as "Abilities. 3 loaded."
            // followed by the key help.
            int n = _screen.ItemCount;
            if (n == 0)
            {
                core.Output(
                    "No active abilities loaded yet. Evolve an ability transmission first.",
                    SpeechPriority.UI, flush: true);
            }
            else
            {
                core.Output(
                    $"Abilities. {n} loaded. " +
                    "Arrow keys navigate, Enter fires. Backspace cancels targeting.",
                    SpeechPriority.UI, flush: false);
            }
        }

        public void Unbind()
        {
            // With _screen null, any later Refresh returns at once because BuildItems checks for a
            // null screen.
            _screen = null;
            _target = null;
            _core = null;
        }

        public void Refresh()
        {
            BuildItems();
        }

        /// <summary>Populates the screen from the shared data model. Returns false when the model has
        /// no rows or fails, so the caller falls back to reading the game's buttons.</summary>
        private bool TryBuildFromData()
        {
            try
            {
                // Attach comes before Refresh so the model reads through the current core; a model
                // with zero rows reports failure so the button scan runs instead.
                Model.Attach(_core);
                Model.Refresh();
                if (Model.Count == 0) return false;
                foreach (ModelRow r in Model.Rows)
                {
                    // Captured locals: the item closures must bind this row's data, not the last row.
                    ModelRow captured = r;
                    // The label is fixed when the row is built, but the description and the
                    // activation run the row's callbacks each time; a row without Detail or Commit
                    // gives a null description or does nothing.
                    _screen.AddItem(new AccessibleItem(captured.Label, ItemRole.Button)
                    {
                        DescriptionProvider = () => captured.Detail?.Invoke(),
                        OnActivate = () => captured.Commit?.Invoke()
                    });
                }
                return true;
            }
            catch (Exception e) { AccessibilityUtils.LogFatalError(e); return false; }
        }

        private void BuildItems()
        {
            if (_screen == null) return;
            // Rows are cleared before either path runs, so repeated Refresh calls don't stack
            // duplicates.
            _screen.ClearItems();
            if (TryBuildFromData()) return;   // data-first; the button scan below is the fallback

            // The field is looked up whether it is public or private; if it is missing or its
            // value isn't a list, the screen stays empty.
            FieldInfo btnsField = _target.GetType().GetField("abilityButtons", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            IList buttons = btnsField?.GetValue(_target) as IList;
            if (buttons == null) return;

            for (int i = 0; i < buttons.Count; i++)
            {
                // Skipped entries keep their index, so slot numbers stay aligned with the game's
                // list: a null at index 1 gives rows "1." and "3.".
                Component btnComp = buttons[i] as Component;
                if (btnComp == null) continue;

                // Copied because a for-loop variable is shared across iterations, and without the
                // copy every Enter would fire the final value of i.
                int slotIdx = i;
                Type t = btnComp.GetType();
                // The localised title from the ability object comes first; the enum name from
                // abilityType is the fallback.
                string abilityName = ReadAbilityTitle(btnComp, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (abilityName == null)
                {
                    abilityName = ReadAbilityName(t.GetField("abilityType", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(btnComp));
                }
                string costText = ReadComponentLabelText(t.GetField("cost", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(btnComp) as Component);
                string chargesText = ReadComponentLabelText(t.GetField("charges", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(btnComp) as Component);
                // If the button component is missing, the row counts as not enabled, because
                // ReadButtonEnabled returns false for null.
                bool isEnabled = ReadButtonEnabled(t.GetField("button", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(btnComp) as Component);
                bool hidden = !btnComp.gameObject.activeInHierarchy;

                int costInt = 0;
                // TryParse leaves costInt at 0 for null or non-numeric text, so the cost part is
                // simply left out of the label.
                try { int.TryParse(costText, out costInt); } catch { }

                // For example, index 0, name "Ability", cost text "12", charges "2" and not
                // enabled gives "1. Ability — 12 DNA, 2 uses, not available".
                StringBuilder label = new StringBuilder();
                label.Append(slotIdx + 1);
                label.Append(". ");
                label.Append(abilityName);
                if (costInt > 0) { label.Append(" — "); label.Append(costInt); label.Append(" DNA"); }
                if (!string.IsNullOrEmpty(chargesText)) { label.Append(", "); label.Append(chargesText); label.Append(" uses"); }
                if (!isEnabled) label.Append(", not available");
                if (hidden) label.Append(", hidden");

                string labelStr = label.ToString();
                // Only hidden rows are marked disabled; visible rows that aren't enabled can still
                // be activated and carry an explanation in their description instead.
                var item = new AccessibleItem(labelStr, ItemRole.Button,
                    () => Accessibility.AccessibilityMgr.FireAbility(slotIdx))
                {
                    IsDisabled = hidden,
                    Description = !isEnabled ? "Cannot afford or on cooldown." : null
                };
                _screen.AddItem(item);
            }
        }

        private static string ReadComponentLabelText(Component lbl)
        {
            if (lbl == null) return null;
            // The text property is read by reflection, and a missing property or a value that
            // isn't a string gives null.
            try { return lbl.GetType().GetProperty("text")?.GetValue(lbl, null) as string; }
            catch { return null; }
        }

        private static bool ReadButtonEnabled(Component button)
        {
            // A null component reads as false, but a component with no readable isEnabled
            // property, or one that throws, reads as true.
            if (button == null) return false;
            try
            {
                PropertyInfo p = button.GetType().GetProperty("isEnabled");
                if (p != null) return Convert.ToBoolean(p.GetValue(button, null));
            }
            catch { }
            return true;
        }

        private static string ReadAbilityTitle(Component btn, BindingFlags bf)
        {
            try
            {
                // Goes from the ability field to its title key to the localised text, returning
                // the raw key when localisation gives null and returning null at any missing step
                // so the caller can fall back.
                object ability = btn.GetType().GetField("ability", bf)?.GetValue(btn);
                if (ability == null) return null;
                string titleKey = ability.GetType().GetField("title", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(ability) as string;
                if (string.IsNullOrEmpty(titleKey)) return null;
                return AccessibilityMgr.LocaliseGameKey(titleKey) ?? titleKey;
            }
            catch { return null; }
        }

        // Turns the ability enum identifier into readable text by replacing underscores with spaces.
        private static string ReadAbilityName(object enumVal)
        {
            // A null value, or a ToString that throws, gives the generic word "Ability".
            if (enumVal == null) return "Ability";
            try { return enumVal.ToString().Replace('_', ' '); }
            catch { return "Ability"; }
        }
    }
}
