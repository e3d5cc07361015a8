/*
 * Speaks the loadout choices offered before an outbreak mission, using the same Bind, Refresh and
 * Unbind flow as the mission screen binder. Each non-null row in the screen's buttons list becomes
 * a button titled by its title label, with its text label read as the description, and activating
 * it clicks the row's own button. When the list is missing or empty a single notice stands in for
 * the rows, and Continue is appended after either case if it can be resolved.
 */
using System;
using System.Collections;
using System.Reflection;
using PlagueIncAccess.Menu;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    // Handles CGSOutbreakLoadoutSubScreen — the loadout picker shown before a mission starts.
    // Each loadout is a row in the `buttons` list with .loadoutTitle / .loadoutText and a .button.
    public sealed class OutbreakLoadoutBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _gameScreen;

        public string TargetTypeName => "CGSOutbreakLoadoutSubScreen";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _gameScreen = gameScreen;
            _screen = new AccessibleScreen("Outbreak Loadout", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen);
            BuildItems();
            core.SetActiveScreen(_screen);
        }

        private void BuildItems()
        {
            MonoBehaviour gameScreen = _gameScreen;
            // Clearing here keeps Refresh from stacking a second copy of the rows.
            _screen.ClearItems();
            FieldInfo buttonsField = gameScreen.GetType().GetField("buttons",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A missing field or a non-list value ends up null and falls to the notice branch.
            IList buttons = buttonsField?.GetValue(gameScreen) as IList;

            if (buttons != null && buttons.Count > 0)
            {
                int idx = 0;
                foreach (var row in buttons)
                {
                    // Skipped null rows still consume a number, so later rows keep their list
                    // position in fallback titles.
                    if (row == null) { idx++; continue; }
                    Type rowType = row.GetType();
                    string title = ReadLabel(row, "loadoutTitle");
                    // Only a null title falls back to the numbered name; an empty title string is
                    // kept as it is.
                    if (title == null)
                        title = "Loadout " + (idx + 1);
                    string detail = ReadLabel(row, "loadoutText");
                    // Public fields only, and captured once per build.
                    object underlying = rowType.GetField("button", BindingFlags.Instance | BindingFlags.Public)?.GetValue(row);
                    var item = new AccessibleItem(title, ItemRole.Button, () =>
                    {
                        if (underlying != null) NguiClick.Click(underlying);
                    })
                    {
                        // May be null when the row has no readable text label.
                        Description = detail
                    };
                    _screen.AddItem(item);
                    idx++;
                }
            }
            else
            {
                // Also reached when the buttons field does not exist on the screen at all.
                _screen.AddItem(new AccessibleItem("No loadouts available.", ItemRole.StaticText));
            }

            var onContinue = GsContinue.ResolveContinue(gameScreen);
            // Continue appears only when GsContinue yields a callback.
            if (onContinue != null)
                _screen.AddItem(new AccessibleItem("Continue", ItemRole.Button, onContinue));
        }

        public void Refresh()
        {
            if (_screen != null && _gameScreen != null) BuildItems();
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
        }

        /// <summary>
        /// Null on any missing field, non-Component value or reflection exception.
        /// </summary>
        private static string ReadLabel(object obj, string fieldName)
        {
            try
            {
                var f = obj.GetType().GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var c = f?.GetValue(obj) as Component;
                if (c == null) return null;
                return c.GetType().GetProperty("text")?.GetValue(c, null) as string;
            }
            catch { return null; }
        }
    }
}
