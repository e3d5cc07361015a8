using System;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// In-menu confirmation overlay (CSettingsOverlay). The overlay has a
    /// header, a timer/explanation, and two action buttons
    /// (Button_Action_A / Button_Action_B).
    ///
    /// When the overlay opens:
    ///   * Bind a small AccessibleScreen with the header text and two buttons.
    ///   * Back presses Button_Action_B.
    ///   * Announce the header + button labels so the user knows what they
    ///     just got prompted with.
    /// </summary>
    public sealed class SettingsOverlayBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _overlay;
        private AccessibilityCore _core;

        public string TargetTypeName
        {
            get { return "CSettingsOverlay"; }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _core = core;
            _overlay = gameScreen;

            _screen = new AccessibleScreen("Settings confirmation", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, false, false);

            // These three texts are joined with ". "; any that is missing is skipped rather than
            // read as blank.
            string header = FindText("Text_Header");
            string desc   = FindText("Text_Timer_Content");
            string time   = FindText("Text_Time");
            string intro  = JoinNonEmpty(header, desc, time);
            if (!string.IsNullOrEmpty(intro))
                _screen.AddItem(new AccessibleItem(intro, ItemRole.StaticText));

            // Action A.
            GameObject aButton = FindChild("Button_Action_A");
            // The fallback label is used when the button is missing or has no readable UILabel
            // text; it still goes into the announcement even when no item is added.
            string aText = (aButton != null) ? ReadLabel(aButton) ?? "Confirm" : "Confirm";
            if (aButton != null)
            {
                // A local copy is captured per button so each delegate keeps its own target.
                GameObject cap = aButton;
                _screen.AddItem(new AccessibleItem(aText, ItemRole.Button, delegate { ClickAndAnnounce(cap, aText); }));
            }

            // Action B.
            GameObject bButton = FindChild("Button_Action_B");
            string bText = (bButton != null) ? ReadLabel(bButton) ?? "Cancel" : "Cancel";
            if (bButton != null)
            {
                GameObject cap = bButton;
                _screen.AddItem(new AccessibleItem(bText, ItemRole.Button, delegate { ClickAndAnnounce(cap, bText); }));
            }

            // Wire the Back action so Back dismisses via Button_Action_B.
            if (bButton != null)
            {
                GameObject cap = bButton;
                // Back triggers the same action as the B item; without the B button, Back keeps
                // whatever DefaultKeyMap set.
                _screen.BackAction = delegate { ClickAndAnnounce(cap, bText); };
            }

            // The screen is activated before speaking so input is live while the prompt is read.
            core.SetActiveScreen(_screen);

            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(intro)) { sb.Append(intro); sb.Append(". "); }
            sb.Append(aText);
            sb.Append(" or ");
            sb.Append(bText);
            // The announcement always names both options, using the fallback words when a button
            // is missing.
            sb.Append(". Arrow keys to navigate, Enter to choose.");
            core.Output(sb.ToString(), SpeechPriority.Critical);

            PIALog.Info("SettingsOverlayBinder bound. A='" + aText + "' B='" + bText + "'");
        }

        public void Unbind()
        {
            _screen = null;
            _overlay = null;
            _core = null;
        }

        public void Refresh()
        {
            // The overlay closes when the user acts; nothing to re-emit.
        }

        private void ClickAndAnnounce(GameObject button, string label)
        {
            try
            {
                NguiClick.Click(button.transform); // Click takes a component of the button
                PIALog.Info("SettingsOverlayBinder: clicked " + label);
            }
            catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
        }

        // Depth-first search through all descendants (some buttons are
        // nested inside layout helpers).
        private GameObject FindChild(string name)
        {
            try
            {
                // Search starts below the overlay root; the root's own name is never matched.
                return _overlay == null ? null : FindDescendant(_overlay.transform, name);
            }
            catch { return null; }
        }

        private static GameObject FindDescendant(Transform root, string name)
        {
            if (root == null) return null;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform c = root.GetChild(i);
                if (c == null) continue;
                // A parent is checked before its children and earlier siblings before later ones,
                // so the first match in that order wins when names repeat.
                if (c.gameObject.name == name) return c.gameObject;
                GameObject found = FindDescendant(c, name);
                if (found != null) return found;
            }
            return null;
        }

        // For Text_* children: read the inner UILabel.text via reflection.
        private string FindText(string goName)
        {
            GameObject go = FindChild(goName);
            return (go != null) ? ReadLabel(go) : null;
        }

        // Read the first non-empty UILabel.text off any descendant component
        // of type UILabel, trimmed. Returns null if nothing readable.
        // Inactive children are included.
        private static string ReadLabel(GameObject go)
        {
            try
            {
                // Passing true includes inactive descendants, so text on hidden labels is read as
                // well.
                Component[] comps = go.GetComponentsInChildren<Component>(true);
                foreach (Component c in comps)
                {
                    if (c == null) continue;
                    // Matched by type name, not by type, so no reference to the UI library's
                    // assembly is needed.
                    if (c.GetType().Name != "UILabel") continue;
                    PropertyInfo tp = c.GetType().GetProperty("text");
                    if (tp == null) continue;
                    string s = tp.GetValue(c, null) as string;
                    // Whitespace-only text passes the empty check and is returned as an empty
                    // string after trimming.
                    if (!string.IsNullOrEmpty(s)) return s.Trim();
                }
            }
            catch { }
            return null;
        }

        private static string JoinNonEmpty(params string[] parts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string p in parts)
            {
                if (string.IsNullOrEmpty(p)) continue;
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(p);
            }
            return sb.ToString();
        }
    }
}
