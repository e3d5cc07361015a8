/*
 * Serializable tag whose name maps to an XML "name" attribute.
 */
using System.Xml.Serialization;

public class Tag
{
    [XmlAttribute("name")]
    public string tagName { get; set; }
}
