/// <summary>
/// Holds the parameter conditions read from a Conditions element wrapping Cond items.
/// </summary>
public class EnableEventCondition
{
    [System.Xml.Serialization.XmlArray("Conditions"), System.Xml.Serialization.XmlArrayItem("Cond")]
    public ParameterCondition[] parameterConditions { get; set; }
}
