/*
 * Loads character assets from Resources and builds avatars from them. Initialize loads each type's
 * base clips and base animator controller, then indexes every CharacterData asset by
 * characterName. GetAvatar and the other lookups rely on that index, so Initialize must run first.
 * To build an avatar, LoadAvatar picks the base clips and controller for the character's type and
 * loads the character's folder. It pulls the model, diffuse texture and custom clips out of that
 * folder and wraps them in an override controller and a material copy. AvatarData then creates a
 * new scene object on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Provides data holder for all main assets
/// </summary>
public class CharacterDatabase
{	
	public const string CharactersPath = "Characters/";
	private const string PlayerCharacterMaterialPath =  "Materials/Characters/Player Character Material";
	private const string MonsterCharacterMaterialPath = "Materials/Characters/Monster Character Material";

	/// <summary>
	/// Entries are keyed by characterName, not by asset name; when two assets share a
	/// characterName, the one loaded first is kept.
	/// </summary>
	public Dictionary<string, CharacterData> mCharacterDatas = new Dictionary<string, CharacterData>();

	private AnimationClip[] BaseAnimationsPlayer;
	private AnimationClip[] BaseAnimationsMutant;
	private AnimationClip[] BaseAnimationsCatch;

	private RuntimeAnimatorController AnimatorControllerPlayer;
	private RuntimeAnimatorController AnimatorControllerMutant;
	private RuntimeAnimatorController AnimatorControllerCatch;

	/// <summary>
	/// Calling this again reloads the base sets. Every CharacterData is then already a key, so each
	/// one is logged as a duplicate and the existing entries stay.
	/// </summary>
	public void Initialize (bool iIgnoreValidity=false) {
		LoadBaseAnimations ();
		LoadCharacterData(mCharacterDatas);
	}

	/// <summary>
	/// A null or empty name returns null at once. Any other name that is unknown or fails to load
	/// falls back to whichever entry First yields from the dictionary. That fallback can itself be
	/// null, and with no characters loaded First throws.
	/// </summary>
	public CharacterAvatar GetAvatar (string iName) {
		if (string.IsNullOrEmpty (iName)) {
			return null;
		}
		CharacterAvatar avatar = LoadAvatar(iName);

		if (avatar != null) {
			return avatar;
		}

		Debug.Log("Unable to locate character with name " + iName + ". Returning First.");
		
		// This is also reached when the name exists but LoadAvatar returned null, for example when
		// the character's folder has no model.
		return LoadAvatar(mCharacterDatas.First().Key);
	}

	public bool GetCharacterExist (string iName) {
		return mCharacterDatas.ContainsKey (iName);
	}

	/// <summary>
	/// For a Player named "Brute" this loads "Characters/Player/Brute/Character Source/Avatar";
	/// Resources.Load gives null if no such texture exists.
	/// </summary>
	public Texture2D GetAvatarIcon (string iCharacterName) {
		if (!mCharacterDatas.ContainsKey(iCharacterName)) {
			return null;
		}

		CharacterData dataPackage = mCharacterDatas[iCharacterName];

		Texture2D icon = Resources.Load<Texture2D> (dataPackage.sourceLocation + "/Avatar");

		return icon;
	}

	private void LoadCharacterData (Dictionary<string, CharacterData> iCharacterDataDict) {
		UnityEngine.Object[] loadedResources = Resources.LoadAll(CharactersPath, typeof(CharacterData));

		// An empty result is only logged; the loop below then adds nothing.
		if (loadedResources == null || loadedResources.Length == 0) {
			Debug.LogError ("CharacterDatabase: Unable to load CharacterDatas.");
		}

		// LoadAll was filtered to CharacterData, so each element casts to that type.
		CharacterData[] dataArray = Array.ConvertAll(loadedResources, item => (CharacterData)item);

		foreach (CharacterData data in dataArray) {
			if (iCharacterDataDict.ContainsKey(data.characterName)) {
				// The log names the asset rather than characterName, so the second file can be
				// found.
				Debug.LogError("CharacterData: Dublicate enty (" + data.name + ")");
				continue;
			}

			iCharacterDataDict.Add(data.characterName, data);
		}
	}

	/// <summary>
	/// Returns null for an unknown name, for a type whose controller did not load, or for a folder
	/// with no usable model; a missing texture only warns. Unrecognized types throw instead, so
	/// GetAvatar's fallback does not cover them.
	/// </summary>
	private CharacterAvatar LoadAvatar (string iName) {
		if (!mCharacterDatas.ContainsKey(iName)) {
			Debug.Log("Unable to locate character with name " + iName + ". Returning First.");
			return null;
		}

		AnimationClip[] animations;
		RuntimeAnimatorController controller;

		CharacterData dataPackage = mCharacterDatas[iName];

		switch (dataPackage.type) {
		case CharacterData.CharacterType.Player:
			animations = BaseAnimationsPlayer;
			controller = AnimatorControllerPlayer;
			break;
		case CharacterData.CharacterType.Mutant:
			animations = BaseAnimationsMutant;
			controller = AnimatorControllerMutant;
			break;
		case CharacterData.CharacterType.Catch:
			animations = BaseAnimationsCatch;
			controller = AnimatorControllerCatch;
			break;
		case CharacterData.CharacterType.Unrecognized:
		default:
			Debug.LogError("LoadCharacters: Unrecognized character type (" + dataPackage.type + ")");
			throw new ArgumentOutOfRangeException();
		}

		if (controller == null) {
			Debug.LogError("LoadCharacters: Unable to load animation controller for " + dataPackage.type + ". Character " + dataPackage.name + " can't be loaded without one.");
			return null;
		}

		// Loads every asset in the character's Resources folder; each of the three Extract methods
		// below picks its part out of this one array.
		UnityEngine.Object[] loadedResources = Resources.LoadAll(dataPackage.characterLocation);

		Texture2D texture = ExtractTexture(loadedResources);
		GameObject model = ExtractModel(loadedResources);
		AnimationClip[] customResources = ExtractAnimations(loadedResources);

		// The model is required, since without it nothing can be instantiated.
		if (model == null) {
			Debug.LogWarning("LoadCharacters: Unable to locate model for " + dataPackage.name + ". Character could not be loaded.");
			return null;
		}

		if (texture == null) {
			Debug.LogWarning("LoadCharacters: Unable to locate texture for " + dataPackage.name + ". Make sure character texturew has \"Diffuse\" in its name.");
		}

		AnimatorOverrideController overrideController = CreateOverrideAnimationController (controller, animations, customResources, dataPackage.characterName);
		// A null texture still yields a material, just with no main texture set.
		Material newMat = GetCharacterMaterial(dataPackage.type, dataPackage.characterName, texture);

		AvatarData avatarData = new AvatarData(dataPackage, model, newMat, overrideController);
		CharacterAvatar avatar = avatarData.Instantiate();

		return avatar;
	}

	/// <summary>
	/// Builds a new override controller on top of the type's base controller and fills each named
	/// slot, searching the character's own clips first and then the base set.
	/// </summary>
	private AnimatorOverrideController CreateOverrideAnimationController(RuntimeAnimatorController iPrototype, AnimationClip[] iBaseAnimationsSet, AnimationClip[] iOverrideAnimationSet,  string iCharacterName) {
		AnimatorOverrideController newAnim = new AnimatorOverrideController();
		newAnim.runtimeAnimatorController = iPrototype;

		Func<string, AnimationClip> retrieveNewClip = delegate(string iContainedString)
		{
			// Matches on a substring, and of the names holding it the shortest wins, whatever the
			// resource order: "Run" also matches "Run_Start", and "Punch" matches "Punch_03_*".
			// A base set that failed to load (null) gives nothing.
			AnimationClip returnClip = iOverrideAnimationSet.Where( _clip => _clip.name.Contains(iContainedString)).OrderBy( _clip => _clip.name.Length).FirstOrDefault();

			if (returnClip == null && iBaseAnimationsSet != null)
			{
				returnClip = iBaseAnimationsSet.Where( _clip => _clip.name.Contains(iContainedString)).OrderBy( _clip => _clip.name.Length).FirstOrDefault();
			}

			return returnClip;
		};

		// Fill the new overrideAnimation with whichever animation is found
		newAnim["AwakePose"] = retrieveNewClip("AwakePose");
		newAnim["Run"] = retrieveNewClip("Run");
		newAnim["Slide"] = retrieveNewClip("Slide");
		newAnim["Stumble"] = retrieveNewClip("Stumble");
		newAnim["Jump_Lifting"] = retrieveNewClip("Jump_Lifting");
		newAnim["Jump_Flying"] = retrieveNewClip("Jump_Flying");
		// One landing clip fills both landing states, and Dead_Falling below reuses the flying
		// clip.
		newAnim["Jump_Landing To Run"] = retrieveNewClip("Jump_Landing");
		newAnim["Jump_Landing To Slide"] = retrieveNewClip("Jump_Landing");
		newAnim["Dead_01"] = retrieveNewClip("Dead_01");
		newAnim["Dead_02"] = retrieveNewClip("Dead_02");
		newAnim["Dead_03"] = retrieveNewClip("Dead_03");
		newAnim["DeadBounce_03"] = retrieveNewClip("DeadBounce_03");
		newAnim["Dead_04"] = retrieveNewClip("Dead_04");
		newAnim["Dead_05"] = retrieveNewClip("Dead_05");
		newAnim["Dead_06"] = retrieveNewClip("Dead_06");
		newAnim["Dead_Falling"] = retrieveNewClip("Jump_Flying");

		// Lobby
		newAnim["Run_Start"] = retrieveNewClip("Run_Start");
		newAnim["Awake_01"] = retrieveNewClip("Awake_01");
		newAnim["Idle_01"] = retrieveNewClip("Idle_01");
		newAnim["Punch_03_Lifting"] = retrieveNewClip("Punch_03_Lifting");
		newAnim["Punch_03_Landing"] = retrieveNewClip("Punch_03_Landing");
		newAnim["Punch_03_Falling"] = retrieveNewClip("Punch_03_Falling");
		newAnim["Rest"] = retrieveNewClip("Rest");
		newAnim["Mocking"] = retrieveNewClip("Mocking");
		newAnim["Punch"] = retrieveNewClip("Punch");

		return newAnim;
	}

	private Material GetCharacterMaterial (CharacterData.CharacterType iType, string iName, Texture2D iTexture) {
		Material prototypeMaterial;

		// Only Mutant takes the monster material; Player and Catch share the player material.
		if (iType == CharacterData.CharacterType.Mutant) {
			prototypeMaterial = Resources.Load(MonsterCharacterMaterialPath) as Material;
		}
		else {
			prototypeMaterial = Resources.Load(PlayerCharacterMaterialPath) as Material;
		}

		if (prototypeMaterial == null) {
			Debug.LogError("CharacterDatabase: Unable to load material at Materials/Characters/Player Character Material");
			return null;
		}

		// The prototype is copied so that setting the texture changes this character's material,
		// not the prototype asset loaded from Resources.
		Material newMaterial = new Material(prototypeMaterial);
		newMaterial.name = iName + " Material";

		newMaterial.SetTexture("_MainTex", iTexture);
		return newMaterial;
	}

	private AnimationClip[] ExtractAnimations (UnityEngine.Object[] iResources) {
		List<AnimationClip> listOfCustom = new List<AnimationClip> (iResources.Length);
		listOfCustom.AddRange (iResources.OfType<AnimationClip> ());
		return listOfCustom.ToArray();
	}

	/// <summary>
	/// Returns the first GameObject in resource order whose name has no "@".
	/// </summary>
	private GameObject ExtractModel (UnityEngine.Object[] iResources) {
		foreach (UnityEngine.Object res in iResources) {
			
			bool skipModel = res.name.Contains ("@");

			//skipping animation model
			if (skipModel) {
				continue;
			}

			if (res is GameObject) {
				return (res as GameObject);
			}
		}

		return null;
	}

	private Texture2D ExtractTexture (UnityEngine.Object[] iResources) {
		foreach (UnityEngine.Object res in iResources) {
			// Only these two spellings match, so a name containing "DIFFUSE" is not found; the
			// first matching Texture2D in resource order wins.
			bool isDiffuse = res.name.Contains("Diffuse") || res.name.Contains ("diffuse");

			if (isDiffuse && res is Texture2D) {
				return (res as Texture2D);
			}
		}

		return null;
	}

	/// <summary>
	/// Each type's folder holds its base clips and a "Base Animation Controller", and these paths
	/// match CharacterData.baseAnimationSetLocation. A controller that fails to load stays null,
	/// and LoadAvatar then refuses every character of that type.
	/// </summary>
	private void LoadBaseAnimations () {
		string locationPlayerBaseSet = CharactersPath + "Player/Base Animation Set";
		string locationMutantBaseSet = CharactersPath + "Mutant/Base Animation Set";
		string locationCatchBaseSet = CharactersPath + "Catch/Base Animation Set";

		Func <string, AnimationClip[]> loadBaseAnimations = delegate(string iPath) {
			UnityEngine.Object[] loadedResources = Resources.LoadAll(iPath, typeof(AnimationClip));
			if (loadedResources == null || loadedResources.Length == 0) {
				Debug.LogWarning("Unable to load BaseAnimations at path " + iPath);
				// Null rather than empty; CreateOverrideAnimationController then takes no base clip.
				return null;
			}

			return Array.ConvertAll(loadedResources, item => (AnimationClip)item);
		};

		BaseAnimationsPlayer = loadBaseAnimations(locationPlayerBaseSet);
		BaseAnimationsMutant = loadBaseAnimations(locationMutantBaseSet);
		BaseAnimationsCatch = loadBaseAnimations(locationCatchBaseSet);
		
		AnimatorControllerPlayer = Resources.Load<RuntimeAnimatorController>(locationPlayerBaseSet + "/Base Animation Controller");
		AnimatorControllerMutant = Resources.Load<RuntimeAnimatorController>(locationMutantBaseSet + "/Base Animation Controller");
		AnimatorControllerCatch = Resources.Load<RuntimeAnimatorController>(locationCatchBaseSet + "/Base Animation Controller");
	}

	/// <summary>
	/// What a character is built from; Instantiate makes a new avatar each call (a MonsterAvatar for
	/// a Mutant), its renderers sharing the character's material.
	/// </summary>
	private class AvatarData {
		private readonly CharacterData mData;
		private readonly GameObject mModel;
		private readonly Material mMaterial;
		private readonly AnimatorOverrideController mController;

		public AvatarData (CharacterData iData, GameObject iModel, Material iMaterial, AnimatorOverrideController iController) {
			mData = iData;
			mModel = iModel;
			mMaterial = iMaterial;
			mController = iController;
		}

		public CharacterAvatar Instantiate () {
			GameObject instance = UnityEngine.Object.Instantiate(mModel);
			instance.name = mData.characterName;

			if (mMaterial != null) {
				// The true argument includes inactive children, so hidden parts get the material
				// too.
				foreach (Renderer renderer in instance.GetComponentsInChildren<Renderer>(true)) {
					renderer.sharedMaterial = mMaterial;
				}
			}

			// A model without an Animator on its root gets one, so the override controller always
			// has a target.
			Animator animator = instance.GetComponent<Animator>();
			if (animator == null) {
				animator = instance.AddComponent<Animator>();
			}
			animator.runtimeAnimatorController = mController;

			if (mData.type == CharacterData.CharacterType.Mutant) {
				return new MonsterAvatar(mData, instance, mMaterial);
			}
			return new CharacterAvatar(mData, instance, mMaterial);
		}
	}
}
