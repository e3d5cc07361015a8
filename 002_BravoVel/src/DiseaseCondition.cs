/// <summary>
/// Disease-level requirements for an outcome. The two Any flags switch the tech and event lists
/// between needing any match and needing all.
/// </summary>
public class DiseaseCondition
{
    [System.Xml.Serialization.XmlElement("AnyTechResearched")]
    public bool anyTechResearched;				//whether to look for any tech or ALL techs

    [System.Xml.Serialization.XmlElement("AnyEventFired")]
    public bool anyEventFired;					//any or all events

    /// <summary>
    /// The two random settings are attributes; the lists below are wrapped, e.g.
    /// &lt;TechResearched&gt;&lt;Tech&gt;id&lt;/Tech&gt;&lt;/TechResearched&gt;.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("RandomChance")]
    public int randomChance;					//percent chance to fire even if all conditions met, default 0, conditions need no random element

    [System.Xml.Serialization.XmlAttribute("RandomRoll")]
    public int randomRoll;						//When using RandomElement specify the id of the roll that should be used or 0 for automatic (always rolls a new id)


    [System.Xml.Serialization.XmlArray("Conditions"), System.Xml.Serialization.XmlArrayItem("Cond")]
    public ParameterCondition[] parameterConditions  { get; set; }

    [System.Xml.Serialization.XmlArray("TechNotResearched"), System.Xml.Serialization.XmlArrayItem("Tech")] //a list of techs that are not allowed to be researched or all of them if anyTechResearched == false
    public string[] techNotResearched { get; set; }

    /// <summary>
    /// HasTech and NotHasTech hold TechSelect items rather than plain tech id strings.
    /// </summary>
    [System.Xml.Serialization.XmlArray("HasTech"), System.Xml.Serialization.XmlArrayItem("TechSelect")]
    public TechSelect[] hasTech { get; set; }

    [System.Xml.Serialization.XmlArray("NotHasTech"), System.Xml.Serialization.XmlArrayItem("TechSelect")]
    public TechSelect[] notHasTech { get; set; }

    [System.Xml.Serialization.XmlArray("TechResearched"), System.Xml.Serialization.XmlArrayItem("Tech")]   //a list of techs that are looked for or all if anyTech == false
    public string[] techResearched { get; set; }

    [System.Xml.Serialization.XmlArray("SelectPreemptiveTech"), System.Xml.Serialization.XmlArrayItem("Tech")]     //preemptive techs selected by this condition
    public string[] preemptiveTech { get; set; }

    [System.Xml.Serialization.XmlArray("EventsNotFired"), System.Xml.Serialization.XmlArrayItem("Event")]   //a list of events that are not allowed to be fired or all of them if anyEvent == false
    public string[] eventsNotFired { get; set; }

    [System.Xml.Serialization.XmlArray("EventsFired"), System.Xml.Serialization.XmlArrayItem("Event")]      //a list of events that are looked for or all if anyEvent == false
    public string[] eventsFired { get; set; }

    /// <summary>
    /// Each Flag must name an EGenericDiseaseFlag member, or reading the XML fails.
    /// </summary>
    [System.Xml.Serialization.XmlArray("HasFlags"), System.Xml.Serialization.XmlArrayItem("Flag")]          //list of flags disease needs to have active
    public Disease.EGenericDiseaseFlag[] hasFlags { get; set; }
}
