/*
 * Holds the single active player profile for the game and reconciles it with a copy delivered by
 * cloud saves. Initialize loads the local profile through ProfilePersistenceController, falling
 * back to its backup and then to a new profile, and subscribes to cloud save-file events.
 * ProcessCloudSaveFile only records a pending conflict; UpdateResolveProfileConflict later applies
 * it or asks the player through popups. The pending conflict state is shared with
 * SaveActiveProfile, which keeps saves local-only until the conflict is handled. The remaining
 * methods edit the active profile in place.
 */
using System;
using System.Linq;
using ProfilePersistence;
using UnityEngine;

public static class ProfileManager {

	#region PUBLIC_INTERFACE

    public static PlayerProfile profile {
        
        get {
            return mActiveProfile;
        }
    }
    
	public static void Initialize (Camera iPopupCamera) {

        // Subscribed before the local load; ProcessCloudSaveFile compares against the active
        // profile, which the code below sets on every path.
        PlatformGameService.CloudSaveFileStringLoaded += ProcessCloudSaveFile;

		ProfileLoadRequest localRequest;

		// LoadProfile tries the main file and then the backup; if both fail the request carries no
		// profile and the else branch starts a fresh one.
		mProfilePersistenceController.LoadProfile(out localRequest);
		
		if (localRequest.profile != null) {
			
            mActiveProfile = localRequest.profile;

			// isBackup is set only when the main file failed and the backup loaded; without a
			// camera the recovery happens with no popup.
			if (localRequest.isBackup == true && iPopupCamera != null) { 
				new NotificationPopup(iPopupCamera, "Local Save file was corrupted.\n\nWe were able to successfully restore\nyour profile with backup.", null);
			}
		}
		else {
            
			mActiveProfile = PlayerProfile.Create();
		}
	}

	public static void ValidateProfile() {
		
		// Does nothing until the shared game objects exist, since the avatar defaults below come
		// from the runner controller.
		if (CommonObjects.isObjectsInitialized == false) { 
			return;
		}

		CommonObjects.challengeController.ValidateChallenges();

		if (profile.audioOptions == null) {
			profile.audioOptions = new AudioOptions();
		}

		// An avatar name that is empty or not found in the character database is replaced by the
		// runner controller's current avatar.
		if ( (String.IsNullOrEmpty(profile.activeCharacterAvatar) == true) ||
		    (Database.Characters.GetCharacterExist(profile.activeCharacterAvatar) == false) ) {
			profile.activeCharacterAvatar = CommonObjects.runnerController.characterAvatar;
		}

		if ( (String.IsNullOrEmpty(profile.activeMonsterAvatar) == true) ||
		    (Database.Characters.GetCharacterExist(profile.activeMonsterAvatar) == false) ) {
			profile.activeMonsterAvatar = CommonObjects.runnerController.monsterAvatar;
		}
	}

	#endregion

	/// <summary>
	/// Runs on the cloud event and only classifies the cloud copy into mConflictedProfileState and
	/// mConflictedProfile; nothing is applied until UpdateResolveProfileConflict runs.
	/// </summary>
	private static void ProcessCloudSaveFile(string iFileString) {

		ProfileLoadRequest cloudRequest = mProfilePersistenceController.ParseCloudFile(iFileString);

		// An empty, undecryptable or unparsable cloud file returns here and leaves any pending
		// conflict as it was.
		if (cloudRequest.status == ProfileLoadRequest.Status.Failed) {
			return;
		}

		bool sameProfileIds;

		// A cloud profile without a guid is treated as a different player's profile.
		if (string.IsNullOrEmpty(cloudRequest.profile.guid)) {

			sameProfileIds = false;
		}
		else {
			
			sameProfileIds = cloudRequest.profile.guid.Equals(profile.guid);
		}

		bool cloudProfileMoreFresh = cloudRequest.profile.mModificationTimestamp > profile.mModificationTimestamp;
		
		bool cloudProfileMoreProgress = cloudRequest.profile.totalDistance > profile.totalDistance;

		// Example: cloud stamped later with totalDistance 1200 against local 900 gives
		// FresherProfileReadyToApply; stamped later with 500 against 900, or an equal distance,
		// gives OlderMoreProgressProfileConflict. A cloud copy stamped at or before the local one
		// records nothing and keeps any earlier pending state.
		if (sameProfileIds == true) {

			if ( (cloudProfileMoreFresh == true) && (cloudProfileMoreProgress == true) ) {

				mConflictedProfileState = ProfileConflictState.FresherProfileReadyToApply;
				mConflictedProfile = cloudRequest.profile;
			}
			else if ( (cloudProfileMoreFresh == true) && (cloudProfileMoreProgress == false) ) { 

				mConflictedProfileState = ProfileConflictState.OlderMoreProgressProfileConflict;
				mConflictedProfile = cloudRequest.profile;
			}
		}
		else { 
			
			// Different guids always raise a conflict, whatever the timestamps or distances.
			mConflictedProfileState = ProfileConflictState.DifferentProfileConflict;
			mConflictedProfile = cloudRequest.profile;
		}

		Debug.Log("Profiles guid match " + sameProfileIds);
		Debug.Log("Cloud profile is fresher " + cloudProfileMoreFresh + " " + cloudRequest.profile.mModificationTimestamp.TimeOfDay + " vs " + profile.mModificationTimestamp.TimeOfDay);
		Debug.Log("Conflict State " + mConflictedProfileState);
	}
	


