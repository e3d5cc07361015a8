using System.Collections.Generic;

/// <summary>
/// One possible result of an event: its own conditions, the effects applied, and the popup, news
/// and end-game text shown.
/// </summary>
public class EventOutcome
{
    public enum ELogicalOp
    {
        NONE,
        ELSE,
        ALWAYS,
        IF,
        ELSEIF
    }

    [System.Xml.Serialization.XmlAttribute("LogicalOp")]
    public ELogicalOp logicalOp { get; set; }

    [System.Xml.Serialization.XmlElement("DiseaseEffect")]
    public DiseaseEffect diseaseEffect { get; set; }            //disease effects done when outcome is selected

    [System.Xml.Serialization.XmlElement("CountryEffect")]
    public CountryEffect countryEffect { get; set; }            //country effects done when outcome is selected

    [System.Xml.Serialization.XmlElement("LocalEffect")]
    public LocalEffect localEffect { get; set; }                //local effects done when outcome is selected

    /// <summary>
    /// The initializer runs before deserialization, so an outcome without a Chance attribute keeps
    /// weight 1.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("Chance")]
    public int chance = 1;                                      //weight of outcome, default 1

    [System.Xml.Serialization.XmlElement("PopupIcon")]
    public string popupIcon { get; set; }                       //for popup

    [System.Xml.Serialization.XmlElement("PopupTitle")]         //for popup
    public ParameterisedString popupTitle { get; set; }

    [System.Xml.Serialization.XmlElement("PopupMessage")]
    public ParameterisedString popupMessage { get; set; }       //for popup

    /// <summary>
    /// Nullable so an absent element stays null instead of becoming the enum's first member; the
    /// same holds for visibility and achievement.
    /// </summary>
    [System.Xml.Serialization.XmlElement("PopupType")]
    public PopupMessage.PopupType? popupType;                   //type of popup, nullable

    [System.Xml.Serialization.XmlElement("NewsVisibility")]
    public EEventNewsVisibility? visibility;                    //visibility of the news, public, private or other

    [System.Xml.Serialization.XmlElement("DebugOut")]           //debug text output if defined
    public string debugMessage { get; set; }

    [System.Xml.Serialization.XmlElement("NewsMessage")]
    public List<ParameterisedString> newsMessages { get; set; }

    /// <summary>
    /// The first news message. Needs newsMessages to be non-null; nothing in this class creates the
    /// list. An empty list gives null on read; a write replaces the first entry or adds one.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public ParameterisedString newsMessage
    {
        get
        {
            if (newsMessages.Count > 0)
            {
                return newsMessages[0];
            }
            return null;    
        }
        set
        {
            if (newsMessages.Count > 0)
            {
                newsMessages[0] = value;
            }
            else
            {
                newsMessages.Add(value);
            }
        }
    }

    [System.Xml.Serialization.XmlElement("DynamicNewsItem")]
    public bool dynamicNewsItem { get; set; }

    [System.Xml.Serialization.XmlElement("NewsPriority")]
    public List<int> newsPriorities { get; set; }

    /// <summary>
    /// The first priority, or 0 when the list is empty, which reads the same as a stored 0. Needs
    /// newsPriorities to be non-null.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public int newsPriority
    {
        get
        {
            if (newsPriorities.Count > 0)
            {
                return newsPriorities[0];
            }
            return 0;
        }
        set
        {
            if (newsPriorities.Count > 0)
            {
                newsPriorities[0] = value;
            }
            else
            {
                newsPriorities.Add(value);
            }
        }
    }

    [System.Xml.Serialization.XmlElement("DiseaseCondition")]
    public DiseaseCondition diseaseCondition { get; set; }      //conditions to be fulfilled for this event to fire

    [System.Xml.Serialization.XmlElement("CountryCondition")]
    public CountryCondition countryCondition { get; set; }      //conditions to be fulfilled for this event to fire

    [System.Xml.Serialization.XmlElement("LocalCondition")]
    public LocalCondition localCondition { get; set; }          //conditions to be fulfilled for this event to fire

    [System.Xml.Serialization.XmlElement("Achievement")]
    public EAchievement? achievement;                           //whether or not to unlock an achievement, nullable if left empty null is defined here 

    [System.Xml.Serialization.XmlElement("GameEndMessage")]
    public GameEndMessageSettings gameEndMessage { get; set; }  //GameEndMesssage

    /// <summary>
    /// Names in the XML must match these members exactly, including case.
    /// </summary>
    public enum EEventNewsVisibility    //can be shown to player, is hidden, or not news at all, only shown as dynamic news item or sonstwas
    {
        Public,
        Private,
        Other
    }

}

/// <summary>
/// Parameter children become parameters. The parameterless constructor leaves parameters null; the
/// text constructors start an empty list.
/// </summary>
public class ParameterisedString        //used a lot to create custom text
{
    public bool useLocalisation = true;

    public ParameterisedString()
    {

    }

    public ParameterisedString(string text)
    {
        this.text = text;
        this.parameters = new List<StringParameter>();
    }

    /// <summary>
    /// Each string becomes a StringParameter with that field and no literal: ("t", "a", "b") gives
    /// two parameters.
    /// </summary>
    public ParameterisedString(string text, params string[] parameters)
        : this(text)
    {
        foreach (string s in parameters)
        {
            this.parameters.Add(new StringParameter(s, null));
        }
    }

    public ParameterisedString(string text, params StringParameter[] parameters)
        : this(text)
    {
        this.parameters.AddRange(parameters);
    }

    [System.Xml.Serialization.XmlText]					//text that needs parameter replacements
    public string text;

    [System.Xml.Serialization.XmlElement("Parameter")]	//different types of parameters
    public List<StringParameter> parameters;

    [System.Xml.Serialization.XmlAttribute("OnlyIfNotNoticed")]	//Shows string only if country is not noticed
    public bool onlyIfNotNoticed;
}

public class StringParameter							//string paramater
{
    [System.Xml.Serialization.XmlAttribute("Field")]		//type of field to be displayed
    public string field;

    [System.Xml.Serialization.XmlAttribute("Literal")]		//for literals
    public string literal;

    [System.Xml.Serialization.XmlAttribute("Reference")]
    public string reference;

    [System.Xml.Serialization.XmlElement("TechSelect")]		//when type Tech is used this is a required childnode
    public TechSelect techSelect { get; set; }

    public StringParameter()
    {

    }

    /// <summary>
    /// A call with no arguments picks the parameterless constructor, so these defaults only apply
    /// to one-argument calls.
    /// </summary>
    public StringParameter(string str = null, string literal = null)
    {
        this.field = str;
        this.literal = literal;
    }
}
