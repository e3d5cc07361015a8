/// <summary>Game difficulty levels, valued as the difficulty numbers the simulation uses (0 to 3).</summary>
public enum Difficulty : uint
{
    Casual,
    Normal,
    Brutal,
    MegaBrutal
}
