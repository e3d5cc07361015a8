namespace PlagueIncAccess.ScreenReader
{
    // Fallback used when nothing else is available. Safe to construct directly;
    // ScreenReader constructs it after backend selection fails.
    public sealed class NullBackend : IScreenReaderBackend
    {
        /// <summary>
        /// Reports success and availability unconditionally, so a failed fallback never shows up to
        /// callers as an error.
        /// </summary>
        public string Name => "Null";
        public bool IsAvailable => true;
        public bool Initialize() => true;
        public bool Speak(string text, bool interrupt) => true;
        public void Cancel() { /* nothing to cancel */ }
        public void Shutdown() { /* nothing to shut down */ }
    }
}
