/// <summary>
/// How several values of one stat are folded into one (the MapOp and SumOp attributes of event
/// conditions and effects). NONE, the value of a missing attribute, leaves the value as it is.
/// </summary>
public enum EMapOp
{
    NONE,
    SUM,
    PRODUCT,
    MIN,
    MAX,
    AVERAGE
}
