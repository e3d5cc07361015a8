namespace BravoVel.Tutorial
{
    /// <summary>
    /// What a tutorial popup's button does. Invalid means no button: the popup waits for the
    /// player's action, which moves the tutorial on.
    /// </summary>
    public enum ButtonType
    {
        Invalid,
        Ok,
        Skip
    }
}
