namespace PlagueIncAccess.Plugin.Binders
{
    /// <summary>
    /// Names that must exist on the game type for the binder to work.
    /// </summary>
    public interface IBinderContract
    {
        // Member names on the target game type that the binder expects
        // to resolve at Bind time.
        string[] RequiredGameMembers { get; }
    }
}
