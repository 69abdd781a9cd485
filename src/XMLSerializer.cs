/*
 * Converts objects of a reference type T to and from XML bytes with XmlSerializer. Deserialization
 * returns null for null or empty input. It reads through an XmlReader that rejects DTDs and
 * resolves no external resources.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class XMLSerializer
{
    public static byte[] SerializeObject<T>(T serializableObject) where T : class
	{
		T toSerialize = serializableObject;
		
		using (MemoryStream memStream = new MemoryStream())
		{
		    XmlSerializer serializer = new XmlSerializer(typeof(T));
		    serializer.Serialize(memStream, toSerialize);
			
			return memStream.ToArray();
	    }
	}
	
	public static T DeserializeObject<T>(byte[] serializedObject) where T : class
	{
		if (serializedObject == null || serializedObject.Length == 0)
			return null;
		
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		
		XmlReaderSettings settings = new XmlReaderSettings();
		// With Prohibit set, a document containing a DTD throws XmlException instead of being
		// parsed.
		settings.DtdProcessing = DtdProcessing.Prohibit;
		settings.XmlResolver = null;
		
		using (MemoryStream stream = new MemoryStream(serializedObject))
		using (XmlReader reader = XmlReader.Create(stream, settings)) {
			return (T)serializer.Deserialize(reader);
		}
	}
	
}                           
