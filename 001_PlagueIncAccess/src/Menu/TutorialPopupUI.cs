namespace PlagueIncAccess.Menu
{
    using System;
    using PlagueIncAccess.Input;

    /// <summary>
    /// A tutorial popup while it is shown: its text is read on focus and again on request, and
    /// Enter presses its one button, which runs the dismiss callback.
    /// </summary>
    public sealed class TutorialPopupUI : AccessibleUI
    {
        private readonly string _body;
        private readonly string _buttonLabel;
        private readonly Action _dismiss;

        public TutorialPopupUI(string body, string buttonLabel, Action dismiss)
        {
            _body = body;
            _buttonLabel = buttonLabel;
            _dismiss = dismiss;
        }

        public bool HandleAccessibleInput(LogicalAction action)
        {
            // Only the button is the popup's own; other keys (HUD readouts, speed) still reach
            // the screen under it.
            if (action != LogicalAction.Activate && action != LogicalAction.TutorialSkipAll) return false;
            _dismiss?.Invoke();
            return true;
        }

        public string GetAccessibleHelp() => "Tutorial. Enter presses " + _buttonLabel + ". Space reads the text again.";

        public string GetFocusAnnouncement() => "Tutorial. " + _body + " " + _buttonLabel + ", button.";

        // The popup has no text entry.
        public void HandleAccessibleText(char ch) { }
    }
}
