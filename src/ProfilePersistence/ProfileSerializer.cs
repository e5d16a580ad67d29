using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ProfilePersistence {
	public class ProfileSerializer {

		// Built once: a serializer with extra types compiles and loads a new assembly each time it
		// is constructed.
		private static XmlSerializer mSerializer;
		
		public ProfileSerializer() { }

		public bool DeserializeProfile(string iFileString, out PlayerProfile outSerializedProfile) {

			try {

				var fileContentTypes = GetProfileExtraTypes();
#if NETFX_CORE
				var serializer = new XmlSerializer(typeof(PlayerProfile));
#else
				XmlSerializer serializer = mSerializer ?? (mSerializer = new XmlSerializer(typeof (PlayerProfile), fileContentTypes));
#endif
				using (TextReader reader = new StringReader(iFileString)) {
					outSerializedProfile = serializer.Deserialize(reader) as PlayerProfile;
				}

				return true;
			}
			catch (Exception exc) {
				
				Debug.LogError(exc + " " + exc.Message);   
				
				outSerializedProfile = null;
				
				return false;
			}   
		}

		public string SerializeProfile(PlayerProfile iProfile) {

			try {

				var fileContentTypes = GetProfileExtraTypes();

#if NETFX_CORE
				var serializer = new XmlSerializer(typeof(PlayerProfile));
#else
				XmlSerializer serializer = mSerializer ?? (mSerializer = new XmlSerializer (typeof (PlayerProfile), fileContentTypes));
#endif
				using (StringWriter writter = new StringWriter()) {
					serializer.Serialize(writter, iProfile);
					return writter.ToString();
				}
			}
			catch (Exception) {

				throw;
			}
		}


			private static Type[] GetProfileExtraTypes()
			{
				var challenges = AppDomain.CurrentDomain.GetAssemblies().SelectMany(domainAssembly => domainAssembly.GetTypes(), (domainAssembly, assemblyType) => new { domainAssembly, assemblyType }).Where(a => typeof(Challenge).IsAssignableFrom(a.assemblyType)).Select(a => a.assemblyType).ToList();

				challenges.Add(typeof(AudioOptions));
				return challenges.ToArray();
			}

	}	
}
