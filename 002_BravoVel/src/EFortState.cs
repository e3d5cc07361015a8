/// <summary>State of a country's fort; FORT_NONE is the default of a country without one.</summary>
public enum EFortState
{
    FORT_NONE,
    FORT_NOT_BUILT,
    FORT_ALIVE,
    FORT_DESTROYED
}
