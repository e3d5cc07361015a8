/// <summary>
/// Publishing visibility chosen for a scenario; written by name in the "publish:" section.
/// </summary>
public enum VisibilityStatus
{
    Public,
    FriendsOnly,
    Private
}
