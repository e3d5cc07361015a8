/// <summary>
/// Holds the random settings and parameter conditions of DiseaseCondition, without its tech, event
/// or flag lists.
/// </summary>
public class LocalCondition
{
    [System.Xml.Serialization.XmlAttribute("RandomChance")]
    public int randomChance;					//percent chance to fire even if all conditions met, default 0, conditions need no random element

    [System.Xml.Serialization.XmlAttribute("RandomRoll")]
    public int randomRoll;						//When using RandomElement specify the id of the roll that should be used or 0 for automatic (always rolls a new id)

    [System.Xml.Serialization.XmlArray("Conditions"), System.Xml.Serialization.XmlArrayItem("Cond")]
    public ParameterCondition[] parameterConditions { get; set; }
}
