namespace BravoVel.Tutorial
{
    /// <summary>
    /// Popup modules complete when their last popup is dismissed. Action modules show their last
    /// popup without a button and complete when game code calls UpdateTutorial, after the
    /// player has done what it asks.
    /// </summary>
    public enum ModuleType
    {
        Popup,
        Action
    }
}
