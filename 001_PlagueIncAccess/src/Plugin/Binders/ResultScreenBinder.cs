/*
 * Turns the game-over screen into a spoken screen. Bind reads the title and description labels off
 * the game object by reflection and merges them into one static text item. It adds a single
 * Continue button that either clicks the screen's continueButton field or invokes its public
 * GoToEndScreen method, then makes the screen active and speaks the result at Critical priority.
 * Refresh does nothing, so the text is captured once per Bind, and Unbind only drops the
 * references.
 */
using System;
using System.Reflection;
using System.Text;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Game-over screen (CResultScreen). After the game ends the player
    /// lands here. The result title (resultTitle) and description
    /// (resultDescription) labels get announced, then a "Continue" button
    /// is added so the user can advance to the stats breakdown
    /// (CMainStatsSubScreen) — which the existing StatsBinder handles once
    /// that screen activates.
    /// </summary>
    public sealed class ResultScreenBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _target;

        public string TargetTypeName
        {
            get { return "CResultScreen"; }
        }

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            PIALog.Info("ResultScreenBinder.Bind: entered. Game type: " +
                (gameScreen != null ? gameScreen.GetType().FullName : "<null>"));
            // Must be set before the label reads below, because ReadLabel and ResolveField both
            // reflect on _target. If gameScreen is null, they catch the resulting exception and
            // return null.
            _target = gameScreen;

            _screen = new AccessibleScreen("Game Over", core.Speech, core.Input);

            DefaultKeyMap.Apply(_screen, gameScreen,
                includeGoToMain: false, includeBack: false);

            // A missing field, a non-Component value, a label without a text property, or any
            // reflection error gives null. The title then falls back to "Game over" and the
            // description to an empty string.
            string title = ReadLabel("resultTitle") ?? "Game over";
            string desc  = ReadLabel("resultDescription") ?? "";

            PIALog.Info("ResultScreenBinder.Bind: read labels title='" + title + "' desc='" + desc + "'");

            // JoinNonEmpty drops an empty description, so with only a title the item reads just
            // the title, with no trailing separator.
            _screen.AddItem(new AccessibleItem(
                JoinNonEmpty(title, desc),
                ItemRole.StaticText));

            // Continue: click continueButton, or fall back to calling
            // CResultScreen.GoToEndScreen() via reflection so we don't take a
            // compile-time dep on the game assembly. The stats screen
            // activates and the StatsBinder takes over.
            Component contButton = ResolveField<Component>("continueButton");
            // The click path is chosen at Bind time. If the field is null or not a Component now,
            // the reflection path is used even if the button shows up later.
            if (contButton != null)
            {
                _screen.AddItem(new AccessibleItem(
                    "Continue to stats",
                    ItemRole.Button,
                    delegate
                    {
                        try
                        {
                            NguiClick.Click(contButton);
                        }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    }));
            }
            else
            {
                _screen.AddItem(new AccessibleItem(
                    "Continue to stats",
                    ItemRole.Button,
                    delegate
                    {
                        try
                        {
                            // Finds only a public instance method of that name. It uses the
                            // captured Bind argument, not _target, so Unbind clearing _target does
                            // not affect it.
                            MethodInfo m = gameScreen.GetType().GetMethod(
                                "GoToEndScreen",
                                BindingFlags.Public | BindingFlags.Instance);
                            // With no such method the press does nothing. Exceptions from the
                            // invoked method are logged instead of propagating.
                            if (m != null) m.Invoke(gameScreen, null);
                        }
                        catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
                    }));
            }

            core.SetActiveScreen(_screen);
            string announce = title + ". " + desc + " Press Enter on Continue for the stats screen.";
            core.Output(announce, SpeechPriority.Critical);
            PIALog.Info("ResultScreenBinder bound. Title='" + title + "' Desc='" + desc + "'");
        }

        public void Unbind()
        {
            _screen = null;
            _target = null;
        }

        public void Refresh()
        {
            // The text is set once at open.
        }

        /// <summary>
        /// Returns the named instance field of _target, public or not, cast to T. It gives null
        /// when the field is missing, holds another type, or reflection throws.
        /// </summary>
        private T ResolveField<T>(string name) where T : class
        {
            try
            {
                FieldInfo f = _target.GetType().GetField(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                return (f != null) ? (f.GetValue(_target) as T) : null;
            }
            catch { return null; }
        }

        private string ReadLabel(string fieldName)
        {
            try
            {
                FieldInfo f = _target.GetType().GetField(fieldName,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                Component label = (f != null) ? (f.GetValue(_target) as Component) : null;
                if (label == null) return null;
                PropertyInfo textProp = label.GetType().GetProperty("text");
                return (textProp != null) ? textProp.GetValue(label, null) as string : null;
            }
            catch { return null; }
        }

        private static string JoinNonEmpty(params string[] parts)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string p in parts)
            {
                if (string.IsNullOrEmpty(p)) continue;
                // The separator goes only between kept parts, e.g. ("A", "", "B") gives "A. B",
                // and all-empty input gives an empty string.
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(p);
            }
            return sb.ToString();
        }
    }
}
