/// Class represents the details for a thing that will go into a Loadout that
/// can be built up from some default values that this item has and that will be used to populate a 
/// LoadoutTypeOptions for one particular game
public class LoadoutTypeOptions
{
    /// <summary>
    /// Defaults used to fill the loadout options for one particular game; cost and odds start at 1.
    /// </summary>
    public float initialLevel;
    public float cost = 1.0f;
    public float odds = 1.0f;
    public bool isNegative;
    public string inverse = "";
}
