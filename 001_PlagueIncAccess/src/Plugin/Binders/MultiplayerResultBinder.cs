/*
 * Builds a spoken, keyboard-driven screen for the match-result overlay by reading the overlay's
 * fields and methods through reflection. Bind creates the item list, makes it the active screen,
 * and speaks the outcome joined with the summary label at critical priority. The text items hold
 * providers rather than strings, so each reading fetches the overlay's current values. Actions are
 * matched by parameterless method name when Bind runs. Unbind only drops references; if a provider
 * is invoked after that, labels come back empty and the result falls back to its default sentence.
 */
using System;
using System.Reflection;
using PlagueIncAccess.Menu;
using PlagueIncAccess.Speech;
using UnityEngine;

namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Accessible screen for the multiplayer result overlay that is shown when
    /// a match ends. It reads the result and the overlay's labels and offers
    /// the overlay's actions, which are found by method name. An action the
    /// game does not have is read as unavailable.
    /// </summary>
    public sealed class MultiplayerResultBinder : IScreenBinder
    {
        private AccessibleScreen _screen;
        private MonoBehaviour _target;

        public string TargetTypeName => "MultiplayerResultOverlay";

        public void Bind(AccessibilityCore core, MonoBehaviour gameScreen)
        {
            _target = gameScreen;
            _screen = new AccessibleScreen("Match Result", core.Speech, core.Input);
            DefaultKeyMap.Apply(_screen, gameScreen, isList: false, hasTabs: false);

            // OutcomeText is passed as a method group, so the result is worked out again each time
            // the item is read.
            _screen.AddItem(new AccessibleItem("Result", ItemRole.StaticText) { ValueProvider = OutcomeText });
            _screen.AddItem(new AccessibleItem("Summary", ItemRole.StaticText) { ValueProvider = LabelText("resultSubTitle") });
            _screen.AddItem(new AccessibleItem("Details", ItemRole.StaticText) { ValueProvider = LabelText("resultDescription") });

            AddAction("Continue watching", "Continue", "Stays on the map to watch the rest of the match play out.");
            AddAction("Go to end screen", "GoToEndScreen", "Leaves the match and opens the full result screen.");

            core.SetActiveScreen(_screen);

            string announcement = OutcomeText();
            // LabelText returns a Func, so the trailing () runs it at once; for example, a result
            // of "Win" and the subtitle "Close call" give "You won the match. Close call".
            string summary = LabelText("resultSubTitle")();
            if (!string.IsNullOrEmpty(summary)) announcement += ". " + summary;
            core.Output(announcement, SpeechPriority.Critical);
        }

        private string OutcomeText()
        {
            try
            {
                FieldInfo field = _target?.GetType().GetField("result",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                object value = field?.GetValue(_target);
                if (value != null)
                {
                    // The field is matched by its string form, so only these three names become
                    // sentences; any other value, a missing field or an exception falls through to
                    // the title label.
                    switch (value.ToString())
                    {
                        case "Win": return "You won the match";
                        case "Lose": return "You lost the match";
                        case "Draw": return "The match was a draw";
                    }
                }
            }
            catch { }
            string title = LabelText("resultTitle")();
            // An empty or missing title yields the fixed sentence, so the result item never reads
            // as blank.
            return string.IsNullOrEmpty(title) ? "Match over, result not reported yet" : title;
        }

        private void AddAction(string label, string methodName, string description)
        {
            // Type.EmptyTypes restricts the match to an instance method with no parameters;
            // overloads that take arguments are not found.
            MethodInfo method = _target?.GetType().GetMethod(methodName,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                null, Type.EmptyTypes, null);
            if (method == null)
            {
                _screen.AddItem(new AccessibleItem(label + ", unavailable", ItemRole.StaticText) { Description = "This build of the game does not offer that action here. Press Escape to leave the match result." });
                return;
            }

            _screen.AddItem(new AccessibleItem(label, ItemRole.Button, () =>
            {
                // The MethodInfo is captured here, and an exception from the game's method is
                // logged instead of reaching the input handling.
                try { method.Invoke(_target, null); }
                catch (Exception ex) { AccessibilityUtils.LogFatalError(ex); }
            }) { Description = description });
        }

        public void Unbind()
        {
            _screen = null;
            _target = null;
        }

        public void Refresh() { }

        private Func<string> LabelText(string fieldName)
        {
            // Any missing link, such as a field, a widget or its text property, or any exception
            // gives an empty string, never null.
            return () =>
            {
                try
                {
                    FieldInfo field = _target?.GetType().GetField(fieldName,
                        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    object widget = field?.GetValue(_target);
                    if (widget == null) return string.Empty;
                    PropertyInfo text = widget.GetType().GetProperty("text");
                    return text?.GetValue(widget, null) as string ?? string.Empty;
                }
                catch { return string.Empty; }
            };
        }
    }
}
