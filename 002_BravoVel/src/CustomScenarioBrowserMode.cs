/// <summary>
/// Tab of the custom scenario browser; each one asks the scenario service for a different list.
/// </summary>
public enum CustomScenarioBrowserMode
{
    All,
    Featured,
    New
}
