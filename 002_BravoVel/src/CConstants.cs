/// <summary>Constants shared by the population charts.</summary>
public class CConstants
{
    /// <summary>
    /// Slice indices of a population chart. Single-player charts use the first four (healthy,
    /// infected, dead, zombie or recovered). The two-player chart lays out healthy, unknown, the
    /// opponent's infected (Dead), the shared infected (Zombie) and the local player's infected
    /// (Infected2), then the dead.
    /// </summary>
    public enum PopStat
    {
        Healthy,
        Infected,
        Dead,
        Zombie,
        Infected2
    }
}
