/// <summary>State of a country's research lab; NONE is the default of a country without one.</summary>
public enum EApeLabState
{
    APE_LAB_NONE,
    APE_LAB_INACTIVE,
    APE_LAB_ACTIVE
}
