/*
 * Holds the XML attributes of one tech lock entry, as used by DiseaseEffect.
 */
using System.Xml.Serialization;

public class EventLockTech
{
	/// <summary>
	/// XmlSerializer runs this first, so an omitted TechType or Level keeps these values.
	/// </summary>
	public EventLockTech()
	{
		this.techType = Technology.ETechType.all;
		this.level = -1;
	}

	[XmlAttribute("TechType")]
	public Technology.ETechType techType { get; set; }

	[XmlAttribute("Id")]
	public string id { get; set; }

	[XmlAttribute("Level")]
	public int level { get; set; }

	[XmlAttribute("Locked")]
	public bool locked;
}
