/// <summary>Map marker for a fort, moved aside when other markers overlap it.</summary>
public class FortObject : MapObject
{
}
