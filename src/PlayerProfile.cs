using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

/// <summary>
/// Everything the player owns and has reached; written to XML by ProfileSerializer, so every
/// field to keep is public.
/// </summary>
public class PlayerProfile {

	private const string DefaultCharacterAvatar = "Zombie_Base_M";
	private const string DefaultMonsterAvatar = "Mutant_01";

	public string guid;

	public int coins;
	public int gems;
	public int keys;

	public int resourcesWood;
	public int resourcesStone;
	public int resourcesOil;
	public int resourcesCobweb;
	public int resourcesBone;
	public int resourcesAmber;
	public int resourcesEye;
	public int resourcesHeart;
	public int resourcesBrain;

	public int monsterCharges;
	public int scoreRecord;
	public float totalDistance;

	public string activeCharacterAvatar;
	public string activeMonsterAvatar;
	public string[] purchasedAvatars;
	public string[] builtNodes;

	/// <summary>
	/// A field, so ChallengeController can resize it by ref; null until ValidateChallenges fills it.
	/// </summary>
	public Challenge[] challenges;

	public AudioOptions audioOptions;
	public Network.Api.Data.EventData eventData;
	public TutorialController.TutorialState tutorialState;

	public bool freeChestCharged;
	public bool monsterRechargeEnabled;

	/// <summary>
	/// XmlSerializer cannot write DateTimeOffset, so the timestamps go to the file through the
	/// string properties below.
	/// </summary>
	[XmlIgnore]
	public DateTimeOffset mModificationTimestamp;
	[XmlIgnore]
	public DateTimeOffset mMonsterRechargeTimestamp;
	[XmlIgnore]
	public DateTimeOffset mFreeChestRechargeTimestamp;

	public List<CastleManager.PriceConstructor> lastRunResources;

	[XmlElement("mModificationTimestamp")]
	public string modificationTimestampText {
		get { return WriteTimestamp(mModificationTimestamp); }
		set { mModificationTimestamp = ReadTimestamp(value); }
	}

	[XmlElement("mMonsterRechargeTimestamp")]
	public string monsterRechargeTimestampText {
		get { return WriteTimestamp(mMonsterRechargeTimestamp); }
		set { mMonsterRechargeTimestamp = ReadTimestamp(value); }
	}

	[XmlElement("mFreeChestRechargeTimestamp")]
	public string freeChestRechargeTimestampText {
		get { return WriteTimestamp(mFreeChestRechargeTimestamp); }
		set { mFreeChestRechargeTimestamp = ReadTimestamp(value); }
	}

	/// <summary>
	/// A new player: the default avatars owned and active, full monster charges, the free chest
	/// ready and the tutorial at its start.
	/// </summary>
	public static PlayerProfile Create() {

		PlayerProfile profile = new PlayerProfile();

		profile.guid = Guid.NewGuid().ToString();
		profile.activeCharacterAvatar = DefaultCharacterAvatar;
		profile.activeMonsterAvatar = DefaultMonsterAvatar;
		profile.purchasedAvatars = new string[] { DefaultCharacterAvatar, DefaultMonsterAvatar };
		profile.monsterCharges = MonsterComponent.MaxCharges;
		profile.freeChestCharged = true;
		profile.audioOptions = new AudioOptions();
		profile.tutorialState = TutorialController.TutorialState.Controls;
		profile.mModificationTimestamp = DateTimeOffset.UtcNow;
		profile.mMonsterRechargeTimestamp = profile.mModificationTimestamp;
		profile.mFreeChestRechargeTimestamp = profile.mModificationTimestamp;

		return profile;
	}

	/// <summary>
	/// Carries the run's coins and distance into the totals, and its score into the record when
	/// beaten. Gems, keys and resources are added elsewhere, as they are won.
	/// </summary>
	public void ApplyStats(SessionStats iSessionStats) {

		coins += iSessionStats.coins;
		totalDistance += iSessionStats.distance;

		if (iSessionStats.totalScore > scoreRecord) {
			scoreRecord = iSessionStats.totalScore;
		}
	}

	/// <summary>
	/// The profile as the cloud conflict popup shows it, one line each after a blank line.
	/// </summary>
	public string GetPopupDescription() {

		return "\n\nSaved: " + mModificationTimestamp.ToLocalTime().ToString("g", CultureInfo.InvariantCulture) +
			"\nDistance: " + ((int)totalDistance).ToString("#,0", CultureInfo.InvariantCulture) +
			"\nRecord: " + scoreRecord.ToString("#,0", CultureInfo.InvariantCulture) +
			"\nCoins: " + coins.ToString("#,0", CultureInfo.InvariantCulture) +
			"\nGems: " + gems.ToString("#,0", CultureInfo.InvariantCulture);
	}

	private static string WriteTimestamp(DateTimeOffset iTimestamp) {

		return iTimestamp.ToString("o", CultureInfo.InvariantCulture);
	}

	private static DateTimeOffset ReadTimestamp(string iText) {

		return DateTimeOffset.ParseExact(iText, "o", CultureInfo.InvariantCulture);
	}
}
