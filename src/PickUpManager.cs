/*
 * Keeps track of the pickups along the runner's path. On spawn it takes pooled instances of each
 * type. Each frame it checks which pickups the runner touches or has passed, and sends them back
 * to their pools. Consuming a pickup either records coins and gems in the session stats or starts
 * a timed boost (magnet, score or coin enchanter), and Update advances those boost timers after
 * the pickup loop. InitializeSession must run before the first Update, since consuming writes to
 * the stats it supplies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PickUpManager
{
	private const float MagnetBoostEffectLength = 5f;
	private const float ScoreBoostEffectLength = 5f;
	private const float BoostGueEnchanterBursts = 3f;
	/// <summary>
	/// The consume ranges are compared with squared XZ distance, so 2 means a radius of about 1.41
	/// and 0.14 a radius of about 0.37.
	/// </summary>
	private const float PickUpConsumeRangeMagnet = 2f;
	private const float PickUpConsumeRangeRegular = 0.14f;
	private const float PickUpConsumeRangeY = 0.4f;
	private const float PickUpConsumeRangeMutant = 0.25f;
	/// <summary>
	/// A pickup whose x in the runner's local space is below this counts as behind the runner.
	/// </summary>
	private const float PickUpOcclusionDistance = -1.5f;
	private const float PickUpTimeProtectedFromRelease = 3;
	private const float PickUpSpinAngleDifference = 15;
	private readonly List<PickUp> mActivePickUps = new List<PickUp>(30);
	private readonly RoadRunner mRunnerController;
	/// <summary>
	/// There is one pool per pickup type, indexed by the type's int value, and the Length member
	/// sizes the array.
	/// </summary>
	private readonly List<PickUp>[] mPooledPickUpsTypes;
	/// <summary>
	/// Round-robin cursor for PartialUpdate, kept across frames.
	/// </summary>
	private int mPartialUpdateIndex = 0;
	private GameObject mPickUpRoot;
	/// <summary>
	/// Grows by 15 on each coin or super coin spawn, so coins spawned one after another get
	/// different spin angles.
	/// </summary>
	private float mLastAngle;
	private bool mCoinEnchanterEnabled;
	private int mCoinEnchanterBurstCount;
	private float mCoinEnchanterBurstTimer;
	private bool mMagnetBoostEnabled;
	private float mMagnetBoostTimer;
	private FxMagnetBoost mMagnetBoostFx;
	private SessionConfig mSessionConfig;
	private SessionStats mSessionStats;
	private bool mScoreBoostEnabled;
	private float mScoreBoostTimer;

	public PickUpManager(RoadRunner iRunnerController)
	{
		mRunnerController = iRunnerController;
		mPickUpRoot = CreateRoot();
		mPooledPickUpsTypes = new List<PickUp>[(int)PickUp.Type.Length];
		for (var i = 0; i < mPooledPickUpsTypes.Length; i++)
		{
			mPooledPickUpsTypes[i] = new List<PickUp>();
		}
		PreLoadPickups();
	}

	public bool scoreBoostEnabled { get { return mScoreBoostEnabled; } }

	/// <summary>
	/// Rises from 0 to 1 over the boost; for example, 2.5 s in gives 0.5.
	/// </summary>
	public float scoreBoostProgression
	{
		get
		{
			if (!scoreBoostEnabled)
			{
				return 0;
			}
			return mScoreBoostTimer / ScoreBoostEffectLength;
		}
	}

	public bool coinEnchanterEnabled { get { return mCoinEnchanterEnabled; } }

	public float coinEnchanterProgression
	{
		get
		{
			if (!coinEnchanterEnabled)
			{
				return 0;
			}

			// Counts successful bursts out of 3; for example, two conversions give about 0.67.
			return mCoinEnchanterBurstCount / BoostGueEnchanterBursts;
		}
	}

	public bool magnetBoostEnabled { get { return mMagnetBoostEnabled; } }

	public float magnetBoostProgression
	{
		get
		{
			if (!magnetBoostEnabled)
			{
				return 0;
			}
			return mMagnetBoostTimer / MagnetBoostEffectLength;
		}
	}

	private SessionStats sessionStats { get { return mSessionStats; } }

	public void InitializeSession(SessionConfig iSessionConfig, SessionStats iSessionStats)
	{
		mSessionStats = iSessionStats;
		mSessionConfig = iSessionConfig;
		// Releasing the last session's pickups and boosts here lets one manager serve every
		// session.
		Clean();
	}

	public void Update(float iDeltaTime)
	{
		// Walks backwards because Release removes the current element, which leaves lower indices
		// in place.
		for (var i = mActivePickUps.Count - 1; i >= 0; i--)
		{
			PickUp current = mActivePickUps[i];
			if (PickUpInConsumeRange(current))
			{
				current.AnimateConsume(mRunnerController, ConsumePickUp, mMagnetBoostEnabled);
			}
			current.UpdatePickUp(iDeltaTime);
			// The grace period stops pickups that start behind the runner, or animate in from
			// there, from being released at once.
			if (current.liveTime > PickUpTimeProtectedFromRelease && PickUpIsBehindRunner(current))
			{
				Release(current);
			}
		}

		UpdateCoinEnchanter(iDeltaTime);
		UpdateMagnetBoost(iDeltaTime);
		UpdateScoreBoost(iDeltaTime);

		PartialUpdate();
	}

	private void PartialUpdate()
	{
		if (mActivePickUps.Count == 0)
		{
			return;
		}

		// Three pickups get a PartialUpdate each frame. With fewer than three active the cursor
		// wraps, so a single active pickup runs three times.
		for (var i = 0; i < 3; i++)
		{
			if (mPartialUpdateIndex >= mActivePickUps.Count)
			{
				mPartialUpdateIndex = 0;
			}

			mActivePickUps[mPartialUpdateIndex].PartialUpdate();
			mPartialUpdateIndex++;
		}
	}

	public void Spawn(PickupSpawn iSpawn, Vector3 iSpawnPosition)
	{
		PickUp pickUp = GetPooled(iSpawn.type);
		mActivePickUps.Add(pickUp);
		float angle;
		// Coins take the next spin angle, and other types keep the rail angle from the spawn data.
		if (iSpawn.type == PickUp.Type.Coin || iSpawn.type == PickUp.Type.SuperCoin)
		{
			angle = GetSpinAngle();
		}
		else
		{
			angle = iSpawn.railAngle;
		}
		pickUp.OnSpawn(iSpawnPosition, iSpawnPosition, angle);
	}

	public void SpawnWithAnimation(PickupSpawn iSpawn, Vector3 iSpawnPosition, Vector3 iInitialPosition,
		bool iTryAnimateAsVapor = false)
	{
		PickUp pickUp = GetPooled(iSpawn.type);
		mActivePickUps.Add(pickUp);
		float angle;
		if (iSpawn.type == PickUp.Type.Coin || iSpawn.type == PickUp.Type.SuperCoin)
		{
			angle = GetSpinAngle();
		}
		else
		{
			angle = iSpawn.railAngle;
		}
		// Starts the pickup at the initial position and passes true so it animates to the spawn
		// position.
		pickUp.OnSpawn(iInitialPosition, iSpawnPosition, angle, true, iTryAnimateAsVapor);
	}

	/// <summary>
	/// Release already removes from the list; the Clear afterwards only makes sure the list ends
	/// empty. The boosts end with their pickups; their effects are cleaned by the FxManager.
	/// </summary>
	public void Clean()
	{
		for (var i = mActivePickUps.Count - 1; i >= 0; i--)
		{
			Release(mActivePickUps[i]);
		}
		mActivePickUps.Clear();
		mCoinEnchanterEnabled = false;
		mMagnetBoostEnabled = false;
		mMagnetBoostFx = null;
		mScoreBoostEnabled = false;
	}

	private GameObject CreateRoot()
	{
		return new GameObject("PickUps Root");
	}

	/// <summary>
	/// Takes the pickup off the active list, puts it in its inactive state and appends it to its
	/// type's pool.
	/// </summary>
	private void Release(PickUp iPickUp)
	{
		mActivePickUps.Remove(iPickUp);
		iPickUp.OnRelease();
		mPooledPickUpsTypes[(int)iPickUp.type].Add(iPickUp);
	}

	/// <summary>
	/// Reuses the oldest pooled entry if there is one, otherwise creates a new instance under the
	/// root. The caller adds it to the active list.
	/// </summary>
	private PickUp GetPooled(PickUp.Type iType)
	{
		PickUp pickUp;
		var pool = mPooledPickUpsTypes[(int)iType];
		if (pool.Count > 0)
		{
			pickUp = pool[0];
			pool.RemoveAt(0);
		}
		else
		{
			pickUp = PickUp.Create(mPickUpRoot, iType);
		}

		return pickUp;
	}

	private bool PickUpIsBehindRunner(PickUp iPickUp)
	{
		var local = mRunnerController.InverseTransformPoint(iPickUp.position);
		if (local.x < PickUpOcclusionDistance)
		{
			return true;
		}
		return false;
	}

	private bool PickUpInConsumeRange(PickUp iPickUp)
	{
		var runnerPos = new Vector2(mRunnerController.avatarPosition.x, mRunnerController.avatarPosition.z);
		var pickUpPos = new Vector2(iPickUp.position.x, iPickUp.position.z);
		var offset = runnerPos - pickUpPos;
		float xzDistance = offset.sqrMagnitude;
		float consumeRange;
		if (mMagnetBoostEnabled)
		{
			consumeRange = PickUpConsumeRangeMagnet;
		}
		else if (!mRunnerController.isInMonsterMode)
		{
			consumeRange = PickUpConsumeRangeRegular;
		}
		else
		{
			consumeRange = PickUpConsumeRangeMutant;
		}

		if (xzDistance > consumeRange)
		{
			return false;
		}

		// With the magnet on, the height check is skipped, so pickups above or below the runner
		// are drawn in as well.
		if (mMagnetBoostEnabled)
		{
			return true;
		}

		// Height is measured from 0.3 above the avatar. For example, an avatar at y 0 accepts
		// pickups from -0.1 to 0.7.
		var runnerYPos = mRunnerController.avatarPosition.y + 0.3f;
		var pickUpYPos = iPickUp.position.y;
		var yDistance = Mathf.Abs(runnerYPos - pickUpYPos);
		if (yDistance > PickUpConsumeRangeY)
		{
			return false;
		}

		return true; 
	}

	private void ConsumePickUp(PickUp iPickUp)
	{
		// The score boost changes only how amounts are tagged in the stats, not the amounts
		// themselves.
		var recordType = mScoreBoostEnabled ? SessionStats.RecordType.ScoreBoosted : SessionStats.RecordType.Normal;
		switch (iPickUp.type)
		{
			case PickUp.Type.Coin:
				mSessionStats.Record(SessionStats.RecordTarget.Coins, 1, recordType);
				break;
			case PickUp.Type.SuperCoin:
				mSessionStats.Record(SessionStats.RecordTarget.Coins, 10, recordType);
				break;
			case PickUp.Type.CoinEnchanter:
				ProcessCoinEnchanterPicked();
				break;
			case PickUp.Type.Magnet:
				ProcessMagnetBoost();
				break;
			case PickUp.Type.Shield:
				ProcessShieldBoost();
				break;
			case PickUp.Type.Gem:
				mSessionStats.Record(SessionStats.RecordTarget.Gems, 1, recordType);
				// Gems also go straight to the saved profile, not only to the session.
				ProfileManager.profile.gems++;
				break;
			case PickUp.Type.ScoreBoost:
				ProcessScoreBoost();
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		// Every consumed pickup goes back to its pool right away, whatever its type.
		Release(iPickUp);
	}

	private float GetSpinAngle()
	{
		// Starting from zero, three coin spawns get the angles 15, 30 and 45.
		mLastAngle += PickUpSpinAngleDifference;
		return mLastAngle;
	}

	/// <summary>
	/// Fills the pools ahead of time with 40 coins and one of every other type. OnRelease puts each
	/// one in the same state Release leaves pooled pickups in.
	/// </summary>
	private void PreLoadPickups()
	{
		for (var j = 0; j < (int)PickUp.Type.Length; j++)
		{
			int preLoadAmount;
			if (j == (int)PickUp.Type.Coin)
			{
				preLoadAmount = 40;
			}
			else
			{
				preLoadAmount = 1;
			}
			for (var i = 0; i < preLoadAmount; i++)
			{
				var pickUp = PickUp.Create(mPickUpRoot, (PickUp.Type)j);
				pickUp.OnRelease();
				mPooledPickUpsTypes[j].Add(pickUp);
			}
		}
	}

	private void ProcessCoinEnchanterPicked()
	{
		// Picking up another enchanter while one is running restarts it with a fresh count of
		// three bursts.
		mCoinEnchanterEnabled = true;
		mCoinEnchanterBurstCount = 0;
		mCoinEnchanterBurstTimer = 0;
	}

	private void UpdateCoinEnchanter(float iDeltaTime)
	{
		if (!mCoinEnchanterEnabled)
		{
			return;
		}

		if (mCoinEnchanterBurstCount >= BoostGueEnchanterBursts)
		{
			mCoinEnchanterEnabled = false; 
		}

		// A conversion is tried each time this timer reaches 0.4 s, the value of
		// PickUpConsumeRangeY. The count rises only when a coin was actually converted.
		mCoinEnchanterBurstTimer += iDeltaTime;
		if (mCoinEnchanterBurstTimer < PickUpConsumeRangeY)
		{
			return;
		}

		mCoinEnchanterBurstTimer = 0;

		if (TryEnchantCoin())
		{
			mCoinEnchanterBurstCount++;
		}
	}

	private bool TryEnchantCoin()
	{
		// Replaces a coin with a super coin at the same spot. Spawn gives super coins the next
		// spin angle, so the rail angle in this spawn data is not used.
		Action<PickUp> conversion = delegate(PickUp iTarget)
		{
			var position = iTarget.position;
			Release(iTarget);
			Spawn(new PickupSpawn(PickUp.Type.SuperCoin, PickupSpawn.Lane.Middle, 0, 0, 0), position);
		};

		// Convert a coin at a regular distance.
		for (var i = mActivePickUps.Count - 1; i >= 0; i--)
		{
			PickUp candidate = mActivePickUps[i];
			if (candidate.isSpawning || candidate.type != PickUp.Type.Coin || PickUpIsBehindRunner(candidate))
			{
				continue;
			}

			var distance = (mRunnerController.avatarPosition - candidate.position).sqrMagnitude;
			// Squared distances between 5 and 12 select coins about 2.24 to 3.46 units away,
			// measured in 3D, unlike the consume test.
			if (distance > 5 && distance < 12)
			{
				conversion(candidate);
				// Returning at once matters, because the conversion both removes from and appends
				// to the list being walked.
				return true;
			}
		}

		return false;
	}

	private void ProcessMagnetBoost()
	{
		mMagnetBoostEnabled = true;
		mMagnetBoostTimer = 0;
		// A second magnet while one is running only resets the timer and keeps the existing
		// effect.
		if (mMagnetBoostFx == null)
		{
			mMagnetBoostFx = CommonObjects.fxManager.Spawn(FxBase.FxType.MagnetBoost, null) as FxMagnetBoost;
		}
	}

	private void UpdateMagnetBoost(float iDeltaTime)
	{
		if (!mMagnetBoostEnabled)
		{
			return;
		}
		
		mMagnetBoostTimer += iDeltaTime;

		// Ends 5 s after the last magnet pickup. EndAnimation is called on the effect before the
		// reference is dropped.
		if (mMagnetBoostTimer >= MagnetBoostEffectLength)
		{
			mMagnetBoostEnabled = false;
			if (mMagnetBoostFx != null)
			{
				mMagnetBoostFx.EndAnimation();
				mMagnetBoostFx = null;
			}
		}
	}

	private void UpdateScoreBoost(float iDeltaTime)
	{
		if (!mScoreBoostEnabled)
		{
			return;
		}

		mScoreBoostTimer += iDeltaTime;

		// Ends 5 s after the last score boost pickup, after which scoreBoostProgression reads 0.
		if (mScoreBoostTimer >= ScoreBoostEffectLength)
		{
			mScoreBoostEnabled = false;
		}
	}

	private void ProcessShieldBoost()
	{
		mRunnerController.InitializeShieldBoost();
	}

	private void ProcessScoreBoost()
	{
		mScoreBoostEnabled = true;
		mScoreBoostTimer = 0;
	}
}
