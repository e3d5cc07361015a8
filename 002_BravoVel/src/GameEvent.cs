using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A scripted event, read from the events XML (an &lt;Event&gt; of DataImporter.EventList). When the
/// event's conditions hold for a disease on an event turn, its outcomes are applied. Events with a
/// country or local condition happen in one country that meets them; the others talk about the
/// disease's guaranteed event country.
/// </summary>
public class GameEvent
{
	/// <summary>Kind of game the data is for; names follow Disease.EDiseaseType.</summary>
	public enum EEventDiseaseType
	{
		STANDARD,
		NEURAX,
		NECROA,
		SIMIAN_FLU,
		VAMPIRE,
		FAKE_NEWS,
		XENOLITH_TYPE,
		CURE
	}

	/// <summary>The event's id: EventsFired lists, EventVal and EventFired refer to it.</summary>
	[XmlAttribute("Name")]
	public string name;

	/// <summary>LoadEvents keeps only events of the categories it is given.</summary>
	[XmlAttribute("Category")]
	public string category;

	/// <summary>A repeatable event can fire again once Cooldown turns have passed.</summary>
	[XmlAttribute("Repeatable")]
	public bool repeatable;

	[XmlAttribute("Cooldown")]
	public int cooldown;

	/// <summary>Disease types the event is for; none listed means every type.</summary>
	[XmlElement("Types")]
	public TypeCondition typeCondition;

	/// <summary>Checked before anything else; while it fails the event is not considered.</summary>
	[XmlElement("EnableCondition")]
	public EnableEventCondition enableCondition;

	[XmlElement("DiseaseCondition")]
	public DiseaseCondition diseaseCondition;

	[XmlElement("CountryCondition")]
	public CountryCondition countryCondition;

	[XmlElement("LocalCondition")]
	public LocalCondition localCondition;

	[XmlElement("Outcome")]
	public List<EventOutcome> outcomes = new List<EventOutcome>();

	/// <summary>Kind of game the event was loaded for.</summary>
	[XmlIgnore]
	public EEventDiseaseType eventType;

	/// <summary>Whether the outcomes' achievements are granted.</summary>
	[XmlIgnore]
	public bool allowAchievements;

	/// <summary>Whether the event happens in a chosen country.</summary>
	[XmlIgnore]
	public bool IsCountryEvent
	{
		get { return countryCondition != null || localCondition != null; }
	}

	public bool IsForDiseaseType(Disease.EDiseaseType diseaseType)
	{
		return typeCondition == null || typeCondition.types == null || typeCondition.types.Count == 0 || typeCondition.types.Contains(diseaseType);
	}
}
