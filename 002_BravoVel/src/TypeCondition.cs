/*
 * Holds a set of disease types, each read from a repeated Type element.
 */
using System.Collections.Generic;

public class TypeCondition
{
    [System.Xml.Serialization.XmlElement("Type")]
    public HashSet<Disease.EDiseaseType> types = new HashSet<Disease.EDiseaseType>();
}
