/// <summary>
/// Who can find a published custom scenario, as the scenario service reports it (an int in the
/// JSON, in this order).
/// </summary>
public enum CustomScenarioVisibility
{
    Public,
    Unlisted,
    Private
}
