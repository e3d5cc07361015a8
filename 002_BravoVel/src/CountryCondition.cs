/// <summary>
/// Holds the parameter conditions read from a Conditions element of Cond items.
/// </summary>
public class CountryCondition
{
    [System.Xml.Serialization.XmlArray("Conditions"), System.Xml.Serialization.XmlArrayItem("Cond")]
    public ParameterCondition[] parameterConditions { get; set; }
}
