/// <summary>Map marker for a castle, moved aside when other markers overlap it.</summary>
public class CastleObject : MapObject
{
}
