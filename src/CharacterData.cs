/*
 * Per-character asset holding shop, pricing, scale and effect settings. Its read-only properties
 * turn characterName and type into TextManager keys and Resources paths, and CharacterDatabase
 * uses those paths to find each character's folder.
 */
using System;
using UnityEngine;

public class CharacterData : ScriptableObject
{
	public string characterName;
	public CharacterType type;
	public CharacterPriceType priceType;
	public int coinPrice;
	public int gemPrice;
	public string inAppIosKey;
	public string inAppAndroidName;
	public string castleUpgradeName;
	public ShopSize shopSizeMode;
	public float shopSizeOverride = 1;
	public BeltSize beltSize;	
	public float menuScale = 1;
	public float runScale = 1;
	public Vector3 menuPositionAdjustment;
	[SerializeField]public FxSetup fxSetup = new FxSetup();

	/// <summary>
	/// Each key is characterName plus a suffix, such as "Brute_ShopName".
	/// </summary>
	public string shopName { get { return TextManager.GetText(characterName + "_ShopName"); } }
	public string shopDescription { get { return TextManager.GetText(characterName + "_ShopDescription"); } }
	/// <summary>
	/// For type Mutant and characterName "Brute" this gives "Characters/Mutant/Brute";
	/// sourceLocation appends "/Character Source".
	/// </summary>
	public string characterLocation { get { return CharacterDatabase.CharactersPath + typeFolder + "/" + characterName; } }
	public string sourceLocation { get { return characterLocation + "/Character Source"; } }
	public string baseAnimationSetLocation { get { return CharacterDatabase.CharactersPath + typeFolder + "/Base Animation Set"; } }

	/// <summary>
	/// Unrecognized has no folder and throws here, so every path property throws for such a
	/// character.
	/// </summary>
	string typeFolder {
		get {	
			switch (type) {
			case CharacterType.Player:
				return "Player";
			case CharacterType.Mutant:
				return "Mutant";
			case CharacterType.Catch:
				return "Catch";
			default:
				throw new ArgumentOutOfRangeException ();
			}
		}
	}

	/// <summary>
	/// This is a case-sensitive exact match on the folder names above. Any other string, including
	/// "player", yields Unrecognized, and a null name throws.
	/// </summary>
	public static CharacterType GetCharacterTypeFromName (string iName) {
		if (iName.Equals("Player")) {
			return CharacterType.Player;
		} else if (iName.Equals("Mutant")) {
			return CharacterType.Mutant;
		}
		else if (iName.Equals("Catch")) {
			return CharacterType.Catch;
		} else {
			return CharacterType.Unrecognized;
		}
	}

	#region Enums

	public enum CharacterType {
		Player,
		Mutant,
		Catch,
		Unrecognized
	}
	
	public enum CharacterPriceType {
		Free,
		Coins,
		Gems,
		InApp,
		CastleUpgrade,
		TypeCount
	}
	
	public enum ShopSize {
		Auto,
		Override,
		TypeCount
	}

	public enum BeltSize {
		Small,
		Large,
		TypeCount
	}

	#endregion
}
