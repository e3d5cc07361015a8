/// <summary>
/// A gem a multiplayer player can place in a country for DNA: while it lies there it strengthens
/// their disease in that country. Values come from the gem data, one entry per gem type; the
/// bonuses add to the local disease's gem bonus fields, which the native update reads.
/// </summary>
public class GemAbility
{
    public string id;
    /// <summary>Localisation keys of the gem's title and description.</summary>
    public string name;
    public string description;
    public string graphic;
    public int cost;

    public double bonusInfectivity;
    public double bonusSeverity;
    public double bonusLethality;
    public double bonusInfectivityMultiplier;
    public double bonusSeverityMultiplier;
    public double bonusLethalityMultiplier;
    /// <summary>Range the country's local conditions are scaled within while the gem lies there.</summary>
    public double localConditionMultiplierMin;
    public double localConditionMultiplierMax;
}
