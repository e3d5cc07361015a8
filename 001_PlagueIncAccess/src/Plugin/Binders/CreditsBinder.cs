/*
 * Builds a read-only credits list by scanning every UILabel under the credits screen, inactive
 * ones included. A label whose GameObject name contains "Back" supplies the back text and button.
 * A label whose name contains "Credits" becomes a line, marked as a heading when the name also has
 * H1, H2 or Title. The back button becomes the last item and also the Back action, both clicking
 * the game's button. Refresh clears the list and scans again; the spoken count includes the back
 * item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Accessibility;
using PlagueIncAccess.Menu;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Binder for CMainCreditsSubScreen, the credits overlay opened from
    /// the main menu's Credits item. The binder enumerates every UILabel
    /// under the screen, filters to the credits-text components by
    /// GameObject name patterns, and produces a read-only list.
    /// </summary>
    public sealed class CreditsBinder : IScreenBinder
    {
        public string TargetTypeName { get { return "CMainCreditsSubScreen"; } }

        private AccessibleScreen _screen;
        private UnityEngine.MonoBehaviour _gameScreen;
        private AccessibilityCore _core;

        public void Bind(AccessibilityCore core, UnityEngine.MonoBehaviour gameScreen)
        {
            _core = core;
            _gameScreen = gameScreen;

            _screen = new AccessibleScreen("Credits", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, allowTabCycle: false, hasSlider: false);

            BuildItems();
            core.SetActiveScreen(_screen);
            // The count is taken after BuildItems, so it includes the back item when one was
            // found.
            core.Output("Credits. " + _screen.ItemCount + " lines. Arrow keys to read.",
                Speech.SpeechPriority.UI, group: null, interrupt: true);
        }

        public void Unbind()
        {
            _screen = null;
            _gameScreen = null;
            _core = null;
        }

        public void Refresh()
        {
            if (_screen == null) return;
            _screen.ClearItems();
            BuildItems();
        }

        private void BuildItems()
        {
            var lines = new List<Tuple<string, bool>>();
            UnityEngine.Component backButton = null;
            string backLabel = "Back";

            try
            {
                // includeInactive is true, so lines on hidden objects are included, in the order
                // GetComponentsInChildren returns them.
                UnityEngine.Component[] everything = _gameScreen.GetComponentsInChildren<UnityEngine.Component>(true);
                foreach (UnityEngine.Component c in everything)
                {
                    if (c == null) continue;
                    if (((MemberInfo)c.GetType()).Name != "UILabel") continue;

                    string goName = c.gameObject.name;
                    PropertyInfo prop = c.GetType().GetProperty("text");
                    string text = prop != null ? prop.GetValue(c, null) as string : null;
                    if (string.IsNullOrEmpty(text)) continue;
                    // Line breaks become spaces so each label reads as one line; text that is only
                    // whitespace is skipped after trimming.
                    text = text.Replace("\n", " ").Replace("\r", " ").Trim();
                    if (text.Length == 0) continue;

                    // Skip the chrome Back label and surface it separately.
                    if (goName.IndexOf("Back", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        backLabel = text;
                        backButton = FindButtonAncestor(c.transform);
                        continue;
                    }

                    // Case-insensitive: "CreditsH1Label" becomes a heading, "CreditsBody" plain
                    // text, and "Footer" is dropped.
                    if (goName.IndexOf("Credits", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    bool isHeading = goName.IndexOf("H1", StringComparison.OrdinalIgnoreCase) >= 0
                        || goName.IndexOf("H2", StringComparison.OrdinalIgnoreCase) >= 0
                        || goName.IndexOf("Title", StringComparison.OrdinalIgnoreCase) >= 0;
                    lines.Add(new Tuple<string, bool>(text, isHeading));
                }
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }

            foreach (var pair in lines)
            {
                string text = pair.Item1;
                bool isHeading = pair.Item2;
                _screen.AddItem(new AccessibleItem(
                    text,
                    isHeading ? ItemRole.GroupHeader : ItemRole.StaticText));
            }

            // When no button ancestor was found, there is no back item and BackAction is left as
            // DefaultKeyMap set it.
            if (backButton != null)
            {
                var capturedButton = backButton;
                _screen.AddItem(new AccessibleItem(
                    backLabel,
                    ItemRole.Button,
                    () => NguiClick.Click(capturedButton)));
                _screen.BackAction = () => NguiClick.Click(capturedButton);
            }
        }

        /// <summary>
        /// Walks from the label's own transform up to the root and returns the first component
        /// whose type name is UIButton, UIImageButton or UIButtonMessage; it returns null if there
        /// is none.
        /// </summary>
        private static UnityEngine.Component FindButtonAncestor(UnityEngine.Transform t)
        {
            UnityEngine.Transform current = t;
            while (current != null)
            {
                UnityEngine.Component[] comps = current.GetComponents<UnityEngine.Component>();
                foreach (UnityEngine.Component c in comps)
                {
                    if (c == null) continue;
                    string type = ((MemberInfo)c.GetType()).Name;
                    if (type == "UIButton" || type == "UIImageButton" || type == "UIButtonMessage") return c;
                }
                current = current.parent;
            }
            return null;
        }
    }
}
