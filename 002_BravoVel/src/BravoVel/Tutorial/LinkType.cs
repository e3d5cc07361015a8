namespace BravoVel.Tutorial
{
    /// <summary>
    /// What follows a module once it is complete: nothing (game code starts the next one), or the
    /// next module in the data file.
    /// </summary>
    public enum LinkType
    {
        None,
        Next
    }
}
