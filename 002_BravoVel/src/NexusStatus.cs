/// <summary>What the opponent knows of a nexus in a two-player match.</summary>
public enum NexusStatus
{
    Hidden,
    Found,
    Destroyed
}
