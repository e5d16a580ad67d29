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
			int num = 5 - ProfileManager.profile.monsterCharges;
			TimeSpan totalTimeForCharges = TimeManager.GetTotalTimeForCharges(num);
			TimeSpan timeSpan = DateTimeOffset.UtcNow - ProfileManager.profile.mMonsterRechargeTimestamp;
			return TimeSpan.FromSeconds(totalTimeForCharges.TotalSeconds - timeSpan.TotalSeconds);
		}
	}

	public static TimeSpan freeChestRechargeTimeLeft
	{
		get
		{
			TimeSpan timeSpan = DateTimeOffset.UtcNow - ProfileManager.profile.mFreeChestRechargeTimestamp;
			return TimeSpan.FromSeconds(TimeManager.FreeChestRechargeTime.TotalSeconds - timeSpan.TotalSeconds);
		}
	}

	public static void Update()
	{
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
		DateTimeOffset t = DateTimeOffset.UtcNow;
		TimeSpan timeSpan = t - ProfileManager.profile.mFreeChestRechargeTimestamp;
		if (timeSpan >= TimeManager.FreeChestRechargeTime)
		{
			ProfileManager.profile.freeChestCharged = true;
		}
	}

	private static TimeSpan GetTotalTimeForCharges(int iCharge)
	{
		TimeSpan zero = TimeSpan.Zero;
		for (int i = 0; i < iCharge; i++)
		{
			zero += TimeManager.GetMonsterRechargeTime(i + 1);
		}
		return zero;
	}

	private static TimeSpan GetMonsterRechargeTime(int iCharge)
	{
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
		if (!ProfileManager.profile.monsterRechargeEnabled)
		{
			if (ProfileManager.profile.monsterCharges >= 5)
			{
				return;
			}
			ProfileManager.profile.monsterRechargeEnabled = true;
			ProfileManager.profile.mMonsterRechargeTimestamp = DateTimeOffset.UtcNow;
		}
		DateTimeOffset t = DateTimeOffset.UtcNow;
		if (ProfileManager.profile.monsterRechargeEnabled && ProfileManager.profile.monsterCharges == 5)
		{
			ProfileManager.profile.monsterRechargeEnabled = false;
			ProfileManager.profile.mMonsterRechargeTimestamp = t;
		}
		else
		{
			TimeSpan timeSpan = t - ProfileManager.profile.mMonsterRechargeTimestamp;
			int num = 5 - ProfileManager.profile.monsterCharges;
			TimeSpan monsterRechargeTime = TimeManager.GetMonsterRechargeTime(num);
			if (timeSpan >= monsterRechargeTime)
			{
				ProfileManager.profile.mMonsterRechargeTimestamp += monsterRechargeTime;
				ProfileManager.profile.monsterCharges++;
				if (ProfileManager.profile.monsterCharges == 5)
				{
					ProfileManager.profile.monsterRechargeEnabled = false;
				}
			}
		}
	}

	private static readonly TimeSpan FreeChestRechargeTime = TimeSpan.FromMinutes(240.0);
}
