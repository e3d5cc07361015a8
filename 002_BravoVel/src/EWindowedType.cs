/// <summary>
/// Whether the game fills the screen or runs in a window.
/// </summary>
public enum EWindowedType
{
	Fullscreen,
	Windowed
}
