/*
 * Star pickup that starts the score boost. Create builds it from a resource prefab under the given
 * root, and each update bobs it, spins it and fades its glow in or out.
 */
using UnityEngine;

public class ScoreBoost : Boost
{
	private const string PrefabLocation = "Coins/Boost PickUps/PickUp_Star";

	public override PickUp.Type type { get { return PickUp.Type.ScoreBoost; } }

	internal static ScoreBoost Create(GameObject iRoot)
	{
		var prefab = Resources.Load(PrefabLocation) as GameObject;
		if (prefab == null)
		{
			Debug.Log("CoinEnchanterBoost: Unable to load prefab at Coins/Boost PickUps/PickUp_Star");
			return null;
		}
		var gameObject = Instantiate(prefab);
		gameObject.transform.parent = iRoot.transform;
		var pickUp = gameObject.AddComponent<ScoreBoost>();
		pickUp.mRenderer = gameObject.GetComponent<MeshRenderer>();
		return pickUp;
	}

	public override void UpdatePickUp(float iDeltaTime)
	{
		base.UpdatePickUp(iDeltaTime);
		if (mRewardGlow != null)
		{
			mRewardGlow.transform.LookAt(mCameraTransform);
			mRewardGlow.transform.eulerAngles -= new Vector3(90, 0, 0);
		}
		// The offset swings between -0.03 and 0.07 at six radians per second of live time.
		var yOffset = Mathf.Sin(liveTime * 6) * 0.05f + 0.02f;
		position += new Vector3(0, yOffset, 0);
		spinAngle += iDeltaTime * 200f;
		// The glow builds while the pickup is spawning or spawned, and fades once it leaves those
		// states.
		if (state == State.AnimateInSpawnPosition || state == State.Spawned)
		{
			rewardGlow += iDeltaTime;
		}
		else
		{
			rewardGlow -= iDeltaTime;
		}
	}

	protected override float GetPickUpScale()
	{
		return 1.2f;
	}

}
