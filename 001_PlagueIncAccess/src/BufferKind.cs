namespace PlagueIncAccess
{
    // Typed category used wherever code passes a category to the
    // message buffer.
    public enum BufferKind
    {
        /// <summary>
        /// The explicit values suggest these numbers are used as identifiers elsewhere; renumbering
        /// would break that.
        /// </summary>
        All        = 0,
        Popups     = 1,
        Warnings   = 2,
        News       = 3,
        Mutations  = 4,
        Bubbles    = 5,
        Closures   = 6,
        Cure       = 7,
        Tech       = 8,
        MP         = 9,
        Nukes      = 10,
        Achievements = 11,
    }
}
