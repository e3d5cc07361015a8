/// <summary>
/// Which population the HUD shows for the simian disease: people, or the apes once they escaped.
/// </summary>
public enum EHudTabMode
{
	NORMAL,
	APES
}
