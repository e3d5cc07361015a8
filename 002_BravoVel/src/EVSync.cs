/// <summary>
/// Vertical sync; the value is QualitySettings.vSyncCount (0 off, 1 every blank, 2 every second one).
/// </summary>
public enum EVSync
{
	Off = 0,
	On = 1,
	Half = 2
}
