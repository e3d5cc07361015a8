/*
 * Speech engine contract: availability check, startup, speaking with optional interrupt, cancel
 * and shutdown.
 */
namespace PlagueIncAccess.ScreenReader
{
    // A speech output backend.
    public interface IScreenReaderBackend
    {
        string Name { get; }
        bool IsAvailable { get; }
        bool Initialize();
        bool Speak(string text, bool interrupt);
        void Cancel();
        void Shutdown();
    }
}