	/// <summary>
	/// Consumes the pending state once, so a second call returns at the first check until another
	/// cloud file arrives.
	/// </summary>
	public static void UpdateResolveProfileConflict(Camera iPopupCamera, Action OnProfileChanged) {
		
		if (mConflictedProfileState == ProfileConflictState.None || mConflictedProfile == null) { 
			return;
		}

		// A newer cloud copy that also has more distance replaces the active profile with no
		// prompt.
		if (mConflictedProfileState == ProfileConflictState.FresherProfileReadyToApply) {

			mActiveProfile = mConflictedProfile;
			
			if (OnProfileChanged != null) {
				OnProfileChanged();
			}

			Debug.Log("Profile conflict resolution: Fresher profile override current.");
		}
		else if (mConflictedProfileState == ProfileConflictState.OlderMoreProgressProfileConflict) {

			// Two confirmations: the first popup shows the cloud profile's description and its
			// confirm opens a second popup, whose confirm swaps in the cloud profile, revalidates
			// it and notifies the caller. The delegates read mConflictedProfile when confirmed,
			// and it stays set after the state is reset below.
			Action ConfirmationOutcome = delegate {
					
				mActiveProfile = mConflictedProfile;
				ValidateProfile();
				if (OnProfileChanged != null) OnProfileChanged();
			};

			Action ConfirmationPopupDelegate = delegate {
				
				new ConfirmationPopup(iPopupCamera, TextManager.GetText("Popup_CloudSaveConfirmation"), ConfirmationOutcome);
			};

			string oldCloudMessage = TextManager.GetText("Popup_CloudSaveOld");
			string profileDescription = mConflictedProfile.GetPopupDescription();
			string popupMessage = oldCloudMessage + profileDescription;

			new ConfirmationPopup(iPopupCamera, popupMessage, ConfirmationPopupDelegate);
		}
		else if (mConflictedProfileState == ProfileConflictState.DifferentProfileConflict) {

			// Same two-step confirmation as the branch above, with the different-profile message.
			Action ConfirmationOutcome = delegate {
				mActiveProfile = mConflictedProfile;
				ValidateProfile();
				if (OnProfileChanged != null) OnProfileChanged();
			};

			Action ConfirmationPopupDelegate = delegate {
				
				new ConfirmationPopup(iPopupCamera, TextManager.GetText("Popup_CloudSaveConfirmation"), ConfirmationOutcome);
			};

			string differentCloudMessage = TextManager.GetText("Popup_CloudSaveDifferent");
			string profileDescription = mConflictedProfile.GetPopupDescription();
			string popupMessage = differentCloudMessage + profileDescription;

			new ConfirmationPopup(iPopupCamera, popupMessage, ConfirmationPopupDelegate);
		}

		// Cleared while popups may still be open, so SaveActiveProfile resumes cloud saves from
		// here on.
		mConflictedProfileState = ProfileConflictState.None;
	}
	
