/// <summary>
/// Object whose field an event condition or effect reads or writes by name (the Target attribute).
/// DISEASE, the value of a missing attribute, is the disease the event runs for.
/// </summary>
public enum EReflectionTarget
{
    DISEASE,
    LOCAL_DISEASE,
    COUNTRY,
    WORLD
}
