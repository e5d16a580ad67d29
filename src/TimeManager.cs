/*
 * Tracks two real-time recharge timers stored on the saved profile: a free chest that becomes
 * charged 240 minutes after its timestamp, and monster charges that refill one at a time, slower
 * the emptier they are. Update must run repeatedly once a profile is loaded; it advances both
 * timers, and the TimeLeft properties read the same timestamps to report the remaining wait.
 */
using System;
using UnityEngine;

public static class TimeManager
{
	public static bool monsterRechargeInProcess
	{
		get
		{
			return ProfileManager.profile.monsterRechargeEnabled;
		}
	}

	public static bool freeChestCharged
	{
		get
		{
			return ProfileManager.profile.freeChestCharged;
		}
	}

	public static TimeSpan monsterRechargeTimeLeft
	{
		get
		{
			// Sums the wait for every missing charge and subtracts the time since the timestamp;
			// with two missing that is 3 + 6 = 9 minutes, so 4 minutes after the timestamp this
			// returns 5 minutes.
			int missingCharges = MonsterComponent.MaxCharges - ProfileManager.profile.monsterCharges;
			TimeSpan totalTimeForCharges = TimeManager.GetTotalTimeForCharges(missingCharges);
			TimeSpan elapsed = DateTimeOffset.UtcNow - ProfileManager.profile.mMonsterRechargeTimestamp;
			return TimeSpan.FromSeconds(totalTimeForCharges.TotalSeconds - elapsed.TotalSeconds);
		}
	}

	public static TimeSpan freeChestRechargeTimeLeft
	{
		get
		{
			TimeSpan elapsed = DateTimeOffset.UtcNow - ProfileManager.profile.mFreeChestRechargeTimestamp;
			return TimeSpan.FromSeconds(TimeManager.FreeChestRechargeTime.TotalSeconds - elapsed.TotalSeconds);
		}
	}

	public static void Update()
	{
		// Both helpers dereference the profile, so nothing advances until one exists.
		if (null != ProfileManager.profile)
		{
			TimeManager.UpdateFreeChest();
			TimeManager.UpdateMonsterCharges();
		}
	}

	private static void UpdateFreeChest()
	{
		if (ProfileManager.profile.freeChestCharged)
		{
			return;
		}
		// The flag stays set until other code clears it, and this file never writes the chest
		// timestamp.
		TimeSpan elapsed = DateTimeOffset.UtcNow - ProfileManager.profile.mFreeChestRechargeTimestamp;
		if (elapsed >= TimeManager.FreeChestRechargeTime)
		{
			ProfileManager.profile.freeChestCharged = true;
		}
	}

	private static TimeSpan GetTotalTimeForCharges(int iCharge)
	{
		// Charge i costs GetMonsterRechargeTime(i), so refilling three missing charges totals 3 +
		// 6 + 20 = 29 minutes.
		TimeSpan total = TimeSpan.Zero;
		for (int i = 0; i < iCharge; i++)
		{
			total += TimeManager.GetMonsterRechargeTime(i + 1);
		}
		return total;
	}

	private static TimeSpan GetMonsterRechargeTime(int iCharge)
	{
		// Keyed by how many charges are missing: with one missing the next charge takes 3 minutes,
		// with five missing 90. Counts outside 1 to 5 take zero time.
		switch (iCharge)
		{
		case 1:
			return TimeSpan.FromMinutes(3.0);
		case 2:
			return TimeSpan.FromMinutes(6.0);
		case 3:
			return TimeSpan.FromMinutes(20.0);
		case 4:
			return TimeSpan.FromMinutes(45.0);
		case 5:
			return TimeSpan.FromMinutes(90.0);
		default:
			return TimeSpan.FromMinutes(0.0);
		}
	}

	private static void UpdateMonsterCharges()
	{
		// Starts timing from now when the count first drops below the maximum.
		if (!ProfileManager.profile.monsterRechargeEnabled)
		{
			if (ProfileManager.profile.monsterCharges >= MonsterComponent.MaxCharges)
			{
				return;
			}
			ProfileManager.profile.monsterRechargeEnabled = true;
			ProfileManager.profile.mMonsterRechargeTimestamp = DateTimeOffset.UtcNow;
		}
		DateTimeOffset now = DateTimeOffset.UtcNow;
		if (ProfileManager.profile.monsterRechargeEnabled && ProfileManager.profile.monsterCharges == MonsterComponent.MaxCharges)
		{
			ProfileManager.profile.monsterRechargeEnabled = false;
			ProfileManager.profile.mMonsterRechargeTimestamp = now;
		}
		else
		{
			TimeSpan elapsed = now - ProfileManager.profile.mMonsterRechargeTimestamp;
			int missingCharges = MonsterComponent.MaxCharges - ProfileManager.profile.monsterCharges;
			TimeSpan monsterRechargeTime = TimeManager.GetMonsterRechargeTime(missingCharges);
			if (elapsed >= monsterRechargeTime)
			{
				// Advancing by the exact recharge time instead of setting it to now keeps the
				// surplus, so after a long absence each Update call credits one more charge until
				// the count catches up.
				ProfileManager.profile.mMonsterRechargeTimestamp += monsterRechargeTime;
				ProfileManager.profile.monsterCharges++;
				if (ProfileManager.profile.monsterCharges == MonsterComponent.MaxCharges)
				{
					ProfileManager.profile.monsterRechargeEnabled = false;
				}
			}
		}
	}

	private static readonly TimeSpan FreeChestRechargeTime = TimeSpan.FromMinutes(240.0);
}
