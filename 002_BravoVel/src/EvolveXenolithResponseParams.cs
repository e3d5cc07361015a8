/*
 * Holds the Require, Exclude and Tech attributes of DiseaseEffect's EvolveXenolithResponse
 * element.
 */
using System.Xml.Serialization;

public class EvolveXenolithResponseParams
{
	[XmlAttribute("Require")]
	public string requireId { get; set; }

	[XmlAttribute("Exclude")]
	public string excludeId { get; set; }

	[XmlAttribute("Tech")]
	public string tech { get; set; }
}
