using System;
using UnityEngine;

namespace ProfilePersistence {
	public class ProfilePersistenceController {

		public enum LoadResult {

			Ok,
			UnableToConnect,
			FileMissing,
			FileCorrupted,
			UnableToSerialize
		}

		private enum LocalProfileType {
			
			Normal,
			Backup
		}

		private LocalLoader mLocalLoader;
		
		private CloudLoader mCloudLoader;
		
		private Encryptor mEncryptor;
		
		private ProfileSerializer mProfileSerializer;

		private Action<ProfileLoadRequest> OnCloudLoadComplete;

        
        public ProfilePersistenceController() {

			mLocalLoader = new LocalLoader();

			mCloudLoader = new CloudLoader();
			
			mEncryptor = new Encryptor();
			
			mProfileSerializer = new ProfileSerializer();
		}

		/// <summary>
		/// Loads local profile file. Determines which file to load - backup file or regular one.
		/// Checks encryption status, decrypts if needed.
		/// At the end returns local load request.
		/// </summary>
		/// <param name="outLocalRequest">Out local load request.</param>.
		public void LoadProfile(out ProfileLoadRequest outLocalRequest) {

			ProfileLoadRequest localRequest = new ProfileLoadRequest( ProfileLoadRequest.Type.Local );

			PlayerProfile localProfile;

			LoadResult localResult = GetLocalProfile(LocalProfileType.Normal, out localProfile);

			if (localResult != LoadResult.Ok) {

				PlayerProfile backupProfile;

				LoadResult backupResult = GetLocalProfile(LocalProfileType.Backup, out backupProfile);

				if (backupResult == LoadResult.Ok) {
					
					localRequest.profile = backupProfile;
					localRequest.isBackup = true;
					localRequest.status = ProfileLoadRequest.Status.Completed;
				}
				else {
						
					//No successful local load.
					localRequest.status = ProfileLoadRequest.Status.Failed;
					localRequest.failReason = localResult;
				}
			}
			else {
				
				localRequest.profile = localProfile;
				localRequest.status = ProfileLoadRequest.Status.Completed;
			}

			outLocalRequest = localRequest;
		}

		public ProfileLoadRequest ParseCloudFile(string iFileText) {
			
			ProfileLoadRequest cloudRequest = new ProfileLoadRequest( ProfileLoadRequest.Type.Cloud );

			//No cloud file. Request failure.
			if (string.IsNullOrEmpty(iFileText)) {
				
				cloudRequest.status = ProfileLoadRequest.Status.Failed;
				cloudRequest.failReason = LoadResult.FileMissing;
				return cloudRequest;
			}

			//Cloud file exists.
			string cloudFileString;
			
			if (CheckFileEncrypted(iFileText) == true) {
				
				bool decryptionCompleted = mEncryptor.Decrypt(iFileText, out cloudFileString);
				
				if (decryptionCompleted == false) { 
					
					//Decryption failed. Request failure.
					cloudRequest.status = ProfileLoadRequest.Status.Failed;
					cloudRequest.failReason = LoadResult.FileCorrupted;
					return cloudRequest;
				}
			}
			else {
				cloudFileString = iFileText;
			}

			//Decrypted cloud file is ready.
			PlayerProfile cloudProfile;

			bool cloudProfileDeserialized = mProfileSerializer.DeserializeProfile(cloudFileString, out cloudProfile);

			if (cloudProfileDeserialized) {

				//Serialized cloud profile is ready.
				cloudRequest.status = ProfileLoadRequest.Status.Completed;
				cloudRequest.profile = cloudProfile;
				return cloudRequest;
			}

			//Deserialization failed. Request failure.
			cloudRequest.status = ProfileLoadRequest.Status.Failed;
			cloudRequest.failReason = LoadResult.UnableToSerialize;
			return cloudRequest;
		}
		
		/// <summary>
		/// Saves profile locally and into cloud if connected.
		/// </summary>
		/// <param name="iProfile">Profile to save.</param>
		/// <param name="iOnlyLocal">If set to <c>true</c> perform local file save only (no cloud).</param>
		public void SaveProfile(PlayerProfile iProfile, bool iOnlyLocal) {

			iProfile.mModificationTimestamp = DateTimeOffset.UtcNow;

			string profileString = mProfileSerializer.SerializeProfile(iProfile);

			string encryptedProfileString = mEncryptor.Encrypt(profileString);

			#if !NETFX_CORE

			try {
				
				mLocalLoader.Save( encryptedProfileString );
			}
			catch (Exception exc) {
				
				Debug.LogError("Unable to save local profile with exception message:\n" + exc.Message);									
			}

			#endif
			
			if ( (PlatformGameService.isPlayerConnected) && (iOnlyLocal == false) ) {

				try {
					
					PlatformGameService.CloudSaveProfile(encryptedProfileString);
				}
				catch (Exception exc) {
					
					Debug.LogError("Unable to save cloud profile with exception message:\n" + exc.Message);
				}
			}
		}

		private LoadResult GetLocalProfile(LocalProfileType iProfileType, out PlayerProfile outPlayerProfile) {

			outPlayerProfile = null;
			
			string localFileString = mLocalLoader.Load( iProfileType == LocalProfileType.Normal ? LocalLoader.LoadingType.Normal : LocalLoader.LoadingType.Backup );
			
			if (string.IsNullOrEmpty(localFileString)) {
				
				return LoadResult.FileMissing;
			}

			string decryptedFileString;
			
			if (CheckFileEncrypted(localFileString) == true) {
				
				bool decryptionCompleted = mEncryptor.Decrypt(localFileString, out decryptedFileString);
				
				if (decryptionCompleted == false) { 
					
					return LoadResult.FileCorrupted;
				}
			}
			else { 
				decryptedFileString = localFileString;
			}

			//Decrypted local file is ready.
			PlayerProfile localProfile;

			bool localProfileDeserialized = mProfileSerializer.DeserializeProfile(decryptedFileString, out localProfile);
			
			if (localProfileDeserialized) {
				
				//Serialized local profile is ready.
				outPlayerProfile = localProfile;

				return LoadResult.Ok;
			}
			
			//Deserialization failed.
			return LoadResult.UnableToSerialize;
		}
        
		private bool CheckFileEncrypted(String iFileString) {

			return (!iFileString.StartsWith("<?xml"));
		}

	}
}
