using UnityEngine;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

/*just do ObjectCopier.Clone<MyClass>(currentClass);*/
public static class ObjectCopier
{
	
	/// <summary>
	/// Perform a deep Copy of the object, via Serialization of the object graph
	/// From: http://stackoverflow.com/questions/78536/cloning-objects-in-c-sharp
	/// </summary>
	/// <typeparam name="T">The type of object being copied.</typeparam>
	/// <param name="source">The object instance to copy.</param>
	/// <returns>The copied object.</returns>
	public static T Clone<T>(T source)
	{
		// This tests the static type T only. Every object in the graph must also be serializable,
		// or Serialize throws.
		if (!typeof(T).IsSerializable)
		{
			throw new ArgumentException("The type must be serializable.", "source");
		}
		
		// Don't serialize a null object, simply return the default for that object
		if (object.ReferenceEquals(source, null))
		{
			// A null source returns default before any serializing.
			return default(T);
		}
		
		IFormatter formatter = new BinaryFormatter();
		Stream stream = new MemoryStream();
		using (stream)
		{
			formatter.Serialize(stream, source);
			// Serialize leaves the position at the end, so the stream must be rewound before
			// reading back.
			stream.Seek(0, SeekOrigin.Begin);
			return (T)formatter.Deserialize(stream);
		}
	}
}
