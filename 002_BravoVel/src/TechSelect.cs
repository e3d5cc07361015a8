/*
 * Holds the XML options for selecting a tech: a Conditions list plus Researched and Random flags.
 */
using System;
using System.Xml.Serialization;

public class TechSelect
{
	/// <summary>
	/// Attributes that are omitted keep these defaults.
	/// </summary>
	public TechSelect()
	{
		this.researched = true;
		this.random = false;
	}

	[XmlArray("Conditions")]
	[XmlArrayItem("Cond")]
	public ParameterCondition[] conditions;

	[XmlAttribute("Researched")]
	public bool researched;

	[XmlAttribute("Random")]
	public bool random;
}
