/*
 * Holds the XML settings for a game-end message: an icon name, a parameterised title and text, and
 * a SetWinLoss flag.
 */
using System.Xml.Serialization;

public class GameEndMessageSettings
{
	[XmlElement("Icon")]
	public string icon { get; set; }

	[XmlElement("Title")]
	public ParameterisedString title { get; set; }

	[XmlElement("Text")]
	public ParameterisedString text { get; set; }

	[XmlAttribute("SetWinLoss")]
	public bool SetWinLoss { get; set; }
}
