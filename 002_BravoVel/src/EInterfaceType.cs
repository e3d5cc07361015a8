/// <summary>
/// Full shows every optional interface element; Minimal hides the ones registered with the options.
/// </summary>
public enum EInterfaceType
{
	Full,
	Minimal
}
