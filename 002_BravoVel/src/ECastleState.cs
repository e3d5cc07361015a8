/// <summary>
/// State of a vampire castle in a country. CASTLE_NONE is the default of a country that never had
/// one, so a fresh country has no live castle.
/// </summary>
public enum ECastleState
{
    CASTLE_NONE,
    CASTLE_ALIVE,
    CASTLE_DESTROYED
}