	/// <summary>
	/// Save active profile both locally and to the cloud (only if connected).
	/// </summary>
	public static void SaveActiveProfile() {
		
		if (mActiveProfile == null) { 
			Debug.LogError("ProfileManager: Unexpected request to save active profile while no profile has been loaded.");
			return;
		}

		// While a conflict is pending the save stays local, so the cloud copy is not overwritten
		// before the player chooses; SaveProfile also stamps the modification time that later
		// cloud comparisons use.
		bool saveOnlyLocal = (mConflictedProfileState != ProfileConflictState.None);

		mProfilePersistenceController.SaveProfile(mActiveProfile, saveOnlyLocal);
	}

	public static bool GetAvatarPurchased(string iName) {

		if (mActiveProfile == null || mActiveProfile.purchasedAvatars == null) {
			return false;
		}

		// FirstOrDefault yields null when nothing matches, so the result is true only for an
		// exact, case-sensitive name match.
		return !string.IsNullOrEmpty(mActiveProfile.purchasedAvatars.FirstOrDefault(_avatarName => _avatarName.Equals(iName)));
	}

	public static void AddPurchasedAvatar(CharacterData iCharacterData)
	{
		if (profile.purchasedAvatars == null){
			profile.purchasedAvatars = new string[] { iCharacterData.characterName };
		}
		else{
			// Prepends the new name: ["A","B"] plus "C" becomes ["C","A","B"] by copying the old
			// array into index 1 onward. Names already present are not checked, so a repeat is
			// stored twice.
			string[] tempArray = profile.purchasedAvatars;
			profile.purchasedAvatars = new string[profile.purchasedAvatars.Length + 1];
			Array.Copy (tempArray, 0, profile.purchasedAvatars, 1, profile.purchasedAvatars.Length - 1);
			profile.purchasedAvatars [0] = iCharacterData.characterName;
		}
	}

	public static void SaveResources(System.Collections.Generic.List<CastleManager.PriceConstructor> iResources)
	{
		// A null or empty list changes nothing; each entry adds its value to the matching counter,
		// so repeated types accumulate.
		if (iResources != null && iResources.Count > 0){
			foreach(CastleManager.PriceConstructor currentResource in iResources){
				
				switch (currentResource.resourceType){
				case Resource.Wood:
					profile.resourcesWood += currentResource.value;
					break;
					
				case Resource.Stone:
					profile.resourcesStone += currentResource.value;
					break;
					
				case Resource.Oil:
					profile.resourcesOil += currentResource.value;
					break;
					
				case Resource.Cobweb:
					profile.resourcesCobweb += currentResource.value;
					break;
					
				case Resource.Bone:
					profile.resourcesBone += currentResource.value;
					break;
					
				case Resource.Amber:
					profile.resourcesAmber += currentResource.value;
					break;
					
				case Resource.Eye:
					profile.resourcesEye += currentResource.value;
					break;
					
				case Resource.Heart:
					profile.resourcesHeart += currentResource.value;
					break;
					
				case Resource.Brain:
					profile.resourcesBrain += currentResource.value;
					break;
					
				case Resource.Coins:
					profile.coins += currentResource.value;
					break;
					
				case Resource.Gems:
					profile.gems += currentResource.value;
					break;
				default:
					// An unlisted resource type throws after earlier entries in the list have
					// already been added.
					throw new ArgumentOutOfRangeException();
				}
			}
		}
	}

    private static PlayerProfile mActiveProfile;

    private static ProfileLoadRequest mLocalRequest;

    private static ProfileLoadRequest mCloudRequest;
    
    private static Camera mSplashCamera;

    private static float mProfileLoadTime;

	private static PlayerProfile mConflictedProfile;
	
	/// <summary>
	/// Anything but None means a cloud copy is waiting in mConflictedProfile; set by
	/// ProcessCloudSaveFile, reset by UpdateResolveProfileConflict.
	/// </summary>
	private static ProfileConflictState mConflictedProfileState = ProfileConflictState.None;

	private static ProfilePersistenceController mProfilePersistenceController = new ProfilePersistenceController();

	private enum ProfileConflictState {

		None,
		FresherProfileReadyToApply,
		OlderMoreProgressProfileConflict,
		DifferentProfileConflict
	}
}
