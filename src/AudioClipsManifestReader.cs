/*
 * Loads an array of AudioGroup records by XML-deserializing a manifest. The public entry reads the
 * TextAsset at the Resources path "Sound/AudioGroupsManifest" and returns null when that asset
 * can't be loaded. A private variant reads the same XML shape from a file path instead.
 */
using System.IO;
using UnityEngine;

public class AudioClipsManifestReader {
	public AudioClipsManifestReader() {
	}

	public AudioGroup[] ReadAudioGroupFile() {
		
		return ReadManifestInResources();
	}

	private AudioGroup[] ReadManifestInPath(string iPath) {
		try {
			System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(AudioGroup[]));

			AudioGroup[] items;
			using (System.IO.TextReader reader = new StreamReader(iPath)) {
				items = xmlSerializer.Deserialize(reader) as AudioGroup[];
			}

			return items;
		}
		catch (System.Exception) {
			throw;
		}
	}

	private AudioGroup[] ReadManifestInResources() {
		TextAsset resource = Resources.Load("Sound/AudioGroupsManifest") as TextAsset;
		if(resource == null)
			return null;

		System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(AudioGroup[]));

		AudioGroup[] items;
		// TextAsset.ToString returns the asset's text, so the XML is parsed from memory rather
		// than from a file.
		using (System.IO.TextReader reader = new StringReader(resource.ToString())) {
			items = xmlSerializer.Deserialize(reader) as AudioGroup[];
		}

		return items;
	}
}
