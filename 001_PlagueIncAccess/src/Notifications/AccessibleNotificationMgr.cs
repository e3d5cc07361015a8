namespace PlagueIncAccess.Notifications
{
    using System;
    using PlagueIncAccess.Speech;

    // Speaks the game's notifications. Notifications that play a sound are
    // only read when the player can't hear them (CanHear setting); silent
    // ones are always read. Modal notifications additionally wait for an
    // acknowledge before the game continues.
    public sealed class AccessibleNotificationMgr
    {
        private readonly AccessibilityCore _core;

        public AccessibleNotificationMgr(AccessibilityCore core)
        {
            _core = core ?? throw new ArgumentNullException(nameof(core));
        }

        /// <summary>
        /// Called for notifications created without sound. No sound is
        /// played, so we always speak the toast under Gameplay priority.
        /// </summary>
        public void OnCreateNotificationWithoutSound(string text)
        {
            ReadNotification(text);
        }

        /// <summary>
        /// Called for notifications created with sound. Only read when the
        /// player can't hear the audio cue.
        /// </summary>
        public void OnCreateNotificationWithSound(string text)
        {
            // When CanHear is true, this notification stays silent and only the game's sound marks
            // it.
            if (!_core.Config.CanHear)
            {
                ReadNotification(text);
            }
        }

        /// <summary>
        /// Posts a modal notification that the player must acknowledge with
        /// Enter before continuing.
        /// </summary>
        public void RegisterModalNotification(string text, Action onDismiss)
        {
            // The text and the prompt are spoken as one message under the "notification" coalesce
            // key, so the prompt cannot replace the text.
            // SetNotification takes a callback that runs on Enter.
            ReadNotification(string.IsNullOrEmpty(text) ? "Press Enter to continue." : text + " Press Enter to continue.");
            _core.SetNotification(onDismiss);
        }

        private void ReadNotification(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            // Every notification uses one coalesce key. A rapid burst is reduced to the latest
            // message.
            _core.Output(text, SpeechPriority.Gameplay, coalesceKey: "notification", interrupt: false);
        }
    }
}
