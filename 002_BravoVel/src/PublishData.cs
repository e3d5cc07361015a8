/// <summary>
/// Plain data record: visibility, publish identifier, publish state, counter text.
/// </summary>
public class PublishData
{
    public VisibilityStatus visibility;

    public string publishId;

    public int hasPublished;

    public string imageCounterText;
}
