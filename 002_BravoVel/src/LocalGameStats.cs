/// <summary>
/// One day's figures for a disease in one country, in percent, for the country graph.
/// </summary>
public class LocalGameStats : GameStats
{
    public float infectionRate;
    public float mortalityRate;
    public float nonCompliance;

    public LocalGameStats(LocalDisease localDisease)
    {
        turn = localDisease.disease.turnNumber;
        infectionRate = localDisease.infectedPercent * 100f;
        mortalityRate = localDisease.deadPercent * 100f;
        nonCompliance = (1f - localDisease.compliance) * 100f;
    }
}
