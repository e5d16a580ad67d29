/*
 * Total-coins challenge: progress is the coins saved from earlier sessions plus this session's
 * coins, and isShouldSaveAccumulatedValue lets that sum be saved.
 */
using UnityEngine;

public class CollectCoinsChallenge : Challenge
{
	public CollectCoinsChallenge() {
		
	}
	
	public CollectCoinsChallenge(int iTargetCoinValue) {
		this.targetValue = iTargetCoinValue;
	}
	
	public override string descriptionKey {
		get {
			return "Challenge_CollectCoinsTotal";
		}
	}
	
	public override bool isShouldSaveAccumulatedValue {
		get {
			return true;
		}
	}
	
	public override bool CheckCompletion(SessionStats iSessionStats, ComplitionCheckType iCheckType) {
		// With 900 saved, 700 collected now and a target of 1500, progress is 1600 and the
		// challenge is completed.
		this.sessionAccumulatedValue = savedAccumulatedValue + iSessionStats.coins;

		if (this.sessionAccumulatedValue >= this.targetValue) {
			this.completed = true;
			return true;
		}
		
		return false;
	}
}
