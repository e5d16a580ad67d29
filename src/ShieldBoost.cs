using UnityEngine;

public class ShieldBoost : Boost
{
	private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Shield";

	public override PickUp.Type type { get { return PickUp.Type.Shield; } }

	internal static ShieldBoost Create(GameObject iRoot)
	{
		var prefab = Resources.Load(PrefabLocation) as GameObject;
		if (prefab == null)
		{
			Debug.Log("ShieldBoost: Unable to load prefab at Coins/Boost PickUps/PickUp_Shield");
			return null;
		}
		var gameObject = Instantiate(prefab);
		gameObject.transform.parent = iRoot.transform;
		var pickUp = gameObject.AddComponent<ShieldBoost>();
		pickUp.mRenderer = gameObject.GetComponent<MeshRenderer>();
		// The glow object is created here, so UpdatePickUp can use mRewardGlow without a null
		// check.
		pickUp.InitializeGlowObject(new Color32(20, 150, 255, 255));
		return pickUp;
	}

	public override void UpdatePickUp(float iDeltaTime)
	{
		base.UpdatePickUp(iDeltaTime);

		mRewardGlow.transform.LookAt(mCameraTransform);
		mRewardGlow.transform.eulerAngles -= new Vector3(90, 0, 0);
		// Spin is reset to the spawn angle before the orbit uses it, so the swirl does not take in
		// the wobble added at the end of the previous frame.
		spinAngle = originalSpinAngle;
		// animate up and down
		var yOffset = Mathf.Sin(liveTime * 6) * 0.04f + 0.01f;

		// swirl around position of spawn
		var orbitRadius = Mathf.Cos(liveTime * 6) * 0.04f + 0.02f;
		// The angle goes straight to Cos and Sin, which read it as radians; it turns with the live
		// time, so the pickup circles its spawn point.
		var offset = new Vector3(Mathf.Cos(spinAngle + liveTime * 6), 0, Mathf.Sin(spinAngle + liveTime * 6)) * orbitRadius;

		position += new Vector3(0, yOffset, 0) + offset;

		if (state == State.AnimateInSpawnPosition || state == State.Spawned)
		{
			rewardGlow += iDeltaTime;
		}
		else
		{
			rewardGlow -= iDeltaTime;
		}

		// Rocks the pickup about 20 units each way around its spawn angle, at a frequency of 4 per
		// second of live time.
		var spinScale = Mathf.Sin(liveTime * 4) * 20;
		spinAngle = originalSpinAngle + spinScale;
	}

	protected override float GetPickUpScale()
	{
		return 1.1f;
	}
}
