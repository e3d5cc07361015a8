/*
 * Maps a local effect from XML: Effect entries under Effects plus one optional Function string.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public class LocalEffect
{
	[XmlArray("Effects")]
	[XmlArrayItem("Effect")]
	public ParameterEffect[] parameterEffects { get; set; }

	[XmlElement("Function")]
	public string function { get; set; }
}
