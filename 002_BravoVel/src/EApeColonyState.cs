/// <summary>Whether a country hosts an ape colony (or a summoned zombie colony).</summary>
public enum EApeColonyState
{
    APE_COLONY_NONE,
    APE_COLONY_ALIVE
}
