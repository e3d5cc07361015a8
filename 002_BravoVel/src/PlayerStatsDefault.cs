
/// <summary>
/// Holds one constant, DEFAULT_MP_RATING, set to 1000.
/// </summary>
public class PlayerStatsDefault
{
    public const int DEFAULT_MP_RATING = 1000;
}
