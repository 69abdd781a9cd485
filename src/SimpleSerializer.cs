/*
 * Turns class instances into BinaryFormatter bytes and back through a MemoryStream, setting the
 * same Mono environment variable before each direction.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class SimpleSerializer
{
	public SimpleSerializer ()
	{
	}
	
	public static byte[] SerializeToBytes<T>(T obj) where T:class{
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		byte[] bytes;	
		BinaryFormatter bf = new BinaryFormatter();
		using (MemoryStream ms = new MemoryStream())
		{
			bf.Serialize(ms, obj);
			bytes = ms.ToArray();
		}
		return bytes;
	}

	public static T DeserializeFromBytes<T>(byte[] bytes) where T:class{
		// Null or empty input returns null without reaching the formatter.
		if (bytes == null || bytes.Length == 0) {
			return null;
		}	
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		BinaryFormatter bf = new BinaryFormatter();
		using(MemoryStream ms = new MemoryStream(bytes))
		{
			return (T)bf.Deserialize(ms);
		}
	}
}
