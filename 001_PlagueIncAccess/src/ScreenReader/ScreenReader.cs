namespace PlagueIncAccess.ScreenReader
{
    using System.Collections.Generic;

    // Manager that picks the first backend that initializes (falling back to
    // Null) and exposes a switchable interface. SpeechMgr holds a reference
    // to this and never has to know which backend is live.
    public sealed class ScreenReader
    {
        private IScreenReaderBackend _backend;

        public IScreenReaderBackend Backend => _backend;

        public ScreenReader(IScreenReaderBackend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Candidates are tried in enumeration order and initialization stops at the first success.
        /// Later candidates are never initialized, so order sets preference.
        /// </summary>
        public static ScreenReader CreateWithFallback(IEnumerable<IScreenReaderBackend> candidates)
        {
            IScreenReaderBackend winner = null;
            foreach (var c in candidates)
            {
                if (c.Initialize()) { winner = c; break; }
            }
            return new ScreenReader(winner ?? new NullBackend());
        }

        public string Name => _backend.Name;
        public bool IsAvailable => _backend.IsAvailable;

        public bool Speak(string text, bool interrupt) => _backend.Speak(text, interrupt);
        public void Cancel() => _backend.Cancel();
        public void Shutdown() => _backend.Shutdown();

        // Swaps the underlying backend at runtime; falls back to Null if the
        // new backend fails to initialize.
        public void SetBackend(IScreenReaderBackend next)
        {
            if (ReferenceEquals(next, _backend)) return;
            // The old backend is shut down before the new one is tested. If the new one fails,
            // Null is used and the old one is not restored.
            _backend?.Shutdown();
            // A null next throws here, after the old backend has already been shut down.
            if (!next.Initialize()) next = new NullBackend();
            _backend = next;
        }
    }
}
