using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using PreviewLabs;

/**
	Serializer per PlayerPrefs
*/
public class PlayerPrefsSerializer
{

	private static BinaryFormatter bf = new BinaryFormatter();

	public PlayerPrefsSerializer ()
	{
		
	}

	/**
		Salva in PlayerPrefs una class serializzabile 
	*/
	public static void Save( string prefKey, object serializableObject )
	{
		// A null object or an empty key saves nothing and leaves any earlier value in place.
		if (serializableObject == null || string.IsNullOrEmpty (prefKey)) {
			return;
		}

		// Hack a Mono, probabilmente non serve con versioni piu' recenti pero' sono 2 righe e male non fanno...
		// http://forum.unity3d.com/threads/serializing-issue-security-vulnerability.391817/
		// https://forum.unity.com/threads/mono_reflection_serializer-enabling-debug-with-ios.307307/
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		using (MemoryStream memoryStream = new MemoryStream ()) {
			// Use the BinaryFormatter object to serialize the data object to a MemoryStream
			bf.Serialize (memoryStream, serializableObject);
			// Convert the MemoryStream to a string for storage
			string compressedDataAsAString = Convert.ToBase64String (memoryStream.ToArray());
			PlayerPrefs.SetString (prefKey, compressedDataAsAString);
		}
	}


	/**
		Carica da PlayerPrefs una class serializzabile 
	*/
	public static T Load<T>( string prefKey ){

		// A missing key or an empty stored string yields default(T), which is null for reference
		// types, rather than an error.
		if( ! PlayerPrefs.HasKey(prefKey) ){
			return default(T);
		}

		string compressedDataAsAString = PlayerPrefs.GetString (prefKey, string.Empty);

		if (string.IsNullOrEmpty (compressedDataAsAString)) {
			return default(T);			
		}

		// Hack a Mono, probabilmente non serve con versioni piu' recenti pero' sono 2 righe e male non fanno...
		// http://forum.unity3d.com/threads/serializing-issue-security-vulnerability.391817/
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		using(MemoryStream compressedStream = new MemoryStream(Convert.FromBase64String (compressedDataAsAString)))
		{
			// If the stored value is of another type, the cast throws; a string that is not valid
			// Base64 throws before that.
			return (T)bf.Deserialize(compressedStream);
		}		
	}
}
