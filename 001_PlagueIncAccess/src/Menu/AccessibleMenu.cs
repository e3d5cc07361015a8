namespace PlagueIncAccess.Menu
{
    using System;
    using PlagueIncAccess.Input;
    using PlagueIncAccess.Speech;

    // Convenience specialisation for screens whose items all activate on
    // Enter: one "goBack" callback applied to LogicalAction.Back, plus an
    // AddOption helper that takes a per-item onClick and an optional
    // on-focus read callback.
    public class AccessibleMenu : AccessibleScreen
    {
        private readonly Action _goBackAction;

        public AccessibleMenu(string name, SpeechMgr speech, InputMgr input,
            Action goBackAction = null)
            : base(name, speech, input)
        {
            _goBackAction = goBackAction;
        }

        /// <summary>
        /// Add an item that runs <paramref name="onClick"/> when activated.
        /// <paramref name="onRead"/>, if supplied, runs when the item gains
        /// focus.
        /// </summary>
        public void AddOption(string label, Action onClick, Action onRead = null)
        {
            var item = new AccessibleItem(label, ItemRole.Button, onActivate: onClick);
            if (onRead != null)
            {
                // Two callbacks: activate (Enter) and focus (read-on-arrow).
                // Keep the click-to-fire path intact.
                var activate = onClick;
                // Same value the constructor already set. Only OnFocus changes here.
                item.OnActivate = activate;
                item.OnFocus = onRead;
            }
            AddItem(item);
        }

        public override void HandleAction(LogicalAction action)
        {
            // When goBack is null, Back goes to the base screen handling.
            if (action == LogicalAction.Back && _goBackAction != null)
            {
                // An exception is spoken at Critical priority with interrupt, which cancels
                // current speech.
                try { _goBackAction(); }
                catch (Exception ex) { Speech.Speak("Back failed: " + ex.Message, SpeechPriority.Critical, interrupt: true); }
            }
            else
            {
                base.HandleAction(action);
            }
        }
    }
}
