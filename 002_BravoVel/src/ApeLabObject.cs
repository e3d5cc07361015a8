/// <summary>Map marker for an ape lab, moved aside when other markers overlap it.</summary>
public class ApeLabObject : MapObject
{
}
