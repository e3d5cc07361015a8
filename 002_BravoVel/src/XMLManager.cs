/*
 * Deserializes an XML string into a T with XmlSerializer, and null or empty input yields
 * default(T) without parsing.
 */
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.Serialization;
using System.Xml;
using UnityEngine;


public static class XMLManager
{
	public static T LoadXMLData<T>(string tutorialData)
	{
        if(string.IsNullOrEmpty(tutorialData))
        {
            return default(T);
        }

		MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(tutorialData));
		XmlReaderSettings settings = new XmlReaderSettings();
		// DOCTYPE declarations are rejected with an exception, and no external resources are
		// resolved.
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		XmlReader xmlReader = XmlReader.Create (stream, settings);
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		T defsData = (T)serializer.Deserialize(xmlReader);
		stream.Close ();
		return defsData;
	}
}
