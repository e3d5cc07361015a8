/*
 * Maps a disease effect from XML: parameter changes, tech evolve and de-evolve requests, a generic
 * flag to set, tech lock lists and an AAMakeAvailable string. The bool flags stay false when their
 * elements are absent.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public class DiseaseEffect
{
	[XmlArray("Effects")]
	[XmlArrayItem("Effect")]
	public ParameterEffect[] parameterEffects { get; set; }

	[XmlElement("EvolveRandomTech")]
	public bool evolveRandomTech { get; set; }

	[XmlElement("EvolveTech")]
	public string evolveTech { get; set; }

	[XmlElement("EvolveXenolithResponse")]
	public EvolveXenolithResponseParams evolveXenolithResponse { get; set; }

	[XmlElement("DeEvolveRandomTech")]
	public bool deEvolveRandomTech { get; set; }

	/// <summary>
	/// Because XmlElement is on an array, each repeated RandomTech element is read directly, with
	/// no wrapping element, unlike Effects.
	/// </summary>
	[XmlElement("RandomTech")]
	public string[] randomTech { get; set; }

	[XmlElement("Function")]
	public string[] function { get; set; }

	[XmlElement("SetFlag")]
	public Disease.EGenericDiseaseFlag setFlag { get; set; }

	[XmlElement("EventLockTech")]
	public EventLockTech[] eventLockTech { get; set; }

	[XmlElement("PadlockTech")]
	public EventLockTech[] padlockTech { get; set; }

	[XmlElement("AAMakeAvailable")]
	public string aaMakeAvailable { get; set; }
}
