/// <summary>
/// An option that is switched off or on; the names are what the options store.
/// </summary>
public enum EState
{
	Off,
	On
}
