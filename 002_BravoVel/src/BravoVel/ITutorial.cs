using BravoVel.Tutorial;

namespace BravoVel
{
    /// <summary>
    /// Listener told about tutorial modules; registered with TutorialSystem.RegisterInterface.
    /// </summary>
    public interface ITutorial
    {
        void OnTutorialBegin(Module withModule);
        void OnTutorialComplete(Module completedModule);
        void OnTutorialSkip(Module skippedModule);
        void OnTutorialModeExit(Module currentModule);
        void OnTutorialSuspend(Module currentModule);
        void OnTutorialResume(Module currentModule);
    }
}
