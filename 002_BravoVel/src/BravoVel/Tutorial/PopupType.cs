namespace BravoVel.Tutorial
{
    /// <summary>
    /// Which tutorial popup overlay shows a popup: the standard box, the large one with a picture,
    /// or the cure-mode box, whose highlight stays on.
    /// </summary>
    public enum PopupType
    {
        Standard,
        Major,
        Cure
    }
}
