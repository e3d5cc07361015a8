/*
 * Maps a country effect from XML: Effect entries under Effects, an optional ape lab state change
 * and a FakeGovAction string.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public class CountryEffect
{
	[XmlArray("Effects")]
	[XmlArrayItem("Effect")]
	public ParameterEffect[] parameterEffects { get; set; }

	[XmlElement("ChangeApeLabState")]
	public EApeLabState? apeLabStatus { get; set; }

	[XmlElement("FakeGovAction")]
	public string fakeGovAction { get; set; }
}
