/// <summary>
/// Map cursor feedback: idle, over something that reacts, or being clicked.
/// </summary>
public enum ECursorMode
{
	NORMAL,
	HOVER,
	CLICK
}
