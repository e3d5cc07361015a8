namespace PlagueIncAccess.Speech
{
    /// <summary>
    /// Levels run from least to most urgent.
    /// </summary>
    public enum SpeechPriority
    {
        Ambient,     // background feed (events, alarms, news)
        UI,          // user-driven input/navigation responses
        Gameplay,    // direct responses to in-game state changes
        Critical     // urgent game-state changes
    }
}
